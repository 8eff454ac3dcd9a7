/*
 * Writes a FlowDocument to an XPS file and builds deep copies of flow-document content, so a
 * template section or table can be repeated. copyBlock and copyInline choose a copy method by
 * element type. Tables recurse through row groups, rows and cells back into copyBlock, and
 * paragraphs and spans recurse through copyInline, so a whole tree is rebuilt from new objects.
 * The copy of each named element gets the caller's postfix appended to its name. The static Names
 * list is shared state read by copyTable, so it must be filled before copying.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace PELLERIX.Common
{
    public static class Report
    {
        /// <summary>
        /// Names of the row groups that copyTable keeps; row groups without a name are kept
        /// whatever this holds. It is static, so its contents persist across all copies until a
        /// caller changes them.
        /// </summary>
        public static List<string> Names = new List<string>();

        /// <summary>
        /// Returns true once the paginated pages are written, and false if any step throws; the
        /// exception itself is discarded.
        /// </summary>
        public static bool saveToXPS(FlowDocument doc, string filename)
        {
            try
            {
                // Removing any earlier file at the path means the writer starts from an empty
                // package.
                File.Delete(filename);
                XpsDocument xpsd = new XpsDocument(filename, FileAccess.ReadWrite, CompressionOption.Maximum);
                System.Windows.Xps.XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsd);
                // The paginator breaks the flowing content into fixed pages, which is the form the
                // XPS writer stores.
                DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
                writer.Write(paginator);
                // Closing flushes the package to disk.
                xpsd.Close();
                return true;
            }
            catch(Exception) { }
            return false;
        }

        /// <summary>
        /// Copies span, alignment, style and border settings, then deep-copies each block with the
        /// same postfix. Style and brush references are shared with the source.
        /// </summary>
        public static TableCell copyTableCell(TableCell c, string namePostFix)
        {
            TableCell tc = new TableCell();
            // Only a non-empty name gets the postfix; the copy of an unnamed cell stays unnamed.
            if (c.Name != null && c.Name != "")
                tc.Name = c.Name + namePostFix;
            tc.ColumnSpan = c.ColumnSpan;
            tc.RowSpan = c.RowSpan;
            tc.TextAlignment = c.TextAlignment;
            tc.Style = c.Style;
            tc.BorderBrush = c.BorderBrush;
            tc.BorderThickness = c.BorderThickness;
            foreach (Block bl in c.Blocks)
                tc.Blocks.Add(copyBlock(bl, namePostFix));
            return tc;
        }

        public static TableRow copyTableRow(TableRow r, string namePostFix)
        {
            TableRow tr = new TableRow();
            if (r.Name != null && r.Name != "")
                tr.Name = r.Name + namePostFix;
            foreach (TableCell c in r.Cells)
                tr.Cells.Add(copyTableCell(c, namePostFix));
            return tr;
        }

        public static TableRowGroup copyTableRowGroup(TableRowGroup trg, string namePostFix)
        {
            TableRowGroup trgroup = new TableRowGroup();
            if (trg.Name != null && trg.Name != "")
                trgroup.Name = trg.Name + namePostFix;
            foreach (TableRow r in trg.Rows)
                trgroup.Rows.Add(copyTableRow(r, namePostFix));
            return trgroup;
        }

        public static Table copyTable(Table table, string namePostFix)
        {
            Table copy = new Table();
            if (table.Name != null && table.Name != "")
                copy.Name = table.Name + namePostFix;
            // Only the width of each column is carried over.
            foreach (TableColumn c in table.Columns)
                copy.Columns.Add(new TableColumn() { Width = c.Width });
            // A row group is copied if it has no name or its name is in Names. For example, with
            // Names holding only "Detail", a group named "Summary" is dropped, while "Detail" and
            // unnamed groups are copied.
            foreach (TableRowGroup trg in table.RowGroups)
                if (trg.Name == null || trg.Name == "" || Names.Contains(trg.Name))
                    copy.RowGroups.Add(copyTableRowGroup(trg, namePostFix));
            return copy;
        }

        /// <summary>
        /// The inner blocks are copied with an empty postfix, so any names they have stay the same
        /// as in the source.
        /// </summary>
        public static Floater copyFloater(Floater f)
        {
            Floater fc = new Floater();
            fc.Padding = f.Padding;
            fc.Margin = f.Margin;
            fc.Width = f.Width;
            foreach (Block b in f.Blocks)
                fc.Blocks.Add(copyBlock(b, ""));
            return fc;
        }

        /// <summary>
        /// Copies the current text. Any binding on Text or Foreground is then re-created as a new
        /// one-way binding with the same path, so the copy keeps following data.
        /// </summary>
        public static Run copyRun(Run r)
        {
            Run rn = new Run();
            rn.Text = r.Text;
            var binding = r.GetBindingExpression(Run.TextProperty);
            if (binding != null)
            {
                // Only the path, format and converter are carried over. The new binding sets no
                // source of its own, so it resolves against the copy's inherited DataContext.
                rn.SetBinding(Run.TextProperty, new System.Windows.Data.Binding()
                {
                    Path = binding.ParentBinding.Path,
                    StringFormat = binding.ParentBinding.StringFormat,
                    Converter = binding.ParentBinding.Converter,
                    Mode = System.Windows.Data.BindingMode.OneWay,
                });
            }
            binding = r.GetBindingExpression(TextElement.ForegroundProperty);
            if (binding != null)
            {
                // For Foreground only the binding path is carried over.
                rn.SetBinding(TextElement.ForegroundProperty, new System.Windows.Data.Binding()
                {
                    Path = binding.ParentBinding.Path,
                    Mode = System.Windows.Data.BindingMode.OneWay,
                });
            }
            return rn;
        }

        public static Bold copyBold(Bold b)
        {
            Bold bc = new Bold();
            foreach (Inline i in b.Inlines)
                bc.Inlines.Add(copyInline(i));
            return bc;
        }

        /// <summary>
        /// Run, Bold, Floater and LineBreak have their own copies. Other spans (Italic, Underline,
        /// Hyperlink, Span) are rebuilt as the same type around copies of their inlines, and any
        /// other inline is cloned through XAML.
        /// </summary>
        public static Inline copyInline(Inline i)
        {
            Inline ic = null;
            if (i is Run)
                ic = copyRun(i as Run);
            else if (i is Bold)
                ic = copyBold(i as Bold);
            else if (i is Floater)
                ic = copyFloater(i as Floater);
            else if (i is LineBreak)
                ic = new LineBreak();
            else if (i is Span)
            {
                // A new instance of the exact runtime type keeps Italic, Underline, Hyperlink and
                // other Span subclasses as the same type. This needs a public parameterless
                // constructor.
                Span sc = (Span)Activator.CreateInstance(i.GetType());
                if (i is Hyperlink)
                    (sc as Hyperlink).NavigateUri = (i as Hyperlink).NavigateUri;
                foreach (Inline si in (i as Span).Inlines)
                    sc.Inlines.Add(copyInline(si));
                ic = sc;
            }
            else
                ic = (Inline)XamlReader.Parse(XamlWriter.Save(i));
            return ic;
        }

        public static Paragraph copyParagraph(Paragraph p, string namePostFix)
        {
            Paragraph pc = new Paragraph();
            if (p.Name != null && p.Name != "")
                pc.Name = p.Name + namePostFix;
            pc.TextAlignment = p.TextAlignment;
            // The page-break hints are carried over, so the copy paginates like the source.
            pc.KeepTogether = p.KeepTogether;
            pc.KeepWithNext = p.KeepWithNext;
            pc.BorderThickness = new Thickness() { Left = p.BorderThickness.Left, Top = p.BorderThickness.Top, Right = p.BorderThickness.Right, Bottom = p.BorderThickness.Bottom };
            pc.BorderBrush = p.BorderBrush;
            foreach (Inline i in p.Inlines)
                pc.Inlines.Add(copyInline(i));
            return pc;
        }

        /// <summary>
        /// Table, Paragraph and Section have their own copies; any other block, such as a List or
        /// a BlockUIContainer, is cloned through XAML.
        /// </summary>
        public static Block copyBlock(Block b, string namePostFix)
        {
            Block bc = null;
            if (b is Table)
                bc = copyTable(b as Table, namePostFix);
            else if (b is Paragraph)
                bc = copyParagraph(b as Paragraph, namePostFix);
            else if (b is Section)
                bc = copySection(b as Section, namePostFix);
            else
                bc = (Block)XamlReader.Parse(XamlWriter.Save(b));
            return bc;
        }

        /// <summary>
        /// Copies the page-break setting and each child block with the postfix. A template section
        /// can be copied several times with different postfixes to get distinct names.
        /// </summary>
        public static Section copySection(Section templ, string namePostFix)
        {
            Section s = new Section();
            if (templ.Name != null && templ.Name != "")
                s.Name = templ.Name + namePostFix;
            s.BreakPageBefore = templ.BreakPageBefore;
            foreach (Block b in templ.Blocks)
                s.Blocks.Add(copyBlock(b, namePostFix));
            return s;
        }

    }
}
