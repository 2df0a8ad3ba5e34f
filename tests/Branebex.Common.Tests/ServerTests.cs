/*
 * Runs library clients against real services on loopback and against servers the tests start
 * themselves. The library side covers the cache providers, WebDAV upload and delete, SMTP/POP3
 * mail, archive tools, HttpClient against an HttpListener, and MobileMQ against WebSocket servers.
 * xUnit builds a new instance per test, so each test gets its own temporary folder: the
 * constructor creates it and Dispose deletes it recursively. FreePort picks an unused port and
 * WaitFor polls a condition for up to ten seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Branebex.Common.Cache;
using Branebex.Common.Mail;
using Branebex.Common.Mobile;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Branebex.Common.Tests
{
    // Talks to the servers that .ci/servers starts on loopback, and to listeners the tests start.
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// A new guid per instance keeps folders of concurrent or earlier runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "srv-" + Guid.NewGuid().ToString("N"));

        public ServerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Serializable lets the memcached client store it and hand it back as an Entry on a raw
        /// read.
        /// </summary>
        [Serializable]
        public class Entry
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Checks the shared ICacheProvider contract. Add stores only when the key is missing and
        /// returns what is then stored, Set overwrites and Remove deletes. The stored function maps
        /// a written value to the form Get returns it in.
        /// </summary>
        private static void CheckCacheProvider(ICacheProvider cache, Func<object, object> stored)
        {
            var key = Guid.NewGuid().ToString("N");
            var expiry = DateTime.UtcNow.AddMinutes(5);
            Assert.Null(cache.Get(key));
            Assert.Equal("one", cache.Add(key, "one", expiry));
            // The key already holds "one", so this Add leaves it and returns "one" in stored form,
            // not "two".
            Assert.Equal(stored("one"), cache.Add(key, "two", expiry));
            Assert.Equal(stored("one"), cache.Get(key));
            cache.Set(key, "three", expiry);
            Assert.Equal(stored("three"), cache.Get(key));
            cache.Remove(key);
            Assert.Null(cache.Get(key));
        }

        [Fact]
        public void MembaseCacheProviderUsesMemcached()
        {
            CheckCacheProvider(new MembaseCacheProvider(), value => value);
            var cache = new MembaseCacheProvider();
            cache.Set("entry", new Entry { Name = "n" }, DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("n", ((Entry)cache.Get("entry")).Name);
            // The raw client finds the value under "test_entry", so the provider stores each key
            // with a "test_" prefix.
            Assert.True(MembaseCacheProvider.Client.TryGet("test_entry", out object raw));
            Assert.Equal("n", ((Entry)raw).Name);
        }

        [Fact]
        public void XXProviderUsesTheXixicacheService()
        {
            // This provider hands values back JSON-quoted, so "one" reads as "\"one\"".
            CheckCacheProvider(new XXProvider(), value => "\"" + value + "\"");
            var cache = new XXProvider();
            // The value mixes &, + and #, checking that each comes back unchanged.
            cache.Set("odd", "a&b+c#d", DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("\"a&b+c#d\"", cache.Get("odd"));
        }

        [Fact]
        public void FileManagerAndUpLoadUseWebDav()
        {
            var manager = new FileManager();
            var name = Guid.NewGuid().ToString("N") + ".txt";
            Assert.False(manager.IsFileExist(name));
            // Both the byte array and the stream overload write to the WebDAV root, which is also
            // served over HTTP on port 28080.
            Assert.True(manager.UploadFile(Encoding.UTF8.GetBytes("bytes"), name));
            Assert.True(manager.IsFileExist(name));
            Assert.True(manager.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("stream")), "s-" + name));
            Assert.Equal("stream", new WebClient().DownloadString("http://localhost:28080/s-" + name));

            // UpLoad with a name that already exists stores a numbered copy, e.g. "<guid>.txt"
            // becomes "<guid>(1).txt", and returns that copy's full URL.
            var url = new UpLoad().UpLoadFile(Encoding.UTF8.GetBytes("again"), name);
            var second = Path.GetFileNameWithoutExtension(name) + "(1).txt";
            Assert.Equal("http://localhost:28080/" + second, url);
            Assert.Equal("again", new WebClient().DownloadString(url));

            Assert.True(manager.DeleteFile(name));
            Assert.False(manager.IsFileExist(name));
            // Deleting a missing file returns false and leaves a non-empty ErrorMessage.
            Assert.False(manager.DeleteFile(name));
            Assert.NotEqual("", manager.ErrorMessage);
            // These delete the other two uploads; their results are ignored.
            manager.DeleteFile(second);
            manager.DeleteFile("s-" + name);
        }

        [Fact]
        public void MailIsSentAndReceived()
        {
            // The guid in the subject picks this message out of whatever the mailbox already
            // holds.
            var subject = "subject " + Guid.NewGuid();
            MailHelper.SendMail("mailuser@localhost", subject, "<p>正文</p>");
            var deadline = DateTime.Now.AddSeconds(10);
            LumiSoft.Net.Mail.Mail_Message mail = null;
            // Delivery is not immediate, so the mailbox is polled every 200 ms until the message
            // shows up or ten seconds pass.
            while (mail == null && DateTime.Now < deadline)
            {
                mail = MailHelper.ReceiveMail("mailuser@localhost").FirstOrDefault(m => m.Subject == subject);
                if (mail == null) Thread.Sleep(200);
            }
            Assert.NotNull(mail);
            Assert.Equal("<p>正文</p>", mail.BodyHtml.Trim());

            // Each failing case runs in its own AppDomain through OtherConfig, because mail
            // settings are read once per process. Port 1 has no SMTP server, so the send fails
            // with an SmtpException wrapped in SendMailException.
            var settings = new Dictionary<string, string> { { "Mail_SMTPServer", "localhost" }, { "Mail_SMTPPort", "1" }, { "Mail_UserName", "u" }, { "Mail_Password", "p" } };
            Assert.Equal("SendMailException:邮件发送失败，详情请参考InnerException:SmtpException", OtherConfig.Run(settings, "SendMail"));
            settings.Remove("Mail_SMTPServer");
            // A missing server or password makes SendMail throw SendMailException with no inner
            // exception. ReceiveMail with these settings fails for lack of a POP3 server.
            Assert.Equal("SendMailException:请指定发送邮件的STMP服务器地址。:", OtherConfig.Run(settings, "SendMail"));
            settings["Mail_SMTPServer"] = "localhost";
            settings.Remove("Mail_Password");
            Assert.Equal("SendMailException:请指定发送邮件的账号和密码。:", OtherConfig.Run(settings, "SendMail"));
            Assert.Equal("SendMailException:请指定发送邮件的POP3服务器地址。:", OtherConfig.Run(settings, "ReceiveMail"));
        }

        [Fact]
        public void WinRarMovesFilesIntoArchivesAndExtracts()
        {
            var file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "rar");
            var archive = Path.Combine(folder, "a.rar");
            // Rar moves the file into the archive, so the source no longer exists afterwards.
            Assert.True(WinRAR.Rar(file, archive));
            Assert.False(File.Exists(file));
            Assert.True(WinRAR.unRar(archive, Path.Combine(folder, "out")));
            Assert.Equal("rar", File.ReadAllText(Path.Combine(folder, "out", "a.txt")));
        }

        [Fact]
        public void ExtractZFileListsAndExtractsWith7Zip()
        {
            var zip = Path.Combine(folder, "z.zip");
            // The name with a space checks that paths reach the extractor intact.
            using (var archive = System.IO.Compression.ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "one file.txt", "two.txt" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
            }
            var output = Path.Combine(folder, "out");
            var files = ZIPHelper.ExtractZFile(zip, output);
            // The returned paths are joined with a backslash; sorting makes the comparison
            // independent of extraction order.
            Assert.Equal(new[] { output + "\\one file.txt", output + "\\two.txt" }, files.OrderBy(f => f));
            Assert.Equal("two.txt", File.ReadAllText(Path.Combine(output, "two.txt")));
            // A missing archive throws rather than returning an empty list.
            Assert.ThrowsAny<Exception>(() => ZIPHelper.ExtractZFile(Path.Combine(folder, "none.zip"), output));
        }

        [Fact]
        public void HttpClientSendsQueriesAndMultipartForms()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            var received = new List<string>();
            // The listener thread serves exactly three requests (two downloads, then the upload)
            // and ends, so Join returns once the upload is answered. Each request is recorded as
            // method, path with query, content type and body.
            var server = new Thread(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    var context = listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                    lock (received) received.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.ContentType + "\n" + body);
                    // "/fail" answers 500 with body "broken", so Download's false result still
                    // comes with the body text.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                    var answer = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/fail" ? "broken" : "ok");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            server.Start();
            try
            {
                var root = "http://localhost:" + port;
                // Parameters are URL-encoded and appended, so "2&c=3" becomes "2%26c%3D3". When
                // the URL already has "?x=0", they follow it after "&".
                Assert.True(new HttpClient().Download(root + "/get", new Dictionary<string, string> { { "a", "1" }, { "b", "2&c=3" } }, out string text));
                Assert.Equal("ok", text);
                Assert.False(new HttpClient().Download(root + "/fail?x=0", new Dictionary<string, string> { { "a", "1" } }, out text));
                Assert.Equal("broken", text);

                var client = new HttpClient();
                // One text field and one file field make a multipart body. The checks want a
                // single boundary= in the request and each part laid out as headers, a blank line
                // and the content.
                client.SetFieldValue("title", "标题");
                client.SetFieldValue(new FormFile { FieldName = "file", Filename = "f.txt", ContentType = "text/plain", FileBytes = Encoding.UTF8.GetBytes("content") });
                Assert.True(client.Upload(root + "/upload", out text));
                server.Join();

                Assert.StartsWith("GET /get?a=1&b=2%26c%3D3 ", received[0]);
                Assert.StartsWith("GET /fail?x=0&a=1 ", received[1]);
                Assert.StartsWith("POST /upload multipart/form-data", received[2]);
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(received[2], "boundary="));
                Assert.Contains("name=\"title\"\r\n\r\n标题\r\n", received[2]);
                Assert.Contains("name=\"file\"; filename=\"f.txt\"\r\nContent-Type: text/plain\r\n\r\ncontent\r\n", received[2]);
            }
            finally
            {
                listener.Stop();
            }

            // A just-released port has no listener, so the connection fails: Download and Upload
            // return false and Upload's text is "".
            Assert.False(new HttpClient().Download("http://localhost:" + FreePort() + "/", new Dictionary<string, string>(), out string refused));
            Assert.False(new HttpClient().Upload("http://localhost:" + FreePort() + "/", out refused));
            Assert.Equal("", refused);

            // GetFromCollections turns an object's public properties into name/value strings, e.g.
            // Count = 2 gives "2".
            var fields = HttpClient.GetFromCollections(new { Name = "n", Count = 2 });
            Assert.Equal("n", fields["Name"]);
            Assert.Equal("2", fields["Count"]);
        }

        /// <summary>
        /// Records each message with the port of the server that got it, so the two servers can be
        /// told apart. Messages is static, shared by every session on both servers and locked on
        /// itself.
        /// </summary>
        public class Receiver : WebSocketBehavior
        {
            public static readonly List<string> Messages = new List<string>();

            protected override void OnMessage(MessageEventArgs e)
            {
                lock (Messages) Messages.Add(Context.RequestUri.Port + " " + Encoding.UTF8.GetString(e.RawData));
            }
        }

        [Fact]
        public void MobileMqSendsToRegisteredKeysAndDropsDeadOnes()
        {
            var ports = new[] { FreePort(), FreePort() };
            // ReuseAddress lets a new server bind the second port again after the first one there
            // is stopped.
            var servers = ports.Select(p => new WebSocketServer(IPAddress.Loopback, p, false) { ReuseAddress = true }).ToList();
            servers.ForEach(s => { s.AddWebSocketService<Receiver>("/"); s.Start(); });
            try
            {
                MobileMQ.Regist("k1", "127.0.0.1", ports[0]);
                MobileMQ.Regist("k2", "127.0.0.1", ports[1]);
                MobileMQ.SendMessage(new[] { "k1" }, new MessageBody { Type = "t", Key = "k1", Message = "only one" });
                MobileMQ.SendMessage(new MessageBody { Type = "t", Key = "all", Message = "everyone" });
                // Three deliveries are expected: k1 gets both messages and k2 only the broadcast.
                WaitFor(() => Receiver.Messages.Count >= 3);
                lock (Receiver.Messages)
                {
                    var expected = new[] { ports[0] + " {\"Type\":\"t\",\"Key\":\"all\",\"Message\":\"everyone\"}", ports[0] + " {\"Type\":\"t\",\"Key\":\"k1\",\"Message\":\"only one\"}", ports[1] + " {\"Type\":\"t\",\"Key\":\"all\",\"Message\":\"everyone\"}" };
                    // Ordinal sorting makes the comparison independent of delivery order.
                    Assert.Equal(expected.OrderBy(m => m, StringComparer.Ordinal), Receiver.Messages.OrderBy(m => m, StringComparer.Ordinal));
                    Receiver.Messages.Clear();
                }

                // The heartbeat drops k2 while its server is gone, so a new server there gets nothing.
                servers[1].Stop();
                // The 1.5 s wait is the time the test allows for the heartbeat to notice the
                // stopped server.
                Thread.Sleep(1500);
                // Heartbeat connections are closed after their ping.
                Assert.True(servers[0].WebSocketServices["/"].Sessions.Count <= 1);
                servers[1] = new WebSocketServer(IPAddress.Loopback, ports[1], false) { ReuseAddress = true };
                servers[1].AddWebSocketService<Receiver>("/");
                servers[1].Start();
                // Only k1 is still registered, so one delivery is expected; the extra 300 ms gives
                // a stray second delivery time to appear.
                MobileMQ.SendMessage(new MessageBody { Message = "after" });
                WaitFor(() => Receiver.Messages.Count >= 1);
                Thread.Sleep(300);
                Assert.Single(Receiver.Messages);

                // With k1 removed nothing is registered, so the count stays at one.
                MobileMQ.Remove("k1");
                MobileMQ.SendMessage(new MessageBody { Message = "none" });
                Thread.Sleep(300);
                Assert.Single(Receiver.Messages);
            }
            finally
            {
                // MobileMQ's registrations are process-wide, so both keys are removed even on
                // failure, including a key already removed.
                MobileMQ.Remove("k1");
                MobileMQ.Remove("k2");
                servers.ForEach(s => s.Stop());
            }
        }

        /// <summary>
        /// Returns once the condition holds or ten seconds pass, without failing itself; the
        /// assertion that follows reports a timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < deadline) Thread.Sleep(50);
        }

        /// <summary>
        /// Port 0 lets the system choose a free loopback port; the listener stops at once so the
        /// caller can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
