/*
 * Extracts archives in several ways and packs a folder. ExtractFile reads an Open Packaging
 * Conventions package through System.IO.Packaging and writes each part flat into a folder.
 * ExtractZFile runs a 7-Zip console executable twice: first to list the archive and predict the
 * output paths, then to extract it. Extract7ZFile and SevenZip_ExtractStream use the SevenZip
 * wrapper with a 7z.dll that matches the process bitness; EnsureEntriesInFolder vets every entry
 * path before extraction. GetAllFilesbyFolder gathers matching files recursively, and
 * PackageDirectory zips a folder's top-level files with Ionic.Zip. Several methods call
 * HttpContext.Current.Server.MapPath, so they need a live request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO.Packaging;
using System.IO;
using System;
using System.Diagnostics;
using System.Web;
using System.Collections;
using System.Text;
using Ionic.Zip;
using System.Configuration;
using SevenZip;
using Branebex.Common.Log;

namespace Branebex.Common
{
    /// <summary>
    /// ZIP压缩与解压缩类
    /// </summary>
    public class ZIPHelper
    {
        /// <summary>
        /// 对目标zip包进行解压
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public static IList<string> ExtractFile(string zipFilePath, string targetPath)
        {
            IList<string> urlList = new List<string>();
           
            // OpenOrCreate creates a new, empty package when the path does not exist, so a missing
            // file yields an empty list.
            using (Package aPackage = Package.Open(zipFilePath, FileMode.OpenOrCreate))
            {
                PackagePartCollection packparts = aPackage.GetParts();
                foreach (var packpart in packparts)
                {
                    Stream partStream = packpart.GetStream();
                    // The extra 100 bytes let every 100-byte Read stay inside the array. For a
                    // 250-byte part, reads start at 0, 100 and 200, and the last may ask for bytes
                    // 200–299, which fit in the 350-byte buffer.
                    byte[] buffer = new byte[partStream.Length + 100];
                    long fullLength = 0;
                    int offset = 0;
                    while (true)
                    {
                        // Read may return fewer bytes than asked for; the loop keeps going until
                        // it returns 0, so fullLength ends up as the real part size.
                        int readedLength = partStream.Read(buffer, offset, 100);
                        if (readedLength == 0) break;
                        offset += readedLength;
                        fullLength += readedLength;
                    }
                    // Only the last segment of the part URI is kept, so "/docs/a.xml" becomes
                    // "a.xml" in targetPath. Parts with the same file name in different folders
                    // overwrite each other.
                    string fileName = targetPath + "\\" + Path.GetFileName(packpart.Uri.OriginalString);
                    var fsWriter = File.Create(fileName);
                    int startIndex = 0;
                    while (true)
                    {
                        // Writes in 100-byte chunks until at most 100 bytes remain, so 250 bytes
                        // go out as 100, 100 and 50. An empty part writes zero bytes and still
                        // creates the file.
                        if (fullLength - startIndex > 100)
                        {
                            fsWriter.Write(buffer, startIndex, 100);
                            startIndex = startIndex + 100;
                        }
                        else
                        {
                            fsWriter.Write(buffer, startIndex, Convert.ToInt32(fullLength - startIndex));
                            fsWriter.Flush();
                            break;
                        }
                    }
                    fsWriter.Close();
                    urlList.Add(fileName);
                }
            }
            return urlList;
        }

        /// <summary>
        /// 对目标zip包进行解压缩
        /// </summary>
        /// <param name="zFilePath"></param>
        /// <param name="outPutPath"></param>
        public static IList<string> ExtractZFile(string zFilePath, string outPutPath)
        {
            LogHelper.WriteLog(LogType.ServiceLog, "----进入ExtractZFile解压方法-----");
            IList<string> fileList = new List<string>();
            Process process = new Process();
            // PathOf7Zip is relative: it is resolved against the web root under a request, and
            // against the application base directory otherwise.
            string cfg = ConfigurationManager.AppSettings["PathOf7Zip"];
            if (HttpContext.Current != null)
            {
                cfg = HttpContext.Current.Server.MapPath("~/") + cfg;
            }
            else {
                cfg = System.AppDomain.CurrentDomain.BaseDirectory + cfg;
            }
            process.StartInfo.FileName = cfg; 
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            // Output is redirected so that the listing can be parsed. Redirection requires
            // UseShellExecute to be false.
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.Arguments = "l \"" + zFilePath + "\"";
            LogHelper.WriteLog(LogType.ServiceLog, "----" + process.StartInfo.Arguments + "-----");
            try
            {
                process.Start();
                // EndOfStream blocks until output arrives or the process closes its output. No
                // output at all is treated as an error.
                if (process.StandardOutput.EndOfStream)
                {
                    throw new Exception("系统错误！");
                }
                // All output is read before WaitForExit, so that the child never blocks on a full
                // pipe while this thread waits for it to exit.
                string allbuffer = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                LogHelper.WriteLog(LogType.ServiceLog, "**allbuffer:" + allbuffer + "**");

                // The offsets step past the "Physical Size" line, the blank line after it, the
                // column header and the dashed rule, leaving the first file row at the start. They
                // rely on CRLF line ends. A listing without "Physical Size" makes IndexOf return
                // -1 and Substring throw.
                var buffer = allbuffer.Substring(allbuffer.IndexOf("Physical Size")).Substring(allbuffer.Substring(allbuffer.IndexOf("Physical Size")).IndexOf("\r\n") + 4);

                buffer = buffer.Substring(buffer.IndexOf("\r\n") + 4).Substring(buffer.Substring(buffer.IndexOf("\r\n") + 4).IndexOf("\r\n") + 2);
                // Each Remove drops everything from the last remaining line break on. The three
                // calls strip the trailer below the file rows, leaving only file rows.
                buffer = buffer.Remove(buffer.LastIndexOf("\r\n"));
                buffer = buffer.Remove(buffer.LastIndexOf("\r\n"));
                buffer = buffer.Remove(buffer.LastIndexOf("\r\n"));
                buffer = buffer.Replace("\r\n", "#");

                // Each remaining row becomes one predicted output path.
                var files = buffer.Split('#').ToList();
                foreach (var f in files)
                {
                    // 7-Zip lists the name from column 53 on, so names with spaces stay whole.
                    fileList.Add(outPutPath + "\\" + f.Substring(53));
                }
                // The second run does not redirect output, so nothing needs draining before
                // WaitForExit.
                process = new Process();
                process.StartInfo.FileName = cfg;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardInput = false;
                process.EnableRaisingEvents = true;
                // "e" extracts every file flat into outPutPath, without the archive's folders,
                // which matches the flat paths predicted above. -y answers yes to overwrite
                // prompts. 7-Zip needs the folder directly after -o, with no space.
                process.StartInfo.Arguments = "e -y -o\"" + outPutPath + "\" \"" + zFilePath + "\"";
                process.Start();
                process.WaitForExit();
                process.Close();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogType.ServiceLog, "Error：" + e.Message);
                // Any failure, including a Substring error from an unexpected listing, is logged
                // and rethrown with the original message appended.
                throw new Exception("解压缩出错！" + e.Message);
            }


            foreach (var ff in fileList) {
                LogHelper.WriteLog(LogType.ServiceLog, "----" + ff + "-----");
            }
            process.Dispose();
            return fileList;
        }

        /// <summary>
        /// 解压7z
        /// </summary>
        /// <param name="zFilePath"></param>
        /// <param name="outPutPath"></param>
        /// <returns></returns>
        public static IList<string> Extract7ZFile(string zFilePath, string outPutPath)
        {

            using (var stream = new FileStream(zFilePath, FileMode.Open, FileAccess.Read))
            {
                // IntPtr.Size is 4 in a 32-bit process, which picks the x86 7z.dll; a 64-bit
                // process needs the x64 build.
                if (IntPtr.Size == 4)
                {
                    SevenZipCompressor.SetLibraryPath(HttpContext.Current.Server.MapPath("~/bin/x86/") + "7z.dll");
                }
                else
                {
                    SevenZipCompressor.SetLibraryPath(HttpContext.Current.Server.MapPath("~/bin/x64/") + "7z.dll");
                }
                var extractor = new SevenZipExtractor(stream);
                // The check runs before ExtractArchive, so an entry that resolves outside the
                // folder aborts the call before any file is written.
                EnsureEntriesInFolder(extractor, outPutPath);
                extractor.ExtractArchive(outPutPath);
                // First throws InvalidOperationException when the archive holds only directories.
                var firstFile = extractor.ArchiveFileData.First(entry => !entry.IsDirectory);
                using (var stream2 = new FileStream(Path.Combine(outPutPath, firstFile.FileName), FileMode.Create, FileAccess.Write))
                {
                    extractor.ExtractFile(firstFile.Index, stream2);
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// 使用SevenZip解压并获取文件列表
        /// </summary>
        /// <param name="zFilePath">zip压缩包物理路径</param>
        /// <param name="outPutPath">需要输出文件的文件夹物理路径</param>
        /// <returns></returns>
        public static List<string> SevenZip_ExtractStream(string zFilePath, string outPutPath)
        {
            // The archive is copied into a new temporary file, named with a timestamp and a GUID,
            // and extraction reads from that copy.
            var nameKey = Guid.NewGuid().ToString();
            FileStream fsRead = new FileStream(zFilePath, FileMode.Open, FileAccess.Read);
            byte[] data = new byte[fsRead.Length];
            fsRead.Read(data, 0, data.Length);
            fsRead.Close();
            var zipUrl = CreateTmpFile(data, nameKey);

            //设置7z.dll路径
            if (IntPtr.Size == 4)
            {
                string path = HttpContext.Current.Server.MapPath("~/bin/x86/") + "7z.dll";
                SevenZip.SevenZipBase.SetLibraryPath(path);
            }
            else
            {
                string path = HttpContext.Current.Server.MapPath("~/bin/x64/") + "7z.dll";
                SevenZip.SevenZipBase.SetLibraryPath(path);
            }

            //解压缩
            using (SevenZipExtractor extr = new SevenZipExtractor(zipUrl))
            {
                // The check runs before extraction, so no file is written if any entry resolves
                // outside outPutPath.
                EnsureEntriesInFolder(extr, outPutPath);
                extr.ExtractArchive(outPutPath);
            }
            //获取解压后的文件列表
            var fileList = GetAllFilesbyFolder(outPutPath, "*.jpg", true);

            return fileList;
        }

        /// <summary>
        /// 确认压缩包内所有条目都位于输出文件夹内
        /// </summary>
        /// <param name="extractor"></param>
        /// <param name="outPutPath"></param>
        private static void EnsureEntriesInFolder(SevenZipExtractor extractor, string outPutPath)
        {
            // Forces exactly one trailing separator on the root, so that "C:\out" does not count
            // as a prefix of "C:\out2\...".
            string root = Path.GetFullPath(outPutPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var entry in extractor.ArchiveFileData)
            {
                // GetFullPath resolves ".." segments, and Path.Combine returns a rooted entry name
                // unchanged. With outPutPath "C:\out", the entry "sub\a.jpg" becomes
                // "C:\out\sub\a.jpg\" and passes, while "..\out2\a.jpg" becomes "C:\out2\a.jpg\"
                // and throws. The added separator lets an entry naming the folder itself pass.
                string full = Path.GetFullPath(Path.Combine(outPutPath, entry.FileName)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Invalid archive entry path: " + entry.FileName);
                }
            }
        }

        /// <summary>
        /// 根据传入数据创建临时存储文件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="nameKey"></param>
        /// <returns></returns>
        private static string CreateTmpFile(byte[] data, string nameKey)
        {
            //创建文件
            string strFileDir = HttpContext.Current.Server.MapPath("~/Content/DownFile/");
            // The TmpZip folder is created on first use.
            string strFileUrl = strFileDir + Path.DirectorySeparatorChar + "TmpZip" + Path.DirectorySeparatorChar;

            // CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(strFileUrl))
            {
                System.IO.Directory.CreateDirectory(strFileUrl);
            }

            //取得文件名
            string strFileName = string.Format("{0}{1}_{2}.zip"
                , strFileUrl
                , DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff")
                , nameKey);
            //判断指定目录中是否存在当前的文件
            if (System.IO.File.Exists(strFileName) == true)
            {
                //存在则需要先删除
                System.IO.File.Delete(strFileName);
            }
            //创建一个文件流写入操作用的流对象
            using (System.IO.FileStream objFileStream = new System.IO.FileStream(strFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                //向文件写入数据
                objFileStream.Write(data, 0, data.Length);
            }

            //将新的文件名返回
            return strFileName;
        }

        /// <summary>
        /// 遍历文件夹下文件列表
        /// </summary>
        /// <param name="foldername"></param>
        /// <param name="filefilter"></param>
        /// <param name="iscontainsubfolder"></param>
        /// <returns></returns>
        public static List<string> GetAllFilesbyFolder(string foldername, string filefilter, bool iscontainsubfolder)
        {
            // Files matching the filter in a folder come first, followed depth-first by those of
            // each subfolder; the filter applies at every level.
            List<string> list = new List<string>();
            string[] files = System.IO.Directory.GetFiles(foldername, filefilter);
            for (int i = 0; i < files.Length; i++)
            {
                list.Add(files[i]);
            }
            // With iscontainsubfolder false, only the top folder is scanned.
            if (iscontainsubfolder)
            {
                string[] folders = System.IO.Directory.GetDirectories(foldername);
                for (int j = 0; j < folders.Length; j++)
                {
                    List<string> newlist = GetAllFilesbyFolder(folders[j], filefilter, iscontainsubfolder);
                    list.AddRange(newlist);
                }
            }
            return list;
        }


        #region 测试中

        public static string PackageDirectory(string path)
        {
            using (ZipFile zip = new ZipFile())
            {
                // TrimEnd lets the path come with or without a trailing backslash; both
                // "C:\data\photos\" and "C:\data\photos" give "photos".
                string targetFileName = Path.GetFileName(path.TrimEnd('\\'));
                // Only top-level files are listed, and the list is taken before saving, so the new
                // zip is not added to itself. A zip left by an earlier run is added, though.
                string[] files = Directory.GetFiles(path);
                // Entry names that cannot be stored in the default code page are written in UTF-8.
                zip.UseUnicodeAsNecessary = true;
                foreach (var file in files)
                {
                    //解决中文文件名的问题
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    //变更编码方式
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AddFile(file, "\\");
                }
                // The archive is saved inside the packed folder and named after it, for example
                // "C:\data\photos\photos.zip"; the same path is returned.
                zip.Save(path.TrimEnd('\\') + "\\" + targetFileName + ".zip");
                return path.TrimEnd('\\') + "\\" + targetFileName + ".zip";
            }
        }
        #endregion
    }
}
