/*
 * Files of other kinds, in a full record and a view form.
 */
using Newtonsoft.Json;

namespace TELVILIO.Manager.Models
{
    public class OtherFileDTO : BaseDTO
    {
        public long OtherFileID { get; set; }
        public int Type { get; set; }
        public int FileType { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        /// <summary>
        /// JsonIgnore keeps FilePath out of JSON output and input. Serialized results expose only
        /// WebPath and TargetUrl as locations, and FilePath must be set in code.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public string TargetUrl { get; set; }

    }

    public class OtherFileViewDTO
    {
        public string Nama { get; set; }
        [JsonIgnore]
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public string TargetUrl { get; set; }

    }
}
