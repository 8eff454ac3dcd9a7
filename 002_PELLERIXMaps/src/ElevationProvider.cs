/*
 * Defines a common interface for looking up terrain heights for single points or lists, plus two
 * implementations. One is backed by the Bing elevation service using the map's key; the other uses
 * a GeoDemSource built with the map's caching settings. The single-point methods report failed
 * lookups as WMGeo.NO_ELEVATION_VALUE, and the list methods fill in the Z of each point. The base
 * class makes the task-returning methods fail with NotSupportedException. Only the DEM provider
 * overrides them, so callers of the Bing provider must use the callback-based
 * GetHeightValuesAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELLERIX.Common;
using WMGeo;

namespace PELLERIX.Maps
{
	public abstract class ElevationProvider
	{
		public abstract double GetHeightValue(Point2D p);
		public abstract double GetHeightValue(Point3D p);
		public abstract double GetHeightValue(Point2D p, int level);
		public abstract double GetHeightValue(Point3D p, int level);
		public abstract void GetHeightValues(ref List<Point3D> points);

		public delegate void GetHeightValuesCallback(List<Point3D> points, object state);
		public abstract void GetHeightValuesAsync(List<Point3D> points, object state, GetHeightValuesCallback callback);

		public virtual Task<double> GetHeightValueAsync(Point2D p)
		{
			return Task.FromException<double>(new NotSupportedException());
		}

		public virtual Task<double> GetHeightValueAsync(Point3D p)
		{
			return Task.FromException<double>(new NotSupportedException());
		}

		public virtual Task<List<Point3D>> GetHeightValuesAsync2(List<Point3D> points)
		{
			return Task.FromException<List<Point3D>>(new NotSupportedException());
		}

		public abstract int GetLevel(Point2D p);
		public abstract int GetLevel(Point3D p);
	}

	public class BingElevationProvider : ElevationProvider
	{
		private class ExtendedElevationState
		{
			public object UserState { get; set; }
			public GetHeightValuesCallback Callback { get; set; }
		}

		private Map _map;

		public BingElevationProvider(Map map)
		{
			this._map = map;
		}

		public override double GetHeightValue(Point2D p)
		{
			double result = WMGeo.WMGeo.NO_ELEVATION_VALUE;

			// A 2D point is wrapped with Z 0; only points[0].Z is read back, and only when the
			// request reports success.
			List<Point3D> points = new List<Point3D>();
			points.Add(new Point3D(p.X, p.Y, 0));
			bool success = Elevation.GetElevation(this._map, ref points);

			if (success == true)
			{
				result = points[0].Z;
			}

			return result;
		}

		public override double GetHeightValue(Point3D p)
		{
			double result = WMGeo.WMGeo.NO_ELEVATION_VALUE;

			List<Point3D> points = new List<Point3D>();
			points.Add(p);
			bool success = Elevation.GetElevation(this._map, ref points);

			if (success == true)
			{
				result = points[0].Z;
			}

			return result;
		}

		/// <summary>
		/// The level argument is not used, so this returns the same result as the overload without
		/// it.
		/// </summary>
		public override double GetHeightValue(Point2D p, int level)
		{
			double result = WMGeo.WMGeo.NO_ELEVATION_VALUE;

			List<Point3D> points = new List<Point3D>();
			points.Add(new Point3D(p.X, p.Y, 0));
			bool success = Elevation.GetElevation(this._map, ref points);

			if (success == true)
			{
				result = points[0].Z;
			}

			return result;
		}

		public override double GetHeightValue(Point3D p, int level)
		{
			double result = WMGeo.WMGeo.NO_ELEVATION_VALUE;

			List<Point3D> points = new List<Point3D>();
			points.Add(p);
			bool success = Elevation.GetElevation(this._map, ref points);

			if (success)
			{
				result = points[0].Z;
			}

			return result;
		}

		/// <summary>
		/// No success flag is returned; on failure the list keeps whatever GetElevation leaves in
		/// it.
		/// </summary>
		public override void GetHeightValues(ref List<Point3D> points)
		{
			Elevation.GetElevation(this._map, ref points);
		}

		/// <summary>
		/// Unpacks the wrapper built by GetHeightValuesAsync and hands the points and the caller's
		/// own state to the caller's callback through the dispatcher.
		/// </summary>
		private void GetElevationCallback(Object state, List<Point3D> points)
		{
			ExtendedElevationState extState = state as ExtendedElevationState;
			Helper.callDispatcherDelegate(extState.Callback, points, extState.UserState);
		}

		public override void GetHeightValuesAsync(List<Point3D> points, Object state, GetHeightValuesCallback callback)
		{
			// The caller's state and callback travel together in one wrapper object, since the
			// REST call carries a single state value.
			RestServices.GetElevationAsync(this._map.UseSession ? Map.BingSessionKey : Map.BingMapsKey, points,
				new ExtendedElevationState { UserState = state, Callback = callback }, GetElevationCallback);
		}

		public override int GetLevel(Point2D p)
		{
			// A fixed level of 11 is reported for any point.
			return 11;
		}

		public override int GetLevel(Point3D p)
		{
			return 11;
		}
	}

	public class GDEMElevationProvider : ElevationProvider
	{
		private Map _map;
		private GeoDemSource demSource;

		public GDEMElevationProvider(Map map)
		{
			this._map = map;
			demSource = new GeoDemSource(this._map.Caching);
		}

		public override double GetHeightValue(Point2D p)
		{
			float result = demSource.GetHeightValue(p);
			// The DEM source signals a missing value with NaN, which is mapped to the shared
			// no-elevation constant.
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public async override Task<double> GetHeightValueAsync(Point2D p)
		{
			float result = await demSource.GetHeightValueAsync(p);
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public override double GetHeightValue(Point3D p)
		{
			float result = demSource.GetHeightValue(new Point2D(p.X, p.Y));
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public async override Task<double> GetHeightValueAsync(Point3D p)
		{
			float result = await demSource.GetHeightValueAsync(new Point2D(p.X, p.Y));
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public override double GetHeightValue(Point2D p, int level)
		{
			// This overload calls GetHeight rather than GetHeightValue, and the level is not used.
			float result = demSource.GetHeight(p);
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public override double GetHeightValue(Point3D p, int level)
		{
			float result = demSource.GetHeightValue(new Point2D(p.X, p.Y));
			if (Single.IsNaN(result))
				return WMGeo.WMGeo.NO_ELEVATION_VALUE;
			else
				return result;
		}

		public override void GetHeightValues(ref List<Point3D> points)
		{
			List<Point2D> sp = new List<Point2D>();
			foreach (Point3D p in points)
				sp.Add(new Point2D(p.X, p.Y));

			List<float> heights = demSource.GetHeightValues(sp);
			// The loop runs over the returned heights, so points beyond that count keep their Z.
			// Each point is read, changed and stored back, so the new Z is kept even if Point3D is
			// a value type.
			for (int i = 0; i < heights.Count; i++)
			{
				Point3D p = points[i];
				p.Z = heights[i];
				points[i] = p;
			}
		}

		/// <summary>
		/// Copies the points inside the task so the caller's list is never modified, then calls
		/// back through the dispatcher; a failed lookup calls back with null, as the Bing
		/// provider does.
		/// </summary>
		public override void GetHeightValuesAsync(List<Point3D> points, object state, GetHeightValuesCallback callback)
		{
			Task.Factory.StartNew(() =>
			{
				List<Point3D> list = new List<Point3D>();
				foreach (var p in points)
					list.Add(p);

				try
				{
					GetHeightValues(ref list);
				}
				catch (Exception)
				{
					list = null;
				}

				Helper.callDispatcherDelegate(callback, list, state);
			});
		}

		/// <summary>
		/// Unlike the callback version, this changes the caller's list in place and returns that
		/// same list.
		/// </summary>
		public async override Task<List<Point3D>> GetHeightValuesAsync2(List<Point3D> points)
		{
			List<Point2D> sp = new List<Point2D>();
			foreach (Point3D p in points)
				sp.Add(new Point2D(p.X, p.Y));

			List<float> heights = await demSource.GetHeightValuesAsync(sp);
			for (int i = 0; i < heights.Count; i++)
			{
				Point3D p = points[i];
				p.Z = heights[i];
				points[i] = p;
			}

			return points;
		}

		public override int GetLevel(Point2D p)
		{
			// Reports the DEM source's static level, the same for every point.
			return GeoDemSource.Level;
		}

		public override int GetLevel(Point3D p)
		{
			return GeoDemSource.Level;
		}
	}
}
