/*
 * Fetches migration rules as XML text from a caller-supplied address and returns the body through
 * an out parameter alongside a CloudRequestStatus.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net;

namespace Evtenia.CloudMigration.Cloud
{
    internal static class RulesDownloader
    {
        internal static CloudRequestStatus GetRulesXml(ISessionHandler sessionHandler, Uri address, out string rules)
        {
            // rules stays null on every path except Ok.
            rules = null;

            try
            {
                // Unlike the license call, this makes no connection check and sends no session
                // headers. The address is used as given, and the session only supplies the
                // cancellation token and the response reading.
                HttpWebRequest request = HttpHelper.CreateWebRequest(address, HttpHelper.HttpGet, null,
                    HttpHelper.XmlMediaType, null, null);
                HttpHelper.RequestBegins(Logger, "migration rules");
                HttpWebResponse response = HttpHelper.GetCancellableResponse(request, sessionHandler.Token);
                if (response == null)
                {
                    HttpHelper.RequestCancelled(Logger, "migration rules");
                    return CloudRequestStatus.Cancelled;
                }

                rules = HttpHelper.GetXmlResponseText(sessionHandler, response);

                HttpHelper.RequestSucceeded(Logger, "migration rules");
                return CloudRequestStatus.Ok;
            }
            catch (WebException e)
            {
                return HttpHelper.LogExceptionAndGetStatus("migration rules", e);
            }
            catch (UnexpectedContentException e)
            {
                // UnexpectedContentException is reported as UnexpectedContent; exception types not
                // caught here propagate to the caller.
                HttpHelper.RequestFailed(Logger, "migration rules", e);
                return CloudRequestStatus.UnexpectedContent;
            }
            catch (IOException e)
            {
                return HttpHelper.LogExceptionAndGetStatus("migration rules", e);
            }
            catch (SocketException e)
            {
                return HttpHelper.LogExceptionAndGetStatus("migration rules", e);
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
