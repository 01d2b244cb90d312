/*
 * Describes a sellable program package for listing: code, name, tier with derived name, price,
 * optional end date, description, image and a nullable status whose name is derived.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;
    using Enum;
    using TELVILIO.Manager.Models;

    public class PaketProgramDTO : BaseDTO
    {
        public int PaketProgramID { get; set; }

        public string Kode { get; set; }

        public string Nama { get; set; }

        public int Jenis { get; set; }

        public string JenisName => ((GlobalJenisPaketProgramEnum) this.Jenis).ToString();

        public int Harga { get; set; }

        public DateTime? TanggalSelesai { get; set; }

        public string Keterangan { get; set; }

        public string UrlImage { get; set; }

        public int? StatusID { get; set; }

        /// <summary>
        /// Nullable cast: a null StatusID yields null, 0 yields "Draft", 2 yields "Expired".
        /// </summary>
        public string StatusName => ((GlobalStatusPaketEnum?) this.StatusID)?.ToString();
    }
}
