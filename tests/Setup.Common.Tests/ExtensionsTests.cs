/*
 * Checks that a SiteInfo passed through ToJSON and then ToObject comes back with every field
 * equal.
 */
namespace Setup.Common.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ToJSON_ToObject_RoundTripsSiteInfo()
        {
            // The Korean site name checks that non-ASCII text survives the round trip.
            var _SiteInfo = new SiteInfo() { BaseURL = "http://site", Program = "POP", Profile = "DEV", SiteName = "갈네린" };

            var _Result = _SiteInfo.ToJSON().ToObject<SiteInfo>();

            Assert.NotNull(_Result);
            Assert.Equal(_SiteInfo.BaseURL, _Result.BaseURL);
            Assert.Equal(_SiteInfo.Program, _Result.Program);
            Assert.Equal(_SiteInfo.Profile, _Result.Profile);
            Assert.Equal(_SiteInfo.SiteName, _Result.SiteName);
        }
    }
}
