using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ChatServer;
using DranoBex.Runtime.AI.Chat;
using Newtonsoft.Json.Linq;
using Xunit;
using static DranoBex.Runtime.AI.Chat.ChatApi_DeepSeek;

namespace DranoBex.Runtime.Tests
{
    public class ChatApiTests
    {
        /// <summary>
        /// Exposes DownloadFileAsync to the tests as Fetch.
        /// </summary>
        class Downloader : ChatApi_DeepSeek
        {
            public Task Fetch(string url, string path) => DownloadFileAsync(url, path);
        }

        static ChatApi_DeepSeek Api(ChatStandIn server) => new ChatApi_DeepSeek { apiUrl = server.CompletionsUrl, apiKey = ChatStandIn.DefaultKey };

        static RequestBody Ask(string text) => new RequestBody(new[] { new ChatSystem.ChatMessage(0, text, ChatSystem.ChatRole.User) });

        [Fact]
        public async Task CallChatSendsTheChainWithRolesModelAndKeyAndParsesTheReply()
        {
            using var server = ChatStandIn.StartOnFreePort();
            var api = Api(server);
            var link = new ChatSystem.ChatMessageLink();
            link.AddNewChat(ChatSystem.ChatRole.System, "Be brief.");
            link.AddNewChat(ChatSystem.ChatRole.User, "Hi");
            link.AddNewChat(ChatSystem.ChatRole.Assistant, "Hello!");
            // The Assert role goes out as "user", as the echoed role list below shows.
            var last = link.AddNewChat(ChatSystem.ChatRole.Assert, "and now?");
            var request = new RequestBody(link.GetChatsLink(last, 4, false)) { Model = api.Model[(int)ChatModel.DeepSeek_R1], Stream = true };
            // One second of slack on each side, because Created is a Unix time in whole seconds.
            var before = DateTime.UtcNow.AddSeconds(-1);

            var body = await api.CallChat(request);

            Assert.Equal("chatcmpl-1", body.ID);
            Assert.Equal("deepseek-reasoner", body.Model);
            var choice = Assert.Single(body.Choices);
            Assert.Equal((0, "stop", "assistant"), (choice.Index, choice.FinishReason, choice.Messages.Role));
            Assert.Equal("[system,user,assistant,user] and now?", body.GetChoiceContent());
            Assert.Equal("Read 4 messages.", body.GetChoiceReasoningContent());
            Assert.Equal((25, 53, 78), (body.Usage.PromptTokens, body.Usage.CompletionTokens, body.Usage.TotalTokens));
            Assert.InRange(ChatApiBase.ConvertUnix2Date(body.Created), before, DateTime.UtcNow.AddSeconds(1));

            // The formatter sends every message as role user with upper-cased content. These
            // arguments yield three messages.
            var formatted = new RequestBody(link.GetChatsLink(last, 2, true), m => new Message("user", m.content.ToUpperInvariant()));
            Assert.Equal("[user,user,user] AND NOW?", (await api.CallChat(formatted)).GetChoiceContent());
        }

        [Fact]
        public async Task CallChatStreamMergesEachChunkAndCallsUpdateAfterEach()
        {
            using var server = ChatStandIn.StartOnFreePort();
            var seen = new List<string>();
            ResponseStreamingBody updated = null;
            // A precise count (true), so the bound below covers this one call only.
            long allocated = GC.GetTotalAllocatedBytes(true);

            var body = await Api(server).CallChatStream(Ask("tell me more"), b => { updated = b; seen.Add(b.GetMessageContent()); });

            allocated = GC.GetTotalAllocatedBytes(true) - allocated;
            // Six updates: an empty first chunk, one per word, and a last chunk with no new text.
            // Choices keeps one entry per chunk, hence 6.
            Assert.Equal(new[] { "", "[user] ", "[user] tell ", "[user] tell me ", "[user] tell me more", "[user] tell me more" }, seen);
            // The callback receives the same object that is returned, merged in place.
            Assert.Same(updated, body);
            Assert.Equal(("deepseek-chat", 6, "stop"), (body.Model, body.Choices.Count, body.Choices.Last().FinishReason));
            Assert.Equal((12, 19, 31), (body.Usage.PromptTokens, body.Usage.CompletionTokens, body.Usage.TotalTokens));
            // 64 << 20 is 67,108,864 bytes.
            Assert.True(allocated < 64 << 20, $"one streamed reply allocated {allocated} bytes");
        }

