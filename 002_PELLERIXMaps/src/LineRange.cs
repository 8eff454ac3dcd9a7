/*
 * A start/end index pair with a type and marker brush. Every setter raises RangeChanging before
 * storing, so handlers still read the old values.
 */
using System;
using System.Windows.Media;

namespace PELLERIX.Maps
{
    public class LineRange
    {
        private int _Start;
        public int Start { get { return _Start; } set { if (RangeChanging != null) RangeChanging(this, null); _Start = value; } }
        private int _End;
        public int End { get { return _End; } set { if (RangeChanging != null) RangeChanging(this, null); _End = value; } }
        private int _Type;
        public int Type { get { return _Type; } set { if (RangeChanging != null) RangeChanging(this, null); _Type = value; } }
        private Brush _MarkerColor;
        public Brush MarkerColor { get { return _MarkerColor; } set { if (RangeChanging != null) RangeChanging(this, null); _MarkerColor = value; } }

        public LineRange()
        {
            // Both ends default to -1 and the marker to black.
            _Start = -1;
            _End = -1;
            _Type = 0;
            _MarkerColor = Brushes.Black;
        }
        public LineRange(int start, int end, int type, Brush markerColor)
        {
            _Start = start;
            _End = end;
            _Type = type;
            _MarkerColor = markerColor;
        }
        /// <summary>
        /// Copies the four values without raising RangeChanging; the brush object is shared, and
        /// event handlers are not copied.
        /// </summary>
        public LineRange(LineRange lr)
        {
            _Start = lr._Start;
            _End = lr._End;
            _Type = lr._Type;
            _MarkerColor = lr._MarkerColor;
        }

        /// <summary>
        /// Raised with null event args from each property setter, even when the new value equals
        /// the old one.
        /// </summary>
        public event EventHandler RangeChanging;
    }
}
