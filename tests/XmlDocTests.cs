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
            Assert.Equal(2, doc.NodeCount("config/option"));
            Assert.Equal("2", doc.GetNode("config", 0).Attribute("version", ""));
            XmlNode second = doc.GetNode("config/option", 1);
            Assert.Equal("b", second.Attribute("k", ""));
            Assert.Equal("-", second.Attribute("missing", "-"));
            Assert.Equal("second", second.Value);
            Assert.Equal("/", doc.GetNode("config/option", 2).Path);
        }
    }
}
