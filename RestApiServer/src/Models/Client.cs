/*
 * Data shape of one API client as read from the clients file: an ID, a name, a secret and
 * name/value claims.
 */
namespace RestApiServer.Models
{
    using System.Collections.Generic;

    public class Client
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientSecret { get; set; }
        public ICollection<Claim> Claims { get; set; }
    }

    public class Claim
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
