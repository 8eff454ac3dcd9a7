/*
 * Renders a paging bar of HTML links for a template. Resolve reads each parameter through the
 * parent template, resolving its inlines and filling in defaults, then passes them to buildSlider.
 * buildSlider computes the page count and writes first/previous links, a window of numbered page
 * links, and next/last links. Page numbers in URLs and in the onclick text are 0-based, while the
 * visible labels are 1-based.
 */
using System;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    public class SliderTemplateFunction : TemplateFunction
    {
        public SliderTemplateFunction()
            :base()
        { 
        }

        /// <summary>
        /// Returns "" unless base, current and a parsable itemcount are all present. Empty or
        /// unparsable itemsperpage and linkcount values fall back to 30 and 4.
        /// </summary>
        public override object Resolve(string subFunction, Dictionary<string, string> parameter)
        {
            string result = "";
            if (parameter.ContainsKey("base"))
            {
                string baseUrl = _parentTemplate.ResolveInlines(parameter["base"]);
                if (parameter.ContainsKey("current"))
                {
                    // Empty or non-numeric text gives page 0.
                    int current = 0;
                    int.TryParse(_parentTemplate.ResolveInlines(parameter["current"]), out current);
                    int itemcount = 0;
                    if (parameter.ContainsKey("itemcount") && int.TryParse(_parentTemplate.ResolveInlines(parameter["itemcount"]), out itemcount))
                    {


                        int itemsPerPage = 30;
                        if (parameter.ContainsKey("itemsperpage"))
                        {
                            if (!int.TryParse(_parentTemplate.ResolveInlines(parameter["itemsperpage"]), out itemsPerPage))
                                itemsPerPage = 30;
                        }
                        int linkCount = 4;
                        if (parameter.ContainsKey("linkcount"))
                        {
                            if (!int.TryParse(_parentTemplate.ResolveInlines(parameter["linkcount"]), out linkCount))
                                linkCount = 4;
                        }
                        // Each label starts from the template's GetLL text for its Slider_ key and
                        // is replaced by an explicit label parameter if one is given. An empty
                        // result is replaced again later by buildSlider's own fallback.
                        string first = _parentTemplate.GetLL("Slider_First");
                        if (parameter.ContainsKey("labelfirst"))
                        {
                            first = _parentTemplate.ResolveInlines(parameter["labelfirst"]);
                        }
                        string previous = _parentTemplate.GetLL("Slider_Previous");
                        if (parameter.ContainsKey("labelprevious"))
                        {
                            previous = _parentTemplate.ResolveInlines(parameter["labelprevious"]);
                        }
                        string next = _parentTemplate.GetLL("Slider_Next");
                        if (parameter.ContainsKey("labelnext"))
                        {
                            next = _parentTemplate.ResolveInlines(parameter["labelnext"]);
                        }
                        string last = _parentTemplate.GetLL("Slider_Last");
                        if (parameter.ContainsKey("labellast"))
                        {
                            last = _parentTemplate.ResolveInlines(parameter["labellast"]);
                        }
                        // onclick may contain #PAGE#, which buildSlider replaces with each link's
                        // 0-based page index.
                        string onClick = "";
                        if (parameter.ContainsKey("onclick"))
                        {
                            onClick = _parentTemplate.ResolveInlines(parameter["onclick"]);
                        }
                        result = buildSlider(baseUrl, current, itemcount, itemsPerPage, linkCount, first, previous, next, last, onClick);

                    }
                }
            }
            return result;
        }
        /// <summary>
        /// onClick must be non-null, because Replace is called on it for every link. baseUrl, the
        /// labels and onClick are inserted into the markup as given, and the page index is appended
        /// directly to the end of baseUrl.
        /// </summary>
        public static string buildSlider(string baseUrl, int current, int itemcount, int itemsPerPage, int linkCount, string first, string previous, string next, string last, string onClick)
        {

            string result = "";

            if (string.IsNullOrEmpty(first))
            {
                first = "&lt;&lt; Erste";
            }
            if (string.IsNullOrEmpty(previous))
            {
                previous = "&lt; Vorherige";
            }
            if (string.IsNullOrEmpty(next))
            {
                next = "Nächste &gt;";
            }
            if (string.IsNullOrEmpty(last))
            {
                last = "Letzte &gt;&gt;";
            }

            // Ceiling division: 65 items at 30 per page give 2 + 1 = 3 pages. With one page or
            // none, the result stays empty.
            int pageCount = (itemcount / itemsPerPage) + (((itemcount % itemsPerPage) > 0) ? 1 : 0);
            if (pageCount > 1)
            {
                // On the first page, first and previous are plain text instead of links.
                if (current > 0)
                {
                    result += "<a href='" + baseUrl + "0' onclick=\"" + onClick.Replace("#PAGE#", "0") + "\">" + first + "</a>&nbsp;";
                    result += "<a href='" + baseUrl + (current - 1).ToString() + "' onclick=\"" + onClick.Replace("#PAGE#", (current - 1).ToString()) + "\">" + previous + "</a>&nbsp;";
                }
                else
                {
                    result += first + "&nbsp;";
                    result += previous + "&nbsp;";
                }
                // The window of numbered links starts linkCount / 2 pages before current, is
                // clamped at 0 and covers at most linkCount pages. With 10 pages, current 5 and
                // linkCount 4: start 3 and end 7, so indices 3–6 are shown as 4–7, with "..."
                // before them (start > 0) and after them (7 < 9).
                int start = current - (linkCount / 2);
                if (start < 0)
                {
                    start = 0;
                }
                int end = start + linkCount;
                if (end > pageCount)
                {
                    end = pageCount;
                }

                if (start > 0)
                {
                    result += "...&nbsp;";
                }
                for (int page = start; page < end; page++)
                {
                    // The current page appears as plain text, not as a link.
                    if (page == current)
                    {
                        result += (page + 1).ToString() + "&nbsp;";
                    }
                    else
                    {
                        result += "<a href='" + baseUrl + page.ToString() + "' onclick=\"" + onClick.Replace("#PAGE#", page.ToString()) + "\">" + (page + 1).ToString() + "</a>&nbsp;";
                    }
                }
                if (end < (pageCount - 1))
                {
                    result += "...&nbsp;";
                }

                // Next and last are links unless current is the final page index, and last links
                // to pageCount - 1. On the final page both appear as plain text.
                if (current < (pageCount - 1))
                {
                    result += "<a href='" + baseUrl + (current + 1).ToString() + "' onclick=\"" + onClick.Replace("#PAGE#", (current + 1).ToString()) + "\">" + next + "</a>&nbsp;";
                    result += "<a href='" + baseUrl + (pageCount - 1).ToString() + "' onclick=\"" + onClick.Replace("#PAGE#", (pageCount - 1).ToString()) + "\">" + last + "</a>";
                }
                else
                {
                    result += next + "&nbsp;";
                    result += last + "&nbsp;";
                }
            }
            return result;
        }
    }
}
