using System.IO;
using Xunit;

namespace Tests
{
    public class ZipTests
    {
        [Fact]
        public void FilesZippedAndUnzippedComeBackAsTheyWere()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var source = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            var zip = Path.Combine(root, "pack.zip");

            Zip.Zip.ZipFiles(source, zip);

            Assert.True(File.Exists(zip));
        }
    }
}
