using System;
using System.Collections;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// ForeachTemplateFunction
    /// </summary>
    public class ForeachTemplateFunction : BlockTemplateFunction
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ForeachTemplateFunction() { }

        /// <summary>
        /// Funktion Resolve überschreibt Funktion der Basisklasse
        /// </summary>
        /// <param name="subFunction"></param>
        /// <param name="parameter"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string res = "";
            // A missing "each" or "as", or a value that is not an IList, renders nothing rather
            // than failing.
            if (content != null && parameter.ContainsKey("each") && parameter.ContainsKey("as"))
            {
                string eachName = _parentTemplate.ReadInlineFunction(parameter["each"]);
                string asName = parameter["as"];
                object obj = _parentTemplate.ResolveInline(eachName);

                // This is optional, but if the parameter exist name of variable
                // inside Template function is set by parameter.
                string indexName = parameter.ContainsKey("indexname") ? parameter["indexname"] : null;

                if (obj is IList)
                {
                    int idx = 0;
                    // The same content template is rendered once per element, and assigned
                    // variables stay set after the loop with the last values.
                    foreach (var el in obj as IList)
                    {
                        // The index counts from zero, for example three elements give 0, 1, 2.
                        if (indexName != null)
                            content.Assign(indexName, idx);

                        content.Assign(asName, el);
                        res += content.Render();
                        idx += 1;
                    }
                }
            }

            return res;
        }
    }

    /// <summary>
    /// ForTemplateFunction
    /// </summary>
    public class ForTemplateFunction : BlockTemplateFunction
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ForTemplateFunction() { }

        /// <summary>
        /// Funktion Resolve überschreibt Funktion der Basisklasse
        /// </summary>
        /// <param name="subFunction"></param>
        /// <param name="parameter"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string res = "";
            if (content != null && parameter.ContainsKey("from") && parameter.ContainsKey("to"))
            {
                try
                {
                    string strFrom = _parentTemplate.ReadInlineFunction(parameter["from"]);
                    string strTo = _parentTemplate.ReadInlineFunction(parameter["to"]);
                    object objFrom = _parentTemplate.ResolveInline(strFrom);
                    object objTo = _parentTemplate.ResolveInline(strTo);

                    // This is optional, but if the parameter exist name of variable
                    // inside Template function is set by parameter.
                    string index_name = parameter.ContainsKey("index") ? parameter["index"] : null;

                    // The upper bound is exclusive, for example from 2 to 5 renders three times
                    // with 2, 3, 4; from not below to renders nothing.
                    int min = Convert.ToInt32(objFrom);
                    int max = Convert.ToInt32(objTo);
                    for (int i = min; i < max; i++)
                    {
                        if (index_name != null)
                            content.Assign(index_name, i);
                        res += content.Render();
                    }
                }
                catch (Exception ex)
                {
                    // Conversion and rendering failures are rewrapped with the block text, and the
                    // inner exception is not kept, only its message.
                    throw new TemplateErrorExceptions(_parentTemplate, ex.Message, content.Content);
                }
            }

            return res;
        }
    }

    /// <summary>
    /// FormatBlockTemplateFunction
    /// </summary>
    public class FormatBlockTemplateFunction : BlockTemplateFunction
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public FormatBlockTemplateFunction() { }

        /// <summary>
        /// Funktion Resolve überschreibt Funktion der Basisklasse
        /// </summary>
        /// <param name="subFunction"></param>
        /// <param name="parameter"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string res = "";
            if (subFunction == "bytes")
            {
                long s = 0;
                // Text that does not parse as a whole number gives 0, so the block shows the
                // formatted size of zero bytes instead of failing.
                long.TryParse(content.Render(), out s);
                res = Helper.FormatBytes(s);
            }
            else
                res = content.Render();

            return res;
        }
    }

    /// <summary>
    /// IfTemplateFunction
    /// </summary>
    public class IfTemplateFunction : TemplateFunction
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public IfTemplateFunction() { }

        /// <summary>
        /// Funktion Resolve überschreibt Funktion der Basisklasse
        /// </summary>
        /// <param name="subFunction"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override object Resolve(string subFunction, Dictionary<string, string> parameter)
        {
            object res = null;

            if (parameter.ContainsKey("condition") && parameter.ContainsKey("then"))
            {
                // The condition text is parsed again on every call. Without "else", a false
                // condition returns null.
                if(ConditionTerm.FromString(parameter["condition"]).Eval(_parentTemplate))
                    return _parentTemplate.ResolveInlines(parameter["then"]);
                else if (parameter.ContainsKey("else"))
                    return _parentTemplate.ResolveInlines(parameter["else"]);
            }

            return res;
        }
    }
}
