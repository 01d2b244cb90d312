/*
 * Maps a Midtrans JSON payload onto C# properties. Each JsonProperty ties a snake_case key such as
 * order_id to its PascalCase property, and Newtonsoft.Json uses it both when reading and when
 * writing.
 */
using Newtonsoft.Json;
using System;

namespace TELVILIO.Manager.Models
{
    public class MidtransResponseDto
    {
        [JsonProperty(PropertyName = "status_code")]
        public int StatusCode { get; set; }

        [JsonProperty(PropertyName = "status_message")]
        public string StatusMessage { get; set; }

        [JsonProperty(PropertyName = "order_id")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "payment_code")]
        public string PaymentCode { get; set; }

        [JsonProperty(PropertyName = "store")]
        public string Store { get; set; }

        [JsonProperty(PropertyName = "transaction_time")]
        public DateTime? TransactionTime { get; set; }

        /// <summary>
        /// gross_amount stays a string, so no numeric parsing or rounding happens when it is read.
        /// </summary>
        [JsonProperty(PropertyName = "gross_amount")]
        public string GrossAmount { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "signature_key")]
        public string SignatureKey { get; set; }

        [JsonProperty(PropertyName = "transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty(PropertyName = "transaction_status")]
        public string TransactionStatus { get; set; }

        [JsonProperty(PropertyName = "fraud_status")]
        public string FraudStatus { get; set; }

        [JsonProperty(PropertyName = "merchant_id")]
        public string MerchantId { get; set; }
    }
}
