/*
 * Keeps timestamped numeric samples in insertion order and gives the count, maximum, minimum,
 * average and sum of the samples still held. EraseOlderThan trims the set to a time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELLERIX.Common
{
    public class ValueCounter
    {
        private class Val
        {
            public DateTime Timestamp { get; set; }
            public double Value { get; set; }
        }

        private List<Val> values = new List<Val>();

        public void AddValue(DateTime dt, double value)
        {
            if (values != null)
            {
                values.Add(new Val() { Timestamp = dt, Value = value });
            }
        }

        /// <summary>
        /// Removes samples strictly before dt; a sample stamped exactly at dt stays. Every entry is
        /// checked, so insertion order does not matter.
        /// </summary>
        public void EraseOlderThan(DateTime dt)
        {
            if (values != null && values.Count > 0)
            {
                values.RemoveAll((a) =>
                {
                    return a.Timestamp < dt;
                });
            }
        }

        public int Count
        {
            get
            {
                if (values == null)
                {
                    return 0;
                }
                return values.Count;
            }
        }

        /// <summary>
        /// LINQ's Max throws InvalidOperationException on an empty list, and so do Min and Average,
        /// while Sum returns 0; check Count first.
        /// </summary>
        public double Maximum
        {
            get
            {
                if (values == null)
                {
                    return 0;
                }
                return values.Max((a) =>
                {
                    return a.Value;
                });
            }
        }

        public double Minimum
        {
            get
            {
                if (values == null)
                {
                    return 0;
                }
                return values.Min((a) =>
                {
                    return a.Value;
                });
            }
        }

        public double Average
        {
            get
            {
                if (values == null)
                {
                    return 0;
                }
                // Arithmetic mean of the held samples: 2, 4 and 9 give 5.
                return values.Average((a) =>
                {
                    return a.Value;
                });
            }
        }

        public double Sum
        {
            get
            {
                if (values == null)
                {
                    return 0;
                }
                return values.Sum((a) =>
                {
                    return a.Value;
                });
            }
        }
    }
}
