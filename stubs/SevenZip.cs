// Stand-in for SevenZipSharp, which no registry serves and which needs the native 7z.dll: the
// archive is read by SharpCompress (zip, 7z, rar, tar, ...) instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// SharpCompress needs no native library, so the path is only kept.
        /// </summary>
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    /// <summary>
    /// This class has no members, while SevenZipSharp's SevenZipCompressor compresses files and
    /// directories into archives.
    /// </summary>
    public class SevenZipCompressor : SevenZipBase
    {
    }

    /// <summary>
    /// Carries only an index, a name and a directory flag; SevenZipSharp's ArchiveFileInfo also
    /// reports sizes, times and checksums.
    /// </summary>
    public class ArchiveFileInfo
    {
        public int Index { get; set; }
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
    }

    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly IArchive archive;
        private readonly List<IArchiveEntry> entries;

        public SevenZipExtractor(Stream archiveStream)
        {
            archive = ArchiveFactory.Open(archiveStream);
            entries = archive.Entries.ToList();
        }

        public SevenZipExtractor(string archiveFullName)
        {
            archive = ArchiveFactory.Open(archiveFullName);
            entries = archive.Entries.ToList();
        }

        public IList<ArchiveFileInfo> ArchiveFileData
        {
            get
            {
                return entries.Select((entry, index) => new ArchiveFileInfo { Index = index, FileName = entry.Key, IsDirectory = entry.IsDirectory }).ToList();
            }
        }

        public void ExtractArchive(string directory)
        {
            Directory.CreateDirectory(directory);
            foreach (var entry in entries.Where(entry => !entry.IsDirectory))
            {
                entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
        }

        public void ExtractFile(int index, Stream stream)
        {
            entries[index].WriteTo(stream);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
