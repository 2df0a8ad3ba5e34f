/*
 * Runs ASP.NET pages in-process against a throwaway web root and hands back what each response
 * contained. WebSite lays out the root and asks ApplicationHost to create a WebHost inside the
 * ASP.NET application domain. Each Get call crosses into that domain, where WebHost feeds a
 * CapturingRequest to HttpRuntime and waits for its end-of-request signal. The captured status,
 * headers and body return as a WebResult, which is Serializable so it can be copied back across
 * the domain boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Branebex.Common.Tests.Web
{
    [Serializable]
    public class WebResult
    {
        public int Status { get; set; }
        public List<string> Headers { get; set; }
        public byte[] Body { get; set; }
        /// <summary>
        /// Always decodes as UTF-8, whatever charset the response declares.
        /// </summary>
        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public string Header(string name)
        {
            // Matches the "Name: " prefix without regard to case and returns the text after it
            // from the last match, so name "content-type" on "Content-Type: text/html" yields
            // "text/html". Returns null when no header matches.
            return Headers.Where(h => h.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase)).Select(h => h.Substring(name.Length + 2)).LastOrDefault();
        }
    }

    /// <summary>
    /// Mono's own ASP.NET runtime over a web root laid out by the tests, started in-process.
    /// </summary>
    public class WebSite : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
        private readonly WebHost host;

        public WebSite()
        {
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            // The new domain resolves WebHost and the code under test from the root's bin folder,
            // so the test assemblies are copied there.
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(Root, "bin", Path.GetFileName(dll)));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web", "web.config"), Path.Combine(Root, "web.config"));
            Directory.CreateDirectory(Path.Combine(Root, "Doc", "TempFile"));
            // The result is a remoting proxy, so Process runs in the ASP.NET domain.
            host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", Root);
        }

        public WebResult Get(string page, string query = "", string cookie = null, string userAgent = "Mozilla/5.0", string referer = null)
        {
            return host.Process(page, query, cookie, userAgent, referer);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    public class WebHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the proxy alive for as long as the site is used.
            return null;
        }

        public WebResult Process(string page, string query, string cookie, string userAgent, string referer)
        {
            var request = new CapturingRequest(page, query, cookie, userAgent) { Referer = referer };
            HttpRuntime.ProcessRequest(request);
            // Processing can finish on another thread. If EndOfRequest does not arrive within 30
            // seconds, whatever has been captured so far is returned.
            request.Done.WaitOne(TimeSpan.FromSeconds(30));
            return new WebResult { Status = request.Status, Headers = request.Headers, Body = request.Body.ToArray() };
        }
    }

    public class CapturingRequest : SimpleWorkerRequest
    {
        private readonly string cookie;
        private readonly string userAgent;
        public string Referer;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        /// <summary>
        /// Remains 200 when the runtime never calls SendStatus.
        /// </summary>
        public int Status = 200;
        /// <summary>
        /// Each entry is kept as "Name: value" text, the form WebResult.Header parses.
        /// </summary>
        public readonly List<string> Headers = new List<string>();
        public readonly MemoryStream Body = new MemoryStream();

        public CapturingRequest(string page, string query, string cookie, string userAgent)
            : base(page, query, TextWriter.Null)
        {
            this.cookie = cookie;
            this.userAgent = userAgent;
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderCookie) return cookie;
            if (index == HeaderUserAgent) return userAgent;
            if (index == HeaderReferer) return Referer;
            return base.GetKnownRequestHeader(index);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            Headers.Add(GetKnownResponseHeaderName(index) + ": " + value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Headers.Add(name + ": " + value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                // A negative length means the rest of the file from offset. For example, a
                // 100-byte file at offset 20 gives 80 bytes.
                var data = new byte[length < 0 ? file.Length - offset : length];
                file.Seek(offset, SeekOrigin.Begin);
                file.Read(data, 0, data.Length);
                Body.Write(data, 0, data.Length);
            }
        }

        public override void EndOfRequest()
        {
            // Releases the wait in WebHost.Process.
            Done.Set();
        }
    }
}
