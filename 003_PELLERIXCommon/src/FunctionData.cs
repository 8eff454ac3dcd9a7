/*
 * Records timing for a repeatedly called function. LastCall is expected to hold the call's start,
 * and End then counts the call, stores the elapsed time and appends a CallData sample to Data.
 * Data is trimmed from the front once its oldest sample is more than 300 s before LastCall, and
 * every CalledSecs is rebased on the oldest sample kept. The statistics properties rescan Data on
 * each read and have no setters, so End raises their change notifications.
 */
using System;
using System.Collections.ObjectModel;

namespace PELLERIX.Common
{
    /// <summary>
    /// One sample: when the call happened, seconds since the oldest kept sample, and Duration in
    /// the same units as LastCallMS.
    /// </summary>
    public class CallData
    {
        public DateTime Called { get; set; }
        public double CalledSecs { get; set; }
        public int Duration { get; set; }
    }

    public class FunctionData : PropertyNotifyBase
    {
        private string _title;
        private DateTime _lastCall;
        private int _callCount;
        private int _lastCallMS;
        private ObservableCollection<CallData> _data;

        public FunctionData(string title)
        {
            _title = title;
            _data = new ObservableCollection<CallData>();
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public DateTime LastCall
        {
            get { return _lastCall; }
            set
            {
                _lastCall = value;
                this.OnPropertyChanged("LastCall");
            }
        }

        public int CallCount
        {
            get { return _callCount; }
            set
            {
                _callCount = value;
                this.OnPropertyChanged("CallCount");
            }
        }

        public int LastCallMS
        {
            get { return _lastCallMS; }
            set
            {
                _lastCallMS = value;
                this.OnPropertyChanged("LastCallMS");
            }
        }

        public ObservableCollection<CallData> Data
        {
            get { return _data; }
        }

        internal void End()
        {
            this.CallCount++;
            // Elapsed time from LastCall to now multiplied by ten, so the unit is a tenth of a
            // millisecond; 2.35 ms becomes 23 after truncation.
            this.LastCallMS = (int)((DateTime.Now - LastCall).TotalMilliseconds * 10);

            DateTime start = this.LastCall;
            if (Data.Count > 0)
            {
                start = Data[0].Called;
                // index stops at the last of the leading samples older than 300 s, and that many
                // are removed, so the newest of them stays. Ages 400, 350 and 100 s give index 1:
                // only the 400 s sample is removed and the 350 s one becomes the start. A single
                // old sample removes nothing.
                if ((this.LastCall - start).TotalSeconds > 300)
                {
                    int index = 0;
                    for (int i = 0; i < Data.Count; i++)
                        if ((this.LastCall - Data[i].Called).TotalSeconds > 300)
                            index = i;
                        else
                            break;
                    for (int i = 0; i < index; i++)
                        Data.RemoveAt(0);

                    if (Data.Count > 0)
                        start = Data[0].Called;
                    else
                        start = this.LastCall;
                }

                // After rebasing, the oldest kept sample has CalledSecs 0; the new sample is
                // measured from the same start.
                for (int i = 0; i < Data.Count; i++)
                    Data[i].CalledSecs = (Data[i].Called - start).TotalSeconds;
            }

            CallData data = new CallData();
            data.Called = this.LastCall;
            data.CalledSecs = (this.LastCall - start).TotalSeconds;
            data.Duration = LastCallMS;
            Data.Add(data);

            this.OnPropertyChanged("AverageTime");
            this.OnPropertyChanged("MinimumTime");
            this.OnPropertyChanged("MaximumTime");
            this.OnPropertyChanged("CallsPerSecond");
            this.OnPropertyChanged("CallDiffs");
        }

        public double AverageTime
        {
            get
            {
                double total = 0;
                foreach (CallData data in _data)
                    total += data.Duration;
                if (_data.Count > 0)
                    return total / _data.Count;
                return 0;
            }
        }

        /// <summary>
        /// Returns Int32.MaxValue when Data is empty, just as MaximumTime returns Int32.MinValue.
        /// </summary>
        public int MinimumTime
        {
            get
            {
                int min = Int32.MaxValue;
                foreach (CallData data in _data)
                    if (data.Duration < min)
                        min = data.Duration;
                return min;
            }
        }

        public int MaximumTime
        {
            get
            {
                int max = Int32.MinValue;
                foreach (CallData data in _data)
                    if (data.Duration > max)
                        max = data.Duration;
                return max;
            }
        }

        /// <summary>
        /// Counts samples less than 1 s older than the newest, the newest included, scanning back
        /// and stopping at the first older one. Samples at 10.0, 10.4, 10.9 and 11.2 s give 3.
        /// </summary>
        public int CallsPerSecond
        {
            get
            {
                int count = 0;
                if (Data.Count > 0)
                {
                    count = 0;
                    DateTime lastTime = Data[Data.Count - 1].Called;
                    for (int i = Data.Count - 1; i >= 0; i--)
                        if ((lastTime - Data[i].Called).TotalSeconds < 1)
                            count++;
                        else
                            break;
                }
                return count;
            }
        }

        /// <summary>
        /// Gaps in milliseconds between consecutive samples within 5 s of the newest, oldest first,
        /// each followed by a space. Samples at 0, 120 and 370 ms give "120 250 ".
        /// </summary>
        public string CallDiffs
        {
            get
            {
                string result = "";
                if (Data.Count > 0)
                {
                    DateTime lastTime = Data[Data.Count - 1].Called;
                    for (int i = Data.Count - 1; i > 0; i--)
                        if ((lastTime - Data[i].Called).TotalMilliseconds < 5000)
                            result = (Data[i].Called - Data[i - 1].Called).TotalMilliseconds.ToString("F0") + " " + result;
                        else
                            break;
                }
                return result;
            }
        }
    }
}
