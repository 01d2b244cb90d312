/*
 * A discussion booking that ties a student, a teacher, a branch and a subject together, with
 * status, notes, an optional rating and display names for each linked record.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class JadwalDiskusiDTO : BaseDTO
    {
        public int JadwalDiskusiID { get; set; }
        public int CabangID { get; set; }
        public int SiswaID { get; set; }
        public int PengajarID { get; set; }
        public int PelajaranID { get; set; }
        public string Tema { get; set; }
        /// <summary>
        /// TanggalMulai is not nullable, so a missing value becomes DateTime.MinValue.
        /// TanggalSelesai stays null when it is not given.
        /// </summary>
        public DateTime TanggalMulai { get; set; }
        public DateTime? TanggalSelesai { get; set; }
        public int? StatusID { get; set; }
        public string Keterangan { get; set; }
        public int? RatingPengajar { get; set; }

        public int? Jenis { get; set; }

        public string NamaSiswa { get; set; }
        public string NamaPengajar { get; set; }
        public string NamaCabang { get; set; }
        public string NamaPelajaran { get; set; }
    }
}
