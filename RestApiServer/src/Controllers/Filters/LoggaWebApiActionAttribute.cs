/*
 * Logs each Web API action call on the way in and on the way out, tagging both lines with the
 * request's correlation ID so they can be matched in the log. Before the action runs, the HTTP
 * method and URI are logged at info level. Afterwards, the response status is logged at a level
 * chosen from the status code. Request and response bodies are added when their media type is XML
 * or JSON: at warn level for failed responses and at debug level for successful ones. A missing
 * response logs an error plus the request body.
 */
namespace RestApiServer.Controllers.Filters
{
    using RestApiServer.Models;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using Draravo.Helpers;
    using System.Collections.Generic;
    using System;
    using log4net;
    using log4net.Core;

    // Källa for många av idéerna: http://www.asp.net/web-api/overview/testing-and-debugging/tracing-in-aspnet-web-api

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)] // Endast ett attribut av typen hela attributdeklarationen för metod och klass
    public class LoggaWebApiActionAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Matching uses ==, so it is exact and case-sensitive; MediaType carries no charset
        /// parameter, so "application/json; charset=utf-8" still matches while
        /// "application/problem+json" does not.
        /// </summary>
        static List<string> _loggbaraMediatyper = new List<string>(new string[] { "text/xml", "application/xml", "text/json", "application/json" });

        private ILog _log = AppInfo.Instance.Log;

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var req = actionContext.Request;
            _log.Info($"-> (req ID {req.GetCorrelationId()}) {req.Method} {req.RequestUri}");

            base.OnActionExecuting(actionContext);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity hits when the same code is 'made async'.")]
        public override async Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            var req = actionExecutedContext.Request;
            var resp = actionExecutedContext.Response;
            // Falls back to an empty string when there is no content or no Content-Type header;
            // that never matches the list, so no request body is logged.
            var reqMediaType = req.Content?.Headers?.ContentType?.MediaType ?? "";

            string reqIdText = $"(req ID {req.GetCorrelationId()})";

            if (resp != null)
            {
                Level l;
                // 400, 409 and 404 are warnings, 403 is an error and 500 is fatal; every other
                // status, including 401 and other 5xx codes, is logged at info.
                switch (resp.StatusCode)
                {
                    case System.Net.HttpStatusCode.BadRequest:
                    case System.Net.HttpStatusCode.Conflict:
                    case System.Net.HttpStatusCode.NotFound:
                        l = Level.Warn;
                        break;

                    case System.Net.HttpStatusCode.Forbidden:
                        l = Level.Error;
                        break;

                    case System.Net.HttpStatusCode.InternalServerError:
                        l = Level.Fatal;
                        break;

                    default:
                        l = Level.Info;
                        break;
                }
                // Calling Logger.Log lets the level be chosen at run time; a 404 produces a line
                // such as "<- (req ID …) 404 Not Found".
                _log.Logger.Log(GetType(), l, $"<- {reqIdText} {(int)resp.StatusCode} {resp.ReasonPhrase}", null);

                if (!resp.IsSuccessStatusCode)
                {
                    if (_loggbaraMediatyper.Find(x => x == reqMediaType) != null)
                    {
                        // The null-conditional chain passes null to EllerNulltext instead of
                        // throwing when there is no action context; the request line is written
                        // only if the resulting text is not blank.
                        string actionContent = (actionExecutedContext?.ActionContext?.RequestContentObjectToJson()).EllerNulltext(StringHelpers.Nulltext);
                        if (!actionContent.IsNullOrWhiteSpace())
                            _log.Warn($"   {reqIdText} Request content:{StringHelpers.Radbyten(2)}{actionContent}");
                    }

                    var respMediaType = resp.Content?.Headers?.ContentType?.MediaType ?? "";
                    if (_loggbaraMediatyper.Find(x => x == respMediaType) != null)
                        _log.Warn($"   {reqIdText} Response content:{StringHelpers.Radbyten(2)}{await resp.Content.ReadAsStringAsync()}{StringHelpers.Radbyte(1)}");
                }
                else
                {
                    // Same checks as the failure branch but at debug level, so bodies of
                    // successful calls appear only when debug logging is enabled.
                    if (_loggbaraMediatyper.Find(x => x == reqMediaType) != null)
                    {
                        string actionContent = (actionExecutedContext?.ActionContext?.RequestContentObjectToJson()).EllerNulltext(StringHelpers.Nulltext);
                        if (!actionContent.IsNullOrWhiteSpace())
                            _log.Debug($"   {reqIdText} Request content:{StringHelpers.Radbyten(2)}{actionContent}");
                    }

                    var respMediaType = resp.Content?.Headers?.ContentType?.MediaType ?? "";
                    if (_loggbaraMediatyper.Find(x => x == respMediaType) != null)
                        _log.Debug($"   {reqIdText} Response content:{StringHelpers.Radbyten(2)}{await resp.Content.ReadAsStringAsync()}{StringHelpers.Radbyte(1)}");
                }
            }
            else
            {
                // Without a response there is no status or response body to log, so only the
                // request content follows.
                _log.Error($"<- {reqIdText} An error occured.");

                if (_loggbaraMediatyper.Find(x => x == reqMediaType) != null)
                {
                    var actionContent = (actionExecutedContext?.ActionContext?.RequestContentObjectToJson()).EllerNulltext(StringHelpers.Nulltext);
                    if (!actionContent.IsNullOrWhiteSpace())
                        _log.Warn($"   {reqIdText} Request content:{StringHelpers.Radbyten(2)}{actionContent}");
                }
            }

            await base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }
    }
}
