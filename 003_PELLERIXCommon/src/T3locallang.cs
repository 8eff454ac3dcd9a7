/*
 * Maps the nested locallang XML to objects for XmlSerializer: the root holds one data element,
 * which holds languageKey elements, each with an index attribute and label elements whose text
 * becomes Value.
 */
using System.Xml.Serialization;

namespace PELLERIX.Common
{
    /// <summary>
    /// XmlSerializer classes for a typo3 locallang file:
    /// &lt;T3locallang&gt;&lt;data&gt;&lt;languageKey index="default"&gt;&lt;label index="key"&gt;text&lt;/label&gt;...
    /// </summary>
    [XmlRoot("T3locallang")]
    public class T3locallang
    {
        public T3locallangData data { get; set; }
    }

    public class T3locallangData
    {
        /// <summary>
        /// XmlElement on an array reads repeated sibling elements directly, with no wrapping array
        /// element.
        /// </summary>
        [XmlElement("languageKey")]
        public T3locallangDataLanguageKey[] languageKey { get; set; }
    }

    public class T3locallangDataLanguageKey
    {
        [XmlElement("label")]
        public T3locallangDataLanguageKeyLabel[] label { get; set; }

        [XmlAttribute]
        public string index { get; set; }
    }

    public class T3locallangDataLanguageKeyLabel
    {
        [XmlAttribute]
        public string index { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
