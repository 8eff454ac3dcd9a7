/*
 * Fetches elevations for lists of points from the Bing Maps REST service, either directly or
 * through one background task that drains a queue of requests. getElevationAsync only enqueues
 * under queueMutex. The worker started by Init dequeues one request at a time, fills its points
 * and passes them with a success flag to the request's callback, so requests queued before Init
 * wait until it is called. shutdown sets the terminate flag and blocks until the worker reports
 * that it has left its loop. The file also holds a local point-compression encoder and a routine
 * that compares its output with the service's own encoding.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using PELLERIX.Common;
using WMGeo;


namespace PELLERIX.Maps
{
	public class ElevationRequestDoneArgs : EventArgs
	{
		/// <summary>
		/// With an internal constructor, only this assembly creates these arguments, once an
		/// elevation request finishes.
		/// </summary>
		internal ElevationRequestDoneArgs(List<Point3D> points, bool success)
		{
			Points = points;
			Success = success;
		}

		public List<Point3D> Points { get; set; }
		public bool Success { get; set; }
	}

	class ElevationItem
	{
		public Map Map { get; set; }
		public List<Point3D> Points { get; set; }
		public ElevationRequestDone DoneDelegate;
	}

	public static class Elevation
	{
		static private Queue<ElevationItem> queue = new Queue<ElevationItem>();
		static private Mutex queueMutex = new Mutex();
		static private Task backgroundWorker = null;
		/// <summary>
		/// Written by shutdown and read by the worker loop; terminated is the worker's answer,
		/// which shutdown polls every 50 ms.
		/// </summary>
		static private bool terminate = false;
		static private bool terminated = false;

		public static void Init()
		{
#pragma warning disable CS4014
			backgroundWorker = Task.Factory.StartNew(executeWorker, TaskCreationOptions.LongRunning);
#pragma warning restore CS4014
		}

		public static void shutdown()
		{
			terminate = true;
			while (terminated == false)
			{
				Thread.Sleep(50);
			}
		}

		public static void getElevationAsync(Map map, List<Point3D> points, ElevationRequestDone cb)
		{
			queueMutex.WaitOne();
			ElevationItem item = new ElevationItem();
			item.Map = map;
			item.Points = points;
			item.DoneDelegate = cb;
			queue.Enqueue(item);
			queueMutex.ReleaseMutex();
		}

		private static void executeWorker()
		{
			terminated = false;
			while (!terminate)
			{
				ElevationItem item = null;
				queueMutex.WaitOne();
				if (queue.Count > 0)
					item = queue.Dequeue();
				queueMutex.ReleaseMutex();

				if (item != null)
				{
					List<Point3D> points = item.Points;
					// The list is passed by ref, so the callback receives whatever list
					// GetElevation leaves in the variable.
					bool success = Elevation.GetElevation( item.Map, ref points);
					if( item.DoneDelegate != null)
					{
						Helper.callDelegate( item.DoneDelegate, new ElevationRequestDoneArgs( points, success));
					}
				}
				else
				{
					// An empty queue makes the worker wait 50 ms before polling again.
					Thread.Sleep(50);
				}
			}
			terminated = true;
		}

		/*
		 * http://dev.virtualearth.net/REST/v1/Elevation/List?points=10.000,10.000,10.001,10.001&heights=sealevel&key=BingMapsKey
		 * The response contains the following information:
		   Elevation: Returns an array of elevations for geographical locations specified by points parameter. 
		              The unit of measurement is meters. The elevation values are based on sea level.
		 */
		public static bool GetElevation(Map map, ref List<Point3D> points)
		{
			// The session key is used when the map is set to use a session, otherwise the maps
			// key.
			return RestServices.GetElevation(map.UseSession ? Map.BingSessionKey : Map.BingMapsKey, ref points);
		}

		/*
		 * This test method is for internal test only to verify the correctness of our encoding
		 * algorthm and it's not relevant for the map internals.
		 */
		public static bool testCompression(Map map, List<Point3D> points)
		{
			string uri = "http://dev.virtualearth.net/REST/v1/Elevation/PointCompression?key=" + (map.UseSession ? Map.BingSessionKey : Map.BingMapsKey) + "&output=xml";
			NumberFormatInfo nfi = new NumberFormatInfo();
			nfi.NumberDecimalSeparator = ".";
			string pointString = "";
			foreach (Point3D p in points)
			{
				if (pointString != "")
				{
					pointString += ",";
				}
				// Each point is written latitude first (Y, then X), with a dot as decimal
				// separator whatever the current culture, and all pairs are joined by commas.
				pointString += p.Y.ToString(nfi) + "," + p.X.ToString(nfi);
			}
			pointString = "points=" + pointString;
			try
			{
				var request = (HttpWebRequest)HttpWebRequest.Create(uri);
				request.Method = "POST";
				request.ContentType = "text/plain; charset=utf-8";
				var encoding = new System.Text.UTF8Encoding();
				var data = encoding.GetBytes(pointString);
				request.ContentLength = data.Length;
				request.GetRequestStream().Write(data, 0, data.Length);
				var response = (HttpWebResponse)request.GetResponse();
				XmlDocument xdoc = new XmlDocument();
				xdoc.Load(response.GetResponseStream());
				XmlElement resSets = Helper.getElement(xdoc.DocumentElement, "ResourceSets", false);
				XmlElement resSet = Helper.getElement(resSets, "ResourceSet", false);
				XmlElement res = Helper.getElement(resSet, "Resources", false);
				XmlElement compressedPointList = Helper.getElement(res, "CompressedPointList", false);
				string str = Helper.getElementValue(compressedPointList, "Value", false);
				// encode points locally
				string loc = encodePoints(points);
				// True only when the local and service encodings match exactly; any exception
				// during the request or parsing yields false.
				if (loc == str)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
			}
			return false;
		}

		/*
		 * The below logic works like this:
		 *   Start of first Latitude is 0,0
		 *   In each step of 1 lat/lon, the difference will be encoded
		 *   This means 'latOffset' is supposed to be 'keep in sync' with 
		 *   the current lat/long from the points.
		 */
		public static string encodePoints(List<Point3D> points)
		{
			long latOffset = 0;
			long lonOffset = 0;
			string result = "";

			foreach (Point3D p in points)
			{
				// Coordinates are scaled to five decimal places, so 47.123456 becomes 4712346
				// after rounding. Each point is encoded as the difference from the previous one,
				// starting from zero.
				long currLat = (long)Math.Round(p.Y * 100000);
				long currLon = (long)Math.Round(p.X * 100000);

				long latDiff = currLat - latOffset;
				long lonDiff = currLon - lonOffset;
				latOffset = currLat;
				lonOffset = currLon;

				// Shift binds tighter than XOR, so signed differences map to unsigned ones: 1
				// becomes 2 and -1 becomes 1.
				latDiff = latDiff << 1 ^ latDiff >> 31;
				lonDiff = lonDiff << 1 ^ lonDiff >> 31;
				// The two values are paired into one number; for latDiff 2 and lonDiff 0 this
				// gives 2*3/2+2 = 5.
				long combined = (latDiff + lonDiff) * (latDiff + lonDiff + 1) / 2 + latDiff;
				while (combined > 0)
				{
					// Emits 5 bits at a time, lowest first, adding 32 to a chunk when more chunks
					// follow. A value of 5 fits in one chunk and selects the sixth alphabet
					// character; a combined value of 0 emits nothing.
					int chunk = (int)(combined % 32);
					combined /= 32;
					if (combined > 0)
					{
						chunk += 32;
					}
					result += "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-"[chunk];
				}
			}

			return result;
		}
	}
}