        [Fact]
        public async Task CallChatStreamLogsAFailingUpdateAndReadsOn()
        {
            using var server = ChatStandIn.StartOnFreePort();
            int calls = 0;
            ResponseStreamingBody body = null;
            // Only the second update throws. The stream is still read to the end (five calls), and
            // the error is logged.
            var log = await TestLog.CaptureAsync(async () => body = await Api(server).CallChatStream(Ask("go on"), b => { if (++calls == 2) throw new InvalidOperationException("update broke"); }));

            Assert.Equal(5, calls);
            Assert.Equal("[user] go on", body.GetMessageContent());
            Assert.Contains("[Error]", log);
            Assert.Contains("update broke", log);
        }

        [Fact]
        public async Task CallChatSampleReturnsTheRawJsonWithTheTextsEscaped()
        {
            using var server = ChatStandIn.StartOnFreePort();

            // The quotes and the newline must survive escaping into the JSON body.
            var reply = JObject.Parse(await Api(server).CallChatSample("say \"hi\"\nthen stop", "你是一个好助手"));

            Assert.Equal("[system,user] say \"hi\"\nthen stop", (string)reply["choices"][0]["message"]["content"]);
            Assert.Equal("deepseek-chat", (string)reply["model"]);
            Assert.Equal(25, (int)reply["usage"]["prompt_tokens"]);
        }

        [Fact]
        public async Task RefusedRequestsRaiseHttpErrorsThatGetChatErrorAnalysisExplains()
        {
            using var server = ChatStandIn.StartOnFreePort();
            var wrongKey = new ChatApi_DeepSeek { apiUrl = server.CompletionsUrl };
            var api = Api(server);

            var ex = await Assert.ThrowsAsync<HttpRequestException>(() => wrongKey.CallChat(Ask("hi")));
            Assert.True(wrongKey.GetChatErrorAnalysis(ex.Message, out string info));
            Assert.StartsWith("认证失败", info);
            // A null update callback is enough here because the request is refused first.
            await Assert.ThrowsAsync<HttpRequestException>(() => wrongKey.CallChatStream(Ask("hi"), null));

            // An empty RequestBody is rejected as malformed.
            ex = await Assert.ThrowsAsync<HttpRequestException>(() => api.CallChat(new RequestBody()));
            Assert.True(api.GetChatErrorAnalysis(ex.Message, out info));
            Assert.StartsWith("格式错误", info);

            // An unknown path gives a plain 404, which the analysis returns as just the code.
            var nowhere = new ChatApi_DeepSeek { apiUrl = server.BaseUrl + "v2/none", apiKey = ChatStandIn.DefaultKey };
            ex = await Assert.ThrowsAsync<HttpRequestException>(() => nowhere.CallChatSample());
            Assert.True(api.GetChatErrorAnalysis(ex.Message, out info));
            Assert.Equal("404", info);

            // A free port with nothing listening refuses the connection. With no HTTP status, the
            // analysis returns false and an empty string.
            var refused = new ChatApi_DeepSeek { apiUrl = $"http://127.0.0.1:{HttpDataLocalServer.FreePort()}/chat", apiKey = ChatStandIn.DefaultKey };
            ex = await Assert.ThrowsAsync<HttpRequestException>(() => refused.CallChat(Ask("hi")));
            Assert.False(api.GetChatErrorAnalysis(ex.Message, out info));
            Assert.Equal(string.Empty, info);
        }

        [Fact]
        public async Task DownloadFileAsyncWritesTheFetchedFileAndFailsBeforeCreatingOne()
        {
            using var server = ChatStandIn.StartOnFreePort();
            var api = new Downloader();
            string dir = Path.Combine(AppContext.BaseDirectory, "ChatDownloads");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "rows.txt");
            string missing = Path.Combine(dir, "missing.txt");
            // Pre-filled with longer text, so the download must replace the whole file, not just
            // overwrite its start.
            File.WriteAllText(path, "an older and much longer file that the download replaces");
            try
            {
                // 20000 repeats of the 7-character name give 140,000 characters.
                await api.Fetch(server.BaseUrl + "files/row.txt?repeat=20000", path);
                Assert.Equal(string.Concat(Enumerable.Repeat("row.txt", 20000)), File.ReadAllText(path));

                await Assert.ThrowsAsync<HttpRequestException>(() => api.Fetch(server.BaseUrl + "nothing/here", missing));
                // A failed fetch leaves no file at the target path.
                Assert.False(File.Exists(missing));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
