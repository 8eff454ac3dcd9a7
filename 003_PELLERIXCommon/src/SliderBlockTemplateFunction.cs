using System;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Built in handling for creating paging/slider
    /// </summary>
    public class SliderBlockTemplateFunction : BlockTemplateFunction
    {
        public SliderBlockTemplateFunction()
        {
        }

        /// <summary>
        /// Handling for creating paging/slider
        /// </summary>
        /// <param name="subFunction">In Templates use {f:render(template:name)}, here you could only use f: instead of f.something: otherwise subFunction would have the value something</param>
        /// <param name="parameter">All parameter-tags are inside this dictionary i.e. template=name becomes a entry "template": "name"</param>
        /// <param name="content">All input between the template-calls i.e. all data inside {f:render(template:name)}...{/f:render}</param>
        /// <returns>Returns the processed template-subbranch</returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string result = "";

            if (parameter.ContainsKey("base"))
            {
                string resolvedBase = _parentTemplate.ResolveInlines(parameter["base"]);

                if (parameter.ContainsKey("current"))
                {
                    // Empty or non-numeric text gives page 0. An unparsable itemcount, by
                    // contrast, silently gives an empty result.
                    int current = 0;
                    int.TryParse(_parentTemplate.ResolveInlines(parameter["current"]), out current);
                    if (parameter.ContainsKey("itemcount"))
                    {
                        int itemCount;
                        // All of base, current and itemcount must be present, otherwise the result
                        // is "".
                        if (int.TryParse(_parentTemplate.ResolveInlines(parameter["itemcount"]), out itemCount))
                        {
                            // The default is 30 items per page, kept when itemsperpage is unparsable.
                            int itemsPerPage = 30;
                            if (parameter.ContainsKey("itemsperpage") && !int.TryParse(_parentTemplate.ResolveInlines(parameter["itemsperpage"]), out itemsPerPage))
                                itemsPerPage = 30;

                            // The default is 4 links, likewise kept when linkcount is unparsable.
                            int linkCount = 4;
                            if (parameter.ContainsKey("linkcount") && !int.TryParse(_parentTemplate.ResolveInlines(parameter["linkcount"]), out linkCount))
                                linkCount = 4;

                            // Labels come from the language handler keys Slider_First,
                            // Slider_Previous, Slider_Next and Slider_Last, and each can be
                            // overridden by its own parameter.
                            string labelf = _parentTemplate.GetLL("Slider_First");
                            if (parameter.ContainsKey("labelfirst"))
                                labelf = _parentTemplate.ResolveInlines(parameter["labelfirst"]);
                            string labelp = _parentTemplate.GetLL("Slider_Previous");
                            if (parameter.ContainsKey("labelprevious"))
                                labelp = _parentTemplate.ResolveInlines(parameter["labelprevious"]);
                            string labeln = _parentTemplate.GetLL("Slider_Next");
                            if (parameter.ContainsKey("labelnext"))
                                labeln = _parentTemplate.ResolveInlines(parameter["labelnext"]);
                            string labell = _parentTemplate.GetLL("Slider_Last");
                            if (parameter.ContainsKey("labellast"))
                                labell = _parentTemplate.ResolveInlines(parameter["labellast"]);

                            // An empty onclick is passed through when the parameter is absent.
                            string onclick = "";
                            if (parameter.ContainsKey("onclick"))
                                onclick = _parentTemplate.ResolveInlines(parameter["onclick"]);

                            result = SliderTemplateFunction.buildSlider(resolvedBase, current, itemCount, itemsPerPage, linkCount, labelf, labelp, labeln, labell, onclick);
                        }
                    }
                }
            }

            return result;
        }
    }
}
