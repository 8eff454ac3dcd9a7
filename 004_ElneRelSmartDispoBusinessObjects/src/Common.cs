/*
 * Holds state shared across the business objects: a fixed list of display labels and the
 * process-wide IDatabaseHelper that the entity classes call for lazy loads and for storing
 * category expansion. OrderByItem describes one sort column with its direction and has helpers
 * that build a one-column ascending or descending sort list.
 */
using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class Common
    {
        /// <summary>
        /// Labels are looked up by position, with the first entry at index 0, so inserting or
        /// reordering entries shifts every later index.
        /// </summary>
        public static List<string> ResourceTypeStrings;

        static Common()
        {
            ResourceTypeStrings = new List<string>();
            ResourceTypeStrings.Add("Ungültig");
            ResourceTypeStrings.Add("Betriebsmittel");
            ResourceTypeStrings.Add("Betriebsmitteltypen");
            ResourceTypeStrings.Add("Attribute");
            ResourceTypeStrings.Add("Kategorien");
            ResourceTypeStrings.Add("Einstellungen");
            ResourceTypeStrings.Add("Einsatzorte");
            ResourceTypeStrings.Add("Tracker");
            ResourceTypeStrings.Add("Tracker-Meldungen / Erfassungen");
            ResourceTypeStrings.Add("Trackertypen");
            ResourceTypeStrings.Add("Benutzer");
            ResourceTypeStrings.Add("Logdaten");
            ResourceTypeStrings.Add("Benutzergruppe");
            ResourceTypeStrings.Add("Dokumente");
            ResourceTypeStrings.Add("Attributsgruppe");
            ResourceTypeStrings.Add("Planung / Dispo");
            ResourceTypeStrings.Add("Bestellung / Freimeldung");
            ResourceTypeStrings.Add("Lieferschein");

            // Starts unset; it has to be assigned before Category.ParentCategory or the lazy
            // AttributeType and LinkedAttributeType getters load anything, and of those callers
            // only Category.IsExpanded checks for null.
            DatabaseHelper = null;
        }

        public static IDatabaseHelper DatabaseHelper { get; set; }
    }

    public struct OrderByItem
    {
        public string Column { get; set; }

        public bool Descending { get; set; }

        /// <summary>
        /// Removes spaces only, so "Order Date" becomes "OrderDate"; a null Column throws.
        /// </summary>
        public string CheckedColumn()
        {
            return Column.Replace(" ", "");
        }

        /// <summary>
        /// Each call returns a new one-item list, so callers may add further sort columns without
        /// touching others.
        /// </summary>
        public static List<OrderByItem> GetDefault(string col)
        {
            List<OrderByItem> result = new List<OrderByItem>();
            result.Add(new OrderByItem { Column = col, Descending = false });
            return result;
        }

        public static List<OrderByItem> GetDefaultDescending(string col)
        {
            List<OrderByItem> result = new List<OrderByItem>();
            result.Add(new OrderByItem { Column = col, Descending = true });
            return result;
        }
    }
}
