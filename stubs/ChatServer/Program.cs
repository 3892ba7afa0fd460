// Stand-in for the chat-completions service (api.deepseek.com is never called): a small HTTP server on 127.0.0.1.
// POST /chat/completions takes the request body that ChatApi_DeepSeek sends and answers with a reply built from
// that request (the roles it received and the last user message, token counts from the texts' lengths), whole or
// as server-sent "data:" lines ending with "data: [DONE]" when the request asks to stream.
// GET /files/NAME?repeat=N answers with NAME repeated N times (for downloads).
// Run: dotnet run --project stubs/ChatServer -- PORT [KEY]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ChatServer
{
    /// <summary>
    /// Main reads the port and optional key, builds a ChatStandIn, and blocks until Ctrl+C. The
    /// constructor starts the listener and the accept loop right away. Each accepted request runs
    /// Handle on its own task, which routes by method and path, turns any exception into a 500 JSON
    /// error, and closes the response in a finally block. Chat validates the body in order: key,
    /// JSON shape, roles, then model. Only after that does it answer whole or as a stream of
    /// chunks.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ChatServer PORT [KEY]");
                return 2;
            }
            string key = args.Length > 1 ? args[1] : ChatStandIn.DefaultKey;
            using var server = new ChatStandIn(port, key) { Log = Console.Out };
            Console.WriteLine($"Chat stand-in on {server.CompletionsUrl} (key {key}); Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }

    /// Stand-in for the chat-completions service, listening on 127.0.0.1 at the given port.
    public sealed class ChatStandIn : IDisposable
    {
        public const string DefaultKey = "sk-stand-in";
        public static readonly string[] Models = { "deepseek-chat", "deepseek-reasoner" };
        static readonly string[] Roles = { "system", "user", "assistant" };

        readonly HttpListener listener = new HttpListener();
        int served;

        public int Port { get; }
        public string Key { get; }
        public TextWriter Log { get; set; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";
        public string CompletionsUrl => BaseUrl + "chat/completions";

        public ChatStandIn(int port, string key = DefaultKey)
        {
            Port = port;
            Key = key;
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            _ = Task.Run(AcceptLoop);
        }

        /// Starts on a port that is free on 127.0.0.1 at the time.
        public static ChatStandIn StartOnFreePort(string key = DefaultKey)
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try { return new ChatStandIn(port, key); }
                catch (HttpListenerException) when (attempt < 10) { }
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;
            Log?.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
            try
            {
                if (request.HttpMethod == "POST" && path == "/chat/completions")
                    await Chat(request, response);
                else if (request.HttpMethod == "GET" && path.StartsWith("/files/"))
                    await File(request, response, Uri.UnescapeDataString(path.Substring("/files/".Length)));
                else
                    await Error(response, 404, "not_found", $"No route for {request.HttpMethod} {path}");
            }
            catch (Exception ex)
            {
                Log?.WriteLine(ex);
                try { await Error(response, 500, "server_error", ex.Message); } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        static async Task File(HttpListenerRequest request, HttpListenerResponse response, string name)
        {
            int repeat = int.TryParse(request.QueryString["repeat"], out int n) ? n : 1;
            byte[] body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(name, repeat)));
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body);
        }

        async Task Chat(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["Authorization"] != "Bearer " + Key)
            {
                await Error(response, 401, "authentication_error", "the bearer key does not match this stand-in's key");
                return;
            }
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = await reader.ReadToEndAsync();

            var messages = new List<(string role, string content)>();
            string model;
            bool stream;
            try
            {
                using var document = JsonDocument.Parse(text);
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("messages", out var list)
                    || list.ValueKind != JsonValueKind.Array || list.GetArrayLength() == 0)
                {
                    await Error(response, 400, "invalid_request_error", "messages must be a non-empty array");
                    return;
                }
                foreach (var m in list.EnumerateArray())
                {
                    if (m.ValueKind != JsonValueKind.Object || !m.TryGetProperty("role", out var role) || role.ValueKind != JsonValueKind.String
                        || !m.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.String)
                    {
                        await Error(response, 400, "invalid_request_error", "each message needs a string role and content");
                        return;
                    }
                    messages.Add((role.GetString(), content.GetString()));
                }
                model = root.TryGetProperty("model", out var mo) && mo.ValueKind == JsonValueKind.String ? mo.GetString() : null;
                stream = root.TryGetProperty("stream", out var st) && st.ValueKind == JsonValueKind.True;
            }
            catch (JsonException ex)
            {
                await Error(response, 400, "invalid_request_error", "Failed to parse the request body as JSON: " + ex.Message);
                return;
            }
            string badRole = messages.Select(m => m.role).FirstOrDefault(r => !Roles.Contains(r));
            if (badRole != null)
            {
                await Error(response, 422, "invalid_request_error", $"role '{badRole}' is none of system, user, assistant");
                return;
            }
            if (!Models.Contains(model))
            {
                await Error(response, 422, "invalid_request_error", $"this stand-in serves no model named '{model}'");
                return;
            }

            // The reply: the roles received, in order, then the last user message.
            string lastUser = messages.LastOrDefault(m => m.role == "user").content ?? string.Empty;
            // Unlike the real service, which generates an answer with a model, the reply here only
            // echoes the request: for roles user then assistant then user with last message "hi",
            // it is "[user,assistant,user] hi".
            string reply = $"[{string.Join(",", messages.Select(m => m.role))}] {lastUser}";
            // The reasoning text is a fixed sentence with the message count, unlike the real
            // reasoning model, which produces its own reasoning.
            string reasoning = model == "deepseek-reasoner" ? $"Read {messages.Count} messages." : null;
            // Token counts here are character counts of the texts, not the real service's
            // tokenizer counts. Cache hits are always reported as 0, so every prompt token counts
            // as a miss.
            int promptTokens = messages.Sum(m => m.content.Length);
            int completionTokens = reply.Length + (reasoning?.Length ?? 0);
            var usage = new Dictionary<string, object>
            {
                ["prompt_tokens"] = promptTokens,
                ["completion_tokens"] = completionTokens,
                ["total_tokens"] = promptTokens + completionTokens,
                ["prompt_cache_hit_tokens"] = 0,
                ["prompt_cache_miss_tokens"] = promptTokens,
            };
            string id = "chatcmpl-" + Interlocked.Increment(ref served);
            long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            if (!stream)
            {
                var body = new Dictionary<string, object>
                {
                    ["id"] = id,
                    ["object"] = "chat.completion",
                    ["created"] = created,
                    ["model"] = model,
                    ["system_fingerprint"] = "fp_stand_in",
                    ["choices"] = new[]
                    {
                        new Dictionary<string, object>
                        {
                            ["index"] = 0,
                            ["message"] = new Dictionary<string, object> { ["role"] = "assistant", ["content"] = reply, ["reasoning_content"] = reasoning },
                            ["logprobs"] = null,
                            ["finish_reason"] = "stop",
                        }
                    },
                    ["usage"] = usage,
                };
                await Send(response, 200, "application/json", JsonSerializer.Serialize(body));
                return;
            }

            response.StatusCode = 200;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            var output = response.OutputStream;
            async Task Chunk(Dictionary<string, object> delta, string finishReason, object chunkUsage)
            {
                var chunk = new Dictionary<string, object>
                {
                    ["id"] = id,
                    ["object"] = "chat.completion.chunk",
                    ["created"] = created,
                    ["model"] = model,
                    ["system_fingerprint"] = "fp_stand_in",
                    ["choices"] = new[]
                    {
                        new Dictionary<string, object> { ["index"] = 0, ["delta"] = delta, ["logprobs"] = null, ["finish_reason"] = finishReason }
                    },
                    ["usage"] = chunkUsage,
                };
                await Write(output, "data: " + JsonSerializer.Serialize(chunk) + "\n\n");
            }
            await Chunk(new Dictionary<string, object> { ["role"] = "assistant", ["content"] = "" }, null, null);
            foreach (string piece in Pieces(reasoning))
                await Chunk(new Dictionary<string, object> { ["reasoning_content"] = piece }, null, null);
            foreach (string piece in Pieces(reply))
                await Chunk(new Dictionary<string, object> { ["content"] = piece }, null, null);
            await Chunk(new Dictionary<string, object> { ["content"] = "" }, "stop", usage);
            await Write(output, "data: [DONE]\n\n");
        }

        /// Splits a text into words, each with the spaces after it: "[user] hi there" gives "[user] ", "hi ", "there".
        static IEnumerable<string> Pieces(string text) =>
            text == null ? Enumerable.Empty<string>() : Regex.Matches(text, "[^ ]+ *| +").Select(m => m.Value);

        static async Task Write(Stream output, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            await output.WriteAsync(bytes);
            await output.FlushAsync();
        }

        static Task Error(HttpListenerResponse response, int status, string type, string message) =>
            Send(response, status, "application/json", JsonSerializer.Serialize(new { error = new { message, type, param = (string)null, code = (string)null } }));

        static async Task Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes);
        }
    }
}
