/*
 * Tests XmlDoc reading an existing file through slash-separated node paths, and building, writing,
 * reloading and extending a new one.
 */
using System.IO;
using Xunit;

namespace CoreLib.Tests
{
    public class XmlDocTests
    {
        [Fact]
        public void ReadingGivesNodesAttributesAndText()
        {
            string path = Path.Combine(TempFolder.New(), "config.xml");
            File.WriteAllText(path, "<config version=\"2\"><option k=\"a\">first</option><option k=\"b\">second</option></config>");

            XmlDoc doc = new XmlDoc(path);
            // A path names nested elements from the root, so config/option counts both option
            // children.
            Assert.Equal(2, doc.NodeCount("config/option"));
            Assert.Equal("2", doc.GetNode("config", 0).Attribute("version", ""));
            XmlNode second = doc.GetNode("config/option", 1);
            Assert.Equal("b", second.Attribute("k", ""));
            Assert.Equal("-", second.Attribute("missing", "-"));
            Assert.Equal("second", second.Value);
            // Index 2 is past the two options, and the node given back then has Path "/" rather
            // than being null.
            Assert.Equal("/", doc.GetNode("config/option", 2).Path);
        }

        [Fact]
        public void CreatedNodesAreWrittenAndFound()
        {
            string folder = TempFolder.New();
            string path = Path.Combine(folder, "new.xml");
            XmlDoc doc = new XmlDoc(path);
            XmlNode option = doc.CreateNode("config/option");
            option.SetAttribute("k", "v");
            option.Value = "x";
            // CreateNode returns the existing node at a path instead of adding a second one, so
            // the count stays at 1.
            Assert.Same(option, doc.CreateNode("config/option"));
            Assert.Equal(1, doc.NodeCount("config/option"));
            doc.WriteXml(path);

            // At first the path did not exist, and XmlDoc started empty. Now the file exists, so
            // extra is added beside the loaded option, and both survive the second write.
            XmlDoc loaded = new XmlDoc(path);
            loaded.CreateNode("config/extra").SetAttribute("a", "1");
            loaded.WriteXml(path);

            XmlDoc written = new XmlDoc(path);
            Assert.Equal("v", written.GetNode("config/option", 0).Attribute("k", ""));
            Assert.Equal("x", written.GetNode("config/option", 0).Value);
            Assert.Equal("1", written.GetNode("config/extra", 0).Attribute("a", ""));
        }
    }
}
