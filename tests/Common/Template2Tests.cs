/*
 * Builds Template2 instances from template text with one fixed set of assigned values and checks
 * the rendered string. The cases cover placeholders and paths, inline {f:...} functions, block
 * <f:...> tags, if/then/else blocks and sub-templates. Make assigns the same values for every
 * case, so each expected output can be traced back to them. Tests that need more call Assign again
 * before Render. One instance can render more than once, and If_block_then_else relies on a
 * reassigned value taking effect on the second call.
 */
using System.Collections.Generic;
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class Template2Tests
    {
        /// <summary>
        /// Qty is a field, not a property, so the path {order.Lines[1].Qty} shows that fields
        /// resolve as well.
        /// </summary>
        public class Line { public string Name { get; set; } public int Qty; }
        public class Order { public List<Line> Lines { get; set; } public Dictionary<string, string> Tags = new Dictionary<string, string>(); }

        /// <summary>
        /// Assigns values of mixed types that every case below draws on: string, int, long, double,
        /// a list, an int-keyed dictionary and a nested object.
        /// </summary>
        static Template2 Make(string content)
        {
            var t = new Template2(content);
            t.Assign("name", "anna");
            t.Assign("n", 5);
            t.Assign("size", 5242880L);
            t.Assign("pi", 3.14159);
            t.Assign("items", new List<string> { "a", "b" });
            t.Assign("ids", new Dictionary<int, string> { { 7, "seven" } });
            t.Assign("lo", 2);
            t.Assign("hi", 5);
            var o = new Order { Lines = new List<Line> { new Line { Name = "x", Qty = 1 }, new Line { Name = "y", Qty = 4 } } };
            o.Tags["k"] = "tag";
            t.Assign("order", o);
            return t;
        }

        /// <summary>
        /// A list index, a string key on a dictionary and a numeric key on an int-keyed dictionary
        /// all resolve from the text. An unknown name or path part renders empty, and braces
        /// followed by a space are left as plain text.
        /// </summary>
        [Theory]
        [InlineData("Hi {name}!", "Hi anna!")]
        [InlineData("{order.Lines[1].Name}/{order.Lines[1].Qty}", "y/4")]
        [InlineData("{order.Tags[k]}", "tag")]
        [InlineData("{items[1]}{ids[7]}", "bseven")]
        [InlineData("[{missing}][{order.Nope.Name}]", "[][]")]
        [InlineData("a { color: red }", "a { color: red }")]
        public void Placeholders_resolve_values_and_paths(string content, string expected)
        {
            Assert.Equal(expected, Make(content).Render());
        }

        /// <summary>
        /// 5242880 is 5 × 1024 × 1024, hence 5 MB. Translate with no entry for the key renders the
        /// key itself, and the slider case has two pages of the default 30 items.
        /// </summary>
        [Theory]
        [InlineData("{f:text.upper(value:'{name}')}", "ANNA")]
        [InlineData("{f:text.trim(value:'  a ')}|{f:text.ltrim(value:' a ')}|{f:text.rtrim(value:' a ')}", "a|a | a")]
        [InlineData("{f:text.substring(value:'abcdef', startindex:'1', length:'3')}", "bcd")]
        [InlineData("{f:text.number(value:'{pi}', format:'0')}", "3")]
        [InlineData("{f:text.linebreak(value:'a\r\nb\nc')}", "a<br />b<br />c")]
        [InlineData("{f:if(condition:'{n} > 2', then:'big {name}', else:'small')}", "big anna")]
        [InlineData("{f:if(condition:'{n} > 9', then:'big', else:'small')}", "small")]
        [InlineData("{f:format.bytes(value:'{size}')}", "5 MB")]
        [InlineData("{f:format.raw(value:'{size}')}", "5242880")]
        [InlineData("{f:translate(key:'hello')}", "hello")]
        [InlineData("{f:slider(base:'?p=', current:'0', itemcount:'60', labelfirst:'F', labelprevious:'P', labelnext:'N', labellast:'L')}",
            "F&nbsp;P&nbsp;1&nbsp;<a href='?p=1' onclick=\"\">2</a>&nbsp;<a href='?p=1' onclick=\"\">N</a>&nbsp;<a href='?p=1' onclick=\"\">L</a>")]
        public void Inline_functions(string content, string expected)
        {
            Assert.Equal(expected, Make(content).Render());
        }

        /// <summary>
        /// Substring of anna from index 1 for 2 characters gives nn. Ifor from 2 to 5 yields 2, 3,
        /// 4, so its upper bound is excluded. An unknown block tag drops its content.
        /// </summary>
        [Theory]
        // block tags without attributes (parameter text was cut at the first space of the template)
        [InlineData("<f:text.upper>abc</f:text.upper>{name}", "ABCanna")]
        [InlineData("<f:format.bytes>{size}</f:format.bytes>", "5 MB")]
        [InlineData("<f:text.lower>AB</f:text.lower><f:text.trim> c </f:text.trim>", "abc")]
        [InlineData("<f:text.substring startindex=\"1\" length=\"2\">{name}</f:text.substring>", "nn")]
        [InlineData("<f:text.number format=\"0.0\">{n}</f:text.number>", "5.0")]
        [InlineData("<f:for each=\"{items}\" as=\"it\" indexname=\"i\">{i}:{it};</f:for>", "0:a;1:b;")]
        [InlineData("<f:ifor from=\"{lo}\" to=\"{hi}\" index=\"k\">{k}</f:ifor>", "234")]
        // nested openings that share a prefix: <f:for / <f:format, <f:if / <f:ifor
        [InlineData("<f:for each=\"{items}\" as=\"it\">[<f:format.bytes>2048</f:format.bytes>]</f:for>", "[2 KB][2 KB]")]
        [InlineData("<f:if condition=\"{n}\"><f:ifor from=\"{lo}\" to=\"{hi}\" index=\"k\">{k}</f:ifor></f:if>", "234")]
        [InlineData("<f:for each=\"{items}\" as=\"a\"><f:for each=\"{items}\" as=\"b\">{a}{b} </f:for></f:for>", "aa ab ba bb ")]
        [InlineData("<f:smallslider base=\"?p=\" pagecount=\"2\" />", "<a href='?p=0' onclick=\"\">1</a> <a href='?p=1' onclick=\"\">2</a> ")]
        [InlineData("<f:slider base=\"?p=\" current=\"1\" itemcount=\"60\" labelfirst=\"F\" labelprevious=\"P\" labelnext=\"N\" labellast=\"L\"></f:slider>",
            "<a href='?p=0' onclick=\"\">F</a>&nbsp;<a href='?p=0' onclick=\"\">P</a>&nbsp;<a href='?p=0' onclick=\"\">1</a>&nbsp;2&nbsp;N&nbsp;L&nbsp;")]
        [InlineData("<f:unknown>x</f:unknown>y", "y")]
        public void Block_functions(string content, string expected)
        {
            Assert.Equal(expected, Make(content).Render());
        }

        [Fact]
        public void Unclosed_block_falls_back_to_rendering_the_rest()
        {
            // The opening tag never closes, so the rest is rendered without upper-casing but with
            // its placeholders filled; only the end of the output is checked.
            Assert.EndsWith("abc anna", Make("<f:text.upper>abc {name}").Render());
        }

        /// <summary>
        /// Whitespace around the then and else parts is dropped, and a missing part renders empty.
        /// Content with no then or else tag counts as the then part.
        /// </summary>
        [Theory]
        [InlineData("<f:if condition=\"{a}\"><f:then>T</f:then><f:else>E</f:else></f:if>", "T", "E")]
        [InlineData("<f:if condition=\"{a}\">\n  <f:then>T {name}</f:then>\n  <f:else>E</f:else>\n</f:if>", "T anna", "E")]
        [InlineData("<f:if condition=\"{a}\"> <f:then>T</f:then></f:if>", "T", "")]
        [InlineData("<f:if condition=\"{a}\"><f:else>E</f:else></f:if>", "", "E")]
        [InlineData("<f:if condition=\"{a}\">plain</f:if>", "plain", "")]
        public void If_block_then_else(string content, string whenTrue, string whenFalse)
        {
            var t = Make(content);
            // Assign replaces the value under a, and the same instance renders again with the new
            // condition.
            t.Assign("a", true);
            Assert.Equal(whenTrue, t.Render());
            t.Assign("a", false);
            Assert.Equal(whenFalse, t.Render());
        }

        [Fact]
        public void Render_resolves_templates_through_OnResolveTemplate()
        {
            var t = Make("<f:for each=\"{order.Lines}\" as=\"l\"><f:render template=\"row\" item=\"{l}\" itemname=\"r\" /></f:for>");
            // The handler maps a template name to template text. Each row renders with the current
            // loop item under the name r, so the upper-cased names give X and Y.
            t.OnResolveTemplate += name => name == "row" ? "<f:text.upper>{r.Name}</f:text.upper>={r.Qty};" : "";
            Assert.Equal("X=1;Y=4;", t.Render());
        }
    }
}
