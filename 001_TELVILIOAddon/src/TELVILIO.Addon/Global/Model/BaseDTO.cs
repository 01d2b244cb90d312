/*
 * Shared audit fields for models; MemberID, CreatedBy and UpdatedBy are left out of Newtonsoft
 * JSON output, while both dates are serialized.
 */
using Newtonsoft.Json;
using System;

namespace TELVILIO.Addon.Global.Model
{
    public class BaseDTO
    {
        [JsonIgnore]
        public int MemberID { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }
}
