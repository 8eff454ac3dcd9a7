/*
 * Internal contract for a map's selected layer and session flag.
 */
using System;

namespace PELLERIX.Maps
{
    internal interface IMap
    {
        MapLayer SelectedMapLayer { get; set; }
        Boolean UseSession { get; set; }
    }
}
