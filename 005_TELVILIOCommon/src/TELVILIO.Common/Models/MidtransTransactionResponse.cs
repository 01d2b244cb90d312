using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELVILIO.Common.Models
{
    // jawaban Midtrans Snap: token transaksi, atau error_messages bila gagal
    public class MidtransTransactionResponse
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "error_messages")]
        public List<string> ErrorMessages { get; set; }
    }
}
