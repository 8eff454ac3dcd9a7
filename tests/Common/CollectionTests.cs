/*
 * Tests string cleaning for names and file names, the batched and sorted ObservableCollectionEx,
 * and ValueCounter statistics. The cleaner cases check how umlauts, ß, the ampersand and the minus
 * are replaced, with and without spelling symbols out as words. The collection test records each
 * CollectionChanged action and checks that a bulk add and a sort raise one Reset each. It also
 * checks that ListClearing sees the items before they are removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    public class CollectionTests
    {
        [Theory]
        [InlineData("Äpfel & Öl", true, "Aepfel _und_ Oel")]
        [InlineData("Äpfel & Öl", false, "Aepfel _ Oel")]
        [InlineData(" Straße-1 ", true, "Strasse_minus_1")]
        public void StringCleaner_Clean(string input, bool describe, string expected)
        {
            Assert.Equal(expected, StringCleaner.Clean(input, "", describe));
        }

        [Fact]
        public void StringCleaner_Radical_makes_file_names()
        {
            Assert.Equal("a_minus_b", StringCleaner.Radical("a - b"));
            Assert.Equal("Datei.txt", StringCleaner.Radical("Datei.txt", "."));
        }

        [Fact]
        public void ObservableCollectionEx_batches_and_sorts()
        {
            var c = new ObservableCollectionEx<int>();
            var events = new List<NotifyCollectionChangedAction>();
            c.CollectionChanged += (s, e) => events.Add(e.Action);
            // Three items added in one call raise a single Reset instead of three Add events.
            c.AddRangeFast(new[] { 3, 1, 2 });
            Assert.Equal("Reset", string.Join(",", events));

            int seenOnClear = -1;
            c.ListClearing += sender => seenOnClear = sender.Count;
            events.Clear();
            // Sorting clears and refills the list, so ListClearing sees all three items first and
            // a single Reset follows.
            c.Sort((x, y) => x.CompareTo(y));
            Assert.Equal(new[] { 1, 2, 3 }, c);
            Assert.Equal(3, seenOnClear);
            Assert.Equal("Reset", string.Join(",", events));

            events.Clear();
            c.Add(4);
            // Clear raises ListClearing while all four items are still present, then Reset.
            c.Clear();
            Assert.Equal("Add,Reset", string.Join(",", events));
            Assert.Equal(4, seenOnClear);
        }

        [Fact]
        public void ValueCounter_statistics_and_erasing()
        {
            var vc = new ValueCounter();
            var t0 = new DateTime(2024, 1, 1, 12, 0, 0);
            // Values arrive out of time order: count 3, minimum 2, maximum 9, sum 15 and average
            // 15 / 3 = 5.
            vc.AddValue(t0, 2);
            vc.AddValue(t0.AddSeconds(2), 9);
            vc.AddValue(t0.AddSeconds(1), 4);
            Assert.Equal(new double[] { 3, 2, 9, 5, 15 }, new[] { vc.Count, vc.Minimum, vc.Maximum, vc.Average, vc.Sum });
            // Only the value at t0 is dropped; the one exactly at the cutoff stays, leaving 4 and
            // 9.
            vc.EraseOlderThan(t0.AddSeconds(1));
            Assert.Equal(new double[] { 2, 4, 9 }, new[] { vc.Count, vc.Minimum, vc.Maximum });
        }
    }
}
