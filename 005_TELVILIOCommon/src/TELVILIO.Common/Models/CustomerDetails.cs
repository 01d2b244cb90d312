/*
 * Customer part of the Midtrans transaction body, serialized as first_name and email.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    public class CustomerDetails
    {
        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}
