/*
 * Issues OAuth access tokens for the authorization server set up in Startup, and accepts only the
 * password and client_credentials grants. MatchEndpoint runs first: it logs the headers, adds CORS
 * headers and ends OPTIONS preflights. ValidateClientAuthentication then reads the form, logs it
 * with secrets masked, and uses grant_type to decide whether the request may go on. For
 * client_credentials it looks up the client and stores it in the OWIN environment under
 * "oauth:client", and GrantClientCredentials reads it back from there, so within one request those
 * two must run in that order. Password grants are checked against one fixed user in
 * GrantResourceOwnerCredentials.
 */
using log4net;
using Microsoft.Owin.Security.OAuth;
using RestApiServer.Models;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Claim = System.Security.Claims.Claim;

namespace RestApiServer
{
    public class ApiOAuthProvider : OAuthAuthorizationServerProvider
    {
        private ILog _log = AppInfo.Instance.Log;

        /// <summary>
        /// CORS headers are added before the base class decides whether this is an OAuth endpoint,
        /// so they are set whether or not the path turns out to be the token endpoint.
        /// </summary>
        public override Task MatchEndpoint(OAuthMatchEndpointContext context)
        {
            _log.Debug("Login '" + context.Request.Method + "' request with headers:");
            foreach (var pair in context.Request.Headers)
            {
                // Authorization carries the client secret (Basic) or a token, so it is masked like the form's secrets.
                _log.Debug("  " + pair.Key + " = " + (string.Equals(pair.Key, "Authorization", System.StringComparison.OrdinalIgnoreCase) ? "*******" : string.Join(", ", pair.Value)));
            }

            SetCORSPolicy(context.OwinContext);

            // Ending an OPTIONS request here answers a browser preflight with only the CORS
            // headers, without reaching base matching or Web API.
            if (context.Request.Method == "OPTIONS")
            {
                context.RequestCompleted();
                return Task.FromResult(0);
            }

            return base.MatchEndpoint(context);
        }

        /// <summary>
        /// Echoes the caller's Origin header back, so a request sent with origin X is allowed for
        /// X; with no Origin header, any origin is allowed with "*". Authorization is among the
        /// allowed headers because it carries Basic client credentials and bearer tokens.
        /// </summary>
        private void SetCORSPolicy(Microsoft.Owin.IOwinContext context)
        {
            var collection = context.Request.Headers;
            var origin = collection.Get("Origin");
            if (!string.IsNullOrEmpty(origin))
            {
                context.Response.Headers.Add("Access-Control-Allow-Origin", new[] { origin });
            }
            else
            {
                context.Response.Headers.Add("Access-Control-Allow-Origin", new[] { "*" });
            }

            context.Response.Headers.Add("Access-Control-Allow-Headers", new[] { "Authorization", "api-key", "Content-Type", "x-requested-with" });
            context.Response.Headers.Add("Access-Control-Allow-Methods", new[] { "OPTIONS", "POST", "GET" });
        }

        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            // The form is parsed once, and both the logging loop and the grant_type checks below
            // work on the same parsed body.
            var formdata = await context.Request.ReadFormAsync();
            _log.Debug($"Token request from \"{IPAddress.Parse(context.Request.RemoteIpAddress)}\".");
            if (!string.IsNullOrEmpty(context.Request.QueryString.Value))
            {
                _log.Debug($"Token request query: \"{context.Request.QueryString.Value}\".");
            }
            if (formdata != null)
            {
                foreach (var item in formdata)
                {
                    // A key sent several times is logged once per value, and values of
                    // client_secret and password never reach the log.
                    foreach (var value in item.Value)
                    {
                        if (item.Key == "client_secret" || item.Key == "password")
                        {
                            _log.Debug($"Token request form data {item.Key} = \"{"*******"}\".");
                        }
                        else
                        {
                            _log.Debug($"Token request form data {item.Key} = \"{value}\".");
                        }
                    }
                }
            }
            else
            {
                _log.Error($"Form data is null.");
                context.Rejected();
                context.SetError("invalid_client", "No formdata!");
                return;
            }

