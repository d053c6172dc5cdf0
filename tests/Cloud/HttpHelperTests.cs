/*
 * Makes one real HTTP exchange per case and checks how ApiHandler.GetRulesXml turns the status
 * code and content type into a CloudRequestStatus. A free port is found first. The HttpListener
 * serves a single "<rules/>" reply on a background task, and the test awaits that task before
 * asserting so that a server-side exception fails the test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Evtenia.CloudMigration.Central;
using Evtenia.CloudMigration.Cloud;
using Xunit;

namespace Evtenia.CloudMigration.Tests
{
    public class HttpHelperTests
    {
        /// <summary>
        /// A 200 reply is Ok only with application/xml, and a charset parameter is accepted, while
        /// text/xml counts as unexpected content. Among the 5xx codes, 502 maps to CannotConnect
        /// and 503 to HttpServerError.
        /// </summary>
        [Theory]
        [InlineData(401, "application/xml", CloudRequestStatus.Unauthorized)]
        [InlineData(429, "application/xml", CloudRequestStatus.TooManyRequests)]
        [InlineData(502, "application/xml", CloudRequestStatus.CannotConnect)]
        [InlineData(503, "application/xml", CloudRequestStatus.HttpServerError)]
        [InlineData(404, "application/xml", CloudRequestStatus.HttpClientError)]
        [InlineData(200, "text/xml", CloudRequestStatus.UnexpectedContent)]
        [InlineData(200, "application/xml; charset=utf-8", CloudRequestStatus.Ok)]
        public async Task HttpStatusAndContentTypeMapToRequestStatus(int httpStatus, string contentType, CloudRequestStatus expected)
        {
            // Binding port 0 lets the OS pick a free port, which is released at once so that
            // HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes("<rules/>");
                    context.Response.StatusCode = httpStatus;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                var api = new ApiHandler(new CentralSessionHandler(new Uri(prefix)));
                var status = api.GetRulesXml(new Uri(prefix + "rules.xml"), out _);

                await served;
                Assert.Equal(expected, status);
            }
        }
    }
}
