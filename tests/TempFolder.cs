using System.IO;
using Xunit;

// ActionManager and LanguageDb are static, and the launch tests change the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreLib.Tests
{
    internal static class TempFolder
    {
        /// <summary>
        /// Makes a new, empty folder under the system's temporary folder.
        /// </summary>
        public static string New()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }
    }
}
