/*
 * Extends the standard Web API authorization filter so that each authorization check is logged at
 * debug level with the request URI and the caller's address, and each rejected request is logged
 * as an error. The allow-or-deny decision itself is left entirely to the base class. The client
 * address comes from whichever hosting context the request carries: the classic ASP.NET
 * HttpContext, where a forwarded-for header takes priority over the direct remote address, or the
 * OWIN context.
 */
namespace RestApiServer.Controllers.Filters
{
    using RestApiServer.Models;
    using System;
    using System.Net;
    using System.Web;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using log4net;
    using System.Net.Http;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Ny kod")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class AuktoriseraAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Reading AppInfo.Instance creates the singleton if it does not exist yet, which also
        /// loads the log4net configuration.
        /// </summary>
        private ILog _log = AppInfo.Instance.Log;

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            HttpRequestMessage req = actionContext.Request;

            _log.Debug(string.Format("New authorization request. {0}", req.RequestUri));
            _log.DebugFormat("From remote ip {0}.", this.GetClientIpAddress(actionContext.Request));

            // Logging happens before the base call, so the address is recorded even for requests
            // the base class then rejects through HandleUnauthorizedRequest.
            base.OnAuthorization(actionContext);
        }

        //  Från https://www.codeproject.com/Questions/616615/I-want-to-know-the-Client-or-Remote-address-in-Web
        private string GetClientIpAddress(HttpRequestMessage request)
        {
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                HttpRequestBase req = ((HttpContextBase)request.Properties["MS_HttpContext"]).Request;
                string xff = req.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!string.IsNullOrEmpty(xff))
                {
                    string[] addresses = xff.Split(new char[] { ',' });
                    var lastNdx = addresses.Length - 1;
                    // The list may have spaces after its commas, or hold a name where an address should be.
                    return IPAddress.TryParse(addresses[lastNdx].Trim(), out IPAddress address) ? address.ToString() : addresses[lastNdx].Trim();
                }
                else
                {
                    // With no forwarded-for header, the direct peer address in REMOTE_ADDR is
                    // used; IPAddress.Parse throws if that value is not a valid address.
                    return IPAddress.Parse(req.ServerVariables["REMOTE_ADDR"]).ToString();
                }
            }
            else if (request.Properties.ContainsKey("MS_OwinContext"))
            {
                return IPAddress.Parse(((Microsoft.Owin.OwinContext)request.Properties["MS_OwinContext"]).Request.RemoteIpAddress).ToString();
            }
            else
            {
                // With neither hosting context present, the address is logged as an empty string.
                return string.Empty;
            }
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            HttpRequestMessage req = actionContext.Request;

            _log.Error(string.Format("Authorization failed. {0}", req.RequestUri));

            base.HandleUnauthorizedRequest(actionContext);
        }
    }
}
