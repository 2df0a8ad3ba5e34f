/*
 * Reads FileSettings from appsettings.json in the working directory once, in the static
 * constructor, and uses FilePath as the root for uploads. Upload saves a form file in a per-month
 * folder under a GUID name with the original extension, and returns the path before MapPath is
 * applied. The two stream getters map such a path again: one returns the open file, the other
 * copies it into memory and can delete it.
 */
using Branebex.Common.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Branebex.Common.Files
{
    /// <summary>
    /// 文件类
    /// </summary>
    public static class FileHelper
    {
        private static FileSettings Settings { get; set; }
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static FileHelper()
        {
            IConfigurationRoot configuration = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json")
            .Build();

            Settings = configuration.GetSection("FileSettings").Get<FileSettings>();
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="formFile"></param>
        /// <returns></returns>
        public static async Task<string> Upload(IFormFile formFile)
        {
            // The folder is FilePath, a slash, then the four-digit year and two-digit month of the
            // current local time.
            var directory = Settings.FilePath + "/" + DateTime.Now.ToString("yyyyMM");

            // The GUID name keeps two uploads with the same original name from overwriting each
            // other; only the extension survives.
            var filePath = directory + "/" + Guid.NewGuid().ToString() + Path.GetExtension(formFile.FileName);
            if (!Directory.Exists(directory.MapPath()))
            {
                Directory.CreateDirectory(directory.MapPath());
            }
            using (var stream = File.Create(filePath.MapPath()))
            {
                await formFile.CopyToAsync(stream);
            }
            // The returned path is the unmapped one, so it can be passed back to GetFileStream or
            // GetMemoryStream.
            return filePath;
        }
        /// <summary>
        /// 获取文件流
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static FileStream GetFileStream(string filePath)
        {
            // The caller owns the returned stream and must dispose it to release the file.
            FileStream fsr = File.OpenRead(filePath.MapPath());
            return fsr;
        }
        /// <summary>
        /// 获取文件流，并按需删除文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="isDelete"></param>
        /// <returns></returns>
        public static MemoryStream GetMemoryStream(string filePath,bool isDelete)
        {
            string path = filePath.MapPath();
            FileStream fs = File.Open(path, FileMode.Open);
            byte[] bytes = new byte[fs.Length];
            // The whole file is read into one buffer sized to its length, and the handle is closed
            // before any delete runs.
            fs.Read(bytes, 0, bytes.Length);
            fs.Close();
            MemoryStream ms = new MemoryStream(bytes);
            if (isDelete)
            {
                File.Delete(path);
            }

            return ms;
        }
        
    }
}
