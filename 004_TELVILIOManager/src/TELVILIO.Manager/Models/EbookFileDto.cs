
/*
 * Describes one file attached to an ebook through EbookID. It carries a numeric type, a name, a
 * unique id, and both a file path and a web path.
 */
namespace TELVILIO.Manager.Models
{
    public class EbookFileDTO : BaseDTO
    {
        public long EbookFileID { get; set; }
        public int EbookID { get; set; }
        public int Type { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }

    }
}
