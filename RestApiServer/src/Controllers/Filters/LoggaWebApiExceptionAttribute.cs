/*
 * Logs exceptions thrown by Web API actions at fatal level, together with the request's
 * correlation ID, the full exception text and the request content as JSON. HttpResponseException
 * is skipped entirely, because it is the Web API's normal way for an action to return an error
 * status. In that case the base handler is not called either.
 */
namespace RestApiServer.Controllers.Filters
{
    using RestApiServer.Models;
    using System.Net.Http;
    using System.Web.Http.Filters;
    using Draravo.Helpers;
    using log4net;

    public class LoggaWebApiExceptionAttribute : ExceptionFilterAttribute
    {
        private ILog _log = AppInfo.Instance.Log;

        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            bool isHttpResponderException = actionExecutedContext.Exception is System.Web.Http.HttpResponseException;
            if (!isHttpResponderException)
            {
                var req = actionExecutedContext.Request;
                string reqIdText = $"(req ID {req.GetCorrelationId()})";

                // An unhandled exception occurred (other than a HttpResponseException). This should not happen!
                _log.Fatal($"   {reqIdText} An unhandled exception occured:{StringHelpers.Radbyten(2)}{actionExecutedContext.Exception}");

                // Unlike the action filter, this logs the request content whatever the request's
                // media type is.
                string actionContent = (actionExecutedContext?.ActionContext?.RequestContentObjectToJson()).EllerNulltext(StringHelpers.Nulltext);
                if (!actionContent.IsNullOrWhiteSpace())
                    _log.Fatal($"   {reqIdText} Request content:{StringHelpers.Radbyten(2)}{actionContent}");

                base.OnException(actionExecutedContext);
            }
        }
    }
}
