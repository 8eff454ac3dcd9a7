/*
 * Collects profiling records, per-title function entries and per-class-and-property call counters,
 * in two observable collections held by one static instance. The static entry points forward to
 * private instance methods, which return at once unless ActivateProfiling is set. When a WPF
 * application is running, each update is queued with BeginInvoke so the collections change on the
 * dispatcher thread; otherwise the update runs inline on the caller's thread. BeginFunction
 * creates a missing entry and stamps LastCall, while EndFunction only acts on an entry that
 * already exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PELLERIX.Common
{
    public class FunctionDebug
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so every static call works on this one
        /// instance.
        /// </summary>
        private static FunctionDebug instance = new FunctionDebug();
        public static FunctionDebug Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Static and off by default, so all recording calls do nothing until it is set to true.
        /// </summary>
        private static bool _activateProfiling = false;
        public static bool ActivateProfiling { get { return _activateProfiling; } set { _activateProfiling = value; } }

        private ObservableCollection<FunctionData> _functionData;
        public ObservableCollection<FunctionData> FunctionData { get { return _functionData; } }

        private ObservableCollection<PropertyData> _propertyData;
        public ObservableCollection<PropertyData> PropertyData { get { return _propertyData; } }

        private FunctionDebug()
        {
            _functionData = new ObservableCollection<FunctionData>();
            _propertyData=new ObservableCollection<PropertyData>();
        }

        /// <summary>
        /// Runs on the calling thread rather than through the dispatcher, so updates already queued
        /// by BeginInvoke still run afterwards and can add entries again.
        /// </summary>
        public static void Clear()
        {
           
            Instance.FunctionData.Clear();
            instance.PropertyData.Clear();
        }

        /// <summary>
        /// Linear scan that returns the first entry with an equal title; with create false a miss
        /// returns null. Entries are only added after a miss, so titles stay unique as long as adds
        /// go through here.
        /// </summary>
        private FunctionData getFunctionData(string title,bool create)
        {
            foreach (FunctionData fd in _functionData)
            {
                if (fd.Title == title)
                {
                    return fd;
                }
            }

            if (create)
            {
                FunctionData newFd= new FunctionData(title);
                _functionData.Add(newFd);
                return newFd;
            }
            return null;
        }

        private void beginFunction(string title)
        {
            // The flag is read when the call is made, not when the queued work later runs.
            if (!_activateProfiling) return;
            // Without a WPF application there is no dispatcher, so the entry is updated
            // synchronously.
            if (Application.Current == null)
            {
                FunctionData fd = getFunctionData(title, true);
                fd.LastCall = DateTime.Now;
            }
            else
            {
                // BeginInvoke returns without waiting, so LastCall is stamped when the dispatcher
                // runs the work, not when BeginFunction was called.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    FunctionData fd = getFunctionData(title, true);
                    fd.LastCall = DateTime.Now;
                });
            }
        }
        public static void BeginFunction(string title)
        {
            Instance.beginFunction(title);
        }

        private void endFunction(string title)
        {
            if (!_activateProfiling) return;
            if (Application.Current == null)
            {
                FunctionData fd = getFunctionData(title, false);
                // Null means no BeginFunction was recorded for this title, and the end call is
                // ignored.
                if (fd != null) fd.End();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    FunctionData fd = getFunctionData(title, false);
                    if (fd != null) fd.End();
                });
            }
        }
        public static void EndFunction(string title)
        {
            Instance.endFunction(title);
        }

        /// <summary>
        /// Looks up the entry matching both class and property name, creates it on a miss, then
        /// passes targets to it; the same two paths as beginFunction apply.
        /// </summary>
        private void propertyCalled(String classname,String property,int targets)
        {
            if (!_activateProfiling) return;
            if (classname == "PELLERIX.Common.FunctionData" || classname == "PELLERIX.Common.PropertyData") return; //für PropertyData, da  FunctionData und PropertyData sonst andere Funktionen aufrufen.
            if (Application.Current == null)
            {
                PropertyData pd = null;
                foreach (PropertyData dat in _propertyData)
                {
                    if (dat.Class == classname && dat.Name == property)
                    {
                        pd = dat;
                        break;
                    }
                }
                if (pd == null)
                {
                    pd = new PropertyData(classname, property);
                    _propertyData.Add(pd);
                }
                pd.Called(targets);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    PropertyData pd = null;
                    foreach (PropertyData dat in _propertyData)
                    {
                        if (dat.Class == classname && dat.Name == property)
                        {
                            pd = dat;
                            break;
                        }
                    }
                    if (pd == null)
                    {
                        pd = new PropertyData(classname, property);
                        _propertyData.Add(pd);
                    }
                    pd.Called(targets);
                });
            }
        }
        /// <summary>
        /// Static entry point; classname is compared as a full string against the two excluded
        /// names.
        /// </summary>
        public static void PropertyCalled(String classname, String property,int targets)
        {
            Instance.propertyCalled(classname, property,targets);
        }
    }
}
