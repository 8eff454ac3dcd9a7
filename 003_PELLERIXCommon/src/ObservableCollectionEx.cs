using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PELLERIX.Common
{
    /// <summary>
    /// Eine erweiterte ObservableCollection, die es ermöglicht, die Verwaltung des Property-Changed-Handlers clever und effektiv zu steuern, so kann die Aktualisierung auch sehr vieler Elemente innerhalb der Liste effektiv gesteuert werden.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private ListClearingHandler<T> _listClearing;
        // defines, if the notifications should be trigered
        private bool _largeUpdate;

        /// <summary>
        /// Das aus ClearItems() aufgrund des Problems innerhalb der NotifyClearCollection() resultierende Event
        /// </summary>
        public event ListClearingHandler<T> ListClearing
        {
            add
            {
                _listClearing += value;
            }
            remove
            {
                _listClearing -= value;
            }
        }

        /// <summary>
        /// Reaktion auf die Anweisung, die Liste leer zu räumen (clear).
        /// </summary>
        protected override void ClearItems()
        {
            // Subscribers run before the items are removed, so a handler can still read the old
            // contents; the Reset notice raised afterwards carries no removed items.
            _listClearing?.Invoke(this);

            base.ClearItems();
        }

        /// <summary>
        /// Große Änderung mit der Unterdrückung des Events angeben.
        /// </summary>
        public bool LargeUpdate
        {
            get => _largeUpdate;
            set
            {
                // Setting false always raises one Reset, even when no batch was open, so a
                // redundant false still makes bound views rebuild.
                _largeUpdate = value;

                if (!_largeUpdate)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>
        /// Veränderung im Datenbestand, dabe Unterdrückung beachten
        /// </summary>
        /// <param name="e">Event-Infos</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While LargeUpdate is true every Add, Remove and Clear notice is dropped, not queued;
            // only the Reset raised on leaving batch mode tells listeners.
            if (!LargeUpdate)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Eine Liste an Elemente beinahe wie mit addRange altbekannt, jedoch auf die Datenschemen bezogen.
        /// Update in großen Mengen.
        /// Danach eine Aktualisierung der Benutzeroberfläche erzwingen.
        /// </summary>
        /// <param name="collection">zu ergaenzende Sammlung</param>
        public void AddRangeFast(IEnumerable<T> collection)
        {
            // If enumerating the collection or an Add throws, LargeUpdate stays true and all later
            // notices are swallowed until it is set false.
            LargeUpdate = true;
            foreach (T item in collection)
            {
                Add(item);
            }
            LargeUpdate = false;
        }


        /// <summary>
        /// Eine Spezial-Sortierung ermöglichen.
        /// </summary>
        public void Sort(System.Comparison<T> comparer)
        {
            // Re-sorting by clear and re-add keeps the same item instances but loses their
            // identity as moves; views see one Reset instead of a notice per item.
            LargeUpdate = true;

            // The items are copied out first because Clear below empties the collection the sort
            // reads from.
            var items = new List<T>();
            items.AddRange(this);

            // List.Sort is not stable, so items the comparison calls equal may change their
            // relative order.
            items.Sort(comparer);

            // Clear also fires ListClearing, so a re-sort looks like a clear to those subscribers
            // even though every item comes back.
            Clear();
            foreach (var item in items)
            {
                Add(item);
            }
            LargeUpdate = false;
        }
    }
}
