// Stand-in for Microsoft.AspNet.WebApi.Owin (System.Web.Http.Owin), which no registry here serves:
// runs each request through Web API's HttpServer and writes its answer back, with the bearer
// identity as the request's principal.
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var adapter = new HttpMessageHandlerAdapter(new HttpServer(configuration));
            // The next middleware is never called here, so nothing after UseWebApi in the pipeline
            // runs. Web API's own adapter passes a request on to it when the answer is 404 because
            // no route matched.
            return app.Use((context, next) => adapter.Invoke(context));
        }
    }
}

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter
    {
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(HttpMessageHandler handler)
        {
            _invoker = new HttpMessageInvoker(handler);
        }

        public async Task Invoke(OwinContext context)
        {
            var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri)
            {
                Content = new StreamContent(context.Request.Body)
            };
            foreach (var header in context.Request.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.Properties["MS_OwinContext"] = context;

            using (var response = await _invoker.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ReasonPhrase = response.ReasonPhrase;
                var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                foreach (var header in headers)
                    context.Response.Headers[header.Key] = header.Value.ToArray();
                if (response.Content != null)
                    await response.Content.CopyToAsync(context.Response.Body);
            }
        }
    }
}

namespace System.Web.Http
{
    public static class OwinHttpConfigurationExtensions
    {
        /// <summary>Every request starts anonymous; only an authentication filter sets a principal.</summary>
        public static void SuppressDefaultHostAuthentication(this HttpConfiguration configuration)
        {
            configuration.MessageHandlers.Insert(0, new SuppressHostPrincipalHandler());
        }

        private class SuppressHostPrincipalHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.GetRequestContext().Principal = new ClaimsPrincipal(new ClaimsIdentity());
                return base.SendAsync(request, cancellationToken);
            }
        }
    }

    /// <summary>Sets the request's principal from the identity the bearer part found for the token.</summary>
    public class HostAuthenticationFilter : IAuthenticationFilter
    {
        public HostAuthenticationFilter(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; }

        public bool AllowMultiple => true;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var owin = context.Request.Properties.TryGetValue("MS_OwinContext", out var value) ? value as OwinContext : null;
            var identity = owin?.Get<ClaimsIdentity>(OAuthDefaults.IdentityKey);
            if (identity != null && identity.AuthenticationType == AuthenticationType)
                context.Principal = new ClaimsPrincipal(identity);
            return Task.FromResult(0);
        }

        /// <summary>
        /// This does nothing here, while Web API's HostAuthenticationFilter adds a challenge for
        /// its authentication type to the OWIN authentication manager.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
