// Stand-in for the Owin package (IAppBuilder) and the IAppBuilder extension methods of Katana,
// Microsoft.AspNet.WebApi.Owin and Hangfire's OWIN build, written from TELVILIO's Startup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Hangfire;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.StubHost;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
        /// <summary>middleware: a Type deriving from OwinMiddleware (built with next + args),
        /// or a Func&lt;OwinMiddleware, OwinMiddleware&gt;.</summary>
        IAppBuilder Use(object middleware, params object[] args);
        object Build(Type returnType);
    }

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> _stages = new List<Func<OwinMiddleware, OwinMiddleware>>();
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            // Only OwinMiddleware types and Func<OwinMiddleware, OwinMiddleware> are accepted, and
            // anything else throws. Katana's AppBuilder also takes OWIN AppFunc delegates and
            // other middleware shapes.
            if (middleware is Func<OwinMiddleware, OwinMiddleware> f)
                _stages.Add(f);
            else if (middleware is Type t && typeof(OwinMiddleware).IsAssignableFrom(t))
                _stages.Add(next => (OwinMiddleware)Activator.CreateInstance(t, new object[] { next }.Concat(args ?? new object[0]).ToArray()));
            else
                throw new ArgumentException("Middleware tidak dikenal: " + middleware);
            return this;
        }

        /// <summary>Builds the chain; the end of it marks the request as not handled (owin.Unhandled).</summary>
        public object Build(Type returnType)
        {
            // returnType is ignored and the OwinMiddleware chain itself is returned. The terminal
            // stage flags the request, where Katana's end of pipeline answers 404.
            OwinMiddleware app = new Terminal();
            for (int i = _stages.Count - 1; i >= 0; i--)
                app = _stages[i](app);
            return app;
        }

        private class Terminal : OwinMiddleware
        {
            public Terminal() : base(null) { }
            public override Task Invoke(IOwinContext context)
            {
                context.Environment[OwinKeys.Unhandled] = true;
                return Task.CompletedTask;
            }
        }
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) where T : OwinMiddleware
            => app.Use(typeof(T), args);

        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
            => app.Use(typeof(WebApiMiddleware), configuration);

        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
            => app.Use(typeof(OAuthAuthorizationServerMiddleware), options);

        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
            => app.Use(typeof(OAuthBearerAuthenticationMiddleware), options);

        public static IAppBuilder UseHangfireDashboard(this IAppBuilder app, string pathMatch = "/hangfire",
            DashboardOptions options = null, JobStorage storage = null)
            => app.Use(typeof(HangfireDashboardMiddleware), new PathString(pathMatch), options ?? new DashboardOptions(), storage);

        private static readonly List<BackgroundJobServer> Servers = new List<BackgroundJobServer>();

        /// <summary>Starts a BackgroundJobServer on JobStorage.Current, kept alive until the AppDomain unloads.</summary>
        public static IAppBuilder UseHangfireServer(this IAppBuilder app, BackgroundJobServerOptions options = null, JobStorage storage = null)
        {
            var server = new BackgroundJobServer(options ?? new BackgroundJobServerOptions(), storage ?? JobStorage.Current);
            lock (Servers)
            {
                if (Servers.Count == 0)
                    AppDomain.CurrentDomain.DomainUnload += (s, e) => { lock (Servers) Servers.ForEach(x => x.Dispose()); };
                Servers.Add(server);
            }
            return app;
        }
    }
}
