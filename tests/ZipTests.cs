/*
 * Checks Zip.Zip. It zips a folder and unzips it with its subfolders, places parts under a root
 * folder or a given part path, replaces a part when the same path is zipped again, and refuses a
 * package whose part would unzip outside the target folder. Each test works in its own new temp
 * folder.
 */
using System;
using System.IO;
using System.IO.Packaging;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class ZipTests
    {
        [Fact] // update pack: tempDir with files.xml and Files/*.dat zipped, then unzipped by the incoming-pack reader
        public void PackFolderComesBackWithSubfolders()
        {
            string root = NewDir(), src = Path.Combine(root, "src"), zip = Path.Combine(root, "pack.dpzip"), dst = Path.Combine(root, "out");
            Directory.CreateDirectory(Path.Combine(src, "Files"));
            File.WriteAllText(Path.Combine(src, "files.xml"), "<Root/>");
            // A file name with a space checks that the part name's escaping is undone on unzip.
            File.WriteAllText(Path.Combine(src, "Files", "a b.dat"), "alpha");

            // With a null root, the folder's files are placed at the top of the package.
            Zip.Zip.ZipFiles(src, zip, null);
            Zip.Zip.Unzip(zip, dst);

            Assert.Equal("<Root/>", File.ReadAllText(Path.Combine(dst, "files.xml")));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dst, "Files", "a b.dat")));
        }

        [Fact]
        public void RootUriAndUriPartPlaceFilesAndRezippingReplacesEntries()
        {
            string root = NewDir(), src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName, zip = Path.Combine(root, "p.zip"), dst = Path.Combine(root, "out");
            var file = Path.Combine(src, "r.txt");
            File.WriteAllText(file, "old");
            // The root "docs" places the folder's files under docs.
            Zip.Zip.ZipFiles(src, zip, "docs");
            // "/one/two" and "one/two" name the same place, so the later call replaces that part
            // instead of adding a second one.
            Zip.Zip.ZipFile(file, zip, "/one/two");
            File.WriteAllText(file, "newer"); // (Mono keeps old bytes past a shorter new part)
            Zip.Zip.ZipFile(file, zip, "one/two");
            Zip.Zip.Unzip(zip, dst);

            // docs/r.txt keeps the old text because it was zipped before the file changed.
            Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "docs", "r.txt")));
            Assert.Equal("newer", File.ReadAllText(Path.Combine(dst, "one", "two", "r.txt")));
        }

        [Fact]
        public void PartLeadingOutOfTargetStopsUnzip()
        {
            string root = NewDir(), zip = Path.Combine(root, "evil.zip");
            // The package is built by hand. Its part name's escaped dots decode to two steps up
            // from the target folder.
            using (var p = Package.Open(zip, FileMode.Create))
            using (var s = p.CreatePart(new Uri("/%2E%2E/%2E%2E/x.txt", UriKind.Relative), "text/plain").GetStream())
                s.WriteByte(65);

            // The target is root/a/out, so two steps up lead to root. Unzip throws an IOException
            // whose message contains "outside", and no x.txt is written there.
            Assert.Contains("outside", Assert.Throws<IOException>(() => Zip.Zip.Unzip(zip, Path.Combine(root, "a", "out"))).Message);
            Assert.False(File.Exists(Path.Combine(root, "x.txt")));
        }
    }
}
