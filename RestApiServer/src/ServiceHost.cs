/*
 * Hosts the OWIN web app for the service. Start opens it at the configured URL prefix and keeps
 * the handle, and Stop disposes that handle, so Stop depends on an earlier Start.
 */
using Microsoft.Owin.Hosting;
using FendafenInterface;
using RestApiServer.Models;
using log4net;
using System;

namespace RestApiServer
{
    public class ServiceHost
    {
        private IDisposable _server;
        private ILog _log = AppInfo.Instance.Log;        

        public void Start()
        {
            _server = WebApp.Start<Startup>(Models.FilobjektModels.AppSettingsFil.Instance.UrlPrefix);
            _log.Info("Server started.");
            _log.Info("Data folder is '" + Models.FilobjektModels.AppSettingsFil.Instance.DraravoDataFolderPathExpanded + "'.");
            _log.Info("API URL prefix is '" + Models.FilobjektModels.AppSettingsFil.Instance.UrlPrefix + "'.");
            _log.Debug("Get Fendafen instance");
            // The value is not kept; this line only reads the property, during start.
            var instance = FendafenSingleton.Instance;
        }

        public void Shutdown()
        {
            // Only logs; the server itself is released in Stop.
            _log.Info("Server shutting down.");
        }

        public void Stop()
        {
            _server.Dispose();
            _log.Info("Server stopped.");
            _log.Info("Log session stopped.");
            _log.Info("#################################################################>" + Draravo.Helpers.StringHelpers.Radbyten(2));
        }
    }
    
}
