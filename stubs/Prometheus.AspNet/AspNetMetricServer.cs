// Stand-in for prometheus-net.NetFramework.AspNet's AspNetMetricServer, written from TELVILIO's WebApiConfig:
// a Web API route "metrics" answering the text exposition of a prometheus-net registry.
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Prometheus
{
    public static class AspNetMetricServer
    {
        /// <summary>Maps GET {path} (default "metrics") to the exposition of the registry (default Metrics.DefaultRegistry).</summary>
        public static void RegisterRoutes(HttpConfiguration configuration, CollectorRegistry registry = null, string path = "metrics")
        {
            configuration.Routes.MapHttpRoute("prometheus-net_metrics", path, null, null, new MetricsHandler(registry ?? Metrics.DefaultRegistry));
        }

        private sealed class MetricsHandler : HttpMessageHandler
        {
            private readonly CollectorRegistry _registry;
            public MetricsHandler(CollectorRegistry registry) { _registry = registry; }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.Method != HttpMethod.Get && request.Method != HttpMethod.Head)
                    return new HttpResponseMessage(HttpStatusCode.MethodNotAllowed);
                var stream = new MemoryStream();
                await _registry.CollectAndExportAsTextAsync(stream, cancellationToken);
                stream.Position = 0;
                var content = new StreamContent(stream);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("text/plain; version=0.0.4; charset=utf-8");
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = content };
            }
        }
    }
}
