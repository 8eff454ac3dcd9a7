/*
 * Defines the shared base for map objects such as lines, points, polygons, circles, signs and
 * route networks, holding their name, stroke styling, selection, hover, highlight and visibility
 * state. Property setters record the old value for undo, redraw through the abstract
 * updateGeometry with the map set by addToMap, call a per-change hook, then raise property-change
 * notification. Store and Restore keep a stack of snapshots of those recorded values, and
 * subclasses add their own geometry through DoStore and DoRestore. Static helpers turn GeoJSON
 * features into subclass instances by their "PELLERIXTyp" property and write lists of objects back
 * as one FeatureCollection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using WMGeo;
using System.Xml.Serialization;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;


namespace PELLERIX.Maps
{
    /// <summary>
    /// Base for every map object, combining undo recording, change events and the abstract drawing
    /// and geometry hooks each subclass must supply.
    /// </summary>
    public abstract class GeoObject : PELLERIX.Common.PropertyNotifyBase
    {
        bool _isSelectable = true;
        bool _visible;
        bool _selected;
        bool _hover;
        bool _highlight;
        int _id;
        Box2D _boundingBox;
        GeoObject _parent;
        RouteNetwork _parentNetwork;
        protected int _utmZone = int.MinValue;
        Brush _Stroke = Brushes.Red;
        double _StrokeThickness = 1;
        Brush _selectedStroke = Brushes.Orange;
        double _selectedStrokeThickness = 2;
        string _name;
        bool _isContextMenuEnabled = true;
        /// <summary>
        /// Holds the value each property had before its first change since the last Store or clear,
        /// keyed by property; later changes to the same property keep that first value.
        /// </summary>
        internal Dictionary<UndoProperties, object> ChangedValues = new Dictionary<UndoProperties, object>();
        /// <summary>
        /// Undo history: Store pushes one snapshot and Restore pops the newest, so snapshots are
        /// undone in reverse order.
        /// </summary>
        private Stack<UndoState> _undoQueue = new Stack<UndoState>();

        /// <summary>
        /// Registered against GeoObject, so every subclass shares this property and it is read and
        /// written through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProperty =
                           DependencyProperty.Register("ContextMenu",
                           typeof(ContextMenu), typeof(GeoObject));

        public static readonly DependencyProperty ContextMenuDataContextProperty =
                           DependencyProperty.Register("ContextMenuDataContext",
                           typeof(object), typeof(GeoObject));

        /// <summary>
        /// Name starts as null, so setting it to "" counts as a change and records upName with a
        /// null old value in ChangedValues. Visible = true also runs the VisibleChanged override
        /// before any subclass constructor body has run.
        /// </summary>
        public GeoObject()
        {
            Name = "";
            Visible = true;
            GeoChanged = true;
            _utmZone = int.MinValue;
        }
        public bool IsLine
        {
            get
            {
                return (this is LineObject);
            }
        }
        public bool IsPoint
        {
            get
            {
                return (this is PointObject);
            }
        }
        public bool IsNetwork
        {
            get
            {
                return (this is RouteNetwork);
            }
        }
        public bool IsSign
        {
            get
            {
                return (this is SignObject);
            }
        }
        public bool HasFill
        {
            get
            {
                return (this is PointObject || this is PolygonObject || this is CircleObject);
            }
        }
        public bool HasLength
        {
            get
            {
                return (this is LineObject || this is RouteNetwork);
            }
        }
        public bool HasPOISize
        {
            get
            {
                // True for a PointObject that is none of the listed specialised point kinds;
                // HasShapeType below uses the same test.
                return (this is PointObject && !(this is SignObject || this is TextPointObject || this is UIElementPointObject || this is ImagePointObject || this is CircleObject));
            }
        }
        public bool HasShapeType
        {
            get
            {
                return (this is PointObject && !(this is SignObject || this is TextPointObject || this is UIElementPointObject || this is ImagePointObject || this is CircleObject));
            }
        }
        public bool HasRadius
        {
            get
            {
                return (this is CircleObject);
            }
        }


        public abstract string TypeName
        {
            get;
        }



        public GeoObject Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public RouteNetwork ParentNetwork
        {
            get { return _parentNetwork; }
            set
            {
                _parentNetwork = value;
                OnPropertyChanged("ParentNetwork");
            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public Box2D BoundingBox
        {
            get { return _boundingBox; }
            set
            {
                _boundingBox = value;
                OnPropertyChanged("BoundingBox");
            }
        }

        /// <summary>
        /// Reads the current box, grows it to include p, then writes it back through the setter so
        /// listeners receive the "BoundingBox" notification.
        /// </summary>
        public void ExpandBoundingBox(Point2D p)
        {
            Box2D bb = this.BoundingBox;
            bb.expand(p);
            this.BoundingBox = bb;
        }


        public int UTMZone
        {
            get { return _utmZone; }
            // The setter stores nothing itself; only setUTMZone decides whether and how _utmZone
            // changes.
            set
            {
                setUTMZone(value);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // The equality check keeps a repeated assignment from recording undo state or
                // raising events.
                if (_name != value)
                {
                    StoreValue(UndoProperties.upName, _name);
                    _name = value;
                    invokeObjectChanged();
                    OnPropertyChanged("Name");
                }
            }
        }

        public object DataObject { get; set; }

        public Brush Stroke
        {
            get { return _Stroke; }
            set
            {
                if (_Stroke != value)
                {
                    StoreValue(UndoProperties.upStroke, _Stroke);
                    _Stroke = value;
                    // _map stays null until addToMap runs, so before that the subclass's
                    // updateGeometry receives null.
                    updateGeometry(_map);
                    StrokeChanged();
                    OnPropertyChanged("Stroke");
                }
            }
        }

        public double StrokeThickness
        {
            get { return _StrokeThickness; }
            set
            {
                if (_StrokeThickness != value)
                {
                    StoreValue(UndoProperties.upStrokeThickness, _StrokeThickness);
                    _StrokeThickness = value;
                    updateGeometry(_map);
                    StrokeChanged();
                    OnPropertyChanged("StrokeThickness");
                }
            }
        }

        public Brush SelectedStroke
        {
            get { return _selectedStroke; }
            set
            {
                if (_selectedStroke != value)
                {
                    StoreValue(UndoProperties.upSelectedStroke, _selectedStroke);
                    _selectedStroke = value;
                    updateGeometry(_map);
                    SelectedStrokeChanged();
                    OnPropertyChanged("SelectedStroke");
                }
            }
        }

        public double SelectedStrokeThickness
        {
            get { return _selectedStrokeThickness; }
            set
            {
                if (_selectedStrokeThickness != value)
                {
                    StoreValue(UndoProperties.upSelectedStrokeThickness, _selectedStrokeThickness);
                    _selectedStrokeThickness = value;
                    updateGeometry(_map);
                    SelectedStrokeChanged();
                    OnPropertyChanged("SelectedStrokeThickness");
                }
            }
        }



        public virtual bool IsMouseOver
        {
            get
            {
                return false;
            }
        }

        public bool IsContextMenuEnabled
        {
            get { return _isContextMenuEnabled; }
            set
            {
                _isContextMenuEnabled = value;
            }
        }

        public ContextMenu ContextMenu
        {
            get { return (ContextMenu)GetValue(ContextMenuProperty); }
            set { SetValue(ContextMenuProperty, value); }
        }

        public object ContextMenuDataContext
        {
            get { return GetValue(ContextMenuDataContextProperty); }
            set { SetValue(ContextMenuDataContextProperty, value); }
        }

        /// <summary>
        /// Shared by all instances and incremented on every call, so no two tags from this method
        /// repeat the same counter value.
        /// </summary>
        private static int NextTagID = 0;

        /// <summary>
        /// Adds a per-type offset to the shared counter, and the first matching test wins. For
        /// example, with NextTagID at 4 a CircleObject gets 1000005, and the next call for a
        /// LineObject gets 3000006. UIElementPointObject and ImagePointObject share the 7000000
        /// offset, and an unmatched type gets the bare counter.
        /// </summary>
        protected int getNextTag()
        {
            NextTagID++;
            if (this is TemplatedPointObject) return 11000000 + NextTagID;
            if (this is TextPointObject) return 10000000 + NextTagID;
            if (this is CircleObject) return 1000000 + NextTagID;
            if (this is SignObject) return 9000000 + NextTagID;
            if (this is UIElementPointObject) return 7000000 + NextTagID;
            if (this is ImagePointObject) return 7000000 + NextTagID;
            if (this is RouteWayPointObject) return 6000000 + NextTagID;
            if (this is PointObject) return 8000000 + NextTagID;
            if (this is RouteSegment) return 4000000 + NextTagID;
            if (this is LineObject) return 3000000 + NextTagID;
            return NextTagID;
        }

        public bool Selected
        {
            get { return _selected; }
            // Unlike most setters here, this one has no equality check, so every assignment
            // redraws, runs SelectedChanged and raises both notifications. When the object is not
            // selectable, any value is stored as false.
            set
            {
                if (IsSelectable)
                {
                    _selected = value;
                }
                else
                {
                    _selected = false;
                }
                updateGeometry(_map);
                SelectedChanged();
                OnPropertyChanged("Selected");
                invokeObjectChanged();
            }
        }

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set
            {
                if (_isSelectable != value)
                {
                    _isSelectable = value;
                    // _isSelectable is already false here, so the full Selected setter runs,
                    // redraws and notifies that the object was deselected.
                    if (!_isSelectable && Selected)
                    {
                        Selected = false;
                    }
                    OnPropertyChanged("IsSelectable");
                }
            }
        }

        public bool Highlight
        {
            get { return _highlight; }
            set
            {
                if (_highlight != value)
                {
                    _highlight = value;
                    OnPropertyChanged("Highlight");
                    HighlightChanged();
                }
            }
        }

        protected virtual void HighlightChanged()
        {

        }

        public bool Hover
        {
            get { return _hover; }
            set
            {
                if (_hover != value)
                {
                    _hover = value;
                    HoverChanged();
                    OnPropertyChanged("Hover");
                }
            }
        }

        public bool Visible
        {
            get { return _visible; }
            // No equality check: each assignment raises ObjectChanged and the VisibleChanged hook,
            // even when the value is unchanged.
            set
            {
                _visible = value;
                invokeObjectChanged();
                VisibleChanged();
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Set to true by the constructor and by invokeObjectGeoChanged; nothing in this class
        /// resets it.
        /// </summary>
        public bool GeoChanged { get; set; }

        public event EventHandler ObjectChanged;

        /// <summary>
        /// Handlers receive null instead of an EventArgs instance.
        /// </summary>
        protected void invokeObjectChanged()
        {
            if (ObjectChanged != null)
            {
                ObjectChanged(this, null);
            }
        }
        public event EventHandler ObjectGeoChanged;

        /// <summary>
        /// Length and LengthKM have no backing field and are computed from calcLength on every
        /// read. Their notifications are raised here, whenever the geometry changes, so bound views
        /// re-read them.
        /// </summary>
        protected void invokeObjectGeoChanged()
        {
            GeoChanged = true;
            OnPropertyChanged("Length");
            OnPropertyChanged("LengthKM");
            if (ObjectGeoChanged != null)
            {
                ObjectGeoChanged(this, null);
            }
        }

        public abstract void calculateBoundingBox();
        protected abstract void SelectedChanged();
        protected abstract void HoverChanged();
        protected abstract void VisibleChanged();
        protected abstract void StrokeChanged();
        protected abstract void SelectedStrokeChanged();
        public abstract void updateGeometry(Map map);

        protected Map _map = null;

        /// <summary>
        /// sortObjects is passed through to overrides. The base only remembers the map for later
        /// redraws and registers this object with it.
        /// </summary>
        public virtual void addToMap(Map map, bool sortObjects )
        {
            _map = map;
            if (map != null) map.registerObject(this);
        }

        /// <summary>
        /// Clears the remembered map before unregistering, so later property changes call
        /// updateGeometry with null.
        /// </summary>
        public virtual void removeFromMap(Map map)
        {
            _map = null;
            if (map != null) map.unregisterObject(this);
        }

        public double Length
        {
            get { return calcLength(); }
        }

        public double LengthKM
        {
            // Divides Length by 1000, so a Length of 2500 gives 2.5.
            get { return Length / 1000; }
        }
        protected abstract double calcLength();
        protected abstract void setUTMZone(int Zone);
        /// <summary>
        /// Only the first old value per property is kept. For example, changing Name from "A" to
        /// "B" to "C" keeps "A", so one Restore returns straight to "A".
        /// </summary>
        internal void StoreValue(UndoProperties property, object value)
        {
            if (!ChangedValues.ContainsKey(property)) ChangedValues[property] = value;
        }
        /// <summary>
        /// Pushes a snapshot even when nothing changed, and then starts a fresh record so the next
        /// changes form a separate undo step.
        /// </summary>
        internal void Store()
        {
            UndoState state = DoStore();
            _undoQueue.Push(state);
            ClearChangedValues();
        }
        internal virtual void ClearChangedValues()
        {
            // A new dictionary is assigned instead of clearing the old one, so the dictionary
            // handed to UndoState in DoStore is not emptied by this call.
            ChangedValues = new Dictionary<UndoProperties, object>();
        }
        /// <summary>
        /// Does nothing on an empty history. Otherwise it reapplies each recorded base property
        /// through its normal setter, which redraws and notifies, and then lets the subclass
        /// restore its own values.
        /// </summary>
        internal void Restore()
        {
            if (_undoQueue.Count > 0)
            {
                UndoState state = _undoQueue.Pop();
                foreach (KeyValuePair<UndoProperties, object> pair in state.Properties)
                {
                    switch (pair.Key)
                    {
                        case UndoProperties.upName:
                            this.Name = (string)pair.Value;
                            break;
                        case UndoProperties.upStroke:
                            this.Stroke = (Brush)pair.Value;
                            break;
                        case UndoProperties.upStrokeThickness:
                            // Values were stored as boxed doubles by StoreValue, so the unboxing
                            // cast matches.
                            this.StrokeThickness = (double)pair.Value;
                            break;
                        case UndoProperties.upSelectedStroke:
                            this.SelectedStroke = (Brush)pair.Value;
                            break;
                        case UndoProperties.upSelectedStrokeThickness:
                            this.SelectedStrokeThickness = (double)pair.Value;
                            break;
                    }
                }
                DoRestore(state);
                // The setters above call StoreValue again while restoring. Clearing here drops
                // those entries, so the restore itself does not appear as a pending change.
                ClearChangedValues();
            }
        }
        internal abstract void DoRestore(UndoState state);
        /// <summary>
        /// Wraps the pending ChangedValues in an UndoState. Overrides can return a state carrying
        /// extra subclass data, which their DoRestore then reads.
        /// </summary>
        internal virtual UndoState DoStore()
        {
            return new UndoState(ChangedValues);
        }

        /// <summary>
        /// The base has no text or JSON form. ToText, ToJSON and GetJSONFeature return null and the
        /// From methods ignore their input until a subclass overrides them.
        /// </summary>
        public virtual string ToText()
        {
            return null;
        }
        public virtual void FromText(string text)
        {
        }

        public virtual string ToJSON(bool asFeature = true, bool asLineString=true)
        {
            return null;
        }
        public virtual Feature GetJSONFeature()
        {
            return null;
        }

        public virtual void FromJSON(string json)
        {
        }
        public virtual void FromJSONFeature(Feature f)
        {
        }


        /// <summary>
        /// This reads a single Feature and picks the type from the "PELLERIXTyp" property. Parse
        /// errors are swallowed, and an unknown or missing type returns null. Sign is not handled
        /// here, unlike in GeoObjectsFromJSON.
        /// </summary>
        public static GeoObject GeoObjectFromJSON(string json)
        {
            string typ = null;
            try
            {
                Feature f = JsonConvert.DeserializeObject<Feature>(json);
                // Only a string-valued "PELLERIXTyp" is accepted; any other value leaves typ null,
                // which matches no case below.
                if (f != null && f.Properties.ContainsKey("PELLERIXTyp") && (f.Properties["PELLERIXTyp"] is string))
                {
                    typ = (string)f.Properties["PELLERIXTyp"];
                }
            }
            catch (Exception)
            {
            }
            GeoObject obj = null;
            switch (typ)
            {
                case "Line":
                    obj = new LineObject();
                    break;
                case "Polygon":
                    obj = new PolygonObject();
                    break;
                case "Circle":
                    obj = new CircleObject();
                    break;
                case "Point":
                    obj = new PointObject();
                    break;
            }
            if (obj!=null)
            {
                // The subclass receives the original JSON string and parses it again itself, not
                // the Feature read above.
                obj.FromJSON(json);
            }
            return obj;

        }


        /// <summary>
        /// Parses a FeatureCollection and builds one object per feature whose "PELLERIXTyp" names a
        /// known kind; other features are skipped without notice. An exception stops the loop, but
        /// the objects already added are still returned. Bad input therefore gives a partial or
        /// empty list, never null.
        /// </summary>
        public static List<GeoObject> GeoObjectsFromJSON(string json)
        {
            List<GeoObject> list = new List<GeoObject>();
            string typ = null;
            try
            {
                FeatureCollection fc = JsonConvert.DeserializeObject<FeatureCollection>(json);
                if (fc != null)
                {
                    foreach (Feature f in fc.Features)
                    {
                        if (f.Properties.ContainsKey("PELLERIXTyp") && (f.Properties["PELLERIXTyp"] is string))
                        {
                            typ = (string)f.Properties["PELLERIXTyp"];
                            GeoObject obj = null;
                            switch (typ)
                            {
                                case "Line":
                                    obj = new LineObject();
                                    break;
                                case "Polygon":
                                    obj = new PolygonObject();
                                    break;
                                case "Circle":
                                    obj = new CircleObject();
                                    break;
                                case "Point":
                                    obj = new PointObject();
                                    break;
                                case "Sign":
                                    obj = new SignObject();
                                    break;
                        }
                            if (obj != null)
                            {
                                // Each object is filled from its already parsed Feature, so the
                                // JSON is not parsed again per object.
                                obj.FromJSONFeature(f);
                                list.Add(obj);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
            }

            return list;
        }
        /// <summary>
        /// Objects whose GetJSONFeature returns null, including any that keep the base
        /// implementation, are left out. An empty list serializes to a collection with no features.
        /// </summary>
        public static string ToJSON(List<GeoObject> objList)
        {
            FeatureCollection fc = new FeatureCollection();
            foreach (GeoObject obj in objList)
            {
                Feature f = obj.GetJSONFeature();
                if (f != null)
                {
                    fc.Features.Add(f);
                }
            }
            return JsonConvert.SerializeObject(fc);
        }
    }
}
