
/*
 * Question file records. Unlike OtherFileDTO, FilePath has no JsonIgnore here, so it is serialized
 * and read from JSON along with WebPath and TargetUrl.
 */
namespace TELVILIO.Manager.Models
{
    public class SoalFileDTO : BaseDTO
    {
        public long SoalFileID { get; set; }
        public int Type { get; set; }
        public int FileType { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public string TargetUrl { get; set; }

    }

    public class SoalFileViewDTO
    {
        public string Nama { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public string TargetUrl { get; set; }

    }
}
