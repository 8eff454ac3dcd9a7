/*
 * Tracks calls to a named property of a named class. Called stores the latest target count, stamps
 * LastCall with the current time, increments CallCounter and appends a CallData sample to Data.
 * Data is trimmed and rebased exactly as in FunctionData.End, and CallsPerSecond is announced
 * after each sample.
 */
using System;
using System.Collections.ObjectModel;

namespace PELLERIX.Common
{
    public class PropertyData : PropertyNotifyBase
    {
        private string _class;
        private string _name;
        private int _callCounter;
        private DateTime _lastCall;
        private int _targets;
        private ObservableCollection<CallData> _data;

        public PropertyData(string className, string name)
        {
            _class = className;
            _name = name;
            _callCounter = 0;
            _data = new ObservableCollection<CallData>();
        }

        public string Class
        {
            get { return _class; }
            set
            {
                _class = value;
                this.OnPropertyChanged("Class");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public int CallCounter
        {
            get { return _callCounter; }
            set
            {
                _callCounter = value;
                this.OnPropertyChanged("CallCounter");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises a change only when the value actually differs.
        /// </summary>
        public int Targets
        {
            get { return _targets; }
            set
            {
                if (_targets != value)
                {
                    _targets = value;
                    this.OnPropertyChanged("Targets");
                }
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

        public ObservableCollection<CallData> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Counts samples less than 1 s older than the newest, stopping at the first older one;
        /// empty Data gives 0.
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

        internal void Called(int targets)
        {
            this.Targets = targets;
            this.LastCall = DateTime.Now;
            this.CallCounter++;

            DateTime start = this.LastCall;
            if (Data.Count > 0)
            {
                start = Data[0].Called;
                // Keeps the newest of the samples older than 300 s and drops the ones before it;
                // if Data ends up empty, the new call becomes the start.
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

                for (int i = 0; i < Data.Count; i++)
                    Data[i].CalledSecs = (Data[i].Called - start).TotalSeconds;
            }

            // Duration stays 0 here because only call times are recorded.
            CallData data = new CallData();
            data.Called = this.LastCall;
            data.CalledSecs = (this.LastCall - start).TotalSeconds;
            Data.Add(data);

            this.OnPropertyChanged("CallsPerSecond");
        }
    }
}
