/*
 * A named segment of a line given by start and target distances, kept so that 0 ≤ start ≤ target ≤
 * max, with change notifications.
 */
using PELLERIX.Common;

namespace PELLERIX.Maps
{
    public class LineLeg : PropertyNotifyBase
    {
        private double _start;
        private double _target;
        private string _name;
        private double _max;

        public LineLeg() {
            _name = "";
        }

        public LineLeg(double start, double target, string name)
        {
            _start = start;
            _target = target;
            // The maximum starts equal to the target, so the target cannot later grow past its
            // initial value unless MaxDistance is raised.
            _max = _target;
            Name = name;
        }

        public double StartDistance { get { return _start; } set { if (value < 0) _start = 0; else
                    if (value > _target) _start = _target; else _start = value; OnPropertyChanged("StartDistance"); } }
        public double TargetDistance { get { return _target; } set { if (value < _start) _target = _start; else 
                    if (value > _max) _target = _max; else  _target = value; OnPropertyChanged("TargetDistance"); } }
        public string Name { get { return _name; } set { if (value == null) _name = ""; else _name = value; OnPropertyChanged("Name"); } }

        /// <summary>
        /// Non-positive values leave the max unchanged, but start and target are still re-clamped;
        /// lowering max to 30 from start 10, target 50 gives target 30.
        /// </summary>
        public double MaxDistance { get { return _max; } set { if (value > 0) _max = value; if (_start > _max) StartDistance = _max; if (_target > _max) TargetDistance = _max; if (_start > _target) StartDistance = _target; OnPropertyChanged("MaxDistance"); } }

    }
}
