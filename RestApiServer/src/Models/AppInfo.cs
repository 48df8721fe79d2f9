/*
 * Holds application-wide values in a lazily created singleton: the application name, its short
 * form, a program-data folder path built from the name, and the log4net logger. Creating the
 * instance loads Log4net.config from the executing assembly's folder and watches that file, so
 * edits to it take effect while the server runs.
 */
namespace RestApiServer.Models
{
    using System.IO;
    using System.Reflection;
    using System;
    using log4net;
    using log4net.Config;

    // Singelton pattern
    public class AppInfo
    {
        private static AppInfo _instance;

        public ILog Log;
        public readonly string AppName;
        public readonly string AppNameFörkortning;
        public readonly string ProgramdataSökvägUtanAvslutandeSnedstreck;

        private AppInfo()
      {
            AppName = "Draravo REST API Server";
            AppNameFörkortning = "ERAS";
            ProgramdataSökvägUtanAvslutandeSnedstreck = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppName);

            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Log4net.config")));
            // The logger is named after AppInfo, so the filters that take their logger from here
            // all write under that one logger name.
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public static AppInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppInfo();
                }
                return _instance;
            }
        } // Instance

    } // AppInfo
}
