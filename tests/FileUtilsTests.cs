/*
 * Tests FileUtils' two matching helpers. ListFiles walks a temporary folder tree with a wildcard,
 * and FilterMatch compares plain path strings against filters made of a folder, a name and an
 * extension.
 */
using System.IO;
using Xunit;

namespace CoreLib.Tests
{
    public class FileUtilsTests
    {
        [Fact]
        public void ListFilesFindsMatchesInSubfolders()
        {
            string root = TempFolder.New();
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "x.txt"), "");
            File.WriteAllText(Path.Combine(root, "sub", "y.txt"), "");
            File.WriteAllText(Path.Combine(root, "sub", "z.bin"), "");

            // The root's file comes before the subfolder's, and z.bin is left out because its
            // extension differs. The result is compared as an object array.
            Assert.Equal(new object[] { Path.Combine(root, "x.txt"), Path.Combine(root, "sub", "y.txt") }, FileUtils.ListFiles(root, "*.txt").ToArray());
        }

        [Fact]
        public void FilterMatchChecksFolderNameAndExtension()
        {
            // A filter with a folder also needs the path's folder to match, and one without a
            // folder, like a.txt, matches in any folder. A filter with no extension, like data\a,
            // acts as data\a.* and accepts any extension of that name.
            Assert.True(FileUtils.FilterMatch(@"data\a.txt", @"data\*.txt"));
            Assert.False(FileUtils.FilterMatch(@"other\a.txt", @"data\*.txt"));
            Assert.True(FileUtils.FilterMatch(@"other\a.txt", "a.txt"));
            Assert.False(FileUtils.FilterMatch(@"data\b.txt", @"data\a.txt"));
            Assert.False(FileUtils.FilterMatch(@"data\a.bin", @"data\a.txt"));
            Assert.True(FileUtils.FilterMatch(@"data\a.bin", @"data\a.*"));
            Assert.True(FileUtils.FilterMatch(@"data\a.bin", @"data\a"));
        }
    }
}
