/*
 * One item line in the Midtrans transaction body, with snake_case JSON names.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    public class ItemDetails
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        [JsonProperty(PropertyName = "merchant_name")]
        public string MerchantName { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public int Quantity { get; set; }

        /// <summary>
        /// Price and Quantity are ints, so amounts are sent as whole numbers.
        /// </summary>
        [JsonProperty(PropertyName = "price")]
        public int Price { get; set; }
    }
}
