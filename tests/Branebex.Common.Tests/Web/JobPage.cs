/*
 * Hosts web-side checks of the library. JobPage builds a fixed control tree in OnInit, then OnLoad
 * runs the one library job named by the job query value. Most jobs finish through Answer, which
 * replaces the response with plain text. Person supplies data whose DataProperty members pair with
 * form controls of the same ID, and NumberBox is a control whose value lives in a nullable Value.
 * NoSessionHandler uses the connection manager from a handler without session state. Several jobs
 * write to session, cache or files that a later request can read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Branebex.Common.Cache;
using Branebex.Common.Linq;
using Branebex.Common.Linq.DB;
using Branebex.Common.Linq.Entity;
using Branebex.Common.Utility;

namespace Branebex.Common.Tests.Web
{
    public class Person
    {
        [DataProperty]
        public string Name { get; set; }

        [DataProperty]
        public DateTime Birthday { get; set; }

        [DataProperty]
        public int? Count { get; set; }

        [DataProperty]
        public int Age { get; set; }

        [DataProperty]
        public string Note { get; set; }

        /// <summary>
        /// Hidden lacks DataProperty, unlike the other members, although the form has a Hidden text
        /// box.
        /// </summary>
        public string Hidden { get; set; }
    }

    /// <summary>
    /// A handler without session state, where connections are kept per process.
    /// </summary>
    public class NoSessionHandler : IHttpHandler
    {
        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
        /// </summary>
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            // Connections are initialised before the Shop lookup and cleared once the answer is
            // written.
            SqlConnectionManager.InitConnections();
            context.Response.Write(DbConnectionManager.IsGlobalConnectionStarted + "|" + (SqlConnectionManager.GetConnection("Shop") != null));
            SqlConnectionManager.ClearConnection();
        }
    }

    /// <summary>
    /// Names Value as the property holding the control's value. The form places this control under
    /// the ID Age.
    /// </summary>
    [ControlValueProperty("Value")]
    public class NumberBox : Control
    {
        public int? Value { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            // A null Value renders as empty bold tags, since concatenating null gives an empty
            // string.
            writer.Write("<b>" + Value + "</b>");
        }
    }

    /// <summary>
    /// A page with session state that runs one library job per request (?job=...), the way an
    /// application's page would.
    /// </summary>
    public class JobPage : Page, IRequiresSessionState
    {
        /// <summary>
        /// These are kept so later jobs can reach the head for script tags, and the form for
        /// FindControl and binding.
        /// </summary>
        private HtmlHead head;
        private HtmlForm form;

        protected override void OnInit(EventArgs e)
        {
            // What the .aspx build provider sets on a compiled page.
            AppRelativeVirtualPath = "~/job.aspx";
            Controls.Add(new LiteralControl("<html>"));
            Controls.Add(head = new HtmlHead());
            Controls.Add(new LiteralControl("<body>"));
            Controls.Add(form = new HtmlForm { ID = "form" });
            // The control IDs match Person property names, and the bind job binds a Person onto
            // this form.
            form.Controls.Add(new DropDownList { ID = "ddl" });
            form.Controls.Add(new ListBox { ID = "lst" });
            form.Controls.Add(new TextBox { ID = "Name" });
            form.Controls.Add(new TextBox { ID = "Birthday" });
            form.Controls.Add(new Label { ID = "Count" });
            form.Controls.Add(new TextBox { ID = "Hidden" });
            form.Controls.Add(new NumberBox { ID = "Age" });
            form.Controls.Add(new Literal { ID = "Note" });
            Controls.Add(new LiteralControl("</body></html>"));
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad runs first, so the page's own load handling happens before any job.
            base.OnLoad(e);
            switch (Request.QueryString["job"])
            {
                case "msgbox":
                    // The MsgBox helpers are called one after another, and m defaults to m1 when
                    // it is absent.
                    MsgBox.Show(Request.QueryString["m"] ?? "m1");
                    MsgBox.Confirm("m2");
                    MsgBox.Show("m3", "next.aspx");
                    MsgBox.ShowAndClose("m4");
                    MsgBox.ShowAndReloadParent("m5");
                    MsgBox.ReloadParent();
                    MsgBox.ShowAndScript("m6", "go();");
                    Function.ReturnToPage(this, Request.QueryString["m"] ?? "bye", Request.QueryString["url"]);
                    Function.SetPageRight(this, "1,0,1");
                    break;
                case "bind":
                    // Two Id/Title rows feed both lists. The drop-down is bound with default
                    // columns, and the list box with a prompt item and the Id and Title column
                    // names.
                    var table = new DataTable();
                    table.Columns.Add("Id");
                    table.Columns.Add("Title");
                    table.Rows.Add("1", "One");
                    table.Rows.Add("2", "Two");
                    ((DropDownList)form.FindControl("ddl")).BindDataTable(table);
                    ((ListBox)form.FindControl("lst")).BindDataTable(table, "请选择", "Id", "Title");
                    var binder = new FormDataBinder();
                    var events = new List<string>();
                    // The binding handler logs each mapped property and gives Birthday a
                    // yyyy-MM-dd format. The bound handler logs each control ID with the value
                    // passed to it.
                    binder.DataItemBinding += (s, a) =>
                    {
                        events.Add("binding " + a.BindingMapping.DataSourceProperty.Name);
                        if (a.BindingMapping.Control.ID == "Birthday") a.BindingMapping.FormatString = "yyyy-MM-dd";
                    };
                    binder.DataItemBound += (s, a) => events.Add("bound " + a.BindingMapping.Control.ID + "=" + a.DataValue);
                    binder.BindData(new Person { Name = "Ann", Birthday = new DateTime(2000, 1, 2), Count = 3, Age = 4, Note = "n", Hidden = "no" }, form);
                    form.Controls.Add(new LiteralControl("<pre>" + string.Join(";", events) + "</pre>"));
                    // Includes one app-relative and one relative script path in the head.
                    IncludeScript.Include(new[] { "~/js/a.js", "js/b.js" }, head);
                    break;
                case "session":
                    // Convert.ToString turns a missing session entry into an empty string.
                    Answer(Convert.ToString(Session[Request.QueryString["key"]]));
                    break;
                case "cache":
                    // A fresh key keeps separate runs apart in the shared cache.
                    var key = Guid.NewGuid().ToString();
                    // Results are recorded in order: a Get before any Add, two Adds under one key,
                    // then a Get. The Set, Remove and timed Set follow, and the last value is read
                    // straight from HttpRuntime.Cache.
                    var results = new List<object> { CacheHelper.Get(key), CacheHelper.Add(key, "one"), CacheHelper.Add(key, "two"), CacheHelper.Get(key) };
                    CacheHelper.Set(key, "three");
                    results.Add(CacheHelper.Get(key));
                    CacheHelper.Remove(key);
                    results.Add(CacheHelper.Get(key) ?? "null");
                    CacheHelper.Set(key, "four", DateTime.Now.AddMinutes(1));
                    results.Add(HttpRuntime.Cache[key]);
                    // Null results are written as null so every position stays visible.
                    Answer(string.Join(",", results.Select(r => r ?? "null")));
                    break;
                case "login":
                    // Mono reads the forms timeout only in Initialize, which ASP.NET's Timeout getter calls itself.
                    System.Web.Security.FormsAuthentication.Initialize();
                    var helper = new FormsAuthenticationHelper();
                    // The data value is split on | into the list passed to
                    // loginFormsAuthentication.
                    Answer(helper.loginFormsAuthentication(new HttpContextWrapper(Context), "auth", Request.QueryString["data"].Split('|').ToList()).ToString());
                    break;
                case "auth":
                    // Open paths default to /open. The answer reports the CustomPrincipal fields,
                    // or anonymous when User is not one.
                    new FormsAuthenticationHelper().AuthenticateRequest(Context, "auth", new List<string> { Request.QueryString["open"] ?? "/open" });
                    var principal = User as CustomPrincipal;
                    Answer(principal == null ? "anonymous" : principal.LoginID + "|" + principal.Name + "|" + principal.UserID + "|" + principal.CurrentRoleName);
                    break;
                case "stale":
                    // This ticket was issued two hours ago and expired an hour ago; it is
                    // encrypted and returned as text.
                    Answer(System.Web.Security.FormsAuthentication.Encrypt(new System.Web.Security.FormsAuthenticationTicket(1, "u1", DateTime.Now.AddHours(-2), DateTime.Now.AddHours(-1), false, "u1|Ann||ou||admin|")));
                    break;
                case "ticket":
                    // Nothing is answered here, so the response is whatever GetTicket writes.
                    new FormsAuthenticationHelper().AuthenticateRequest(Context, "auth", new List<string>());
                    new FormsAuthenticationHelper().GetTicket(Context, "http://sso.example/back");
                    break;
                case "validate":
                    var validated = new FormsAuthenticationHelper().ValidateTitcket(Context, Request.QueryString["ticket"]);
                    Answer(validated == null ? "null" : validated.LoginID + "|" + validated.Name);
                    break;
                case "connections":
                    if (Request.QueryString["init"] == "1") SqlConnectionManager.InitConnections();
                    var connection = SqlConnectionManager.GetConnection("Shop");
                    // The hash code identifies the connection object, so answers from separate
                    // requests can be compared.
                    var answer = DbConnectionManager.IsGlobalConnectionStarted + "|" + (connection == null ? "null" : connection.GetHashCode().ToString());
                    if (Request.QueryString["clear"] == "1")
                    {
                        // Connections are closed before being cleared. The answer then shows
                        // whether the Shop session entry is gone and reports the global flag.
                        SqlConnectionManager.CloseConnections();
                        SqlConnectionManager.ClearConnection();
                        answer += "|" + (Session["Shop"] == null) + "|" + DbConnectionManager.IsGlobalConnectionStarted;
                    }
                    Answer(answer);
                    break;
                case "sort":
                    // The sort state goes to session under this key, ascending only when asc is 1.
                    Session["Branebex_Common_Linq_Entity_CurOrderby"] = new OrderByStatementView { OrderBy = Request.QueryString["by"], isAsc = Request.QueryString["asc"] == "1" };
                    Answer("ok");
                    break;
                case "grid":
                    // Names b, c, a, d carry counts 10, 9, 100, 2. Ordering by name gives abcd, by
                    // count as a number dcba, and by count as text badc.
                    var people = new[] { "b", "c", "a", "d" }.Select((n, i) => new Person { Name = n, Count = new[] { 10, 9, 100, 2 }[i] }).ToList();
                    IGridResultSet<Person> grid;
                    switch (Request.QueryString["kind"])
                    {
                        case "query": grid = people.AsQueryable().ToGridResultSet(1, 2); break;
                        case "all": grid = people.AsQueryable().ToGridResultSet(); break;
                        default: grid = people.ToGridResultSet(0, 3); break;
                    }
                    // The answer is the total, a colon, then the names of the returned rows.
                    Answer(grid.total + ":" + string.Join("", grid.rows.Select(p => p.Name)));
                    break;
                case "export":
                    var data = new DataTable();
                    data.Columns.Add("Name");
                    data.Columns.Add("Count");
                    data.Rows.Add("apple", "3");
                    var excel = new NpoiExcelHelper();
                    switch (Request.QueryString["kind"])
                    {
                        case "columns": excel.Export(data, new[] { "名称", "数量" }, "水果"); break;
                        // Cells carry explicit row, col, rowspan and colspan attributes, and the
                        // header spans two columns over a and b.
                        case "table": excel.ExportTable("<table><tr><td rowspan=\"1\" colspan=\"2\" row=\"0\" col=\"0\">head</td></tr>"
                            + "<tr><td rowspan=\"1\" colspan=\"1\" row=\"1\" col=\"0\">a</td><td rowspan=\"1\" colspan=\"1\" row=\"1\" col=\"1\">b</td></tr></table>", "表"); break;
                        default: excel.Export(data, "fruit"); break;
                    }
                    break;
                case "excelfiles":
                    var created = new NpoiExcelHelper().CreateFile(new[] { "A", "B" });
                    var sheet = new DataTable();
                    sheet.Columns.Add("X");
                    sheet.Columns.Add("Y");
                    sheet.Rows.Add("1", "2");
                    var book = NpoiExcelHelper.Create(new[] { "old" });
                    book.SetValue(sheet, book.CreateStyle(), book.CreateStyle());
                    book.MergeColumn(1, 1, 0, 1);
                    book.DrawBorder(0, 1, 0, 1);
                    book.Save();
                    // Headers are keyed by property paths, including Hidden.Length on a Person
                    // whose Hidden is null.
                    var url = NpoiExcelHelper.EntityListToExcel2003(new Dictionary<string, string> { { "Name", "姓名" }, { "Count", "数量" }, { "Hidden.Length", "长度" } },
                        new List<Person> { new Person { Name = "Ann", Count = 3 } }, "list", "ignored");
                    // The answer holds the created file, the workbook path, the returned URL and
                    // that URL mapped to a server path.
                    Answer(created + "|" + book.Path + "|" + url + "|" + Server.MapPath(url));
                    break;
                case "sevenzip":
                    var zip = Server.MapPath("~/in.zip");
                    var first = ZIPHelper.Extract7ZFile(zip, Server.MapPath("~/out7z"));
                    var jpgs = ZIPHelper.SevenZip_ExtractStream(zip, Server.MapPath("~/outstream"));
                    // File names are sorted so the answer does not depend on extraction order.
                    Answer(first.Count + "|" + string.Join(",", jpgs.Select(Path.GetFileName).OrderBy(n => n)));
                    break;
                case "upload":
                    // The ASCII text is written at the given offset into ~/up/file.txt. The answer
                    // shows the file's contents and the client IP.
                    Function.UploadFile(System.Text.Encoding.ASCII.GetBytes(Request.QueryString["text"]), "~/up/file.txt", long.Parse(Request.QueryString["offset"]));
                    Answer(File.ReadAllText(Server.MapPath("~/up/file.txt")) + "|" + Function.GetUserIP());
                    break;
            }
        }

        private void Answer(string text)
        {
            // Clear drops anything already buffered, and End stops the page there, so the control
            // tree is never rendered after the text.
            Response.Clear();
            Response.Write(text);
            Response.End();
        }
    }
}
