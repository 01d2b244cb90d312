/*
 * Audit fields shared by the models. Json.NET skips both CreatedBy and UpdatedBy when writing and
 * reading JSON.
 */
using Newtonsoft.Json;
using System;

namespace TELVILIO.Addon.Pelravik.Model
{
    public class BaseDTO
    {
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }
}
