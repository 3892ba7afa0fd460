/*
 * Tests DataSourceBase, aliased Source, a component that sends an HTTP request to its url and
 * hands the answer to delegates and an event. Each test starts a local echo server, adds a Source
 * to a new GameObject and sets the request type, parameters or update mode. It then drives
 * GetDataLogic and pumps frames until a delegate fires. The echoed text is parsed so the test can
 * see exactly which method, form fields, headers, query and body reached the server. Two
 * DataSourceApi subclasses serve as parameter objects whose fields become form fields and headers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.Type.DataSource;
using UnityEngine;
using Xunit;
using Source = DranoBex.Runtime.Type.DataSource.DataSourceBase;

namespace DranoBex.Runtime.Tests
{
    public class HttpDataSearchApi : DataSourceApi
    {
        /// <summary>
        /// Form fields and headers are keyed by the field name, while the Rename name shows up only
        /// in the GetTargetRenameFlagFields check.
        /// </summary>
        [Rename("关键字")] public string keyword = "cats";
        [Rename("")] public int page = 2;
        /// <summary>
        /// Null, so the tests expect it to be left out of both the form and the headers.
        /// </summary>
        public string note = null;
    }

    /// <summary>
    /// Has no fields, so its bool conversion is expected to be false.
    /// </summary>
    public class HttpDataEmptyApi : DataSourceApi { }

    public class HttpDataSourceTests
    {
        static Source NewSource(HttpDataLocalServer server, string path)
        {
            var source = new GameObject("source").AddComponent<Source>();
            source.url = server.Url(path);
            return source;
        }

        static Dictionary<string, string> Send(Source source)
        {
            string text = null;
            // If the request fails, text stays null, FramesUntil returns false and the assertion
            // fails the test.
            source.onGetDataDelegate = s => text = s;
            source.GetDataLogic();
            Assert.True(EngineHost.FramesUntil(() => text != null));
            return HttpDataLocalServer.Parse(text);
        }

        [Fact]
        public void PostFillsFormAndHeadersFromAnApiObjectAndTheAnswerReachesEventAndDelegate()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/api");
            var api = new HttpDataSearchApi();
            source.SetParamater_Form(api);
            source.SetParamater_Header(api);
            string fromEvent = null;
            var onData = new Source.StringEvent();
            onData.AddListener(s => fromEvent = s);
            // onGetDataEvent is non-public, so it is set by reflection to check that the event
            // gets the same text as the delegate.
            typeof(Source).GetField("onGetDataEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, onData);

            var got = Send(source);

            Assert.Equal(HttpDataLocalServer.Parse(fromEvent), got);
            // No request type was set, so this relies on POST being the default.
            Assert.Equal("POST", got["method"]);
            Assert.Equal("cats", got["form:keyword"]);
            Assert.Equal("2", got["form:page"]);
            Assert.False(got.ContainsKey("form:note"));
            Assert.Equal("cats", got["header:keyword"]);
            Assert.Equal("2", got["header:page"]);
            Assert.False(got.ContainsKey("header:note"));

            // Only keyword is listed, even though page, with its empty Rename, is still sent in
            // the form and headers.
            Assert.Equal(new[] { ("cats", "关键字", "keyword") }, api.GetTargetRenameFlagFields().Select(f => ((string)f.value, f.rename.name, f.fieldName)));
            Assert.True((bool)api);
            Assert.False((bool)new HttpDataEmptyApi());
        }

        [Fact]
        public void PutAndPatchCarryTheStringOrTheFormAsPostDoes()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/verbs");
            source.HTTPRequestType = Source.HTTP_RequestType.PUT;
            source.SetParamater_String("{\"a\":1}");
            var got = Send(source);
            Assert.Equal(("PUT", "{\"a\":1}"), (got["method"], got["body"]));

            source.HTTPRequestType = Source.HTTP_RequestType.PATCH;
            // The upload type is reset to None just before SetParamater_Form, yet the form still
            // arrives, so the form setter is expected to choose the upload type itself.
            source.httpUploadDataType = Source.HTTP_UploadDataType.None;
            source.SetParamater_Form(new List<Source.FormParameter> { new() { key = "a", value = "1" } });
            got = Send(source);
            Assert.Equal(("PATCH", "1"), (got["method"], got["form:a"]));
        }

        [Fact]
        public void ANewRequestStopsTheOneStillUnderWay()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/held");
            var answers = new List<string>();
            source.onGetDataDelegate = s => answers.Add(HttpDataLocalServer.Parse(s)["path"]);

            source.GetDataLogic();
            // The server logs /held at once but does not answer until Release is set, so the first
            // request is still under way here.
            Assert.True(EngineHost.FramesUntil(() => server.Requests.Count == 1));
            source.url = server.Url("/new");
            source.GetDataLogic();
            Assert.True(EngineHost.FramesUntil(() => answers.Count > 0));
            server.Release.Set();
            // This wait is expected to time out: the stopped /held request must never deliver an
            // answer, which leaves only /new.
            EngineHost.FramesUntil(() => answers.Count > 1, 1f);
            Assert.Equal(new[] { "/new" }, answers);
        }

        [Fact]
        public void TheUploadTypeChoosesThePostBodyOrTheGetQuery()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/upload");
            source.SetParamater_Form(new List<Source.FormParameter> { new() { key = "a", value = "1" }, new() { key = "b", value = "2" } });

            // The string setter replaces the form set just above as the POST body, and its content
            // type is sent as given.
            source.SetParamater_String("{\"q\":\"猫\"}", "application/json");
            var got = Send(source);
            Assert.Equal("{\"q\":\"猫\"}", got["body"]);
            Assert.Equal("application/json", got["content-type"]);
            Assert.False(got.ContainsKey("form:a"));

            source.SetParamater_Bytes(Encoding.ASCII.GetBytes("raw-bytes"), "application/x-raw");
            got = Send(source);
            Assert.Equal(("raw-bytes", "application/x-raw"), (got["body"], got["content-type"]));

            string file = Path.Combine(Path.GetTempPath(), "HttpDataSource-" + server.Port + ".txt");
            File.WriteAllText(file, "text from a file");
            try
            {
                source.SetParamater_FilePath(file, "text/plain");
                got = Send(source);
                Assert.Equal(("text from a file", "text/plain"), (got["body"], got["content-type"]));

                // A file that cannot be read is an error, and no request goes out.
                source.SetParamater_FilePath(file + ".missing");
                string error = null;
                source.onGetErrorDataDelegate = s => error = s;
                int sent = server.Requests.Count;
                source.GetDataLogic();
                Assert.True(EngineHost.FramesUntil(() => error != null));
                // The count is unchanged, because a missing file fails before any request is sent.
                Assert.Equal(sent, server.Requests.Count);
            }
            finally { File.Delete(file); }

            source.SetParamater_String("{\"k\":\"v w\"}");
            // The form list is still held after later setters, so its value is changed in place.
            // "&" and "=" must be escaped for the value to come back whole.
            source.formParameters[0].value = "1 &b=x";
            source.HTTPRequestType = Source.HTTP_RequestType.GET;
            source.url = server.Url("/upload?lang=en");
            got = Send(source);
            Assert.Equal("GET", got["method"]);
            // On GET the URL's own lang query is kept, each form pair is added, and the string
            // parameter travels as the json query value; the body stays empty.
            Assert.Equal(("en", "1 &b=x", "2", "{\"k\":\"v w\"}"), (got["query:lang"], got["query:a"], got["query:b"], got["query:json"]));
            Assert.Equal("", got["body"]);
        }

        [Fact]
        public void ImagesErrorsAndUnreadableImagesReachTheirDelegates()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/photo.png");
            source.HTTPRequestType = Source.HTTP_RequestType.GET;
            source.isImageResponse = true;
            Texture2D image = null;
            string text = null, error = null;
            source.onGetImageDelegate = t => image = t;
            source.onGetDataDelegate = s => text = s;
            source.onGetErrorDataDelegate = s => error = s;
            void Fetch(string path)
            {
                // All three results are reset so the wait below sees only this fetch's result.
                image = null; text = error = null;
                source.url = server.Url(path);
                source.GetDataLogic();
                Assert.True(EngineHost.FramesUntil(() => image != null || text != null || error != null));
            }

            Fetch("/photo.png");
            Assert.Equal((3, 2), (image.width, image.height));
            Assert.Null(error);

            Fetch("/plain");
            // /plain answers with echo text, which cannot be decoded as an image, so a fixed error
            // message goes to the error delegate.
            Assert.Equal("无法解析为图片数据", error);
            Assert.Null(image);

            source.isImageResponse = false;
            Fetch("/status/500");
            Assert.Contains("500", error);
            // With a 500 status the text delegate is not called, and the error carries the status.
            Assert.Null(text);
        }

        [Fact]
        public void LoopModesRepeatAtTheirPaceAndManualStopsThem()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/loop");
            var times = new List<float>();
            source.onGetDataDelegate = _ => times.Add(Time.realtimeSinceStartup);

            // With a 3 second interval, three answers must arrive with gaps between 3 and 8
            // seconds.
            source.SetDataUpdateInterval(Source.DataUpdateIntervalType.TimeInterval, 3);
            Assert.True(EngineHost.FramesUntil(() => times.Count == 3, 20));
            for (int i = 1; i < 3; i++) Assert.InRange(times[i] - times[i - 1], 3f, 8f);

            source.SetDataUpdateInterval(Source.DataUpdateIntervalType.EndlessLoop);
            Assert.True(EngineHost.FramesUntil(() => times.Count == 8, 20));
            // The check starts at index 4, since times[3], the first endless-loop answer, may come
            // at any point after the last timed one.
            for (int i = 4; i < 8; i++) Assert.True(times[i] - times[i - 1] < 3f);

            source.SetDataUpdateInterval(Source.DataUpdateIntervalType.Manual);
            // Counted after switching to Manual; no further answer may arrive during the 3 seconds
            // that follow.
            int atStop = times.Count;
            float stoppedAt = Time.realtimeSinceStartup;
            EngineHost.FramesUntil(() => Time.realtimeSinceStartup > stoppedAt + 3, 20);
            Assert.Equal(atStop, times.Count);
        }

        [Fact]
        public void EnablingFetchesOnceInOnEnableModeAndLoopsOnlyInLoopModes()
        {
            EngineHost.Boot();
            using var server = new HttpDataLocalServer();
            var source = NewSource(server, "/enable");
            int answers = 0;
            source.onGetDataDelegate = _ => answers++;

            source.SetDataUpdateInterval(Source.DataUpdateIntervalType.OnEnable);
            // Turning the object off and on again runs its enable path, which in OnEnable mode
            // fetches once.
            source.gameObject.SetActive(false);
            source.gameObject.SetActive(true);
            Assert.True(EngineHost.FramesUntil(() => answers == 1));
            // Called directly to show that the loop does nothing outside the loop modes: after 6
            // seconds there is still one answer and one request.
            source.LoopGetDataLogic();
            float at = Time.realtimeSinceStartup;
            EngineHost.FramesUntil(() => Time.realtimeSinceStartup > at + 6, 20);
            Assert.Equal(1, answers);
            Assert.Single(server.Requests);
        }
    }
}
