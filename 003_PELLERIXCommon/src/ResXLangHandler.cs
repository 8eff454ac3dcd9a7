/*
 * Looks up a resource string for the requested culture, then for the default culture, and returns
 * the key itself when neither yields a value, so an untranslated entry shows as its key.
 */
using System.Resources;
using System.Globalization;

namespace PELLERIX.Common
{
    /// <summary>
    /// Language handling interface for .resx files, while each language has its own ResourceManager assigned
    /// </summary>
    public class ResXLangHandler : ILanguageHandler
    {
        private ResourceManager resourceManager;
        private string defaultLang;

        public ResXLangHandler(ResourceManager resm, string defaultLanguage)
        {
            resourceManager = resm;
            defaultLang = defaultLanguage;
        }

        public string GetLL(string langKey, string key)
        {
            // langKey must be a culture name that CultureInfo accepts, such as "en".
            string value = resourceManager.GetString(key, new System.Globalization.CultureInfo(langKey));
            if (value != null)
                return value;                

            value = resourceManager.GetString(key, new System.Globalization.CultureInfo(defaultLang));
            if (value != null)
                return value;

            return key;
        }
    }
}
