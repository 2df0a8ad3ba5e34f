/*
 * Stores an uploaded file, given either as a byte array or as a posted HTTP file, through
 * FileManager and returns its URL. The URL is the __ImportDataFileUrl__ app setting followed by
 * the stored name. Before storing, each overload asks FileManager for a free name by adding "(1)",
 * "(2)" and so on. It then hands the content to a private UpLoadToFileServer overload that turns
 * any exception into false. On failure the returned URL is empty.
 */
using System;
using System.Web;
using System.IO;
using System.Configuration;


namespace Branebex.Common
{
    public class UpLoad
    {
        public static bool IsFileExist = false;
        public UpLoad()
        {
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="sFileName"></param>
        public string UpLoadFile(byte[] buffer, string sFileName)
        {
            string fileUrl = ConfigurationManager.AppSettings["__ImportDataFileUrl__"];
            int i = 0;
            string url = "";
            FileManager manager = new FileManager();
            string tmp = sFileName;
            // Each candidate is rebuilt from the original name, not from the previous candidate.
            // With "a.txt" and "a(1).txt" both taken, the loop tries "a(1).txt" and then
            // "a(2).txt", and keeps the latter. It only stops when IsFileExist returns false.
            while (true)
            {
                if (manager.IsFileExist(tmp))
                {
                    i++;
                    tmp = Path.GetFileNameWithoutExtension(sFileName) + "(" + i.ToString() + ")" + Path.GetExtension(sFileName);
                }
                else
                {
                    sFileName = tmp;
                    break;
                }
            }
            // An empty name skips the upload entirely and leaves the URL empty.
            if (!sFileName.Equals(""))
            {
                if (this.UpLoadToFileServer(buffer, sFileName))
                {
                    // The setting and the name are joined with no separator, so the setting must
                    // carry its own trailing slash.
                    url = fileUrl + sFileName;
                }
            }
            return url;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileControl"></param>
        /// <param name="sFileName"></param>
        public string UpLoadFile(HttpPostedFile fileControl, string sFileName)
        {
            string fileUrl = ConfigurationManager.AppSettings["__ImportDataFileUrl__"];
            int i = 0;
            string url = "";
            FileManager manager = new FileManager();

            string tmp = sFileName;
            // Same free-name probe as the byte-array overload, starting again from the caller's
            // name.
            while (true)
            {
                if (manager.IsFileExist(tmp))
                {
                    i++;
                    tmp = Path.GetFileNameWithoutExtension(sFileName) + "(" + i.ToString() + ")" + Path.GetExtension(sFileName);
                }
                else
                {
                    sFileName = tmp;
                    break;
                }
            }
            if (!sFileName.Equals(""))
            {
                if (this.UpLoadToFileServer(fileControl, sFileName))
                {
                    url = fileUrl + sFileName;
                }
            }
            return url;
        }
        private bool UpLoadToFileServer(HttpPostedFile fileControl, string fileName)
        {
            try
            {
                FileManager manager = new FileManager();


                // This overload reports success whenever UploadFile returns without throwing. The
                // byte-array overload below instead passes on UploadFile's own bool result.
                manager.UploadFile(fileControl.InputStream, fileName);
            }
            catch
            {
                return false;
            }
            return true;
        }
        private bool UpLoadToFileServer(byte[] buffer, string fileName)
        {
            try
            {
                FileManager manager = new FileManager();
                return manager.UploadFile(buffer, fileName);
            }
            catch {
                return false;
            }
        }
    }
}
