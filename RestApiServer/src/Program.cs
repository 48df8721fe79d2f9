/*
 * Starts the server as a Topshelf Windows service after checking the application settings. If the
 * settings check reports a problem, the program logs the details and exits with -1 without hosting
 * anything.
 */
using log4net;
using RestApiServer.Models;
using Topshelf;

namespace RestApiServer
{
    internal class Program
    {
        private static ILog _log = AppInfo.Instance.Log;

        private static int Main(string[] args)
        {
            _log.Info("<#################################################################");
            _log.Info("New log session started.");
            // The returned client is discarded.
            Models.FilobjektModels.ClientsFil.Get("");

            // A true result is handled as failure, and its details in failedSettings go only to
            // the Debug log.
            if (Models.FilobjektModels.AppSettingsFil.Instance.ÄrFelaktiga(out string failedSettings))
            {
                _log.Fatal("Failed to start " + AppInfo.Instance.AppName + ".");
                _log.Debug(failedSettings);
                _log.Info("Server never started.");
                _log.Info("Log session stopped.");
                _log.Info("#################################################################>" + Draravo.Helpers.StringHelpers.Radbyten(2));
                return -1;
            }

            // Topshelf calls Start when the service starts, Stop when it stops and Shutdown on
            // system shutdown, and the exit code it returns becomes the process exit code.
            var rc = HostFactory.Run(factory =>
            {
                factory.Service<ServiceHost>(service =>
                {
                    service.ConstructUsing(name => new ServiceHost());
                    service.WhenStarted(sh => sh.Start());
                    service.WhenShutdown(sh => sh.Shutdown());
                    service.WhenStopped(sh => sh.Stop());
                });
                factory.RunAsLocalSystem();
                factory.SetServiceName("DraravoRestApiServer");
                factory.SetDisplayName(AppInfo.Instance.AppName);
                factory.SetDescription("En server som ger åtkomst till Draravo-data via http/https.");
            });

            return (int)rc;
            
        }
    }
}
