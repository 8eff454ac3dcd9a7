/*
 * Renders an if block. When a condition parameter is present, the block body is scanned for
 * leading f:then and f:else child tags, whose inner text is cut out with nesting taken into
 * account. The condition is then evaluated against the parent template. A true condition renders
 * the then part, or the whole body when neither part is found; a false one renders the else part;
 * every other case yields an empty string.
 */
using System;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Built in handling for if-function-templates
    /// </summary>
    public class IfBlockTemplateFunction : BlockTemplateFunction
    {
        public IfBlockTemplateFunction()
        {
        }

        /// <summary>
        /// Handling for leaving or creating a template-subbranch
        /// </summary>
        /// <param name="subFunction">In Templates use {f:render(template:name)}, here you could only use f: instead of f.something: otherwise subFunction would have the value something</param>
        /// <param name="parameter">All parameter-tags are inside this dictionary i.e. template=name becomes a entry "template": "name"</param>
        /// <param name="content">All input between the template-calls i.e. all data inside {f:render(template:name)}...{/f:render}</param>
        /// <returns>Returns the processed template-subbranch</returns>
        public override string Resolve(string subFunction, Dictionary<string, string> parameter, Template2 content)
        {
            if (parameter.ContainsKey("condition"))
            {
                // Only this local copy is shortened during the scan; content itself is not changed
                // here.
                string commandString = content.Content;

                // An empty string marks a missing branch; the checks below trim, so
                // whitespace-only or self-closing parts also count as missing.
                string thenContent = "";
                string elseContent = "";

                // Scans for leading f:then and f:else child tags and splits them out of the block
                // body into thenContent and elseContent. Scanning stops at the first f: tag that
                // is not preceded only by whitespace.
                int doublePoint = 0;                
                // Each removal of a then or else part resets doublePoint to 0, so the next leading
                // tag is searched from the start of the shortened text; -1 ends the loop.
                while (doublePoint < commandString.Length && doublePoint > -1)
				{
                    int test = commandString.IndexOf("<f:", doublePoint);
                    if (test > -1)
					{
                        // The tag counts only when all characters before it are whitespace.
                        // Otherwise the scan ends and both branches stay empty.
                        if (commandString.Substring(0, test).Trim() == "")
						{
                            // A then tag is cut out first; resetting test to 0 makes the else
                            // check below look at the start of the remaining text, so an else
                            // preceded by whitespace is found on a later pass.
                            if (commandString.Substring(test, "<f:then".Length) == "<f:then")
                            {
                                int endPosition = commandString.IndexOf('>', test);
                                // A slash before '>' marks a self-closing tag, which has no body
                                // and is just removed.
                                if (commandString[endPosition - 1] != '/')
                                {
                                    // treeCount is the nesting depth: nested open tags raise it
                                    // and close tags lower it, so only the matching close tag
                                    // brings it to 0.
                                    int treeCount = 1;
                                    string startTag = "<f:then>";
                                    string endTag = "</f:then>";

                                    for (int i = endPosition; i < commandString.Length; i++)
                                    {
                                        if (commandString.Substring(i, endTag.Length) == endTag)
                                            treeCount--;
                                        else if (commandString.Substring(i, startTag.Length) == startTag)
                                            treeCount++;

                                        if (treeCount == 0)
                                        {
                                            // Example: for
                                            // "<f:then>A<f:then>B</f:then></f:then>rest" the inner
                                            // pair moves the count 1→2→1 and the outer close
                                            // reaches 0, giving thenContent "A<f:then>B</f:then>"
                                            // and commandString "rest".
                                            thenContent = commandString.Substring(endPosition + 1, i - (endPosition + 1));
                                            commandString = commandString.Substring(i + endTag.Length);
                                            test = 0;
                                            doublePoint = 0;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    commandString = commandString.Substring(endPosition + 1);
                                    test = 0;
                                    doublePoint = 0;
                                }
                            }
                            // The length check keeps Substring within the remaining text when it
                            // is shorter than the tag.
                            if (commandString.Length >= test + "<f:else".Length && commandString.Substring(test, "<f:else".Length) == "<f:else")
                            {
                                int endPosition = commandString.IndexOf('>', test);
                                if (commandString[endPosition - 1] != '/')
                                {
                                    // Same depth counting and cut-out as for then, applied to
                                    // f:else tags.
                                    int treeCount = 1;
                                    string startTag = "<f:else>";
                                    string endTag = "</f:else>";

                                    for (int i = endPosition; i < commandString.Length; i++)
                                    {
                                        if (commandString.Substring(i, endTag.Length) == endTag)
                                            treeCount--;
                                        else if (commandString.Substring(i, startTag.Length) == startTag)
                                            treeCount++;

                                        if (treeCount == 0)
                                        {
                                            elseContent = commandString.Substring(endPosition + 1, i - (endPosition + 1));
                                            commandString = commandString.Substring(i + endTag.Length);
                                            test = 0;
                                            doublePoint = 0;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    commandString = commandString.Substring(endPosition + 1);
                                    test = 0;
                                    doublePoint = 0;
                                }
                            }
                            else
                                doublePoint++;
                        }
                        else                        
                            doublePoint = -1;                        
                    }
                    else
                        doublePoint = -1;
				}

                                
                // The condition is evaluated only after the scan, so both branches are extracted
                // whatever the result.
                if (ConditionTerm.FromString(parameter["condition"]).Eval(_parentTemplate))
                {
                    // A true condition with only an else part falls through to the empty result.
                    if (thenContent.Trim() == "" && elseContent.Trim() == "")
                        return content.Render();
                    else if (thenContent.Trim() != "")
					{
                        Template2 template = new Template2(thenContent, content);
                        return template.Render();
                    }
                }
                else if (elseContent.Trim() != "")
				{
                    Template2 template = new Template2(elseContent, content);
                    return template.Render();
                }
            }


            // Reached when condition is missing, a true condition has only an else part, or a
            // false condition has no else part.
            return "";
        }
    }
}
