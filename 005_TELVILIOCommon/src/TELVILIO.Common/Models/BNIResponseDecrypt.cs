/*
 * Nested decrypt object of a BNI reply, holding only the virtual_account field.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    public class BNIResponseDecrypt
    {
        [JsonProperty(PropertyName = "virtual_account")]
        public string VirtualAccount { get; set; }
    }
}
