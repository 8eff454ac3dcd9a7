/*
 * Declares callback signatures for elevation, geocode, reverse geocode and route results. All but
 * the last pass an Object state alongside the result, while ElevationRequestDone receives only its
 * args.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PELLERIX.Maps
{
    #region Delegates

    public delegate void GetElevationResultHandler(Object state, List<WMGeo.Point3D> points);
    public delegate void GeocodeResultHandler(Object state, List<Location> location);
    public delegate void ReverseGeocodeResultHandler(Object state, Location location);
    public delegate void CalculateRouteResultHandler(Object state, Route route);
    public delegate void ElevationRequestDone(ElevationRequestDoneArgs e);

    #endregion
}
