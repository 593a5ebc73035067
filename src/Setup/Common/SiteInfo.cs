/*
 * Four text fields describing a site; each starts as an empty string rather than null.
 */
namespace Setup.Common
{
    public class SiteInfo
    {
        public String BaseURL { get; set; } = String.Empty;
        public String Program { get; set; } = String.Empty;
        public String Profile { get; set; } = String.Empty;
        public String SiteName { get; set; } = String.Empty;
    }
}
