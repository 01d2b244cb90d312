/*
 * Package program records and their view and update shapes, plus package purchases and
 * payment-proof uploads. The View and Update types extend the base record. Views add display names
 * derived from the Pelravik enums or filled from joined data.
 */
using Dapper.Contrib.Extensions;
using TELVILIO.Addon.Pelravik.Enum;
using System;
using System.Collections.Generic;

namespace TELVILIO.Addon.Pelravik.Model
{
    public class PaketProgram : BaseDTO
    {
        /// <summary>
        /// The Dapper.Contrib Key attribute marks this as the database-generated identity. Contrib
        /// inserts leave it out and use it to locate rows on get, update and delete.
        /// </summary>
        [Key] public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public int Tipe { get; set; }
        public int Harga { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }

        public int? UpgradeReguler { get; set; }
        public int? UpgradePremium { get; set; }

    }

    public class PaketProgramView : PaketProgram
    {
        public DateTime? TanggalSelesai { get; set; }
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
        public string JenisName { get { return ((PelravikJenisPaketProgramEnum)Jenis).ToString(); } }
        public string TipeName { get { return ((PelravikTipePaketProgramEnum)Tipe).ToString(); } }
        /// <summary>
        /// Returns null when StatusID is null; otherwise it returns the enum member name, or the
        /// digits for an unmatched value.
        /// </summary>
        public string StatusName { get { return StatusID.HasValue ? ((PelravikStatusPaketEnum)StatusID.Value).ToString() : null; } }

        public string UpgradeRegulerNama { get; set; }
        public string UpgradePremiumNama { get; set; }

    }

    public class PaketProgramUpdate : PaketProgram
    {
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
    }

    /// <summary>
    /// Unlike the other records, this one does not extend BaseDTO, so it has no audit fields.
    /// </summary>
    public class PaketProgramBeli
    {
        [Key]
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramID { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
    }

    public class PaketProgramBeliView : PaketProgramBeli
    {
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public string JenisName { get { return ((PelravikJenisPaketProgramEnum)Jenis).ToString(); } }
    }

    public class PaketProgramBeliBukti : BaseDTO
    {
        [Key]
        public int PaketProgramBeliBuktiID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string AtasNama { get; set; }
        public string UrlImage1 { get; set; }
        public string UrlImage2 { get; set; }
        public string UrlImage3 { get; set; }
    }

    /// <summary>
    /// The name, price and status fields are not columns of the proof record. StatusName and
    /// StatusStyle are stored values, not derived from StatusID.
    /// </summary>
    public class PaketProgramBeliBuktiView : PaketProgramBeliBukti
    {
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }

        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }


}
