/*
 * Reads, writes, checks and deletes files either on local disk or on a remote WebDAV-style server,
 * and IsWebLocal chooses the mode on every call. Settings load once from the FileServer section of
 * appsettings.json and are shared by all instances. Each instance builds an NTLM credential cache
 * when a user name is set and records the last failure in ErrorMessage. Local mode applies MapPath
 * to the file name, while remote mode appends the name to the configured Url, which the static
 * constructor makes end in a slash.
 */
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Branebex.Common.Files
{
    /// <summary>
    /// 文件服务器申明信息
    /// </summary>
    class FileServerSettings
    {
        /// <summary>
        /// 文件服务器信任账户
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 文件服务器账户密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 请求URL
        /// </summary>
        public string Url { get; set; }
    }
    /// <summary>
    /// 文件服务器助手类
    /// </summary>
    public class FileServerManager
    {
        /// <summary>
        /// Cleared at the start of instance calls and set to the exception message when an
        /// operation reports failure.
        /// </summary>
        public string ErrorMessage;
        private static FileServerSettings Settings;

        /// <summary>
        /// True whenever an HTTP context is present or no Url is configured, so during a request
        /// every operation uses local disk even when a Url is set.
        /// </summary>
        private static bool IsWebLocal
        {
            get
            {
                return HttpHelper.Accessor?.HttpContext != null || string.IsNullOrEmpty(Settings.Url);
            }
        }

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static FileServerManager()
        {
            var config = Branebex.Common.Utility.Environment.GetConfig("appsettings.json");
            Settings = config.GetSection("FileServer").Get<FileServerSettings>();
            // A missing FileServer section leaves Settings null; an empty object replaces it, and
            // with no Url IsWebLocal then always holds.
            if (Settings == null)
            {
                Settings = new FileServerSettings()
                {

                };
            }
            if (!string.IsNullOrEmpty(Settings.Url))
            {
                // Makes Url end with a slash so that Url + filename forms a path; a Url ending in
                // files becomes files/.
                if (Settings.Url.Substring(Settings.Url.Length - 1, 1) != "/")
                {
                    Settings.Url += "/";
                }
            }
        }

        /// <summary>
        /// Stays null when no user name is configured, and remote requests then carry no
        /// credentials.
        /// </summary>
        private CredentialCache myCredentialCache = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FileServerManager()
        {
            ErrorMessage = "";
            if (!string.IsNullOrEmpty(Settings.UserName))
            {
                myCredentialCache = new CredentialCache();
                // The credential is registered for the NTLM scheme under the base Url, so it
                // applies to requests whose address starts with that prefix.
                myCredentialCache.Add(
                    new Uri(Settings.Url),
                    "NTLM",
                    new NetworkCredential(Settings.UserName, Settings.Password)
                );
            }
        }

        /// <summary>
        /// 删除文件服务器文件
        /// </summary>
        /// <param name="filename">文件URL</param>
        /// <returns>true/false</returns>
        public bool DeleteFile(string filename)
        {
            ErrorMessage = "";
            if (IsWebLocal)
            {
                ErrorMessage = "";
                try
                {
                    // A failed delete is reported through ErrorMessage and false; File.Delete does
                    // not throw when the file is absent from an existing directory, so that case
                    // returns true.
                    File.Delete(filename.MapPath());
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    return false;
                }
            }
            else
            {
                var request = (HttpWebRequest)WebRequest.Create(Settings.Url + filename);
                request.Credentials = myCredentialCache;
                // Sends an HTTP DELETE to Url plus filename; GetResponse throws WebException for
                // an error status, which becomes false.
                request.Method = "DELETE";
                WebResponse response = null;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException ex)
                {
                    ErrorMessage = ex.Message;
                    return false;
                }
                finally
                {
                    // Closing in finally releases the connection whether the request succeeded or
                    // not.
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 判断文件在文件服务器上是否存在
        /// </summary>
        /// <param name="filename">文件URL</param>
        /// <returns>true/false</returns>
        public bool IsFileExist(string filename)
        {
            ErrorMessage = "";
            if (IsWebLocal)
            {
                return File.Exists(filename.MapPath());
            }
            else
            {
                // A WebDAV PROPFIND body that asks only for getcontentlength; Depth 0 limits the
                // query to the resource itself, not its children.
                string messageBody =
                   "<?xml version=\"1.0\"?>" +
                   "<a:propfind xmlns:a=\"DAV:\">" +
                   "<a:prop><a:getcontentlength/></a:prop>" +
                   "</a:propfind>";
                var encoder = new ASCIIEncoding();
                byte[] bytes = encoder.GetBytes(messageBody);

                var httpRequest = (HttpWebRequest)WebRequest.Create(Settings.Url + filename);
                httpRequest.Credentials = myCredentialCache;
                httpRequest.Method = "PROPFIND";
                httpRequest.ContentType = "text/xml";
                httpRequest.Headers.Add("Depth", "0");
                httpRequest.Headers.Add("Translate: f");

                // ContentLength has to be set before the body is written to the request stream.
                httpRequest.ContentLength = bytes.Length;
                var postStream = httpRequest.GetRequestStream();
                postStream.Write(bytes, 0, bytes.Length);
                postStream.Close();
                WebResponse webResponse = null;
                try
                {
                    webResponse = httpRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // A message containing 404 means the file is absent and yields false; any
                    // other web failure is stored in ErrorMessage and thrown to the caller.
                    if (ex.Message.IndexOf("404") == -1)
                    {
                        ErrorMessage = ex.Message;
                        throw ex;
                    }
                    return false;
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Close();
                    }
                }
                // Any successful reply, such as a WebDAV multistatus response, counts as existing.
                return true;
            }
        }

        /// <summary>
        /// 上传文件到文件服务器
        /// </summary>
        /// <param name="inputStream">文件流</param>
        /// <param name="filename">文件URL</param>
        /// <returns>true/false</returns>
        public bool UploadFile(Stream inputStream, string filename)
        {
            ErrorMessage = "";
            if (IsWebLocal)
            {
                // Locally the stream is copied from its current position into a new file, or into
                // a truncated existing file.
                using (var fs = File.Create(filename.MapPath()))
                {
                    inputStream.CopyTo(fs);
                }
            }
            else
            {
                var request = new WebClient();
                request.Credentials = myCredentialCache;
                // The whole stream is buffered into one array sized from Length, so the stream
                // must report a length that fits in an int.
                int nFileLen = (int)inputStream.Length;
                byte[] inData = new byte[nFileLen];
                inputStream.Read(inData, 0, nFileLen);
                var outUri = Settings.Url + filename;
                // OpenWrite with PUT starts the upload; the server's reply is only received when
                // the stream is closed, so errors surface at Close.
                var outStream = request.OpenWrite(outUri, "PUT");
                outStream.Write(inData, 0, nFileLen);
                try
                {
                    outStream.Close();
                }
                catch (WebException ex)
                {
                    ErrorMessage = ex.Message;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 上传文件到文件服务器
        /// </summary>
        /// <param name="buffer">文件字节</param>
        /// <param name="filename">文件URL</param>
        /// <returns>true/false</returns>
        public bool UploadFile(byte[] buffer, string filename)
        {
            ErrorMessage = "";
            if (IsWebLocal)
            {
                // Locally the buffer replaces any existing file at the mapped path.
                using (var fs = File.Create(filename.MapPath()))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
            else
            {
                var request = new WebClient();
                request.Credentials = myCredentialCache;
                var outUri = Settings.Url + filename;
                var outStream = request.OpenWrite(outUri, "PUT");
                // Same PUT flow as the stream overload, writing the caller's buffer without
                // copying it first.
                outStream.Write(buffer, 0, buffer.Length);
                try
                {
                    outStream.Close();
                }
                catch (WebException ex)
                {
                    ErrorMessage = ex.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 从文件服务器读取文件，返回文件流，请用using关闭文流
        /// </summary>
        /// <param name="FileName">(URL绝对地址,或相对本API的地址或相对于路径)</param>
        /// <returns>Stream</returns>
        public static Stream GetFileStream(string FileName)
        {
            // Static, so it checks IsWebLocal without an instance, and the remote branch sends no
            // credentials.
            if (IsWebLocal)
            {
                return FileHelper.GetFileStream(FileName);
            }
            else
            {
                WebClient MyWebClient = new WebClient();
                string fileUrl = FileName;

                // A name that neither starts with http nor contains :// is resolved against the
                // server host: only scheme, host and port of Url are kept, so a path inside Url is
                // dropped, and a slash is inserted when the name lacks one.
                if (!FileName.Trim().StartsWith("http") && !FileName.Trim().Contains("://"))
                {
                    fileUrl = new Uri(Settings.Url).GetLeftPart(UriPartial.Authority);

                    if (!FileName.StartsWith("/"))
                    {
                        fileUrl += "/";
                    }

                    fileUrl += FileName;
                }

                byte[] Data = MyWebClient.DownloadData(fileUrl);

                // The download is held entirely in memory; the caller disposes the returned
                // stream.
                return new MemoryStream(Data);
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="virtualFilePath">本地文件路径(相对于服务器的路径)</param>
        /// <param name="remoteFile">原文件路径(URL绝对地址或相对于路径)</param>
        public static void DownloadFile(string virtualFilePath, string remoteFile)
        {
            WebClient MyWebClient = new WebClient();
            string fileUrl = remoteFile;

            // Any existing local copy is deleted first, and the download then writes to that same
            // mapped path.
            System.IO.File.Delete(virtualFilePath.MapPath());
            if (!remoteFile.Trim().StartsWith("http") && !remoteFile.Trim().Contains("://"))
            {
                // Relative names resolve against the scheme, host and port of the current request
                // from HttpHelper.Current, not against the configured Url, so this needs an active
                // request.
                fileUrl = new Uri(HttpHelper.Current.Request.GetDisplayUrl()).GetLeftPart(UriPartial.Authority);

                if (!remoteFile.StartsWith("/"))
                {
                    fileUrl += "/";
                }

                fileUrl += remoteFile;
            }

            MyWebClient.DownloadFile(fileUrl, virtualFilePath.MapPath());
        }
    }
}
