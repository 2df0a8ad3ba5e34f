/*
 * Hosts the web application that the integration tests run against. Startup wires the library's
 * exception filter, API identity check, database log, DES, memory cache, Quartz jobs and SignalR
 * token hub into an in-memory TestServer. The file also holds fakes for those services and a
 * controller whose actions drive each path. Startup copies the hosting environment, the service
 * collection and the context accessor into static HttpHelper members, so later helper calls from
 * controllers or tests rely on this startup having run. The job classes count their runs in static
 * fields that the scheduler test polls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Branebex.Common.Cache;
using Branebex.Common.DES;
using Branebex.Common.Files;
using Branebex.Common.Filters;
using Branebex.Common.Log;
using Branebex.Common.Scheduler;
using Branebex.Common.ServiceToken;
using Branebex.Common.ServiceToken.ApiIdentity;
using Branebex.Common.ServiceToken.ApiIdentity.Model;
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Quartz;

namespace Branebex.Common.Tests
{
    /// <summary>
    /// A fixed registry of two systems and their secrets; the API identity test signs its keys with
    /// these same secrets.
    /// </summary>
    public class TestSystemService : ISystemService
    {
        public List<SystemModel> GetSystemList()
        {
            return new List<SystemModel> { new SystemModel { SystemID = "crm", Secret = "crm-secret-key" }, new SystemModel { SystemID = "hr", Secret = "hr-secret-key" } };
        }

        public List<string> GetScopeList(string systemID)
        {
            // Any system other than "crm" gets only "payroll", so "hr" passes authentication but
            // lacks the "orders" scope.
            return systemID == "crm" ? new List<string> { "orders", "users" } : new List<string> { "payroll" };
        }
    }

    public class TestDbLog : IDbLog
    {
        /// <summary>
        /// This list is static and shared by requests and tests, so every reader and writer locks
        /// on the list itself.
        /// </summary>
        public static readonly List<string> Written = new List<string>();

        public bool DbWrite(Exception ex, HttpContext httpContext)
        {
            // Stores the path and the exception type name, for example "/api/fail/sql Exception",
            // which is the form the exception test searches for.
            lock (Written) Written.Add(httpContext.Request.Path + " " + ex.GetType().Name);
            return true;
        }

        public bool DbWrite(JObject jobject)
        {
            // JSON entries are not kept, and false is returned to the caller.
            return false;
        }
    }

    /// <summary>
    /// The scheduler test checks that registration scanning skips abstract types such as this one.
    /// </summary>
    public abstract class BaseJob : IJob
    {
        public abstract Task Execute(IJobExecutionContext context);
    }

    public class IntervalJob : IJob
    {
        /// <summary>
        /// Incremented with Interlocked because scheduler threads update it while the test thread
        /// reads it.
        /// </summary>
        public static int Runs;
        /// <summary>
        /// Keeps each distinct instance that ran; the scheduler test expects at least two, one new
        /// job object per run.
        /// </summary>
        public static readonly HashSet<IntervalJob> Instances = new HashSet<IntervalJob>();

        public Task Execute(IJobExecutionContext context)
        {
            System.Threading.Interlocked.Increment(ref Runs);
            lock (Instances) Instances.Add(this);
            return Task.CompletedTask;
        }
    }

    public class CronJob : IJob
    {
        public static int Runs;

        public Task Execute(IJobExecutionContext context)
        {
            System.Threading.Interlocked.Increment(ref Runs);
            return Task.CompletedTask;
        }
    }

    public class IdleJob : IJob
    {
        /// <summary>
        /// The scheduler test expects this counter to stay at zero and no job to be registered
        /// under this type's key.
        /// </summary>
        public static int Runs;

        public Task Execute(IJobExecutionContext context)
        {
            System.Threading.Interlocked.Increment(ref Runs);
            return Task.CompletedTask;
        }
    }

    public class Startup
    {
        public Startup(IHostingEnvironment environment)
        {
            // Stored statically so that static helpers such as MapPath can reach the content root
            // outside dependency injection.
            HttpHelper.WebHostEnvironment = environment;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            // The filter is registered globally, so exceptions from every action pass through it.
            // The application part makes MVC discover TestController in this test assembly.
            services.AddMvcCore(options => options.Filters.Add(new CustomerExceptionFilter()))
                .AddJsonFormatters()
                .AddApplicationPart(typeof(Startup).Assembly);
            services.AddSignalR();
            services.AddSingleton<TestSystemService>();
            services.AddApiIdentity<TestSystemService>();
            services.AddSingleton<IDbLog, TestDbLog>();
            services.UseBranebexDes();
            CacheProvider.Config<MemoryCacheProvider>(services);
            // Scans this assembly for job types; the scheduler test checks that only concrete
            // types end up registered.
            services.AddQuartz(typeof(Startup).Assembly);
            HttpHelper.ServiceCollection = services;
        }

        public void Configure(IApplicationBuilder app)
        {
            // Taken from the built provider, so static HttpHelper calls can reach the current
            // request, for example to read the client address.
            HttpHelper.Accessor = app.ApplicationServices.GetService<IHttpContextAccessor>();
            // Clients connect at "/token" and pass their UserID in the query string, as the hub
            // test does.
            app.UseSignalR(routes => routes.MapHub<TokenSender>("/token"));
            app.UseMvc();
            // Starts the jobs that AddQuartz registered, once the request pipeline is configured.
            app.StartSchedulerJobs();
        }
    }

    [Route("api")]
    public class TestController : ControllerBase
    {
        [HttpGet("fail/{kind}")]
        public string Fail(string kind)
        {
            // Each kind raises a differently shaped exception, so the filter's mapping can be
            // checked case by case.
            switch (kind)
            {
                case "service": throw new ServiceException(-5, "service failed");
                // The SQL error is only the inner exception of a plain Exception, yet the test
                // expects a SQL-specific message.
                case "sql": throw new Exception("outer", SqlErrors.Create(547));
                // The FileNotFoundException is wrapped in another type; the test expects the file
                // IO message anyway.
                case "file": throw new InvalidOperationException("wrapped", new FileNotFoundException("gone"));
                // No IO exception is involved here; only the message names a path under the
                // current directory, and the same file IO message is expected.
                case "folder": throw new Exception("cannot write " + Directory.GetCurrentDirectory() + "/x");
                // Two inner exceptions, whose messages the test expects joined into one.
                case "many": throw new AggregateException(new Exception("a"), new Exception("b"));
                // This case and "refresh" are expected to escape the filter instead of becoming
                // JSON.
                case "denied": throw new UnauthorizedAccessException("denied");
                case "refresh": throw new JwtRereshTokenInvalidException("refresh");
                default: throw new Exception("plain");
            }
        }

        /// <summary>
        /// Reached only by callers whose system holds the "orders" scope.
        /// </summary>
        [HttpGet("orders")]
        [ApiIdentity("orders")]
        public string Orders()
        {
            return "orders";
        }

        [HttpGet("services")]
        public string Services()
        {
            // Resolves IDbLog through both the generic and the Type overloads and adds the client
            // address, giving "TestDbLog|1|<ip>|TestDbLog|1" in the test.
            return HttpHelper.GetService<IDbLog>().GetType().Name + "|" + HttpHelper.GetServices<IDbLog>().Count() + "|" + HttpHelper.GetUserIp()
                + "|" + HttpHelper.GetService(typeof(IDbLog)).GetType().Name + "|" + HttpHelper.GetServices(typeof(IDbLog)).Count();
        }

        [HttpGet("files/{name}")]
        public string Files(string name)
        {
            var manager = new FileServerManager();
            // "~/" maps under wwwroot in the content root, where the site creates the upload
            // folder.
            var path = "~/upload/" + name;
            // Checked before the upload, so the first field of the result is False.
            var before = manager.IsFileExist(path);
            manager.UploadFile(System.Text.Encoding.UTF8.GetBytes("bytes"), path);
            string text;
            using (var reader = new StreamReader(FileServerManager.GetFileStream(path))) text = reader.ReadToEnd();
            // Uses the stream overload and a second path, which is then read straight from disk
            // through MapPath.
            manager.UploadFile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("stream")), path + ".2");
            // Because of short-circuiting, the existence check runs only when the delete reports
            // success.
            var deleted = manager.DeleteFile(path) && !manager.IsFileExist(path);
            return before + "|" + text + "|" + System.IO.File.ReadAllText(HttpHelper.MapPath(path + ".2")) + "|" + deleted;
        }

        [HttpGet("excel/{kind}")]
        public void Excel(string kind)
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("apple", 3);
            // The exports write the workbook to the response themselves, which is why the action
            // returns void.
            var excel = new Office.NpoiExcelHelper();
            switch (kind)
            {
                case "columns": excel.Export(table, new[] { "名称", "数量" }, "水果"); break;
                // Each cell carries its row, column and span; "b" spans two rows, so the test
                // expects one merged region.
                case "table": excel.ExportTable("<table><tr><td rowspan=\"1\" colspan=\"1\" row=\"0\" col=\"0\">a</td><td rowspan=\"2\" colspan=\"1\" row=\"0\" col=\"1\">b</td></tr></table>", "表"); break;
                default: excel.Export(table, "fruit"); break;
            }
        }
    }

    public static class SqlErrors
    {
        /// <summary>
        /// SqlException has no public constructor; this builds one as SqlClient does.
        /// </summary>
        public static System.Data.SqlClient.SqlException Create(int number)
        {
            // Static is included because CreateException, used below, is a static method.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
            // Passing true allows the non-public parameterless constructor.
            var collection = (System.Data.SqlClient.SqlErrorCollection)Activator.CreateInstance(typeof(System.Data.SqlClient.SqlErrorCollection), true);
            // Takes the first non-public constructor whatever its parameters are; the next line
            // fills the arguments by type.
            var error = typeof(System.Data.SqlClient.SqlError).GetConstructors(flags)[0];
            // Each int parameter gets the error number, each string gets "fk", other value types
            // get their default and reference types get null.
            var args = error.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)number : p.ParameterType == typeof(string) ? "fk" : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            typeof(System.Data.SqlClient.SqlErrorCollection).GetMethod("Add", flags).Invoke(collection, new[] { error.Invoke(args) });
            // Selects the two-parameter overload that takes the error collection and a server
            // version string.
            var create = typeof(System.Data.SqlClient.SqlException).GetMethods(flags).First(m => m.Name == "CreateException" && m.GetParameters().Length == 2);
            return (System.Data.SqlClient.SqlException)create.Invoke(null, new object[] { collection, "7.0" });
        }
    }

    /// <summary>
    /// An ASP.NET Core 2.3 TestServer started with the Startup above over a content root with a
    /// wwwroot folder.
    /// </summary>
    public class AspNetCoreSite : IDisposable
    {
        /// <summary>
        /// A unique folder for each fixture instance. It is used as the content root, so "~/" paths
        /// resolve to its wwwroot.
        /// </summary>
        public string ContentRoot { get; } = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
        public TestServer Server { get; }

        public AspNetCoreSite()
        {
            Directory.CreateDirectory(Path.Combine(ContentRoot, "wwwroot", "upload"));
            Directory.CreateDirectory(Path.Combine(ContentRoot, "wwwroot", "temp"));
            // The upload and temp folders are created before the host starts because the file and
            // Excel tests write into them.
            Server = new TestServer(new WebHostBuilder().UseContentRoot(ContentRoot).UseStartup<Startup>());
        }

        public void Dispose()
        {
            // The server is disposed before its content root is deleted.
            Server.Dispose();
            Directory.Delete(ContentRoot, true);
        }
    }
}
