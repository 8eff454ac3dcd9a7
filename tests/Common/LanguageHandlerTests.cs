/*
 * Tests translation inside Template2 through two language handlers. One is built from a
 * deserialized T3locallang XML document, the other from compiled .resources files. The template
 * content uses the inline and tag forms of f:translate plus a key defined nowhere, which renders
 * as the key itself. A label missing in the current language comes from the fallback set, so "bye"
 * appears even when rendering German.
 */
using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml.Serialization;
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class LanguageHandlerTests
    {
        /// <summary>
        /// German defines only "hello"; "bye" exists only under default.
        /// </summary>
        const string LocalLang =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<T3locallang>\n" +
            "  <meta type=\"array\"><type>module</type><description>test</description></meta>\n" +
            "  <data type=\"array\">\n" +
            "    <languageKey index=\"default\" type=\"array\"><label index=\"hello\">Hello {0}</label><label index=\"bye\">Bye</label></languageKey>\n" +
            "    <languageKey index=\"de\" type=\"array\"><label index=\"hello\">Hallo {0}</label></languageKey>\n" +
            "  </data>\n</T3locallang>";

        /// <summary>
        /// param0 passes the {name} placeholder, whose value fills {0} in the label.
        /// </summary>
        const string Content = "{f:translate(key:'hello', param0:'{name}')}, <f:translate key=\"bye\" />, {f:translate(key:'nokey')}";

        [Theory]
        [InlineData("de", "Hallo anna, Bye, nokey")]
        [InlineData("default", "Hello anna, Bye, nokey")]
        public void Translate_through_T3LocalLangHandler(string lang, string expected)
        {
            var ll = (T3locallang)new XmlSerializer(typeof(T3locallang)).Deserialize(new StringReader(LocalLang));
            var handler = new T3LocalLangHandler();
            handler.AddLocalLang(ll);
            var t = new Template2(Content);
            t.SetLanguageHandler(handler);
            t.CurrentLanguage = lang;
            t.Assign("name", "anna");
            Assert.Equal(expected, t.Render());
        }

        [Fact]
        public void Translate_through_ResXLangHandler()
        {
            // A random folder name per run keeps these resource files apart from others; the
            // finally block deletes the folder.
            string dir = Path.Combine(Path.GetTempPath(), "pellerix-resx-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                void write(string file, params string[] pairs)
                {
                    using (var w = new ResourceWriter(Path.Combine(dir, file)))
                        for (int i = 0; i < pairs.Length; i += 2)
                            w.AddResource(pairs[i], pairs[i + 1]);
                }
                // The neutral file holds only an unrelated key, so "bye" must come from the
                // English set named as fallback in the handler constructor.
                write("Lang.resources", "other", "x");
                write("Lang.en.resources", "hello", "Hello {0}", "bye", "Bye");
                write("Lang.de.resources", "hello", "Hallo {0}");
                var rm = ResourceManager.CreateFileBasedResourceManager("Lang", dir, null);
                var t = new Template2(Content);
                t.SetLanguageHandler(new ResXLangHandler(rm, "en"));
                t.CurrentLanguage = "de";
                t.Assign("name", "anna");
                Assert.Equal("Hallo anna, Bye, nokey", t.Render());
                // Releases the loaded resource sets so their files are no longer held when the
                // folder is deleted.
                rm.ReleaseAllResources();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
