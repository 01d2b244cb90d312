// Stand-in for Microsoft.AspNet.WebApi.Owin (UseWebApi) and Microsoft.AspNet.WebApi.Cors (EnableCors),
// written from TELVILIO's Startup. Web API itself is the served Microsoft.AspNet.WebApi.Core.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Cors;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin.StubHost;

namespace Microsoft.Owin.StubHost
{
    /// <summary>Hands the request to Web API through an HttpServer over the configuration; a request that no
    /// route matched goes on to the next middleware.</summary>
    internal class WebApiMiddleware : OwinMiddleware
    {
        private readonly HttpConfiguration _config;
        private readonly HttpMessageInvoker _invoker;

        public WebApiMiddleware(OwinMiddleware next, HttpConfiguration config) : base(next)
        {
            _config = config;
            _invoker = new HttpMessageInvoker(new HttpServer(config), true);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var req = context.Request;
            // The message is not disposed: that would close System.Web's InputStream, which a request that
            // no route matched still needs further on.
            var message = new HttpRequestMessage(new HttpMethod(req.Method), req.Uri);
            try
            {
                if (req.Body != null && (req.ContentType != null || !(req.Method == "GET" || req.Method == "HEAD")))
                    message.Content = new StreamContent(req.Body);
                foreach (var h in req.Headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);

                message.Properties[OwinKeys.MessageContext] = context;
                message.Properties[OwinKeys.MessageEnvironment] = context.Environment;
                IPrincipal user = req.User ?? Thread.CurrentPrincipal;
                message.SetRequestContext(new HttpRequestContext
                {
                    Configuration = _config,
                    Principal = user,
                    Url = new UrlHelper(message),
                    VirtualPathRoot = req.PathBase.HasValue ? req.PathBase.Value : "/",
                    IsLocal = req.RemoteIpAddress == "127.0.0.1" || req.RemoteIpAddress == "::1"
                });
                if (user != null) Thread.CurrentPrincipal = user;

                var response = await _invoker.SendAsync(message, req.CallCancelled);
                using (response)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && message.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                    {
                        if (req.Body != null && req.Body.CanSeek) req.Body.Position = 0;
                        await Next.Invoke(context);
                        return;
                    }
                    var res = context.Response;
                    res.StatusCode = (int)response.StatusCode;
                    res.ReasonPhrase = response.ReasonPhrase;
                    foreach (var h in response.Headers) res.Headers[h.Key] = string.Join(", ", h.Value);
                    if (response.Content != null)
                    {
                        foreach (var h in response.Content.Headers) res.Headers[h.Key] = string.Join(", ", h.Value);
                        await response.Content.CopyToAsync(res.Body);
                    }
                }
            }
            finally { message.DisposeRequestResources(); }
        }
    }
}

namespace System.Web.Http.Cors
{
    /// <summary>Any origin, method and header: answers preflights itself and adds
    /// Access-Control-Allow-Origin to the other responses of a cross-origin request.</summary>
    public class CorsMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Every request that carries an Origin header is allowed from any origin, and every
        /// preflight is answered with the first requested method and the requested headers; Web
        /// API's EnableCors() with no argument instead applies only the policies given by
        /// [EnableCors] attributes on controllers or actions, and leaves other cross-origin
        /// requests without CORS headers.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.Contains("Origin"))
                return await base.SendAsync(request, cancellationToken);
            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var methods))
            {
                var preflight = request.CreateResponse(HttpStatusCode.OK);
                preflight.Headers.TryAddWithoutValidation("Access-Control-Allow-Origin", "*");
                preflight.Headers.TryAddWithoutValidation("Access-Control-Allow-Methods", methods.First());
                if (request.Headers.TryGetValues("Access-Control-Request-Headers", out var headers))
                    preflight.Headers.TryAddWithoutValidation("Access-Control-Allow-Headers", string.Join(",", headers));
                return preflight;
            }
            var response = await base.SendAsync(request, cancellationToken);
            response.Headers.TryAddWithoutValidation("Access-Control-Allow-Origin", "*");
            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>Puts the CORS handler first in the configuration's message handlers.</summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            if (!httpConfiguration.MessageHandlers.OfType<CorsMessageHandler>().Any())
                httpConfiguration.MessageHandlers.Insert(0, new CorsMessageHandler());
        }
    }
}
