/*
 * Renders a plain row of page links for a block template. When base and a parsable pagecount are
 * given, it emits one link per page index from 0 to pagecount - 1, labelled 1 to pagecount, with
 * #PAGE# in the resolved onclick text replaced by that index. Otherwise, or when pagecount is 0 or
 * negative, it returns an empty string.
 */
using System;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    public class SmallSliderBlockTemplateFunction : BlockTemplateFunction
    {
        public SmallSliderBlockTemplateFunction()
            : base()
        {
        }

        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string result = "";
            if (parameter.ContainsKey("base"))
            {
                string baseUrl = _parentTemplate.ResolveInlines(parameter["base"]);
                int pageCount = 0;
                if (parameter.ContainsKey("pagecount") && int.TryParse(_parentTemplate.ResolveInlines(parameter["pagecount"]), out pageCount))
                {
                    string onClick = "";
                    if (parameter.ContainsKey("onclick"))
                    {
                        onClick = _parentTemplate.ResolveInlines(parameter["onclick"]);
                    }
                    result = "";
                    for (int i = 0; i < pageCount; i++)
                    {
                        // Each link, including the last, is followed by a space.
                        result += "<a href='" + baseUrl + i.ToString() + "' onclick=\"" + onClick.Replace("#PAGE#", i.ToString()) + "\">" + (i+1).ToString() + "</a> ";
                    }
                }
            }
            return result;
        }
    }
}
