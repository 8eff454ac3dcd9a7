/*
 * Checks that setting MaxDistance below the start distance pulls both start and target distance
 * down to it, so 2 and 5 become 1.
 */
using PELLERIX.Maps;
using Xunit;

namespace PELLERIX.Tests.Maps
{
    public class LineLegTests
    {
        [Fact]
        public void MaxDistanceBelowStartClampsStartAndTarget()
        {
            var leg = new LineLeg(2, 5, "leg");
            leg.MaxDistance = 1;
            Assert.Equal(1, leg.MaxDistance);
            Assert.Equal(1, leg.StartDistance);
            Assert.Equal(1, leg.TargetDistance);
        }
    }
}
