/*
 * Binds a map line to an arbitrary collection of items. Each item's position and height are read
 * through the public properties named by CoordMember and HeightMember, which are looked up by
 * reflection on the first item's type. Assigning Data or either member name resolves those
 * properties again, and assigning Data also rebuilds the line's points from the collection. A
 * collection that raises CollectionChanged causes a rebuild on every change unless
 * StopCollectionChanged is true. Edits made through the line's own add, insert, remove and move
 * overrides are written back into the collection by reflection, so with a notifying collection
 * each edit also triggers a rebuild that overwrites the points in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using WMGeo;
using PELLERIX.Common;

namespace PELLERIX.Maps
{
    public class DSLineObject : LineObject
    {
		public DSLineObject() : base()
		{
            StopCollectionChanged = false;
		}

        #region public properties
		protected string _coordMember;
		/// <summary>
		/// Changing the name resolves both properties again against the current data but does not
		/// reload the points; they change only on the next Data assignment or collection change.
		/// </summary>
		public string CoordMember
		{
			get
			{
				return _coordMember;
			}
			set
			{
				_coordMember = value;
                updatePropertyInfos();
                OnPropertyChanged("CoordMember");
			}
		}

		protected string _heightMember;
		public string HeightMember
		{
			get
			{
				return _heightMember;
			}
			set
			{
				_heightMember = value;
                updatePropertyInfos();
                OnPropertyChanged("HeightMember");
			}
		}
        #endregion

        #region protected members
		/// <summary>
		/// Both stay null until Data holds an item with matching public instance properties; until
		/// then every read yields a default point or zero.
		/// </summary>
		protected PropertyInfo _coordProperty;
        protected PropertyInfo _heightProperty;
        /// <summary>
        /// Takes the property infos from the first item only, so every item is expected to have
        /// that item's type. An empty list leaves ItemType unset and both properties null.
        /// </summary>
        protected virtual void updatePropertyInfos()
        {
            if( _data != null)
            {
                if( _dataMutex != null)
                {
                    _dataMutex.WaitOne();
                }

                IEnumerator e = _data.GetEnumerator();
                e.Reset();
                _coordProperty = null;
                _heightProperty = null;
                if( e.MoveNext())
                {
                    Object o = e.Current;
                    ItemType = o.GetType();
                    PropertyInfo[] pInfos = ItemType.GetProperties( BindingFlags.Public | BindingFlags.Instance);

                    foreach( PropertyInfo info in pInfos)
                    {
                        // If both member names refer to the same property, only the coordinate
                        // property is set, because of the else branch.
                        if( info.Name == _coordMember)
                        {
                            _coordProperty = info;
                        } else if( info.Name == _heightMember)
                        {
                            _heightProperty = info;
                        }
                    }
                }

                if( _dataMutex != null)
                {
                    _dataMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Returns a default Point2D when either argument is null, when the getter throws, or when
        /// the value is not a boxed Point2D.
        /// </summary>
        protected Point2D getValue( Object o, PropertyInfo prop)
        {
            if( prop == null || o == null) { return new Point2D(); }
            try
            {
                Object res = prop.GetValue( o, null);
                if( res is Point2D)
                {
                    return (Point2D)res;
                }
            } catch( Exception ) { }

            return new Point2D();
        }

        protected double getDoubleValue(Object o, PropertyInfo prop)
        {
            if (prop == null || o == null) { return 0.0; }
            try
            {
                Object res = prop.GetValue(o, null);
                // Only a boxed double matches, so a property of type int or float yields 0.0
                // instead of its value.
                if (res is double)
				{
					return (double)res;
                }
            } catch (Exception) { }

            return 0.0;
        }
        #endregion

        #region public member
		protected bool _dataChanged = false;
		public bool DataChanged
		{
			get
			{
				return _dataChanged;
			}
			set
			{
				_dataChanged = value;
				OnPropertyChanged("DataChanged");
			}
		}

		protected IEnumerable _data;
		public IEnumerable Data
		{
			get
			{
				return _data;
			}
			set
			{
				_dataChanged = true;
				// The old collection is unsubscribed before it is replaced, so it can no longer
				// trigger reloads of this line.
				if (_data != null && _data is INotifyCollectionChanged)
				{
					(_data as INotifyCollectionChanged).CollectionChanged -= Data_CollectionChanged;
				}
				_data = value;
				if (_data is INotifyCollectionChanged)
				{
					(_data as INotifyCollectionChanged).CollectionChanged += Data_CollectionChanged;
				}
				// Properties must be resolved against the new items before loadData reads them.
				updatePropertyInfos();
				loadData();
				OnPropertyChanged("Data");
			}
		}

        protected Mutex _dataMutex = null;
		public bool StopCollectionChanged { get; set; }
		private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _dataChanged = true;
            // With StopCollectionChanged true, only the flag records the change, and the points
            // stay as they were until a later reload.
            if (this.StopCollectionChanged == false)
            {
                // A collection that was empty when assigned has no resolved properties yet, so the
                // first added items trigger resolution before the reload.
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    if (_coordProperty == null)
                        updatePropertyInfos();
                }
                loadData();
            }
        }

        protected Type ItemType;
        /// <summary>
        /// Overwrites existing points in place and appends new ones. Points past the end of a
        /// shrunken list are taken off the map and dropped; a null list drops them all.
        /// </summary>
        private void loadData()
        {
            // A null collection counts as empty. Example: with 5 points and 3 items, points 0 to 2
            // are overwritten, points 3 and 4 are taken off the map, and RemoveRange(3, 2) drops
            // them.
            IEnumerator e = (_data ?? new object[0]).GetEnumerator();
            e.Reset();
            int index = 0;
            while (e.MoveNext())
            {
                Point2D p = getValue(e.Current, _coordProperty);
                double h = getDoubleValue(e.Current, _heightProperty);
                PointObject pObj = null;
                if (index < _points.Count)
                {
                    pObj = _points[index];
                    pObj.Point = new Point3D(p.X, p.Y, h);
                }
                else
                {
					pObj = PointObject.createWaypointGeo(new Point3D(p.X, p.Y, h), "", this);
                    _points.Add(pObj);
                }
                index++;
            }
            for (int i = index; i < _points.Count; i++)
            {
                _points[i].removeFromMap(_map);
            }
            _points.RemoveRange(index, _points.Count - index);
            // The polyline is regenerated from the updated point list before the map geometry is
            // refreshed, and GeoChanged is set last.
            generatePolyline();
            updateGeometry(_map);
            this.GeoChanged = true;
        }
        #endregion

        #region public methods andoverrides
        public override void addLineAtStart(LineObject line)
        {
            base.addLineAtStart(line);
        }

        public override void addLineAtEnd(LineObject line)
        {
            base.addLineAtEnd(line);
        }

		/// <summary>
		/// The base adds the point to the line first. A matching item is then built and passed to
		/// the Add method found by reflection on the collection's runtime type.
		/// </summary>
		public override void addPoint(PointObject p)
		{
			base.addPoint(p);
			Object o = CreateNewItem(p.PointGeo2D, p.Point.Z);
			Type type = _data.GetType();
			type.GetMethod("Add").Invoke(_data, new object[] { o});
		}

		/// <summary>
		/// Needs a public parameterless constructor on ItemType and both properties resolved;
		/// ItemType stays unset if the collection was empty at every resolution.
		/// </summary>
		private Object CreateNewItem(Point2D Coord, double height)
		{
            ConstructorInfo ctorInfo = ItemType.GetConstructor(new Type[] { });
			Object o = ctorInfo.Invoke(null);

			_coordProperty.SetValue(o, Coord, null);
			_heightProperty.SetValue(o, height, null);
			return o;
		}

		public override void removePoint(PointObject p)
		{
			// The index is read before the base call removes the point, because IndexOf would no
			// longer find it afterwards; the item at that position is then removed.
			int index = _points.IndexOf(p);
			base.removePoint(p);
            Type type = _data.GetType();
            type.GetMethod("RemoveAt").Invoke( _data, new object[] { index });
		}

		public override void removePointAt( int index)
		{
			base.removePointAt( index);
            Type type = _data.GetType();
            type.GetMethod("RemoveAt").Invoke(_data, new object[] { index });
		}

		public override void removeAllPoints()
		{
			base.removeAllPoints();
            Type type = _data.GetType();
            type.GetMethod("Clear").Invoke(_data, new object[] { });
		}

		public override void insertPoint(int index, PointObject p)
		{
			base.insertPoint(index, p);
			Object o = CreateNewItem(p.PointGeo2D, p.Point.Z);
			Type type = _data.GetType();
			// Insert receives the same index as the base, so line points and items keep the same
			// order.
			type.GetMethod("Insert").Invoke(_data, new object[] { index, o});
		}

		public override PointObject getPoint(int index)
		{
			return base.getPoint(index);
		}

        public override void movePointMercator(int index, Point2D newPos)
        {
            // The item gets the moved point's resulting geographic coordinate rather than the
            // Mercator newPos. It is assigned back through the indexer so a notifying collection
            // can report the change; Data must implement IList here.
            base.movePointMercator(index, newPos);
            IList list = _data as IList;
            Object o = list[index];
			_coordProperty.SetValue(o, _points[index].PointGeo2D, null);
			list[index] = o;
        }

		public override void movePoint( int index, Point3D newPos)
		{
			base.movePoint( index, newPos);
            IList list = _data as IList;
            Object o = list[index];
            _coordProperty.SetValue(o, _points[index].PointGeo2D, null);
            // Height comes straight from newPos.Z, while the coordinate is taken from the moved
            // point.
            _heightProperty.SetValue(o, newPos.Z, null);
			list[index] = o;
		}

        public override string TypeName
        {
            get
            {
                return "DSLine";
            }
        }
        #endregion
    }
}
