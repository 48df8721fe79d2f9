// Stand-in for Microsoft.Owin.Security and Microsoft.Owin.Security.OAuth (Katana), which no registry
// here serves: an OAuth2 token endpoint (password and client_credentials grants) whose bearer
// tokens are random strings kept in memory with their identity and expiry, and the bearer part
// that turns "Authorization: Bearer <token>" back into that identity.
using System;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public static class OAuthDefaults
    {
        public const string AuthenticationType = "Bearer";

        /// <summary>The key under which the bearer part puts the request's identity in the context.</summary>
        internal const string IdentityKey = "stub:bearer-identity";
    }

    public class OAuthAuthorizationServerOptions
    {
        public string AuthenticationType { get; set; } = OAuthDefaults.AuthenticationType;
        public AuthenticationMode AuthenticationMode { get; set; }
        /// <summary>
        /// Never read by this stub: the token endpoint answers plain HTTP whatever the value,
        /// whereas Katana refuses such requests unless this is true.
        /// </summary>
        public bool AllowInsecureHttp { get; set; }
        /// <summary>
        /// Never read: this stub serves no authorize endpoint, unlike Katana.
        /// </summary>
        public PathString AuthorizeEndpointPath { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public OAuthAuthorizationServerProvider Provider { get; set; } = new OAuthAuthorizationServerProvider();
    }

    public class OAuthBearerAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = OAuthDefaults.AuthenticationType;
    }

    public class BaseOAuthContext
    {
        public BaseOAuthContext(IOwinContext context, OAuthAuthorizationServerOptions options)
        {
            OwinContext = context;
            Options = options;
        }

        public IOwinContext OwinContext { get; }
        public OwinRequest Request => OwinContext.Request;
        public OwinResponse Response => OwinContext.Response;
        public OAuthAuthorizationServerOptions Options { get; }
    }

    public class OAuthMatchEndpointContext : BaseOAuthContext
    {
        public OAuthMatchEndpointContext(IOwinContext context, OAuthAuthorizationServerOptions options) : base(context, options) { }

        public bool IsRequestCompleted { get; private set; }

        /// <summary>The provider has answered the request; nothing after it runs.</summary>
        public void RequestCompleted() => IsRequestCompleted = true;
    }

    public class BaseValidatingContext : BaseOAuthContext
    {
        public BaseValidatingContext(IOwinContext context, OAuthAuthorizationServerOptions options) : base(context, options) { }

        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = null;
            return true;
        }

        public void Rejected() => IsValidated = false;

        public void SetError(string error, string errorDescription = null)
        {
            Rejected();
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        private readonly HeaderDictionary _form;

        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options, HeaderDictionary form) : base(context, options)
        {
            _form = form;
        }

        public string ClientId { get; private set; }

        public bool Validated(string clientId)
        {
            ClientId = clientId;
            return Validated();
        }

        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = _form.Get("client_id");
            clientSecret = _form.Get("client_secret");
            return !string.IsNullOrEmpty(clientId);
        }

        /// <summary>Reads "Authorization: Basic base64(id:secret)".</summary>
        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = clientSecret = null;
            var header = Request.Headers.Get("Authorization");
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            // A value that is not valid Base64 throws FormatException here, whereas Katana returns
            // false instead.
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var colon = text.IndexOf(':');
            if (colon < 0)
                return false;
            clientId = Uri.UnescapeDataString(text.Substring(0, colon));
            clientSecret = Uri.UnescapeDataString(text.Substring(colon + 1));
            return true;
        }
    }

    /// <summary>A grant that ends with the identity the token is issued for.</summary>
    public class BaseGrantContext : BaseValidatingContext
    {
        public BaseGrantContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId) : base(context, options)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }
        public ClaimsIdentity Identity { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Identity = identity;
            return Validated();
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseGrantContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId, string userName, string password)
            : base(context, options, clientId)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }

    public class OAuthGrantClientCredentialsContext : BaseGrantContext
    {
        public OAuthGrantClientCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string clientId) : base(context, options, clientId) { }
    }

    /// <summary>The default provider validates nothing, so every grant is refused.</summary>
    public class OAuthAuthorizationServerProvider
    {
        public virtual Task MatchEndpoint(OAuthMatchEndpointContext context) => Task.FromResult(0);
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);
        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);
        public virtual Task GrantClientCredentials(OAuthGrantClientCredentialsContext context) => Task.FromResult(0);
    }

    /// <summary>The issued tokens: token → identity and expiry.</summary>
    internal static class TokenStore
    {
        /// <summary>
        /// Tokens live only in this process's memory and are lost on restart. Katana's default
        /// access tokens carry the protected ticket itself, so Katana needs no store.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>> _tokens = new ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>>();

        public static string Issue(ClaimsIdentity identity, TimeSpan lifetime)
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = Tuple.Create(identity, DateTime.UtcNow + lifetime);
            return token;
        }

        public static ClaimsIdentity Find(string token)
        {
            if (token == null || !_tokens.TryGetValue(token, out var entry))
                return null;
            if (entry.Item2 > DateTime.UtcNow)
                return entry.Item1;
            _tokens.TryRemove(token, out entry);
            return null;
        }
    }
}

