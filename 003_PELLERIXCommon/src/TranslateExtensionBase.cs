using System;
using System.Windows;
using System.Windows.Markup;

namespace PELLERIX.Common
{
    /// <summary>
    /// Base for markup extensions whose text is re-read when the interface language changes;
    /// subclasses supply the string.
    /// </summary>
    public abstract class TranslateExtensionBase : MarkupExtension
    {
        /// <summary>
        /// Return a String from language.
        /// </summary>
        /// <returns>Key's value</returns>
        protected abstract String GetLangString();

        /// <summary>
        /// Called on TranslateExtensionBase MarkupExtension initialisation.
        /// </summary>
        /// <param name="serviceProvider">serviceProvider for the MarkupExtension</param>
        /// <returns>this MarkupExtension's value.</returns>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            System.Windows.Markup.IProvideValueTarget valueProvider
                = (System.Windows.Markup.IProvideValueTarget)serviceProvider.GetService(typeof(System.Windows.Markup.IProvideValueTarget));
            // Only a FrameworkElement target with a dependency property is registered for refresh;
            // any other target gets the string once and is never updated.
            if (valueProvider.TargetObject is FrameworkElement element)
            {
                if (valueProvider.TargetProperty is DependencyProperty dp)
                {
                    // A weak reference, so the listener list does not keep a closed element alive;
                    // a collected element is later reported by UpdateValue.
                    _targetElement = new(element, false);
                    _targetProperty = dp;
                    TranslateListenerCollector.AddListener(this);
                }
            }
            // The current string is returned whether or not the extension was registered.
            return this.GetLangString();
        }

        /// <summary>
        /// Refresh Binded <see cref="_targetProperty"/> <see cref="_targetElement"/> with string from <see cref="GetLangString"/>
        /// Sucessfull if current element is still alive.
        /// </summary>
        /// <returns>true if sucessful</returns>
        internal bool UpdateValue()
        {
            FrameworkElement target = null;
            // With no property recorded there is nothing to refresh, so this counts as success and
            // the listener is kept.
            if (_targetProperty is not null)
            {
                if (_targetElement is not null && _targetElement.TryGetTarget(out target))
                {
                    target.SetValue(_targetProperty, this.GetLangString());
                }
                else
                {
                    // False means the element has been collected, telling the collector to drop
                    // this listener.
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// TranslateExtensionBase downcasting key containing value.
        /// </summary>
        protected string _key;

        /// <summary>
        /// Control containing MarkupExtension.
        /// </summary>
        protected WeakReference<FrameworkElement> _targetElement;

        /// <summary>
        /// Control's dependency property on which MarkupExtension is set.
        /// </summary>
        protected DependencyProperty _targetProperty;
    }
}
