/*
 * Sends chat requests to an HTTP chat-completions endpoint and parses the replies. Request bodies
 * are built from ChatSystem messages, serialized under their Newtonsoft JsonProperty names, and
 * sent through the inherited SendRequest on the HttpClient created in the constructor. CallChat
 * makes one non-streaming call and returns a single ResponseBody. CallChatStream reads "data:"
 * lines, merges each parsed chunk into one ResponseStreamingBody and passes the running result to
 * a callback. Streaming bodies rebuild the text for each choice index from the accumulated deltas,
 * using one static StringBuilder shared by all instances.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.AI.Chat
{
    public class ChatApi_DeepSeek : ChatApiBase
    {
        public enum ChatModel
        {
            DeepSeek_V3, DeepSeek_R1
        }

        #region 基本数据

        private ResponseBody responseBody;
        /// <summary>
        /// Marked for Unity serialization; the apiKey and apiUrl overrides below read and write
        /// these two fields directly.
        /// </summary>
        [SerializeField]
        private string _apiKey = "YOUR_API_KEY";
        [SerializeField]
        private string _apiUri= "https://api.deepseek.com/chat/completions";
        public override string apiKey { get => _apiKey; set => _apiKey = value; }
        public override string apiUrl { get => _apiUri; set => _apiUri = value; }
        /// <summary>
        /// Model identifier strings, in the same order as the ChatModel members: index 0 is the
        /// chat model and index 1 the reasoner.
        /// </summary>
        public List<string> Model = new List<string>() { "deepseek-chat", "deepseek-reasoner" };

        /// <summary>
        /// Creates the HttpClient held in the inherited client field; the finalizer disposes this
        /// same client when the object is collected.
        /// </summary>
        public ChatApi_DeepSeek()
        {
            client = new HttpClient();
        }

        ~ChatApi_DeepSeek()
        {
            client.Dispose();
        }

        /// <summary>
        /// Builds the JSON body by hand; JsonConvert.ToString quotes and escapes each text, so a
        /// message such as He said "hi" becomes "He said \"hi\"" and the body stays valid JSON. On
        /// a non-success status it throws HttpRequestException; otherwise it returns the raw JSON
        /// unparsed.
        /// </summary>
        public async Task<string> CallChatSample(string message = "你好，深度求索！", string systemMessage = "你是一个好助手")
        {
            var response = await SendRequest(@"{
  ""messages"": [
{
""content"": " + JsonConvert.ToString(systemMessage) + @",
""role"": ""system""
},
{
""content"": " + JsonConvert.ToString(message) + @",
""role"": ""user""
}
],
""model"": ""deepseek-chat"",
""frequency_penalty"": 0,
""max_tokens"": 2048,
""presence_penalty"": 0,
""response_format"": {
""type"": ""text""
},
""stop"": null,
""stream"": false,
""stream_options"": null,
""temperature"": 1,
""top_p"": 1,
""tools"": null,
""tool_choice"": ""none"",
""logprobs"": false,
""top_logprobs"": null
}");
            // 检查是否成功
            response.EnsureSuccessStatusCode();

            // 读取返回的 JSON 响应
            return await response.Content.ReadAsStringAsync();
        }


        #endregion

        #region 请求参数类

        /// <summary>
        /// Serialized directly as the request JSON, with each JsonProperty name as the wire key.
        /// The defaults match the body hard-coded in CallChatSample, and Stream is overwritten by
        /// CallChat and CallChatStream.
        /// </summary>
        [Serializable]
        public class RequestBody : ChatApiBase.ChatRequest
        {
            [JsonProperty("messages")]
            public List<Message> Messages = new List<Message>();
            [JsonProperty("model")]
            public string Model = "deepseek-chat";
            [JsonProperty("frequency_penalty")]
            public int FrequencyPenalty = 0;
            [JsonProperty("max_tokens")]
            public int MaxTokens = 2048;
            [JsonProperty("presence_penalty")]
            public int PresencePenalty = 0;
            [JsonProperty("response_format")]
            public RequestFormat ResponseFormat = new RequestFormat();
            [JsonProperty("stop")]
            public object Stop = null;
            [JsonProperty("stream")]
            public bool Stream = false;
            [JsonProperty("stream_options")]
            public object Stream_options = null;
            [JsonProperty("temperature")]
            public int Temperature = 1;
            [JsonProperty("top_p")]
            public int Top = 1;
            [JsonProperty("tools")]
            public object[] Tools = null;
            [JsonProperty("tool_choice")]
            public string Tool_choice = "none";
            [JsonProperty("logprobs")]
            public bool Logprobs = false;
            [JsonProperty("top_logprobs")]
            public object Top_logprobs = null;
            public RequestBody() { }
            /// <summary>
            /// Converts each ChatSystem message with the given delegate, or with
            /// DefaultFormatRequestMessage when format is null, and appends the results to Messages
            /// in input order.
            /// </summary>
            public RequestBody(IEnumerable<ChatSystem.ChatMessage> messages, FormatRequestMessage format = null)
            {
                Messages.AddRange(messages.Select(a => format is null ? DefaultFormatRequestMessage(a) : format(a)));
            }
        }
        /// <summary>
        /// A single builder shared by every ResponseStreamingBody. GetMessageContent and
        /// GetMessageReasoningContent clear it on entry, so only the string each call returns keeps
        /// that result.
        /// </summary>
        static StringBuilder contentBuilder = new StringBuilder();


        /// <summary>
        /// Maps one ChatSystem message to one wire Message; the RequestBody constructor takes one
        /// of these.
        /// </summary>
        public delegate Message FormatRequestMessage(ChatSystem.ChatMessage chatMessage);

        /// <summary>
        /// Default mapping: the role goes through GetRoleName below and the content is copied;
        /// ReasoningContent is not carried over.
        /// </summary>
        public static FormatRequestMessage DefaultFormatRequestMessage = (ChatSystem.ChatMessage message) => new Message(GetRoleName(message.role), message.content);

        /// <summary>
        /// Converts roles to the wire role strings. Assert, and any value outside the enum such as
        /// the (ChatRole)(-1) default of a new ChatMessage, falls back to "user".
        /// </summary>
        public static string GetRoleName(ChatSystem.ChatRole role) => role switch
        {
            ChatSystem.ChatRole.System => "system",
            ChatSystem.ChatRole.User => "user",
            ChatSystem.ChatRole.Assistant => "assistant",
            _ => "user"
        };

        /// <summary>
        /// Used by requests and by non-streaming replies alike: requests fill only Role and
        /// Content, while replies may also fill ReasoningContent and ToolCalls.
        /// </summary>
        [Serializable]
        public class Message
        {
            [JsonProperty("content")]
            public string Content;
            [JsonProperty("reasoning_content")]
            public string ReasoningContent;
            [JsonProperty("tool_calls")]
            public object[] ToolCalls;
            [JsonProperty("role")]
            public string Role;
            public Message() { }
            public Message(string role,string content)
            {
                Role = role;
                Content = content;
            }
            /// <summary>
            /// Prints role, reasoning and content on separate lines; a null part leaves its line
            /// empty.
            /// </summary>
            public override string ToString()
            {
                return $"{Role}:\r\n{ReasoningContent}\r\n{Content}";
            }
        }
        /// <summary>
        /// Serializes as {"type":"text"} unless Type is changed.
        /// </summary>
        [Serializable]
        public class RequestFormat
        {
            [JsonProperty("type")]
            public string Type { get; set; } = "text";
            public RequestFormat() { }
        }

        #endregion
        #region 响应

        /// <summary>
        /// 响应体
        /// </summary>
        [Serializable]
        public class ResponseBody : ChatApiBase.ChatResponse
        {
            /// <summary>
            /// 唯一id
            /// </summary>
            [JsonProperty("id")]
            public string ID = string.Empty;
            [JsonProperty("object")]
            public string Object;
            [JsonProperty("choices")]
            public List<ResponseChoices> Choices = new List<ResponseChoices>();
            /// <summary>
            /// 响应选择的数量
            /// </summary>
            public int Count => Choices.Count;
            [JsonProperty("created")]
            public long Created = 0;
            [JsonProperty("model")]
            public string Model;
            [JsonProperty("system_fingerprint")]
            public string SystemFingerprint = string.Empty;
            [JsonProperty("usage")]
            public ResponseUsage Usage;
            /// <summary>
            /// 获取消息内容
            /// </summary>
            /// <param name="index">单词响应包含多个choices响应，通过index索引获取内容</param>
            /// <returns></returns>
            public string GetChoiceContent(int index = 0)
            {
                // Looks up by list position, not by each choice's Index field. An out-of-range
                // index gives an empty string, while a found choice whose Content is null gives
                // null.
                if (GetChoiceByIndex(index, out var choice))
                    return choice.Messages.Content;
                return string.Empty;
            }
            /// <summary>
            /// 获取推理内容
            /// </summary>
            /// <param name="index">单词响应包含多个choices响应，通过index索引获取内容</param>
            /// <returns></returns>
            public string GetChoiceReasoningContent(int index = 0)
            {
                // Uses the same positional lookup as GetChoiceContent but returns the reasoning
                // text, or an empty string when the index is out of range.
                if (GetChoiceByIndex(index, out var choice))
                    return choice.Messages.ReasoningContent;
                return string.Empty;
            }
            /// <summary>
            /// Bounds-checked lookup: a negative index, or one equal to or greater than Count, sets
            /// choice to null and returns false.
            /// </summary>
            private bool GetChoiceByIndex(int index, out ResponseChoices choice)
            {
                if (index >= 0 && index < Choices.Count)
                {
                    choice = Choices[index];
                    return true;
                }
                choice = null;
                return false;
            }
            /// <summary>
            /// Unlike GetChoiceByIndex, this matches the choice whose own Index field equals index,
            /// wherever it sits in the list; the first match wins.
            /// </summary>
            private bool FindChoiceByIndex(int index, out ResponseChoices choice)
            {
                choice = Choices.FirstOrDefault(a => a.Index == index);
                return choice != null;
            }
            /// <summary>
            /// Prints Created, converted by ConvertUnix2Date, as hours:minutes in parentheses,
            /// followed by the first choice; with no choices only the time appears.
            /// </summary>
            public override string ToString()
            {
                var choice = Choices.FirstOrDefault();
                return $"({ConvertUnix2Date(Created):HH:mm}){choice}";
            }
        }

        /// <summary>
        /// One choice of a non-streaming reply; Index stays -1 when the JSON omits it.
        /// </summary>
        [Serializable]
        public class ResponseChoices
        {
            [JsonProperty("message")]
            public Message Messages;
            [JsonProperty("logprobs")]
            public List<TokenLogprobs> Logprobs;
            [JsonProperty("finish_reason")]
            public string FinishReason;
            [JsonProperty("index")]
            public int Index = -1;
            public override string ToString()
            {
                return $"{Messages}";
            }
        }

        /// <summary>
        /// Log-probability entry for one token; TopLogprobs nests the same type for the alternative
        /// tokens.
        /// </summary>
        [Serializable]
        public class TokenLogprobs
        {
            [JsonProperty("token")]
            public string Token;
            [JsonProperty("logprob")]
            public float Logprob;
            [JsonProperty("bytes")]
            public byte[] Bytes;
            [JsonProperty("top_logprobs")]
            public List<TokenLogprobs> TopLogprobs;
        }
        /// <summary>
        /// Token counts; a value of -1 means the JSON did not supply that count.
        /// </summary>
        [Serializable]
        public class ResponseUsage
        {
            [JsonProperty("prompt_tokens")]
            public int PromptTokens = -1;
            [JsonProperty("completion_tokens")]
            public int CompletionTokens = -1;
            [JsonProperty("total_tokens")]
            public int TotalTokens = -1;
            [JsonProperty("prompt_tokens_details")]
            public ResponseUsageTokenDetail PromptTokensDetails = null;
            [JsonProperty("prompt_cache_hit_tokens")]
            public int PromptCacheHitTokens = -1;
            [JsonProperty("prompt_cache_miss_tokens")]
            public int PromptCacheMissTokens = -1;
        }
        [Serializable]
        public class ResponseUsageTokenDetail
        {
            public int CachedTokens = 0;
        }
        /// <summary>
        /// Accumulates a streamed reply: the first parsed chunk becomes the instance, and later
        /// chunks add their choices through JointBody. Choices therefore holds every delta in
        /// arrival order, possibly for several choice indexes.
        /// </summary>
        [Serializable]
        public class ResponseStreamingBody : ChatResponseStreaming
        {
            [JsonProperty("id")]
            public string ID = string.Empty;
            [JsonProperty("object")]
            public string Object = string.Empty;
            [JsonProperty("usage")]
            public ResponseUsage Usage;
            [JsonProperty("choices")]
            public List<ResponseStreamChoices> Choices = new List<ResponseStreamChoices>();
            [JsonProperty("created")]
            public long Created = -1;
            [JsonProperty("model")]
            public string Model = string.Empty;
            [JsonProperty("system_fingerprint")]
            public string SystemFingerprint = string.Empty;
            public ResponseStreamingBody() { }
            /// <summary>
            /// 将body的内容拼接到这个对象上
            /// </summary>
            /// <param name="body"></param>
            public void JointBody(ResponseStreamingBody body)
            {
                // Only choices and usage are merged. Usage keeps the first non-null value seen,
                // and id, model and the other header fields stay as they were in the first chunk.
                Choices.AddRange(body.Choices);
                if(Usage is null && body.Usage is not null)
                    Usage = body.Usage;
            }
            /// <summary>
            /// Records a failure as an extra choice whose delta content is the exception message.
            /// Its Index stays -1, so GetMessageByIndex returns it for any index and it appears in
            /// the joined text.
            /// </summary>
            public void AppendExceptionMessage(Exception ex)
            {
                Choices.Add(new ResponseStreamChoices()
                {
                    delta = new ResponseStreamChoicesContent()
                    {
                        Content = ex.Message,
                    }
                });

            }

            /// <summary>
            /// True when any accumulated delta carries non-empty content, for any choice index.
            /// </summary>
            public bool HasContent() => Choices.Any(a => !string.IsNullOrEmpty(a.delta.Content));

            public bool HasReasoningContent() => Choices.Any(a => !string.IsNullOrEmpty(a.delta.ReasoningContent));
            /// <summary>
            /// Concatenates the content of the deltas chosen by GetMessageByIndex; for example,
            /// deltas "Hel" and "lo" for index 0 give "Hello", and null parts add nothing.
            /// </summary>
            public string GetMessageContent(int index = 0)
            {
                contentBuilder.Clear();
                foreach (var choice in GetMessageByIndex(index))
                {
                    contentBuilder.Append(choice.delta.Content);
                }
                return contentBuilder.ToString();
            }
            /// <summary>
            /// Walks the choices the same way as GetMessageContent, but joins the reasoning text.
            /// </summary>
            public string GetMessageReasoningContent(int index = 0)
            {
                contentBuilder.Clear();
                foreach (var choice in GetMessageByIndex(index))
                {
                    contentBuilder.Append(choice.delta.ReasoningContent);
                }
                return contentBuilder.ToString();
            }
            /// <summary>
            /// Yields one contiguous run for an index. Choices with other non-negative indexes are
            /// skipped until the first match, a non-matching one after that ends the run, and a
            /// negative Index always counts as a match. The walk also stops after yielding a choice
            /// that has a finish reason. Example: indexes [0,1,1,0] with index 1 yield the two 1s,
            /// then stop at the final 0.
            /// </summary>
            IEnumerable<ResponseStreamChoices> GetMessageByIndex(int index)
            {
                bool validResult = false;
                foreach (var choice in Choices)
                {
                    if (choice.Index >= 0 && choice.Index != index)
                    {
                        if (validResult)
                            break;
                        else
                            continue;
                    }
                    validResult = true;
                    yield return choice;
                    if (!string.IsNullOrEmpty(choice.FinishReason))
                        break;
                }
            }
            /// <summary>
            /// Formats each delta with its own ToString and hands the list to MacroMath.Join with a
            /// comma separator argument.
            /// </summary>
            public override string ToString()
            {
                return MacroMath.Join(Choices, a => a.delta.ToString(), "", "", ",");
            }
        }
        [Serializable]
        public class ResponseStreamChoices
        {
            /// <summary>
            /// Has no JsonProperty; Newtonsoft binds it to the "delta" key by matching the field
            /// name.
            /// </summary>
            public ResponseStreamChoicesContent delta;
            [JsonProperty("index")]
            public int Index = -1;
            [JsonProperty("finish_reason")]
            public string FinishReason;
            public ResponseStreamChoices()
            {
            }
        }
        [Serializable]
        public class ResponseStreamChoicesContent
        {
            [JsonProperty("content")]
            public string Content;
            [JsonProperty("reasoning_content")]
            public string ReasoningContent;
            [JsonProperty("role")]
            public string Role;
            public ResponseStreamChoicesContent()
            {
            }
            /// <summary>
            /// Shows the reasoning while it is non-empty, otherwise the content; for example, role
            /// "assistant" with content "Hi" prints assistant:Hi, and a chunk with no role prints
            /// :Hi.
            /// </summary>
            public override string ToString()
            {
                return $"{Role}:{(string.IsNullOrEmpty(ReasoningContent) ? Content : ReasoningContent)}";
            }
        }

        #endregion

        static string streamDataStartText = "data:";
        /// <summary>
        /// Captures everything after the first "data:" in a line; the capture is trimmed before
        /// parsing.
        /// </summary>
        static Regex streamDataContentRegex = new Regex("data:(.*)", RegexOptions.Singleline);
        static string streamDataEndText = "[DONE]";
        /// <summary>
        /// End marker: "data:", at least one whitespace character, then [DONE]. It is tested before
        /// the content pattern, so the marker itself is never parsed as JSON.
        /// </summary>
        static Regex streamDataEndRegex = new Regex(@"data:\s+\[DONE\]", RegexOptions.Singleline);
        /// <summary>
        /// Sets Stream to false on the caller's own request object, so that object stays
        /// non-streaming afterwards. A non-success status throws before the body is read.
        /// </summary>
        public async Task<ResponseBody> CallChat(RequestBody request)
        {
            request.Stream = false;
            var response = await this.SendRequest(request);
            response.EnsureSuccessStatusCode();
            return await ReadResponseStringAsync<ResponseBody>(response);
        }
        /// <summary>
        /// Forces streaming, then reads the body line by line until the stream ends or the end
        /// marker arrives. Returns the accumulated body, or null if no data line was parsed.
        /// </summary>
        public async Task<ResponseStreamingBody> CallChatStream(RequestBody request, Action<ResponseStreamingBody> update)
        {
            request.Stream = true;
            var response = await this.SendRequest(request);
            response.EnsureSuccessStatusCode();
            DateTime timestamp = DateTime.Now;
            ResponseStreamingBody responseBody = null;
            using (var contentStream = await response.Content.ReadAsStreamAsync())
            using (var reader = new System.IO.StreamReader(contentStream, Encoding.UTF8, true, 4096, true))
            {
                string line = string.Empty;
                while (!reader.EndOfStream)
                {
                    line = await reader.ReadLineAsync();
                    // Blank lines only separate events and carry no data.
                    if (string.IsNullOrEmpty(line))
                        continue;
                    Match doneMatch = streamDataEndRegex.Match(line);
                    if (doneMatch.Success)
                        break;
                    // Lines without "data:" are skipped without calling update.
                    Match messageMatch = streamDataContentRegex.Match(line);
                    if(messageMatch.Success)
                    {
                        try
                        {
                            string message = messageMatch.Groups[1].Value.Trim();
                            var data = JsonConvert.DeserializeObject<ResponseStreamingBody>(message);
                            // The first chunk becomes the accumulator and later ones are merged
                            // into it, so update always sees the whole reply so far.
                            if (responseBody == null)
                                responseBody = data;
                            else
                                responseBody.JointBody(data);
                            timestamp = DateTime.Now;
                        }
                        catch (Exception ex)
                        {
                            // A parse failure before any chunk has been read ends the call with
                            // that exception. After that, the error is appended as text so the
                            // partial reply is kept.
                            if (responseBody == null)
                                throw ex;
                            else
                                responseBody.AppendExceptionMessage(ex);
                        }
                        // Runs after every data line that did not throw, including a later line
                        // that failed to parse, and always gets the same accumulator instance.
                        // Exceptions from the callback are logged and do not stop reading.
                        try
                        {
                            update?.Invoke(responseBody);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"流式数据更新函数执行时发生错误：{ex.Message}\r\n{ex.StackTrace}");
                        }
                    }
                }
            }
            return responseBody;
        }
        #region 错误分析


        static double silenceTimeout = 20;
        /// <summary>
        /// The info text from the base analysis is matched against status-code strings such as
        /// "401" and, when known, replaced with a Chinese description of cause and remedy; any
        /// other value is left as the base produced it. The return value always equals the base
        /// result.
        /// </summary>
        public override bool GetChatErrorAnalysis(string message, out string info)
        {
            if (base.GetChatErrorAnalysis(message, out info))
            {
                switch (info)
                {
                    case "400":
                        info = "格式错误 \r\n原因：请求体格式错误 \r\n解决方法：请根据错误信息提示修改请求体";
                        break;
                    case "401":
                        info = "认证失败 \r\n原因：API key 错误，认证失败 \r\n解决方法：请检查您的 API key 是否正确，如没有 API key，请先 创建 API key";
                        break;
                    case "402":
                        info = "余额不足 \r\n原因：账号余额不足 \r\n解决方法：请确认账户余额，并前往 充值 页面进行充值";
                        break;
                    case "422":
                        info = "参数错误 \r\n原因：请求体参数错误 \r\n解决方法：请根据错误信息提示修改相关参数";
                        break;
                    case "429":
                        info = "请求速率达到上限 \r\n原因：请求速率（TPM 或 RPM）达到上限 \r\n解决方法：请合理规划您的请求速率。";
                        break;
                    case "500":
                        info = "服务器故障 \r\n原因：服务器内部故障 \r\n解决方法：请等待后重试。若问题一直存在，请联系我们解决";
                        break;
                    case "503":
                        info = "服务器繁忙 \r\n原因：服务器负载过高 \r\n解决方法：请稍后重试您的请求";
                        break;
                    default: break;
                }
                return true;
            }
            return false;
        }

        #endregion
    }
}
