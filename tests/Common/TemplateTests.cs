/*
 * Splits a marker template into its main part and a sub part held between two <!-- ROW -->
 * comments. It fills the sub part once per row, then writes the joined rows back in place of the
 * sub part.
 */
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class TemplateTests
    {
        [Fact]
        public void Markers_and_sub_parts()
        {
            var t = new Template("<html><title>List</title>###NAME###:<!-- ROW -->[###V###]<!-- ROW --> end</html>");
            var row = t.MainPart.getSubPart("ROW");
            Assert.Equal("[###V###]", row.Content);
            string rows = "";
            foreach (var v in new[] { "1", "2" })
            {
                row["###V###"] = v;
                rows += row.substitudeMarkers();
            }
            t.MainPart["###NAME###"] = "Ann";
            t.MainPart["ROW"] = rows;
            Assert.Equal("<html><title>List</title>Ann:[1][2] end</html>", t.MainPart.substitudeMarkers());
            Assert.Equal("List", t.getTitle());
            Assert.Null(t.MainPart.getSubPart("NONE"));
            // An unknown sub part gives null, and an unset marker gives an empty string.
            Assert.Equal("", t.MainPart["unset"]);
        }
    }
}
