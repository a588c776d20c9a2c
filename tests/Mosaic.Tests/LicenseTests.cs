using Xunit;

namespace Mosaic.Tests
{
    public class LicenseTests : Sandbox
    {
        [Theory]
        [InlineData(null)]
        [InlineData("no markers in this code")]
        [InlineData("34bd 0011223344556677 8ab2")]
        [InlineData("34bdzz8ab2")]
        public void RegisterRefusesCodesThatAreNotSigned(string code)
        {
            Assert.False(LicenseChecker.ValidateRegCode(code));
        }

        [Fact]
        public void WithoutATrialStartedTheTrialCountsAsOver()
        {
            Assert.Equal(LicenseState2.Default, LicenseChecker.GetDefaultStatus());
            Assert.Equal(0, LicenseChecker.GetTrialDaysRemaining());
            Assert.True(LicenseChecker.IsTrialExpired());
            Assert.Null(LicenseChecker.LoadStoredRegCode());
        }

        [Fact]
        public void ExportCheckPassesWithoutAskingTheServerInTheFirstDays()
        {
            Assert.Equal("1", LicenseChecker.CheckPiracy());
            Assert.Equal("1", LicenseChecker.CheckPiracy());
            Assert.False(PersistentStore.HasKey(LicenseChecker.PiracyCheckCacheKey));
        }
    }
}
