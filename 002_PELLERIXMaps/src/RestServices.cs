/*
 * Wraps web map REST services for routing, forward and reverse geocoding, imagery metadata and
 * elevation behind static methods. Geocoding can use one of three backends, chosen by reading the
 * shared Backend setting when each call runs. Each call builds a request URL from the caller's key
 * and arguments, parses the XML reply with the Helper readers, and yields null, false or an empty
 * list when anything throws. The callback-style Async methods only enqueue an item; a single
 * long-running worker dequeues items in order, runs the matching blocking method and hands the
 * result to Helper.callDispatcherDelegate. The Async2 methods instead await the response
 * themselves.
 */
using System;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using WMGeo;
using System.Text;
using System.Globalization;
using PELLERIX.Common;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace PELLERIX.Maps
{
    /// <summary>
    /// All state is static and shared by every caller in the process: the backend choice, the work
    /// queue, the worker task and the shutdown flag.
    /// </summary>
    public static class RestServices
    {
        /// <summary>
        /// This is read at the moment a method runs, not when a request is queued. If it changes
        /// while items wait in the queue, those items go to the new backend even though their Key
        /// was captured for the old one.
        /// </summary>
        public static RestServiceBackend Backend { get; set; } = RestServiceBackend.rsbMapQuest;

        /// <summary>
        /// This is the base for the four request kinds the worker understands. DoWork picks the
        /// operation by the runtime subclass, so a new request kind needs both a subclass and a new
        /// branch there.
        /// </summary>
        private abstract class QueueItem
        {
            /// <summary>
            /// This is the service key captured at enqueue time and passed unchanged into the URL,
            /// in the path for rsbGeofabrik and as a query parameter for the other backends.
            /// </summary>
            public string Key { get; set; }
            /// <summary>
            /// This is the language or culture code passed to the service. GetElevationAsync never
            /// sets it, and GetElevation does not read it.
            /// </summary>
            public string Culture { get; set; }
            /// <summary>
            /// This is an opaque caller object. It is never inspected, only handed back through the
            /// callback next to the result, so callers can tell their replies apart.
            /// </summary>
            public object UserState { get; set; }
        }

        /// <summary>
        /// This holds the arguments of one ReverseGeocode call plus the handler that receives the
        /// resulting Location, or null.
        /// </summary>
        private class ReverseGeocodeQueueItem : QueueItem
        {
            public Point2D Point { get; set; }
            public ReverseGeocodeResultHandler Callback { get; set; }
        }

        /// <summary>
        /// This holds the arguments of one GetElevation call. The worker hands the same list back
        /// on success or null on failure.
        /// </summary>
        private class GetElevationQueueItem : QueueItem
        {
            /// <summary>
            /// The list object itself is queued, not a copy. GetElevation writes the Z values into
            /// it in place, so the caller's own list changes too if the caller keeps a reference.
            /// </summary>
            public List<Point3D> Points { get; set; }
            public GetElevationResultHandler Callback { get; set; }
        }

        /// <summary>
        /// This holds the free-text query for one Geocode call plus the handler that receives the
        /// result list, which may be empty.
        /// </summary>
        private class GeocodeQueueItem : QueueItem
        {
            public string Query { get; set; }
            public GeocodeResultHandler Callback { get; set; }
        }

        /// <summary>
        /// This carries the endpoints and the two route options for one CalculateRoute call. The
        /// options become the travelMode and optmz URL parameters.
        /// </summary>
        private class RouteQueueItem : QueueItem
        {
            public Point2D Start { get; set; }
            public Point2D End { get; set; }
            public bool WalkingMode { get; set; }
            public bool ShortestWay { get; set; }
            public CalculateRouteResultHandler Callback { get; set; }
        }


        /// <summary>
        /// This is the thread-safe FIFO that the public Async methods write to from any thread and
        /// that the worker task drains in arrival order.
        /// </summary>
        private static ConcurrentQueue<QueueItem> _Queue = new ConcurrentQueue<QueueItem>();
        /// <summary>
        /// The worker task stays null until the first Async call. CheckWorker starts it once and
        /// Shutdown clears the reference.
        /// </summary>
        private static Task queueWorker = null;
        /// <summary>
        /// This is the only stop signal for the worker loop. Once it is set, nothing in this class
        /// clears it, so queue processing cannot resume in this process.
        /// </summary>
        private static bool _Shutdown = false;

        /// <summary>
        /// This is the body of the long-running worker. It takes one item at a time and runs the
        /// blocking service method on this thread. A slow request, such as one up to the 5000 ms
        /// timeout, therefore delays every item queued after it.
        /// </summary>
        private static void DoWork()
        {
            // The flag is checked only between items, so an item already dequeued still completes
            // and its callback still fires after Shutdown is called.
            while (!_Shutdown)
            {
                // TryDequeue returns false on an empty queue instead of blocking, which is why the
                // else branch has to sleep.
                if (_Queue.TryDequeue(out QueueItem item))
                {
                    // The is checks run in a fixed order and only one branch matches any item. An
                    // item of an unlisted QueueItem subclass is dequeued and silently dropped.
                    if (item is ReverseGeocodeQueueItem)
                    {
                        ReverseGeocodeQueueItem q = item as ReverseGeocodeQueueItem;
                        // The backend is resolved inside ReverseGeocode now, not at enqueue time.
                        // A null loc here means failure, no match, or an unsupported backend.
                        Location loc = ReverseGeocode(item.Key, item.Culture, q.Point);
                        // The network call has already been made by this point. A null callback
                        // just discards the result, so queuing without a handler still costs a
                        // request.
                        if (q.Callback != null)
                            Helper.callDispatcherDelegate(q.Callback, item.UserState, loc);
                    }
                    else if (item is GeocodeQueueItem)
                    {
                        GeocodeQueueItem q = item as GeocodeQueueItem;
                        // Geocode never returns null. Failures and unsupported backends both give
                        // an empty list, so the handler cannot tell an error from no hits.
                        List<Location> res = Geocode(item.Key, item.Culture, q.Query);
                        if (q.Callback != null)
                            Helper.callDispatcherDelegate(q.Callback, item.UserState, res);
                    }
                    else if (item is RouteQueueItem)
                    {
                        RouteQueueItem q = item as RouteQueueItem;
                        // This gives null for every backend except rsbBing, because CalculateRoute
                        // only issues a request for that one.
                        Route route = CalculateRoute(item.Key, item.Culture, q.Start, q.End, q.WalkingMode, q.ShortestWay);
                        if (q.Callback != null)
                            Helper.callDispatcherDelegate(q.Callback, item.UserState, route);
                    }
                    else if (item is GetElevationQueueItem)
                    {
                        GetElevationQueueItem q = item as GetElevationQueueItem;
                        // A local copy of the reference is needed because GetElevation takes the
                        // list by ref. On success the same list object reaches the callback with Z
                        // filled in.
                        List<Point3D> points = q.Points;
                        // A false result covers both a failed request and a count mismatch.
                        // Turning it into null gives the handler a single signal for both, and it
                        // may then see partly updated Z values.
                        if (!GetElevation(q.Key, ref points))
                            points = null;
                        if (q.Callback != null)
                            Helper.callDispatcherDelegate(q.Callback, item.UserState, points);
                    }
                }
                else
                {
                    // The 10 ms pause keeps the idle loop from spinning a core. It also means a
                    // newly queued item can wait up to roughly 10 ms before it is picked up.
                    Thread.Sleep(10);
                }
            }
        }


        /// <summary>
        /// Each Async entry point calls this before enqueueing, so the worker exists before its
        /// first item arrives. After Shutdown the condition fails, and items enqueued later are
        /// never processed.
        /// </summary>
        private static void CheckWorker()
        {
            // Both checks run without a lock. The LongRunning option asks the scheduler for a
            // dedicated thread, suited to a loop that never returns until shutdown.
            if (!_Shutdown && queueWorker == null)
                queueWorker = Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
        }


        /// <summary>
        /// This picks the key that matches the current Backend so that callers can pass it as the
        /// key argument of the service methods.
        /// </summary>
        public static string CurrentBackendKey
        {
            get
            {
                switch (Maps.RestServices.Backend)
                {
                    case RestServiceBackend.rsbBing:
                        // A non-null session key takes precedence; only when it is null does the
                        // long-lived maps key get used. An empty session key is still returned
                        // because only null is tested.
                        return Map.BingSessionKey == null ? Map.BingMapsKey : Map.BingSessionKey;
                    case RestServiceBackend.rsbGeofabrik:
                        return Map.GeoFabrikSearchKey;
                    case RestServiceBackend.rsbMapQuest:
                        return Map.MapQuestKey;
                    default:
                        // Any backend value not listed yields an empty key rather than throwing.
                        return "";
                }
            }
        }

        /// <summary>
        /// This stops queue processing for the rest of the process. Items still waiting in the
        /// queue stay there and their callbacks never run.
        /// </summary>
        public static void Shutdown()
        {
            // Setting the flag is what ends the loop in DoWork, at its next check between items.
            _Shutdown = true;
            // Clearing the reference does not restart anything, because CheckWorker also requires
            // the flag to be false.
            queueWorker = null;
        }






        // Routes

        public static void CalculateRouteAsync(string key, string culture, Point2D start, Point2D end, bool walkingMode, bool shortestWay, 
            object userState, CalculateRouteResultHandler callback)
        {
            // This queues a CalculateRoute call and returns at once. The route, or null, arrives
            // later through the callback together with userState. The worker must exist before the
            // item is enqueued, or the item would wait until some later Async call started it.
            CheckWorker();
            // Every argument is stored in the item as it was passed. The only later reads of
            // shared state happen when the worker runs CalculateRoute and reads Backend.
            RouteQueueItem item = new RouteQueueItem() {
                Key = key, Culture = culture, Start = start, End = end, WalkingMode = walkingMode, ShortestWay = shortestWay,
                UserState=userState, Callback = callback };
            // Items leave the queue in the order they were added, so callbacks for queued requests
            // fire in enqueue order.
            _Queue.Enqueue(item);
        }


        /// <summary>
        /// This requests a driving or walking route between two points and parses the first Route
        /// resource of the XML reply. It returns null for any backend other than rsbBing, when
        /// StatusCode is not 200, or when any step throws.
        /// </summary>
        public static Route CalculateRoute(string key, string culture, Point2D start, Point2D end, bool walkingMode, bool shortestWay)
        {
            Route result = null;
            // No other backend branch exists here, so under rsbMapQuest or rsbGeofabrik no request
            // is made and null is returned.
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                // A fresh NumberFormatInfo with "." as separator makes the coordinates
                // culture-independent. Under a culture that uses a decimal comma, ToString would
                // otherwise put commas inside the comma-separated waypoint pairs.
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                // Each waypoint is sent as Y,X with seven decimals; for example Y 48.1 and X 11.5
                // become "48.1000000,11.5000000". The optmz parameter is added only when
                // shortestWay is true, and the culture and key are appended exactly as passed.
                string requestString = "http://dev.virtualearth.net/REST/V1/Routes/Driving?" +
                    "wp.0=" + start.Y.ToString("F7", nfi) + "," + start.X.ToString("F7", nfi) +
                    "&wp.1=" + end.Y.ToString("F7", nfi) + "," + end.X.ToString("F7", nfi) +
                    (shortestWay ? "&optmz=distance" : "") +
                    "&travelMode=" + (walkingMode ? "Walking" : "Driving") +
                    "&routeAttributes=routePath&o=xml&c=" + culture + "&key=" + key;
                // Any exception from the request, the XML load or the field reads ends in the
                // empty catch. Result is then still null or a partly filled Route, and that value
                // is returned.
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    // This is a 5000 ms cap on the blocking GetResponse. Because the call also
                    // runs on the single worker thread, it bounds how long one route can hold up
                    // the queue.
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // This is a blocking call. HttpWebRequest throws WebException for HTTP error
                    // statuses, so those failures go to the catch rather than to the StatusCode
                    // test.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    // The whole reply is parsed into memory before any field is read. The
                    // StatusCode check below reads the service's own status element, not the HTTP
                    // status.
                    result_doc.Load(response.GetResponseStream());
                    // Parse result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        // Each lookup descends one level through ResourceSets, ResourceSet,
                        // Resources and Route, and the code takes the element Helper.getElement
                        // returns at each step. If a Route is missing, what happens depends on
                        // Helper.getElement.
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        XmlElement route = Helper.getElement(resources, "Route", false);
                        // The Route is created only after the status check passes, so null from
                        // this method can also mean a non-200 StatusCode in an otherwise valid
                        // reply.
                        result = new Route();
                        result.Id = Helper.getElementValue(route, "Id", false);
                        // Bounding Box
                        XmlElement bb = Helper.getElement(route, "BoundingBox", false);
                        result.BoundingBox = new Maps.BoundingBox();
                        result.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                        result.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                        result.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                        result.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                        result.DistanceUnit = Helper.getElementValue(route, "DistanceUnit", false);
                        result.DurationUnit = Helper.getElementValue(route, "DurationUnit", false);
                        result.TravelDistance = Helper.getElementDoubleValue(route, "TravelDistance", false);
                        // Both durations are read as integers through getElementIntValue, while
                        // TravelDistance is read as a double.
                        result.TravelDuration = Helper.getElementIntValue(route, "TravelDuration");
                        result.TravelDurationTraffic = Helper.getElementIntValue(route, "TravelDurationTraffic");
                        // Route path
                        XmlElement rp = Helper.getElement(route, "RoutePath", false);
                        XmlElement line = Helper.getElement(rp, "Line", false);
                        result.RoutePath = new RoutePath();
                        result.RoutePath.Line = new List<Point2D>();
                        // The points keep the document order of the Point elements, which is the
                        // order of the route path from start to end as the service lists it.
                        List<XmlElement> points = Helper.getElements(line, "Point");
                        foreach (XmlElement point in points)
                        {
                            // Longitude goes in as the first Point2D argument and latitude as the
                            // second. This matches the Y,X order used when building the request.
                            result.RoutePath.Line.Add(new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false)));
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            // This is a fully parsed Route, or null, or a Route cut short where an exception
            // interrupted the parsing.
            return result;
        }


        /// <summary>
        /// This has the same request and parsing as CalculateRoute, but it awaits the response
        /// instead of blocking and returns the Route through the Task. It does not use the queue or
        /// the worker, so it works even after Shutdown.
        /// </summary>
        public static async Task<Route> CalculateRouteAsync2(string key, string culture, Point2D start, Point2D end, bool walkingMode, bool shortestWay)
        {
            Route result = null;
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                // The URL is the same one CalculateRoute builds. Any change to parameters or
                // coordinate formatting has to be made in both methods to keep them returning the
                // same routes.
                string requestString = "http://dev.virtualearth.net/REST/V1/Routes/Driving?" +
                    "wp.0=" + start.Y.ToString("F7", nfi) + "," + start.X.ToString("F7", nfi) +
                    "&wp.1=" + end.Y.ToString("F7", nfi) + "," + end.X.ToString("F7", nfi) +
                    (shortestWay ? "&optmz=distance" : "") +
                    "&travelMode=" + (walkingMode ? "Walking" : "Driving") +
                    "&routeAttributes=routePath&o=xml&c=" + culture + "&key=" + key;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // Only the wait for the response is asynchronous. The stream read and XML
                    // parsing that follow run synchronously on whatever thread resumes the method.
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    // Load reads the full response stream at this point, so a slow body transfer
                    // still blocks the continuation thread.
                    result_doc.Load(response.GetResponseStream());
                    // Parse result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        XmlElement route = Helper.getElement(resources, "Route", false);
                        // Any exception after this point still ends in the empty catch. The
                        // awaiting caller can then receive a partly populated Route rather than an
                        // exception.
                        result = new Route();
                        result.Id = Helper.getElementValue(route, "Id", false);
                        // Bounding Box
                        XmlElement bb = Helper.getElement(route, "BoundingBox", false);
                        result.BoundingBox = new Maps.BoundingBox();
                        result.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                        result.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                        result.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                        result.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                        result.DistanceUnit = Helper.getElementValue(route, "DistanceUnit", false);
                        result.DurationUnit = Helper.getElementValue(route, "DurationUnit", false);
                        result.TravelDistance = Helper.getElementDoubleValue(route, "TravelDistance", false);
                        result.TravelDuration = Helper.getElementIntValue(route, "TravelDuration");
                        result.TravelDurationTraffic = Helper.getElementIntValue(route, "TravelDurationTraffic");
                        // Route path
                        XmlElement rp = Helper.getElement(route, "RoutePath", false);
                        XmlElement line = Helper.getElement(rp, "Line", false);
                        result.RoutePath = new RoutePath();
                        result.RoutePath.Line = new List<Point2D>();
                        // An empty Line yields a RoutePath with an empty point list rather than
                        // null.
                        List<XmlElement> points = Helper.getElements(line, "Point");
                        foreach (XmlElement point in points)
                        {
                            result.RoutePath.Line.Add(new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false)));
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            // The Task always completes successfully. Failure shows only as a null result, never
            // as a faulted Task.
            return result;
        }







        // Geocode


        public static void GeocodeAsync(string key, string culture, string query, object userState, GeocodeResultHandler callback)
        {
            // This queues a Geocode call and returns immediately. The result list reaches the
            // callback later on the worker, and the backend is chosen when the worker runs the
            // item.
            CheckWorker();
            GeocodeQueueItem item = new GeocodeQueueItem() { Key = key, Culture = culture, Query = query,
                UserState=userState, Callback = callback };
            _Queue.Enqueue(item);
        }

        /// <summary>
        /// This resolves a free-text query to candidate locations using whichever backend is
        /// current. Each backend has its own URL and XML layout, but all of them fill the same
        /// Location fields where they can. The list is created up front and returned in every case,
        /// so callers never get null.
        /// </summary>
        public static List<Location> Geocode(string key, string culture, string query)
        {
            // Results accumulate here. If an exception hits midway, the locations already added
            // are still returned.
            List<Location> results = new List<Location>();
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                // The query is inserted into the URL exactly as passed, with no encoding step
                // here, so spaces or "&" in it reach the service unchanged. The maxRes parameter
                // asks for at most 20 locations.
                string requestString = "http://dev.virtualearth.net/REST/v1/Locations?q=" + query + 
                    "&o=xml&c=" + culture + "&maxRes=20&key=" + key;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // HTTP error statuses surface as WebException and end in the empty catch, so
                    // they give an empty list.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        // Every Location element becomes one entry in reply order. An empty
                        // Resources element gives an empty list even when the status is 200.
                        List<XmlElement> locations = Helper.getElements(resources, "Location");
                        foreach (XmlElement location in locations)
                        {
                            // Each Bing location fills the same fields in the same order as the
                            // reverse-geocode parsing further down. A new field has to be added to
                            // all four copies of this block.
                            Location loc = new Location();
                            loc.Name = Helper.getElementValue(location, "Name", false);
                            XmlElement point = Helper.getElement(location, "Point", false);
                            loc.Point = new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false));
                            XmlElement bb = Helper.getElement(location, "BoundingBox", false);
                            loc.BoundingBox = new BoundingBox();
                            loc.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                            loc.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                            loc.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                            loc.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                            loc.EntityType = Helper.getElementValue(location, "EntityType", false);
                            XmlElement addr = Helper.getElement(location, "Address", false);
                            loc.AddressLine = Helper.getElementValue(addr, "AddressLine", false);
                            loc.AdminDistrict = Helper.getElementValue(addr, "AdminDistrict", false);
                            loc.AdminDistrict2 = Helper.getElementValue(addr, "AdminDistrict2", false);
                            loc.CountryRegion = Helper.getElementValue(addr, "CountryRegion", false);
                            loc.FormattedAddress = Helper.getElementValue(addr, "FormattedAddress", false);
                            loc.Locality = Helper.getElementValue(addr, "Locality", false);
                            loc.PostalCode = Helper.getElementValue(addr, "PostalCode", false);
                            loc.Confidence = Helper.getElementValue(location, "Confidence", false);
                            // A location is added only after all its fields are read, so a failure
                            // inside one element drops that element and every one after it.
                            results.Add(loc);
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbMapQuest)
            {
                // The culture argument is not sent on this branch, and the query is appended
                // unencoded as with the other backends.
                string requestString = "http://www.mapquestapi.com/geocoding/v1/address?key=" + key + "&location=" + query + "&outFormat=xml";
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    XmlElement info = Helper.getElement(result_doc.DocumentElement, "info", false);
                    // When the info element is missing or the status is non-zero, nothing is
                    // parsed and the empty list is returned without any exception.
                    if (info != null && Helper.getElementIntValue(info, "statusCode") == 0)
                    {
                        // The reply can hold several result groups, each with its own locations
                        // list. Both levels are flattened into one list in document order.
                        XmlElement resourceSet = Helper.getElement(result_doc.DocumentElement, "results", false);
                        List<XmlElement> geocode_results = Helper.getElements(resourceSet, "result");
                        // With two result groups of three locations each, for example, six
                        // Location entries come back in document order.
                        foreach (XmlElement geocode_result in geocode_results)
                        {
                            XmlElement resources = Helper.getElement(geocode_result, "locations", false);
                            List<XmlElement> locations = Helper.getElements(resources, "location");
                            foreach (XmlElement location in locations)
                            {
                                Location loc = new Location();
                                XmlElement point = Helper.getElement(location, "latLng", false);
                                loc.Point = new Point2D(Helper.getElementDoubleValue(point, "lng", false),
                                    Helper.getElementDoubleValue(point, "lat", false));
                                loc.AddressLine = Helper.getElementValue(location, "street", false);
                                loc.Locality = Helper.getElementValue(location, "adminArea5", false);
                                loc.AdminDistrict = Helper.getElementValue(location, "adminArea3", false);
                                loc.PostalCode = Helper.getElementValue(location, "postalCode", false);
                                loc.CountryRegion = Helper.getElementValue(location, "adminArea1", false);
                                // The display name is built from the parts, with each separator
                                // added only when the part before it is not empty. For example,
                                // street "Main St 1", postal code "12345", locality "Springfield"
                                // and country "US" give "Main St 1, 12345 Springfield, US".
                                // AdminDistrict and a space go before the country only when
                                // loc.Name, not yet assigned in this loop, equals "".
                                loc.Name = loc.AddressLine + (loc.AddressLine == "" ? "" : ", ") +
                                    loc.PostalCode + (loc.PostalCode == "" ? "" : " ") +
                                    loc.Locality + (loc.Locality == "" ? "" : ", ") + (loc.Name == "" ? loc.AdminDistrict+" " : "") +
                                    loc.CountryRegion;
                                // Unlike the rsbBing branch, BoundingBox, EntityType,
                                // FormattedAddress, AdminDistrict2 and Confidence are never set
                                // for this backend.
                                results.Add(loc);
                            }
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbGeofabrik)
            {
                // The key forms a path segment of the URL here rather than a parameter. The
                // addressdetails flag asks for the road, village and other address parts that are
                // parsed below.
                string requestString = "https://geocoding.geofabrik.de/" + key + "/search?" +
                    "q=" + query + "&format=xml&addressdetails=1";
                // The language parameter is added only for a non-empty culture. With null or "",
                // the service picks its own default language.
                if (!String.IsNullOrEmpty(culture))
                    requestString += "&accept-language=" + culture;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    List<XmlElement> locations = Helper.getElements(result_doc.DocumentElement, "place");
                    foreach (XmlElement location in locations)
                    {
                        Location loc = new Location();
                        // NaN is passed for a missing lon or lat attribute, so the point can hold
                        // NaN coordinates rather than zero. Callers should test for NaN before
                        // plotting.
                        loc.Point = new Point2D(Helper.getAttributeDoubleValue(location, "lon", Double.NaN),
                            Helper.getAttributeDoubleValue(location, "lat", Double.NaN));
                        // The service's full display_name string becomes the Name unchanged; this
                        // branch does not compose a name the way the MapQuest branch does.
                        loc.Name = Helper.getAttributeValue(location, "display_name", null);
                        // Road and house number are read with null passed as the default, so the
                        // null tests below can tell a missing element apart.
                        String element = Helper.getElementValue(location, "road", null, false);
                        String number = Helper.getElementValue(location, "house_number", null, false);
                        // For road "Station Road" and number "5", this gives "Station Road 5". A
                        // missing number leaves just the road, and a missing road leaves
                        // AddressLine unset even if a number exists.
                        if (element != null)
                            loc.AddressLine = element + (number != null ? " " + number : "");
                        // Locality takes the first non-empty value from village, town, city, then
                        // municipality. For example, a place with no village but with town
                        // "Lindau" gets Locality "Lindau", and only the municipality lookup passes
                        // "" instead of null.
                        element = Helper.getElementValue(location, "village", null, false);
                        if (!String.IsNullOrEmpty(element))
                            loc.Locality = element;
                        else
                        {
                            element = Helper.getElementValue(location, "town", null, false);
                            if (!String.IsNullOrEmpty(element))
                                loc.Locality = element;
                            else
                            {
                                element = Helper.getElementValue(location, "city", null, false);
                                if (!String.IsNullOrEmpty(element))
                                    loc.Locality = element;
                                else
                                    loc.Locality = Helper.getElementValue(location, "municipality", "", false);
                            }
                        }
                        // These raw settlement fields are stored separately from Locality, so
                        // callers can see every level the service returned and not only the one
                        // the fallback chose.
                        loc.Suburb = Helper.getElementValue(location, "suburb", null, false);
                        loc.Village = Helper.getElementValue(location, "village", null, false);
                        loc.Town = Helper.getElementValue(location, "town", null, false);
                        loc.City = Helper.getElementValue(location, "city", null, false);
                        loc.Municipality = Helper.getElementValue(location, "municipality", null, false);
                        // Country, postcode, county and state are read with the three-argument
                        // overload, unlike the lookups above that pass an explicit null.
                        loc.CountryRegion = Helper.getElementValue(location, "country", false);
                        loc.PostalCode = Helper.getElementValue(location, "postcode", false);
                        loc.AdminDistrict2 = Helper.getElementValue(location, "county", false);
                        loc.AdminDistrict = Helper.getElementValue(location, "state", false);
                        results.Add(loc);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            // Under an unlisted backend value, no branch runs and this list is empty.
            return results;
        }


        /// <summary>
        /// This is the awaitable counterpart of Geocode, with the same three backend branches, URLs
        /// and field mapping. The Task always completes with a list, possibly empty, and never
        /// faults.
        /// </summary>
        public static async Task<List<Location>> GeocodeAsync2(string key, string culture, string query)
        {
            // The list exists before any branch, so every exit, including the empty catches and
            // unsupported backends, returns a non-null list.
            List<Location> resultList = new List<Location>();
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                string requestString = "http://dev.virtualearth.net/REST/v1/Locations?q=" + query + 
                    "&o=xml&c=" + culture + "&maxRes=20&key=" + key;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // HttpWebRequest.Timeout does not apply to the asynchronous GetResponseAsync,
                    // so the 5000 ms value set above does not limit this await.
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        List<XmlElement> locations = Helper.getElements(resources, "Location");
                        foreach (XmlElement location in locations)
                        {
                            Location loc = new Location();
                            loc.Name = Helper.getElementValue(location, "Name", false);
                            XmlElement point = Helper.getElement(location, "Point", false);
                            loc.Point = new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false));
                            XmlElement bb = Helper.getElement(location, "BoundingBox", false);
                            loc.BoundingBox = new BoundingBox();
                            loc.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                            loc.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                            loc.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                            loc.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                            loc.EntityType = Helper.getElementValue(location, "EntityType", false);
                            XmlElement addr = Helper.getElement(location, "Address", false);
                            loc.AddressLine = Helper.getElementValue(addr, "AddressLine", false);
                            loc.AdminDistrict = Helper.getElementValue(addr, "AdminDistrict", false);
                            loc.AdminDistrict2 = Helper.getElementValue(addr, "AdminDistrict2", false);
                            loc.CountryRegion = Helper.getElementValue(addr, "CountryRegion", false);
                            loc.FormattedAddress = Helper.getElementValue(addr, "FormattedAddress", false);
                            loc.Locality = Helper.getElementValue(addr, "Locality", false);
                            loc.PostalCode = Helper.getElementValue(addr, "PostalCode", false);
                            loc.Confidence = Helper.getElementValue(location, "Confidence", false);
                            resultList.Add(loc);
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbMapQuest)
            {
                // This is the same reverse-free address URL as the synchronous branch. Culture is
                // ignored here too.
                string requestString = "http://www.mapquestapi.com/geocoding/v1/address?key=" + key + "&location=" + query + "&outFormat=xml";
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // Awaiting here releases the calling thread while the response is pending. The
                    // MapQuest parsing below then runs synchronously once the response arrives.
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    XmlElement info = Helper.getElement(result_doc.DocumentElement, "info", false);
                    if (info != null && Helper.getElementIntValue(info, "statusCode") == 0)
                    {
                        XmlElement resourceSet = Helper.getElement(result_doc.DocumentElement, "results", false);
                        List<XmlElement> geocode_results = Helper.getElements(resourceSet, "result");
                        foreach (XmlElement geocode_result in geocode_results)
                        {
                            XmlElement resources = Helper.getElement(geocode_result, "locations", false);
                            List<XmlElement> locations = Helper.getElements(resources, "location");
                            foreach (XmlElement location in locations)
                            {
                                Location loc = new Location();
                                XmlElement point = Helper.getElement(location, "latLng", false);
                                loc.Point = new Point2D(Helper.getElementDoubleValue(point, "lng", false),
                                    Helper.getElementDoubleValue(point, "lat", false));
                                loc.AddressLine = Helper.getElementValue(location, "street", false);
                                loc.Locality = Helper.getElementValue(location, "adminArea5", false);
                                loc.AdminDistrict = Helper.getElementValue(location, "adminArea3", false);
                                loc.PostalCode = Helper.getElementValue(location, "postalCode", false);
                                loc.CountryRegion = Helper.getElementValue(location, "adminArea1", false);
                                // This is the same name composition as in Geocode, so both
                                // versions give the same Name for the same reply. An edit to one
                                // has to be copied to the other.
                                loc.Name = loc.AddressLine + (loc.AddressLine == "" ? "" : ", ") +
                                    loc.PostalCode + (loc.PostalCode == "" ? "" : " ") +
                                    loc.Locality + (loc.Locality == "" ? "" : ", ") + (loc.Name == "" ? loc.AdminDistrict + " " : "") +
                                    loc.CountryRegion;
                                resultList.Add(loc);
                            }
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbGeofabrik)
            {
                string requestString = "https://geocoding.geofabrik.de/" + key + "/search?" +
                    "q=" + query + "&format=xml&addressdetails=1";
                if (!String.IsNullOrEmpty(culture))
                    requestString += "&accept-language=" + culture;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // The await is shared by all three branches in the same way. Only the URL and
                    // the parsing that follows differ by backend.
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    List<XmlElement> locations = Helper.getElements(result_doc.DocumentElement, "place");
                    foreach (XmlElement location in locations)
                    {
                        Location loc = new Location();
                        // Missing attributes give NaN coordinates here too. The list can therefore
                        // contain locations with a name but no usable point.
                        loc.Point = new Point2D(Helper.getAttributeDoubleValue(location, "lon", Double.NaN),
                            Helper.getAttributeDoubleValue(location, "lat", Double.NaN));
                        loc.Name = Helper.getAttributeValue(location, "display_name", null);
                        String element = Helper.getElementValue(location, "road", null, false);
                        String number = Helper.getElementValue(location, "house_number", null, false);
                        if (element != null)
                            loc.AddressLine = element + (number != null ? " " + number : "");
                        element = Helper.getElementValue(location, "village", null, false);
                        if (!String.IsNullOrEmpty(element))
                            loc.Locality = element;
                        else
                        {
                            element = Helper.getElementValue(location, "town", null, false);
                            if (!String.IsNullOrEmpty(element))
                                loc.Locality = element;
                            else
                            {
                                element = Helper.getElementValue(location, "city", null, false);
                                if (!String.IsNullOrEmpty(element))
                                    loc.Locality = element;
                                else
                                    loc.Locality = Helper.getElementValue(location, "municipality", "", false);
                            }
                        }
                        loc.Suburb = Helper.getElementValue(location, "suburb", null, false);
                        loc.Village = Helper.getElementValue(location, "village", null, false);
                        loc.Town = Helper.getElementValue(location, "town", null, false);
                        loc.City = Helper.getElementValue(location, "city", null, false);
                        loc.Municipality = Helper.getElementValue(location, "municipality", null, false);
                        loc.CountryRegion = Helper.getElementValue(location, "country", false);
                        loc.PostalCode = Helper.getElementValue(location, "postcode", false);
                        loc.AdminDistrict2 = Helper.getElementValue(location, "county", false);
                        loc.AdminDistrict = Helper.getElementValue(location, "state", false);
                        resultList.Add(loc);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            // This holds the locations parsed before any exception, or none.
            return resultList;
        }







        // ReverseGeocode

        public static void ReverseGeocodeAsync(string key, string culture, Point2D p, object state, ReverseGeocodeResultHandler cb)
        {
            // This queues a ReverseGeocode call for point p and returns at once. The single
            // Location, or null, is delivered to cb with state once the worker reaches the item.
            CheckWorker();
            ReverseGeocodeQueueItem item = new ReverseGeocodeQueueItem() { Key = key, Culture = culture, Point = p,
                UserState = state, Callback = cb };
            _Queue.Enqueue(item);
        }


        /// <summary>
        /// This looks up the address nearest a point and returns one Location: the first one for
        /// rsbBing and rsbMapQuest, and the single result for rsbGeofabrik. Null comes back on
        /// failure, on no match, or for an unsupported backend.
        /// </summary>
        public static Location ReverseGeocode(string key, string culture, Point2D p)
        {
            // The "." decimal separator is created once before the branches because every backend
            // puts the coordinates in the URL.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                // The coordinates form part of the path as "Y,X", each with seven decimals; for
                // example Y 52.52 and X 13.405 become "52.5200000,13.4050000".
                string requestString = "http://dev.virtualearth.net/REST/v1/Locations/" + p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi) +
                    "?c=" + culture + "&o=xml&key=" + key;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        List<XmlElement> locations = Helper.getElements(resources, "Location");
                        // The count is checked first so that locations[0] is never read on an
                        // empty reply. Without a match, control falls through to the final null.
                        if (locations.Count > 0)
                        {
                            Location loc = new Location();
                            // Only the first location is used. Any further candidates the service
                            // returns are ignored.
                            XmlElement location = locations[0];
                            loc.Name = Helper.getElementValue(location, "Name", false);
                            XmlElement point = Helper.getElement(location, "Point", false);
                            loc.Point = new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false));
                            XmlElement bb = Helper.getElement(location, "BoundingBox", false);
                            loc.BoundingBox = new BoundingBox();
                            loc.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                            loc.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                            loc.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                            loc.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                            loc.EntityType = Helper.getElementValue(location, "EntityType", false);
                            XmlElement addr = Helper.getElement(location, "Address", false);
                            loc.AddressLine = Helper.getElementValue(addr, "AddressLine", false);
                            loc.AdminDistrict = Helper.getElementValue(addr, "AdminDistrict", false);
                            loc.AdminDistrict2 = Helper.getElementValue(addr, "AdminDistrict2", false);
                            loc.CountryRegion = Helper.getElementValue(addr, "CountryRegion", false);
                            loc.FormattedAddress = Helper.getElementValue(addr, "FormattedAddress", false);
                            loc.Locality = Helper.getElementValue(addr, "Locality", false);
                            loc.PostalCode = Helper.getElementValue(addr, "PostalCode", false);
                            loc.Confidence = Helper.getElementValue(location, "Confidence", false);
                            // The first Bing location returns from inside the try. A status other
                            // than 200 or an empty location list falls through to the final return
                            // null.
                            return loc;
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                    // This branch makes the exception path explicit, and the result is the same
                    // null that falling through would reach.
                    return null;
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbMapQuest)
            {
                // The reverse endpoint takes the point as "location=Y,X" in the same seven-decimal
                // form used for Bing.
                string requestString = "http://www.mapquestapi.com/geocoding/v1/reverse?key=" + key + "&location=" + 
                    p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi)+ "&outFormat=xml";
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    XmlElement info = Helper.getElement(result_doc.DocumentElement, "info", false);
                    // The success test is the same as for MapQuest geocoding: an info element must
                    // exist and its statusCode must be 0.
                    if (info != null && Helper.getElementIntValue(info, "statusCode") == 0)
                    {
                        XmlElement resourceSet = Helper.getElement(result_doc.DocumentElement, "results", false);
                        List<XmlElement> geocode_results = Helper.getElements(resourceSet, "result");
                        // The nested loops only serve to reach the first location. The return
                        // inside the inner loop leaves on the first element found, and empty
                        // groups fall through to the final null.
                        foreach (XmlElement geocode_result in geocode_results)
                        {
                            XmlElement resources = Helper.getElement(geocode_result, "locations", false);
                            List<XmlElement> locations = Helper.getElements(resources, "location");
                            foreach (XmlElement location in locations)
                            {
                                Location loc = new Location();
                                XmlElement point = Helper.getElement(location, "latLng", false);
                                loc.Point = new Point2D(Helper.getElementDoubleValue(point, "lng", false),
                                    Helper.getElementDoubleValue(point, "lat", false));
                                loc.AddressLine = Helper.getElementValue(location, "street", false);
                                loc.Locality = Helper.getElementValue(location, "adminArea5", false);
                                loc.AdminDistrict = Helper.getElementValue(location, "adminArea3", false);
                                loc.PostalCode = Helper.getElementValue(location, "postalCode", false);
                                loc.CountryRegion = Helper.getElementValue(location, "adminArea1", false);
                                loc.Name = loc.AddressLine + (loc.AddressLine == "" ? "" : ", ") +
                                    loc.PostalCode + (loc.PostalCode == "" ? "" : " ") +
                                    loc.Locality + (loc.Locality == "" ? "" : ", ") + (loc.Name == "" ? loc.AdminDistrict + " " : "") +
                                    loc.CountryRegion;
                                // The first MapQuest location wins, and its Name is composed
                                // exactly as in the forward geocoder.
                                return loc;
                            }
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbGeofabrik)
            {
                // Latitude and longitude go in separate lat and lon parameters here, again as Y
                // and X with seven decimals.
                string requestString = "https://geocoding.geofabrik.de/" + key + "/reverse?" +
                    "lat=" + p.Y.ToString("F7", nfi) + "&lon=" + p.X.ToString("F7", nfi) + "&format=xml&addressdetails=1";
                // As in Geocode, the language parameter is added only for a non-empty culture.
                if (!String.IsNullOrEmpty(culture))
                    requestString += "&accept-language=" + culture;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    Location loc = new Location();
                    // The reply is expected to have one result element, which carries the
                    // coordinates as attributes and the display text as its value.
                    XmlElement element = Helper.getElement(result_doc.DocumentElement, "result", false);
                    if (element != null)
                    {
                        loc.Point = new Point2D(Helper.getAttributeDoubleValue(element, "lon", Double.NaN),
                            Helper.getAttributeDoubleValue(element, "lat", Double.NaN));
                        // The Name is read from the result element's value through the root
                        // element rather than through the element variable. It is still the same
                        // result element found just above.
                        loc.Name = Helper.getElementValue(result_doc.DocumentElement, "result", false);
                    }
                    // The variable is reused for addressparts. A reply without it keeps the point
                    // and name but leaves every address field unset.
                    element = Helper.getElement(result_doc.DocumentElement, "addressparts", false);
                    if (element != null)
                    {
                        String elem = Helper.getElementValue(element, "road", null, false);
                        String number = Helper.getElementValue(element, "house_number", null, false);
                        // This follows the same rule as forward geocoding: road plus a space and
                        // the house number when both exist, and the road alone when only the road
                        // exists.
                        if (elem != null)
                            loc.AddressLine = elem + (number != null ? " "+number : "");
                        // This is the same village, town, city, municipality fallback as in
                        // Geocode, applied to the addressparts element instead of a place element.
                        elem = Helper.getElementValue(element, "village", null, false);
                        if (!String.IsNullOrEmpty(elem))
                            loc.Locality = elem;
                        else
                        {
                            elem = Helper.getElementValue(element, "town", null, false);
                            if (!String.IsNullOrEmpty(elem))
                                loc.Locality = elem;
                            else
                            {
                                elem = Helper.getElementValue(element, "city", null, false);
                                if (!String.IsNullOrEmpty(elem))
                                    loc.Locality = elem;
                                else
                                    loc.Locality = Helper.getElementValue(element, "municipality", "", false);
                            }
                        }
                        loc.Suburb = Helper.getElementValue(element, "suburb", null, false);
                        loc.Village = Helper.getElementValue(element, "village", null, false);
                        loc.Town = Helper.getElementValue(element, "town", null, false);
                        loc.City = Helper.getElementValue(element, "city", null, false);
                        loc.Municipality = Helper.getElementValue(element, "municipality", null, false);
                        loc.CountryRegion = Helper.getElementValue(element, "country", false);
                        loc.PostalCode = Helper.getElementValue(element, "postcode", false);
                        loc.AdminDistrict2 = Helper.getElementValue(element, "county", false);
                        loc.AdminDistrict = Helper.getElementValue(element, "state", false);
                    }
                    // For rsbGeofabrik a Location is always returned after a successful load, even
                    // when neither result nor addressparts was found. Only an exception gives null
                    // on this branch.
                    return loc;
                }
                catch (Exception ex)
                {
                }
            }
            // This is reached after an empty Geofabrik catch, after a Bing or MapQuest reply with
            // no usable location, or when Backend matches no branch.
            return null;
        }


        /// <summary>
        /// This is the awaitable counterpart of ReverseGeocode, with the same URLs, first-match
        /// rule and field mapping. The Task completes with the Location or null and never faults
        /// from request or parse errors.
        /// </summary>
        public static async Task<Location> ReverseGeocodeAsync2(string key, string culture, Point2D p)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            if (Maps.RestServices.Backend == RestServiceBackend.rsbBing)
            {
                string requestString = "http://dev.virtualearth.net/REST/v1/Locations/" + p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi) +
                    "?c=" + culture + "&o=xml&key=" + key;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    // The request timeout set above does not apply to this asynchronous wait. The
                    // response read and parsing after it run synchronously on the continuation.
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                    {
                        XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                        XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                        XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                        List<XmlElement> locations = Helper.getElements(resources, "Location");
                        // This applies the same guard as the synchronous version, so an empty Bing
                        // reply gives null rather than an index exception.
                        if (locations.Count > 0)
                        {
                            Location loc = new Location();
                            XmlElement location = locations[0];
                            loc.Name = Helper.getElementValue(location, "Name", false);
                            XmlElement point = Helper.getElement(location, "Point", false);
                            loc.Point = new Point2D(Helper.getElementDoubleValue(point, "Longitude", false),
                                Helper.getElementDoubleValue(point, "Latitude", false));
                            XmlElement bb = Helper.getElement(location, "BoundingBox", false);
                            loc.BoundingBox = new BoundingBox();
                            loc.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                            loc.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                            loc.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                            loc.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                            loc.EntityType = Helper.getElementValue(location, "EntityType", false);
                            XmlElement addr = Helper.getElement(location, "Address", false);
                            loc.AddressLine = Helper.getElementValue(addr, "AddressLine", false);
                            loc.AdminDistrict = Helper.getElementValue(addr, "AdminDistrict", false);
                            loc.AdminDistrict2 = Helper.getElementValue(addr, "AdminDistrict2", false);
                            loc.CountryRegion = Helper.getElementValue(addr, "CountryRegion", false);
                            loc.FormattedAddress = Helper.getElementValue(addr, "FormattedAddress", false);
                            loc.Locality = Helper.getElementValue(addr, "Locality", false);
                            loc.PostalCode = Helper.getElementValue(addr, "PostalCode", false);
                            loc.Confidence = Helper.getElementValue(location, "Confidence", false);
                            return loc;
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                    // Returning null directly from the catch gives the same result as the
                    // synchronous method's fall-through.
                    return null;
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbMapQuest)
            {
                // This is the same request as the synchronous MapQuest reverse branch. Both need
                // the same change if the URL format changes.
                string requestString = "http://www.mapquestapi.com/geocoding/v1/reverse?key=" + key + "&location=" +
                    p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi) + "&outFormat=xml";
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    XmlElement info = Helper.getElement(result_doc.DocumentElement, "info", false);
                    if (info != null && Helper.getElementIntValue(info, "statusCode") == 0)
                    {
                        XmlElement resourceSet = Helper.getElement(result_doc.DocumentElement, "results", false);
                        List<XmlElement> geocode_results = Helper.getElements(resourceSet, "result");
                        foreach (XmlElement geocode_result in geocode_results)
                        {
                            XmlElement resources = Helper.getElement(geocode_result, "locations", false);
                            List<XmlElement> locations = Helper.getElements(resources, "location");
                            foreach (XmlElement location in locations)
                            {
                                Location loc = new Location();
                                XmlElement point = Helper.getElement(location, "latLng", false);
                                loc.Point = new Point2D(Helper.getElementDoubleValue(point, "lng", false),
                                    Helper.getElementDoubleValue(point, "lat", false));
                                loc.AddressLine = Helper.getElementValue(location, "street", false);
                                loc.Locality = Helper.getElementValue(location, "adminArea5", false);
                                loc.AdminDistrict = Helper.getElementValue(location, "adminArea3", false);
                                loc.PostalCode = Helper.getElementValue(location, "postalCode", false);
                                loc.CountryRegion = Helper.getElementValue(location, "adminArea1", false);
                                loc.Name = loc.AddressLine + (loc.AddressLine == "" ? "" : ", ") +
                                    loc.PostalCode + (loc.PostalCode == "" ? "" : " ") +
                                    loc.Locality + (loc.Locality == "" ? "" : ", ") + (loc.Name == "" ? loc.AdminDistrict + " " : "") +
                                    loc.CountryRegion;
                                // The first MapQuest location is returned, and the remaining
                                // results and groups are not read.
                                return loc;
                            }
                        }
                    }
                    // End Result parsing
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else if (Maps.RestServices.Backend == RestServiceBackend.rsbGeofabrik)
            {
                // This matches the synchronous URL. Culture is appended below only when it is
                // non-empty.
                string requestString = "https://geocoding.geofabrik.de/" + key + "/reverse?" +
                    "lat=" + p.Y.ToString("F7", nfi) + "&lon=" + p.X.ToString("F7", nfi) + "&format=xml&addressdetails=1";
                if (!String.IsNullOrEmpty(culture))
                    requestString += "&accept-language=" + culture;
                try
                {
                    // Make call to REST API
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                    request.Method = "GET";
                    request.Timeout = 5000;
                    request.ContentType = "text/plain; charset=utf-8";
                    HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                    // Load Xml
                    XmlDocument result_doc = new XmlDocument();
                    result_doc.Load(response.GetResponseStream());
                    // Parse Result
                    Location loc = new Location();
                    // Result and addressparts are read independently, so either one can be missing
                    // without losing the data from the other.
                    XmlElement element = Helper.getElement(result_doc.DocumentElement, "result", false);
                    if (element != null)
                    {
                        loc.Point = new Point2D(Helper.getAttributeDoubleValue(element, "lon", Double.NaN),
                            Helper.getAttributeDoubleValue(element, "lat", Double.NaN));
                        loc.Name = Helper.getElementValue(result_doc.DocumentElement, "result", false);
                    }
                    element = Helper.getElement(result_doc.DocumentElement, "addressparts", false);
                    if (element != null)
                    {
                        String elem = Helper.getElementValue(element, "road", null, false);
                        String number = Helper.getElementValue(element, "house_number", null, false);
                        if (elem != null)
                            loc.AddressLine = elem + (number != null ? " "+number : "");
                        elem = Helper.getElementValue(element, "village", null, false);
                        if (!String.IsNullOrEmpty(elem))
                            loc.Locality = elem;
                        else
                        {
                            elem = Helper.getElementValue(element, "town", null, false);
                            if (!String.IsNullOrEmpty(elem))
                                loc.Locality = elem;
                            else
                            {
                                elem = Helper.getElementValue(element, "city", null, false);
                                if (!String.IsNullOrEmpty(elem))
                                    loc.Locality = elem;
                                else
                                    loc.Locality = Helper.getElementValue(element, "municipality", "", false);
                            }
                        }
                        loc.Suburb = Helper.getElementValue(element, "suburb", null, false);
                        loc.Village = Helper.getElementValue(element, "village", null, false);
                        loc.Town = Helper.getElementValue(element, "town", null, false);
                        loc.City = Helper.getElementValue(element, "city", null, false);
                        loc.Municipality = Helper.getElementValue(element, "municipality", null, false);
                        loc.CountryRegion = Helper.getElementValue(element, "country", false);
                        loc.PostalCode = Helper.getElementValue(element, "postcode", false);
                        loc.AdminDistrict2 = Helper.getElementValue(element, "county", false);
                        loc.AdminDistrict = Helper.getElementValue(element, "state", false);
                    }
                    // A non-null Location, possibly with only some fields set, whenever the load
                    // succeeded.
                    return loc;
                }
                catch (Exception ex)
                {
                    // The catch here returns null directly, the same value the synchronous version
                    // reaches after its empty catch.
                    return null;
                }
            }
            // This is reached only when Bing or MapQuest found no usable location or when Backend
            // matches no branch.
            return null;
        }









        // Imagery Metadata

        public static ImageryMetadata GetImageryMetadata(string key, string culture, string style, bool imageryProviders)
        {
            // This fetches the tile URL template and zoom range for one imagery style from the
            // rsbBing metadata endpoint, whatever Backend is set to. Provider attributions and
            // coverage areas are also fetched when imageryProviders is true. It returns null on a
            // non-200 status or on any exception.
            string requestString;
            // The two URLs differ only by the include parameter. Without it the reply carries no
            // providers, and ImageryProviders is left unset.
            if (imageryProviders)
                requestString = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/" + style + "?include=ImageryProviders&" +
                    "output=xml&c=" + culture + "&key=" + key;
            else
                requestString = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/" + style + "?" +
                    "output=xml&c=" + culture + "&key=" + key;
            // Unlike the other catches in this class, this one and the final return both yield
            // null, so a null result does not say which case occurred.
            try
            {
                // Make call to REST API
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                request.Method = "GET";
                // No Timeout is set on this request, so the HttpWebRequest default applies instead
                // of the 5000 ms used for the other requests.
                request.ContentType = "text/plain; charset=utf-8";
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // Load Xml
                XmlDocument result_doc = new XmlDocument();
                result_doc.Load(response.GetResponseStream());
                // The ImageryMetadata object is only created once the status is 200, so a non-null
                // return always means a successful status.
                if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                {
                    ImageryMetadata result = new ImageryMetadata();
                    // The logo URI is read directly under the root element, outside the
                    // ResourceSets nesting the other fields come from.
                    result.BrandLogoUri = Helper.getElementValue(result_doc.DocumentElement, "BrandLogoUri", false);
                    XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                    XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                    XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                    // This descends the same ResourceSets, ResourceSet, Resources chain as the
                    // other Bing calls, ending at the first ImageryMetadata resource.
                    XmlElement imageryMetadata = Helper.getElement(resources, "ImageryMetadata", false);
                    result.ImageUrl = Helper.getElementValue(imageryMetadata, "ImageUrl", false);
                    XmlElement imageUrlSubdomains = Helper.getElement(imageryMetadata, "ImageUrlSubdomains", false);
                    List<String> subdomains = new List<String>();
                    // Every child of ImageUrlSubdomains is cast to XmlElement and contributes its
                    // text as one subdomain, kept in document order.
                    foreach (XmlElement subDomain in imageUrlSubdomains.ChildNodes)
                        subdomains.Add(subDomain.InnerText);
                    // This stores an array copy, so the list used while parsing is not shared with
                    // the result.
                    result.ImageUrlSubdomains = subdomains.ToArray();
                    result.ImageWidth = Helper.getElementIntValue(imageryMetadata, "ImageWidth");
                    result.ImageHeight = Helper.getElementIntValue(imageryMetadata, "ImageHeight");
                    result.ZoomMin = Helper.getElementIntValue(imageryMetadata, "ZoomMin");
                    result.ZoomMax = Helper.getElementIntValue(imageryMetadata, "ZoomMax");
                    // Providers are parsed only when they were requested, because only then does
                    // the URL ask the service to include them.
                    if (imageryProviders)
                    {
                        List<XmlElement> imageryProvs = Helper.getElements(imageryMetadata, "ImageryProvider");
                        List<ImageryProvider> iryProvs = new List<ImageryProvider>();
                        foreach (XmlElement imageryProv in imageryProvs)
                        {
                            ImageryProvider iryProv = new ImageryProvider();
                            iryProv.Attribution = Helper.getElementValue(imageryProv, "Attribution", false);
                            // Each provider can list several coverage areas. Each becomes a
                            // CoverageArea with its own zoom range and bounding box.
                            List<XmlElement> coverageAreas = Helper.getElements(imageryProv, "CoverageArea");
                            List<CoverageArea> covAreas = new List<CoverageArea>();
                            foreach (XmlElement coverageArea in coverageAreas)
                            {
                                CoverageArea covArea = new CoverageArea();
                                covArea.ZoomMin = Helper.getElementIntValue(coverageArea, "ZoomMin");
                                covArea.ZoomMax = Helper.getElementIntValue(coverageArea, "ZoomMax");
                                XmlElement bb = Helper.getElement(coverageArea, "BoundingBox", false);
                                covArea.BoundingBox = new Maps.BoundingBox();
                                covArea.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                                covArea.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                                covArea.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                                covArea.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                                covAreas.Add(covArea);
                            }
                            // This array is empty, not null, when a provider has no CoverageArea
                            // elements.
                            iryProv.CoverageAreas = covAreas.ToArray();
                            iryProvs.Add(iryProv);
                        }
                        // This is one ImageryProvider per element in reply order, each holding its
                        // attribution text and coverage areas.
                        result.ImageryProviders = iryProvs.ToArray();
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request, the XML load, the cast in the subdomain loop or any
                // field read all end here as null.
                return null;
            }
            // This is reached only when the reply loaded but StatusCode was not 200.
            return null;
        }


        /// <summary>
        /// This is the awaitable form of GetImageryMetadata with the same URLs and parsing. Like
        /// it, it ignores Backend and yields null on any failure or a non-200 status.
        /// </summary>
        public static async Task<ImageryMetadata> GetImageryMetadataAsync(string key, string culture, string style, bool imageryProviders)
        {
            string requestString;
            if (imageryProviders)
                requestString = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/" + style + "?include=ImageryProviders&" +
                    "output=xml&c=" + culture + "&key=" + key;
            else
                requestString = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/" + style + "?" +
                    "output=xml&c=" + culture + "&key=" + key;
            try
            {
                // Make call to REST API
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                request.Method = "GET";
                request.ContentType = "text/plain; charset=utf-8";
                // Only the response wait is awaited. Parsing runs synchronously afterwards, and no
                // timeout is set for the await.
                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                // Load Xml
                XmlDocument result_doc = new XmlDocument();
                result_doc.Load(response.GetResponseStream());
                if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                {
                    ImageryMetadata result = new ImageryMetadata();
                    result.BrandLogoUri = Helper.getElementValue(result_doc.DocumentElement, "BrandLogoUri", false);
                    XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                    XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                    XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                    XmlElement imageryMetadata = Helper.getElement(resources, "ImageryMetadata", false);
                    result.ImageUrl = Helper.getElementValue(imageryMetadata, "ImageUrl", false);
                    XmlElement imageUrlSubdomains = Helper.getElement(imageryMetadata, "ImageUrlSubdomains", false);
                    List<String> subdomains = new List<String>();
                    // As in the synchronous method, each child becomes one subdomain string in
                    // document order.
                    foreach (XmlElement subDomain in imageUrlSubdomains.ChildNodes)
                        subdomains.Add(subDomain.InnerText);
                    result.ImageUrlSubdomains = subdomains.ToArray();
                    result.ImageWidth = Helper.getElementIntValue(imageryMetadata, "ImageWidth");
                    result.ImageHeight = Helper.getElementIntValue(imageryMetadata, "ImageHeight");
                    result.ZoomMin = Helper.getElementIntValue(imageryMetadata, "ZoomMin");
                    result.ZoomMax = Helper.getElementIntValue(imageryMetadata, "ZoomMax");
                    // This is the same provider parsing, done only when the include parameter was
                    // part of the request.
                    if (imageryProviders)
                    {
                        List<XmlElement> imageryProvs = Helper.getElements(imageryMetadata, "ImageryProvider");
                        List<ImageryProvider> iryProvs = new List<ImageryProvider>();
                        foreach (XmlElement imageryProv in imageryProvs)
                        {
                            ImageryProvider iryProv = new ImageryProvider();
                            iryProv.Attribution = Helper.getElementValue(imageryProv, "Attribution", false);
                            List<XmlElement> coverageAreas = Helper.getElements(imageryProv, "CoverageArea");
                            List<CoverageArea> covAreas = new List<CoverageArea>();
                            foreach (XmlElement coverageArea in coverageAreas)
                            {
                                CoverageArea covArea = new CoverageArea();
                                covArea.ZoomMin = Helper.getElementIntValue(coverageArea, "ZoomMin");
                                covArea.ZoomMax = Helper.getElementIntValue(coverageArea, "ZoomMax");
                                XmlElement bb = Helper.getElement(coverageArea, "BoundingBox", false);
                                covArea.BoundingBox = new Maps.BoundingBox();
                                covArea.BoundingBox.SouthLatitude = Helper.getElementDoubleValue(bb, "SouthLatitude", false);
                                covArea.BoundingBox.WestLongitude = Helper.getElementDoubleValue(bb, "WestLongitude", false);
                                covArea.BoundingBox.NorthLatitude = Helper.getElementDoubleValue(bb, "NorthLatitude", false);
                                covArea.BoundingBox.EastLongitude = Helper.getElementDoubleValue(bb, "EastLongitude", false);
                                covAreas.Add(covArea);
                            }
                            iryProv.CoverageAreas = covAreas.ToArray();
                            iryProvs.Add(iryProv);
                        }
                        result.ImageryProviders = iryProvs.ToArray();
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            // This is the non-200 outcome, and it is the same null that the catch gives.
            return null;
        }




        // Elevation

        public static void GetElevationAsync(string key, List<Point3D> points, object state, GetElevationResultHandler cb)
        {
            // This queues one elevation lookup for the given list and returns at once. No Culture
            // is stored because the elevation request does not use one. The worker later passes
            // either the same list with Z filled or null to cb.
            CheckWorker();
            // The item keeps a reference to the caller's list, so changing the list before the
            // worker runs changes what is sent.
            GetElevationQueueItem item = new GetElevationQueueItem()
            {
                Key = key, Points = points, UserState = state, Callback = cb
            };
            _Queue.Enqueue(item);
        }


        /// <summary>
        /// This asks the rsbBing elevation endpoint for heights at every point in one POST and
        /// writes them into each point's Z in list order. It returns true only when the reply has
        /// exactly one elevation per point. It ignores Backend and never reassigns the ref
        /// parameter itself.
        /// </summary>
        public static bool GetElevation(string key, ref List<Point3D> points)
        {
            // The key and output format go in the query string, while the coordinates travel in
            // the request body built below.
            string requestString = "http://dev.virtualearth.net/REST/v1/Elevation/List?" +
                "key=" + key + "&output=xml";
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // The pairs are joined with commas into one flat list, each pair as Y then X. For
            // points (X 8.5, Y 47.3) and (X 8.6, Y 47.4) the string is
            // "47.3000000,8.5000000,47.4000000,8.6000000".
            string pointString = "";
            foreach (Point3D p in points)
            {
                if (pointString != "")
                    pointString += ",";
                // Seven decimals with the fixed "." separator keep the body parseable regardless
                // of the current culture.
                pointString += p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi);
            }
            // The prefix makes the body a single points field. An empty list still sends "points="
            // with no values.
            pointString = "points=" + pointString;
            try
            {
                // Make call to REST API
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                // POST carries the coordinate list in the body rather than the URL, so the number
                // of points is not limited by URL length.
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                // The body holds only ASCII digits, dots, commas and the prefix, so the UTF-8 byte
                // count equals the character count.
                byte[] formContent = Encoding.UTF8.GetBytes(pointString);
                // ContentLength must be set before the request stream is opened, and it must match
                // the bytes written below, or the request fails.
                request.ContentLength = formContent.Length;
                // Writing the body here sends it before GetResponse is called. No Timeout is set
                // on this request, so the default applies.
                request.GetRequestStream().Write(formContent, 0, formContent.Length);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // Load Xml
                XmlDocument result_doc = new XmlDocument();
                result_doc.Load(response.GetResponseStream());
                // The service status must be 200 before any elevation is read. Otherwise the
                // method falls through to false and leaves every point untouched.
                if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                {
                    XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                    XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                    XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                    XmlElement elevationData = Helper.getElement(resources, "ElevationData", false);
                    XmlElement elevations = Helper.getElement(elevationData, "Elevations", false);
                    // This is a one-to-one rule: elevations are matched to points by position
                    // only. When the counts differ, for example 3 points and 2 elevations, no Z is
                    // written and false is returned.
                    if (elevations.ChildNodes.Count == points.Count)
                    {
                        for (int i = 0; i < elevations.ChildNodes.Count; i++)
                        {
                            // Reading the element, setting Z and storing it back at the same index
                            // updates the list whether Point3D is a value type or a reference
                            // type.
                            Point3D c = points[i];
                            c.Z = Helper.getElementIntValue((XmlElement)elevations.ChildNodes[i], null);
                            points[i] = c;
                        }
                        // True means every point in the list now carries the elevation returned at
                        // its index.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // This covers a non-200 status, a count mismatch, or any exception. An exception
            // partway through the loop can leave earlier points already updated.
            return false;
        }


        /// <summary>
        /// This is the awaitable variant of GetElevation. It fills the Z values in the same list
        /// and returns that list, or null on failure, instead of a bool.
        /// </summary>
        public static async Task<List<Point3D>> GetElevationAsync2(string key, List<Point3D> points)
        {
            string requestString = "http://dev.virtualearth.net/REST/v1/Elevation/List?" +
                "key=" + key + "&output=xml";
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            string pointString = "";
            foreach (Point3D p in points)
            {
                if (pointString != "")
                    pointString += ",";
                pointString += p.Y.ToString("F7", nfi) + "," + p.X.ToString("F7", nfi);
            }
            // The body format is identical to GetElevation's, so both methods build the same
            // request for the same points.
            pointString = "points=" + pointString;
            try
            {
                // Make call to REST API
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestString);
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                byte[] formContent = Encoding.UTF8.GetBytes(pointString);
                request.ContentLength = formContent.Length;
                // The request body is still written synchronously before the asynchronous wait for
                // the response starts.
                request.GetRequestStream().Write(formContent, 0, formContent.Length);
                // Only the response wait is awaited, and HttpWebRequest.Timeout does not limit it.
                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                // Load Xml
                XmlDocument result_doc = new XmlDocument();
                result_doc.Load(response.GetResponseStream());
                if (Helper.getElementIntValue(result_doc.DocumentElement, "StatusCode") == 200)
                {
                    XmlElement resourceSets = Helper.getElement(result_doc.DocumentElement, "ResourceSets", false);
                    XmlElement resourceSet = Helper.getElement(resourceSets, "ResourceSet", false);
                    XmlElement resources = Helper.getElement(resourceSet, "Resources", false);
                    XmlElement elevationData = Helper.getElement(resources, "ElevationData", false);
                    XmlElement elevations = Helper.getElement(elevationData, "Elevations", false);
                    // Elevations are matched to points by position only. When the counts differ,
                    // the list is left unchanged and null is returned.
                    if (elevations.ChildNodes.Count == points.Count)
                    {
                        for (int i = 0; i < elevations.ChildNodes.Count; i++)
                        {
                            Point3D c = points[i];
                            c.Z = Helper.getElementIntValue((XmlElement)elevations.ChildNodes[i], null);
                            points[i] = c;
                        }
                        // This returns the caller's own list object, now updated in place, not a
                        // new list.
                        return points;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // This covers a non-200 status, a count mismatch, or any exception swallowed above.
            return null;
        }

    }
}
