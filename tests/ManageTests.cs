/*
 * Runs the live server to check the token guard on the reset endpoint and the trace logging of a
 * request.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Tests
{
    public class ManageTests
    {
        [Fact]
        public void ResetExtractsTheSampleDataOnlyWithAToken()
        {
            // Client null sends no token, which the endpoint refuses. With the default client's
            // token, it extracts the sample files.
            Assert.Equal(HttpStatusCode.Unauthorized, Server.Send(HttpMethod.Post, "Manage/ResetTestEnvironvet", null, null).Status);

            Assert.Equal(HttpStatusCode.OK, Server.Send(HttpMethod.Post, "Manage/ResetTestEnvironvet").Status);
            Assert.True(File.Exists(Path.GetFullPath(@"c:\b\DraravoTestDataRestApi") + "/FORETAG.EXD"));
            Assert.True(File.Exists(Path.GetFullPath(@"c:\b\DraravoTestDataRestApi") + "/DEMO/2601/KONTO.EXD"));
        }

        [Fact]
        public void RequestWritesWebApiTraceLines()
        {
            var minne = new MemoryAppender();
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            // This first call starts the server if needed, so only the second request's trace
            // lines reach the memory appender.
            Server.Get("Ping", null);
            root.AddAppender(minne);
            try
            {
                Server.Get("Ping", null);
            }
            finally
            {
                root.RemoveAppender(minne);
            }
            Assert.Contains(minne.GetEvents(), e => e.RenderedMessage.Contains(";SelectController;"));
        }
    }
}
