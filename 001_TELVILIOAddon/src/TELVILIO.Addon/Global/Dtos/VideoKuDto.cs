/*
 * Describes one video in a member's package: package and video IDs, title, URL and a Seq number;
 * MemberID defaults to 0.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class VideoKuDto
    {
        public int TryoutKuID { get; set; }

        public int PaketProgramID { get; set; }
        public int PaketProgramVideoID { get; set; }

        public string Nama { get; set; }

        public string Url { get; set; }

        public int MemberID { get; set; } = 0;

        public int Seq { get; set; }
    }
}
