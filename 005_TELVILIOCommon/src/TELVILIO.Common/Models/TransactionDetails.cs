/*
 * Order id and total amount of a Midtrans request; gross_amount is an int, so it carries whole
 * units only.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    public class TransactionDetails
    {
        [JsonProperty(PropertyName = "order_id")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "gross_amount")]
        public int GrossAmount { get; set; }
    }
}
