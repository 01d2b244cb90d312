/*
 * Sends outbound messages and payment requests to external HTTP services, with most addresses and
 * keys read from application settings. It covers WhatsApp, Telegram and email messages, Midtrans
 * transaction creation and status checks, and BNI virtual-account billing and cancellation. The
 * WhatsApp, Telegram and email calls share one HttpClient created with the instance, while each
 * payment call builds its own client. Midtrans calls fetch the member through CacheService to get
 * that member's Basic-auth token. Every method reads the response body and returns or deserializes
 * it without checking the HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TELVILIO.API.Handler
{
    public class NotificationService
    {
        /// <summary>
        /// Shared by the WhatsApp, Telegram and email sends. The Authorization header that
        /// WhatsappSendAsync sets stays on this client for later calls from the same instance.
        /// </summary>
        private readonly HttpClient client;
        private readonly string ipWhatsApp;
        private readonly string keyWhatsAppDefault;

        private readonly CacheService cacheService;

        public NotificationService()
        {
            client = new HttpClient();
            ipWhatsApp = ConfigurationManager.AppSettings["IpWhatsApp"];
            keyWhatsAppDefault = ConfigurationManager.AppSettings["KeyWhatsAppRaltevia"];

            cacheService = new CacheService();
        }

        public async Task<string> WhatsappSendAsync(string phone_no, string message, object data, string keyWhatsApp = null)
        {
            var url = ipWhatsApp;
            // Only a null key falls back to the configured default. An empty string is passed
            // through as given.
            if(keyWhatsApp == null)
            {
                keyWhatsApp = keyWhatsAppDefault;
            }

            // Removing the header first lets the same instance send repeatedly. Authorization
            // holds a single value, so adding it a second time without removing it would fail.
            client.DefaultRequestHeaders.Remove("Authorization");
            client.DefaultRequestHeaders.Add("Authorization", keyWhatsApp);
            // This property is process-wide. Setting it here limits every later outgoing
            // connection in the application to TLS 1.2, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The message is a composite format string filled from data. For example, "Kode {0}"
            // with data 123 becomes "Kode 123". A null data leaves {0} empty, while a placeholder
            // such as {1}, or a stray brace, makes string.Format throw.
            var response = await client.PostAsJsonAsync(url, new { To = phone_no, Message = string.Format(message, data), IsGroup = false, LimitedTo1Pesan = false });
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> TelegramSendMemberAsync(string memberKode, string message, object data = null)
        {
            // The setting is concatenated directly with the path, so the configured base must end
            // with its own slash.
            var url = ConfigurationManager.AppSettings["UrlUtilityApp"] + "telegram/sendtomember";
            var token = ConfigurationManager.AppSettings["TokenTelegramApp"];
            var response = await client.PostAsJsonAsync(url, new { Token = token, MemberKode = memberKode, Message = string.Format(message, data) });
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<MidtransTransactionResponse> MidtransSendAsync(int memberId, MidtransTransaction midtrans)
        {
            var url = ConfigurationManager.AppSettings["MidtransEndpointApp"] + "/snap/v1/transactions";
            var member = await cacheService.GetCacheMemberByID(memberId);
            if (member.MidtransToken == null)
            {
                throw new ApiException("Token not set !");
            }


            var client = new HttpClient();
            // The member's token is UTF-8 encoded and then base64-encoded as the Basic credential
            // exactly as stored. This code adds no colon or password part.
            var byteArray = Encoding.UTF8.GetBytes(member.MidtransToken);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));

            // Snake-case naming writes a property such as OrderId as order_id.
            // ProcessDictionaryKeys applies the same conversion to dictionary keys.
            var settings = new JsonSerializerSettings() { ContractResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() { ProcessDictionaryKeys = true } }, Formatting = Formatting.Indented };
            var json = JsonConvert.SerializeObject(midtrans, settings);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.PostAsync(url, content);

            var result = await response.Content.ReadAsStringAsync();
            string responseMidtrans = result;

            // Reusing the same settings lets the snake_case fields in the reply bind back to the
            // PascalCase properties.
            return JsonConvert.DeserializeObject<MidtransTransactionResponse>(responseMidtrans, settings);
        }

        public async Task<MidtransResponseDto> MidtransStatusAsync(int memberId, string orderId)
        {
            // The order id is inserted into the path without URL-encoding, e.g. ORD-1 gives
            // {base}/v2/ORD-1/status.
            var url = ConfigurationManager.AppSettings["MidtransEndpointApi"] +"/v2/" + orderId + "/status";
            var member = await cacheService.GetCacheMemberByID(memberId);
            if (member.MidtransToken == null)
            {
                throw new ApiException("Token not set !");
            }


            var client = new HttpClient();
            var byteArray = Encoding.UTF8.GetBytes(member.MidtransToken);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            var settings = new JsonSerializerSettings() { ContractResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() { ProcessDictionaryKeys = true } }, Formatting = Formatting.Indented };
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.GetAsync(url);

            var result = await response.Content.ReadAsStringAsync();
            string responseMidtrans = result;

            return JsonConvert.DeserializeObject<MidtransResponseDto>(responseMidtrans, settings);
        }


        public async Task<BNIResponse> BniVABillingSendAsync(BNITransaction req)
        {
            // Posts the snake_case request to a fixed address with no authentication header. The
            // reply is parsed with the same naming rules, and the cancel method below follows the
            // same flow.
            var url = "https://billing-gateway.example/api/billing";
            var client = new HttpClient();
            var settings = new JsonSerializerSettings() { ContractResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() { ProcessDictionaryKeys = true } }, Formatting = Formatting.Indented };
            var json = JsonConvert.SerializeObject(req, settings);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.PostAsync(url, content);

            var result = await response.Content.ReadAsStringAsync();
            var responseBNI = result;

            return JsonConvert.DeserializeObject<BNIResponse>(responseBNI, settings);
        }

        public async Task<BNIResponse> BniVACancelSendAsync(BNITransaction req)
        {
            var url = "https://billing-gateway.example/api/billing/cancel";
            var client = new HttpClient();
            var settings = new JsonSerializerSettings() { ContractResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() { ProcessDictionaryKeys = true } }, Formatting = Formatting.Indented };
            var json = JsonConvert.SerializeObject(req, settings);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var response = await client.PostAsync(url, content);

            var result = await response.Content.ReadAsStringAsync();
            var responseBNI = result;

            return JsonConvert.DeserializeObject<BNIResponse>(responseBNI, settings);
        }

        public async Task<string> EmailSend(EmailDTO dto)
        {
            var url = ConfigurationManager.AppSettings["UrlUtilityApp"] + "email/send";
            // Uses the shared client, so any Authorization header left by an earlier WhatsApp send
            // on this instance is sent too. The DTO is serialized with the formatter's default
            // property names, not snake_case.
            var response = await client.PostAsJsonAsync(url, dto);
            return await response.Content.ReadAsStringAsync();
        }
    }
}
