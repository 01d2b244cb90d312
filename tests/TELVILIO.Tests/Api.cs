/*
 * Helpers that let the tests drive the running program over HTTP. Token posts a password-grant
 * form to /api/auth. Login turns that into a bearer token and caches it per user name. Send builds
 * a request with an optional bearer header and JSON body. Call chains Login and Send, throws on
 * any status but 200, and parses the answer as JSON. The HttpClient and the token cache are
 * static, so every test in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVILIO.Tests
{
    /// <summary>Calls the started program over HTTP on loopback, as a client does (start.sh: 127.0.0.1:8080).</summary>
    public static class Api
    {
        /// <summary>
        /// Setting TELVILIO_URL points the tests at another host; paths are appended to it as
        /// given, e.g. Url + "/api/auth".
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("TELVILIO_URL") ?? "http://127.0.0.1:8080";
        /// <summary>
        /// One client is reused for every request; all calls block on .Result, so a request can
        /// hold a test for up to the two-minute timeout.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        /// <summary>
        /// Keyed by user name only: once a token is cached, a later Login with another password for
        /// the same name returns the cached token without asking the server.
        /// </summary>
        private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();

        public static HttpResponseMessage Token(string username, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", username }, { "password", password }
            });
            return Client.PostAsync(Url + "/api/auth", form).Result;
        }

        public static string Login(string username = "admin#DEMO", string password = "admin123")
        {
            // The lock is held across the login request, so parallel tests wait and each user logs
            // in once.
            lock (Tokens)
            {
                string token;
                if (!Tokens.TryGetValue(username, out token))
                {
                    var response = Token(username, password);
                    var body = response.Content.ReadAsStringAsync().Result;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new InvalidOperationException("login " + username + ": " + body);
                    }
                    // The access_token field of the JSON answer is kept as the raw token string
                    // for the Bearer header.
                    token = (string)JObject.Parse(body)["access_token"];
                    Tokens[username] = token;
                }
                return token;
            }
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(method, Url + path);
            if (token != null)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            if (body != null)
            {
                // A string body is sent unchanged as if it were already JSON; any other object is
                // serialized with Json.NET. Both are labelled application/json.
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return Client.SendAsync(request).Result;
        }

        /// <summary>Sends as the seeded administrator of member 1 and reads the JSON answer.</summary>
        public static JToken Call(HttpMethod method, string path, object body = null, string user = "admin#DEMO")
        {
            var response = Send(method, path, body, Login(user));
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidOperationException(method + " " + path + ": " + (int)response.StatusCode + " " + text);
            }
            // An empty answer becomes a JSON null token instead of failing in JToken.Parse.
            return string.IsNullOrEmpty(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        public static string Unique(string prefix)
        {
            // Appends the first 8 hex digits of a new GUID, e.g. Unique("Cabang") gives "Cabang"
            // plus 8 characters.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
