using System.Collections.Generic;
using PELLERIX.Common;
using Xunit;

namespace PELLERIX.Tests.Common
{
    // FunctionDebug's reporting needs PresentationFramework (Application.Current), which Mono lacks,
    // so only the notification path with profiling off runs here. The DependencyObject base
    // (WindowsBase) does run under Mono.
    public class PropertyNotifyBaseTests
    {
        [Fact]
        public void Notifications_reach_subscribers()
        {
            var seen = new List<string>();
            var fd = new FunctionData("f");
            fd.PropertyChanged += (s, e) => seen.Add(e.PropertyName);
            fd.Title = "g";
            fd.CallCount = 2;
            Assert.Equal("Title,CallCount", string.Join(",", seen));
        }
    }
}
