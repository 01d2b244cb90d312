/*
 * Holds one participant row for a scheduled streaming session: identity IDs and names, session
 * title, start and end time, and a nullable CheckIn that is null when no check-in time is
 * recorded.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;

    public class KelasOnlinePesertaDto
    {
        public int MemberID { get; set; }
        public int SiswaID { get; set; }

        public string Nama { get; set; }

        public string Username { get; set; }

        public string Judul { get; set; }

        public DateTime TanggalMulai { get; set; }

        public DateTime TanggalSelesai { get; set; }

        public DateTime? CheckIn { get; set; }

        public int JadwalStreamingID { get; set; }
        public int UserID { get; set; }
    }
}
