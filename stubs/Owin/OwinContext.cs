// Stand-in for Microsoft.Owin (OwinMiddleware, IOwinContext/Request/Response, PathString, OwinStartupAttribute)
// and for HttpRequestMessage.GetOwinContext() of Microsoft.AspNet.WebApi.Owin, written from TELVILIO's callers.
// The environment is a plain OWIN dictionary (owin.* / server.* keys of the OWIN 1.0 specification).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.StubHost;

namespace Microsoft.Owin
{
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next) { Next = next; }
        protected OwinMiddleware Next { get; set; }
        public abstract Task Invoke(IOwinContext context);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) : this(string.Empty, startupType, "Configuration") { }
        public OwinStartupAttribute(string friendlyName, Type startupType) : this(friendlyName, startupType, "Configuration") { }
        public OwinStartupAttribute(string friendlyName, Type startupType, string methodName)
        {
            FriendlyName = friendlyName; StartupType = startupType; MethodName = methodName;
        }
        public string FriendlyName { get; }
        public Type StartupType { get; }
        public string MethodName { get; }
    }

    public struct PathString : IEquatable<PathString>
    {
        public static readonly PathString Empty = new PathString(string.Empty);
        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/') throw new ArgumentException("Path harus diawali '/'", nameof(value));
            Value = value;
        }
        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            string v = Value ?? string.Empty, o = (other.Value ?? string.Empty).TrimEnd('/');
            if (v.StartsWith(o, StringComparison.OrdinalIgnoreCase) && (v.Length == o.Length || v[o.Length] == '/'))
            {
                remaining = new PathString(v.Substring(o.Length));
                return true;
            }
            remaining = Empty;
            return false;
        }
        public PathString Add(PathString other) => new PathString((Value ?? "") + other.Value);
        public bool Equals(PathString other) => string.Equals(Value ?? "", other.Value ?? "", StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PathString p && Equals(p);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? "");
        public static bool operator ==(PathString a, PathString b) => a.Equals(b);
        public static bool operator !=(PathString a, PathString b) => !a.Equals(b);
        /// <summary>
        /// This gives the raw value, whereas Microsoft.Owin's PathString.ToString escapes it as a
        /// URI component. OwinRequest.Uri concatenates these raw values.
        /// </summary>
        public override string ToString() => Value ?? string.Empty;
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        /// <summary>The header's values joined with ", ", or null.</summary>
        new string this[string key] { get; set; }
        string Get(string key);
        void Set(string key, string value);
        void Append(string key, string value);
    }

    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly IDictionary<string, string[]> _d;
        public HeaderDictionary(IDictionary<string, string[]> store) { _d = store; }

        public string this[string key] { get => Get(key); set => Set(key, value); }
        string[] IDictionary<string, string[]>.this[string key] { get => _d[key]; set => _d[key] = value; }
        public string Get(string key) => _d.TryGetValue(key, out var v) && v != null ? string.Join(", ", v) : null;
        public void Set(string key, string value) { if (value == null) _d.Remove(key); else _d[key] = new[] { value }; }
        public void Append(string key, string value) => _d[key] = _d.TryGetValue(key, out var v) && v != null ? v.Concat(new[] { value }).ToArray() : new[] { value };

        public ICollection<string> Keys => _d.Keys;
        public ICollection<string[]> Values => _d.Values;
        public int Count => _d.Count;
        public bool IsReadOnly => _d.IsReadOnly;
        public void Add(string key, string[] value) => _d.Add(key, value);
        public void Add(KeyValuePair<string, string[]> item) => _d.Add(item);
        public void Clear() => _d.Clear();
        public bool Contains(KeyValuePair<string, string[]> item) => _d.Contains(item);
        public bool ContainsKey(string key) => _d.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, string[]>[] array, int i) => _d.CopyTo(array, i);
        public bool Remove(string key) => _d.Remove(key);
        public bool Remove(KeyValuePair<string, string[]> item) => _d.Remove(item);
        public bool TryGetValue(string key, out string[] value) => _d.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _d.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _d.GetEnumerator();
    }

    /// <summary>
    /// Microsoft.Owin's IOwinContext also exposes Authentication and TraceOutput, which this stub
    /// lacks.
    /// </summary>
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinRequest
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        string Method { get; set; }
        string Scheme { get; set; }
        bool IsSecure { get; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        string QueryString { get; set; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        string ContentType { get; }
        Stream Body { get; set; }
        string RemoteIpAddress { get; }
        string LocalIpAddress { get; }
        IPrincipal User { get; set; }
        CancellationToken CallCancelled { get; }
        T Get<T>(string key);
        IOwinRequest Set<T>(string key, T value);
    }

    public interface IOwinResponse
    {
        IDictionary<string, object> Environment { get; }
        IOwinContext Context { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        string ContentType { get; set; }
        Stream Body { get; set; }
        void Write(string text);
        Task WriteAsync(string text);
        T Get<T>(string key);
        IOwinResponse Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(this);
            Response = new OwinResponse(this);
        }
        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }
        public T Get<T>(string key) => Environment.TryGetValue(key, out var v) && v is T t ? t : default(T);
        public IOwinContext Set<T>(string key, T value) { Environment[key] = value; return this; }
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(IOwinContext context) { Context = context; }
        public IOwinContext Context { get; }
        public IDictionary<string, object> Environment => Context.Environment;
        public T Get<T>(string key) => Context.Get<T>(key);
        public IOwinRequest Set<T>(string key, T value) { Context.Set(key, value); return this; }

        public string Method { get => Get<string>("owin.RequestMethod"); set => Set("owin.RequestMethod", value); }
        /// <summary>
        /// A missing owin.RequestScheme reads as http in this stub, so IsSecure is false.
        /// Microsoft.Owin returns null for a missing scheme.
        /// </summary>
        public string Scheme { get => Get<string>("owin.RequestScheme") ?? "http"; set => Set("owin.RequestScheme", value); }
        public bool IsSecure => string.Equals(Scheme, "https", StringComparison.OrdinalIgnoreCase);
        public PathString PathBase { get => new PathString(Get<string>("owin.RequestPathBase")); set => Set("owin.RequestPathBase", value.Value); }
        public PathString Path { get => new PathString(Get<string>("owin.RequestPath")); set => Set("owin.RequestPath", value.Value); }
        public string QueryString { get => Get<string>("owin.RequestQueryString") ?? ""; set => Set("owin.RequestQueryString", value); }
        public IHeaderDictionary Headers => new HeaderDictionary(OwinKeys.Store(Environment, "owin.RequestHeaders"));
        public string ContentType => Headers["Content-Type"];
        public Stream Body { get => Get<Stream>("owin.RequestBody"); set => Set("owin.RequestBody", value); }
        public string RemoteIpAddress => Get<string>("server.RemoteIpAddress");
        public string LocalIpAddress => Get<string>("server.LocalIpAddress");
        public CancellationToken CallCancelled => Get<CancellationToken>("owin.CallCancelled");
        public Uri Uri => new Uri(Scheme + "://" + (Headers["Host"] ?? "localhost") + PathBase + Path + (QueryString.Length > 0 ? "?" + QueryString : ""));

        /// <summary>Sets server.User and, under the System.Web host, HttpContext.User and Thread.CurrentPrincipal.</summary>
        public IPrincipal User
        {
            get => Get<IPrincipal>("server.User");
            set
            {
                Set("server.User", value);
                if (Get<HttpContextBase>(OwinKeys.HttpContext) is HttpContextBase http) http.User = value;
                Thread.CurrentPrincipal = value;
            }
        }
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IOwinContext context) { Context = context; }
        public IOwinContext Context { get; }
        public IDictionary<string, object> Environment => Context.Environment;
        public T Get<T>(string key) => Context.Get<T>(key);
        public IOwinResponse Set<T>(string key, T value) { Context.Set(key, value); return this; }

        public int StatusCode { get => Environment.TryGetValue("owin.ResponseStatusCode", out var v) && v is int i ? i : 200; set => Set("owin.ResponseStatusCode", value); }
        public string ReasonPhrase { get => Get<string>("owin.ResponseReasonPhrase"); set => Set("owin.ResponseReasonPhrase", value); }
        public IHeaderDictionary Headers => new HeaderDictionary(OwinKeys.Store(Environment, "owin.ResponseHeaders"));
        public string ContentType { get => Headers["Content-Type"]; set => Headers["Content-Type"] = value; }
        public Stream Body { get => Get<Stream>("owin.ResponseBody"); set => Set("owin.ResponseBody", value); }
        public void Write(string text) { var b = Encoding.UTF8.GetBytes(text); Body.Write(b, 0, b.Length); }
        public Task WriteAsync(string text) { var b = Encoding.UTF8.GetBytes(text); return Body.WriteAsync(b, 0, b.Length); }
    }
}

namespace System.Net.Http
{
    using Microsoft.Owin;

    public static class OwinHttpRequestMessageExtensions
    {
        /// <summary>The OWIN context the request came through: request.Properties["MS_OwinContext"], else the
        /// environment that the System.Web bridge left in HttpContext.Items.</summary>
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            if (request.Properties.TryGetValue(OwinKeys.MessageContext, out var c) && c is IOwinContext ctx) return ctx;
            if (request.Properties.TryGetValue(OwinKeys.MessageEnvironment, out var e) && e is IDictionary<string, object> env) return new OwinContext(env);
            // Web API's GetOwinContext consults only the two request properties above. This stub
            // also falls back to the environment that the System.Web host keeps in
            // HttpContext.Items, and each call wraps it in a new OwinContext.
            if (request.Properties.TryGetValue("MS_HttpContext", out var h) && h is HttpContextBase http
                && http.Items[OwinKeys.Environment] is IDictionary<string, object> env2) return new OwinContext(env2);
            return null;
        }
    }
}
