/*
 * Integration tests that run the library inside the in-memory site. Most tests send HTTP requests
 * to TestController to check the exception filter, API identity, service lookups, local file
 * storage and Excel downloads. The others call helpers directly in the same host for SignalR,
 * Quartz, caching, Excel templates and images. All tests share one AspNetCoreSite through the
 * class fixture, so the server, the static HttpHelper state, the scheduler and the wwwroot folders
 * persist across the tests in this class. Requests go through Get, which blocks on the async send,
 * and Json, which parses the body as a JObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Branebex.Common.Files;
using Branebex.Common.Log;
using Branebex.Common.Scheduler;
using Branebex.Common.ServiceToken;
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Quartz;
using Xunit;
using OfficeExcel = Branebex.Common.Office.NpoiExcelHelper;

namespace Branebex.Common.Tests
{
    /// <summary>
    /// xUnit builds the site once for the class and passes the same instance to every test.
    /// </summary>
    public class AspNetCoreTests : IClassFixture<AspNetCoreSite>
    {
        private readonly AspNetCoreSite site;

        public AspNetCoreTests(AspNetCoreSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Each call creates a fresh client from the test server and adds any number of headers
        /// given as name and value pairs.
        /// </summary>
        private HttpResponseMessage Get(string url, params (string Name, string Value)[] headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var header in headers) request.Headers.Add(header.Name, header.Value);
            // Blocks on .Result, so an exception the server does not handle surfaces from this
            // call; the denied and refresh cases expect exactly that.
            return site.Server.CreateClient().SendAsync(request).Result;
        }

        private JObject Json(string url, params (string Name, string Value)[] headers)
        {
            // Expects a JSON object body, which is what the filter and the identity check return.
            return JObject.Parse(Get(url, headers).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ExceptionFilterTurnsErrorsIntoJson()
        {
            var service = Json("/api/fail/service");
            // A ServiceException keeps its own code and message, and the result is marked
            // unsuccessful.
            Assert.Equal(-5, (int)service["code"]);
            Assert.Equal("service failed", (string)service["message"]);
            Assert.False((bool)service["isSuccess"]);
            // The sql case expects a fixed database message, not the outer text "outer".
            Assert.Equal("该数据已存在其他关联数据，不允许删除，请处理相关数据后重试或与运维人员联系。", (string)Json("/api/fail/sql")["message"]);
            Assert.Equal("文件IO异常", (string)Json("/api/fail/file")["message"]);
            // The wrapped FileNotFoundException and the message naming a folder path both map to
            // the same file IO message.
            Assert.Equal("文件IO异常", (string)Json("/api/fail/folder")["message"]);
            // The inner messages of an AggregateException are joined with a full-width semicolon,
            // giving "a；b".
            Assert.Equal("a；b", (string)Json("/api/fail/many")["message"]);
            Assert.Equal("plain", (string)Json("/api/fail/plain")["message"]);
            // A plain exception produces its message only, with no code property at all.
            Assert.Null(Json("/api/fail/plain")["code"]);
            // These two kinds are not turned into JSON, so the send itself throws.
            Assert.ThrowsAny<Exception>(() => Get("/api/fail/denied"));
            Assert.ThrowsAny<Exception>(() => Get("/api/fail/refresh"));
            // Locks on the same list TestDbLog writes to. The denied case is logged even though it
            // escapes, and the sql case is logged under its outer type, Exception.
            lock (TestDbLog.Written)
            {
                Assert.Contains("/api/fail/denied UnauthorizedAccessException", TestDbLog.Written);
                Assert.Contains("/api/fail/sql Exception", TestDbLog.Written);
            }
        }

        /// <summary>
        /// Builds an auth-key the way the identity check expects: the system ID and the time joined
        /// by "|", DES-encrypted with the first 8 bytes of the UTF-8 secret used as both key and
        /// IV. The time format runs month, year, day, minute, hour, second, so a time of 14:05:09
        /// ends in "051409".
        /// </summary>
        private static string AuthKey(string system, string secret, DateTime time)
        {
            // Every secret used here is longer than 8 bytes, so the key is always 8 bytes long.
            var key = Encoding.UTF8.GetBytes(secret).Take(8).ToArray();
            return new Encoder.DES.DesAccessor().Encrypt(system + "|" + time.ToString("MMyyyyddmmHHss"), key, key);
        }

        [Fact]
        public void ApiIdentityChecksSystemKeyTimeAndScope()
        {
            // The system, secret and time all match, and crm holds the orders scope, so the
            // action's text comes back.
            var ok = Get("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "crm-secret-key", DateTime.Now)));
            Assert.Equal("orders", ok.Content.ReadAsStringAsync().Result);

            // An unknown system is rejected with code -1.
            var unknown = Json("/api/orders", ("auth-system", "erp"), ("auth-key", AuthKey("erp", "erp-secret-key", DateTime.Now)));
            Assert.Equal(-1, (int)unknown["code"]);
            Assert.Equal("无效的auth-system", (string)unknown["message"]);
            // Both a key made with the wrong secret and a key naming "hr" under the "crm" header
            // are expected to fail. The system inside the key has to agree with the header.
            Assert.Equal("无效auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "wrong-secret", DateTime.Now)))["message"]);
            Assert.Equal("无效auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("hr", "crm-secret-key", DateTime.Now)))["message"]);
            // A key six minutes old is expected to be rejected as expired.
            Assert.Equal("auth-key访问超时，请重新生成auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "crm-secret-key", DateTime.Now.AddMinutes(-6))))["message"]);
            // hr authenticates, but its only scope is payroll, so the call is refused with code
            // -2.
            var scope = Json("/api/orders", ("auth-system", "hr"), ("auth-key", AuthKey("hr", "hr-secret-key", DateTime.Now)));
            Assert.Equal(-2, (int)scope["code"]);
            Assert.Equal("未授权的操作。", (string)scope["message"]);
        }

        [Fact]
        public async Task TokenSenderHubSendsToTheUsersGroup()
        {
            // Filled by SignalR callbacks on other threads, so every access locks the list.
            var received = new List<string>();
            var connections = new List<HubConnection>();
            foreach (var user in new[] { "u1", "u2" })
            {
                var connection = new HubConnectionBuilder()
                    .WithUrl("http://localhost/token?UserID=" + user, options =>
                    {
                        // Long polling works over plain HTTP requests, which the TestServer
                        // handler can carry.
                        options.Transports = HttpTransportType.LongPolling;
                        // Sends the client's HTTP traffic into the in-memory server instead of the
                        // network.
                        options.HttpMessageHandlerFactory = _ => site.Server.CreateHandler();
                    })
                    .Build();
                // Each message is tagged with the user who received it, so the assertions can show
                // that only u1 got it.
                connection.On<string>("token", token => { lock (received) received.Add(user + ":" + token); });
                await connection.StartAsync();
                connections.Add(connection);
            }
            // The hub context sends from outside any hub, as server code would.
            var hub = site.Server.Host.Services.GetService<IHubContext<TokenSender>>();
            // The group is joined in OnConnectedAsync, which may run after StartAsync returns.
            for (int i = 0; i < 100 && received.Count == 0; i++)
            {
                // Resends every 100 ms, up to 100 times, until anything arrives, which bounds the
                // wait at about 10 s.
                await hub.Clients.Group("u1").SendAsync("token", "t-1");
                await Task.Delay(100);
            }
            // The extra wait gives any message wrongly sent to u2 time to arrive before the check.
            await Task.Delay(200);
            lock (received)
            {
                Assert.NotEmpty(received);
                // Every message must belong to u1; duplicates caused by the repeated sends are
                // allowed.
                Assert.All(received, r => Assert.Equal("u1:t-1", r));
            }
            foreach (var connection in connections) await connection.DisposeAsync();
        }

        [Fact]
        public void SchedulerRunsConfiguredJobs()
        {
            // Polls up to 60 times at 100 ms, about 6 s in all, until both jobs have run at least
            // twice.
            for (int i = 0; i < 60 && (IntervalJob.Runs < 2 || CronJob.Runs < 2); i++) Thread.Sleep(100);
            Assert.True(IntervalJob.Runs >= 2);
            Assert.True(CronJob.Runs >= 2);
            var scheduler = site.Server.Host.Services.GetService<IScheduler>();
            // Job keys use the type's full name as the name and its namespace as the group.
            Assert.NotNull(scheduler.GetJobDetail(new JobKey(typeof(IntervalJob).FullName, typeof(IntervalJob).Namespace)).Result);
            // IdleJob is never scheduled, so no detail exists under its key.
            Assert.Null(scheduler.GetJobDetail(new JobKey(typeof(IdleJob).FullName, typeof(IdleJob).Namespace)).Result);
            Assert.Equal(0, IdleJob.Runs);
            // Each run gets its own scoped job, and only concrete jobs are registered.
            lock (IntervalJob.Instances) Assert.True(IntervalJob.Instances.Count >= 2);
            // A fresh collection checks the registration on its own, apart from the running host.
            var services = new ServiceCollection();
            services.AddQuartz(typeof(Startup).Assembly);
            // BaseJob is abstract, so this assertion fails if the scan registered it.
            Assert.DoesNotContain(services, d => d.ImplementationType != null && d.ImplementationType.IsAbstract);
        }

        [Fact]
        public void HttpHelperResolvesServicesMapsPathsAndReadsClientAddresses()
        {
            // The client address is taken from X-Forwarded-For; for a comma-separated list, the
            // last entry is expected.
            Assert.Equal("TestDbLog|1|10.1.2.3|TestDbLog|1", Get("/api/services", ("X-Forwarded-For", "10.1.2.3")).Content.ReadAsStringAsync().Result);
            Assert.Equal("TestDbLog|1|10.1.2.3|TestDbLog|1", Get("/api/services", ("X-Forwarded-For", "10.9.9.9, 10.1.2.3")).Content.ReadAsStringAsync().Result);
            Assert.IsType<TestDbLog>(HttpHelper.GetService<IDbLog>());
            // The same instance comes back both times because IDbLog is registered as a singleton.
            Assert.Same(HttpHelper.GetService<IDbLog>(), HttpHelper.GetService<IDbLog>());
            Assert.Single(HttpHelper.GetServices<IDbLog>());
            // Both "~/" and a leading "/" map under wwwroot in the content root, and the string
            // extension gives the same result.
            Assert.Equal(Path.Combine(site.ContentRoot, "wwwroot", "a", "b.txt"), HttpHelper.MapPath("~/a/b.txt"));
            Assert.Equal(Path.Combine(site.ContentRoot, "wwwroot", "a", "b.txt"), "/a/b.txt".MapPath());
            // Reads a setting from appsettings.json using a colon-separated key path.
            Assert.Equal("http://localhost:28080", Utility.Environment.GetConfig("appsettings.json")["FileServer:Url"]);
        }

        [Fact]
        public async Task FileHelperStoresUploads()
        {
            var content = new MemoryStream(Encoding.UTF8.GetBytes("uploaded"));
            var formFile = new Microsoft.AspNetCore.Http.Internal.FormFile(content, 0, content.Length, "file", "note.txt");
            // Stores the file under ~/upload/, in a year-and-month folder, with a hyphenated
            // 36-character GUID name plus the original extension, and returns that virtual path.
            var path = await FileHelper.Upload(formFile);
            Assert.Matches("^~/upload/" + DateTime.Now.ToString("yyyyMM") + "/[0-9a-f-]{36}\\.txt$", path);
            using (var reader = new StreamReader(FileHelper.GetFileStream(path))) Assert.Equal("uploaded", reader.ReadToEnd());
            // Passing true is expected to delete the stored file after reading, which the next
            // assertion checks.
            Assert.Equal("uploaded", Encoding.UTF8.GetString(FileHelper.GetMemoryStream(path, true).ToArray()));
            Assert.False(File.Exists(path.MapPath()));
        }

        [Fact]
        public void FileServerManagerWorksLocallyInARequestAndRemotelyOutside()
        {
            // Inside a request the manager works on local wwwroot files; the Files action traces
            // to "False|bytes|stream|True".
            Assert.Equal("False|bytes|stream|True", Get("/api/files/local.txt").Content.ReadAsStringAsync().Result);

            // Outside a request the same calls are expected to reach the file server set in
            // configuration; the second read fetches the file by its full URL there.
            var manager = new FileServerManager();
            var name = Guid.NewGuid().ToString("N") + ".txt";
            Assert.False(manager.IsFileExist(name));
            Assert.True(manager.UploadFile(Encoding.UTF8.GetBytes("remote"), name));
            Assert.True(manager.IsFileExist(name));
            using (var reader = new StreamReader(FileServerManager.GetFileStream(name))) Assert.Equal("remote", reader.ReadToEnd());
            // A second upload to the same name replaces the earlier content.
            Assert.True(manager.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("again")), name));
            using (var reader = new StreamReader(FileServerManager.GetFileStream("http://localhost:28080/" + name))) Assert.Equal("again", reader.ReadToEnd());
            Assert.True(manager.DeleteFile(name));
            Assert.False(manager.IsFileExist(name));
        }

        [Fact]
        public void ExcelExportsReachTheResponse()
        {
            var response = Get("/api/excel/columns");
            // The non-ASCII file name is URL-encoded as UTF-8, so its two characters become six
            // %xx bytes.
            Assert.Equal("%e6%b0%b4%e6%9e%9c.xls", response.Content.Headers.ContentDisposition.FileName);
            // The .xls output is read with HSSF, the reader for the binary workbook format.
            var sheet = new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            Assert.Equal("名称", sheet.GetRow(0).GetCell(0).StringCellValue);
            // The Count column is typed int, so the cell holds a number rather than text.
            Assert.Equal(3, sheet.GetRow(1).GetCell(1).NumericCellValue);

            response = Get("/api/excel/plain");
            Assert.Equal("fruit.xls", response.Content.Headers.ContentDisposition.FileName);
            // With no header names given, row 0 holds the column names and the data starts at row
            // 1.
            Assert.Equal("apple", new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0).GetRow(1).GetCell(0).StringCellValue);

            sheet = new HSSFWorkbook(Get("/api/excel/table").Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            Assert.Equal("b", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(1, sheet.NumMergedRegions);
        }

        [Fact]
        public void MemoryCacheProviderReplacesAndExpires()
        {
            // Uses the host's own IMemoryCache, so the provider shares the site's cache.
            var cache = site.Server.Host.Services.GetService<Microsoft.Extensions.Caching.Memory.IMemoryCache>();
            var provider = new Cache.MemoryCacheProvider(cache);
            // Add on an existing key replaces the value and returns the new one.
            Assert.Equal("one", provider.Add("k", "one"));
            Assert.Equal("two", provider.Add("k", "two"));
            Assert.Equal("two", provider.Get("k"));
            provider.Set("k", "three");
            Assert.Equal("three", provider.Get("k"));
            // The absolute expiry is 300 ms away, so after the 500 ms sleep the entry is gone.
            provider.Set("short", "x", DateTime.Now.AddMilliseconds(300));
            Assert.Equal("x", provider.Get("short"));
            Thread.Sleep(500);
            Assert.Null(provider.Get("short"));
            provider.Remove("k");
            Assert.Null(provider.Get("k"));
        }

        /// <summary>
        /// Count is a string column, so "1.5" checks conversion to a number on export and the text
        /// that Import returns.
        /// </summary>
        private static System.Data.DataTable Fruit()
        {
            var table = new System.Data.DataTable("Fruit");
            table.Columns.Add("Name");
            table.Columns.Add("Count");
            table.Rows.Add("apple", "3");
            table.Rows.Add("pear", "1.5");
            return table;
        }

        [Fact]
        public void OfficeExcelWritesFilesStreamsAndTemplates()
        {
            var excel = new OfficeExcel();
            var folder = Path.Combine(site.ContentRoot, "wwwroot", "temp");
            // Returns only the file name inside the folder; the given headers replace the column
            // names in row 0.
            var name = excel.ExportToFile(Fruit(), new[] { "名称", "数量" }, folder);
            var sheet = new HSSFWorkbook(File.OpenRead(Path.Combine(folder, name))).GetSheetAt(0);
            Assert.Equal("数量", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal("pear", sheet.GetRow(2).GetCell(0).StringCellValue);

            // The style is created on a throwaway workbook. The style given for position (1, 0) is
            // expected on row 0, column 1, the Count header.
            var turned = new HSSFWorkbook().CreateCellStyle();
            turned.Rotation = 30;
            sheet = new HSSFWorkbook(OfficeExcel.TableToExcelSteams(Fruit(), new List<Office.NpoiCellStyle> { new Office.NpoiCellStyle(1, 0, turned) }).Result).GetSheetAt(0);
            Assert.Equal("Count", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(30, sheet.GetRow(0).GetCell(1).CellStyle.Rotation);
            // The string "1.5" is expected to be written as a numeric cell.
            Assert.Equal(1.5, sheet.GetRow(2).GetCell(1).NumericCellValue);

            // Runs the same template checks on both .xlsx and .xls workbooks.
            foreach (var template in new IWorkbook[] { new XSSFWorkbook(), new HSSFWorkbook() })
            {
                var first = template.CreateSheet("Sheet1");
                first.CreateRow(0).CreateCell(0).SetCellValue("title");
                // Row 2 is the list row, with three "-" cells, and row 3 is the footer.
                var listRow = first.CreateRow(2);
                for (int c = 0; c < 3; c++) listRow.CreateCell(c).SetCellValue("-");
                first.CreateRow(3).CreateCell(0).SetCellValue("footer");
                var templateBytes = new MemoryStream();
                template.Write(templateBytes);

                var page = new Office.PageItem();
                page.CellItemList.Add(new Office.CellItem { Row = 0, Col = 0, Value = "report" });
                // A two-row list starting at row 2, columns 0 to 1. The first row's third value
                // "x" lies past EndColumn and is dropped. The second row is inserted, which pushes
                // the footer from row 3 to row 4.
                page.ListItemList.Add(new Office.ListItem { StartRow = 2, StartColumn = 0, EndColumn = 1, Values = new[] { new[] { "a", "1", "x" }, new[] { "b", "2" } } });
                // The empty second PageItem still produces a sheet, left as the template with only
                // the title.
                var pages = excel.ExportToTemplate(new MemoryStream(templateBytes.ToArray()), new List<Office.PageItem> { page, new Office.PageItem() });
                var book = WorkbookFactory.Create(new MemoryStream(pages.ToArray()));
                Assert.Equal(2, book.NumberOfSheets);
                sheet = book.GetSheetAt(0);
                Assert.Equal("report", sheet.GetRow(0).GetCell(0).StringCellValue);
                // Column 2 keeps the template's "-", because the list ends at column 1.
                Assert.Equal(new[] { "a", "1", "-" }, sheet.GetRow(2).Cells.Select(c => c.StringCellValue));
                Assert.Equal(new[] { "b", "2", "-" }, sheet.GetRow(3).Cells.Select(c => c.StringCellValue));
                Assert.Equal("footer", sheet.GetRow(4).GetCell(0).StringCellValue);
                Assert.Equal("title", book.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);

                // In this overload the inserted row's third cell is expected to be empty instead
                // of a copy of "-". The cell item given for template row 3 lands on row 4, below
                // the inserted row.
                var single = excel.ExportToTemplate(new MemoryStream(templateBytes.ToArray()), new List<Office.CellItem> { new Office.CellItem { Row = 3, Col = 0, Value = "end" } },
                    new List<Office.ListItem> { page.ListItemList[0] });
                sheet = WorkbookFactory.Create(new MemoryStream(single.ToArray())).GetSheetAt(0);
                Assert.Equal(new[] { "b", "2", "" }, sheet.GetRow(3).Cells.Select(c => c.StringCellValue));
                Assert.Equal("end", sheet.GetRow(4).GetCell(0).StringCellValue);
            }

            // Row 0 has a cell only in column 1, so the list is written where column 0 and column
            // 2 are missing.
            var gapTemplate = new HSSFWorkbook();
            gapTemplate.CreateSheet("Sheet1").CreateRow(0).CreateCell(1).SetCellValue("-");
            var gapBytes = new MemoryStream();
            gapTemplate.Write(gapBytes);
            var gap = excel.ExportToTemplate(new MemoryStream(gapBytes.ToArray()), new List<Office.CellItem>(),
                new List<Office.ListItem> { new Office.ListItem { StartRow = 0, StartColumn = 1, EndColumn = 2, Values = new[] { new[] { "x", "y" } } } });
            var gapRow = WorkbookFactory.Create(new MemoryStream(gap.ToArray())).GetSheetAt(0).GetRow(0);
            Assert.Equal(new[] { "x", "y" }, new[] { gapRow.GetCell(1).StringCellValue, gapRow.GetCell(2).StringCellValue });
        }

        [Fact]
        public void OfficeExcelCreatesImportsAndMapsEntities()
        {
            var excel = new OfficeExcel();
            // Writes a header row into a new .xls under wwwroot/temp and returns its full path.
            var created = excel.CreateFile(new[] { "A", "B" });
            Assert.StartsWith(Path.Combine(site.ContentRoot, "wwwroot", "temp"), created);
            Assert.Equal("B", new HSSFWorkbook(File.OpenRead(created)).GetSheetAt(0).GetRow(0).GetCell(1).StringCellValue);
            var temp = Path.Combine(site.ContentRoot, "wwwroot", "temp");
            // With the temp folder moved away, CreateFile is expected to throw an IOException. The
            // finally block restores the folder so later tests still find it.
            Directory.Move(temp, temp + "-away");
            try
            {
                Assert.ThrowsAny<IOException>(() => excel.CreateFile(new[] { "A" }));
            }
            finally
            {
                Directory.Move(temp + "-away", temp);
            }

            // The "old" header passed to Create is expected to be overwritten by the table's
            // column names in row 0.
            var book = OfficeExcel.Create(new[] { "old" });
            book.SetValue(Fruit(), book.CreateStyle(), book.CreateStyle());
            book.MergeColumn(1, 1, 0, 1);
            // Expected to leave a medium left border on row 2, column 1.
            book.DrawBorder(0, 2, 0, 1);
            book.Save();
            var sheet = new HSSFWorkbook(File.OpenRead(book.Path)).GetSheetAt(0);
            Assert.Equal("Name", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(1, sheet.NumMergedRegions);
            Assert.Equal(NPOI.SS.UserModel.BorderStyle.Medium, sheet.GetRow(2).GetCell(1).CellStyle.BorderLeft);

            var file = Path.Combine(site.ContentRoot, "data.xls");
            var set = new System.Data.DataSet();
            set.Tables.Add(Fruit());
            // The sheet is named after the table, "Fruit", as the third read below checks.
            excel.SaveInServer(set, file);
            // Import keeps the header as an ordinary first row, while ImpotColumns uses it for
            // column names, so "1.5" sits in Rows[1]["Count"].
            Assert.Equal("Name", excel.Import(file).Rows[0][0]);
            Assert.Equal("1.5", excel.ImpotColumns(file).Rows[1]["Count"]);
            Assert.Equal("Fruit", excel.ImpotAllExcel(file).Tables[0].TableName);

            // Maps property paths to headers. "Parent.Name" goes through a null Parent, and the
            // result is a virtual path under ~/temp/ in a dated folder.
            var url = OfficeExcel.EntityListToExcel2003(new Dictionary<string, string> { { "Name", "名称" }, { "Price", "价格" }, { "Parent.Name", "上级" } },
                new List<Product> { new Product { Name = "tea", Price = 2.5m } }, "products", "ignored");
            Assert.StartsWith("~/temp/" + DateTime.Now.ToString("yyyy-MM-dd") + "/", url);
            // Reads back with only Name mapped and expects the one row and no errors.
            var list = OfficeExcel.ExcelToEntityList<Product>(new Dictionary<string, string> { { "Name", "名称" } }, url.MapPath(), out StringBuilder errors, out List<Product> errList);
            Assert.Equal("tea", list.Single().Name);
            Assert.Equal("", errors.ToString());
        }

        /// <summary>
        /// Price is a nullable decimal, and Parent lets a nested property path be tested.
        /// </summary>
        public class Product
        {
            public string Name { get; set; }
            public decimal? Price { get; set; }
            public Product Parent { get; set; }
        }

        private static string Png(int width, int height, bool noise)
        {
            // The fixed seed makes the noise pattern the same on every run.
            var random = new Random(1);
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                // Every pixel gets random noise or solid red, and the image is returned as Base64
                // PNG.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, noise ? System.Drawing.Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)) : System.Drawing.Color.Red);
                var stream = new MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        [Fact]
        public void ImgHelperConvertsZoomsAndCompresses()
        {
            using (var small = ImgHelper.Base64ToImg(Png(40, 20, false)))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, ImgHelper.GetImageFormat(small));
                using (var zoomed = ImgHelper.ZoomImage((System.Drawing.Image)small.Clone(), 50, 50))
                {
                    // 40x20 scaled by 50/40 = 1.25 gives 50x25 inside the 50x50 box. The centre
                    // pixel is red, while row 5 falls in transparent padding above the image.
                    Assert.Equal(50, zoomed.Width);
                    Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((System.Drawing.Bitmap)zoomed).GetPixel(25, 25).ToArgb());
                    Assert.Equal(0, ((System.Drawing.Bitmap)zoomed).GetPixel(25, 5).A);
                }
            }
            // A noisy JPEG over 1 MB comes back recompressed (lossy), a small image unchanged.
            var bigJpeg = new MemoryStream();
            using (var noise = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(Png(800, 800, true)))))
            {
                var quality = new System.Drawing.Imaging.EncoderParameters(1);
                // Quality 100 on random noise pushes the JPEG over 1 MB, which the next assertion
                // checks.
                quality.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                noise.Save(bigJpeg, System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid), quality);
            }
            Assert.True(bigJpeg.Length > 1024 * 1024);
            // Base64ToImg is expected to keep the size but change pixels, shown by a difference
            // somewhere along the first 50 diagonal pixels.
            using (var original = new System.Drawing.Bitmap(new MemoryStream(bigJpeg.ToArray())))
            using (var shrunk = (System.Drawing.Bitmap)ImgHelper.Base64ToImg(Convert.ToBase64String(bigJpeg.ToArray())))
            {
                Assert.Equal(original.Size, shrunk.Size);
                Assert.Contains(Enumerable.Range(0, 50), i => original.GetPixel(i, i) != shrunk.GetPixel(i, i));
            }

            var jpeg = new MemoryStream();
            using (var image = ImgHelper.Base64ToImg(Png(400, 400, true))) image.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            // Quality 20 is expected to give a smaller JPEG than the default save above.
            using (var zipped = ImgHelper.ZipImage(System.Drawing.Image.FromStream(new MemoryStream(jpeg.ToArray())), System.Drawing.Imaging.ImageFormat.Jpeg, 20))
            {
                var stream = new MemoryStream();
                zipped.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                Assert.True(stream.Length < jpeg.Length);
            }

            var source = Path.Combine(site.ContentRoot, "photo.jpg");
            File.WriteAllBytes(source, jpeg.ToArray());
            var target = Path.Combine(site.ContentRoot, "photo-small.jpg");
            // A 10 KB limit at starting quality 90 must produce a file of at most 10 KB.
            Assert.True(ImgHelper.CompressImage(source, target, 90, 10));
            Assert.True(new FileInfo(target).Length <= 10 * 1024);
            var copy = Path.Combine(site.ContentRoot, "photo-copy.jpg");
            // With a 10000 KB limit, the source is already small enough, and the output is
            // expected to match its length exactly.
            Assert.True(ImgHelper.CompressImage(source, copy, 90, 10000));
            Assert.Equal(jpeg.Length, new FileInfo(copy).Length);
        }
    }
}