namespace Owin
{
    public static class OAuthAppBuilderExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(async (context, next) =>
            {
                var match = new OAuthMatchEndpointContext(context, options);
                await options.Provider.MatchEndpoint(match);
                if (match.IsRequestCompleted)
                {
                    context.Response.StatusCode = 200;
                    return;
                }
                if (context.Request.Method == "POST" && string.Equals(context.Request.Path, options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase))
                {
                    await Token(context, options);
                    return;
                }
                await next();
            });
        }

        private static async Task Token(OwinContext context, OAuthAuthorizationServerOptions options)
        {
            var form = await context.Request.ReadFormAsync();
            var client = new OAuthValidateClientAuthenticationContext(context, options, form);
            await options.Provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                Answer(context, 400, new { error = client.Error ?? "invalid_client", error_description = client.ErrorDescription });
                return;
            }

            BaseGrantContext grant;
            switch (form.Get("grant_type"))
            {
                case "password":
                    var owner = new OAuthGrantResourceOwnerCredentialsContext(context, options, client.ClientId, form.Get("username"), form.Get("password"));
                    await options.Provider.GrantResourceOwnerCredentials(owner);
                    grant = owner;
                    break;
                case "client_credentials":
                    var credentials = new OAuthGrantClientCredentialsContext(context, options, client.ClientId);
                    await options.Provider.GrantClientCredentials(credentials);
                    grant = credentials;
                    break;
                // Refresh-token, authorization-code and custom grant types all end here. Katana
                // passes them on to further provider methods.
                default:
                    Answer(context, 400, new { error = "unsupported_grant_type" });
                    return;
            }
            if (!grant.IsValidated || grant.Identity == null)
            {
                Answer(context, 400, new { error = grant.Error ?? "invalid_grant", error_description = grant.ErrorDescription });
                return;
            }
            var token = TokenStore.Issue(grant.Identity, options.AccessTokenExpireTimeSpan);
            Answer(context, 200, new { access_token = token, token_type = "bearer", expires_in = (long)options.AccessTokenExpireTimeSpan.TotalSeconds });
        }

        private static void Answer(OwinContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.Headers["Content-Type"] = new[] { "application/json;charset=UTF-8" };
            context.Response.Headers["Cache-Control"] = new[] { "no-cache" };
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            context.Response.Body.Write(bytes, 0, bytes.Length);
        }

        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use((context, next) =>
            {
                var header = context.Request.Headers.Get("Authorization");
                if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    var identity = TokenStore.Find(header.Substring(7).Trim());
                    // The identity is only stored under a context key, whereas Katana's bearer
                    // middleware sets it as the request's user.
                    if (identity != null)
                        context.Set(OAuthDefaults.IdentityKey, identity);
                }
                return next();
            });
        }
    }
}
