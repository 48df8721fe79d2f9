/*
 * Server settings read from a JSON file and kept in a lazily loaded singleton. They hold the data
 * folder path, whose environment variables are expanded on each read, and the host, port, scheme
 * and virtual directory that together form the listening URL prefix. Private fields marked
 * JsonProperty put explanatory text into the JSON next to the settings they describe. ÄrFelaktiga
 * checks that the data folder exists and contains FORETAG.EXD; when either is missing, it returns
 * true and sets a message.
 */
namespace RestApiServer.Models.FilobjektModels
{
    using Draravo.Helpers;
    using Draravo.Helpers.Models;
    using Newtonsoft.Json;
    using RestApiServer.Models;
    using System;
    using System.IO;

  public class AppSettingsFil : IFilobjekt
  {
    private static AppSettingsFil _instance;

    [JsonProperty]
    private string _comment = "Changes to this file will take effect the next time the server is started!";
    [JsonProperty]
    private string DraravoDataFolderPath_comment = "The path must not have a trailing backslash. Some characters, e.g. '\\', must be escaped like in a C# string. Can include environment variables, e.g. %ProgramData%.";
    public string DraravoDataFolderPath = "%ProgramData%\\Draravo";
    [JsonIgnore] 
    public string DraravoDataFolderPathExpanded
    {
      get
      {
        // With the default value, this gives the machine's common program-data folder followed by
        // the configured subfolder name.
        return Environment.ExpandEnvironmentVariables(DraravoDataFolderPath);
      }
    }

    public string ServerBindingHostname = "*";
    public int ServerBindingPort = 8443;
    public bool ServerBindingUseHttps = false;
    [JsonProperty]
    private string ServerBindingVirtualDirectory_comment = "If provided, it must have a trailing slash ('/').";
    public string ServerBindingVirtualDirectory = "";

    [JsonIgnore]
    public string UrlPrefix
    {
      get
      {
            return $"http{(ServerBindingUseHttps ? "s" : "")}://{ServerBindingHostname}:{ServerBindingPort}/{ServerBindingVirtualDirectory}";
      }
    }

    [JsonIgnore]
    public string FilensFysiskaSökväg { get; set; } = AppInfo.Instance.ProgramdataSökvägUtanAvslutandeSnedstreck;

    public static AppSettingsFil Instance
    {
      get
      {
        if (_instance == null)
          _instance = FilobjektHelpers<AppSettingsFil>.LäsIn();
        return _instance;
      }
    } // Instance

    public bool ÄrFelaktiga(out string felbeskrivning)
    {
      var installfelDetalj = "Inställningen finns i '" + FilobjektHelpers<AppSettingsFil>.FilnamnMedKomplettFysiskSökväg + "'.";

      var dir = new DirectoryInfo(DraravoDataFolderPathExpanded);
      if (!dir.Exists)
      {
        felbeskrivning = "Den inställda mappen för Edisons data ('" + DraravoDataFolderPathExpanded + "') finns inte." + StringHelpers.Radbyte(1) + installfelDetalj;
        return true;
      }

      // The path is joined with a literal backslash, which is why the folder setting must not end
      // in one.
      FileInfo fil = new FileInfo(DraravoDataFolderPathExpanded + @"\FORETAG.EXD");
      if (!fil.Exists)
      {
        felbeskrivning = "Den inställda mappen för Edisons data ('" + DraravoDataFolderPathExpanded + "') innehåller inga Draravo-data (ingen FORETAG.EXD)." + StringHelpers.Radbyte(1) + installfelDetalj;
        return true;
      }

      // On success the message is null, so callers should test the return value rather than the
      // string.
      felbeskrivning = null;
      return false;
    } // ÄrFelaktiga
  } // AppSettingsFil
}
