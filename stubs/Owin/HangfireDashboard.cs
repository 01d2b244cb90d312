// Stand-in for the OWIN dashboard of Hangfire's net4x build (UseHangfireDashboard), over the public
// Hangfire.Dashboard API of Hangfire.Core's netstandard2.0 build: DashboardContext, DashboardRoutes.Routes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Hangfire;
using Hangfire.Dashboard;

namespace Microsoft.Owin.StubHost
{
    /// <summary>
    /// Serves the dashboard only under the path prefix and passes every other request on, using the
    /// rest of the path ("/" if nothing remains) as the dashboard path and JobStorage.Current when
    /// no storage is given. Synchronous authorization filters run before asynchronous ones, and the
    /// first refusal answers 403 to an authenticated user, else 401. The global route table picks
    /// the dispatcher, and no match answers 404.
    /// </summary>
    internal class HangfireDashboardMiddleware : OwinMiddleware
    {
        private readonly PathString _pathMatch;
        private readonly DashboardOptions _options;
        private readonly JobStorage _storage;

        public HangfireDashboardMiddleware(OwinMiddleware next, PathString pathMatch, DashboardOptions options, JobStorage storage) : base(next)
        {
            _pathMatch = pathMatch; _options = options; _storage = storage;
        }

        public override async Task Invoke(IOwinContext context)
        {
            if (!context.Request.Path.StartsWithSegments(_pathMatch, out var rest))
            {
                await Next.Invoke(context);
                return;
            }
            var dashboard = new OwinDashboardContext(_storage ?? JobStorage.Current, _options, context, _pathMatch, rest.HasValue ? rest.Value : "/");
            foreach (var filter in _options.Authorization ?? Enumerable.Empty<IDashboardAuthorizationFilter>())
                if (!filter.Authorize(dashboard)) { Deny(context); return; }
            foreach (var filter in _options.AsyncAuthorization ?? Enumerable.Empty<IDashboardAsyncAuthorizationFilter>())
                if (!await filter.AuthorizeAsync(dashboard)) { Deny(context); return; }

            var found = DashboardRoutes.Routes.FindDispatcher(dashboard.Request.Path);
            if (found == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            dashboard.UriMatch = found.Item2;
            await found.Item1.Dispatch(dashboard);
        }

        private static void Deny(IOwinContext context) =>
            context.Response.StatusCode = context.Request.User?.Identity?.IsAuthenticated == true ? 403 : 401;
    }

    internal class OwinDashboardContext : DashboardContext
    {
        public OwinDashboardContext(JobStorage storage, DashboardOptions options, IOwinContext owin, PathString pathMatch, string path)
            : base(storage, options)
        {
            Request = new OwinDashboardRequest(owin, pathMatch, path);
            Response = new OwinDashboardResponse(owin.Response);
        }
    }

    internal class OwinDashboardRequest : DashboardRequest
    {
        private readonly IOwinContext _owin;
        private readonly string _path, _pathBase;

        public OwinDashboardRequest(IOwinContext owin, PathString pathMatch, string path)
        {
            _owin = owin; _path = path;
            _pathBase = owin.Request.PathBase.Add(pathMatch).Value;
        }
        public override string Method => _owin.Request.Method;
        public override string Path => _path;
        public override string PathBase => _pathBase;
        public override string LocalIpAddress => _owin.Request.LocalIpAddress;
        public override string RemoteIpAddress => _owin.Request.RemoteIpAddress;
        public override string GetQuery(string key) => HttpUtility.ParseQueryString(_owin.Request.QueryString)[key];

        public override async Task<IList<string>> GetFormValuesAsync(string key)
        {
            var form = await OwinKeys.ReadFormAsync(_owin.Request);
            return form.GetValues(key)?.ToList() ?? new List<string>();
        }
    }

    internal class OwinDashboardResponse : DashboardResponse
    {
        private readonly IOwinResponse _response;
        public OwinDashboardResponse(IOwinResponse response) { _response = response; }
        public override string ContentType { get => _response.ContentType; set => _response.ContentType = value; }
        public override int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        public override Stream Body => _response.Body;
        public override Task WriteAsync(string text) => _response.WriteAsync(text);
        public override void SetExpire(DateTimeOffset? value)
        {
            if (value.HasValue) _response.Headers["Expires"] = value.Value.ToString("r", CultureInfo.InvariantCulture);
            else _response.Headers.Remove("Expires");
        }
    }
}
