/*
 * Builds the OWIN pipeline at startup. A Web API configuration gets a replacement exception
 * handler, a global request-counting filter, CORS, attribute and conventional routes, and
 * camelCase JSON settings. It then registers the OAuth token server, bearer authentication, the
 * logging middleware and Hangfire, and attaches Web API last. OWIN runs middleware in registration
 * order, so bearer tokens are read and the user ticket is stored before any controller executes.
 */
using TELVILIO.API.Custom;
using Microsoft.Owin;
using System;
using System.Web;
using System.Web.Http;
using TELVILIO.Common.Handlers;

using Owin;
using Hangfire;
using System.Configuration;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Serialization;


[assembly: OwinStartup(typeof(TELVILIO.API.App_Start.Startup))]
namespace TELVILIO.API.App_Start
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var webApiConfig = new HttpConfiguration();
            // Unhandled exceptions in Web API are routed to IDEExceptionHandler instead of the
            // default handler.
            webApiConfig.Services.Replace(typeof(System.Web.Http.ExceptionHandling.IExceptionHandler), new IDEExceptionHandler());
            // Registered as a global filter, so the request counter runs before every action
            // without per-controller attributes.
            webApiConfig.Filters.Add(new ApiRequestCounterFilter());

            webApiConfig.EnableCors();
            webApiConfig.MapHttpAttributeRoutes();

            // Web API routes
            webApiConfig.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // Null properties are omitted from responses, DateTimes are written as UTC, names
            // become camelCase, and circular object references are skipped instead of failing
            // serialization.
            webApiConfig.Formatters.JsonFormatter.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
                ,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            };

            // Authentication is registered before UseWebApi so that tokens are already validated
            // when controllers run; moving UseWebApi earlier would let requests reach controllers
            // with no ticket in the OWIN context.
            ConfigureOAuth(app);
            ConfigureHangfire(app);

            app.UseWebApi(webApiConfig);

            LoggerHandler.Info("TELVILIO Starting api .. Bismillah .. ");
        }

        /// <summary>
        /// The token server issues tokens at /api/auth, valid for seven days, using
        /// CustomOAuthProvider to check credentials. The bearer provider then turns each incoming
        /// token into a CurrentUser in the request context.
        /// </summary>
        public void ConfigureOAuth(IAppBuilder app)
        {
            var options = new OAuthAuthorizationServerOptions()
            {
                AllowInsecureHttp = true,
                TokenEndpointPath = new PathString("/api/auth"),
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(7),
                Provider = new CustomOAuthProvider()
            };

            app.UseOAuthAuthorizationServer(options);

            var bearerOptions = new AppOAuthBearerAuthenticationProvider();

            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions
            {
                Provider = bearerOptions
            });

            app.Use<LoggingMiddleware>();
        }


        public void ConfigureHangfire(IAppBuilder app)
        {
            // The "HangfireConn" entry must exist in the config file; without it the indexer
            // yields null and reading ConnectionString throws during startup.
            string connOpenHangfire = ConfigurationManager.ConnectionStrings["HangfireConn"].ConnectionString;

            // This sets Hangfire's process-wide global configuration, using SQL Server storage
            // that creates its schema if absent and polls queues every 30 seconds.
            Hangfire.GlobalConfiguration.Configuration
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseSqlServerStorage(connOpenHangfire, new Hangfire.SqlServer.SqlServerStorageOptions()
            {
                QueuePollInterval = TimeSpan.FromSeconds(30),
                JobExpirationCheckInterval = TimeSpan.FromHours(1),
                CountersAggregateInterval = TimeSpan.FromMinutes(5),
                PrepareSchemaIfNecessary = true,
                DashboardJobListLimit = 1000,
                TransactionTimeout = TimeSpan.FromMinutes(1),
            });
            // Dashboard access is decided per request by HangFireAuthorizationFilter.
            app.UseHangfireDashboard("/e0gkQ9TnfvhdZqI8", new Hangfire.DashboardOptions
            {
                Authorization = new[] { new HangFireAuthorizationFilter() },
                DashboardTitle = "TELVILIO Hangfire Dashboard"
            });
            // Starts an in-process server with five workers that take jobs from the three named
            // queues.
            app.UseHangfireServer(new BackgroundJobServerOptions
            {
                WorkerCount = 5,
                Queues = new[] { "default", "critical", "background" }
            });

            LoggerHandler.Info("Hangfire configured successfully");
        }
    }
}
