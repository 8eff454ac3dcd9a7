/*
 * Holds an HTML-like text template and fills it in: a Part keeps the text plus a dictionary of
 * marker values, and substitudeMarkers builds the filled text without changing the stored content.
 * A marker is either plain text that is replaced everywhere, or a key named in two HTML comments,
 * in which case the whole span from the first comment through the second is swapped for the value.
 * getSubPart cuts out the text between such a comment pair as a new Part with its own markers,
 * which can be filled on its own and its result set as a marker value of the outer Part. Template
 * itself only owns the top Part and reads the page title.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PELLERIX.Common
{
    public class Template
    {
        private Part mainPart;

        public Part MainPart
        {
            get { return mainPart; }
        }

        public Template(System.IO.Stream file)
        {
            // The whole stream is read and decoded as UTF-8; the stream is closed afterwards.
            byte[] buffer = file.ReadToEndAsBytes();
            mainPart = new Part(System.Text.Encoding.UTF8.GetString(buffer));
            file.Close();
        }

        public Template(string content)
        {
            mainPart = new Part(content);
        }

        public class Part
        {
            /// <summary>
            /// Maps marker key to replacement text; setting an existing key overwrites it, so each
            /// key holds one value.
            /// </summary>
            private Dictionary<string, string> marker;
            private string content;

            public Part()
            {
                marker = new Dictionary<string, string>();
            }

            public Part(string _content)
            {
                marker = new Dictionary<string, string>();
                content = _content;
            }

            public string Content
            {
                get { return content; }
                set { content = value; }
            }

            public string this[string key]
            {
                get
                {
                    return this.getMarkerValue(key);
                }
                set
                {
                    marker[key] = value;
                }
            }

            public void setMarker(string key, string value)
            {
                marker[key] = value;
            }

            /// <summary>
            /// Unknown keys yield an empty string rather than throwing, and the indexer getter
            /// returns the same.
            /// </summary>
            public string getMarkerValue(string key)
            {
                if (marker.ContainsKey(key))
                    return marker[key];
                else
                    return "";
            }

            /// <summary>
            /// Splits on "&lt;!--" and walks the pieces while length tracks where each piece's
            /// "&lt;!--" sits in the original text. A comment matches when its text up to "--&gt;"
            /// starts with the key after optional whitespace; text after the key is not checked.
            /// The first match sets begin at its "&lt;!--", and the second sets end just past its
            /// "--&gt;". Example: "a&lt;!-- X --&gt;c&lt;!-- X --&gt;d" with key X gives begin 1
            /// and end 22, covering both comments and the c.
            /// </summary>
            private bool isSubPart(ref string content, string key, ref int begin, ref int end)
            {
                string[] commentParts = content.Split(new string[] { "<!--" }, StringSplitOptions.None);
                if (commentParts.Length <= 1)
                {
                    return false;
                }

                begin = -1;
                end = -1;
                int length = commentParts[0].Length;

                for (int i = 1; i < commentParts.Length; i++)
                {
                    // An index of 0 means an empty comment such as "<!---->", which is skipped; -1
                    // means the piece has no closing "-->".
                    if (commentParts[i].IndexOf("-->") > 0)
                    {
                        string keyAndOp = commentParts[i].Substring(0, commentParts[i].IndexOf("-->"));
                        if (keyAndOp.Contains(key) && keyAndOp.Substring(0, keyAndOp.IndexOf(key)).Trim() == "")
                        {
                            if (begin < 0)
                            {
                                begin = length;
                            }
                            else if (end < 0)
                            {
                                // The 4 skips this piece's "<!--", and the 3 steps past "-->".
                                end = length + 4 + commentParts[i].IndexOf("-->") + 3;
                                break;
                            }
                        }
                    }
                    // Adding 4 restores the "<!--" that Split removed, so length stays an index
                    // into the original text.
                    length += commentParts[i].Length + 4;
                }

                if (begin > -1 && end > begin)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Works on a copy and applies markers in dictionary enumeration order; each step sees
            /// the text left by the earlier ones, so a key appearing inside an inserted value is
            /// replaced too if its marker comes later.
            /// </summary>
            public string substitudeMarkers()
            {
                string content = this.content;

                foreach (KeyValuePair<string, string> kvp in marker)
                {

                    int begin = -1, end = -1;
                    if (isSubPart(ref content, kvp.Key, ref begin, ref end))
                    {
                        // Only the first comment pair for the key is replaced, the comments
                        // themselves included.
                        content = content.Remove(begin, end - begin);
                        content = content.Insert(begin, kvp.Value);
                    }
                    else
                    {
                        // Without a pair, every occurrence of the key text is replaced.
                        content = content.Replace(kvp.Key, kvp.Value);
                    }
                }

                return content;
            }

            /// <summary>
            /// Uses the same scan as isSubPart but keeps only the text between the two comments;
            /// returns null when there are no comments or no matching pair.
            /// </summary>
            public Part getSubPart(string key)
            {
                string[] commentParts = content.Split(new string[] { "<!--" }, StringSplitOptions.None);
                if (commentParts.Length <= 1)
                {
                    return null;
                }

                int begin = -1, end = -1;
                int length = commentParts[0].Length;

                for (int i = 1; i < commentParts.Length; i++)
                {
                    if (commentParts[i].IndexOf("-->") > 0)
                    {
                        string keyAndOp = commentParts[i].Substring(0, commentParts[i].IndexOf("-->"));
                        if (keyAndOp.Contains(key) && keyAndOp.Substring(0, keyAndOp.IndexOf(key)).Trim() == "")
                        {
                            if (begin < 0)
                            {
                                // 7 is 4 for "<!--" plus 3 for "-->", so begin is the first
                                // character after the opening comment; in the isSubPart example
                                // this is 1 + 3 + 7 = 11, the c, and end is 12, the second "<!--".
                                begin = length + commentParts[i].IndexOf("-->") + 7;
                            }
                            else if (end < 0)
                            {
                                end = length;
                                break;
                            }
                        }
                    }
                    length += commentParts[i].Length + 4;
                }

                if (begin > -1 && end > begin)
                {
                    // The new Part starts with no markers.
                    return new Part(this.content.Substring(begin, end - begin));
                }
                return null;
            }
        }

        /// <summary>
        /// An explicit content string is searched first, then the main Part's text. When
        /// "&lt;title&gt;" is missing, IndexOf gives -1 and begin becomes 6, so a title is taken
        /// only when end lies after begin; "&lt;title&gt;Hi&lt;/title&gt;" gives begin 7, end 9 and
        /// "Hi". Returns an empty string when neither source has one.
        /// </summary>
        public string getTitle(string content = null)
        {
            if (content != null)
            {
                int begin = content.IndexOf("<title>") + 7;
                int end = content.IndexOf("</title>");
                if (begin < end)
                    return content.Substring(begin, end - begin);
            }

            if (mainPart != null)
            {
                int begin = mainPart.Content.IndexOf("<title>") + 7;
                int end = mainPart.Content.IndexOf("</title>");
                if (begin < end)
                    return mainPart.Content.Substring(begin, end - begin);
            }

            return "";
        }
    }
}
