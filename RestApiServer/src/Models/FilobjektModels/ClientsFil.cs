/*
 * Holds the list of API clients as a JSON file object and looks up clients by ID. Get loads the
 * file through the cached loader on each call and returns the first client whose ClientId matches
 * exactly, or null when none matches. The field initializer supplies two entries: one with a name,
 * a secret and a company claim and role claim, and one with only an ID.
 */
using Draravo.Helpers;
using Draravo.Helpers.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RestApiServer.Models.FilobjektModels
{
    class ClientsFil : IFilobjekt
    {
        public static Client Get(string clientId)
        {
            var file = FilobjektHelpers<ClientsFil>.LäsInCacheat();
            var client = file.AllClients.FirstOrDefault((x) => x.ClientId == clientId);
            return client;
        }

        /// <summary>
        /// The field is private but marked JsonProperty, so it is still read from and written to
        /// the JSON.
        /// </summary>
        [JsonProperty]
        List<Client> AllClients = new List<Client>(new Client[] 
            {   new Client { ClientId = "<Ersätt med användarnamn för klienten>",
                               ClientName = "<Ersätt med namn eller kort beskrivning av klienten>",
                               ClientSecret  = "<Ersätt med lösen för klienten>",
                               Claims = new List<Claim> 
                                   {
                                  new Claim { Name = "draravo-company", Value = "<Ersätt med ID på företaget i Edisons bokföringsprogram>" },
                                   new Claim { Name = "role", Value = "user" },
                                 }
                                },
                new Client { ClientId = "<Lägg vid behov till ytterligare klienter här>" },
                });

        [JsonIgnore]
        public string FilensFysiskaSökväg { get; set; } = AppInfo.Instance.ProgramdataSökvägUtanAvslutandeSnedstreck;
    }
}
