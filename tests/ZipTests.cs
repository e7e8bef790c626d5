using System.IO;
using System.IO.Compression;
using Xunit;

namespace CoreLib.Tests
{
    public class ZipTests
    {
        [Fact]
        public void ContentsListsFilesDirectoriesOrAll()
        {
            string zip = Path.Combine(TempFolder.New(), "listing.zip");
            using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            {
                archive.CreateEntry("top.txt");
                archive.CreateEntry("sub/");
                archive.CreateEntry("sub/inner.txt");
            }

            ZipReader reader = new ZipReader(zip);
            Assert.Equal(new object[] { "top.txt", "sub/inner.txt" }, reader.Contents(ZipContents.Files).ToArray());
            Assert.Equal(new object[] { "sub/" }, reader.Contents(ZipContents.Directories).ToArray());
            Assert.Equal(new object[] { "top.txt", "sub/", "sub/inner.txt" }, reader.Contents(ZipContents.All).ToArray());
            Assert.Throws<FileNotFoundException>(() => new ZipReader(zip + ".missing"));
        }
    }
}