            // This check guarantees that the FirstOrDefault below finds a pair, so
            // grant_type.Value can be indexed; if grant_type is repeated, only its first value
            // counts.
            if (!formdata.Any(x => x.Key == "grant_type"))
            {
                context.Rejected();
                context.SetError("invalid_client", "grant_type not found in request body!");
                _log.Error($"Attempt to get access token, but grant_type not given in request body.");
                return;
            }

            var grant_type = formdata.FirstOrDefault(x => x.Key == "grant_type");

            switch (grant_type.Value[0])
            {
                // Reached when the key is present but its first value is null.
                case null:
                    context.Rejected();
                    context.SetError("invalid_client", "grant_type not found in request body!");
                    _log.Error($"Attempt to get access token, but grant_type not given in request body.");
                    break;
                case "password":
                    // No client is authenticated for password grants; the user is checked later,
                    // in GrantResourceOwnerCredentials.
                    context.Validated();
                    break;
                case "client_credentials":
                    {
                        // The form fields client_id and client_secret take precedence; the Basic
                        // Authorization header is tried only when they are absent.
                        if (!context.TryGetFormCredentials(out string client_id, out string client_secret))
                        {
                            context.TryGetBasicCredentials(out client_id, out client_secret);
                        }

                        var client = Models.FilobjektModels.ClientsFil.Get(client_id);

                        if (client == null)
                        {
                            context.Rejected();
                            context.SetError("invalid_client", "Invalid client login!");
                            _log.Error($"Attempt to get access token with unknown client_id \"{client_id}\".");
                            break;
                        }

                        // An unknown client and a wrong secret both return the same "Invalid
                        // client login!" error, and only the log tells them apart.
                        if (client.ClientSecret == client_secret)
                        {
                            // Validated(client_id) sets the ClientId that GrantClientCredentials
                            // puts into the sub claim.
                            context.Validated(client_id);
                            _log.Debug($"Access token granted to client_id \"{client_id}\".");
                            // GrantClientCredentials reads this entry back, so it has to be set
                            // here, during client validation.
                            context.OwinContext.Set("oauth:client", client);
                        }
                        else
                        {
                            context.Rejected();
                            context.SetError("invalid_client", "Invalid client login!");
                            _log.Error($"Attempt to get access token with client_id \"{client_id}\". Client secret is invalid.");
                        }

                    }
                    break;
                // These two grants get their own error text, kept apart from the default case for
                // unrecognised values.
                case "authorization_code":
                case "refresh_token":
                    context.Rejected();
                    context.SetError("invalid_client", "grant_type not supported by this server!");
                    _log.Error($"Attempt to get access token, but grant_type \"{grant_type.Value[0]}\" is not supported by this server.");
                    break;
                default:
                    context.Rejected();
                    context.SetError("invalid_client", "Unknown grant_type!");
                    _log.Error($"Attempt to get access token, but unknown grant_type \"{grant_type.Value[0]}\" given in request body.");
                    break;
            }
        }

        // Resource owner password credentials
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // Only this one fixed user name and password pair is accepted; anything else is
            // rejected before an identity is built.
            if (context.UserName != "demo-user" || context.Password != "PASSWORD_PLACEHOLDER")
            {
                context.Rejected();
                context.SetError("invalid_client", "Invalid user login!");
                return;
            }

            // The token carries sub set to the user name and role set to "user".
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);

            identity.AddClaim(new Claim("sub", context.UserName));
            identity.AddClaim(new Claim("role", "user"));
            context.Validated(identity);
        }

        // Client credential grant type
        public override async Task GrantClientCredentials(OAuthGrantClientCredentialsContext context)
        {
            // This is the client stored by ValidateClientAuthentication when its secret matched.
            // Its claims are added after sub, so a client with one stored claim yields a token
            // with two claims.
            RestApiServer.Models.Client client = context.OwinContext.Get<RestApiServer.Models.Client>("oauth:client");

            var identity = new ClaimsIdentity(context.Options.AuthenticationType);

            identity.AddClaim(new Claim("sub", context.ClientId));

            foreach (RestApiServer.Models.Claim claim in client.Claims)
            {
                _log.Debug($"Adding claim {claim.Name} = \"{claim.Value}\" to access token.");
                identity.AddClaim(new Claim(claim.Name, claim.Value));
            }

            context.Validated(identity);
        }
    }
}
