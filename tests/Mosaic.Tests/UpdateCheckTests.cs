using System;
using Xunit;

namespace Mosaic.Tests
{
    public class UpdateCheckTests : Sandbox
    {
        [Fact]
        public void AutomaticCheckIsDueOnlyTwentyHoursAfterTheLast()
        {
            Assert.True(TrialMarker.GetMarkerAge() > TimeSpan.FromHours(20));
            TrialMarker.CreateMarker();
            Assert.True(TrialMarker.GetMarkerAge() < TimeSpan.FromMinutes(1));
        }
    }
}
