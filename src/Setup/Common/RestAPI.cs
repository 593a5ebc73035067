using System.Net.Http.Json;

namespace Setup.Common
{
    public class RestAPI
    {
        /// <summary>
        /// This blocks on Result, so network, HTTP status and JSON errors reach the caller wrapped
        /// in an AggregateException.
        /// </summary>
        public static SiteInfo SiteInfo()
        {
            try
            {
                String _url = String.Format("{0}/api/Installer/SiteInfo", SystemVariable.BaseURL);
                using (var _Client = HttpClientFactory.CreateHttpClient())
                {
                    // A JSON null body yields an empty SiteInfo instead of null.
                    var _Result = _Client.GetFromJsonAsync<SiteInfo>(_url).Result ?? new SiteInfo();
                    return _Result;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
