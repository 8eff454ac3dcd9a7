using System.Xml.Serialization;
using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Language handling interface for typo3-xml-files
    /// </summary>
    public class T3LocalLangHandler : ILanguageHandler
    {
        /// <summary>
        /// Files are searched in the order they were added.
        /// </summary>
        List<T3locallang> _locallangs = new List<T3locallang>();

        public void AddLocalLang(T3locallang lang)
        {
            _locallangs.Add(lang);
        }

        /// <summary>
        /// Searches for a key under a specific language key (e.g. LabelName for title)
        /// </summary>
        /// <param name="langKey">Language Key like "default" or "en"</param>
        /// <param name="key">Entry to search for</param>
        /// <returns>Returns the value</returns>
        public string GetLL(string langKey, string key)
        {
            // Each file is checked for the requested language first and then for its own "default"
            // entry before the next file is tried. So an earlier file's default label wins over a
            // later file's label in the requested language.
            foreach (T3locallang lang in _locallangs)
            {
                foreach (T3locallangDataLanguageKey lK in lang.data.languageKey)
                {
                    // Language entries without labels are skipped.
                    if (lK.index == langKey && lK.label != null)
                    {
                        foreach (T3locallangDataLanguageKeyLabel label in lK.label)
                        {
                            if (label.index == key)
                            {
                                return label.Value;
                            }
                        }
                    }
                }
                foreach (T3locallangDataLanguageKey lK in lang.data.languageKey)
                {
                    if (lK.index == "default" && lK.label != null)
                    {
                        foreach (T3locallangDataLanguageKeyLabel label in lK.label)
                        {
                            if (label.index == key)
                            {
                                return label.Value;
                            }
                        }
                    }
                }
            }

            // If no file has the key, the key itself is returned, so the result is never null.
            return key;
        }
    }
}
