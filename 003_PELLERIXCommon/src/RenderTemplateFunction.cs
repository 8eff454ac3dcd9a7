using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Built in handling for render-function-templates
    /// </summary>
    public class RenderTemplateFunction : BlockTemplateFunction
    {
        public RenderTemplateFunction()
        {
        }

        /// <summary>
        /// Handling for leaving or creating a template-subbranch
        /// </summary>
        /// <param name="subFunction">In Templates use {f:render(template:name)}, here you could only use f: instead of f.something: otherwise subFunction would have the value something</param>
        /// <param name="parameter">All parameter-tags are inside this dictionary i.e. template=name becomes a entry "template": "name"</param>
        /// <param name="content">All input between the template-calls i.e. all data inside {f:render(template:name)}...{/f:render}</param>
        /// <returns>Returns the processed template-subbranch or an empty string if no template is given</returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string result = "";

            // Without a template parameter the result is an empty string.
            if (parameter.ContainsKey("template"))
            {
                string templateContent = _parentTemplate.ResolveInlines(parameter["template"]);

                string filePath = _parentTemplate.ResolveTemplateName(templateContent);

                // The item is read as an inline expression and resolved to an object. It is
                // assigned under itemname, which defaults to "item", only when an item parameter
                // is given.
                string item = (parameter.ContainsKey("item")) ? _parentTemplate.ReadInlineFunction(parameter["item"]) : null;
                string itemName = (parameter.ContainsKey("itemname")) ? parameter["itemname"] : "item";

                object inline = (item != null) ? _parentTemplate.ResolveInline(item) : null;

                // The sub-template is parented to the calling template, so it can resolve values
                // from that template.
                Template2 template = new Template2(filePath, _parentTemplate);

                if (item != null)
                    template.Assign(itemName, inline);

                result += template.Render();
            }


            return result;
        }
    }
}
