// Stand-in for the host's web server: an HttpListener on 127.0.0.1 hands each request to an
// ASP.NET application (System.Web.Hosting.ApplicationHost) through a SimpleWorkerRequest that
// passes the verb, the body, Content-Type/Content-Length and Cookie, and collects the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WvHost
{
    [Serializable]
    public class Reply
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];
    }

    /// <summary>Lives in the ASP.NET application's domain and runs one request there.</summary>
    public class Gateway : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;

        /// <summary>Runs a request that came in on the given port; the site's root is its home page.</summary>
        public Reply Process(int port, string verb, string path, string query, Dictionary<string, string> headers, byte[] body)
        {
            var reply = new Reply();
            string page = path.TrimStart('/');
            var wr = new WorkerRequest(page.Length == 0 ? "Default.aspx" : page, query, verb, headers, body, reply) { Port = port };
            HttpRuntime.ProcessRequest(wr);
            wr.Done.WaitOne();
            return reply;
        }
    }

    /// <summary>
    /// SimpleWorkerRequest on its own answers every request as a GET on port 80, with no request
    /// headers and no body. The overrides below pass through the listener's verb, its port, the
    /// request headers and the body.
    /// </summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string _page;
        private readonly string _verb;
        private readonly Dictionary<string, string> _headers;
        private readonly byte[] _body;
        private readonly Reply _reply;
        private readonly MemoryStream _out = new MemoryStream();
        public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
        public int Port;

        public WorkerRequest(string page, string query, string verb, Dictionary<string, string> headers, byte[] body, Reply reply)
            : base(page, query, TextWriter.Null)
        {
            _page = page; _verb = verb; _headers = headers; _body = body; _reply = reply;
        }

        // Mono's SimpleWorkerRequest takes what follows the first folder as path info: the site's
        // files in folders (scripts, the parts' assets) are served by their whole path.
        public override string GetFilePath() => "/" + _page;
        public override string GetUriPath() => "/" + _page;
        public override string GetPathInfo() => "";
        public override string GetFilePathTranslated() => Path.Combine(HttpRuntime.AppDomainAppPath, _page);

        public override string GetHttpVerbName() => _verb;
        public override string GetServerName() => "127.0.0.1";
        public override int GetLocalPort() => Port;

        public override string GetKnownRequestHeader(int index)
        {
            string name = GetKnownRequestHeaderName(index);
            return _headers.TryGetValue(name, out var v) ? v : null;
        }

        public override string GetUnknownRequestHeader(string name) => _headers.TryGetValue(name, out var v) ? v : null;

        public override string[][] GetUnknownRequestHeaders() =>
            _headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();

        public override byte[] GetPreloadedEntityBody() => _body;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int GetTotalEntityBodyLength() => _body.Length;
        public override int GetPreloadedEntityBodyLength() => _body.Length;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _reply.Status = statusCode; _reply.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) =>
            _reply.Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));

        public override void SendUnknownResponseHeader(string name, string value) =>
            _reply.Headers.Add(new KeyValuePair<string, string>(name, value));

        public override void SendResponseFromMemory(byte[] data, int length) => _out.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename))
            {
                f.Seek(offset, SeekOrigin.Begin);
                var buf = new byte[length < 0 ? f.Length - offset : length];
                int read = f.Read(buf, 0, buf.Length);
                _out.Write(buf, 0, read);
            }
        }

        public override void EndOfRequest()
        {
            _reply.Body = _out.ToArray();
            Done.Set();
        }
    }

    public static class Program
    {
        public static int Port;

        public static int Main(string[] args)
        {
            string site = Path.GetFullPath(args[0]);
            Port = int.Parse(args.Length > 1 ? args[1] : "8080");
            var gateway = (Gateway)ApplicationHost.CreateApplicationHost(typeof(Gateway), "/", site);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Console.WriteLine($"wvSuite host: http://127.0.0.1:{Port}/");
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    var headers = ctx.Request.Headers.AllKeys.ToDictionary(k => k, k => ctx.Request.Headers[k], StringComparer.OrdinalIgnoreCase);
                    byte[] body;
                    using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                    var reply = gateway.Process(Port, ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Request.Url.Query.TrimStart('?'), headers, body);
                    ctx.Response.StatusCode = reply.Status;
                    foreach (var h in reply.Headers)
                    {
                        if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) ctx.Response.ContentType = h.Value;
                        else if (h.Key.Equals("Location", StringComparison.OrdinalIgnoreCase)) ctx.Response.RedirectLocation = h.Value;
                        else ctx.Response.Headers.Add(h.Key, h.Value);
                    }
                    ctx.Response.ContentLength64 = reply.Body.Length;
                    ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }
    }
}
