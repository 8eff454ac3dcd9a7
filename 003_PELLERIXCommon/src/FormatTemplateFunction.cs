using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Inline format helper: {f:format.bytes(value:'{size}')}. The value is resolved for
    /// placeholders first; bytes formats it as a size, any other sub-function returns it unchanged.
    /// </summary>
    public class FormatTemplateFunction : TemplateFunction
    {
        public FormatTemplateFunction()
        {
        }

        public override object Resolve(string subFunction, Dictionary<string, string> parameter)
        {
            string output = "";
            // Without a "value" parameter, the result is an empty string.
            if (parameter.ContainsKey("value"))
            {
                output = _parentTemplate.ResolveInlines(parameter["value"]);
                if (subFunction == "bytes")
                {
                    // Text that does not parse as a whole number gives 0, as in the block version.
                    long s = 0;
                    long.TryParse(output, out s);
                    output = Helper.FormatBytes(s);
                }
            }
            return output;
        }
    }
}
