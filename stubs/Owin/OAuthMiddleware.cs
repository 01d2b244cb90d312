// Stand-in for the middleware of Microsoft.Owin.Security.OAuth: the OAuth 2.0 token endpoint (password grant)
// and bearer authentication, with the access token protected by TicketProtector (AES-CBC + HMAC-SHA256).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;

namespace Microsoft.Owin.StubHost
{
    internal static class OwinKeys
    {
        public const string Unhandled = "stub.Unhandled";                 // set by the end of the pipeline
        public const string HttpContext = "System.Web.HttpContextBase";
        public const string Environment = "owin.Environment";             // HttpContext.Items key
        public const string MessageContext = "MS_OwinContext";            // HttpRequestMessage.Properties keys
        public const string MessageEnvironment = "MS_OwinEnvironment";

        public static IDictionary<string, string[]> Store(IDictionary<string, object> env, string key)
        {
            if (!(env.TryGetValue(key, out var v) && v is IDictionary<string, string[]> d))
                env[key] = d = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            return d;
        }

        public static async Task<NameValueCollection> ReadFormAsync(IOwinRequest request)
        {
            var form = request.Get<NameValueCollection>("stub.Form");
            if (form != null) return form;
            string text = request.Body == null ? "" : await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            bool isForm = (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            form = isForm ? HttpUtility.ParseQueryString(text) : new NameValueCollection();
            request.Set("stub.Form", form);
            return form;
        }

        public static Task WriteJsonAsync(IOwinResponse response, int status, object body)
        {
            response.StatusCode = status;
            response.ContentType = "application/json;charset=UTF-8";
            response.Headers["Cache-Control"] = "no-cache";
            response.Headers["Pragma"] = "no-cache";
            response.Headers["Expires"] = "-1";
            return response.WriteAsync(JsonConvert.SerializeObject(body));
        }
    }

    /// <summary>Serializes a ticket (identity, claims, properties), encrypts it with AES-256-CBC and signs it with
    /// HMAC-SHA256. The key comes from appSettings "owin:TokenKey", else from a key file made once per install
    /// (LocalApplicationData/Owin/token.key), else from memory (tokens then end with the process).</summary>
    internal static class TicketProtector
    {
        private static readonly Lazy<byte[][]> Keys = new Lazy<byte[][]>(() =>
        {
            byte[] master = null;
            var setting = ConfigurationManager.AppSettings["owin:TokenKey"];
            if (!string.IsNullOrEmpty(setting)) master = Encoding.UTF8.GetBytes(setting);
            else
            {
                try
                {
                    var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Owin", "token.key");
                    if (File.Exists(file)) master = Convert.FromBase64String(File.ReadAllText(file).Trim());
                    else
                    {
                        master = Random(32);
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, Convert.ToBase64String(master));
                    }
                }
                catch (Exception) { master = master ?? Random(32); }
            }
            using (var h = new HMACSHA256(master))
                return new[] { h.ComputeHash(Encoding.ASCII.GetBytes("enc")), h.ComputeHash(Encoding.ASCII.GetBytes("mac")) };
        });

        private static byte[] Random(int n) { var b = new byte[n]; using (var r = RandomNumberGenerator.Create()) r.GetBytes(b); return b; }

        /// <summary>
        /// Unlike Katana's ticket serializer, this writes no claim Properties, OriginalIssuer,
        /// identity Actor, Label or BootstrapContext, so they are lost between Protect and
        /// Unprotect. OriginalIssuer comes back equal to Issuer.
        /// </summary>
        public static string Protect(AuthenticationTicket ticket)
        {
            byte[] plain;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
            {
                var id = ticket.Identity;
                w.Write(1);
                w.Write(id.AuthenticationType ?? ""); w.Write(id.NameClaimType); w.Write(id.RoleClaimType);
                w.Write(id.Claims.Count());
                foreach (var c in id.Claims) { w.Write(c.Type); w.Write(c.Value); w.Write(c.ValueType); w.Write(c.Issuer); }
                w.Write(ticket.Properties.Dictionary.Count);
                foreach (var p in ticket.Properties.Dictionary) { w.Write(p.Key); w.Write(p.Value ?? ""); }
                w.Flush();
                plain = ms.ToArray();
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Keys.Value[0]; aes.GenerateIV();
                byte[] cipher;
                using (var enc = aes.CreateEncryptor()) cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                var body = aes.IV.Concat(cipher).ToArray();
                using (var h = new HMACSHA256(Keys.Value[1]))
                    return Base64Url(body.Concat(h.ComputeHash(body)).ToArray());
            }
        }

        /// <summary>The ticket, or null when the token is malformed, forged or altered.</summary>
        public static AuthenticationTicket Unprotect(string token)
        {
            try
            {
                var s = token.Replace('-', '+').Replace('_', '/');
                var all = Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
                if (all.Length < 16 + 16 + 32) return null;
                var body = all.Take(all.Length - 32).ToArray();
                byte[] mac;
                using (var h = new HMACSHA256(Keys.Value[1])) mac = h.ComputeHash(body);
                int diff = 0;
                for (int i = 0; i < 32; i++) diff |= mac[i] ^ all[body.Length + i];
                if (diff != 0) return null;
                byte[] plain;
                using (var aes = Aes.Create())
                {
                    aes.Key = Keys.Value[0]; aes.IV = body.Take(16).ToArray();
                    using (var dec = aes.CreateDecryptor()) plain = dec.TransformFinalBlock(body, 16, body.Length - 16);
                }
                using (var r = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
                {
                    if (r.ReadInt32() != 1) return null;
                    var id = new ClaimsIdentity(r.ReadString(), r.ReadString(), r.ReadString());
                    for (int n = r.ReadInt32(); n > 0; n--) id.AddClaim(new Claim(r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString()));
                    var props = new Dictionary<string, string>(StringComparer.Ordinal);
                    for (int n = r.ReadInt32(); n > 0; n--) props[r.ReadString()] = r.ReadString();
                    return new AuthenticationTicket(id, new AuthenticationProperties(props));
                }
            }
            catch (Exception) { return null; }
        }

        private static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>POST TokenEndpointPath, grant_type=password: client validation, the grant, TokenEndpoint, the token JSON.</summary>
    internal class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        private readonly OAuthAuthorizationServerOptions _options;
        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options) : base(next) { _options = options; }

