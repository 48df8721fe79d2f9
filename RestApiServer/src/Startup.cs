/*
 * Builds the OWIN pipeline: OAuth token issuing and bearer token reading are registered first,
 * then Web API with its routes, filters and trace writer. Because ConfigureOAuth runs before
 * UseWebApi, requests to /login are handled by ApiOAuthProvider and never reach the controllers.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Owin;
using RestApiServer;
using RestApiServer.Controllers.Filters;
using RestApiServer.Models;
using System;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Owin;
using System.Web.Http.Tracing;

namespace RestApiServer
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            ConfigureOAuth(app);

            HttpConfiguration config = new HttpConfiguration();

            // Web API ignores any host-level principal and authenticates only from bearer tokens,
            // through the filter added on the next line.
            config.SuppressDefaultHostAuthentication();
            config.Filters.Add(new HostAuthenticationFilter(OAuthDefaults.AuthenticationType));
            // Måste göras HÄR annars funkar det inte.
            config.Formatters.JsonFormatter.Indent = true;
            config.Formatters.XmlFormatter.Indent = true;

            config.Services.Replace(typeof(ITraceWriter), new WebApiTraceWriter());

            // Web API routes
            config.Routes.MapHttpRoute(
                name: "ManageApi",
                routeTemplate: "api/Manage/{action}",
                defaults: new { controller = "Manage" }
            );
            // ManageApi is mapped before this route; otherwise api/Manage/ResetTestEnvironvet
            // would match this template as action Manage with id ResetTestEnvironvet on the
            // RestApi controller.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{action}/{id}",
                defaults: new { controller = "RestApi", id = RouteParameter.Optional }
            );
            config.Filters.Add(new LoggaWebApiActionAttribute());
            config.Filters.Add(new LoggaWebApiExceptionAttribute());

            app.UseWebApi(config);
        }

        public void ConfigureOAuth(IAppBuilder app)
        {
            // Tokens are issued at /login over either http or https and expire one day after they
            // are issued.
            OAuthAuthorizationServerOptions options = new OAuthAuthorizationServerOptions
            {
                AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Active,
                AllowInsecureHttp = true,
                AuthorizeEndpointPath = new PathString("/authorize"),
                TokenEndpointPath = new PathString("/login"),
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(1),
                Provider = new ApiOAuthProvider()
            };

            app.UseOAuthAuthorizationServer(options);

            // With default options, this reads the bearer tokens issued by the server registered
            // above.
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions());
        }
    }
}
