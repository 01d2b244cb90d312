/*
 * Stores one payment bill tied to an optional purchase: invoice ID, amount and admin fee, journal
 * number, payment time, expiry, channel, and status ID and name. It also holds copies of email,
 * member code, student and package names and the transaction token. The View type adds nothing,
 * and Create and Update each wrap one bill.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using System;

    public class TagihanBayarBsi : BaseDTO
    {
        public TagihanBayarBsi()
        {
        }

        /// <summary>
        /// A long key, as in TagihanBayarMandiri, while the other models here use int keys.
        /// </summary>
        [Key]
        public long Id { get; set; }

        public int? PaketProgramBeliID { get; set; }

        public string IdInvoice { get; set; }

        public int? NominalTagihan { get; set; }

        public int? BiayaAdmin { get; set; }

        public string Informasi { get; set; }

        public string NomorJurnalPembukuan { get; set; }

        public DateTime? WaktuTransaksi { get; set; }

        public DateTime? ExpiredTagihan { get; set; }

        public string ChannelPembayaran { get; set; }

        public int StatusPembayaranId { get; set; }

        public string StatusPembayaranNama { get; set; }

        public string Email { get; set; }

        public string MemberKode { get; set; }

        public string NamaSiswa { get; set; }

        public string PaketProgramNama { get; set; }

        public string TokenTransaction { get; set; }
    }

    public class TagihanBayarBsiView : TagihanBayarBsi
    {
    }

    public class TagihanBayarBsiUpdate
    {
        public TagihanBayarBsi TagihanBayarBsi { get; set; }
    }

    public class TagihanBayarBsiCreate
    {
        public TagihanBayarBsi TagihanBayarBsi { get; set; }
    }
}
