/*
 * Parses a condition string into a binary tree of ConditionTerm nodes and evaluates that tree
 * against a Template2. FromString breaks the text into tokens: quoted literals, operators and the
 * operand text between them. It splits at the first && or || (or, if there is none, at the first
 * comparison operator) and recurses on each side. Eval walks the tree: && and || nodes evaluate
 * their children, comparison nodes read the Value strings of their two children directly, and leaf
 * nodes test their value for truth. ResolveInline turns operand text into typed values, and the
 * As* helpers coerce the right operand to the numeric, string or bool kind chosen by the left
 * operand's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace PELLERIX.Common
{
    public class ConditionTerm
    {
        /// <summary>
        /// Operators a node can hold; toValue marks a leaf whose Value is tested on its own. As the
        /// first member, toEqual is what a newly constructed node reports until Operation is set.
        /// </summary>
        public enum TermOperation
        {
            toEqual,
            toUnequal,
            toGreater,
            toLeaser,
            toGreaterOrEqual,
            toLeaserOrEqual,
            toAND,
            toOR,
            toValue
        }
        /// <summary>
        /// Operation selects how Eval combines the children. Value is read only on toValue leaves
        /// and on the two children of a comparison node, never on an &amp;&amp; or || node.
        /// </summary>
        public TermOperation Operation { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Children are set only by FromString for conditions that contain an operator; a
        /// single-operand node leaves both null.
        /// </summary>
        public ConditionTerm Left { get; set; }
        public ConditionTerm Right { get; set; }

        /// <summary>
        /// Null stays null, so in the string branch of Eval a null right operand never equals the
        /// non-null left string.
        /// </summary>
        private string AsString(object val)
        {
            return val?.ToString();
        }
        /// <summary>
        /// Coerces a value to Int32 for comparisons. Enums and bool (1/0) are accepted. Wider or
        /// floating types go through C# explicit casts, so fractions truncate toward zero (2.9 → 2,
        /// -2.9 → -2), and in an unchecked context out-of-range integers keep only their low 32
        /// bits. Strings use Int32.TryParse, and a failed parse gives 0; null and unlisted types
        /// also give 0.
        /// </summary>
        private int AsInteger(object val)
        {
            if (val != null)
            {
                Type tVal = Nullable.GetUnderlyingType(val.GetType()) ?? val.GetType();
                if (tVal.IsEnum)
                {
                    return (int)val;
                }
                if (tVal == typeof(bool))
                {
                    return ((bool)val) ? 1 : 0;
                }
                if (tVal == typeof(Int32))
                {
                    return (Int32)val;
                }
                if (tVal == typeof(UInt32))
                {
                    return (Int32)(UInt32)val;
                }
                if (tVal == typeof(Int16))
                {
                    return (Int16)val;
                }
                if (tVal == typeof(UInt16))
                {
                    return (UInt16)val;
                }
                if (tVal == typeof(byte))
                {
                    return (byte)val;
                }
                if (tVal == typeof(sbyte))
                {
                    return (sbyte)val;
                }
                if (tVal == typeof(float))
                {
                    return (int)(float)val;
                }
                if (tVal == typeof(double))
                {
                    return (int)(double)val;
                }
                if (tVal == typeof(Int64))
                {
                    return (int)(Int64)val;
                }
                if (tVal == typeof(UInt64))
                {
                    return (int)(UInt64)val;
                }
                if (val is string)
                {
                    Int32 i32Val = 0;
                    Int32.TryParse(val as string, out i32Val);
                    return i32Val;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same pattern at 64 bits, but with no enum branch, so an enum falls through to 0. A
        /// UInt64 above Int64.MaxValue becomes negative under an unchecked cast, and doubles
        /// truncate toward zero.
        /// </summary>
        private Int64 AsInt64(object val)
        {
            if (val != null)
            {
                Type tVal = Nullable.GetUnderlyingType(val.GetType()) ?? val.GetType();
                if (tVal == typeof(bool))
                {
                    return ((bool)val) ? 1 : 0;
                }
                if (tVal == typeof(Int32))
                {
                    return (Int32)val;
                }
                if (tVal == typeof(UInt32))
                {
                    return (UInt32)val;
                }
                if (tVal == typeof(Int16))
                {
                    return (Int16)val;
                }
                if (tVal == typeof(UInt16))
                {
                    return (UInt16)val;
                }
                if (tVal == typeof(byte))
                {
                    return (byte)val;
                }
                if (tVal == typeof(sbyte))
                {
                    return (sbyte)val;
                }
                if (tVal == typeof(float))
                {
                    return (Int64)(float)val;
                }
                if (tVal == typeof(double))
                {
                    return (Int64)(double)val;
                }
                if (tVal == typeof(Int64))
                {
                    return (Int64)val;
                }
                if (tVal == typeof(UInt64))
                {
                    return (Int64)(UInt64)val;
                }
                if (val is string)
                {
                    Int64 i64Val = 0;
                    Int64.TryParse(val as string, out i64Val);
                    return i64Val;
                }
            }
            return 0;
        }

        /// <summary>
        /// Every numeric kind widens to double. Strings are parsed with the invariant culture and
        /// allow surrounding whitespace, a sign, a decimal point, thousands separators and an
        /// exponent: "1,234.5" → 1234.5, "2e3" → 2000, "abc" → 0. There is no enum branch.
        /// </summary>
        private double AsDouble(object val)
        {
            if (val != null)
            {
                Type tVal = Nullable.GetUnderlyingType(val.GetType()) ?? val.GetType();
                if (tVal == typeof(bool))
                {
                    return ((bool)val) ? 1 : 0;
                }
                if (tVal == typeof(Int32))
                {
                    return (Int32)val;
                }
                if (tVal == typeof(UInt32))
                {
                    return (UInt32)val;
                }
                if (tVal == typeof(Int16))
                {
                    return (Int16)val;
                }
                if (tVal == typeof(UInt16))
                {
                    return (UInt16)val;
                }
                if (tVal == typeof(byte))
                {
                    return (byte)val;
                }
                if (tVal == typeof(sbyte))
                {
                    return (sbyte)val;
                }
                if (tVal == typeof(float))
                {
                    return (float)val;
                }
                if (tVal == typeof(double))
                {
                    return (double)val;
                }
                if (tVal == typeof(Int64))
                {
                    return (Int64)val;
                }
                if (tVal == typeof(UInt64))
                {
                    return (UInt64)val;
                }
                if (val is string)
                {
                    double dblVal = 0;
                    double.TryParse(
                        val as string,
                        NumberStyles.AllowLeadingWhite |
                        NumberStyles.AllowTrailingWhite |
                        NumberStyles.AllowLeadingSign |
                        NumberStyles.AllowDecimalPoint |
                        NumberStyles.AllowThousands |
                        NumberStyles.AllowExponent,
                        NumberFormatInfo.InvariantInfo, out dblVal);
                    return dblVal;
                }
            }
            return 0;
        }

        /// <summary>
        /// Nonzero numbers are true. Strings go through bool.TryParse, which accepts only
        /// true/false in any casing, so "1" or "yes" gives false. Null and unlisted types give
        /// false.
        /// </summary>
        private bool AsBool(object val)
        {
            if (val != null)
            {
                Type tVal = Nullable.GetUnderlyingType(val.GetType()) ?? val.GetType();
                if (tVal == typeof(bool))
                {
                    return (bool)val;
                }
                if (tVal == typeof(Int32))
                {
                    return (Int32)val != 0;
                }
                if (tVal == typeof(UInt32))
                {
                    return (UInt32)val != 0;
                }
                if (tVal == typeof(Int16))
                {
                    return (Int16)val != 0;
                }
                if (tVal == typeof(UInt16))
                {
                    return (UInt16)val != 0;
                }
                if (tVal == typeof(byte))
                {
                    return (byte)val != 0;
                }
                if (tVal == typeof(sbyte))
                {
                    return (sbyte)val != 0;
                }
                if (tVal == typeof(float))
                {
                    return (float)val != 0;
                }
                if (tVal == typeof(double))
                {
                    return (double)val != 0;
                }
                if (tVal == typeof(Int64))
                {
                    return (Int64)val != 0;
                }
                if (tVal == typeof(UInt64))
                {
                    return (Int64)(UInt64)val != 0;
                }
                if (val is string)
                {
                    bool boolVal = false;
                    bool.TryParse(val as string, out boolVal);
                    return boolVal;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns raw operand text into a typed value. The checks run in a fixed order: template
        /// inlines, then quoted literals, then numbers and keywords. Null or empty text is returned
        /// as it is, and Eval treats both as false.
        /// </summary>
        private object ResolveInline(string value, Template2 tmpl)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // A leading brace means the whole value is one inline function, which the template
            // reads and then resolves. A brace further in means text with embedded inlines,
            // resolved whole by ResolveInlines. Braces are checked before quotes, so a quoted
            // value that contains a brace is passed on with its quotes.
            if (value[0] == '{')
            {
                return tmpl.ResolveInline(tmpl.ReadInlineFunction(value));
            }
            else if (value.Contains("{"))
            {
                return tmpl.ResolveInlines(value);
            }
            else if(value[0] == '\'' && value[value.Length - 1] == '\'')
            {
                // Matching single or double quotes mark a string literal. Stripping them keeps
                // text such as '42' or 'true' a string, so the parsing below never sees it.
                return value.Substring(1, value.Length - 2);
            }
            else if(value[0] == '"' && value[value.Length - 1] == '"')
            {
                return value.Substring(1, value.Length - 2);
            }
            else
            {
                // Text with a dot is tried as an invariant-culture double ("2.5" → 2.5). If that
                // fails, as for "a.b", it falls through and is returned as the raw string.
                if (value.Contains("."))
                {
                    double dv = 0;
                    if (double.TryParse(value,
                        NumberStyles.AllowLeadingWhite |
                        NumberStyles.AllowTrailingWhite |
                        NumberStyles.AllowLeadingSign |
                        NumberStyles.AllowDecimalPoint |
                        NumberStyles.AllowThousands |
                        NumberStyles.AllowExponent,
                        NumberFormatInfo.InvariantInfo, out dv))
                    {
                        return dv;
                    }
                }
                else
                {
                    // Without a dot, the lower-case keywords null, true and false are matched
                    // exactly. Then Int64 is tried with the default integer style, then
                    // bool.TryParse, which also accepts other casings such as "True". Text such as
                    // "1,5" matches none of these and comes back as a string.
                    if (value == "null")
                    {
                        return null;
                    }
                    else if (value == "true")
                    {
                        return true;
                    }
                    else if (value == "false")
                    {
                        return false;
                    }
                    else
                    {
                        Int64 iv = 0;
                        if (Int64.TryParse(value, out iv))
                        {
                            return iv;
                        }
                        bool bv = false;
                        if (bool.TryParse(value, out bv))
                        {
                            return bv;
                        }
                    }
                }
            }
            // Anything left unparsed is returned unchanged as a string, so bare words compare as
            // text.
            return value;
        }


        /// <summary>
        /// Returns the truth of this node. Only the left operand's runtime type chooses the
        /// comparison kind, and the right operand is coerced to that kind. Plain integer literals
        /// resolve to Int64 and dotted ones to double, so "3 &gt; 2.5" compares as Int64:
        /// AsInt64(2.5) is 2, so 3 &gt; 2 is true. For the same reason "2 == 2.9" is also true.
        /// </summary>
        public bool Eval(Template2 tmpl)
        {
            switch (Operation)
            {
                // Leaf test: null and empty strings are false, numbers are true when nonzero,
                // bools are themselves, and any other object is true. The bare word 0 resolves to
                // Int64 0 and is false, while the quoted '0' stays a non-empty string and is true.
                case TermOperation.toValue:
                    {
                        object val = ResolveInline(Value, tmpl);
                        if (val != null)
                        {
                            if (val is string)
                            {
                                return !string.IsNullOrEmpty(val as string);
                            }
                            else if (val is Int32)
                            {
                                return (Int32)val != 0;
                            }
                            else if (val is UInt32)
                            {
                                return (UInt32)val != 0;
                            }
                            else if (val is UInt16)
                            {
                                return (UInt16)val != 0;
                            }
                            else if (val is Int16)
                            {
                                return (Int16)val != 0;
                            }
                            else if (val is byte)
                            {
                                return (byte)val != 0;
                            }
                            else if (val is sbyte)
                            {
                                return (sbyte)val != 0;
                            }
                            else if (val is Int64)
                            {
                                return (Int64)val != 0;
                            }
                            else if (val is UInt64)
                            {
                                return (UInt64)val != 0;
                            }
                            else if (val is float)
                            {
                                return (float)val != 0f;
                            }
                            else if (val is double)
                            {
                                return (double)val != 0;
                            }
                            else if (val is bool)
                            {
                                return (bool)val;
                            }
                            return true;
                        }
                        return false;
                    }
                case TermOperation.toAND:
                    // && and || short-circuit, so the right subtree is not evaluated, and its
                    // inlines are not resolved, once the left side decides the result.
                    return Left.Eval(tmpl) && Right.Eval(tmpl);
                case TermOperation.toOR:
                    return Left.Eval(tmpl) || Right.Eval(tmpl);
                // Comparisons read Left.Value and Right.Value rather than calling Eval on the
                // children. "'5' == 5" takes the string branch: AsString(5L) is "5", so the result
                // is true. "true == 1" takes the bool branch: AsBool(1L) is true, so the result is
                // true.
                case TermOperation.toEqual:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        if (lv != null)
                        {
                            Type tLv = Nullable.GetUnderlyingType(lv.GetType()) ?? lv.GetType();
                            if (tLv == typeof(Int32) || tLv == typeof(UInt32) || tLv == typeof(Int16) || tLv == typeof(UInt16) ||
                                tLv == typeof(byte) || tLv == typeof(sbyte) || tLv.IsEnum)
                            {
                                return AsInteger(lv) == AsInteger(rv);
                            }
                            else if (tLv == typeof(float) || tLv == typeof(double))
                            {
                                return AsDouble(lv) == AsDouble(rv);
                            }
                            else if (tLv == typeof(Int64) || tLv == typeof(UInt64))
                            {
                                return AsInt64(lv) == AsInt64(rv);
                            }
                            else if (lv is string)
                            {
                                return AsString(lv) == AsString(rv);
                            }
                            else if (tLv == typeof(bool))
                            {
                                return AsBool(lv) == AsBool(rv);
                            }
                        }
                        // A null left operand, or one of another type, uses object ==, which is
                        // reference equality: null == null is true, and null == anything else is
                        // false.
                        return lv == rv;
                    }
                case TermOperation.toUnequal:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        // Same dispatch as toEqual, but through is-tests on the boxed value; lv is
                        // Enum matches any enum. A null left operand reaches the final reference
                        // comparison, so null != null is false.
                        if (lv is Int32 || lv is UInt32 || lv is Int16 || lv is UInt16 || lv is byte || lv is sbyte || lv is Enum)
                        {
                            return AsInteger(lv) != AsInteger(rv);
                        }
                        else if (lv is float || lv is double)
                        {
                            return AsDouble(lv) != AsDouble(rv);
                        }
                        else if (lv is Int64 || lv is UInt64)
                        {
                            return AsInt64(lv) != AsInt64(rv);
                        }
                        else if (lv is string)
                        {
                            return AsString(lv) != AsString(rv);
                        }
                        else if (lv is bool)
                        {
                            return AsBool(lv) != AsBool(rv);
                        }
                        return lv != rv;
                    }
                case TermOperation.toGreater:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        // Ordering is defined only for a numeric left operand. A string, bool or
                        // null left operand makes the result false whatever the right is, so "'b'
                        // > 'a'" is false.
                        if (lv is Int32 || lv is UInt32 || lv is Int16 || lv is UInt16 || lv is byte || lv is sbyte)
                        {
                            return AsInteger(lv) > AsInteger(rv);
                        }
                        else if (lv is float || lv is double)
                        {
                            return AsDouble(lv) > AsDouble(rv);
                        }
                        else if (lv is Int64 || lv is UInt64)
                        {
                            return AsInt64(lv) > AsInt64(rv);
                        }
                        return false;
                    }
                // Same rule as toGreater. Truncation of the right operand applies here too: "2 <
                // 2.9" takes the Int64 branch, compares 2 < 2, and is false.
                case TermOperation.toLeaser:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        if (lv is Int32 || lv is UInt32 || lv is Int16 || lv is UInt16 || lv is byte || lv is sbyte)
                        {
                            return AsInteger(lv) < AsInteger(rv);
                        }
                        else if (lv is float || lv is double)
                        {
                            return AsDouble(lv) < AsDouble(rv);
                        }
                        else if (lv is Int64 || lv is UInt64)
                        {
                            return AsInt64(lv) < AsInt64(rv);
                        }
                        return false;
                    }
                case TermOperation.toGreaterOrEqual:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        if (lv is Int32 || lv is UInt32 || lv is Int16 || lv is UInt16 || lv is byte || lv is sbyte)
                        {
                            return AsInteger(lv) >= AsInteger(rv);
                        }
                        else if (lv is float || lv is double)
                        {
                            return AsDouble(lv) >= AsDouble(rv);
                        }
                        else if (lv is Int64 || lv is UInt64)
                        {
                            return AsInt64(lv) >= AsInt64(rv);
                        }
                        return false;
                    }
                case TermOperation.toLeaserOrEqual:
                    {
                        object lv = ResolveInline(Left.Value, tmpl);
                        object rv = ResolveInline(Right.Value, tmpl);
                        if (lv is Int32 || lv is UInt32 || lv is Int16 || lv is UInt16 || lv is byte || lv is sbyte)
                        {
                            return AsInteger(lv) <= AsInteger(rv);
                        }
                        else if (lv is float || lv is double)
                        {
                            return AsDouble(lv) <= AsDouble(rv);
                        }
                        else if (lv is Int64 || lv is UInt64)
                        {
                            return AsInt64(lv) <= AsInt64(rv);
                        }
                        return false;
                    }
            }
            // Reached only for an Operation value outside the enum's named members, since every
            // named case returns.
            return false;
        }

        /// <summary>
        /// Maps an operator token to its operation; any other text yields toValue.
        /// </summary>
        static TermOperation OperationFromString(string op)
        {
            switch (op)
            {
                case "<":
                    return TermOperation.toLeaser;
                case ">":
                    return TermOperation.toGreater;
                case ">=":
                    return TermOperation.toGreaterOrEqual;
                case "<=":
                    return TermOperation.toLeaserOrEqual;
                case "==":
                    return TermOperation.toEqual;
                case "!=":
                    return TermOperation.toUnequal;
                case "&&":
                    return TermOperation.toAND;
                case "||":
                    return TermOperation.toOR;
            }
            return TermOperation.toValue;
        }

        /// <summary>
        /// Returns the length of the operator that starts at pos: 2 for ==, !=, &lt;=, &gt;=,
        /// &amp;&amp; or ||, 1 for a lone &lt; or &gt;, and 0 otherwise. Two-character forms are
        /// tried first, so "&lt;=" is not read as "&lt;" followed by "=". A single =, !, &amp; or |
        /// is not an operator and stays in the operand text.
        /// </summary>
        static int checkDelimiter(string str, int pos)
        {
            if (pos < (str.Length - 1))
            {
                string delim2 = str.Substring(pos, 2);
                if (delim2 == "==" || delim2 == "!=" || delim2 == "<=" || delim2 == ">=" || delim2 == "&&" || delim2 == "||")
                {
                    return 2;
                }
            }
            if (str[pos] == '>' || str[pos] == '<')
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns the substring from pos through the bracket that brings the nesting level back to
        /// zero, e.g. "(a(b))x" at 0 → "(a(b))". Returns "" when str[pos] is not the opening char
        /// or when the group never closes. Quotes are not taken into account when counting.
        /// </summary>
        static string readClosure(string str, int pos, char start = '(', char end = ')')
        {
            int level = 0;
            if (str[pos] == start)
            {
                for (int i = pos; i < str.Length; i++)
                {
                    if (str[i] == start)
                    {
                        level++;
                    }
                    else if (str[i] == end)
                    {
                        level--;
                        if (level == 0)
                        {
                            return str.Substring(pos, i - pos + 1);
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the single-quoted literal that starts at pos, quotes included, or "" when
        /// str[pos] is not a single quote. The literal ends at the next single quote, so it cannot
        /// contain one. A closing quote is required.
        /// </summary>
        static string readQuot(string str, int pos)
        {
            if (str[pos] == '\'')
            {
                int pos2 = str.IndexOf('\'', pos + 1);
                return str.Substring(pos, pos2 - pos + 1);
            }
            return "";
        }

        /// <summary>
        /// Builds the tree for cond, which must be non-empty because cond[0] is read. Only
        /// &amp;&amp; and || split the tree at the top, and they have no precedence over each
        /// other. Splitting at the first one groups to the right: "a || b &amp;&amp; c" becomes a
        /// || (b &amp;&amp; c), and "a &amp;&amp; b || c" becomes a &amp;&amp; (b || c).
        /// </summary>
        public static ConditionTerm FromString(string cond)
        {
            ConditionTerm result = new ConditionTerm();
            int actPos = 0;
            // Outer parentheses are removed only when the first one closes at the very end. "(a &&
            // b)" loses them; "(a) && (b)" keeps them, because readClosure there returns just
            // "(a)".
            if (cond[0] == '(' && readClosure(cond, 0) == cond)
            {
                cond = cond.Substring(1, cond.Length - 2);
            }
            List<string> lstCond = new List<string>();
            // Splits cond into tokens: single-quoted literals, operators, and the trimmed text
            // between operators. () and {} groups are skipped whole as part of that text, so
            // operators inside them do not split the outer condition.
            for (int i = 0; i < cond.Length; i++)
            {
                // Quoted literals become tokens of their own, and operators inside the quotes are
                // never seen.
                string term = readQuot(cond, i);
                if (term != "")
                {
                    lstCond.Add(term);
                    i = i + term.Length - 1;
                    actPos = i + 1;
                    continue;
                }
                // A bracket group is skipped without moving actPos, so it stays inside the pending
                // operand text. In "(a && b) || c" the token before || is "(a && b)", which the
                // recursive FromString then unwraps.
                term = readClosure(cond, i, '(', ')');
                if (term != "")
                {
                    i = i + term.Length - 1;
                    continue;
                }
                term = readClosure(cond, i, '{', '}');
                if (term != "")
                {
                    i = i + term.Length - 1;
                    continue;
                }
                int delimLength = checkDelimiter(cond, i);
                if (delimLength > 0)
                {
                    // Text between the previous token and this operator is trimmed and added as an
                    // operand. Whitespace-only gaps, such as one between a quoted literal and an
                    // operator, add nothing.
                    if ((i - actPos) > 0)
                    {
                        term = cond.Substring(actPos, i - actPos);
                        if (term.Trim() != "")
                        {
                            lstCond.Add(term.Trim());
                        }
                    }
                    lstCond.Add(cond.Substring(i, delimLength));
                    i = i + delimLength - 1;
                    actPos = i + 1;
                    continue;
                }
            }
            // The text after the last token is the final operand, trimmed like the others.
            if (actPos < cond.Length && cond.Substring(actPos).Trim() != "")
            {
                lstCond.Add(cond.Substring(actPos).Trim());
            }
            if (lstCond.Count > 0)
            {
                if (lstCond.Count == 1)
                {
                    result.Value = lstCond[0];
                    result.Operation = TermOperation.toValue;
                }
                else
                {
                    int pos = 1; // first part is never an condition since empty conditions are not allowed
                    // In a well-formed list (operand, op, operand, ...) operator tokens sit at odd
                    // indices, so only those are searched for the first && or ||. If none is
                    // found, pos stays 1 and the node splits at the first comparison operator.
                    for (int i = 1; i < lstCond.Count; i = i + 2)
                    {
                        if (lstCond[i] == "&&" || lstCond[i] == "||")
                        {
                            pos = i;
                            break;
                        }
                    }
                    // Tokens are joined back without spaces before recursing, and re-tokenizing
                    // gives the same split: "a == b && c < d" → [a, ==, b, &&, c, <, d], pos 3,
                    // left "a==b", right "c<d". Spaces inside quoted literals and inside a single
                    // operand survive the join.
                    string left = "";
                    for (int i = 0; i < pos; i++)
                    {
                        left += lstCond[i];
                    }
                    string right = "";
                    for (int i = pos + 1; i < lstCond.Count; i++)
                    {
                        right += lstCond[i];
                    }
                    // For a simple comparison such as "a == b", both sides become toValue leaves,
                    // and Eval reads their Value strings directly.
                    result.Left = FromString(left);
                    result.Operation = OperationFromString(lstCond[pos]);
                    result.Right = FromString(right);
                }
            }
            return result;
        }
    }
}
