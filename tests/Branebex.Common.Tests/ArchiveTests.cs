/*
 * Tests the ZIPHelper and ZipHelper archive helpers against real files in a temporary folder for
 * each test instance. The constructor builds a small tree with two .jpg files at different depths
 * and one .txt file. Each test then reads or packs that tree, and Dispose deletes the whole
 * folder, including anything a test wrote into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Branebex.Common.Utility;
using Xunit;

namespace Branebex.Common.Tests
{
    public class ArchiveTests : IDisposable
    {
        /// <summary>
        /// The random GUID suffix, formatted without hyphens, keeps separate runs from clashing
        /// inside the shared temp directory.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"));

        public ArchiveTests()
        {
            // Creating the nested "sub" path also creates "in", so the file writes below need no
            // other directory calls.
            Directory.CreateDirectory(Path.Combine(folder, "in", "sub"));
            File.WriteAllText(Path.Combine(folder, "in", "a.jpg"), "A");
            File.WriteAllText(Path.Combine(folder, "in", "b.txt"), "B");
            File.WriteAllText(Path.Combine(folder, "in", "sub", "c.jpg"), "C");
        }

        public void Dispose()
        {
            // The recursive delete also removes the "out" folder and the zip files that the tests
            // add.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExtractFileUnpacksPackageParts()
        {
            var package = Path.Combine(folder, "p.zip");
            using (var p = Package.Open(package, FileMode.Create))
            {
                var part = p.CreatePart(new Uri("/docs/long.txt", UriKind.Relative), "text/plain");
                // This is 253 ASCII characters, so the byte count passed to Write matches
                // text.Length.
                var text = new string('x', 250) + "end";
                using (var s = part.GetStream()) s.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
            }
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            // System.IO.Packaging adds its own content-types entry to the package. The test still
            // expects exactly one returned path, for the single part, flattened to its last
            // segment with no "docs" folder.
            var files = ZIPHelper.ExtractFile(package, Path.Combine(folder, "out"));
            Assert.Equal(Path.Combine(folder, "out") + "\\long.txt", files.Single());
            Assert.Equal(new string('x', 250) + "end", File.ReadAllText(Path.Combine(folder, "out", "long.txt")));
        }

        [Fact]
        public void FilesAreListedAndPackaged()
        {
            // With recursion on, the pattern also finds c.jpg in "sub". The names are sorted
            // because directory enumeration order is not fixed.
            var jpgs = ZIPHelper.GetAllFilesbyFolder(Path.Combine(folder, "in"), "*.jpg", true).Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { "a.jpg", "c.jpg" }, jpgs);
            // Without recursion, only a.jpg at the top level matches.
            Assert.Single(ZIPHelper.GetAllFilesbyFolder(Path.Combine(folder, "in"), "*.jpg", false));

            File.WriteAllText(Path.Combine(folder, "in", "说明.txt"), "D");
            // For a folder path that ends in a separator, the test expects the archive to be
            // written inside that folder and named after it, as in\in.zip.
            var zip = ZIPHelper.PackageDirectory(Path.Combine(folder, "in") + "\\");
            using (var archive = System.IO.Compression.ZipFile.OpenRead(Path.Combine(folder, "in", "in.zip")))
            {
                Assert.Equal(Path.Combine(folder, "in") + "\\in.zip", zip);
                // Only top-level files are expected as entries, so c.jpg in "sub" is left out, and
                // the non-ASCII name must survive the round trip. Ordinal ordering keeps the
                // comparison independent of culture.
                Assert.Equal(new[] { "a.jpg", "b.txt", "说明.txt" }, archive.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void SaveZipFileWritesEntriesUnderTheirNames()
        {
            var stream = new MemoryStream();
            // The entry takes its name from FileName and its content from the file at FilePath.
            ZipHelper.SaveZipFile(new List<Utility.ZipFile> { new Utility.ZipFile { FilePath = Path.Combine(folder, "in", "b.txt"), FileName = "renamed.txt" } }, stream);
            // The bytes are copied into a fresh MemoryStream, so the archive is read from position
            // zero wherever SaveZipFile left the original stream.
            using (var archive = new ZipArchive(new MemoryStream(stream.ToArray())))
            using (var reader = new StreamReader(archive.GetEntry("renamed.txt").Open()))
            {
                Assert.Equal("B", reader.ReadToEnd());
            }
        }
    }
}
