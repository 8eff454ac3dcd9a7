/*
 * Keeps a static list of translation markup extensions that registered while binding to a
 * dependency property. On a language change, it pushes each one's fresh string back to its
 * element, then drops entries whose element has been garbage-collected.
 */
using System.Collections.Generic;

namespace PELLERIX.Common
{
    /// <summary>
    /// Static update class for localization
    /// </summary>
    public static class TranslateListenerCollector
    {
        private static List<TranslateExtensionBase> _Listeners = new();

        /// <summary>
        /// Update Binded Control in <see cref="_Listeners"/> collection
        /// </summary>
        public static void CurrentUILanguageChanged()
        {
            // Failed listeners are collected first and removed after the loop, because removing
            // from a List while enumerating it throws.
            List<TranslateExtensionBase> deletes = new();
            foreach (var listener in _Listeners)
            {
                if (!listener.UpdateValue())
                {
                    deletes.Add(listener);
                }
            }
            if (deletes.Count > 0)
            {
                _Listeners.RemoveAll(a => deletes.Contains(a));
            }
        }
        public static void AddListener(TranslateExtensionBase listener)
        {
            _Listeners.Add(listener);
        }

        public static void RemoveListener(TranslateExtensionBase listener)
        {
            // Removes every occurrence by reference, so duplicate registrations go too.
            _Listeners.RemoveAll(a => a == listener);
        }
    }
}
