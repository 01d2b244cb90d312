/*
 * A video record with its subject and class ids, title, description, cover and file URLs, and
 * display names for the subject and class.
 */
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;

namespace TELVILIO.Manager.Models
{
    public class VideoDTO : BaseDTO
    {
        public int VideoID { get; set; }
        public int PelajaranID { get; set; }
        public string PelajaranKode { get; set; }
        public int KelasID { get; set; }
        public string Judul { get; set; }
        public string Deskripsi { get; set; }
        public string UrlCover { get; set; }
        public string UrlFile { get; set; }
        public string NamaKelas { get; set; }
        public string NamaPelajaran { get; set; }

    }
}
