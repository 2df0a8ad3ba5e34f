/*
 * Writes a zip archive to a stream, adding each listed file from disk under its FileName as the
 * entry name. Disposing the archive finishes the zip and, with this constructor, also closes the
 * stream.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Branebex.Common.Utility
{
    public class ZipHelper
    {
        public static void SaveZipFile(List<ZipFile> fileList, Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                fileList.ForEach(file =>
                {
                    // Duplicate FileName values create separate entries with the same name.
                    zip.CreateEntryFromFile(file.FilePath, file.FileName);
                });
            }
        }
    }
    public class ZipFile
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 别名
        /// </summary>
        public string FileName { get; set; }
    }

}
