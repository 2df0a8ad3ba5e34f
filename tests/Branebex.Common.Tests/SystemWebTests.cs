/*
 * Drives a test web site hosted by the WebSite fixture, which every test in this class shares. It
 * checks the HTML, headers, cookies and files the library's web helpers produce. Most requests go
 * to job.aspx, whose job value picks the scenario. site.Get takes a path and query plus, in later
 * arguments, a cookie, a browser string and a referring URL. It returns status, headers, body
 * bytes and text. Session and login state carry across requests only through the cookie a test
 * passes back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Branebex.Common.Tests.Web;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Branebex.Common.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one WebSite for all tests here and dispose of it after
    /// them.
    /// </summary>
    public class SystemWebTests : IClassFixture<WebSite>
    {
        private readonly WebSite site;

        public SystemWebTests(WebSite site)
        {
            this.site = site;
        }

        [Fact]
        public void MsgBoxAndFunctionRegisterStartupScripts()
        {
            // url=parent points the closing script at the parent window. An empty url gives
            // jsClose() with no argument, and a page name is passed through, e.g.
            // jsClose('list.aspx').
            var html = site.Get("job.aspx", "job=msgbox&url=parent").Text;
            Assert.Contains("alert('m1');", html);
            Assert.Contains("confirm('m2')", html);
            Assert.Contains("alert('m3');location='next.aspx';", html);
            Assert.Contains("alert('m4');window.close();", html);
            Assert.Contains("alert('m5');window.parent.location.reload();", html);
            Assert.Contains("window.parent.location.reload();", html);
            Assert.Contains("alert('m6');go();", html);
            Assert.Contains("<script>addLoadEvent(function(){alert('bye')});</script>", html);
            Assert.Contains("<script>addLoadEvent(function(){jsClose('parent')});</script>", html);
            Assert.Contains("jsSetPageBtnDisplay('1,0,1')", html);
            Assert.Contains("jsClose()", site.Get("job.aspx", "job=msgbox&url=").Text);
            Assert.Contains("jsClose('list.aspx')", site.Get("job.aspx", "job=msgbox&url=list.aspx").Text);

            html = site.Get("job.aspx", "job=msgbox&url=this&m=" + Uri.EscapeDataString("it's"), null, "Mozilla/5.0", "http://h/list.aspx?x='").Text;
            Assert.Contains("alert('it\\u0027s');", html);
            Assert.Contains("alert('it\\u0027s')});", html);
            Assert.Contains("jsClose('http://h/list.aspx?x=\\u0027", html);
        }

        [Fact]
        public void ControlsAreBoundAndScriptsIncluded()
        {
            // Drop-down lists get a leading option with an empty value, selected by default.
            // Options can bind text and value either way round. The trace shows each form field
            // raising a binding step and then a bound step, in field order.
            var html = site.Get("job.aspx", "job=bind").Text;
            Assert.Contains("<option selected=\"selected\" value=\"\">===未指定===</option>", html);
            Assert.Contains("<option value=\"1\">One</option>", html);
            Assert.Contains("<option value=\"One\">1</option>", html);
            Assert.Contains("<option selected=\"selected\" value=\"\">请选择</option>", html);
            Assert.Contains("value=\"Ann\" name=\"Name\"", html);
            Assert.Contains("value=\"2000-01-02\"", html);
            Assert.Contains(">3</span>", html);
            Assert.Contains("<b>4</b>", html);
            Assert.Contains("<input type=\"text\" name=\"Hidden\"", html);
            Assert.Contains("binding Name;bound Name=Ann;binding Birthday;bound Birthday=2000-01-02;binding Count;bound Count=3", html);
            // The two script includes appear next to each other in registration order.
            Assert.Contains("<script type=\"text/javascript\" src=\"js/a.js\"></script><script type=\"text/javascript\" src=\"js/b.js\"></script>", html);
        }

        /// <summary>
        /// Keeps only the name=value part before the first ';', e.g. "auth=ABC; path=/; HttpOnly"
        /// gives "auth=ABC".
        /// </summary>
        private static string SessionCookie(WebResult result)
        {
            return result.Header("Set-Cookie").Split(';')[0];
        }

        [Fact]
        public void FileDownloadSendsFilesAsAttachments()
        {
            Directory.CreateDirectory(Path.Combine(site.Root, "files"));
            File.WriteAllText(Path.Combine(site.Root, "files", "report.txt"), "report body");
            var result = site.Get("FileDownload.axd", "url=files/report.txt&filename=" + Uri.EscapeDataString("报告.txt"));
            Assert.Equal(200, result.Status);
            // The non-ASCII download name is sent percent-encoded as lower-case UTF-8 bytes.
            Assert.Equal("attachment; filename=%e6%8a%a5%e5%91%8a.txt", result.Header("Content-Disposition"));
            Assert.Equal("report body", result.Text);
            // An empty url, a missing file, web.config and a file under bin all answer 404.
            Assert.Equal(404, site.Get("FileDownload.axd", "url=").Status);
            Assert.Equal(404, site.Get("FileDownload.axd", "url=files/none.txt").Status);
            Assert.Equal(404, site.Get("FileDownload.axd", "url=web.config").Status);
            Assert.Equal(404, site.Get("FileDownload.axd", "url=bin/Branebex.Common.dll").Status);

            var listener = new HttpListener();
            // A listener on a random port from 30000 to 39999 serves one remote file. The handler
            // fetches that http URL and passes its body on as an attachment.
            var port = new Random().Next(30000, 40000);
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            var server = new Thread(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("remote body");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            server.Start();
            try
            {
                result = site.Get("FileDownload.axd", "url=http://localhost:" + port + "/r.txt&filename=r.txt");
                Assert.Equal("remote body", result.Text);
                Assert.Equal("attachment; filename=r.txt", result.Header("Content-Disposition"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void VerificationCodeModuleDrawsTheSessionCode()
        {
            // The image request starts a session holding a four-character code. Only a request
            // carrying that session's cookie reads it back; a new session reads "".
            var image = site.Get("job.aspx", "verificationCode.png");
            Assert.Equal("image/gif", image.Header("Content-Type"));
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(image.Body)))
            {
                Assert.Equal(52, bitmap.Width);
                Assert.Equal(21, bitmap.Height);
            }
            var code = site.Get("job.aspx", "job=session&key=code", SessionCookie(image)).Text;
            Assert.Equal(4, code.Length);
            Assert.Equal("", site.Get("job.aspx", "job=session&key=code").Text);
        }

        [Fact]
        public void FormsAuthenticationWithCustomPrincipals()
        {
            var user = Guid.NewGuid();
            // data is the '|'-separated principal string: login, name, OU id, OU name, user id,
            // role and role id.
            var login = site.Get("job.aspx", "job=login&data=" + Uri.EscapeDataString("u1|Ann||ou|" + user + "|admin|"));
            Assert.Equal("True", login.Text);
            var cookie = SessionCookie(login);
            Assert.StartsWith("auth=", cookie);
            Assert.Contains("HttpOnly", login.Header("Set-Cookie"), StringComparison.OrdinalIgnoreCase);

            // The auth job echoes login, name, user id and role from the principal restored from
            // the cookie.
            Assert.Equal("u1|Ann|" + user + "|admin", site.Get("job.aspx", "job=auth", cookie).Text);
            var anonymous = site.Get("job.aspx", "job=auth");
            // Without a cookie the page redirects to the login page with the original URL as
            // targetUrl. An open value matching the path, ignoring case, lets the request through
            // as anonymous; a path with /open appended still redirects.
            Assert.Equal(302, anonymous.Status);
            Assert.StartsWith("/login.aspx?targetUrl=http", anonymous.Header("Location"));
            Assert.Equal("anonymous", site.Get("job.aspx", "job=auth&open=/JOB.aspx").Text);
            Assert.Equal(302, site.Get("job.aspx/open", "job=auth").Status);
            // The stale ticket is rejected by the auth check and read as null by validate.
            var stale = site.Get("job.aspx", "job=stale").Text;
            Assert.Equal(302, site.Get("job.aspx", "job=auth", "auth=" + stale).Status);
            Assert.Equal("null", site.Get("job.aspx", "job=validate&ticket=" + Uri.EscapeDataString(stale)).Text);
            // A cookie value that is no valid ticket redirects to plain /login.aspx and resends
            // the cookie with an expiry in the past, which drops it.
            var bad = site.Get("job.aspx", "job=auth", "auth=0102");
            Assert.Equal(302, bad.Status);
            Assert.Equal("/login.aspx", bad.Header("Location"));
            Assert.Matches("^auth=0102; path=/; expires=.*" + DateTime.Now.AddDays(-1).Year, bad.Header("Set-Cookie"));

            // The ticket job redirects to the return URL with ssologin=1 and a ticket. Passing
            // that query to validate yields login and name; an arbitrary hex ticket yields null.
            var sso = site.Get("job.aspx", "job=ticket", cookie);
            Assert.Equal(302, sso.Status);
            var location = sso.Header("Location");
            Assert.StartsWith("http://sso.example/back?ssologin=1&ticket=", location);
            Assert.Equal("u1|Ann", site.Get("job.aspx", "job=validate&" + location.Substring(location.IndexOf('?') + 1)).Text);
            Assert.Equal("null", site.Get("job.aspx", "job=validate&ticket=0A0B").Text);
        }

        [Fact]
        public void CacheHelperUsesTheHttpCache()
        {
            // The page runs a fixed series of CacheHelper calls and joins their results with
            // commas.
            Assert.Equal("null,one,one,one,three,null,four", site.Get("job.aspx", "job=cache").Text);
        }

        [Fact]
        public void ConnectionsAreKeptPerSession()
        {
            // init=1 opens connections for this session. The same cookie then reads the same text,
            // while a new session reads False|null. clear=1 reports the earlier text plus two
            // flags and leaves that session at False|null. nosession.axd answers True|True.
            var first = site.Get("job.aspx", "job=connections&init=1");
            var cookie = SessionCookie(first);
            Assert.StartsWith("True|", first.Text);
            Assert.Equal(first.Text, site.Get("job.aspx", "job=connections", cookie).Text);
            Assert.Equal("False|null", site.Get("job.aspx", "job=connections").Text);
            Assert.Equal(first.Text + "|True|False", site.Get("job.aspx", "job=connections&clear=1", cookie).Text);
            Assert.Equal("False|null", site.Get("job.aspx", "job=connections", cookie).Text);
            Assert.Equal("True|True", site.Get("nosession.axd").Text);
        }

        [Fact]
        public void GridResultSetsApplyTheSessionSortOnce()
        {
            // The sort job stores column and direction in the session. The first list read applies
            // it ("abc") and the next one does not ("bca"), so a stored sort is used once. The
            // part before the colon stays 4 throughout.
            var cookie = SessionCookie(site.Get("job.aspx", "job=sort&by=Name&asc=1"));
            Assert.Equal("4:abc", site.Get("job.aspx", "job=grid&kind=list", cookie).Text);
            Assert.Equal("4:bca", site.Get("job.aspx", "job=grid&kind=list", cookie).Text);
            site.Get("job.aspx", "job=sort&by=Name&asc=0", cookie);
            Assert.Equal("4:ba", site.Get("job.aspx", "job=grid&kind=query", cookie).Text);
            Assert.Equal("4:bcad", site.Get("job.aspx", "job=grid&kind=all", cookie).Text);
            // Sorting by Count ascending orders the list differently again, as "cba".
            site.Get("job.aspx", "job=sort&by=Count&asc=1", cookie);
            Assert.Equal("4:cba", site.Get("job.aspx", "job=grid&kind=list", cookie).Text);
        }

        [Fact]
        public void ExcelExportsReachTheResponse()
        {
            // The columns export sends the name 水果.xls percent-encoded by default but raw for the
            // browser string given later. Row one holds the column headers, and data starts on row
            // two.
            var result = site.Get("job.aspx", "job=export&kind=columns");
            Assert.Equal("application/vnd.ms-excel", result.Header("Content-Type"));
            Assert.Equal("attachment;filename=%e6%b0%b4%e6%9e%9c.xls", result.Header("Content-Disposition"));
            var sheet = new HSSFWorkbook(new MemoryStream(result.Body)).GetSheetAt(0);
            Assert.Equal("名称", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("apple", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal("attachment;filename=水果.xls", site.Get("job.aspx", "job=export&kind=columns", null, "Firefox/120").Header("Content-Disposition"));

            // Without kind, the export names the file fruit.xls, uses property names as headers
            // and writes numbers as text, so Count 3 reads back as "3".
            result = site.Get("job.aspx", "job=export");
            Assert.Equal("attachment;filename=fruit.xls", result.Header("Content-Disposition"));
            sheet = new HSSFWorkbook(new MemoryStream(result.Body)).GetSheetAt(0);
            Assert.Equal("Count", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal("3", sheet.GetRow(1).GetCell(1).StringCellValue);

            // The table export keeps its header row and one merged region.
            sheet = new HSSFWorkbook(new MemoryStream(site.Get("job.aspx", "job=export&kind=table").Body)).GetSheetAt(0);
            Assert.Equal("head", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("b", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal(1, sheet.NumMergedRegions);
        }

        [Fact]
        public void ExcelFilesAreWrittenUnderMappedFolders()
        {
            // The job answers four '|'-separated paths: a workbook under Doc/TempFile in the site
            // root, a sheet with one merged region and a thick top border on row two, a virtual
            // "~/Import/<today>/" path, and a sheet named list with a "姓名" header.
            var paths = site.Get("job.aspx", "job=excelfiles").Text.Split('|');
            Assert.StartsWith(Path.Combine(site.Root, "Doc", "TempFile"), paths[0]);
            Assert.Equal("B", new HSSFWorkbook(File.OpenRead(paths[0])).GetSheetAt(0).GetRow(0).GetCell(1).StringCellValue);
            var sheet = new HSSFWorkbook(File.OpenRead(paths[1])).GetSheetAt(0);
            Assert.Equal("X", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("2", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal(1, sheet.NumMergedRegions);
            Assert.Equal(NPOI.SS.UserModel.BorderStyle.Thick, sheet.GetRow(1).GetCell(0).CellStyle.BorderTop);
            Assert.StartsWith("~/Import/" + DateTime.Now.ToString("yyyy-MM-dd") + "/", paths[2]);
            sheet = new HSSFWorkbook(File.OpenRead(paths[3])).GetSheetAt(0);
            Assert.Equal("list", sheet.SheetName);
            Assert.Equal("姓名", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("Ann", sheet.GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public void UploadsAndSevenZipExtractionUseMappedPaths()
        {
            // Each upload writes text at the given offset into one file and answers with the file
            // content and client address, so "XY" at offset 2 turns "abcdef" into "abXYef".
            Assert.Equal("abcdef|127.0.0.1", site.Get("job.aspx", "job=upload&text=abcdef&offset=0").Text);
            Assert.Equal("abXYef|127.0.0.1", site.Get("job.aspx", "job=upload&text=XY&offset=2").Text);

            // The archive has an explicit directory entry, a nested folder and a non-jpg file. The
            // sevenzip job lists only the .jpg files, the nested one included, while the
            // extraction into outstream also keeps b.txt.
            using (var archive = ZipFile.Open(Path.Combine(site.Root, "in.zip"), ZipArchiveMode.Create))
            {
                archive.CreateEntry("pics/");
                foreach (var name in new[] { "pics/a.jpg", "pics/b.txt", "pics/sub/c.jpg" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
            }
            Assert.Equal("0|a.jpg,c.jpg", site.Get("job.aspx", "job=sevenzip").Text);
            Assert.Equal("pics/a.jpg", File.ReadAllText(Path.Combine(site.Root, "out7z", "pics", "a.jpg")));
            Assert.Equal("pics/sub/c.jpg", File.ReadAllText(Path.Combine(site.Root, "out7z", "pics", "sub", "c.jpg")));
            Assert.True(File.Exists(Path.Combine(site.Root, "outstream", "pics", "b.txt")));
        }
    }
}
