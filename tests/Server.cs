/*
 * Starts the REST server at most once per run, on the first read of Url, and gives tests ways to
 * log in and send requests. Start picks a free loopback port, saves the settings file and the
 * clients file, and then starts the OWIN host with Startup. Token logs in with client credentials,
 * and Send fetches a new token for every request it makes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Draravo.Helpers;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using RestApiServer;
using RestApiServer.Models.FilobjektModels;

namespace Tests
{
    /// <summary>
    /// The real server on a localhost port, on a copy of the sample data, with two clients written
    /// to ClientsFil.json: "test" (role user) and "reader" (role reader), both for company DEMO.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// Lazy in its default mode runs Start only once, even when tests ask for Url at the same
        /// time.
        /// </summary>
        private static readonly Lazy<string> _url = new Lazy<string>(Start);

        public static string Url => _url.Value;

        private static string Start()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            FilobjektHelpers<AppSettingsFil>.Spara(new AppSettingsFil { DraravoDataFolderPath = Testdata.Kopia(), ServerBindingHostname = "localhost", ServerBindingPort = port });
            // The clients file goes in the same folder as the settings file, so both are in place
            // before WebApp.Start.
            File.WriteAllText(FilobjektHelpers<AppSettingsFil>.KomplettFysiskSökvägMedAvslutandeBackslash + "ClientsFil.json", new JObject
            {
                ["AllClients"] = new JArray(Client("test", "user"), Client("reader", "reader"))
            }.ToString());
            WebApp.Start<Startup>(AppSettingsFil.Instance.UrlPrefix);
            return AppSettingsFil.Instance.UrlPrefix;
        }

        private static JObject Client(string id, string role) => JObject.FromObject(new
        {
            ClientId = id,
            ClientSecret = id + "-hemligt",
            Claims = new[] { new { Name = "draravo-company", Value = "DEMO" }, new { Name = "role", Value = role } }
        });

        public static HttpResponseMessage Login(params string[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            // Arguments are taken as name and value pairs; an odd count throws on the last index.
            for (int i = 0; i < form.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            using (var http = new HttpClient())
                return http.PostAsync(Url + "login", new FormUrlEncodedContent(fields)).Result;
        }

        public static string Token(string client = "test")
        {
            var body = Login("grant_type", "client_credentials", "client_id", client, "client_secret", client + "-hemligt").Content.ReadAsStringAsync().Result;
            // If the login answer holds no access_token, this gives null.
            return (string)JObject.Parse(body)["access_token"];
        }

        /// <summary>Sends to api/{path} with the client's token (none for client null).</summary>
        public static (HttpStatusCode Status, string Body) Send(HttpMethod method, string path, HttpContent content = null, string client = "test")
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(method, Url + "api/" + path) { Content = content };
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Client null sends no Authorization header, which is how ManageTests checks the
                // refusal.
                if (client != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token(client));
                var response = http.SendAsync(request).Result;
                return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
            }
        }

        public static (HttpStatusCode Status, string Body) Get(string path, string client = "test") => Send(HttpMethod.Get, path, null, client);
    }
}
