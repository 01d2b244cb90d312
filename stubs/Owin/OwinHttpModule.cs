// Stand-in for Microsoft.Owin.Host.SystemWeb: the System.Web bridge. Register it in Web.config as
// "Microsoft.Owin.Host.SystemWeb.OwinHttpModule, Owin". It finds [assembly: OwinStartup(...)], runs the
// startup's Configuration(IAppBuilder) once, and runs the built pipeline for each request (after
// AuthenticateRequest) over an OWIN environment made from the HttpContext. A request that the pipeline
// leaves unhandled goes on through System.Web (routing, handlers) untouched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin.StubHost;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        private static readonly Lazy<OwinMiddleware> Pipeline = new Lazy<OwinMiddleware>(Build, LazyThreadSafetyMode.ExecutionAndPublication);
        // Under IIS ASP.NET's synchronization context gives each continuation HttpContext.Current. Mono 6.8 has none, and keeps
        // HttpContext.Current in the thread's call context, which each continuation's ExecutionContext.Run replaces: the request's
        // HttpContext flows with its execution context instead and is set again wherever that context is entered.
        private static readonly AsyncLocal<HttpContext> Request = new AsyncLocal<HttpContext>(e => { if (e.ThreadContextChanged && e.CurrentValue != null) HttpContext.Current = e.CurrentValue; });

        public void Init(HttpApplication application)
        {
            // The pipeline runs at PostAuthenticateRequest here, whereas Katana's module runs it
            // by default at PreHandlerExecute unless stage markers move it earlier.
            application.AddOnPostAuthenticateRequestAsync(
                (s, e, callback, state) => Begin(application.Context, callback, state),
                result => { if (((Task<bool>)result).GetAwaiter().GetResult()) application.CompleteRequest(); });
        }

        public void Dispose() { }

        private static OwinMiddleware Build()
        {
            IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies();
            try { assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>().Concat(assemblies).Distinct(); }
            catch (Exception) { }
            // Only OwinStartup attributes are searched here, while Katana also honours the
            // owin:AppStartup app setting and a class named Startup found by convention.
            var startup = assemblies.SelectMany(a =>
            {
                try { return a.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>(); }
                catch (Exception) { return Enumerable.Empty<OwinStartupAttribute>(); }
            }).FirstOrDefault();

            var app = new AppBuilder();
            if (startup != null)
            {
                var instance = startup.StartupType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(startup.StartupType) : null;
                var method = startup.StartupType.GetMethod(startup.MethodName, new[] { typeof(IAppBuilder) })
                    ?? throw new MissingMethodException(startup.StartupType.FullName, startup.MethodName);
                try { method.Invoke(method.IsStatic ? null : instance, new object[] { app }); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
            return (OwinMiddleware)app.Build(typeof(OwinMiddleware));
        }

        private static IAsyncResult Begin(HttpContext http, AsyncCallback callback, object state)
        {
            var done = new TaskCompletionSource<bool>(state);
            Task<bool> run;
            try
            {
                run = RunAsync(http, Pipeline.Value);
            }
            catch (Exception ex) { run = Task.FromException<bool>(ex); }
            run.ContinueWith(t =>
            {
                if (t.IsFaulted) done.TrySetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled) done.TrySetCanceled();
                else done.TrySetResult(t.Result);
                HttpContext.Current = http;    // System.Web goes on with the request on this thread
                try { callback?.Invoke(done.Task); }
                finally { HttpContext.Current = null; }
            }, TaskScheduler.Default);
            return done.Task;
        }

        /// <summary>True when the pipeline answered the request (its response is then written to System.Web).</summary>
        private static async Task<bool> RunAsync(HttpContext http, OwinMiddleware pipeline)
        {
            Request.Value = http;
            var req = http.Request;
            string pathBase = (req.ApplicationPath ?? "/").TrimEnd('/');
            string path = req.Path.Length > pathBase.Length ? req.Path.Substring(pathBase.Length) : "/";
            var headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in req.Headers.AllKeys) headers[key] = req.Headers.GetValues(key);
            // The body is buffered and handed to System.Web only after the whole pipeline has
            // completed, whereas Katana exposes the response's own output stream, so its writes
            // reach the client as they are flushed.
            var body = new MemoryStream();
            // owin.CallCancelled never signals here; Katana cancels it when the client
            // disconnects.
            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.RequestMethod"] = req.HttpMethod,
                ["owin.RequestScheme"] = req.Url.Scheme,
                ["owin.RequestPathBase"] = pathBase,
                ["owin.RequestPath"] = path,
                ["owin.RequestQueryString"] = req.Url.Query.TrimStart('?'),
                ["owin.RequestHeaders"] = headers,
                ["owin.RequestBody"] = req.InputStream,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase),
                ["owin.ResponseBody"] = body,
                ["owin.CallCancelled"] = CancellationToken.None,
                ["server.RemoteIpAddress"] = req.UserHostAddress,
                ["server.LocalIpAddress"] = req.ServerVariables["LOCAL_ADDR"],
                ["server.User"] = http.User,
                [OwinKeys.HttpContext] = new HttpContextWrapper(http)
            };
            http.Items[OwinKeys.Environment] = env;
            var context = new OwinContext(env);

            await pipeline.Invoke(context);

            if (env.ContainsKey(OwinKeys.Unhandled))
            {
                if (req.InputStream.CanSeek) req.InputStream.Position = 0;
                return false;
            }
            var res = http.Response;
            res.StatusCode = context.Response.StatusCode;
            res.SuppressFormsAuthenticationRedirect = true;
            res.TrySkipIisCustomErrors = true;
            if (context.Response.ReasonPhrase != null) res.StatusDescription = context.Response.ReasonPhrase;
            foreach (var h in context.Response.Headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) res.ContentType = string.Join(", ", h.Value);
                else if (!h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    foreach (var v in h.Value) res.AppendHeader(h.Key, v);
            }
            if (body.Length > 0) res.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
            return true;
        }
    }
}
