/*
 * Defines two plug-in bases that a Template2 calls to produce output for a named function, each
 * holding a back reference to that template that only code in the same assembly can assign. The
 * translate implementations look up a text by the "key" parameter and format it with up to three
 * optional arguments.
 */
using System;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    public abstract class TemplateFunction
    {
        protected Template2 _parentTemplate;
        internal Template2 ParentTemplate { get { return _parentTemplate; } set { _parentTemplate=value; } }
        public abstract object Resolve(string subFunction, Dictionary<string, string> parameter);
    }

    public abstract class BlockTemplateFunction
    {
        protected Template2 _parentTemplate;
        internal Template2 ParentTemplate { get { return _parentTemplate; } set { _parentTemplate = value; } }
        public abstract string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content);
    }

    public class TranslateTemplateFunction : TemplateFunction
    {
        /// <summary>
        /// Returns an empty string when "key" is absent. Otherwise the key is passed through
        /// ResolveInlines and then GetLL on the parent template, so ParentTemplate must be set
        /// before calling.
        /// </summary>
        public override object Resolve(string subFunction, Dictionary<string, string> parameter)
        {
            string returnValue = "";
            if (parameter.ContainsKey("key"))
            {
                returnValue = this._parentTemplate.GetLL(this._parentTemplate.ResolveInlines(parameter["key"]));
                // Arguments are added in the order param0, param1, param2 but only when present,
                // so with only param1 given its value fills {0}.
                List<object> param = new List<object>();
                if (parameter.ContainsKey("param0"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param0"]));
                }
                if (parameter.ContainsKey("param1"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param1"]));
                }
                if (parameter.ContainsKey("param2"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param2"]));
                }

                // With no arguments the text is returned unformatted, so braces in it stay as
                // written; with arguments, a placeholder index beyond the list makes String.Format
                // throw FormatException.
                if (param.Count > 0)
                {
                    returnValue = String.Format(returnValue, param.ToArray());
                }
            }
            return returnValue;
        }
    }

    public class TranslateBlockTemplateFunction : BlockTemplateFunction
    {
        /// <summary>
        /// Same lookup, argument order and formatting as TranslateTemplateFunction, returning the
        /// text as a string.
        /// </summary>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            string returnValue = "";
            if (parameter.ContainsKey("key"))
            {
                returnValue = this._parentTemplate.GetLL(this._parentTemplate.ResolveInlines(parameter["key"]));
                List<object> param = new List<object>();
                if (parameter.ContainsKey("param0"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param0"]));
                }
                if (parameter.ContainsKey("param1"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param1"]));
                }
                if (parameter.ContainsKey("param2"))
                {
                    param.Add(this._parentTemplate.ResolveInlines(parameter["param2"]));
                }

                if (param.Count > 0)
                {
                    returnValue = String.Format(returnValue, param.ToArray());
                }
            }
            return returnValue;
        }
    }
}
