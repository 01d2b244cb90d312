/*
 * Sets up the Web API at application start. Every request passes through a request-counter filter.
 * Attribute routes are mapped before the conventional api/{controller}/{id} route, and
 * SimpleResolver is installed. Application_Start then adds the Prometheus metrics route to the
 * same global configuration.
 */
using TELVILIO.API.Custom;
using Hangfire;
using Prometheus;
using System.Web;
using System.Web.Http;
using System.Web.Http.Metadata;

namespace TELVILIO.API
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Filters.Add(new ApiRequestCounterFilter());

            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.DependencyResolver = new SimpleResolver();
        }
    }



    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            System.Web.Http.GlobalConfiguration.Configure(WebApiConfig.Register);
            
            // This runs after Configure so the metrics route is added to a configuration that has
            // already been registered.
            Prometheus.AspNetMetricServer.RegisterRoutes(System.Web.Http.GlobalConfiguration.Configuration);           
        }
    }
}
