using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Xml;

namespace PELLERIX.Common
{
    public static class Helper
    {
        /// <summary>
        /// Size with a unit from Bytes up to TB, steps of 1024; for example 1536 gives "1.5 KB"
        /// (current culture).
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] units = { "Bytes", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##") + " " + units[unit];
        }

        /// <summary>
        /// First child element of parent with this local name, so elements in a default namespace
        /// (as Bing answers) are found by their plain name. deep also searches below the direct
        /// children. Null when parent is null or nothing matches.
        /// </summary>
        public static XmlElement getElement(XmlElement parent, string name, bool deep)
        {
            if (parent == null)
                return null;
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement e && e.LocalName == name)
                    return e;
            if (deep)
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    XmlElement found = node is XmlElement e ? getElement(e, name, true) : null;
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// All direct child elements with this local name; an empty list when parent is null.
        /// </summary>
        public static List<XmlElement> getElements(XmlElement parent, string name)
        {
            List<XmlElement> result = new List<XmlElement>();
            if (parent != null)
                foreach (XmlNode node in parent.ChildNodes)
                    if (node is XmlElement e && e.LocalName == name)
                        result.Add(e);
            return result;
        }

        /// <summary>
        /// Text of the child element, "" when it is missing.
        /// </summary>
        public static string getElementValue(XmlElement parent, string name, bool deep)
        {
            return getElementValue(parent, name, "", deep);
        }

        /// <summary>
        /// Text of the child element, defaultValue when it is missing.
        /// </summary>
        public static string getElementValue(XmlElement parent, string name, string defaultValue, bool deep)
        {
            XmlElement e = getElement(parent, name, deep);
            return e == null ? defaultValue : e.InnerText;
        }

        /// <summary>
        /// The child element's text as an int; with name null the text of parent itself. 0 when
        /// the element is missing or holds no int.
        /// </summary>
        public static int getElementIntValue(XmlElement parent, string name)
        {
            XmlElement e = name == null ? parent : getElement(parent, name, false);
            int result = 0;
            if (e != null)
                int.TryParse(e.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// The child element's text as a double with "." as decimal separator; 0 when the element
        /// is missing or holds no number.
        /// </summary>
        public static double getElementDoubleValue(XmlElement parent, string name, bool deep)
        {
            XmlElement e = getElement(parent, name, deep);
            double result = 0;
            if (e != null)
                double.TryParse(e.InnerText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        public static string getAttributeValue(XmlElement e, string name, string defaultValue)
        {
            return e != null && e.HasAttribute(name) ? e.GetAttribute(name) : defaultValue;
        }

        /// <summary>
        /// The attribute as a double with "." as decimal separator; defaultValue when it is
        /// missing or holds no number.
        /// </summary>
        public static double getAttributeDoubleValue(XmlElement e, string name, double defaultValue)
        {
            double result;
            if (e != null && e.HasAttribute(name) &&
                double.TryParse(e.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Calls d with args. When its target is a DispatcherObject used from another thread (a
        /// control called from a worker), the call is queued on that object's dispatcher.
        /// </summary>
        public static void callDelegate(Delegate d, params object[] args)
        {
            if (d.Target is DispatcherObject target && !target.CheckAccess())
                target.Dispatcher.BeginInvoke(d, args);
            else
                d.DynamicInvoke(args);
        }

        /// <summary>
        /// Calls d with args on the WPF application's dispatcher when an application runs, else
        /// directly on the calling thread.
        /// </summary>
        public static void callDispatcherDelegate(Delegate d, params object[] args)
        {
            Dispatcher dispatcher = getApplicationDispatcher();
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.BeginInvoke(d, args);
            else
                d.DynamicInvoke(args);
        }

        /// <summary>
        /// The running application's dispatcher, or null. System.Windows.Application is only
        /// touched inside the separate method, so that where PresentationFramework cannot be
        /// loaded (Mono) only that call fails and the delegate runs directly.
        /// </summary>
        private static Dispatcher getApplicationDispatcher()
        {
            try
            {
                return currentApplicationDispatcher();
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher currentApplicationDispatcher()
        {
            return System.Windows.Application.Current?.Dispatcher;
        }
    }
}
