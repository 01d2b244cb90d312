/*
 * Describes one online-class link: IDs tying it to a streaming entry, a package and a purchase,
 * plus display name and URL; MemberID defaults to 0.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class KelasOnlineDto
    {
        public int PaketProgramStreamingID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramID { get; set; }

        public int PaketProgramBeliID { get; set; }

        public string Nama { get; set; }

        public string Url { get; set; }

        public int MemberID { get; set; } = 0;
    }
}
