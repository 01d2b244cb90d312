/*
 * An exam schedule record. It holds the branch, class, package and teacher, the session, duration,
 * dates and jenis, plus display names and an optional student list. One student's attempt is
 * flattened in through fields prefixed JadwalUjianAbsensi, together with SiswaID and Token.
 * JadwalUjianRequest extends ApiRequestList with lists of jenis ids to include and to exclude.
 */
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using System;
using System.Collections.Generic;
using TELVILIO.Common.Models;

namespace TELVILIO.Manager.Models
{
    public class JadwalUjianDTO : BaseDTO
    {
        public int JadwalUjianID { get; set; }
        public int? CabangID { get; set; }
        public int KelasSesiID { get; set; }
        public int? PaketID { get; set; }
        public int PengajarID { get; set; }
        public int Sesi { get; set; }
        public string KodeKelas { get; set; }
        public string Program { get; set; }
        /// <summary>
        /// Durasi is a non-nullable double and defaults to 0 when not set.
        /// </summary>
        public double Durasi { get; set; }
        public DateTime? Tanggal { get; set; }
        public DateTime? TanggalSelesai { get; set; }
        public int? Jenis { get; set; }
        /// <summary>
        /// Returns an empty string when Jenis is null. Otherwise it returns the JenisUjianEnum
        /// name, or the number as text if no member matches.
        /// </summary>
        public string JenisName
        {
            get
            {
                if (!Jenis.HasValue)
                    return string.Empty;
                return ((JenisUjianEnum)Jenis).ToString();
            }
        }
        public int? JenisWaktu { get; set; }

        // navigation property
        public bool? IsFullDay { get; set; }
        public bool? HideTimer { get; set; }
        public string NamaPengajar { get; set; }
        public string NamaPaket { get; set; }
        public string NamaCabang { get; set; }
        public string NamaKelas { get; set; }
        public string PengajarNama { get; set; }
        public string PaketNama { get; set; }
        public string CabangNama { get; set; }
        public string KelasSesiNama { get; set; }
        public List<SiswaDTO> Siswas { get; set; }
        public int? TotalSiswa { get; set; }


        /// <summary>
        /// These flattened attempt fields are nullable, so they stay null unless one attempt's
        /// values are copied in.
        /// </summary>
        public int? JadwalUjianAbsensiID { get; set; }
        public DateTime? JadwalUjianAbsensiStartUjian { get; set; }
        public DateTime? JadwalUjianAbsensiEndUjian { get; set; }
        public int? JadwalUjianAbsensiStatusID { get; set; }
        public int? JadwalUjianAbsensiSequence { get; set; }

        /// <summary>
        /// ShowPembahasan is a plain bool and is false unless set.
        /// </summary>
        public bool ShowPembahasan { get; set; }
        public int? SiswaID { get; set; }
        public string Token { get; set; }
        public int? LayoutUjian { get; set; }
        public bool? UsePreventFraud { get; set; }
        public bool? UseRandomQuestion { get; set; }
    }

    public class JadwalUjianInfoDto
    {
        public int JumlahSoal { get; set; }
    }

    public class JadwalUjianRequest : ApiRequestList
    {
        /// <summary>
        /// JenisIds and KecualiJenisIds have no initializer and are null when a request leaves them
        /// out.
        /// </summary>
        public List<int> JenisIds { get; set; }
        public List<int> KecualiJenisIds { get; set; }
    }
}
