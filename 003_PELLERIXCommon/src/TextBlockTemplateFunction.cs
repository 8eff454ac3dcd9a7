/*
 * Block function for <f:text.sub ...>...</f:text> that transforms the block's inner template
 * according to the sub-function. It can change case, trim, take a substring, format a number, or
 * turn line breaks into '<br />'. Most sub-functions render the content. Substring resolves only
 * {...} expressions in the raw text, and number reads the raw text, so block tags inside those two
 * are not processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PELLERIX.Common
{
    public class TextBlockTemplateFunction : BlockTemplateFunction
    {
        public TextBlockTemplateFunction()
        {
        }

        /// <summary>
        /// An unknown or missing sub-function renders the content unchanged.
        /// </summary>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string val = "";
            switch (subFunction)
            {
                // ToUpper and ToLower without arguments follow the current culture.
                case "upper":
                    val = content.Render().ToUpper();
                    break;
                case "lower":
                    val = content.Render().ToLower();
                    break;
                case "trim":
                    val = content.Render().Trim();
                    break;
                case "ltrim":
                    val = content.Render().TrimStart();
                    break;
                case "rtrim":
                    val = content.Render().TrimEnd();
                    break;
                case "substring":
                    // startindex and length may themselves hold {...}. A missing length stays -1
                    // and takes the rest of the string, so startindex 2 on 'abcdef' gives 'cdef'.
                    // An unparsable value sets 0, which for length gives an empty string.
                    var s = _parentTemplate.ResolveInlines(content.Content);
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
                        val = s.Substring(start);
                    }
                    else
                    {
                        val = s.Substring(start, len);
                    }
                    break;
                case "number":
                    {
                        double n = 0;
                        // Only content that is exactly one '{...}' expression is resolved to an
                        // object. Numeric primitives are widened to double, and any other type
                        // leaves 0. Other text is parsed with invariant culture, so '1,234.5'
                        // becomes 1234.5, and a failed parse gives 0.
                        if (content.Content.StartsWith("{") && content.Content.EndsWith("}"))
                        {
                            var o = _parentTemplate.ResolveInline(_parentTemplate.ReadInlineFunction(content.Content));
                            if (o != null)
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
                            double.TryParse(content.Content, System.Globalization.NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out n);
                        }
                        
                        // The default 'F' is fixed-point with the current culture's default digit
                        // count; the format parameter may hold {...}.
                        string format = "F";
                        if (parameter.ContainsKey("format"))
                        {
                            format = _parentTemplate.ResolveInlines(parameter["format"]);
                        }
                        val = n.ToString(format);
                        break;
                    }
                case "linebreak":
                    {
                        val = content.Render();
                        // '\r\n' is listed first so a Windows line ending counts as one break:
                        // 'a\r\nb' becomes 'a<br />b'.
                        var lines = val.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                        val = string.Join("<br />", lines);
                        break;
                    }
                default:
                    val = content.Render();
                    break;
            }

            
            return val;
        }
    }
}
