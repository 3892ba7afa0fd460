/*
 * Tests WebFileLoader, a component added to a fresh GameObject in each test, loading text from the
 * local echo server, from a temporary absolute file path and from a file under the streaming
 * assets folder. Each load takes a success, an error and a doAnyway callback. The tests count
 * doAnyway calls and pump frames with EngineHost.FramesUntil until the count rises, so results are
 * checked only after each callback has run. The queue test uses AddLoadStep and ExcuteStep
 * instead, and reads the server's request log to see that steps go out in order, one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type.Base;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class HttpDataFileLoaderTests
    {
        [Fact]
        public void DirectLoadsReadAnAbsolutePathAUrlAndAStreamingAssetsFile()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var loader = new GameObject("loader").AddComponent<WebFileLoader>();
            string dir = Path.Combine(Application.streamingAssetsPath, "HttpData");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "relative.txt"), "from streaming assets");
            // The server's port goes into the file name so that tests running side by side do not
            // write the same temp file.
            string absolute = Path.Combine(Path.GetTempPath(), "HttpDataFileLoader-" + server.Port + ".txt");
            File.WriteAllText(absolute, "from an absolute path");
            try
            {
                var texts = new List<string>();
                int anyway = 0;
                loader.DirectlyLoadFile(absolute, texts.Add, e => texts.Add("error " + e), () => anyway++);
                Assert.True(EngineHost.FramesUntil(() => anyway == 1));
                // The echo server answers with the request it got, and Parse pulls its path back
                // out, so "/file" in the results shows the URL was fetched.
                loader.DirectlyLoadFile(server.Url("/file"), s => texts.Add(HttpDataLocalServer.Parse(s)["path"]), e => texts.Add("error " + e), () => anyway++);
                Assert.True(EngineHost.FramesUntil(() => anyway == 2));
                // The path starts with a slash and is read against
                // Application.streamingAssetsPath, where the file was written above.
                loader.DirectlyLoadFileRelative("/HttpData/relative.txt", texts.Add, e => texts.Add("error " + e), () => anyway++);
                Assert.True(EngineHost.FramesUntil(() => anyway == 3));

                // The order matches the three calls because each load is waited on before the next
                // one starts.
                Assert.Equal(new[] { "from an absolute path", "/file", "from streaming assets" }, texts);
            }
            finally { File.Delete(absolute); Directory.Delete(dir, true); }
        }

        [Fact]
        public void AFailedOrThrowingLoadStillRunsDoAnyway()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var loader = new GameObject("loader").AddComponent<WebFileLoader>();
            string text = null, error = null;
            int anyway = 0;

            loader.DirectlyLoadFile(server.Url("/status/404"), s => text = s, e => error = e, () => anyway++);
            Assert.True(EngineHost.FramesUntil(() => anyway == 1));
            Assert.Null(text);
            Assert.Contains("404", error);

            // The success callback throws. Its error must not go to the error callback, so error
            // keeps the 404 text from the previous load, while doAnyway still runs.
            loader.DirectlyLoadFile(server.Url("/fine"), s => throw new InvalidOperationException("listener broke"), e => error = "called", () => anyway++);
            Assert.True(EngineHost.FramesUntil(() => anyway == 2));
            Assert.Contains("404", error);
        }

        [Fact]
        public void QueuedStepsRunOneAfterAnotherAndAFailureDoesNotStopTheQueue()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var loader = new GameObject("loader").AddComponent<WebFileLoader>();
            var seen = new List<string>();
            loader.AddLoadStep(server.Url("/one"), s => seen.Add(HttpDataLocalServer.Parse(s)["path"]), e => seen.Add("error one"));
            loader.AddLoadStep(server.Url("/status/500"), s => seen.Add("text two"), e => seen.Add("error two"));
            loader.AddLoadStep(server.Url("/three"), s => seen.Add(HttpDataLocalServer.Parse(s)["path"]), e => seen.Add("error three"));

            loader.ExcuteStep();
            // Wait for the first request, then give the loader 100 ms. Only one request may have
            // reached the server, which shows a step is not sent before the previous one finishes.
            Assert.True(SpinWait.SpinUntil(() => !server.Requests.IsEmpty, 10000));
            Thread.Sleep(100);
            Assert.Single(server.Requests);
            Assert.True(EngineHost.FramesUntil(() => seen.Count == 3));
            // Extra frames let any stray callback arrive before the lists are compared.
            EngineHost.Frames(5);

            // The 500 step reports through its error callback, and the third step still runs after
            // it.
            Assert.Equal(new[] { "/one", "error two", "/three" }, seen);
            Assert.Equal(new[] { "GET /one", "GET /status/500", "GET /three" }, server.Requests);
        }

        [Fact]
        public void MacroFilesWebGLHandleReadsThroughTheGlobalLoaderInstance()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            string text = null, error = null;

            // The read is polled through IsCompleted; a true Result with no error means the text
            // came back through the shared handle.
            var read = MacroFile.WebGLHandle.handle.AsyncReadTextFromFile(server.Url("/webgl"), s => text = s, e => error = e);
            Assert.True(EngineHost.FramesUntil(() => read.IsCompleted));

            Assert.True(read.Result);
            Assert.Null(error);
            Assert.Equal("/webgl", HttpDataLocalServer.Parse(text)["path"]);
        }
    }
}
