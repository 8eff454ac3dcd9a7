/*
 * Keeps decoded map tiles in memory, keyed by a 64-bit quad-tile id, and fills them in on
 * background tasks. The UI calls getImage: a hit marks the tile and its ancestors as used, and a
 * miss stores a placeholder and queues it. Each worker takes queued tiles one at a time and tries
 * the disk cache (Caching) first, then an HTTP download. It decodes the bytes into a frozen
 * bitmap, recolours elevation ("DEM") tiles, writes fresh downloads back to the disk cache and
 * raises TileReady. CheckGarbage trims old, unused tiles and stale queue entries under the same
 * mutex the workers use.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using WMGeo;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using static PELLERIX.Common.Helper;
using System.Windows.Media;
using System.Threading;

namespace PELLERIX.Maps
{
    /// <summary>
    /// Shared by reference between the dictionary and the queue, so a worker fills in Image, noTile
    /// and InQueue on the same object the UI already holds.
    /// </summary>
    internal class ImageTile
    {
        public BitmapSource Image;
        /// <summary>
        /// Time of the last request in DateTime ticks; CheckGarbage evicts tiles whose Tick is more
        /// than 30 s old.
        /// </summary>
        public long Tick;
        /// <summary>
        /// True from queuing until a worker has an image or a no-tile answer; a failed download
        /// removes the tile from the cache instead.
        /// </summary>
        public bool InQueue;
        public ulong TileID;
        public string URL;
        public string layerKey;
        public string quadKey;
        public string culture;
        /// <summary>
        /// Set when the disk cache or the server reports that no tile exists here, so Image stays
        /// null but the tile counts as done.
        /// </summary>
        public bool noTile;
    }

    /// <summary>
    /// Tile memory cache with worker tasks that serve queued tiles from the disk cache or the
    /// network. The queue mutex guards the queue and the dictionary, which the workers also
    /// change; the used-key set is only touched by the UI thread.
    /// </summary>
    internal class ImageCache :IDisposable
    {
        private Dictionary<ulong, ImageTile> imageCache = new Dictionary<ulong, ImageTile>();
        /// <summary>
        /// Ids of tiles in the present view plus all their ancestors; CheckGarbage never evicts
        /// these, and queued tiles not in it are dropped.
        /// </summary>
        private HashSet<ulong> usedImageKeys = new HashSet<ulong>();
        private long lastGarbageCheck = DateTime.Now.Ticks;
        private Queue<ImageTile> downloadQueue = new Queue<ImageTile>();
        /// <summary>
        /// A Mutex rather than lock is used, and every access to downloadQueue and imageCache in
        /// this class waits on it.
        /// </summary>
        private Mutex downloadQueueMutex = new Mutex();
        private MapCaching caching;
        public HashSet<ulong> UsedImageKeys { get { return usedImageKeys; } }
        /// <summary>
        /// Round-robin index into the layer's SubDomains, so consecutive downloads go to different
        /// servers.
        /// </summary>
        private int mapServNum;
        private IMap parent;
        /// <summary>
        /// Per instance, so disposing one cache stops only its own workers.
        /// </summary>
        private bool abortThreads;
        private EventHandler _tileReady;
        private List<Task> downloadThreads;
        public EventHandler TileReady { get { return _tileReady; } set { _tileReady = value; } }
        public MapCaching Caching
        {
            get { return caching; }
            set
            { 
                caching = value;
            }
        }

        /// <summary>
        /// Starts `worker` long-running tasks immediately; with 0 nothing is ever downloaded and
        /// tiles stay InQueue.
        /// </summary>
        public ImageCache(IMap _parent, int worker)
        {
            parent = _parent;
            downloadThreads = new List<Task>(); 
            for(int i = 0; i < worker; i++)
            {
                Task t = Task.Factory.StartNew(downloadExecuter,TaskCreationOptions.LongRunning);
                downloadThreads.Add(t);
            }
        }

        /// <summary>
        /// Only sets the flag; each worker leaves its loop after finishing the tile it holds, or
        /// after its 100 ms sleep.
        /// </summary>
        public void Dispose()
        {
            abortThreads = true;
        }

        /// <summary>
        /// Returns the cached tile (possibly still loading), a newly queued placeholder, or null
        /// when doNotDownload is set, no layer is selected or anything throws.
        /// </summary>
        public ImageTile getImage(ulong hnd, bool doNotDownload)
        {
            downloadQueueMutex.WaitOne();
            try
            {
                if (imageCache.ContainsKey(hnd))
                {
                    // Also marking every parent up to level 1 keeps the coarser tiles shown behind
                    // this one safe from CheckGarbage.
                    if (!usedImageKeys.Contains(hnd))
                        usedImageKeys.Add(hnd); //mark as used
                    QuadTile64 q = new QuadTile64();
                    q.setUInt(hnd);
                    do //get parent until root, marking as used
                    {
                        q = q.getParent();
                        if (!usedImageKeys.Contains(q.getUInt()))
                            usedImageKeys.Add(q.getUInt()); //mark as used
                    } while (q.getLevel() > 1);
                    ImageTile img = imageCache[hnd];
                    // Refreshing Tick restarts the 30-second idle timer used by CheckGarbage.
                    img.Tick = DateTime.Now.Ticks;
                    imageCache[hnd] = img;
                    return img;
                }
                else if(parent != null && parent.SelectedMapLayer != null && doNotDownload == false)
                { //not there, download it
                    QuadTile64 q = new QuadTile64();
                    q.setUInt(hnd);
                    int x, y, level;
                    level = 0;
                    // The Bing quadkey name is converted to an internal id, then to a string from
                    // which x, y and zoom level are parsed for URL templates that need them.
                    string mm = QuadTile64.getMMStringFromID(QuadTile64.convertBing2ID(q.getName()));
                    QuadTile64.convertMM2XYZ(mm, out x, out y, out level);
                    // Increment before use: with 4 subdomains the servers are picked 1, 2, 3, 0,
                    // 1, and so on.
                    mapServNum++;
                    if (mapServNum >= parent.SelectedMapLayer.SubDomains.Length)
                        mapServNum = 0;
                    string uri = parent.SelectedMapLayer.getUri(mapServNum, q.getName(), Map.MapCulture, parent.UseSession ? Map.BingSessionKey : Map.BingMapsKey, x,y,level);
                    ImageTile img = new ImageTile() { Image = null, Tick = DateTime.Now.Ticks, InQueue = true, TileID = hnd, URL = uri, noTile = false, layerKey = parent.SelectedMapLayer.Key, quadKey = q.getName(), culture = Map.MapCulture };
                    // The placeholder goes into the dictionary before queuing, so repeated
                    // requests during fast scrolling hit it instead of queuing the tile again.
                    imageCache[hnd] = img; //to prevent multiple loading of a tile. There may be multiple request due to high speed scroll
                    downloadQueue.Enqueue(img);
                    return img;
                }
            }
            catch(Exception) { }
            finally { downloadQueueMutex.ReleaseMutex(); }
            return null;
        }

        /// <summary>
        /// Worker loop: dequeue one tile under the mutex and release it at once, so the slow disk
        /// and network work runs without blocking getImage.
        /// </summary>
        private void downloadExecuter()
        {
            while(!abortThreads)
            {
                ImageTile img = null;
                downloadQueueMutex.WaitOne();
                if (downloadQueue.Count > 0)
                    img = downloadQueue.Dequeue();
                downloadQueueMutex.ReleaseMutex();
                if (img != null)
                {
                    if(caching != null)
                    {
                        try
                        {
                            bool noTile = false;
                            // A non-null result or noTile means the disk cache answered; otherwise
                            // InQueue stays true and the network path below runs.
                            byte[] data = caching.getTile(img.layerKey, img.quadKey, img.culture, out noTile);
                            if(noTile != false)
                            {
                                img.noTile = noTile;
                            }
                            else if(data != null)
                            {
                                MemoryStream stream = new MemoryStream(data);
                                // Decodes directly from the in-memory byte array;
                                // PreservePixelFormat keeps 16-bit elevation data intact for the
                                // DEM branch.
                                BitmapDecoder bdcr = BitmapDecoder.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.None);
                                WriteableBitmap writeableBitmap = new WriteableBitmap(bdcr.Frames.Single());
                                // Elevation tiles carry one signed 16-bit height per pixel and are
                                // recoloured here into a 256x256 RGB24 image.
                                if(img.layerKey == "DEM")
                                {
                                    WriteableBitmap wb1 = new WriteableBitmap(256, 256, 96, 96, PixelFormats.Rgb24, null);
                                    short[] pixels1 = new short[256 * 256];
                                    // The stride of 2*256 bytes reads one row of 256 16-bit values
                                    // at a time into pixels1.
                                    writeableBitmap.CopyPixels(pixels1, 2 * 256, 0);
                                    byte[] output = new byte[256 * 256 * 3];
                                    for(int i = 0;i< pixels1.Length;i++)
                                    {
                                        byte r = 0; byte g = 0; byte b = 0; 
                                        // Below zero becomes pure blue (0,0,255).
                                        if(pixels1[i] < 0)
                                        {
                                            b = 0xff;
                                        }
                                        else if(pixels1[i] >= 0 && pixels1[i] <= 750)
                                        {
                                            double h = (double)pixels1[i] / 750.0;
                                            g = (byte)(128.0+ Math.Round(127.0*h));
                                        }
                                        else if(pixels1[i] > 750 && pixels1[i] < 850)
                                        {
                                            r = 0; g = 0xff; b = 0;
                                            double h = ((double)pixels1[i] - 750.0) / 100.0;
                                            r = (byte)Math.Round(108* h);
                                            g = (byte)((byte)(0xff)-(byte)Math.Round(215.0*h));
                                            b = (byte)Math.Round(43 * h);
                                        }
                                        else if(pixels1[i] >= 850 && pixels1[i] < 1800)
                                        {
                                            r = 108; g = 40; b = 43;
                                        }
                                        else
                                        {
                                            // From 1800 up it fades to white over 600 units and is
                                            // clamped at 2400; 2100 gives (182,148,149).
                                            double h = ((double)pixels1[i] - 1800.0) / 600.0;
                                            if (h > 1)
                                                h = 1.0;
                                            r = (byte)(108 + Math.Round(147.0*h));
                                            g = (byte)(40 + Math.Round(215.0*h));
                                            b = (byte)(43 + Math.Round(212.0*h));
                                        }
                                        output[i * 3] = r;
                                        output[i * 3 +1] = g;
                                        output[i * 3 +2] = b;
                                    }
                                    // 768 is the RGB24 row stride: 256 pixels times 3 bytes.
                                    wb1.WritePixels(new Int32Rect(0, 0, 256, 256), output, 768, 0);
                                    writeableBitmap = wb1;
                                }
                                // Freezing lets the bitmap built on this worker thread be used by
                                // the UI thread.
                                writeableBitmap.Freeze();
                                img.Image = writeableBitmap;
                                stream.Close();
                            }
                            // TileReady is raised only when the disk cache resolved the tile;
                            // otherwise the network path raises it.
                            if(data != null || img.noTile) { 
                                img.InQueue = false;
                                if (_tileReady != null)
                                    callDelegate(_tileReady, new object[2] { this, null });
                            }
                        }
                        catch (Exception)
                        {
                            // A corrupt or unreadable cached tile leaves InQueue true, so it is
                            // fetched from the network below and written to the cache again.
                        }
                    }
                    if (img.InQueue)
                    {
                        HttpWebResponse rsp = null;
                        try
                        {
                            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(img.URL);
                            // A 5-second timeout; a timeout throws and goes to the catch that
                            // drops the tile from the cache.
                            req.Timeout = 5000;
                            req.UserAgent = "Mozilla/5.0 (Windows NT x.y; rv:10.0) Gecko/20100101 Firefox/10.0";
                            rsp = (HttpWebResponse)req.GetResponse();
                            string hdr = rsp.Headers["X-VE-Tile-Info"];
                            // This response header value marks an empty tile; it is stored as
                            // noTile in the disk cache, so later lookups skip the network.
                            if (hdr == "no-tile")
                            {
                                img.noTile = true;
                                if (caching != null)
                                    caching.setTile(img.layerKey, img.quadKey, img.culture, null, true);
                            }
                            else
                            {
                                long bytes = rsp.ContentLength; // Checks the response header so that you can retrieve the length of the image that you are requesting before reading the actual response.
                                Stream strm = rsp.GetResponseStream();
                                BinaryReader reader = new BinaryReader(strm);
                                // Reads exactly ContentLength bytes; the same bytes are decoded
                                // here and saved to the disk cache below.
                                byte[] data = reader.ReadBytes((int)bytes);
                                MemoryStream stream = new MemoryStream(data);
                                BitmapDecoder bdcr = BitmapDecoder.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.None);
                                WriteableBitmap writeableBitmap = new WriteableBitmap(bdcr.Frames.Single());
                                if (img.layerKey == "DEM")
                                {
                                    WriteableBitmap wb1 = new WriteableBitmap(256, 256, 96, 96, PixelFormats.Rgb24, null);
                                    short[] pixels1 = new short[256 * 256];
                                    writeableBitmap.CopyPixels(pixels1, 2 * 256, 0);
                                    byte[] output = new byte[256 * 256 * 3];
                                    for (int i = 0; i < pixels1.Length; i++)
                                    {
                                        byte r = 0; byte g = 0; byte b = 0;
                                        if (pixels1[i] < 0)
                                        {
                                            b = 0xff;
                                        }
                                        else if (pixels1[i] >= 0 && pixels1[i] <= 750)
                                        {
                                            double h = (double)pixels1[i] / 750.0;
                                            g = (byte)(128.0 + Math.Round(127.0 * h));
                                        }
                                        else if (pixels1[i] > 750 && pixels1[i] < 850)
                                        {
                                            r = 0; g = 0xff; b = 0;
                                            double h = ((double)pixels1[i] - 750.0) / 100.0;
                                            r = (byte)Math.Round(108 * h);
                                            g = (byte)((byte)(0xff) - (byte)Math.Round(215.0 * h));
                                            b = (byte)Math.Round(43 * h);
                                        }
                                        else if (pixels1[i] >= 850 && pixels1[i] < 1800)
                                        {
                                            r = 108; g = 40; b = 43;
                                        }
                                        else
                                        {
                                            double h = ((double)pixels1[i] - 1800.0) / 600.0;
                                            if (h > 1)
                                                h = 1.0;
                                            r = (byte)(108 + Math.Round(147.0 * h));
                                            g = (byte)(40 + Math.Round(215.0 * h));
                                            b = (byte)(43 + Math.Round(212.0 * h));
                                        }
                                        output[i * 3] = r;
                                        output[i * 3 + 1] = g;
                                        output[i * 3 + 2] = b;
                                    }
                                    wb1.WritePixels(new Int32Rect(0, 0, 256, 256), output, 768, 0);
                                    writeableBitmap = wb1;
                                }
                                writeableBitmap.Freeze();
                                img.Image = writeableBitmap;
                                // The streams are disposed here on success; on an exception only
                                // the response is closed in finally.
                                stream.Dispose();
                                reader.Dispose();
                                strm.Dispose();
                                if (caching != null)
                                    caching.setTile(img.layerKey, img.quadKey, img.culture, data, false);
                            }
                            img.InQueue = false;
                            if (_tileReady != null)
                                callDelegate(_tileReady, new object[2] { this, null });
                        }
                        catch (Exception)
                        {
                            // Removing the failed tile from the dictionary makes the next getImage
                            // for it queue a new download.
                            downloadQueueMutex.WaitOne();
                            imageCache.Remove(img.TileID);
                            downloadQueueMutex.ReleaseMutex();
                        } 
                        finally
                        {
                            if (rsp != null)
                                rsp.Close();
                        }
                    }
                }
                else
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The queue and the dictionary are emptied under the mutex. Workers may still finish a
        /// tile they already dequeued.
        /// </summary>
        public void Clear()
        {
            downloadQueueMutex.WaitOne();
            downloadQueue.Clear();
            imageCache.Clear();
            downloadQueueMutex.ReleaseMutex();
        }

        public void CheckGarbage(){
            CheckGarbage(false);
        }

        public void CheckGarbage(bool force)
        {
            // Unless forced, this runs at most once per 10 s (100,000,000 ticks of 100 ns).
            if (!(force || ((DateTime.Now.Ticks - lastGarbageCheck) > 100000000L)))
                return;
            lastGarbageCheck = DateTime.Now.Ticks;
            downloadQueueMutex.WaitOne();
            List<ulong> deleteKeys = new List<ulong>();
            //cut huge amounts of memory usage
            foreach (KeyValuePair<ulong, ImageTile> kv in imageCache)
            {
                QuadTile64 q = new QuadTile64();
                q.setUInt(kv.Key);
                // Tiles at level 4 or lower are never evicted; deeper ones go only when out of
                // view and idle for over 30 s.
                if (q.getLevel() > 4) //dont remove low levels
                    if (!usedImageKeys.Contains(kv.Key)) //not in present view
                        if ((DateTime.Now.Ticks - kv.Value.Tick) > 300000000L) //30s not in use
                            deleteKeys.Add(kv.Key); //mark for remove
            }
            foreach (ulong k in deleteKeys)
            {
                imageCache.Remove(k);
            }
            //cut download queue from done elements (wich are only in the queue to keep the mem cache up-to-date)
            // The queue is rebuilt with only the tiles still in view; those dropped are also
            // removed from the cache, so a later request queues them again.
            Queue<ImageTile> tileQueue = new Queue<ImageTile>();
            // Queued tiles outside the used set are discarded and also removed from the
            // dictionary, so no entry stays InQueue with no worker to serve it.
            while (downloadQueue.Count > 0)
            {
                ImageTile t = downloadQueue.Dequeue();
                if (usedImageKeys.Contains(t.TileID))
                    tileQueue.Enqueue(t); //store item
                else
                    imageCache.Remove(t.TileID); //removing from cache is done here to ensure we dont remove an element in use and forget it in the queue
            }
            downloadQueue = tileQueue;
            downloadQueueMutex.ReleaseMutex();
        }

    }
}
