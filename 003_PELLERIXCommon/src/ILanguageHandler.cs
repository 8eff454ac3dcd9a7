namespace PELLERIX.Common
{
    /// <summary>
    /// Language lookup used by Template2 for translate and slider labels
    /// </summary>
    public interface ILanguageHandler
    {
        /// <summary>
        /// Returns the text for key in the language langKey; when no text is found the key itself
        /// is returned, never null.
        /// </summary>
        string GetLL(string langKey, string key);
    }
}
