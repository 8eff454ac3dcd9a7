/*
 * Observable list of GeoObject items that raises ListClearing before Clear removes the items,
 * while they are still in the list.
 */
using System;
using System.Collections.ObjectModel;

namespace PELLERIX.Maps
{
    public class GeoObjectList : ObservableCollection<GeoObject>
    {
        public event EventHandler ListClearing;
        protected override void ClearItems()
        {
            if (ListClearing != null) ListClearing(this, null);
            base.ClearItems();
        }
    }
}
