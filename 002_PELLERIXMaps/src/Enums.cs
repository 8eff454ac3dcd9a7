/*
 * Declares three enumerations: map display styles, REST service backends and drawable shape types.
 * None assigns explicit values, so each enum's members number from zero in declaration order.
 */
namespace PELLERIX.Maps
{
    public enum MapStyle
    {
        Aerial,
        AerialWithLabels,
        Birdseye,
        BirdseyeWithLabels,
        Road,
        AerialWithLabelsOnDemand,
        RoadOnDemand
    }

    public enum RestServiceBackend
    {
        rsbBing,
        rsbMapQuest,
        rsbGeofabrik
    }

    public enum ShapeTypes
    {
        stSquare,
        stCircle,
        stStar,
        stTriangle,
        stOctagon
    }
}
