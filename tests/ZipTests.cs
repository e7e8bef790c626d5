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

        [Fact]
        public void SaveNamesEntriesRelativeToTheSharedFolder()
        {
            string data = Path.Combine(TempFolder.New(), "data");
            Directory.CreateDirectory(Path.Combine(data, "sub"));
            File.WriteAllText(Path.Combine(data, "a.txt"), "a");
            File.WriteAllText(Path.Combine(data, "sub", "b.txt"), "b");
            string zip = data + ".zip";

            ZipWriter folder = new ZipWriter(zip);
            folder.AddDirectory(data, "*.*");
            Assert.True(folder.Save());
            Assert.Equal(new object[] { "a.txt", "sub/b.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());

            ZipWriter single = new ZipWriter(zip);
            single.Files.Add(Path.Combine(data, "sub", "b.txt"));
            single.Save();
            Assert.Equal(new object[] { "b.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());
        }

        [Fact]
        public void ExtractWritesTheMatchingFilesIntoTheirFolders()
        {
            string root = TempFolder.New();
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "data"));
            byte[] bytes = new byte[3000];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(i * 7);
            }
            File.WriteAllBytes(Path.Combine(source, "data", "a.txt"), bytes);
            File.WriteAllText(Path.Combine(source, "data", "b.bin"), "b");
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            string zip = Path.Combine(root, "source.zip");
            ZipWriter writer = new ZipWriter(zip);
            writer.AddDirectory(source, "*.*");
            writer.Save();

            string output = Path.Combine(root, "out");
            ZipReader reader = new ZipReader(zip);
            Assert.True(reader.Extract(@"data\*.txt", output, true, true));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(output, "data", "a.txt")));
            Assert.False(File.Exists(Path.Combine(output, "data", "b.bin")));
            Assert.False(File.Exists(Path.Combine(output, "top.txt")));
            Assert.False(reader.Extract("*.none", output, true, true));
        }
    }
}
