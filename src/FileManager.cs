/*
 * Stores and manages files on a WebDAV-style remote folder whose base URL and NTLM account come
 * from app settings. The constructor builds the credential cache used by every instance request.
 * DeleteFile, IsFileExist and UploadFile send DELETE, PROPFIND and PUT requests for the base URL
 * plus the file name. These methods reset ErrorMessage at the start and fill it on web errors, so
 * it describes only the latest call. ReadFile and the static DownloadFile work on the local disk
 * instead, the latter fetching a URL into a path inside the web application.
 */
using System;
using System.IO;
using System.Web;
// 引入7z库
using SevenZip;
using Ionic.Zip;

using System.Net;
using System.Configuration;

namespace Branebex.Common
{
    public class FileManager
    {
        /// <summary>
        /// Cleared at the start of DeleteFile, IsFileExist and both UploadFile overloads, and set
        /// from the WebException message when one of them fails.
        /// </summary>
        public string ErrorMessage;
        private CredentialCache myCredentialCache;
        private string password;
        private string url;
        private string username;

        public FileManager()
        {
            ErrorMessage = "";

            username = ConfigurationManager.AppSettings["__ImportDataFileUser__"];
            password = ConfigurationManager.AppSettings["__ImportDataFilePass__"];
            url = ConfigurationManager.AppSettings["__ImportDataFileUrl__"];
            // The __ImportDataFileUrl__ setting must exist, as a null value throws here. A missing
            // trailing slash is added so file names can be appended; for example, a value ending
            // in share becomes share/.
            if (url.Length > 0)
                if (url.Substring(url.Length - 1, 1) == "/")
                    url = url;
                else
                    url = url + "/";
            //--setup CredentialCache
            myCredentialCache = new CredentialCache();
            // Credentials are registered for NTLM on the base URI; requests for file URLs under it
            // get them from the cache by prefix match.
            myCredentialCache.Add(new Uri(url), "NTLM",
                new NetworkCredential(username, password));
        }


        /// <summary>
        /// Returns true when the server answers the DELETE with a success status. A WebException,
        /// which includes error statuses such as 404, gives false with its message in ErrorMessage.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            ErrorMessage = "";
            //--setup HttpWebRequest
            var request = (HttpWebRequest)WebRequest.Create(url + filename);

            request.Credentials = myCredentialCache; //don't forget to add credential

            request.Method = "DELETE";   //--use DELETE method

            WebResponse response = null;
            try
            {
                //--get HttpWebResponse
                response = request.GetResponse();
            }
            catch (WebException err)
            {
                ErrorMessage = err.Message;
                return false;
            }
            finally
            {
                // The response is closed on every path so the connection is released.
                if (response != null)
                {
                    response.Close();
                }
            }
            return true;
        }

        //--Check if such a file already existed.
        public bool IsFileExist(string filename)
        {
            ErrorMessage = "";
            // PROPFIND with Depth 0 asks only for the content length of the one resource, so a
            // success answer means it exists.
            var strXml = "<?xml version=\"1.0\"?>" +
                          "<a:propfind xmlns:a=\"DAV:\">" +
                          "<a:prop><a:getcontentlength/></a:prop>" +
                          "</a:propfind>";
            var byteArray = new System.Text.ASCIIEncoding().GetBytes(strXml);
            //--setup HttpWebRequest
            var request = (HttpWebRequest)WebRequest.Create(url + filename);

            request.Credentials = myCredentialCache;

            request.Method = "PROPFIND";

            request.ContentType = "text/xml";
            request.Headers.Add("Depth", "0");
            request.Headers.Add("Translate: f");
            request.ContentLength = byteArray.Length;

            //--write data to RequestStream
            var RequestStream = request.GetRequestStream();
            RequestStream.Write(byteArray, 0, byteArray.Length);
            RequestStream.Close();

            WebResponse response = null;

            try
            {
                //--get HttpWebResponse
                response = request.GetResponse();
            }
            catch (WebException err)
            {
                // A 404 is recognised by its text in the exception message and means the file is
                // absent. Any other web error is recorded and rethrown, so callers must handle
                // exceptions as well as false.
                if (err.Message.IndexOf("404") == -1)
                {
                    ErrorMessage = err.Message;
                    throw err;
                }
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the input into one buffer sized from its Length, cast to int, and PUTs it to the
        /// base URL plus the file name.
        /// </summary>
        public bool UploadFile(Stream inputStream, string filename)
        {
            ErrorMessage = "";
            Stream RequestStream;

            //--setup WebClient
            var wc = new WebClient();
            wc.Credentials = myCredentialCache; //don't forget to add Credential
            //--setup WebClient.OpenWrite
            //--WebClient.OpenWrite is the easiest way I think
            int length = (int)inputStream.Length;
            var buffer = new Byte[length];
            inputStream.Read(buffer, 0, length);
            RequestStream = wc.OpenWrite(url + filename, "PUT");  //--returns a Stream class
            RequestStream.Write(buffer, 0, length);

            //--close RequestStream and get web response
            try
            {
                // Closing the upload stream sends the request and reads the response, so server
                // errors surface here as WebException and give false. Errors from OpenWrite or
                // Write are not caught and reach the caller.
                RequestStream.Close();
            }
            catch (WebException err)
            {
                ErrorMessage = err.Message;
                return false;
            }
            return true;

        }

        public bool UploadFile(byte[] buffer, string filename)
        {
            ErrorMessage = "";
            //--setup WebClient
            var wc = new WebClient();
            wc.Credentials = myCredentialCache; //don't forget to add Credential
            //--setup WebClient.OpenWrite
            //--WebClient.OpenWrite is the easiest way I think
            Stream RequestStream = wc.OpenWrite(url + filename, "PUT");  //--returns a Stream class
            RequestStream.Write(buffer, 0, buffer.Length);

            //--close RequestStream and get web response
            try
            {
                // As in the stream overload, the server's answer is only checked when the stream
                // closes.
                RequestStream.Close();
            }
            catch (WebException err)
            {
                ErrorMessage = err.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a local file for reading; the caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream ReadFile(string FileName)
        {
            Stream s = File.OpenRead(FileName);
            return s;
        }

        /// <summary>
        /// 下载远程文件
        /// </summary>
        /// <param name="virtualFilePath">即将存储到本服务器硬盘的文件的路径</param>
        /// <param name="remoteFile">远程文件路径,服务器可以直接访问的文件</param>
        public static void DownloadFile(string virtualFilePath, string remoteFile)
        {
            var client = new WebClient();
            var path = remoteFile;

            // An existing file at the target is deleted first; File.Delete does nothing when the
            // file is absent.
            File.Delete(HttpContext.Current.Server.MapPath(virtualFilePath));

            if (!remoteFile.Trim().StartsWith("http://") && !remoteFile.Trim().StartsWith("https://"))
            {
                // A relative remoteFile is made absolute against the authority part of the current
                // request URL (scheme, host and port), adding a slash when needed. For example,
                // files/a.pdf becomes that authority followed by /files/a.pdf, and the current
                // page's path is not used.
                path = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                if (!remoteFile.StartsWith("/"))
                {
                    path += "/";
                }
                path += remoteFile;
            }
            client.DownloadFile(path, HttpContext.Current.Server.MapPath(virtualFilePath));
        }
    }
}
