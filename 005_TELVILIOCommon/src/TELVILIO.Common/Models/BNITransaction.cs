/*
 * Request body for the BNI billing calls, serialized by Newtonsoft under the snake_case names set
 * in each JsonProperty.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    // body POST billing gateway BNI VA (/api/billing, /api/billing/cancel)
    public class BNITransaction
    {
        [JsonProperty(PropertyName = "member_code")]
        public string MemberCode { get; set; }

        [JsonProperty(PropertyName = "trx_id")]
        public string TrxId { get; set; }

        /// <summary>
        /// The amount, the expiry and every other value are held as strings, so whatever text the
        /// caller sets is sent unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "trx_amount")]
        public string TrxAmount { get; set; }

        [JsonProperty(PropertyName = "customer_name")]
        public string CustomerName { get; set; }

        [JsonProperty(PropertyName = "customer_email")]
        public string CustomerEmail { get; set; }

        [JsonProperty(PropertyName = "customer_phone")]
        public string CustomerPhone { get; set; }

        [JsonProperty(PropertyName = "billing_type")]
        public string BillingType { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "datetime_expired")]
        public string DatetimeExpired { get; set; }

        /// <summary>
        /// Also sent under virtual_account, the same wire name that BNIResponseDecrypt reads from
        /// replies.
        /// </summary>
        [JsonProperty(PropertyName = "virtual_account")]
        public string VirtualAccount { get; set; }
    }
}
