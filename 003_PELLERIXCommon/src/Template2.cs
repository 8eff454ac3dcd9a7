/*
 * Renders text templates in two layers. Render walks the content for <f:name ...>...</f:name> and
 * self-closing <f:name .../> tags and hands each tag to a registered block function. All text
 * between tags goes through ResolveInlines, which replaces {path} and {f:name(...)} expressions
 * with assigned values or inline function results. Values are stored with Assign and read by
 * dotted paths with optional [index] parts through reflection. A block's inner text becomes a
 * child Template2 built on this one, which reuses the same dictionary instances, so values,
 * handler and functions must be set before calling Render.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

namespace PELLERIX.Common
{
    public class Template2
    {
        /// <summary>
        /// Language code passed to the language handler by GetLL. A child template copies the
        /// base's value at construction, so a later change on either side is not seen by the other.
        /// </summary>
        private string _currentLang = "en";
        private string _content;
        /// <summary>
        /// Named values read by ResolveValue. A child template holds the same dictionary instance,
        /// so Assign on a child is visible to its base and to every sibling block.
        /// </summary>
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Inline functions, looked up by the name before the '.' in {f:name.sub(...)}. Each entry
        /// is one instance shared by all templates using this dictionary.
        /// </summary>
        private Dictionary<string, TemplateFunction> _functions = new Dictionary<string,TemplateFunction>();
        /// <summary>
        /// Block functions keyed by the name in &lt;f:name.sub ...&gt;, shared with child templates
        /// in the same way as the inline functions.
        /// </summary>
        private Dictionary<string, BlockTemplateFunction> _blockFunctions = new Dictionary<string, BlockTemplateFunction>();
        private ILanguageHandler _languageHandler;

        public delegate string ResolveTemplateNameHandler(string name);
        /// <summary>
        /// Handlers behind ResolveTemplateName. A child adds its base's ResolveTemplateName here,
        /// so a child without handlers of its own asks its base chain.
        /// </summary>
        private ResolveTemplateNameHandler _onResolveTemplate;

        /// <summary>
        /// With a base template, the child reuses the base's dictionaries and handler instead of
        /// registering default functions, so functions added to either one later are seen by both.
        /// </summary>
        public Template2(string content, Template2 baseTemplate = null)
        {
            _content = content;
            if (baseTemplate != null)
            {
                this._values = baseTemplate._values;
                this._languageHandler = baseTemplate._languageHandler;
                this.CurrentLanguage = baseTemplate.CurrentLanguage;
                this.OnResolveTemplate += baseTemplate.ResolveTemplateName;
                this._functions = baseTemplate._functions;
                this._blockFunctions = baseTemplate._blockFunctions;
            }
            else
            {
                InitDefaultFunctions();
            }
        }

        /// <summary>
        /// Reads the whole stream, decodes it as UTF-8 and closes the stream; a base template is
        /// handled exactly as in the string constructor.
        /// </summary>
        public Template2(Stream file, Template2 baseTemplate = null)
        {
            byte[] buffer = file.ReadToEndAsBytes();
            // Skips a leading UTF-8 byte order mark EF BB BF so it does not appear as a character
            // at the start of the content; the check runs only when the buffer has more than three
            // bytes.
            if (buffer.Length > 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
            {
                _content = System.Text.Encoding.UTF8.GetString(buffer, 3, buffer.Length - 3);
            }
            else
            {
                _content = System.Text.Encoding.UTF8.GetString(buffer);
            }
            file.Close();
            if (baseTemplate != null)
            {
                this._values = baseTemplate._values;
                this._languageHandler = baseTemplate._languageHandler;
                this.CurrentLanguage = baseTemplate.CurrentLanguage;
                this.OnResolveTemplate += baseTemplate.ResolveTemplateName;
                this._functions = baseTemplate._functions;
                this._blockFunctions = baseTemplate._blockFunctions;
            }
            else
            {
                InitDefaultFunctions();
            }
        }

        /// <summary>
        /// 'text', 'translate', 'if', 'format' and 'slider' are registered both as inline and as
        /// block functions, each in its own dictionary. The same name can therefore mean different
        /// classes in {f:...} and in &lt;f:...&gt;.
        /// </summary>
        private void InitDefaultFunctions()
        {
            _functions["translate"] = new TranslateTemplateFunction();
            _functions["text"] = new TextTemplateFunction();
            _functions["if"] = new IfTemplateFunction();
            _functions["format"] = new FormatTemplateFunction();
            _functions["slider"] = new SliderTemplateFunction();

            _blockFunctions["render"] = new RenderTemplateFunction();
            _blockFunctions["translate"] = new TranslateBlockTemplateFunction();
            _blockFunctions["text"] = new TextBlockTemplateFunction();
            _blockFunctions["for"] = new ForeachTemplateFunction();
            _blockFunctions["ifor"] = new ForTemplateFunction();
            _blockFunctions["if"] = new IfBlockTemplateFunction();
            _blockFunctions["format"] = new FormatBlockTemplateFunction();
            _blockFunctions["slider"] = new SliderBlockTemplateFunction();
            _blockFunctions["smallslider"] = new SmallSliderBlockTemplateFunction();
        }

        public string Content
        {
            get { return _content; }
        }

        public string CurrentLanguage
        {
            get { return _currentLang; }
            set { _currentLang = value; }
        }

        /// <summary>
        /// A null value removes the key instead of storing null, so a later {key} resolves to null
        /// and renders as an empty string.
        /// </summary>
        public void Assign(string key, object value)
        {
            if (value != null)
            {
                _values[key] = value;
            }
            else
            {
                if (_values.ContainsKey(key))
                {
                    _values.Remove(key);
                }
            }
        }

        public void SetLanguageHandler(ILanguageHandler handler)
        {
            _languageHandler = handler;
        }

        /// <summary>
        /// Adds or replaces an inline function. Because the dictionaries are shared, the change
        /// reaches the base and every child template.
        /// </summary>
        public void AddInlineFunction(string name, TemplateFunction func)
        {
            _functions[name] = func;
        }

        /// <summary>
        /// Adds or replaces a block function, with the same sharing as AddInlineFunction.
        /// </summary>
        public void AddBlockFunction(string name, BlockTemplateFunction func)
        {
            _blockFunctions[name] = func;
        }

        public event ResolveTemplateNameHandler OnResolveTemplate
        {
            add { _onResolveTemplate += value; }
            remove { _onResolveTemplate -= value; }
        }        

        /// <summary>
        /// Invokes every attached handler; with several, the delegate call returns the result of
        /// the last one. Without handlers the name resolves to an empty string.
        /// </summary>
        internal string ResolveTemplateName(string name)
        {
            if (_onResolveTemplate != null)
            {
                return _onResolveTemplate(name);
            }
            return "";
        }

        /// <summary>
        /// Returns null for an unknown name; Render then skips the tag and emits nothing for it.
        /// </summary>
        internal BlockTemplateFunction GetBlockFunction(string key)
        {
            if(_blockFunctions.ContainsKey(key))
            {
                return _blockFunctions[key];
            }
            return null;
        }

        /// <summary>
        /// Reads one path segment from val: the member is looked up first as a runtime property,
        /// then as a field, and an optional [lookup] suffix then indexes the result. A missing
        /// member gives null. Any exception, including one from a null val, is written to Trace and
        /// also gives null.
        /// </summary>
        private object GetSubValue(object val, string name)
        {

            try
            {
                string _keyname = name;
                string _lookup = null;
                // Splits a trailing index, e.g. 'Items[2]': IndexOf('[') is 5 and Length is 8, so
                // the lookup is Substring(6, 1) = '2' and the member name is 'Items'.
                if (_keyname.Contains("[") && _keyname.EndsWith("]"))
                {
                    _lookup = _keyname.Substring(_keyname.IndexOf("[")+1, _keyname.Length-_keyname.IndexOf("[")-2);
                    _keyname = _keyname.Substring(0, _keyname.IndexOf("["));
                }
                

                var pi = val.GetType().GetRuntimeProperty(_keyname);

                if (pi != null)
                {
                    val = pi.GetValue(val);
                }
                else
                {
                    var fi = val.GetType().GetRuntimeField(_keyname);
                    if (fi != null)
                    {
                        val = fi.GetValue(val);
                    }
                    else
                    {
                        return null;
                    }
                }

                // Lists are indexed only by an int. Dictionaries are indexed by the text converted
                // to their first generic key type: int, long or string. When the text does not
                // parse, or the key type is another one, val stays the whole collection.
                if (val != null && _lookup != null)
                {
                    if (val is System.Collections.IList)
                    {
                        var list = val as System.Collections.IList;
                        int _p = 0;
                        if (int.TryParse(_lookup, out _p))
                        {
                            val = list[_p];
                        }
                    }
                    else if (val is System.Collections.IDictionary)
                    {
                        var d = val as System.Collections.IDictionary;
                        var keyType = val.GetType().GenericTypeArguments[0];
                        if (keyType == typeof(int))
                        {
                            int _p = 0;
                            if (int.TryParse(_lookup, out _p))
                            {
                                val = d[_p];
                            }
                        }
                        else if (keyType == typeof(long))
                        {
                            long _p = 0;
                            if (long.TryParse(_lookup, out _p))
                            {
                                val = d[_p];
                            }
                        }
                        else if (keyType == typeof(string))
                        {
                            val = d[_lookup];
                        }
                    }
                }

                return val;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetSubValue(" + name + ") => " + ex.Message + "\r\n" + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Without a handler the key itself is returned, so untranslated text still shows.
        /// </summary>
        internal string GetLL(string key)
        {
            if (_languageHandler != null)
            {
                return _languageHandler.GetLL(_currentLang, key);
            }
            return key;
        }

        /// <summary>
        /// Resolves a path such as 'order.Items[0].Name'. The first segment, with an optional
        /// [index], is taken from the assigned values, and each later segment is read from the
        /// previous result by GetSubValue. An unknown root name, or a null anywhere along the way,
        /// gives null.
        /// </summary>
        private object ResolveValue(string path)
        {
            object val = null;
            string[] arr = path.Split('.');
            if (arr.Length > 0)
            {
                string _keyname = arr[0];
                string _lookup = null;
                // Same [index] split as in GetSubValue, applied to the root name.
                if (_keyname.Contains("[") && _keyname.EndsWith("]"))
                {
                    _lookup = _keyname.Substring(_keyname.IndexOf("[")+1, _keyname.Length-_keyname.IndexOf("[")-2);
                    _keyname = _keyname.Substring(0, _keyname.IndexOf("["));
                }

                if (_values.ContainsKey(_keyname))
                {
                    val = _values[_keyname];
                    if (_lookup != null)
                    {
                        if (val is System.Collections.IList)
                        {
                            var list = val as System.Collections.IList;
                            int _p = 0;
                            if(int.TryParse(_lookup, out _p))
                            {
                                val = list[_p];
                            }
                        }
                        else if (val is System.Collections.IDictionary)
                        {
                            var d = val as System.Collections.IDictionary;
                            var keyType = val.GetType().GenericTypeArguments[0];
                            if (keyType == typeof(int))
                            {
                                int _p = 0;
                                if (int.TryParse(_lookup, out _p))
                                {
                                    val = d[_p];
                                }
                            }
                            else if (keyType == typeof(long))
                            {
                                long _p = 0;
                                if (long.TryParse(_lookup, out _p))
                                {
                                    val = d[_p];
                                }
                            }
                            else if (keyType == typeof(string))
                            {
                                val = d[_lookup];
                            }
                        }
                        
                    }

                    // Stops at the first null, so GetSubValue is not asked to read from null.
                    for (int i = 1; i < arr.Length; i++)
                    {
                        val = GetSubValue(val, arr[i]);
                        if (val == null)
                        {
                            break;
                        }
                    }
                }
            }
            return val;
        }


        /// <summary>
        /// Expects content to begin with '{' and returns the text inside the matching '}', counting
        /// nested braces: '{a{b}c}d' gives 'a{b}c'. Returns null when the braces never balance.
        /// </summary>
        public string ReadInlineFunction(string content)
        {
            // A brace followed by whitespace is not treated as an expression, which leaves text
            // such as '{ color: red }' untouched; this check applies only when content has at
            // least three characters.
            if (content.Length > 2)
            {                
                if (content[1] == ' ' || content[1] == '\t' || content[1] == '\r' || content[1] == '\n')
                {
                    return null;
                }
            }

            int _counter = 0;
            for (int i = 0; i < content.Length; i++)
            {
                if (content[i] == '{')
                {
                    _counter++;
                }
                else if (content[i] == '}')
                {
                    _counter--;
                    if (_counter == 0)
                    {
                        return content.Substring(1, i-1);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Handles 'f:name.sub(p1:'v1', p2:'v2')': the text between 'f:' and the first '(' is split
        /// at '.' into function and sub-function. The arguments are read as name:'value' pairs and
        /// passed raw, leaving any {...} inside them for the function to resolve. A single quote
        /// always ends a value. An unknown name, or no '(', gives null.
        /// </summary>
        private object ResolveFunction(string inline)
        {
            object value = null;
            if (inline.IndexOf('(') > 0)
            {
                string func = inline.Substring(2, inline.IndexOf('(') - 2).Trim();

                string sub = null;
                if (func.Contains('.'))
                {
                    var parts = func.Split('.');
                    func = parts[0];
                    sub = parts[1];
                }

                if (_functions.ContainsKey(func))
                {
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    var buffer = inline.Substring(inline.IndexOf('(') + 1);

                    // Parser states: 0 reads a name up to ':', 1 reads a single-quoted value, and
                    // 2 waits for ',' (store the pair, start the next) or ')' (store the last
                    // pair; state 99 then ignores the rest). Example: "value:'ab', format:'F2')"
                    // gives value=ab and format=F2.
                    int state = 0;
                    int start = 0;
                    string name = "";
                    string val = "";
                    bool instring = false;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        switch (state)
                        {
                            case 0:
                                if (buffer[i] == ':')
                                {
                                    name = buffer.Substring(start, i - start).Trim();
                                    start = i + 1;
                                    state = 1;
                                }
                                break;
                            case 1:
                                if(buffer[i] == '\'')
                                {
                                    if (!instring)
                                    {
                                        instring = true;
                                        start = i + 1;
                                    }
                                    else 
                                    {
                                        instring = false;
                                        val = buffer.Substring(start, i-start);
                                        state = 2;
                                    }
                                }
                                break;
                            case 2:
                                if (buffer[i] == ',')
                                {
                                    parameter[name] = val;
                                    name = "";
                                    val = "";
                                    state = 0;
                                    start = i + 1;
                                }
                                else if (buffer[i] == ')')
                                {
                                    if(name != "")
                                        parameter[name] = val;
                                    state = 99;
                                }
                                break;
                        }
                    }

                    // The function instance is shared by every template using this dictionary, so
                    // its parent is set right before each Resolve.
                    _functions[func].ParentTemplate = this;
                    value = _functions[func].Resolve(sub, parameter);                    
                }
            }
            return value;
        }

        /// <summary>
        /// The 'f:' prefix marks a function call; anything else is a value path.
        /// </summary>
        public object ResolveInline(string inline)
        {
            object value = null;

            if (inline.StartsWith("f:"))
            {
                value = ResolveFunction(inline);
            }
            else
            {
                value = ResolveValue(inline);
            }
            return value;
        }

        /// <summary>
        /// Replaces each '{...}' expression with its value's ToString(), a null value becoming an
        /// empty string, so '{missing}' disappears. Scanning resumes after the inserted text, so
        /// that text is never resolved again. A '{' that is not an expression (followed by
        /// whitespace, or never closed) is kept, and the search moves on by one character.
        /// </summary>
        public string ResolveInlines(string content)
        {
            string _content = content;

            int _pos = 0;            
            while (_pos < _content.Length && _pos > -1)
            {
                int start = _content.IndexOf('{', _pos);
                if (start > -1)
                {
                    var buffer = ReadInlineFunction(_content.Substring(start));
                    if (buffer != null)
                    {
                        var value = ResolveInline(buffer);
                        string _vs = "";
                        if (value != null)
                        {
                            _vs = value.ToString();
                        }
                        if (_vs != null)
                        {
                            // buffer excludes the two braces, hence the +2.
                            _content = _content.Remove(start, buffer.Length + 2);
                            _content = _content.Insert(start, _vs);
                            _pos = start + _vs.Length;
                        }
                        else
                        {
                            _pos = start + 1;
                        }
                    }
                    else
                    {
                        _pos = start + 1;
                    }
                }
                else
                {
                    _pos = -1;
                }
            }
            return _content;
        }

        /// <summary>
        /// Alternates between plain text and &lt;f:...&gt; tags. Text before a tag goes through
        /// ResolveInlines and is appended to the output, and the tag is handed to its block
        /// function. The consumed part is then cut off the front of _content, so every round
        /// searches from index 0. Text after the last tag is resolved in the same way.
        /// </summary>
        public string Render()
        {
            string output = "";            
            string _content = this._content;

            int _pos = 0;            
            while (_pos < _content.Length && _pos > -1)
            {
                int start = _content.IndexOf("<f:", _pos);                
                if (start > -1)
                {
                    if (start > 0)
                    {
                        output += ResolveInlines(_content.Substring(0, start));
                        _content = _content.Substring(start);
                        start = 0;
                        _pos = 0;
                    }               

                    // The opening tag ends at the first '>' outside double quotes, so an attribute
                    // such as test="a>b" does not end it.
                    int fstop = start;
                    bool instring = false;
                    for (int i = start; i < _content.Length; i++)
                    {
                        if (_content[i] == '"')
                        {
                            instring = !instring;
                        }

                        if (!instring && _content[i] == '>')
                        {
                            fstop = i;
                            break;
                        }
                    }

                    // func is the tag text up to the first space, without a trailing '/': '<f:for'
                    // for '<f:for items="{list}">'. It is also the pattern used to find nested
                    // tags with the same name.
                    var func = _content.Substring(0, fstop);
                    if (func.Contains(' '))
                    {
                        func = func.Substring(0, func.IndexOf(' '));
                    }
                    if (func.Last() == '/')
                    {
                        func = func.Substring(0, func.Length - 1);
                    }

                    
                    // Self-closing tag: '<f:text.upper value="x"/>' gives function 'text' and
                    // sub-function 'upper', reads attributes from the first space to the '>', and
                    // passes no inner template.
                    if (_content[fstop - 1] == '/')
                    {
                        var funcName = _content.Substring(3, _content.IndexOf(' ') - 3).Trim();
                        string subName = funcName;
                        string outputFunction = null;
                        if (funcName.Contains("."))
                        {
                            var parts = funcName.Split('.');
                            subName = parts[0];
                            outputFunction = parts[1];
                        }

                        var f = GetBlockFunction(subName);
                        if (f != null)
                        {
                            f.ParentTemplate = this;                                
                            output += f.Resolve(outputFunction, ReadFunctionParameter(_content.Substring(_content.IndexOf(' '), fstop - (funcName.Length + 3))), null);                            
                        }
                        
                        _content = _content.Substring(fstop + 1);
                        start = 0;
                        _pos = 0;

                    }
                    else
                    {
                        // Finds the matching end tag by counting, starting at 1 for this tag. Each
                        // further opening tag with the same name adds one, and each end tag
                        // subtracts one. An opening tag counts only when followed by '>' or
                        // whitespace, so '<f:for' does not match '<f:format'.
                        string endFunc = "</" + func.Substring(1).Trim() + ">";
                        
                        int _loops = 1;
                        for(int i = fstop; i < _content.Length; i++)
                        {
                            if (i + endFunc.Length <= _content.Length && _content.Substring(i, endFunc.Length) == endFunc)
                            {
                                _loops--;
                                
                            }
                            else if (i + func.Length < _content.Length && _content.Substring(i, func.Length) == func && (_content[i + func.Length] == '>' || char.IsWhiteSpace(_content[i + func.Length])))
                            {
                                _loops++;
                            }

                            if (_loops == 0)
                            {
                                // The inner text between the opening '>' and the end tag becomes a
                                // child template sharing this one's values and functions; the
                                // block function decides whether and how often to render it.
                                var subblock = new Template2(_content.Substring(fstop+1, i - (fstop+1)), this);
                                var funcName = func.Substring(3).Trim();
                                string subName = funcName;
                                string outputFunction = null;
                                if (funcName.Contains("."))
                                {
                                    var parts = funcName.Split('.');
                                    subName = parts[0];
                                    outputFunction = parts[1];
                                }

                                var f = GetBlockFunction(subName);
                                if (f != null)
                                {
                                    f.ParentTemplate = this;                                
                                    output += f.Resolve(outputFunction, ReadFunctionParameter(_content.Substring(func.Length, fstop - func.Length)), subblock);                            
                                }

                                // Skips the end tag, whose length is func.Length + 2: '<f:for' is
                                // 6 characters and '</f:for>' is 8.
                                _content = _content.Substring(i + func.Length + 2);
                                start = 0;
                                _pos = 0;
                                break;                                
                            }
                        }

                        // With no matching end tag, the opening tag text before its '>' is
                        // dropped, and scanning continues from that '>' on as plain text.
                        if (_loops != 0)
                        {
                            _content = _content.Substring(fstop);
                            start = 0;
                            _pos = 0;
                        }
                    }
                }
                else
                {
                    _pos = -1;
                }
            }

            if (_content.Length > 0)
            {
                output += ResolveInlines(_content);
            }
            
            return output;
        }

        /// <summary>
        /// Parses attributes such as 'items="{list}" var="x"' into items={list} and var=x; the
        /// values stay unresolved. A quote preceded by a backslash does not end a value, and the
        /// backslash stays in the value. A repeated name keeps its last value.
        /// </summary>
        private Dictionary<string, string> ReadFunctionParameter(string p)
        {
            Dictionary<string, string> parameter = new Dictionary<string, string>();
            p = p.Trim();

            int state = 0;
            int start = 0;
            string name = "";
            string val = "";
            bool instring = false;
            for (int i = 0; i < p.Length; i++)
            {
                switch (state)
                {
                    case 0:
                        if (p[i] == '=')
                        {
                            name = p.Substring(start, i - start).Trim();
                            start = i + 1;
                            state = 1;
                        }
                        break;
                    case 1:
                        if (p[i] == '"')
                        {
                            if (!instring)
                            {
                                instring = true;
                                start = i + 1;
                            }
                            else if (p[i - 1] != '\\')
                            {
                                instring = false;
                                val = p.Substring(start, i - start);
                                parameter[name] = val;
                                state = 0;
                                start = i + 1;
                            }
                        }
                        break;                    
                }
            }
            return parameter;
        }
    }
}
