// Stand-in: a small local replacement of the map services the code calls (Bing Maps REST,
// MapQuest geocoding, Geofabrik search), answering from places.txt. Not the real services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.MapServices
{
    /// <summary>
    /// Listens on 127.0.0.1 on a free port and registers WebRequest prefixes for the three base
    /// addresses, so that WebRequest.Create with the code's own URLs reaches this listener. Each
    /// request is answered from the places file in the XML shape of the service it was meant for.
    /// </summary>
    public class MapServices
    {
        public const string BingBase = "http://dev.virtualearth.net/REST/";
        public const string MapQuestBase = "http://www.mapquestapi.com/geocoding/v1/";
        public const string GeofabrikBase = "https://geocoding.geofabrik.de/";

        private static readonly object _lock = new object();
        private static MapServices _instance;

        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; private set; }
        public Places Places { get; private set; }

        /// <summary>
        /// Starts the listener and registers the prefixes on the first call; later calls return
        /// the running instance. The places file is read from beside this assembly (its CodeBase, as test runners may run a
        /// shadow copy).
        /// </summary>
        public static MapServices Start()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    string dir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                    MapServices s = new MapServices();
                    s.Places = Places.Load(Path.Combine(dir, "places.txt"));
                    s.Port = FreePort();
                    s._listener.Prefixes.Add("http://127.0.0.1:" + s.Port + "/");
                    s._listener.Start();
                    new Thread(s.Serve) { IsBackground = true, Name = "MapServices stand-in" }.Start();
                    string local = "http://127.0.0.1:" + s.Port + "/";
                    WebRequest.RegisterPrefix(BingBase, new Redirect(BingBase, local + "bing/"));
                    WebRequest.RegisterPrefix(MapQuestBase, new Redirect(MapQuestBase, local + "mapquest/"));
                    WebRequest.RegisterPrefix(GeofabrikBase, new Redirect(GeofabrikBase, local + "geofabrik/"));
                    _instance = s;
                }
                return _instance;
            }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Hands a request for one of the service addresses to the local listener: the part of
        /// the address after the base is kept, the base is replaced by the local one.
        /// </summary>
        private class Redirect : IWebRequestCreate
        {
            private readonly string _base;
            private readonly string _local;

            public Redirect(string serviceBase, string local)
            {
                _base = serviceBase;
                _local = local;
            }

            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(_local + uri.AbsoluteUri.Substring(_base.Length)));
                request.Proxy = null;
                // The callers never close their responses; without keep-alive and with no
                // connection limit a held response does not block the next request.
                request.KeepAlive = false;
                request.ServicePoint.ConnectionLimit = int.MaxValue;
                return request;
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            int status = 200;
            XElement answer = null;
            try
            {
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
                Dictionary<string, string> query = ParseQuery(ctx.Request.Url.Query);
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int slash = path.IndexOf('/');
                string service = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : path.Substring(slash + 1);
                if (service == "bing")
                    answer = Bing.Answer(rest, query, body, Places, out status);
                else if (service == "mapquest")
                    answer = MapQuest.Answer(rest, query, Places, out status);
                else if (service == "geofabrik")
                    answer = Geofabrik.Answer(rest, query, Places, out status);
                else
                    status = 404;
            }
            catch (Exception)
            {
                status = 500;
                answer = null;
            }
            byte[] data = answer == null ? new byte[0] : Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/xml; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// Query parameters, decoded as UTF-8; a repeated name keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string name = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                result[name] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// "lat,lon" as two doubles, "." as decimal separator.
        /// </summary>
        internal static double[] ParseLatLon(string text)
        {
            string[] f = text.Split(',');
            return new[] { double.Parse(f[0], System.Globalization.CultureInfo.InvariantCulture),
                double.Parse(f[1], System.Globalization.CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// An element only when its value is not empty; XElement skips the null.
        /// </summary>
        internal static XElement Optional(XName name, string value)
        {
            return string.IsNullOrEmpty(value) ? null : new XElement(name, value);
        }
    }
}
