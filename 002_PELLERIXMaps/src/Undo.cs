/*
 * Holds undo records. UndoProperties keys pair a property with its previous value in an UndoState
 * dictionary, which an object's DoRestore reads back by key. Line and route network states add
 * per-list records of child changes, each made of an operation, an index, the affected object and
 * optional property values. UndoStep groups the GeoObjects touched by one list operation with the
 * UTC time of its creation.
 */
using System;
using System.Collections.Generic;
namespace PELLERIX.Maps
{
    enum UndoProperties
    {
        upName,
        upStroke,
        upStrokeThickness,
        upSelectedStroke,
        upSelectedStrokeThickness,
        upFill,
        upHoverFill,
        upPOISize,
        upPoint,
        upTime,
        upShapeType,
        upDistance,
        upSpeed,
        upImageSize,
        upScale,
        upCenter,
        upOutline,
        upStartPointID,
        upEndPointID,
        upLineRangeStrokeThickness,
        upShowStartAndEndPoints,
        upEditPointStroke,
        upEditPointStrokeThickness,
        upEditPointSelectedStroke,
        upEditPointSelectedStrokeThickness,
        upEditPointFill,
        upEditPointHoverFill,
        upStart,
        upEnd,
        upType,
        upMarkerColor,
        upRadius,
        upShowCenter
    }

    enum UndoObjectListOperation
    {
        uoAdd,
        uoInsert,
        uoRemove,
        uoChanged,
        uoReplacedList
    }

    class UndoState
    {
        public UndoState(Dictionary<UndoProperties, object> properties)
        {
            // The dictionary is kept by reference, not copied, so later changes the caller makes
            // to it show up here.
            _properties = properties;
        }

        /// <summary>
        /// Values are stored as object, and readers cast them back to the type they saved, as
        /// TextPointObject does with Point2D for upCenter.
        /// </summary>
        internal Dictionary<UndoProperties, object> Properties { get { return _properties; } }

        private Dictionary<UndoProperties, object> _properties = null;
    }

    class LineObjectUndoState : UndoState
    {
        public LineObjectUndoState(Dictionary<UndoProperties, object> properties, List<UndoObjectListState> ranges, List<UndoObjectListState> points)
            : base(properties)
        {
            Ranges = ranges;
            Points = points;
        }

        public List<UndoObjectListState> Ranges { get; private set; }
        public List<UndoObjectListState> Points { get; private set; }
    }

    class RouteNetworkObjectUndoState : UndoState
    {
        public RouteNetworkObjectUndoState(Dictionary<UndoProperties, object> properties, List<UndoObjectListState> segments, List<UndoObjectListState> points)
            : base(properties)
        {
            Segments = segments;
            Points = points;
        }

        public List<UndoObjectListState> Segments { get; private set; }
        public List<UndoObjectListState> Points { get; private set; }
    }

    class UndoObjectListState
    {
        /// <summary>
        /// Properties defaults to null when a change carries no property values, so readers must
        /// allow for null.
        /// </summary>
        public UndoObjectListState(UndoObjectListOperation operation, int index, object obj, Dictionary<UndoProperties, object> properties = null)
        {
            Operation = operation;
            Index = index;
            Object = obj;
            Properties = properties;
        }

        public UndoObjectListOperation Operation { get; private set; }
        public int Index { get; private set; }
        public object Object { get; private set; }
        public Dictionary<UndoProperties, object> Properties { get; private set; }
    }

    class UndoStep
    {
        public List<GeoObject> Objects { get { return _objects; } }
        public UndoObjectListOperation Operation { get; private set; }
        /// <summary>
        /// Set once from DateTime.UtcNow when the step is constructed.
        /// </summary>
        public DateTime Created { get; } = DateTime.UtcNow;

        public UndoStep(List<GeoObject> objects, UndoObjectListOperation operation)
        {
            _objects = objects;
            Operation = operation;
        }

        private List<GeoObject> _objects = null;
    }
}
