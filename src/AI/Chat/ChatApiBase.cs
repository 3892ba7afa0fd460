/*
 * Talks to a chat-completion HTTP endpoint. It builds a JSON POST from the overridable apiUrl and
 * apiKey and sends it through the protected client, with a cancellation timeout, returning as soon
 * as the response headers arrive. The response is then read in one of two ways: whole, as one
 * TResponse, or line by line as a stream, where each matching chunk is deserialized and merged
 * through a caller-supplied callback. It also has helpers for pulling a status code out of
 * exception text, converting Unix seconds to a UTC date, and downloading a file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace DranoBex.Runtime.AI.Chat
{
    /// <summary>
    /// 实验性的开源Api进入默认值
    /// </summary>
    public abstract class ChatApiBase
    {
        /// <summary>
        /// Nothing in this class assigns client. SendRequest and DownloadFileAsync dereference it,
        /// so it must be set before either is called, or they throw NullReferenceException.
        /// </summary>
        protected HttpClient client;
        /// <summary>
        /// The setter always throws NotSupportedException. A subclass that wants a writable key
        /// must override both accessors.
        /// </summary>
        public virtual string apiKey { get => "YOUR_API_KEY"; set => throw new NotSupportedException(); }
        /// <summary>
        /// GetRequest reads this value on every call, so an override takes effect on the next
        /// request.
        /// </summary>
        public virtual string apiUrl { get => "https://api.deepseek.com/chat/completions"; set => throw new NotSupportedException(); }

        /// <summary>
        /// Seconds are multiplied by 1000 to get milliseconds, then by 10000 to get 100 ns ticks.
        /// For example, created = 60 gives 600,000,000 ticks, which is 00:01:00 UTC on 1 January
        /// 1970.
        /// </summary>
        public static DateTime ConvertUnix2Date(long created) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(created * 1000 * 10000);

        /// <summary>
        /// Matches a status code where HttpRequestException writes it, as in "404 (Not Found)";
        /// other numbers, such as an address, a port or a timeout, give no match.
        /// </summary>
        public static Regex HttpErrorCodeRegex = new Regex(@"\b([1-5]\d{2})(?= \()");
        /// <summary>
        /// With a message such as "Response status code does not indicate success: 404 (Not
        /// Found).", info becomes "404" and the method returns true. Text with no "ddd (" pattern
        /// gives an empty info and false.
        /// </summary>
        public virtual bool GetChatErrorAnalysis(string message, out string info)
        {
            Match match = HttpErrorCodeRegex.Match(message);
            if (match.Success)
            {
                info = match.Value;
                return true;
            }
            else
            {
                info = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// The URL and the bearer token are read from the properties at the moment this is called.
        /// </summary>
        protected HttpRequestMessage GetRequest(string body)
        {
            // 请求 - 头
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("Authorization", "Bearer " + apiKey);

            // 超时保护
            CancellationTokenSource cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromMinutes(5)); // 设置超时时间

            // 请求 - 体
            request.Content = new StringContent(body,null,"application/json");
            return request;
        }
        /// <summary>
        /// The token limits only the SendAsync call. Because of ResponseHeadersRead, the task
        /// finishes once the headers arrive, which leaves the body unread so
        /// ReadResponseStreamAsync can consume it as a stream. The caller owns the returned
        /// response.
        /// </summary>
        protected async Task<HttpResponseMessage> SendRequest(string body,TimeSpan cancelAfter)
        {
            // 请求 - 头
            HttpRequestMessage request = GetRequest(body);
            // 超时保护
            CancellationTokenSource cts = new CancellationTokenSource();
            cts.CancelAfter(cancelAfter); // 设置超时时间

            // 发送请求（使用流式传输）
            return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
        }
        /// <summary>
        /// Uses a default limit of 30 seconds.
        /// </summary>
        protected async Task<HttpResponseMessage> SendRequest(string body)
        {
            return await SendRequest(body,TimeSpan.FromSeconds(30));
        }
        /// <summary>
        /// The body is serialized with Newtonsoft's default settings, then sent through the
        /// 30-second overload.
        /// </summary>
        protected async Task<HttpResponseMessage> SendRequest<TRequest>(TRequest body) where TRequest : ChatRequest
        {
            string content = JsonConvert.SerializeObject(body); //序列化JSON内容

            // 在此保持使用good的异步所拿到的任务处理结果
            return await SendRequest(content);
        }

        /// <summary>
        /// Reads the entire body as a string before deserializing it. The status code is not
        /// checked here.
        /// </summary>
        protected async Task<TResponse> ReadResponseStringAsync<TResponse>(HttpResponseMessage response) where TResponse : ChatResponse
        {
            // 读取全部后，解析为C#类
            string responseContent = await response.Content.ReadAsStringAsync();
            // 反序列化字符串内容为实例化类型
            return JsonConvert.DeserializeObject<TResponse>(responseContent);
        }

        /// <summary>
        /// Lines are read until the stream ends or a line matches streamEndRegex, and empty lines
        /// are skipped. For a line matching streamContentRegex, its first capture group, trimmed,
        /// is parsed as a TResponse. The first parsed chunk becomes the result object, and every
        /// later chunk is passed to jointBody(result, chunk), which must fold the chunk into that
        /// same object because the reference is never replaced. A throw from deserialization or
        /// from update is logged and reading continues.
        /// </summary>
        protected async Task<TResponse> ReadResponseStreamAsync<TResponse>(HttpResponseMessage response, Regex streamEndRegex, Regex streamContentRegex,Action<TResponse,TResponse> jointBody,Action<TResponse> update,float silenceTimeout=5f,bool debugShowLog=false) where TResponse : ChatResponse
        {
            // Stays at default (null) until a chunk deserializes to a non-null value.
            TResponse responseBody = default;
            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
            using (StreamReader reader = new StreamReader(contentStream, Encoding.UTF8, true, 4096, true))
            {
                string line = string.Empty;
                // Set when the current line has already been logged, so the generic "Stream" and
                // "Stream Over" logs are suppressed for it.
                bool anyLog = false;
                while (!reader.EndOfStream)
                {
                    anyLog = false;
                    line = await reader.ReadLineAsync();
                    if (string.IsNullOrEmpty(line))
                        continue; // 跳过空行（但不该触发静默计时）
                    // 流的指示符处理，关键是处理了[DONE]的任务状态
                    if (streamEndRegex.Match(line).Success)
                    {
                        // This assignment copies debugShowLog into anyLog. When logging is off,
                        // the loop breaks silently. When it is on, the end line is logged and
                        // anyLog stays true, so the "Stream Over" log after the loop is skipped.
                        if (!(anyLog = debugShowLog))
                            break;
                        Debug.Log("<b>Stream End</b>\r\n" + line);
                        break;
                    }
                    // 解析对于好任务状态的可能性有更新
                    var messageMatch = streamContentRegex.Match(line);
                    if (messageMatch.Success)
                    {
                        // streamContentRegex must define capture group 1. Without it, Value is
                        // empty and deserialization yields nothing.
                        string message = messageMatch.Groups[1].Value.Trim();
                        try
                        {
                            TResponse data = JsonConvert.DeserializeObject<TResponse>(message);
                            // If the first chunk deserializes to null, the next chunk is tried as
                            // the first object instead.
                            if (responseBody == null)
                                responseBody = data;
                            else
                                jointBody(responseBody, data); // 流的更新函数，以让调用者合并到自己的API定义的内容
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"流式数据反序列化发生错误：{ex.Message}\r\n{ex.StackTrace}");
                        }
                        try
                        {
                            // This runs after every content line, including one whose
                            // deserialization threw. In that case update receives the previous
                            // accumulated object, or null.
                            update?.Invoke(responseBody);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"流式数据更新函数内发生错误：{ex.Message}\r\n{ex.StackTrace}");
                        }
                    }
                    // 没有任何日志信息与本行匹配，输出调试信息
                    if (debugShowLog && !anyLog)
                        Debug.Log("<b>Stream</b>\r\n" + line);
                }
                // 只有一个位置会导致循环退出，但不能捕获到触发核心库循环的数据项
                if (debugShowLog && !anyLog)
                    Debug.Log("<b>Stream Over</b>\r\n" + line);
            }
            // Returns null when no chunk was ever deserialized, for example when the stream ends
            // before any content line.
            return responseBody;
        }


        /// <summary>
        /// EnsureSuccessStatusCode throws before the file is opened, so a failed GET leaves the
        /// local path untouched. On success, FileMode.Create overwrites any existing file.
        /// </summary>
        protected async Task DownloadFileAsync(string url,string localFilePath)
        {
            using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (FileStream fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                {
                    await contentStream.CopyToAsync(fileStream);
                }
            }
        }
        /// <summary>
        /// Empty base type used as the constraint for SendRequest&lt;TRequest&gt;. Subclasses add
        /// the fields that get serialized.
        /// </summary>
        [Serializable]
        public class ChatRequest
        {

        }
        /// <summary>
        /// Empty base type used as the constraint for both Read methods. Subclasses define the
        /// fields that are deserialized.
        /// </summary>
        [Serializable]
        public class ChatResponse
        {

        }
        [Serializable]
        public class ChatResponseStreaming
        {

        }

    }

}
