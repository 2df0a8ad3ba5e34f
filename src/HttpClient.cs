/*
 * Builds multipart/form-data request bodies and sends them, or GET requests, through WebClient.
 * The constructor makes one boundary from the current ticks and puts it into a default
 * Content-Type header. Each SetFieldValue call encodes one part and appends it to bytesArray in
 * call order. Upload then runs MergeContent, which adds the closing delimiter and joins all parts
 * into one body. Download and Upload both return true with the response body on success, and false
 * with the error response body when a WebException is thrown. Parts must be added before Upload,
 * because bytesArray is never cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Branebex.Common
{
    public class HttpClient
    {
        /// <summary>
        /// Each element is a byte[] holding one fully encoded part. MergeContent concatenates them
        /// in insertion order.
        /// </summary>
        private ArrayList bytesArray;//文件集合
        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Set once in the constructor. Every part, the closing delimiter and the Content-Type
        /// header share this value.
        /// </summary>
        private string boundary = string.Empty;//边界符
        private WebHeaderCollection headers = new WebHeaderCollection();
        public HttpClient()
        {
            bytesArray = new ArrayList();
            // Ticks formatted as lowercase hex (ticks of 255 would give "ff"), so the boundary
            // depends on when the instance was created.
            var time = DateTime.Now.Ticks.ToString("x");
            boundary = "---------------------------" + time;
            // Default header. SetHeaders can replace the whole collection, and that drops this
            // entry.
            headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
        }
        /// <summary>
        /// 通用Get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool Download(string requestUrl, Dictionary<string, string> parameters, out string responseText)
        {
            // The instance's header collection is attached as is, and the query string is built
            // from parameters, which must not be null because Count is read.
            WebClient webClient = new WebClient();
            if (headers != null && headers.Count > 0)
            {
                webClient.Headers = headers;
            }
            var requestStr = requestUrl;
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i == 0 && !requestUrl.Contains("?"))
                {
                    requestStr += "?";
                }
                else
                {
                    requestStr += "&";
                }
                // Keys and values are URL-encoded separately. ElementAt on the Keys and Values
                // views pairs the i-th key with the i-th value.
                requestStr += $"{WebUtility.UrlEncode(parameters.Keys.ElementAt(i))}={WebUtility.UrlEncode(parameters.Values.ElementAt(i))}";
            }
            byte[] bytes = new byte[] { };
            try
            {
                bytes = webClient.DownloadData(requestStr);
                // The body is decoded as UTF-8 whatever charset the response declares.
                responseText = System.Text.Encoding.UTF8.GetString(bytes);
                return true;
            }
            catch (System.Net.WebException ex)
            {
                // A WebException that carries no response, such as a failed connection, falls back
                // to an empty stream, so responseText ends up empty. Exceptions of other types
                // propagate.
                var stream = ex.Response?.GetResponseStream() ?? System.IO.Stream.Null;
                var memoryStream = new System.IO.MemoryStream();
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }
            // This is reached only after a WebException. responseText then holds the server's
            // error body, and false signals the failure.
            responseText = System.Text.Encoding.UTF8.GetString(bytes);
            return false;
        }
        /// <summary>
        /// 上传通用
        /// </summary>
        /// <param name="url"></param>
        /// <param name="formMatDatas"></param>
        /// <returns></returns>
        public bool Upload(string requestUrl, out string responseText)
        {
            // Makes sure the outgoing Content-Type names this instance's boundary, then sends the
            // merged parts.
            WebClient webClient = new WebClient();
            if (headers != null && headers.Count > 0)
            {
                webClient.Headers = headers;
                // Finds the Content-Type key in any casing, because a collection passed to
                // SetHeaders may spell it differently.
                var contentType = webClient.Headers.AllKeys.Where(x => x.ToLower() == "content-type").Select(x => webClient.Headers[x]).FirstOrDefault();
                // A Content-Type without a boundary gets one appended. For example,
                // "multipart/form-data" becomes "multipart/form-data;boundary=" followed by the
                // boundary, and a value ending in ";" gets no extra separator.
                if (contentType != null && !contentType.Contains("boundary="))
                {
                    if (!contentType.TrimEnd().EndsWith(";"))
                    {
                        contentType += ";";
                    }
                    contentType += $"boundary={boundary}";
                    webClient.Headers.Set("Content-Type", contentType);
                }
                else if (contentType == null)
                {
                    // Used only when the supplied headers contain no Content-Type at all.
                    webClient.Headers.Add("Content-Type", $"multipart/form-data; boundary={boundary}");
                }
                //header里有content-type时 使用header中的 否则添加进去
            }
            byte[] buffer;
            // The body is built after the headers are settled. MergeContent also appends the
            // closing delimiter to bytesArray.
            byte[] array = MergeContent();
            try
            {
                // UploadData with a URL and a byte array sends a POST.
                buffer = webClient.UploadData(requestUrl, array);
                responseText = System.Text.Encoding.UTF8.GetString(buffer);
                return true;
            }
            catch (System.Net.WebException ex)
            {
                var stream = ex.Response?.GetResponseStream() ?? System.IO.Stream.Null;
                var memoryStream = new System.IO.MemoryStream();
                stream.CopyTo(memoryStream);
                buffer = memoryStream.ToArray();
            }
            responseText = System.Text.Encoding.UTF8.GetString(buffer);
            return false;
        }
        /// <summary>
        /// 设置请求头
        /// </summary>
        /// <param name="headers"></param>
        public void SetHeaders(WebHeaderCollection headers)
        {
            // The headers are replaced only when the incoming collection has at least one entry.
            // Null or empty input keeps the current headers, including the default Content-Type.
            // The reference is stored, so later changes to the caller's collection show up here.
            if (this.headers != null && headers != null && headers.Count > 0)
            {
                this.headers = headers;
            }
        }
        /// <summary>
        ///  填入请求数据
        /// </summary>
        /// <param name="formMatData"></param>
        public void SetFieldValue(string fieldName, string fieldValue)
        {
            // A field part is the boundary line, Content-Disposition with the name, a blank line,
            // then the value and CRLF. For example, name "a" and value "1" give
            // "--{boundary}\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n".
            string template = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
            string tempStr = string.Format(template, fieldName, fieldValue);
            byte[] bytes = encoding.GetBytes(tempStr);
            bytesArray.Add(bytes);
        }
        /// <summary>
        /// 用于文件上传
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="filename">文件名</param>
        /// <param name="contentType">文件类型</param>
        /// <param name="fileBytes">文件数据</param>
        public void SetFieldValue(FormFile formFile)
        {
            // A file part is the header text, then the raw file bytes, then CRLF, copied into one
            // array. FileBytes must be non-null because its Length is read.
            string lineEnd = "\r\n";
            //当设置文件字段时的模板
            string template = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            string tempStr = string.Format(template, formFile.FieldName, formFile.Filename, formFile.ContentType);
            byte[] bytes = encoding.GetBytes(tempStr);
            var lineEndBytes = encoding.GetBytes(lineEnd);
            // The size is header + file + 2. For example, a 100-byte header and a 1000-byte file
            // give 1102.
            byte[] newBytes = new byte[bytes.Length + formFile.FileBytes.Length + lineEndBytes.Length];
            bytes.CopyTo(newBytes, 0);
            formFile.FileBytes.CopyTo(newBytes, bytes.Length);
            lineEndBytes.CopyTo(newBytes, bytes.Length + formFile.FileBytes.Length);
            bytesArray.Add(newBytes);
        }
        //合并请求内容    
        private byte[] MergeContent()
        {
            // Works in two passes: it sums the part lengths to size one array, then copies each
            // part at a running offset. For example, parts of 50, 1102 and 40 bytes give 1192
            // bytes, copied at offsets 0, 50 and 1152.
            int postLength = 0;
            int position = 0;
            //边界符  
            string boundaryStr = "--" + boundary + "--\r\n";
            // The closing delimiter is "--boundary--" plus CRLF. It is added to bytesArray itself,
            // so it remains there after this call.
            byte[] boundaryBytes = encoding.GetBytes(boundaryStr);
            //最后添加请求内容尾部边界  
            bytesArray.Add(boundaryBytes);
            //根据bytesArray中数据的长度，创建一个byte数组  
            foreach (byte[] item in bytesArray)
            {
                postLength += item.Length;
            }
            byte[] postBytes = new byte[postLength];
            foreach (byte[] b in bytesArray)
            {
                //将Arraylist中的数据写入到此byte数组中  
                b.CopyTo(postBytes, position);
                position += b.Length;
            }
            return postBytes;
        }
        /// <summary>
        /// 将对象转换为Dictionary的实体类
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetFromCollections<T>(T source) where T : class
        {
            // Round-trips source through the JSON helpers into a JObject, so the keys are the
            // serialized property names, one entry for each top-level property.
            var sourceJson = JSON.ConvertJsonToObject.JsonToObject<Newtonsoft.Json.Linq.JObject>(JSON.ConvertJsonToObject.ToJson(source));
            var dic = new Dictionary<string, string>();
            foreach (var item in sourceJson.Properties())
            {
                // Each value is converted to a string. For example, the number 5 becomes "5".
                dic.Add(item.Name, item.Value.Value<string>());
            }
            return dic;
        }
    }
    /// <summary>
    /// 请求文件
    /// </summary>
    public class FormFile
    {
        /// <summary>
        /// SetFieldValue(FormFile) reads these values. FieldName and Filename go into
        /// Content-Disposition, ContentType goes into the part header, and FileBytes becomes the
        /// part body.
        /// </summary>
        public string FieldName { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
