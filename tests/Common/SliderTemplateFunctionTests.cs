/*
 * Checks that the slider function, used inline or as a block tag, falls back to its defaults when
 * a count or the current page resolves to empty text.
 */
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class SliderTemplateFunctionTests
    {
        [Theory]
        // an itemsperpage or linkcount that resolves to no number keeps its default (30, 4)
        [InlineData("itemsperpage:'{missing}'")]
        [InlineData("linkcount:'{missing}'")]
        public void Unparsable_counts_keep_their_defaults(string extra)
        {
            // With 60 items and the default 30 per page there are two pages. Page 1 is current, so
            // F, P and 1 stay plain, while 2, N and L link to ?p=1.
            var t = new Template2("{f:slider(base:'?p=', current:'0', itemcount:'60', " + extra + ", labelfirst:'F', labelprevious:'P', labelnext:'N', labellast:'L')}");
            Assert.Equal("F&nbsp;P&nbsp;1&nbsp;<a href='?p=1' onclick=\"\">2</a>&nbsp;<a href='?p=1' onclick=\"\">N</a>&nbsp;<a href='?p=1' onclick=\"\">L</a>", t.Render());
        }

        [Fact]
        public void Block_slider_takes_page_0_for_an_empty_current_and_keeps_the_default_items_per_page()
        {
            var t = new Template2("<f:slider base=\"?p=\" current=\"{missing}\" itemcount=\"60\" itemsperpage=\"{missing}\" labelfirst=\"F\" labelprevious=\"P\" labelnext=\"N\" labellast=\"L\"></f:slider>");
            Assert.Equal("F&nbsp;P&nbsp;1&nbsp;<a href='?p=1' onclick=\"\">2</a>&nbsp;<a href='?p=1' onclick=\"\">N</a>&nbsp;<a href='?p=1' onclick=\"\">L</a>", t.Render());
        }
    }
}
