/*
 * Tests how MailHelper parses HTML mail: reading tag attributes, collecting media and hyperlink
 * references, and rewriting media references to content IDs. Private steps and fields are reached
 * by reflection through Call and Field. The tests run those steps in order: extract links, fetch
 * media, then substitute names. MailAttachment gives MailHelper the properties it fills for each
 * attachment.
 */
using System.Collections.Generic;
using System.Reflection;
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Common
{
    // Stand-in for the attachment class MailHelper fills; the library has none.
    public class MailAttachment
    {
        public string ContentID { get; set; }
        public int DispositionType { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string MediaType { get; set; }
    }
}

namespace PELLERIX.Tests.Common
{
    public class MailHelperTests
    {
        /// <summary>
        /// The sample has an upper-case IMG, a td whose unquoted background follows a newline, an
        /// onmouseover rollover, an anchor without href and one real link.
        /// </summary>
        const string Html = "<p>Hi</p><IMG src=\"http://a.example/x.gif\"><td\nbackground=http://a.example/bg.jpg>" +
            "<img src=\"http://a.example/y.png\" onmouseover=\"this.src='https://a.example/z.gif'\">" +
            "<a name=\"top\"></a><a href=\"http://a.example/page\">p</a>";

        static object Call(MailHelper h, string method, params object[] args)
        {
            // Finds a non-public instance method by name; a wrong name makes GetMethod return
            // null, so Invoke then throws.
            return typeof(MailHelper).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(h, args);
        }

        static object Field(MailHelper h, string name)
        {
            return typeof(MailHelper).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);
        }

        [Fact]
        public void Tag_attributes_quoted_unquoted_and_bare()
        {
            // Names come back lower-case. Quoted values lose their quotes, unquoted ones end at
            // whitespace, and a bare attribute maps to an empty string.
            var a = new MailHelper("").get_tag_attributes("<img SRC=\"http://a.example/x.gif\" alt=\"a b\" title='c d' width=10 border");
            Assert.Equal("http://a.example/x.gif", a["src"]);
            Assert.Equal("a b", a["alt"]);
            Assert.Equal("c d", a["title"]);
            Assert.Equal("10", a["width"]);
            Assert.Equal("", a["border"]);
            // A newline separates attributes just as a space does.
            a = new MailHelper("").get_tag_attributes("height=3\nalt=x");
            Assert.Equal("3", a["height"]);
            Assert.Equal("x", a["alt"]);
        }

        [Fact]
        public void Extracts_tag_rollover_and_link_references()
        {
            var h = new MailHelper(Html);
            Call(h, "extractMediaLinks");
            Call(h, "extractHyperLinks");
            var media = (List<MailHelper.ImageData>)Field(h, "Media");
            // The rollover URL is collected as a fourth entry without a tag, after the three tag
            // references in document order.
            Assert.Equal(new[] { "http://a.example/x.gif", "http://a.example/bg.jpg", "http://a.example/y.png", "https://a.example/z.gif" },
                media.ConvertAll(m => m.Ref));
            Assert.Equal(new[] { "img", "td", "img", null }, media.ConvertAll(m => m.Tag));
            var hrefs = (List<MailHelper.HREFData>)Field(h, "Hrefs");
            // Only the anchor with an href counts; the named anchor is skipped.
            Assert.Equal("http://a.example/page", Assert.Single(hrefs).Ref);
            Assert.Equal("a", hrefs[0].Tag);
        }

        [Fact]
        public void Content_ids_get_the_cid_scheme_and_rollovers_their_url()
        {
            var h = new MailHelper(Html);
            Call(h, "extractMediaLinks");
            Call(h, "fetchHTMLMedia", true);
            h.substMediaNamesInHTML(false);
            var content = (string)Field(h, "_content");
            var media = (List<MailHelper.ImageData>)Field(h, "Media");
            // The first image's src is rewritten to "cid:" plus its content ID, while the rollover
            // keeps its full URL.
            Assert.Contains("<IMG src=\"cid:" + media[0].CID + "\">", content);
            Assert.Contains("this.src='https://a.example/z.gif'", content);
        }
    }
}
