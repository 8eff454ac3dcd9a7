namespace PELLERIX.Maps
{
    /// <summary>
    /// The map. For now only the process-wide settings the services and map objects read: the
    /// service keys, the culture and the zoom level for edit points.
    /// </summary>
    public class Map
    {
        /// <summary>
        /// Bing Maps account key, sent as key= and as the tile {token}. "" means none, and
        /// RouteObject then sends no route request.
        /// </summary>
        public static string BingMapsKey { get; set; } = "";

        /// <summary>
        /// Bing session key; null when there is none. When it exists it takes precedence over
        /// BingMapsKey (RestServices.CurrentBackendKey), and maps with UseSession use it.
        /// </summary>
        public static string BingSessionKey { get; set; } = null;

        public static string MapQuestKey { get; set; } = "";

        /// <summary>
        /// Path segment of the Geofabrik search address.
        /// </summary>
        public static string GeoFabrikSearchKey { get; set; } = "";

        /// <summary>
        /// Culture of tiles and service answers, for example "de-DE"; also part of the disk cache
        /// file names.
        /// </summary>
        public static string MapCulture { get; set; } = "en-US";

        /// <summary>
        /// Inner edit points of lines are hidden at or below this zoom level.
        /// </summary>
        public static double ShowEditPointsZoomLevel { get; set; } = 0;

        /// <summary>
        /// Requests of this map use BingSessionKey instead of BingMapsKey.
        /// </summary>
        public bool UseSession { get; set; }
    }
}
