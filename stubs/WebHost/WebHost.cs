// Stand-in for Debian's xsp4, which does not start under Mono 6.8 (it needs TLS types that Mono.Security
// no longer has). It serves one ASP.NET application folder on 127.0.0.1 with the same System.Web runtime
// that xsp4 uses: an HttpListener hands each request (method, path, query, headers, body) to an
// ApplicationHost in the application's domain, which runs it through HttpRuntime.ProcessRequest.
// Usage: mono WebHost.exe <application folder> <port>; this assembly must also be in the folder's bin/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Listens on the loopback address only, so other machines cannot reach the application; xsp4
    /// listens on all interfaces by default.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = Path.GetFullPath(args[0]);
            int port = int.Parse(args[1]);
            ApplicationRequestHost host = (ApplicationRequestHost)ApplicationHost.CreateApplicationHost(typeof(ApplicationRequestHost), "/", root);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                // Requests are taken one at a time on this thread, so a slow page holds up every
                // later request; xsp4 serves requests concurrently.
                HttpListenerContext context = listener.GetContext();
                try
                {
                    byte[] body;
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(buffer);
                        body = buffer.ToArray();
                    }
                    string[] names = context.Request.Headers.AllKeys;
                    string[] values = names.Select(n => context.Request.Headers[n]).ToArray();
                    int status;
                    string[] responseHeaders;
                    byte[] response = host.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query.TrimStart('?'), names, values, body, out status, out responseHeaders);
                    context.Response.StatusCode = status;
                    for (int i = 0; i + 1 < responseHeaders.Length; i += 2)
                    {
                        if (string.Equals(responseHeaders[i], "Content-Type", StringComparison.OrdinalIgnoreCase))
                            context.Response.ContentType = responseHeaders[i + 1];
                        else if (!string.Equals(responseHeaders[i], "Content-Length", StringComparison.OrdinalIgnoreCase))
                            context.Response.AddHeader(responseHeaders[i], responseHeaders[i + 1]);
                    }
                    context.Response.OutputStream.Write(response, 0, response.Length);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    byte[] error = System.Text.Encoding.UTF8.GetBytes(ex.ToString());
                    context.Response.OutputStream.Write(error, 0, error.Length);
                }
                context.Response.Close();
            }
        }
    }

    /// <summary>Runs requests inside the application's domain.</summary>
    public class ApplicationRequestHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public byte[] Process(string method, string path, string query, string[] headerNames, string[] headerValues, byte[] body, out int status, out string[] responseHeaders)
        {
            RequestWorker worker = new RequestWorker(method, path.TrimStart('/'), query, headerNames, headerValues, body);
            HttpRuntime.ProcessRequest(worker);
            worker.Finished.WaitOne(TimeSpan.FromMinutes(2));
            status = worker.Status;
            responseHeaders = worker.ResponseHeaders.ToArray();
            return worker.Output.ToArray();
        }
    }

    /// <summary>A request with its method, headers and body; the response's status, headers and bytes are kept.</summary>
    public class RequestWorker : SimpleWorkerRequest
    {
        private readonly string m_method;
        private readonly Dictionary<string, string> m_headers;
        private readonly byte[] m_body;

        public RequestWorker(string method, string page, string query, string[] headerNames, string[] headerValues, byte[] body) : base(page, query, TextWriter.Null)
        {
            m_method = method;
            m_body = body;
            m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < headerNames.Length; i++)
                m_headers[headerNames[i]] = headerValues[i];
        }

        public MemoryStream Output { get; } = new MemoryStream();
        public List<string> ResponseHeaders { get; } = new List<string>();
        public int Status { get; private set; } = 200;
        public System.Threading.ManualResetEvent Finished { get; } = new System.Threading.ManualResetEvent(false);

        public override string GetHttpVerbName() { return m_method; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        /// <summary>
        /// The client address is always reported as loopback, where xsp4 reports the address the
        /// request actually came from.
        /// </summary>
        public override string GetRemoteAddress() { return "127.0.0.1"; }

        public override string GetKnownRequestHeader(int index)
        {
            string value;
            return m_headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return m_headers.TryGetValue(name, out value) ? value : null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return m_headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return m_body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { ResponseHeaders.Add(GetKnownResponseHeaderName(index)); ResponseHeaders.Add(value); }
        public override void SendUnknownResponseHeader(string name, string value) { ResponseHeaders.Add(name); ResponseHeaders.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length) { using (FileStream f = File.OpenRead(filename)) { f.Seek(offset, SeekOrigin.Begin); byte[] b = new byte[length]; int n = f.Read(b, 0, b.Length); Output.Write(b, 0, n); } }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { Finished.Set(); }
    }
}
