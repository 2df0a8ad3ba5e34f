/*
 * HTTP handler that sends a file as an attachment download, chosen by the url query value. An http
 * or https address is first fetched into a new GUID-named file under Doc\TempFile; any other value
 * is mapped to a path inside the application. Missing values, missing files, and paths under the
 * hidden folders or ending in .config get 404. The filename query value, when present, replaces
 * the stored file name in Content-Disposition.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace Branebex.Common
{
    public class FileDownload : IHttpHandler
    {
        // Files that ASP.NET never serves: configuration files and the application's own folders.
        private static readonly Regex HiddenPath = new Regex(@"^(bin|app_(code|data|globalresources|localresources|webreferences|browsers))[\\/]|\.config[\s.]*$", RegexOptions.IgnoreCase);

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Clear();
            string url = (context.Request.QueryString["url"] ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(url))
            {
                context.Response.StatusCode = 404;
                return;
            }
            bool isHttp = url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://");
            string localPath = context.Server.MapPath(isHttp ? "Doc\\TempFile\\" + Guid.NewGuid().ToString() : url);
            if (isHttp)
            {
                System.Net.WebClient wc = new System.Net.WebClient();
                wc.DownloadFile(url, localPath);
            }
            else if (!System.IO.File.Exists(localPath) || HiddenPath.IsMatch(localPath.Substring(context.Request.PhysicalApplicationPath.Length)))
            {
                // Reached when the file is absent or its application-relative path matches
                // HiddenPath, e.g. App_Data\db.mdf or sub\web.config.
                context.Response.StatusCode = 404; return;
            }
            string fileName = context.Request.QueryString["filename"] ?? System.IO.Path.GetFileName(localPath);
            context.Response.ContentType = "application/octet-stream;charset=GB2312";
            // The name is URL-encoded so non-ASCII names survive in the header.
            context.Response.AppendHeader("Content-Disposition", "attachment; filename=" + context.Server.UrlEncode(fileName));
            context.Response.WriteFile(localPath);
            context.Response.Flush();
        }

        /// <summary>
        /// Reusable across requests because the handler keeps no per-request fields.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
