/*
 * Runs an HttpListener in the background for the HTTP tests and records each request line in
 * Requests, in arrival order, for later assertions. The constructor picks a port, starts listening
 * and hands off to Serve, which loops on GetContextAsync and answers each context on its own task
 * through Answer. Parse turns an echoed answer back into a dictionary. Dispose sets Release before
 * stopping the listener, so a handler waiting on /held is let go.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using UnityEngine;

namespace DranoBex.Runtime.Tests
{
    // A server on 127.0.0.1 at a free port, answering each request on its own task. /status/N answers
    // status N, paths ending in .png a 3x2 PNG, anything else echoes the request as "name=value" lines
    // (see Parse); /held waits for Release first.
    public sealed class HttpDataLocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly int Port;
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
        /// <summary>
        /// Encoded once, when the type is initialized; the image test expects exactly these 3x2
        /// dimensions back.
        /// </summary>
        public static readonly byte[] Png = new Texture2D(3, 2).EncodeToPNG();

        public HttpDataLocalServer()
        {
            Port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
            // that HttpListener can take the number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public string Url(string path) => $"http://127.0.0.1:{Port}{path}";

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener is stopped, which is how the loop ends
                // after Dispose.
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                // Handler errors are swallowed, and the response is closed in every case, so the
                // client is not left waiting on an unfinished answer.
                _ = Task.Run(() => { try { Answer(ctx); } catch (Exception) { } finally { ctx.Response.Close(); } });
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            byte[] body;
            // The body is read first so it can be echoed, and so a /held request has been fully
            // received before it waits.
            using (var m = new MemoryStream()) { req.InputStream.CopyTo(m); body = m.ToArray(); }
            string path = req.Url.AbsolutePath;
            // Logged before the /held wait, so tests can see a held request arrive while it is
            // still unanswered.
            Requests.Enqueue(req.HttpMethod + " " + req.RawUrl);
            if (path == "/held") Release.Wait();
            byte[] answer;
            if (path.StartsWith("/status/"))
            {
                // "/status/" is 8 characters long, so "/status/404" yields status 404.
                ctx.Response.StatusCode = int.Parse(path.Substring(8));
                answer = Encoding.UTF8.GetBytes("failed");
            }
            else if (path.EndsWith(".png")) { ctx.Response.ContentType = "image/png"; answer = Png; }
            else
            {
                var o = new StringBuilder();
                o.Append("method=").Append(req.HttpMethod).Append('\n');
                o.Append("path=").Append(path).Append('\n');
                o.Append("content-type=").Append(req.ContentType).Append('\n');
                var query = HttpUtility.ParseQueryString(req.Url.Query);
                // ParseQueryString gives a null key for parts without '=', and those are skipped.
                foreach (string k in query.AllKeys.Where(k => k != null)) o.Append("query:").Append(k).Append('=').Append(query[k]).Append('\n');
                foreach (string k in req.Headers.AllKeys) o.Append("header:").Append(k).Append('=').Append(req.Headers[k]).Append('\n');
                string text = Encoding.UTF8.GetString(body);
                if (req.ContentType != null && req.ContentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    var form = HttpUtility.ParseQueryString(text);
                    foreach (string k in form.AllKeys.Where(k => k != null)) o.Append("form:").Append(k).Append('=').Append(form[k]).Append('\n');
                }
                // body comes last and has no closing newline, so Parse can split at "\nbody=" and
                // keep any newlines inside the body.
                o.Append("body=").Append(text);
                answer = Encoding.UTF8.GetBytes(o.ToString());
            }
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
        }

        // Reads an echo back into name -> value; "body" holds the rest of the text.
        public static Dictionary<string, string> Parse(string echo)
        {
            var d = new Dictionary<string, string>();
            int at = echo.IndexOf("\nbody=", StringComparison.Ordinal);
            // Each line is split at its first '=', so a value may itself contain '=', as in
            // query:a=1 &b=x.
            foreach (var line in echo.Substring(0, at).Split('\n'))
            {
                int eq = line.IndexOf('=');
                d[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            // Adding 6 skips the "\nbody=" marker itself.
            d["body"] = echo.Substring(at + 6);
            return d;
        }

        public void Dispose()
        {
            Release.Set();
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
