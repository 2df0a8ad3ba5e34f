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
using Branebex.Common.ServiceToken;
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Quartz;
using Xunit;

namespace Branebex.Common.Tests
{
    public class AspNetCoreTests : IClassFixture<AspNetCoreSite>
    {
        private readonly AspNetCoreSite site;

        public AspNetCoreTests(AspNetCoreSite site)
        {
            this.site = site;
        }

        private HttpResponseMessage Get(string url, params (string Name, string Value)[] headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var header in headers) request.Headers.Add(header.Name, header.Value);
            return site.Server.CreateClient().SendAsync(request).Result;
        }

        private JObject Json(string url, params (string Name, string Value)[] headers)
        {
            return JObject.Parse(Get(url, headers).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ExceptionFilterTurnsErrorsIntoJson()
        {
            var service = Json("/api/fail/service");
            Assert.Equal(-5, (int)service["code"]);
            Assert.Equal("service failed", (string)service["message"]);
            Assert.False((bool)service["isSuccess"]);
            Assert.Equal("该数据已存在其他关联数据，不允许删除，请处理相关数据后重试或与运维人员联系。", (string)Json("/api/fail/sql")["message"]);
            Assert.Equal("文件IO异常", (string)Json("/api/fail/file")["message"]);
            Assert.Equal("文件IO异常", (string)Json("/api/fail/folder")["message"]);
            Assert.Equal("a；b", (string)Json("/api/fail/many")["message"]);
            Assert.Equal("plain", (string)Json("/api/fail/plain")["message"]);
            Assert.Null(Json("/api/fail/plain")["code"]);
            Assert.ThrowsAny<Exception>(() => Get("/api/fail/denied"));
            Assert.ThrowsAny<Exception>(() => Get("/api/fail/refresh"));
            lock (TestDbLog.Written)
            {
                Assert.Contains("/api/fail/denied UnauthorizedAccessException", TestDbLog.Written);
                Assert.Contains("/api/fail/sql Exception", TestDbLog.Written);
            }
        }

        private static string AuthKey(string system, string secret, DateTime time)
        {
            var key = Encoding.UTF8.GetBytes(secret).Take(8).ToArray();
            return new Encoder.DES.DesAccessor().Encrypt(system + "|" + time.ToString("MMyyyyddmmHHss"), key, key);
        }

        [Fact]
        public void ApiIdentityChecksSystemKeyTimeAndScope()
        {
            var ok = Get("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "crm-secret-key", DateTime.Now)));
            Assert.Equal("orders", ok.Content.ReadAsStringAsync().Result);

            var unknown = Json("/api/orders", ("auth-system", "erp"), ("auth-key", AuthKey("erp", "erp-secret-key", DateTime.Now)));
            Assert.Equal(-1, (int)unknown["code"]);
            Assert.Equal("无效的auth-system", (string)unknown["message"]);
            Assert.Equal("无效auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "wrong-secret", DateTime.Now)))["message"]);
            Assert.Equal("无效auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("hr", "crm-secret-key", DateTime.Now)))["message"]);
            Assert.Equal("auth-key访问超时，请重新生成auth-key", (string)Json("/api/orders", ("auth-system", "crm"), ("auth-key", AuthKey("crm", "crm-secret-key", DateTime.Now.AddMinutes(-6))))["message"]);
            var scope = Json("/api/orders", ("auth-system", "hr"), ("auth-key", AuthKey("hr", "hr-secret-key", DateTime.Now)));
            Assert.Equal(-2, (int)scope["code"]);
            Assert.Equal("未授权的操作。", (string)scope["message"]);
        }

        [Fact]
        public async Task TokenSenderHubSendsToTheUsersGroup()
        {
            var received = new List<string>();
            var connections = new List<HubConnection>();
            foreach (var user in new[] { "u1", "u2" })
            {
                var connection = new HubConnectionBuilder()
                    .WithUrl("http://localhost/token?UserID=" + user, options =>
                    {
                        options.Transports = HttpTransportType.LongPolling;
                        options.HttpMessageHandlerFactory = _ => site.Server.CreateHandler();
                    })
                    .Build();
                connection.On<string>("token", token => { lock (received) received.Add(user + ":" + token); });
                await connection.StartAsync();
                connections.Add(connection);
            }
            var hub = site.Server.Host.Services.GetService<IHubContext<TokenSender>>();
            await hub.Clients.Group("u1").SendAsync("token", "t-1");
            for (int i = 0; i < 100 && received.Count == 0; i++) await Task.Delay(50);
            await Task.Delay(200);
            Assert.Equal(new[] { "u1:t-1" }, received);
            foreach (var connection in connections) await connection.DisposeAsync();
        }

        [Fact]
        public void SchedulerRunsConfiguredJobs()
        {
            for (int i = 0; i < 60 && (IntervalJob.Runs < 2 || CronJob.Runs < 2); i++) Thread.Sleep(100);
            Assert.True(IntervalJob.Runs >= 2);
            Assert.True(CronJob.Runs >= 2);
            var scheduler = site.Server.Host.Services.GetService<IScheduler>();
            Assert.NotNull(scheduler.GetJobDetail(new JobKey(typeof(IntervalJob).FullName, typeof(IntervalJob).Namespace)).Result);
            Assert.Null(scheduler.GetJobDetail(new JobKey(typeof(IdleJob).FullName, typeof(IdleJob).Namespace)).Result);
            Assert.Equal(0, IdleJob.Runs);
        }

        [Fact]
        public void HttpHelperResolvesServicesMapsPathsAndReadsClientAddresses()
        {
            Assert.Equal("TestDbLog|1|10.1.2.3|TestDbLog|1", Get("/api/services", ("X-Forwarded-For", "10.1.2.3")).Content.ReadAsStringAsync().Result);
            Assert.IsType<TestDbLog>(HttpHelper.GetService<IDbLog>());
            Assert.Single(HttpHelper.GetServices<IDbLog>());
            Assert.Equal(Path.Combine(site.ContentRoot, "wwwroot", "a", "b.txt"), HttpHelper.MapPath("~/a/b.txt"));
            Assert.Equal(Path.Combine(site.ContentRoot, "wwwroot", "a", "b.txt"), "/a/b.txt".MapPath());
            Assert.Equal("http://localhost:28080", Utility.Environment.GetConfig("appsettings.json")["FileServer:Url"]);
        }

        [Fact]
        public async Task FileHelperStoresUploads()
        {
            var content = new MemoryStream(Encoding.UTF8.GetBytes("uploaded"));
            var formFile = new Microsoft.AspNetCore.Http.Internal.FormFile(content, 0, content.Length, "file", "note.txt");
            var path = await FileHelper.Upload(formFile);
            Assert.Matches("^~/upload/" + DateTime.Now.ToString("yyyyMM") + "/[0-9a-f-]{36}\\.txt$", path);
            using (var reader = new StreamReader(FileHelper.GetFileStream(path))) Assert.Equal("uploaded", reader.ReadToEnd());
            Assert.Equal("uploaded", Encoding.UTF8.GetString(FileHelper.GetMemoryStream(path, true).ToArray()));
            Assert.False(File.Exists(path.MapPath()));
        }

        [Fact]
        public void FileServerManagerWorksLocallyInARequestAndRemotelyOutside()
        {
            Assert.Equal("False|bytes|stream|True", Get("/api/files/local.txt").Content.ReadAsStringAsync().Result);

            var manager = new FileServerManager();
            var name = Guid.NewGuid().ToString("N") + ".txt";
            Assert.False(manager.IsFileExist(name));
            Assert.True(manager.UploadFile(Encoding.UTF8.GetBytes("remote"), name));
            Assert.True(manager.IsFileExist(name));
            using (var reader = new StreamReader(FileServerManager.GetFileStream(name))) Assert.Equal("remote", reader.ReadToEnd());
            Assert.True(manager.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("again")), name));
            using (var reader = new StreamReader(FileServerManager.GetFileStream("http://localhost:28080/" + name))) Assert.Equal("again", reader.ReadToEnd());
            Assert.True(manager.DeleteFile(name));
            Assert.False(manager.IsFileExist(name));
        }

        [Fact]
        public void ExcelExportsReachTheResponse()
        {
            var response = Get("/api/excel/columns");
            Assert.Equal("%e6%b0%b4%e6%9e%9c.xls", response.Content.Headers.ContentDisposition.FileName);
            var sheet = new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            Assert.Equal("名称", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(3, sheet.GetRow(1).GetCell(1).NumericCellValue);

            response = Get("/api/excel/plain");
            Assert.Equal("fruit.xls", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("apple", new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0).GetRow(1).GetCell(0).StringCellValue);

            sheet = new HSSFWorkbook(Get("/api/excel/table").Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            Assert.Equal("b", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal(1, sheet.NumMergedRegions);
        }

        [Fact]
        public void MemoryCacheProviderReplacesAndExpires()
        {
            var cache = site.Server.Host.Services.GetService<Microsoft.Extensions.Caching.Memory.IMemoryCache>();
            var provider = new Cache.MemoryCacheProvider(cache);
            Assert.Equal("one", provider.Add("k", "one"));
            Assert.Equal("two", provider.Add("k", "two"));
            Assert.Equal("two", provider.Get("k"));
            provider.Set("k", "three");
            Assert.Equal("three", provider.Get("k"));
            provider.Set("short", "x", DateTime.Now.AddMilliseconds(300));
            Assert.Equal("x", provider.Get("short"));
            Thread.Sleep(500);
            Assert.Null(provider.Get("short"));
            provider.Remove("k");
            Assert.Null(provider.Get("k"));
        }
    }
}
