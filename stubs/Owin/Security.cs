// Stand-in for Microsoft.Owin.Security (AuthenticationTicket, AuthenticationProperties) and
// Microsoft.Owin.Security.OAuth (authorization server and bearer options, providers and contexts),
// written from TELVILIO's Startup, CustomOAuthProvider and AppOAuthBearerAuthenticationProvider.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Keeps authentication state as a ticket that pairs a claims identity with properties, which
    /// store the persistent flag as a present key and dates as invariant "r" strings in one ordinal
    /// string dictionary. The context classes carry one request's data to a provider and record its
    /// verdict: Validated, Rejected and SetError each set IsValidated and HasError together, so the
    /// latest call decides. Both base providers return completed tasks without touching the
    /// context, so nothing is validated or granted unless a subclass does it.
    /// </summary>
    public class AuthenticationProperties
    {
        private const string IssuedKey = ".issued", ExpiresKey = ".expires", PersistentKey = ".persistent";
        public AuthenticationProperties() : this(null) { }
        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }
        public IDictionary<string, string> Dictionary { get; }

        public bool IsPersistent
        {
            get => Dictionary.ContainsKey(PersistentKey);
            set { if (value) Dictionary[PersistentKey] = ""; else Dictionary.Remove(PersistentKey); }
        }
        public DateTimeOffset? IssuedUtc { get => GetDate(IssuedKey); set => SetDate(IssuedKey, value); }
        public DateTimeOffset? ExpiresUtc { get => GetDate(ExpiresKey); set => SetDate(ExpiresKey, value); }

        private DateTimeOffset? GetDate(string key) =>
            Dictionary.TryGetValue(key, out var s) && DateTimeOffset.TryParseExact(s, "r", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : (DateTimeOffset?)null;
        private void SetDate(string key, DateTimeOffset? value)
        {
            if (value.HasValue) Dictionary[key] = value.Value.ToString("r", CultureInfo.InvariantCulture);
            else Dictionary.Remove(key);
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }
        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }
}

namespace Microsoft.Owin.Security.Provider
{
    public abstract class BaseContext
    {
        protected BaseContext(IOwinContext context) { OwinContext = context; }
        public IOwinContext OwinContext { get; }
        public IOwinRequest Request => OwinContext.Request;
        public IOwinResponse Response => OwinContext.Response;
    }

    public abstract class BaseContext<TOptions> : BaseContext
    {
        protected BaseContext(IOwinContext context, TOptions options) : base(context) { Options = options; }
        public TOptions Options { get; }
    }

    public abstract class BaseValidatingContext<TOptions> : BaseContext<TOptions>
    {
        protected BaseValidatingContext(IOwinContext context, TOptions options) : base(context, options) { }
        public bool IsValidated { get; private set; }
        public bool HasError { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true; HasError = false;
            return true;
        }
        public virtual void Rejected() { IsValidated = false; HasError = false; }
        public void SetError(string error) => SetError(error, null);
        public void SetError(string error, string errorDescription)
        {
            Error = error; ErrorDescription = errorDescription;
            IsValidated = false; HasError = true;
        }
    }

    public abstract class BaseValidatingTicketContext<TOptions> : BaseValidatingContext<TOptions>
    {
        protected BaseValidatingTicketContext(IOwinContext context, TOptions options, AuthenticationTicket ticket) : base(context, options) { Ticket = ticket; }
        public AuthenticationTicket Ticket { get; private set; }
        public bool Validated(AuthenticationTicket ticket) { Ticket = ticket; return Validated(); }
        public bool Validated(ClaimsIdentity identity) => Validated(new AuthenticationTicket(identity, Ticket?.Properties ?? new AuthenticationProperties()));
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    using Microsoft.Owin.Security.Provider;

    public class OAuthAuthorizationServerOptions
    {
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public bool AllowInsecureHttp { get; set; }
        public IOAuthAuthorizationServerProvider Provider { get; set; } = new OAuthAuthorizationServerProvider();
    }

