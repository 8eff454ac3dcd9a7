/*
 * Logs elapsed milliseconds between checkpoints: Start sets the reference time, and each Step
 * reports the time since the last Start or Step, then restarts the measurement. The state is
 * static, so all callers share one clock.
 */
using System;
using System.Diagnostics;

namespace PELLERIX.Common
{
    public static class TimeTrace
    {
        public delegate void TraceMethodHandler(string line);

        private static TraceMethodHandler _traceMethod;
        /// <summary>
        /// Holds the default DateTime until Start runs, so an earlier Step measures from
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime StartTime;
        public static void Start()
        {
            StartTime = DateTime.Now;
        }

        public static void Step()
        {
            Step("");
        }

        public static void Step(string comment)
        {    
            string line = " TRACE: " + comment + " -> " + (DateTime.Now - StartTime).TotalMilliseconds.ToString("F3") + " ms";
            // Attached handlers replace Trace output.
            if (_traceMethod != null)
            {
                _traceMethod.Invoke(line);
            }
            else
            {
                Trace.WriteLine(line);
            }
            StartTime = DateTime.Now;
            
        }

        public static event TraceMethodHandler TraceMethod
        {
            add { _traceMethod += value; }
            remove { _traceMethod -= value; }
        }
    }
}
