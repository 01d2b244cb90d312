// ClientService: the program's own HTTP client for Mandiri QRIS (generate, inquiry, cancel), WA-Blast and e-mail.
// Base URLs from appSettings: UrlMandiriQris, UrlWaBlas, UrlUtilityApp (each ends with "/").
// On these machines the services behind them are the stand-ins in stubs/Services.
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Global
{
    /// <summary>
    /// Each instance keeps one HttpClient for all its calls. Headers put on DefaultRequestHeaders,
    /// such as the Authorization value set by WaBlasSendAsync, therefore stay on the client and are
    /// also sent on later QRIS and e-mail calls from the same instance.
    /// </summary>
    public class ClientService
    {
        private readonly HttpClient client;
        private readonly string urlMandiriQris;
        private readonly string urlWaBlas;
        private readonly string urlUtilityApp;

        /// <summary>
        /// The base URLs are read once per instance. A missing appSettings key gives null, and null
        /// plus a path string yields only the bare relative path.
        /// </summary>
        public ClientService()
        {
            client = new HttpClient();
            urlMandiriQris = ConfigurationManager.AppSettings["UrlMandiriQris"];
            urlWaBlas = ConfigurationManager.AppSettings["UrlWaBlas"];
            urlUtilityApp = ConfigurationManager.AppSettings["UrlUtilityApp"];
        }

        /// <summary>
        /// Generate, inquiry and cancel differ only in path and request type. Each posts JSON
        /// through PostJsonAsync and maps the reply onto MandiriQrisResponse.
        /// </summary>
        public async Task<MandiriQrisResponse> MandiriQrisGenerate(MandiriQrisRequest req)
        {
            return await PostJsonAsync<MandiriQrisResponse>(urlMandiriQris + "qris/generate", req);
        }

        public async Task<MandiriQrisResponse> MandiriQrisInquiry(MandiriQrisInquiry req)
        {
            return await PostJsonAsync<MandiriQrisResponse>(urlMandiriQris + "qris/inquiry", req);
        }

        public async Task<MandiriQrisResponse> MandiriQrisCancel(MandiriQrisCancel req)
        {
            return await PostJsonAsync<MandiriQrisResponse>(urlMandiriQris + "qris/cancel", req);
        }

        /// <summary>
        /// When data is non-null, message is used as a composite format string, so "Kode {0}" with
        /// data 42 sends "Kode 42". When data is null, the message is sent unchanged.
        /// </summary>
        public async Task<string> WaBlasSendAsync(string phone_no, string message, object data, string token)
        {
            var url = urlWaBlas + "api/send-message";
            // The old header is removed first so that only one Authorization value is sent.
            // Without the Remove, TryAddWithoutValidation would add the new token next to the
            // previous one.
            client.DefaultRequestHeaders.Remove("Authorization");
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "phone", phone_no },
                { "message", data == null ? message : string.Format(message, data) }
            });
            // Sets TLS 1.2 through ServicePointManager before the request. This setting is
            // process-wide, not limited to this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.PostAsync(url, content);
            // Returns the raw body whatever the HTTP status is; a non-success code raises no error
            // here.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> EmailSend(EmailDTO dto)
        {
            var url = urlUtilityApp + "email/send";
            var content = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(url, content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// A non-success reply is not thrown; its body is still deserialized. An empty body
        /// deserializes to null, and JSON fields that the reply lacks leave their properties at
        /// default.
        /// </summary>
        private async Task<T> PostJsonAsync<T>(string url, object req)
        {
            var content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.PostAsync(url, content);

            var result = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(result);
        }
    }
}