    /// <summary>
    /// Katana's interface also declares the other endpoint and grant steps, such as
    /// ValidateTokenRequest, GrantClientCredentials and GrantRefreshToken; this stub keeps only
    /// these four, so only they can be overridden and called.
    /// </summary>
    public interface IOAuthAuthorizationServerProvider
    {
        Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context);
        Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context);
        Task TokenEndpoint(OAuthTokenEndpointContext context);
        Task TokenEndpointResponse(OAuthTokenEndpointResponseContext context);
    }

    /// <summary>Base provider: validates nothing, grants nothing; overrides decide.</summary>
    public class OAuthAuthorizationServerProvider : IOAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.CompletedTask;
        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.CompletedTask;
        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context) => Task.CompletedTask;
        public virtual Task TokenEndpointResponse(OAuthTokenEndpointResponseContext context) => Task.CompletedTask;
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext<OAuthAuthorizationServerOptions>
    {
        /// <summary>
        /// The client id and secret arrive ready-made through this constructor, and the stub lacks
        /// Katana's TryGetBasicCredentials and TryGetFormCredentials, which read them from the
        /// Authorization header or the form. Parameters is a plain dictionary here, while Katana
        /// uses an IReadableStringCollection.
        /// </summary>
        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options,
            IDictionary<string, string> parameters, string clientId, string clientSecret) : base(context, options)
        {
            Parameters = parameters; ClientId = clientId; ClientSecret = clientSecret;
        }
        public IDictionary<string, string> Parameters { get; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; }
        public bool Validated(string clientId) { ClientId = clientId; return Validated(); }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingTicketContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options,
            string clientId, string userName, string password, IList<string> scope) : base(context, options, null)
        {
            ClientId = clientId; UserName = userName; Password = password; Scope = scope;
        }
        public string ClientId { get; }
        public string UserName { get; }
        public string Password { get; }
        public IList<string> Scope { get; }
    }

    public class OAuthTokenEndpointContext : BaseContext<OAuthAuthorizationServerOptions>
    {
        public OAuthTokenEndpointContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket,
            IDictionary<string, string> parameters) : base(context, options)
        {
            Ticket = ticket; Parameters = parameters;
        }
        public AuthenticationTicket Ticket { get; }
        public ClaimsIdentity Identity => Ticket.Identity;
        public AuthenticationProperties Properties => Ticket.Properties;
        public IDictionary<string, string> Parameters { get; }
        public IDictionary<string, object> AdditionalResponseParameters { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
    }

    public class OAuthTokenEndpointResponseContext : BaseContext<OAuthAuthorizationServerOptions>
    {
        public OAuthTokenEndpointResponseContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket,
            string accessToken, IDictionary<string, object> additionalResponseParameters) : base(context, options)
        {
            Ticket = ticket; AccessToken = accessToken; AdditionalResponseParameters = additionalResponseParameters;
        }
        public AuthenticationTicket Ticket { get; }
        public ClaimsIdentity Identity => Ticket.Identity;
        public string AccessToken { get; }
        public IDictionary<string, object> AdditionalResponseParameters { get; }
    }

    public class OAuthBearerAuthenticationOptions
    {
        public string Realm { get; set; }
        public IOAuthBearerAuthenticationProvider Provider { get; set; } = new OAuthBearerAuthenticationProvider();
    }

    public interface IOAuthBearerAuthenticationProvider
    {
        Task RequestToken(OAuthRequestTokenContext context);
        Task ValidateIdentity(OAuthValidateIdentityContext context);
    }

    /// <summary>Base provider: keeps the token from the Authorization header and the ticket as unprotected.</summary>
    public class OAuthBearerAuthenticationProvider : IOAuthBearerAuthenticationProvider
    {
        public virtual Task RequestToken(OAuthRequestTokenContext context) => Task.CompletedTask;
        public virtual Task ValidateIdentity(OAuthValidateIdentityContext context) => Task.CompletedTask;
    }

    public class OAuthRequestTokenContext : BaseContext
    {
        public OAuthRequestTokenContext(IOwinContext context, string token) : base(context) { Token = token; }
        public string Token { get; set; }
    }

    /// <summary>Starts validated when the token unprotected to an unexpired ticket; the provider may Rejected() it.</summary>
    public class OAuthValidateIdentityContext : BaseValidatingTicketContext<OAuthBearerAuthenticationOptions>
    {
        public OAuthValidateIdentityContext(IOwinContext context, OAuthBearerAuthenticationOptions options, AuthenticationTicket ticket)
            : base(context, options, ticket)
        {
            if (ticket != null) Validated();
        }
    }
}
