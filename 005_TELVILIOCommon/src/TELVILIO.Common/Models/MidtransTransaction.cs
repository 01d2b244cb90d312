/*
 * Nests TransactionDetails, a list of ItemDetails and CustomerDetails into the three JSON sections
 * of one Snap request.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELVILIO.Common.Models
{
    // body POST {MidtransEndpointApp}/snap/v1/transactions (Midtrans Snap)
    public class MidtransTransaction
    {
        [JsonProperty(PropertyName = "transaction_details")]
        public TransactionDetails TransactionDetails { get; set; }

        [JsonProperty(PropertyName = "item_details")]
        public List<ItemDetails> ItemDetails { get; set; }

        [JsonProperty(PropertyName = "customer_details")]
        public CustomerDetails CustomerDetails { get; set; }
    }
}
