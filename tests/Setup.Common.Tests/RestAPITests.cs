/*
 * Tests RestAPI.SiteInfo against a local HttpListener. Each test starts a server that answers one
 * request with a fixed status and body and points SystemVariable.BaseURL at it. It then checks
 * either the parsed fields or that a 404 makes the call throw.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Setup.Common.Tests
{
    public class RestAPITests
    {
        #region Site server on 127.0.0.1
        private static HttpListener StartServer(int StatusCode, String Body)
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // that HttpListener can take that port.
            var _Probe = new TcpListener(IPAddress.Loopback, 0);
            _Probe.Start();
            int _Port = ((IPEndPoint)_Probe.LocalEndpoint).Port;
            _Probe.Stop();

            // BaseURL is shared state, so RestAPI calls made after this reach this server.
            SystemVariable.BaseURL = $"http://127.0.0.1:{_Port}";
            var _Listener = new HttpListener();
            _Listener.Prefixes.Add(SystemVariable.BaseURL + "/api/Installer/");
            _Listener.Start();

            // Answers exactly one request and then closes the response; the test's using statement
            // disposes the listener.
            _ = Task.Run(async () =>
            {
                var _Context = await _Listener.GetContextAsync();
                byte[] _Bytes = Encoding.UTF8.GetBytes(Body);
                _Context.Response.StatusCode = StatusCode;
                _Context.Response.ContentType = "application/json";
                await _Context.Response.OutputStream.WriteAsync(_Bytes);
                _Context.Response.Close();
            });
            return _Listener;
        }
        #endregion

        [Fact]
        public void SiteInfo_ReadsTheSiteFromTheServer()
        {
            using var _Listener = StartServer(200, "{\"BaseURL\":\"http://site\",\"Program\":\"POP\",\"Profile\":\"DEV\",\"SiteName\":\"갈네린\"}");

            var _SiteInfo = RestAPI.SiteInfo();

            Assert.Equal("http://site", _SiteInfo.BaseURL);
            Assert.Equal("POP", _SiteInfo.Program);
            Assert.Equal("DEV", _SiteInfo.Profile);
            Assert.Equal("갈네린", _SiteInfo.SiteName);
        }

        [Fact]
        public void SiteInfo_ThrowsWhenTheServerAnswersNotFound()
        {
            using var _Listener = StartServer(404, "");

            Assert.ThrowsAny<Exception>(() => RestAPI.SiteInfo());
        }
    }
}
