/*
 * Drives WWWDataDriver against HttpDataLocalServer, a local server whose answer echoes what it
 * received. HttpDataLocalServer.Parse turns that echo into keys such as method, path, content-type
 * and body, plus prefixed form, header and query entries. Most tests boot the engine host, point a
 * driver at a server path and start a request with GetDataLogic or an update mode. They then pump
 * frames with EngineHost.FramesUntil until a delegate fires or a time limit passes. Together the
 * tests cover POST forms and bodies, GET queries, cancellation by a newer request, image answers,
 * connection errors, and the OnEnable, time-interval and endless-loop update modes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using DranoBex.Runtime.Type.Base;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class HttpDataDriverTests
    {
        static WWWDataDriver NewDriver(HttpDataLocalServer server, string path)
        {
            // The driver is a component, so it needs a GameObject to live on.
            var driver = new GameObject("driver").AddComponent<WWWDataDriver>();
            driver.url = server.Url(path);
            return driver;
        }

        static Dictionary<string, string> Send(WWWDataDriver driver)
        {
            string text = null;
            // Replacing the data delegate on each call means only this request's answer is
            // captured.
            driver.onGetDataDelegate = s => text = s;
            driver.GetDataLogic();
            // FramesUntil runs engine frames so the request can progress, and returns false if its
            // time limit passes first.
            Assert.True(EngineHost.FramesUntil(() => text != null));
            // The parsed echo lets the assertions read what the server actually saw.
            return HttpDataLocalServer.Parse(text);
        }

        [Fact]
        public void PostSendsTheFormAndHeadersAndTheAnswerReachesTheDataDelegate()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var driver = NewDriver(server, "/search");
            // A value containing a space and an ampersand must survive form encoding, and the
            // empty value checks that blank pairs are dropped.
            driver.SetParamater_Form(new List<FormParameter> { new() { key = "q", value = "a b&c" }, new() { key = "empty", value = "" }, new() { key = "page", value = "2" } });
            // A header with an empty value is likewise left out.
            driver.SetParamater_Header(new List<HeaderParameter> { new() { key = "X-Token", value = "t1" }, new() { key = "X-Blank", value = "" } });
            string error = null;
            driver.onGetErrorDataDelegate = s => error = s;

            var got = Send(driver);

            Assert.Null(error);
            // No request type was set, so the driver posts by default.
            Assert.Equal("POST", got["method"]);
            Assert.Equal("/search", got["path"]);
            // A plain form goes out url-encoded.
            Assert.Equal("application/x-www-form-urlencoded", got["content-type"]);
            Assert.Equal("a b&c", got["form:q"]);
            Assert.Equal("2", got["form:page"]);
            // Empty values never reach the server, for form fields and headers alike.
            Assert.False(got.ContainsKey("form:empty"));
            Assert.Equal("t1", got["header:X-Token"]);
            Assert.False(got.ContainsKey("header:X-Blank"));
        }

        [Fact]
        public void PostBodyFromAStringBytesOrAFileReplacesTheForm()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var driver = NewDriver(server, "/upload");
            driver.SetParamater_Form(new List<FormParameter> { new() { key = "q", value = "1" } });

            // A string body with its own content type takes over from the form set just before.
            driver.SetParamater_String("{\"q\":\"猫\"}", "application/json; charset=utf-8");
            var got = Send(driver);
            // The non-ASCII character arrives unchanged under the stated UTF-8 charset.
            Assert.Equal("{\"q\":\"猫\"}", got["body"]);
            Assert.Equal("application/json; charset=utf-8", got["content-type"]);
            // The form pair is not sent alongside the body.
            Assert.False(got.ContainsKey("form:q"));

            // Raw bytes in turn replace the string body, with their own content type.
            driver.SetParamater_Bytes(Encoding.ASCII.GetBytes("raw-bytes"), "application/x-raw");
            got = Send(driver);
            Assert.Equal("raw-bytes", got["body"]);
            Assert.Equal("application/x-raw", got["content-type"]);

            // The temp file name includes this server's port, so servers on other ports use other
            // files.
            string file = Path.Combine(Path.GetTempPath(), "HttpDataDriver-" + server.Port + ".txt");
            File.WriteAllText(file, "text from a file");
            try
            {
                // The file's contents become the request body.
                driver.SetParamater_FilePath(file, "text/plain");
                got = Send(driver);
                Assert.Equal("text from a file", got["body"]);
                Assert.Equal("text/plain", got["content-type"]);

                // A file that cannot be read is an error, and no request goes out.
                driver.SetParamater_FilePath(file + ".missing");
                string error = null;
                driver.onGetErrorDataDelegate = s => error = s;
                // Recording the count before the call lets the next check show that nothing was
                // sent.
                int sent = server.Requests.Count;
                driver.GetDataLogic();
                // The read failure is reported through the error delegate.
                Assert.True(EngineHost.FramesUntil(() => error != null));
                Assert.Equal(sent, server.Requests.Count);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void GetPutsTheFormPairsAndTheStringIntoTheQuery()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            // The URL already carries a query, so the driver has to append its pairs to it.
            var driver = NewDriver(server, "/find?lang=en");
            // GET moves the parameters into the query string.
            driver.m_HTTPRequestType = HTTP_RequestType.GET;
            // The ampersand and equals sign in the first value must be encoded; otherwise they
            // would produce a second b pair.
            driver.SetParamater_Form(new List<FormParameter> { new() { key = "a", value = "1 &b=x" }, new() { key = "b", value = "2" } });
            driver.SetParamater_String("{\"k\":\"v w\"}");

            var got = Send(driver);

            Assert.Equal("GET", got["method"]);
            Assert.Equal("en", got["query:lang"]);
            Assert.Equal("1 &b=x", got["query:a"]);
            Assert.Equal("2", got["query:b"]);
            // The string parameter travels in the query under the key json.
            Assert.Equal("{\"k\":\"v w\"}", got["query:json"]);
            // A GET carries no body.
            Assert.Equal("", got["body"]);
        }

        [Fact]
        public void ANewRequestStopsTheOneStillUnderWay()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            // The first request is left waiting on the server until Release is set.
            var driver = NewDriver(server, "/held");
            var answers = new List<string>();
            driver.onGetDataDelegate = s => answers.Add(HttpDataLocalServer.Parse(s)["path"]);

            driver.GetDataLogic();
            // Waiting until the server sees the first request ensures the second one really
            // interrupts a request under way.
            Assert.True(EngineHost.FramesUntil(() => server.Requests.Count == 1));
            driver.url = server.Url("/new");
            // Starting again stops the held request before the driver sends to the new path.
            driver.GetDataLogic();
            Assert.True(EngineHost.FramesUntil(() => answers.Count > 0));
            // Once released, the held answer could come back, and the check below finds that it
            // never reaches the delegate.
            server.Release.Set();
            // This wait is expected to time out after 1 second, and its result is ignored.
            EngineHost.FramesUntil(() => answers.Count > 1, 1f);
            // Only the newer request's answer was delivered.
            Assert.Equal(new[] { "/new" }, answers);
        }

        [Fact]
        public void AnImageAnswerReachesTheImageDelegateAndANonImageTheErrorDelegate()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var driver = NewDriver(server, "/picture.png");
            driver.m_HTTPRequestType = HTTP_RequestType.GET;
            // With isImageResponse set, the decoded texture goes to the image delegate instead of
            // text going to the data delegate.
            driver.isImageResponse = true;
            Texture2D image = null;
            string error = null;
            driver.onGetImageDelegate = t => image = t;
            driver.onGetErrorDataDelegate = s => error = s;

            driver.GetDataLogic();
            Assert.True(EngineHost.FramesUntil(() => image != null || error != null));
            Assert.Null(error);
            // The server's image for this path is 3 by 2 pixels.
            Assert.Equal((3, 2), (image.width, image.height));

            // Clearing the image lets the next wait see only the new outcome.
            image = null;
            driver.url = server.Url("/text");
            driver.GetDataLogic();
            Assert.True(EngineHost.FramesUntil(() => image != null || error != null));
            Assert.Null(image);
            // A text answer cannot be decoded as an image, so it ends in the driver's fixed error
            // message.
            Assert.Equal("无法解析为图片数据", error);
        }

        [Fact]
        public void ARequestToAPortWhereNothingListensReachesTheErrorDelegate()
        {
            EngineHost.Boot();
            var driver = new GameObject("driver").AddComponent<WWWDataDriver>();
            // FreePort gives a port with no listener, so the connection fails.
            driver.url = $"http://127.0.0.1:{HttpDataLocalServer.FreePort()}/none";
            string text = null, error = null;
            driver.onGetDataDelegate = s => text = s;
            driver.onGetErrorDataDelegate = s => error = s;

            driver.GetDataLogic();

            Assert.True(EngineHost.FramesUntil(() => text != null || error != null));
            Assert.Null(text);
            // The error delegate receives a non-empty message, and the data delegate receives
            // nothing.
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void EnablingFetchesOnlyInOnEnableMode()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var go = new GameObject("driver");
            // Creating the object inactive keeps OnEnable from running when the component is
            // added.
            go.SetActive(false);
            var driver = go.AddComponent<WWWDataDriver>();
            driver.url = server.Url("/on-enable");
            int answers = 0;
            driver.onGetDataDelegate = _ => answers++;

            // In the default update mode, enabling starts no request, and 0.3 s of frames confirm
            // that nothing arrives.
            go.SetActive(true);
            EngineHost.FramesUntil(() => false, 0.3f);
            Assert.Equal(0, answers);

            // In OnEnable mode, each activation fetches once.
            driver.m_dataUpdateType = dataUpdateIntervalType.OnEnable;
            go.SetActive(false);
            go.SetActive(true);
            Assert.True(EngineHost.FramesUntil(() => answers == 1));
            go.SetActive(false);
            go.SetActive(true);
            Assert.True(EngineHost.FramesUntil(() => answers == 2));
            EngineHost.FramesUntil(() => false, 0.3f);
            // There is exactly one request per activation, with no repeats.
            Assert.Equal(2, server.Requests.Count);
        }

        [Fact]
        public void TimeIntervalModeFetchesEveryIntervalUntilStopped()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var driver = NewDriver(server, "/poll");
            var times = new List<float>();
            driver.onGetDataDelegate = _ => times.Add(Time.realtimeSinceStartup);

            driver.SetDataUpdateInterval(dataUpdateIntervalType.TimeInterval, 60);
            // The second call replaces the 60 s schedule with a 1 s one; otherwise no answer would
            // arrive within the wait.
            driver.SetDataUpdateInterval(dataUpdateIntervalType.TimeInterval, 1);
            Assert.True(EngineHost.FramesUntil(() => times.Count == 3, 20));
            // Gaps of at least 1 s show the interval is honoured, and the upper bound allows for
            // slow frames.
            for (int i = 1; i < 3; i++) Assert.InRange(times[i] - times[i - 1], 1f, 6f);

            // StopDataLogic cancels the schedule.
            driver.StopDataLogic();
            float stoppedAt = Time.realtimeSinceStartup;
            EngineHost.FramesUntil(() => Time.realtimeSinceStartup > stoppedAt + 3, 20);
            // No answer arrived in the 3 s after stopping.
            Assert.Equal(3, times.Count);
        }

        [Fact]
        public void EndlessLoopModeFetchesAgainAsSoonAsEachAnswerArrives()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var driver = NewDriver(server, "/endless");
            // With a 60 s interval, three answers could not arrive within the wait if the interval
            // were used.
            driver.dataUpdateInterval = 60;
            int answers = 0;
            driver.onGetDataDelegate = _ => answers++;
            float start = Time.realtimeSinceStartup;

            // endlessLoop starts the next request as soon as each answer arrives.
            driver.SetDataUpdateInterval(dataUpdateIntervalType.endlessLoop);

            Assert.True(EngineHost.FramesUntil(() => answers == 3, 20));
            // The elapsed time is well under the 60 s interval, so the interval was not used.
            Assert.True(Time.realtimeSinceStartup - start < 60);
            // Stopping ends the loop before the server is disposed.
            driver.StopDataLogic();
        }
    }
}
