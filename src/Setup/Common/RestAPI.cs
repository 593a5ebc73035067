/*
 * Fetches site settings as a SiteInfo from the {BaseURL}/api/Installer/SiteInfo JSON endpoint,
 * blocking on the result and returning an empty SiteInfo when the body deserializes to null.
 */
using System.Net.Http.Json;

namespace Setup.Common
{
    public class RestAPI
    {
        public static SiteInfo SiteInfo()
        {
            try
            {
                String _url = String.Format("{0}/api/Installer/SiteInfo", SystemVariable.BaseURL);
                using (var _Client = HttpClientFactory.CreateHttpClient())
                {
                    return _Client.GetFromJsonAsync<SiteInfo>(_url).Result ?? new SiteInfo();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
