/*
 * JSON shape of a BNI billing reply; JsonProperty maps the lower-case wire names, and the virtual
 * account is nested under decrypt.
 */
using Newtonsoft.Json;

namespace TELVILIO.Common.Models
{
    // jawaban billing gateway BNI VA: status "000" = sukses
    public class BNIResponse
    {
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "decrypt")]
        public BNIResponseDecrypt Decrypt { get; set; }
    }
}
