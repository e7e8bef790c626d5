/*
 * Exercises ZipReader and ZipWriter on temporary archives. The tests list entries by kind, name
 * entries relative to the folder the saved files share, and extract filtered entries with or
 * without their folders. The listing archive is built directly with System.IO.Compression, so
 * ZipReader is checked apart from ZipWriter. The other tests write with ZipWriter and read back
 * with ZipReader.
 */
using System;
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
                // A name ending in '/' is a directory entry, which Contents lists under
                // Directories but not under Files.
                archive.CreateEntry("sub/");
                archive.CreateEntry("sub/inner.txt");
            }

            ZipReader reader = new ZipReader(zip);
            // Contents keeps the order of the archive's entries, as the All listing shows.
            Assert.Equal(new object[] { "top.txt", "sub/inner.txt" }, reader.Contents(ZipContents.Files).ToArray());
            Assert.Equal(new object[] { "sub/" }, reader.Contents(ZipContents.Directories).ToArray());
            Assert.Equal(new object[] { "top.txt", "sub/", "sub/inner.txt" }, reader.Contents(ZipContents.All).ToArray());
            // A missing archive throws in the constructor itself, not on first use.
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

            // AddDirectory with *.* also takes files from subfolders, named relative to data with
            // '/' separators.
            ZipWriter folder = new ZipWriter(zip);
            folder.AddDirectory(data, "*.*");
            Assert.True(folder.Save());
            Assert.Equal(new object[] { "a.txt", "sub/b.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());

            // Saving to the same path again replaces the archive, since each listing below shows
            // only the new entries.
            ZipWriter single = new ZipWriter(zip);
            single.Files.Add(Path.Combine(data, "sub", "b.txt"));
            single.Save();
            // A single file's shared folder is its own folder, so only its name remains.
            Assert.Equal(new object[] { "b.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());

            // Folders whose names share a prefix share only their parent; read-only files are read.
            Directory.CreateDirectory(Path.Combine(data, "subway"));
            File.WriteAllText(Path.Combine(data, "subway", "c.txt"), "c");
            File.SetAttributes(Path.Combine(data, "subway", "c.txt"), FileAttributes.ReadOnly);
            ZipWriter siblings = new ZipWriter(zip);
            siblings.Files.Add(Path.Combine(data, "sub", "b.txt"));
            siblings.Files.Add(Path.Combine(data, "subway", "c.txt"));
            Assert.True(siblings.Save());
            // The shared folder here is data, so each file keeps its own folder name in front.
            Assert.Equal(new object[] { "sub/b.txt", "subway/c.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());

            // Relative paths: a file named like its folder, and a bare file name.
            Environment.CurrentDirectory = data;
            File.WriteAllText(Path.Combine("sub", "sub.txt"), "s");
            ZipWriter relative = new ZipWriter(zip);
            relative.Files.Add(Path.Combine("sub", "sub.txt"));
            relative.Save();
            // sub\sub.txt, relative to the current folder, is stored as sub.txt. Only the folder
            // part is stripped, although the file's name begins with the folder's name.
            Assert.Equal(new object[] { "sub.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());
            relative = new ZipWriter(zip);
            relative.Files.Add("a.txt");
            relative.Save();
            // A bare name has no folder part to strip and is stored as it is.
            Assert.Equal(new object[] { "a.txt" }, new ZipReader(zip).Contents(ZipContents.All).ToArray());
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
                // Multiples of 7 cut to bytes give 3000 varied bytes, so a chunk written out of
                // place fails the comparison.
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
            // The filter uses a backslash while entry names use '/', yet data/a.txt matches. With
            // createDirectories true, the entry's data folder is made under output.
            Assert.True(reader.Extract(@"data\*.txt", output, true, true));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(output, "data", "a.txt")));
            Assert.False(File.Exists(Path.Combine(output, "data", "b.bin")));
            Assert.False(File.Exists(Path.Combine(output, "top.txt")));
            // A filter that matches no entry makes Extract return false.
            Assert.False(reader.Extract("*.none", output, true, true));

            // Without createDirectories, the files land in the output folder itself.
            string flat = Path.Combine(root, "flat");
            Assert.True(reader.Extract(@"data\*.txt", flat, false, true));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(flat, "a.txt")));

            // top.txt comes first and is written; a.txt then fails, and so does the whole extraction.
            string blocked = Path.Combine(root, "blocked");
            // A folder named a.txt stands where the file must be written, so writing that entry
            // fails.
            Directory.CreateDirectory(Path.Combine(blocked, "data", "a.txt"));
            Assert.False(reader.Extract("*.txt", blocked, true, true));
            Assert.True(File.Exists(Path.Combine(blocked, "top.txt")));
        }
    }
}
