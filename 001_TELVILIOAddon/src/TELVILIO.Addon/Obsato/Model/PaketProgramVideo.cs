/*
 * Video entry of a package, ordered within it by Seq; the view subclass adds no members and reuses
 * every field.
 */
namespace TELVILIO.Addon.Obsato.Model
{
    public class PaketProgramVideo : BaseDTO
    {
        [Dapper.Key]
        public int PaketProgramVideoID { get; set; }

        public int PaketProgramID { get; set; }

        public string Nama { get; set; }

        public string Url { get; set; }

        public int Seq { get; set; }

        public string UrlThumbnail { get; set; }
        public string Deskripsi { get; set; }
    }

    public class PaketProgramVideoView : PaketProgramVideo
    {
    }
}
