/*
 * Inline counterpart of the text block function: {f:text.sub(value:'...')} resolves any {...} in
 * the value parameter against the calling template and then applies the same transforms. Without a
 * value parameter the result is an empty string. An unknown or missing sub-function returns the
 * resolved value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PELLERIX.Common
{
    public class TextTemplateFunction : TemplateFunction
    {
        public TextTemplateFunction()
        {
        }

        public override object Resolve(string subFunction, Dictionary<string, string> parameter)
        {
            string output = "";
            if (parameter.ContainsKey("value"))
            {
                output = _parentTemplate.ResolveInlines(parameter["value"]);
                switch (subFunction)
                {
                    case "upper":
                        output = output.ToUpper();
                        break;
                    case "lower":
                        output = output.ToLower();
                        break;
                    case "trim":
                        output = output.Trim();
                        break;
                    case "ltrim":
                        output = output.TrimStart();
                        break;
                    case "rtrim":
                        output = output.TrimEnd();
                        break;
                    case "substring":
                        // output is already resolved, so this second pass changes only inserted
                        // text that itself contains '{...}'. A missing length stays -1 and takes
                        // the rest of the string. An unparsable startindex or length becomes 0.
                        var s = _parentTemplate.ResolveInlines(output);
                        int start = 0;
                        int len = -1;
                        if (parameter.ContainsKey("startindex"))
                        {
                            int.TryParse(_parentTemplate.ResolveInlines(parameter["startindex"]), out start);
                        }
                        if (parameter.ContainsKey("length"))
                        {
                            int.TryParse(_parentTemplate.ResolveInlines(parameter["length"]), out len);
                        }
                        if (len < 0)
                        {
                            output = s.Substring(start);
                        }
                        else
                        {
                            output = s.Substring(start, len);
                        }
                        break;
                    case "number":
                        {
                            
                            double n = 0;
                            // Uses the raw parameter so that a value of exactly one '{...}'
                            // expression keeps its numeric type instead of going through text. For
                            // example, value:'{price}' holding the double 3.5 with format:'F2'
                            // gives '3.50' where '.' is the decimal separator.
                            string val = parameter["value"];
                            if(val.StartsWith("{") && val.EndsWith("}"))
                            {
                                var o = _parentTemplate.ResolveInline(_parentTemplate.ReadInlineFunction(val));
                                if(o != null)
                                {
                                    if (o is float) n = (float)o;                                    
                                    else if (o is double) n = (double)o;
                                    else if (o is int) n = (int)o;
                                    else if (o is uint) n = (uint)o;
                                    else if (o is short) n = (short)o;
                                    else if (o is ushort) n = (ushort)o;
                                    else if (o is long) n = (long)o;
                                    else if (o is ulong) n = (ulong)o;
                                }
                            }
                            else
                            {
                                // Otherwise the already resolved text is parsed with invariant
                                // culture; a failed parse leaves n at 0.
                                double.TryParse(output, System.Globalization.NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out n);
                            }

                            string format = "F";
                            if (parameter.ContainsKey("format"))
                            {
                                format = _parentTemplate.ResolveInlines(parameter["format"]);
                            }
                            output = n.ToString(format);
                            break;
                        }
                    case "linebreak":
                        {
                            // Splits the already resolved value; '\r\n' comes first so it counts
                            // as one break.
                            var lines = output.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                            output = string.Join("<br />", lines);
                            break;
                        }
                }
            }
            return output;
        }
    }
}
