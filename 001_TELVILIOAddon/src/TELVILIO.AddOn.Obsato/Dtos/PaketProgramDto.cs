/*
 * A program package as listed, with its type, prices, optional end date, description, image and
 * status; the type and status names are derived by casting to enums.
 */
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Manager.Models;
using System;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class PaketProgramDTO : BaseDTO
    {
        public int PaketProgramID { get; set; }

        public string Nama { get; set; }
        public int Jenis { get; set; }
        public string JenisName { get => ((ObsatoJenisPaketProgramEnum)Jenis).ToString(); }
        public int Harga { get; set; }
        public int HargaReguler { get; set; }
        public int HargaPremium { get; set; }
        public DateTime? TanggalSelesai { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }
        /// <summary>
        /// Null when StatusID is null; otherwise the ObsatoStatusPaketEnum member name, or the
        /// digits if no member matches.
        /// </summary>
        public string StatusName { get => ((ObsatoStatusPaketEnum?)StatusID)?.ToString(); }

    }
}
