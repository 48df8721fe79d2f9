/*
 * Sends Web API tracing to the log4net log. Web API's callback fills each trace record, which is
 * then written at Debug level, whatever its trace level, as operator;operation;message.
 */
using log4net;
using RestApiServer.Models;
using System.Net.Http;
using System.Web.Http.Tracing;

namespace RestApiServer
{
    public class WebApiTraceWriter : ITraceWriter
    {
        private ILog _log = AppInfo.Instance.Log;

        public void Trace(HttpRequestMessage request, string category, TraceLevel level, System.Action<TraceRecord> traceAction)
        {
            
            TraceRecord rec = new TraceRecord(request, category, level);
            // The callback fills in the record's fields, so it has to run before WriteTrace.
            traceAction(rec);
            WriteTrace(rec);
        }

        protected void WriteTrace(TraceRecord rec)
        {

            var message = string.Format("{0};{1};{2}", rec.Operator, rec.Operation, rec.Message);
            _log.Debug(message);
        }
    }
}
