/*
 * Counts every Web API action call in a Prometheus counter labelled by HTTP method and request
 * path.
 */
using System.Web;
using System.Web.Http.Controllers;
using Prometheus;
using System.Web.Http.Filters;

namespace TELVILIO.API.Custom
{
    public class ApiRequestCounterFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Static, so the counter is registered once per process in the default Prometheus registry
        /// and shared by every request.
        /// </summary>
        private static readonly Counter ApiRequestCounter =
            Metrics.CreateCounter("http_requests_total", "Total number of HTTP requests.", new CounterConfiguration
            {
                LabelNames = new[] { "method", "endpoint" }
            });

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var method = actionContext.Request.Method.Method;
            // The raw path is used as the label, so /api/x/5 and /api/x/6 become separate series.
            var endpoint = actionContext.Request.RequestUri.AbsolutePath;

            ApiRequestCounter.Labels(method, endpoint).Inc();

            base.OnActionExecuting(actionContext);
        }

    }
}
