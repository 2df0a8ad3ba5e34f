/*
 * Static helpers for an ASP.NET Web Forms site: input string escaping, generic conversion,
 * time-ordered Guid keys, client script for alerts and window closing, file icons, upload and
 * hashing, DES text encryption, a first-letter lookup for double-byte characters, and readers for
 * appSettings values. NewPK and NewPKGuid share one byte layout, and GetGUID returns the string
 * form. ReturnToPage, SetPageRight, UploadFile and GetUserIP need a live page or HttpContext.
 * DESEncrypt and DESDecrypt share one key and IV, so each reads the other's output.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace Branebex.Common.Utility
{
    public static class Function
    {
        /// <summary>
        /// Escapes or deletes characters and keywords that could shape a SQL or HTML string; a null
        /// input throws from the first Replace.
        /// </summary>
        public static String FilterSQLStr(string htmlStr)
        {
            // Semicolons and ampersands are handled first because every later replacement inserts
            // entities containing & and ;, which must not be escaped again. None of the inserted
            // entities contains a character replaced later, so nothing is escaped twice.
            htmlStr = htmlStr.Replace(";", "")
                .Replace("&", "&#38;");
            // Keywords are removed as whole words in any case, so "for " or "account " stay intact.
            htmlStr = Regex.Replace(htmlStr, @"\s(having|and)\s|\+and\+|and%20|\b(exec|select|delete|update|count)\s", "", RegexOptions.IgnoreCase);
            // Each keyword here is removed together with its trailing whitespace only, so "declare
            // @x" turns into "@x" before the @ is escaped below. The having/and alternative above
            // also consumes the leading space, turning "a and b" into "ab".
            htmlStr = Regex.Replace(htmlStr, @"\b(chr|mid|master|truncate|char|declare)\s", "", RegexOptions.IgnoreCase);
            // Here "x or y" becomes "x y", since only "or" and the space after it are removed.
            htmlStr = Regex.Replace(htmlStr, @"\bor\s", "", RegexOptions.IgnoreCase)

                .Replace("*", "&#42;")
                .Replace("%", "&#37;")
                .Replace("$", "&#36;")
                .Replace("-", "&#45;")
                .Replace("+", "&#43;")
                .Replace(",", "&#44;")
                .Replace("\'", "&#39;")
                .Replace("\\ ", "")
                .Replace("\\' ", "")
                .Replace("\\\"", "")
                .Replace("=", "&#61;")
                .Replace("\"", "&#92;")
                .Replace("/", "&#47;")
                .Replace("(", "&#40;")
                .Replace(")", "&#41;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("@", "&#64;");
            return htmlStr;
        }
        /// <summary>
        /// Converts through Convert.ChangeType, so only IConvertible conversions succeed. For
        /// example, "12" to int gives true and 12, while "abc" gives false and 0. Any exception is
        /// swallowed and turned into default(T2) with false.
        /// </summary>
        public static bool TryParse<T1, T2>(this T1 source, out T2 result)
        {
            try
            {
                result = (T2)Convert.ChangeType(source, typeof(T2));
                return true;
            }
            catch
            {
                result = default(T2);
                return false;
            }
        }
        //產生新的Guid函數部分
        private static string NewPK()
        {
            // Starts from a random Guid and overwrites its last six bytes with a time stamp, so
            // the last hex group grows with the clock while the first ten bytes stay random.
            byte[] _shortGuid = Guid.NewGuid().ToByteArray();
            DateTime _baseDateTime = new DateTime(1900, 1, 1); // 建立一個DateTime保存基準時間
            DateTime _now = DateTime.Now;
            // 獲取兩個時間之間的時間差
            TimeSpan dayTimeSpan = new TimeSpan(_now.Ticks - _baseDateTime.Ticks);
            // Dividing the milliseconds since midnight by 3.333333 counts in units of about 1/300
            // second. A full day is roughly 25.9 million units, which fits in the four bytes
            // copied below.
            TimeSpan todayTimeSpan = new TimeSpan(_now.Ticks - new DateTime(_now.Year, _now.Month, _now.Day).Ticks);
            // 時間差的天數
            byte[] _days = BitConverter.GetBytes(dayTimeSpan.Days);
            // 當日的時間 _milliseconds = todayTimeSpan.TotalMilliseconds/1000/60*60
            byte[] _milliseconds = BitConverter.GetBytes((long)(todayTimeSpan.TotalMilliseconds / 3.333333));
            // 反轉位元陣列以與只有筆順序一致
            Array.Reverse(_days);
            // On little-endian machines BitConverter yields the least-significant byte first.
            // After reversing, the last bytes of each array are its low-order bytes in big-endian
            // order, so the stamp reads left to right in the Guid string.
            Array.Reverse(_milliseconds);
            // 複製位元陣列
            Array.Copy(_days, _days.Length - 2, _shortGuid, _shortGuid.Length - 6, 2);
            // The low two bytes of the day count fill Guid bytes 10-11, and the low four bytes of
            // the time unit fill bytes 12-15, which ToString prints in array order. The day part
            // wraps every 65,536 days.
            Array.Copy(_milliseconds, _milliseconds.Length - 4, _shortGuid, _shortGuid.Length - 4, 4);
            // Gives 32 lowercase hex digits with no hyphens.
            return new Guid(_shortGuid).ToString().Replace("-", "").ToLower();
        }
        public static Guid NewPKGuid()
        {
            // Same layout as NewPK, but returns the Guid itself instead of its hex string.
            byte[] _shortGuid = Guid.NewGuid().ToByteArray();
            DateTime _baseDateTime = new DateTime(1900, 1, 1); // 建立一個DateTime保存基準時間
            DateTime _now = DateTime.Now;
            // 獲取兩個時間之間的時間差
            TimeSpan dayTimeSpan = new TimeSpan(_now.Ticks - _baseDateTime.Ticks);
            TimeSpan todayTimeSpan = new TimeSpan(_now.Ticks - new DateTime(_now.Year, _now.Month, _now.Day).Ticks);
            // 時間差的天數
            byte[] _days = BitConverter.GetBytes(dayTimeSpan.Days);
            // 當日的時間 _milliseconds = todayTimeSpan.TotalMilliseconds/1000/60*60
            byte[] _milliseconds = BitConverter.GetBytes((long)(todayTimeSpan.TotalMilliseconds / 3.333333));
            // 反轉位元陣列以與只有筆順序一致
            Array.Reverse(_days);
            Array.Reverse(_milliseconds);
            // 複製位元陣列
            Array.Copy(_days, _days.Length - 2, _shortGuid, _shortGuid.Length - 6, 2);
            Array.Copy(_milliseconds, _milliseconds.Length - 4, _shortGuid, _shortGuid.Length - 4, 4);
            return new Guid(_shortGuid);
        }
        /// <summary>
        /// 產生GUID主鍵
        /// </summary>
        public static string GetGUID()
        {
            return NewPK();
        }
        /// <summary>
        /// Queues two startup scripts that run through addLoadEvent: an optional alert with the
        /// message, then a jsClose call chosen by url; the page must provide both client functions.
        /// A null url is treated as empty, and a null or empty msg skips the alert.
        /// </summary>
        public static void ReturnToPage(Page page, string msg, string url)
        {
            if (null == url) url = "";
            if ((msg != "") && (null != msg))
            {
                // ASP.NET registers a given type and key only once per page, so a second call in
                // the same request adds no further alert or close script.
                page.ClientScript.RegisterStartupScript(page.GetType(), "ShowMessage", "<script>addLoadEvent(function(){alert('" + HttpUtility.JavaScriptStringEncode(msg) + "')});</script>");
            }

            var sb = new StringBuilder();
            sb.Append("<script>addLoadEvent(function(){");
            // Empty calls jsClose() and parent or parentsubmit pass their own name. This goes back
            // to the referrer, hold registers an empty handler, and any other text is passed as
            // the target.
            switch (url)
            {
                case "":
                    sb.Append("jsClose()");
                    break;
                case "parent":
                    sb.Append("jsClose('parent')");
                    break;
                case "parentsubmit":
                    sb.Append("jsClose('parentsubmit')");
                    break;
                case "this":
                    string refstr = page.Request.UrlReferrer == null ? "" : page.Request.UrlReferrer.ToString();
                    if (refstr == "")
                    {
                        sb.Append("jsClose()");
                    }
                    else
                    {
                        // The class matches ?, | or & before ref= and digits. For example,
                        // page.aspx?a=1&ref=42 becomes page.aspx?a=1 and then gains &ref= plus a
                        // random number. A URL with no remaining ? gets ?ref= instead.
                        var regex = new Regex("[\\?|&]ref=\\d*");
                        refstr = regex.Replace(refstr, "");
                        refstr += refstr.IndexOf("?") > 0 ? "&ref=" : "?ref=";
                        sb.Append("jsClose('" + HttpUtility.JavaScriptStringEncode(refstr + getRandom(9999)) + "')");
                    }
                    break;
                case "hold":
                    break;
                default:
                    sb.Append("jsClose('" + HttpUtility.JavaScriptStringEncode(url) + "')");
                    break;
            }
            sb.Append("});</script>");
            page.ClientScript.RegisterStartupScript(page.GetType(), "CloseWindow", sb.ToString());
        }

        /// <summary>
        /// Obtain a random number of specified range
        /// </summary>
        /// <returns></returns>
        public static int getRandom(int iMax)
        {
            // Values below 1 are raised to 1, which makes the result always 0; otherwise it is 0
            // to iMax-1. A new Random seeded from TickCount is built per call, so calls within the
            // same tick return the same number.
            if (iMax < 1) iMax = 1;
            var ran = new Random(System.Environment.TickCount);
            return ran.Next(iMax);
        }

        /// <summary>
        /// 顯示副檔名圖示
        /// </summary>
        /// <param name="sPostfix"></param>
        /// <returns></returns>
        public static string ShowIcon(string sPostfix)
        {
            string iconFile = "";
            // Matching is exact and case-sensitive on the bare extension without a dot. So pdf
            // maps to ~/Images/FileTypeIcon/pdf.gif, while PDF or .pdf falls to white.gif.
            switch (sPostfix)
            {
                case "bmp":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "csv":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "dll":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "doc":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "fon":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "ini":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "jpg":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "pdf":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "pps":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "ppt":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "rar":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "ttf":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "txt":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "xls":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "xml":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                case "zip":
                    iconFile = "~/Images/FileTypeIcon/" + sPostfix + ".gif";
                    break;
                default:
                    iconFile = "~/Images/FileTypeIcon/white.gif";
                    break;
            }
            return iconFile;
        }
        /// <summary>
        /// 設定頁面權限
        /// </summary>
        /// <param name="page"></param>
        /// <param name="sControlSet"></param>
        public static void SetPageRight(System.Web.UI.Page page, string sControlSet)
        {
            // sControlSet is placed verbatim inside single quotes, and addScriptTags is true, so
            // ASP.NET wraps the call in script tags. jsSetPageBtnDisplay must exist on the page.
            page.ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "jsGetSetPageBtnDisplay", " jsSetPageBtnDisplay('" + sControlSet + "')", true);
        }

        /// <summary>
        /// 最大附件上傳大小
        /// </summary>
        /// <returns></returns>
        public static int GetAttachmentSize()
        {
            string sizeLimit = ConfigurationManager.AppSettings["AttachmentSizeLimit"];

            // A missing or empty setting falls back to 50; a non-numeric value makes
            // Convert.ToInt32 throw FormatException.
            if (string.IsNullOrEmpty(sizeLimit))
            {
                sizeLimit = "50";     //附件大小 預設50MB, 與TP_SYSTEM_BASIC裡的欄位預設值也應做相對應調整
            }
            return Convert.ToInt32(sizeLimit);
        }

        /// <summary>
        /// 取的相對路徑
        /// </summary>
        /// <returns></returns>
        public static string GetSystemRoute()
        {
            // Like the other appSettings getters below, this returns null when the key is absent.
            return ConfigurationManager.AppSettings["SYSTEM_ROUTE"];
        }
        /// <summary>
        /// 取的Domail URL
        /// </summary>
        /// <returns></returns>
        public static string GetDomail_Url()
        {
            return ConfigurationManager.AppSettings["Domail_Url"];
        }
        /// <summary>
        /// 群組Form 表單 虛擬目錄名稱
        /// </summary>
        /// <returns></returns>
        public static string GetVirtual_Directory()
        {
            return ConfigurationManager.AppSettings["Virtual_Directory_Name"];
        }

        /// <summary>
        /// 附件下載路徑
        /// </summary>
        /// <returns></returns>
        /// 
        public static string GetDownFile(string fileName, DateTime fileDate)
        {
            // Builds base/yyyyMM/fileName, taking the folder name from fileDate's year and month,
            // then turns backslashes into forward slashes. A missing setting leaves a null base,
            // which Path.Combine rejects.
            string filePath = ConfigurationManager.AppSettings["Doc_downFile"];
            filePath = System.IO.Path.Combine(filePath, fileDate.ToString("yyyyMM"));
            filePath = System.IO.Path.Combine(filePath, fileName);
            filePath = filePath.Replace(@"\", "/");
            return filePath;
        }
    
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // Hashes the whole file and returns 32 lowercase hex digits. Any failure,
                // including a missing file, is rethrown as a plain Exception carrying only the
                // original message.
                var file = new FileStream(fileName, FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                var retVal = md5.ComputeHash(file);
                file.Close();

                var sb = new StringBuilder();
                for (var i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
           
        }
        /// <summary>
        /// 檔案上傳
        /// </summary>
        /// <param name="buffer">檔案內容</param>
        /// <param name="filePath">上傳檔案路徑</param>
        /// <param name="offset">寫入位置</param>
        /// <returns>是否成功(如果傳入null,則返回false)</returns>
        /// 
        public static bool UploadFile(byte[] buffer, string filePath,long offset=0)
        {
            // A null buffer returns false without touching the disk, and a negative offset is
            // treated as zero.
            if (buffer == null) return false;
            if(offset<0) offset=0;
            try
            {
                
                // MapPath turns the virtual path into a disk path, so this needs a current HTTP
                // request.
                var serverFilePath = System.Web.HttpContext.Current.Server.MapPath(filePath);
                var folderPath = Path.GetDirectoryName(serverFilePath);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // OpenOrCreate never truncates, so bytes are written at offset over existing
                // content and the file grows only if the write runs past its end. For example, 4
                // bytes at offset 2 in a 10-byte file replace bytes 2-5 and keep length 10, which
                // lets chunks be written at successive offsets.
                using (var fs = new FileStream(serverFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 取的檔案暫存區路徑
        /// </summary>
        /// <returns></returns>
        /// 
        public static string GetTempFile()
        {
            // Reads the same Doc_downFile setting that GetDownFile uses as its base folder.
            return ConfigurationManager.AppSettings["Doc_downFile"];
        }

        /// <summary>
        /// 取得檔案範本路徑
        /// </summary>
        /// <returns></returns>
        public static string GetTemplateFile()
        {
            return ConfigurationManager.AppSettings["Doc_TemplateFile"];
        }


        /// <summary>
        /// 是否啟用AD登入
        /// </summary>
        /// <returns></returns>
        public static string GetIsLocalLogin()
        {
            return ConfigurationManager.AppSettings["Is_Local_Login"];
        }

        /// <summary>
        /// 是否開放POstAL SSO改由SSO
        /// </summary>
        /// <returns></returns>
        public static string GetIsSSOLogin()
        {
            return ConfigurationManager.AppSettings["Is_SSO_Login"];
        }
        /// <summary>
        /// SSO Cookie的鍵值
        /// </summary>
        /// <returns></returns>
        public static string GetSS0CookieID()
        {
            return ConfigurationManager.AppSettings["SS0_CookieID"];
        }

        /// <summary>
        /// SS0 Portal Cookie的鍵值
        /// </summary>
        /// <returns></returns>
        public static string GetSS0PortalCookieID()
        {
            return ConfigurationManager.AppSettings["SS0_Portal_CookieID"];
        }

        /// <summary>
        /// 設定Cookies Value
        /// </summary>
        public static string GetCookiesDomain()
        {
            return ConfigurationManager.AppSettings["Cookies_Domain"];
        }

        /// <summary>
        /// 是否啟用AIO行動簡訊
        /// </summary>
        /// <returns></returns>
        public static string GetIsUseAIOSMS()
        {
            return ConfigurationManager.AppSettings["Is_UseAIOSMS"];
        }

        /// <summary>
        /// AIO行動簡訊帳號
        /// </summary>
        /// <returns></returns>
        public static string GetAIOSMSAccount()
        {
            return ConfigurationManager.AppSettings["AIO_SMS_Account"];
        }

        /// <summary>
        /// AIO行動簡訊密碼
        /// </summary>
        /// <returns></returns>
        public static string GetAIOSMSPassword()
        {
            return ConfigurationManager.AppSettings["AIO_SMS_Password"];
        }

        /// <summary>
        /// 取得用戶IP
        /// </summary>
        /// <returns></returns>
        public static string GetUserIP()
        {
            HttpRequest Request = HttpContext.Current.Request;
            // Returns the remote address ASP.NET reports for the current request; this needs a
            // current HTTP request.
            return Request.UserHostAddress;
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="decryptStr"></param>
        /// <returns></returns>
        public static string DESDecrypt(string decryptStr)
        {
            var des = new DESCryptoServiceProvider();

            //全為ASCII做法
            var inputByteArray = new byte[decryptStr.Length / 2];
            // Reads the input as hex pairs in either case. An odd trailing character is ignored. A
            // non-hex pair throws FormatException before decryption starts, since this loop is
            // outside the try.
            for (int x = 0; x < decryptStr.Length / 2; x++)
            {
                int i = (Convert.ToInt32(decryptStr.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }

            // Create a new DES key.
            var keyBlock = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            var iv = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            // Key and IV match DESEncrypt, and both sides use the provider's default CBC mode and
            // PKCS7 padding.
            des.Key = keyBlock;
            // Initialization vector
            des.IV = iv;

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            // Padding or length errors, such as input that is not a multiple of 8 bytes, surface
            // on Write or FlushFinalBlock and make the method return an empty string.
            try
            {
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
            }
            catch (Exception)
            {
                ms.Dispose();
                return "";
            }
            // Encoding.Default mirrors DESEncrypt, so a string round-trips only when the machine's
            // default code page can represent it.
            return Encoding.Default.GetString((ms.ToArray()));
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static string DESEncrypt(string pToEncrypt)
        {
            var des = new DESCryptoServiceProvider();
            // The byte count is rounded up to the next 8-byte block, always adding at least one
            // padding byte, and the result is printed as uppercase hex. For example, 3 bytes give
            // 8 bytes (16 characters), and 8 bytes give 16 bytes (32 characters).
            var inputByteArray = Encoding.Default.GetBytes(pToEncrypt);
            var keyBlock = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            var iv = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            des.Key = keyBlock;
            des.IV = iv;
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            var ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        /// <summary>
        /// 取出漢字的第一個拼音
        /// </summary>
        /// <param name="cnChar">單個漢字</param>
        /// <returns>單個大寫字母</returns>
        public static string GetSpell(string cnChar)
        {
            // Encodes the character in the machine's default code page. Input that encodes to one
            // byte or none is returned unchanged, for example a gives a.
            byte[] arrCn = System.Text.Encoding.Default.GetBytes(cnChar);
            if (arrCn.Length > 1)
            {
                int area = arrCn[0];
                int pos = arrCn[1];
                // The first two bytes form a 16-bit code, area*256 + pos. Only these two bytes are
                // read, so later characters are ignored.
                int code = (area << 8) + pos;
                int[] areacode = {
                            45217,45253,45761,46318,46826,47010,47297,47614,48119,48119,49062,49324,49896,50371,50614,50622,50906,51387,51446,52218,52698,52698,52698,52980,53689,54481 };
                // Letter i covers areacode[i] up to but not including the next entry, with the
                // last range ending at 55290, and is returned as ASCII 65+i (A to Z). Where
                // adjacent entries are equal the range is empty, so that letter is never returned.
                // A code outside every range gives *; for example, ab encodes as 97 and 98, giving
                // 24930, which is below the first entry.
                for (int i = 0; i < 26; i++)
                {
                    int max = 55290;
                    if (i != 25) max = areacode[i + 1];
                    if (areacode[i] <= code && code < max)
                    {
                        byte[] bb = { (byte)(65 + i) };
                        return System.Text.Encoding.Default.GetString(bb);
                    }
                }
                return "*";
            }
            else return cnChar;
        }

        /// <summary>
        /// 驗證手機號碼
        /// </summary>
        /// <param name="mobileNo"></param>
        /// <returns></returns>
        public static bool IsMobileNo(string mobileNo)
        {
            // The pattern needs one or more 1s, then one or more of 3, comma or 5, then nine
            // digits, with no end anchor. So 13812345678 passes, as does any longer string with
            // that prefix, while 12812345678 fails at the 2. A null input throws from
            // Regex.IsMatch.
            return Regex.IsMatch(mobileNo, "^[1]+[3,5]+\\d{9}");
        }

        /// <summary>
        /// 星期陣列
        /// </summary>
        public static List<int> WeekList
        {
            get
            {
                // Builds a fresh eight-item list, 0 through 7, on every read, so callers may
                // change it without affecting others.
                var source = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };
                return source;
            }
        }

    }
}