        public override async Task Invoke(IOwinContext context)
        {
            var req = context.Request;
            // Only the token endpoint is served here: requests to AuthorizeEndpointPath pass on
            // untouched, unlike Katana, which answers them.
            if (!_options.TokenEndpointPath.HasValue || req.Path != _options.TokenEndpointPath
                || !string.Equals(req.Method, "POST", StringComparison.OrdinalIgnoreCase) || (!_options.AllowInsecureHttp && !req.IsSecure))
            {
                await Next.Invoke(context);
                return;
            }
            var form = await OwinKeys.ReadFormAsync(req);
            var parameters = form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k], StringComparer.Ordinal);
            var provider = _options.Provider;

            string clientId = form["client_id"], clientSecret = form["client_secret"];
            var basic = req.Headers["Authorization"];
            if (basic != null && basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6).Trim()));
                    int colon = pair.IndexOf(':');
                    if (colon >= 0) { clientId = Uri.UnescapeDataString(pair.Substring(0, colon)); clientSecret = Uri.UnescapeDataString(pair.Substring(colon + 1)); }
                }
                catch (FormatException) { }
            }
            var client = new OAuthValidateClientAuthenticationContext(context, _options, parameters, clientId, clientSecret);
            await provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                await Error(context, client.HasError ? client.Error : "invalid_client", client.ErrorDescription);
                return;
            }

            // Only the password grant is served here. Authorization_code, client_credentials and
            // refresh_token requests get unsupported_grant_type, where Katana routes each to its
            // own provider call. ValidateTokenRequest is never called here.
            if (form["grant_type"] != "password")
            {
                await Error(context, "unsupported_grant_type", null);
                return;
            }
            var scope = (form["scope"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var grant = new OAuthGrantResourceOwnerCredentialsContext(context, _options, client.ClientId, form["username"], form["password"], scope);
            await provider.GrantResourceOwnerCredentials(grant);
            if (!grant.IsValidated || grant.Ticket?.Identity == null)
            {
                await Error(context, grant.HasError ? grant.Error : "invalid_grant", grant.ErrorDescription);
                return;
            }

            var ticket = grant.Ticket;
            var now = DateTimeOffset.UtcNow;
            ticket.Properties.IssuedUtc = now;
            ticket.Properties.ExpiresUtc = now.Add(_options.AccessTokenExpireTimeSpan);

            var endpoint = new OAuthTokenEndpointContext(context, _options, ticket, parameters);
            await provider.TokenEndpoint(endpoint);
            // The options' AccessTokenFormat and AccessTokenProvider are not consulted, though
            // Katana uses them when they are set. The ticket always goes through TicketProtector,
            // and no refresh token is issued even when a RefreshTokenProvider is set.
            var token = TicketProtector.Protect(ticket);
            var response = new OAuthTokenEndpointResponseContext(context, _options, ticket, token, endpoint.AdditionalResponseParameters);
            await provider.TokenEndpointResponse(response);

            var body = new Dictionary<string, object>
            {
                ["access_token"] = token,
                ["token_type"] = "bearer",
                ["expires_in"] = (long)_options.AccessTokenExpireTimeSpan.TotalSeconds
            };
            foreach (var p in endpoint.AdditionalResponseParameters) body[p.Key] = p.Value;
            await OwinKeys.WriteJsonAsync(context.Response, 200, body);
        }

        private static Task Error(IOwinContext context, string error, string description)
        {
            var body = new Dictionary<string, object> { ["error"] = error };
            if (description != null) body["error_description"] = description;
            return OwinKeys.WriteJsonAsync(context.Response, 400, body);
        }
    }

    /// <summary>Authorization: Bearer token -> RequestToken, unprotect, expiry, ValidateIdentity -> request principal.</summary>
    internal class OAuthBearerAuthenticationMiddleware : OwinMiddleware
    {
        private readonly OAuthBearerAuthenticationOptions _options;
        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, OAuthBearerAuthenticationOptions options) : base(next) { _options = options; }

        public override async Task Invoke(IOwinContext context)
        {
            var header = context.Request.Headers["Authorization"];
            string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            var provider = _options.Provider ?? new OAuthBearerAuthenticationProvider();
            var requestToken = new OAuthRequestTokenContext(context, token);
            await provider.RequestToken(requestToken);
            token = requestToken.Token;

            // Like the token endpoint, this ignores AccessTokenFormat and AccessTokenProvider and
            // reads only TicketProtector tokens.
            var ticket = string.IsNullOrEmpty(token) ? null : TicketProtector.Unprotect(token);
            if (ticket != null && ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc.Value < DateTimeOffset.UtcNow)
                ticket = null;
            if (ticket != null)
            {
                var validate = new OAuthValidateIdentityContext(context, _options, ticket);
                await provider.ValidateIdentity(validate);
                if (validate.IsValidated && validate.Ticket?.Identity != null)
                    context.Request.User = new ClaimsPrincipal(validate.Ticket.Identity);
            }
            // Unlike Katana's bearer handler, this adds no WWW-Authenticate: Bearer challenge when
            // a later stage returns 401.
            await Next.Invoke(context);
        }
    }
}
