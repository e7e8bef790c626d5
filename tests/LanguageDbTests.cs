/*
 * Tests LanguageDb against a small localisation file written to a new temporary folder, which
 * holds the same element id in two languages.
 */
using System.IO;
using Xunit;

namespace CoreLib.Tests
{
    public class LanguageDbTests
    {
        /// <summary>
        /// Writes a localisation file with an english and a francais text for "play".
        /// </summary>
        public static string WriteLanguageFile()
        {
            string path = Path.Combine(TempFolder.New(), "localisation.xml");
            File.WriteAllText(path, "<localisation>"
                + "<language name=\"english\"><element id=\"play\" text=\"Play\"/></language>"
                + "<language name=\"francais\"><element id=\"play\" text=\"Jouer\"/></language>"
                + "</localisation>");
            return path;
        }

        [Fact]
        public void LoadGivesTheLanguagesTextsOrFallsBackToEnglish()
        {
            string path = WriteLanguageFile();

            LanguageDb.Load(path, "francais");
            Assert.Equal("francais", LanguageDb.Language);
            Assert.Equal("Jouer", LanguageDb.GetElement("play"));
            // An id with no element in the loaded language gives an empty string, not an
            // exception.
            Assert.Equal("", LanguageDb.GetElement("missing"));

            // A language the file lacks falls back to english, and Language then reports english,
            // not the name that was asked for.
            LanguageDb.Load(path, "klingon");
            Assert.Equal("english", LanguageDb.Language);
            Assert.Equal("Play", LanguageDb.GetElement("play"));
        }
    }
}
