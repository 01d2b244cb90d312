/*
 * Defines the DisplayPaket shapes: a full record with audit fields, an update body, a filtered
 * list request built on ApiRequestList, and public and paged views. Unlike ArtikelUpdDTO, the
 * update body repeats the display names. The public and paged views drop the member and user ids.
 * No property is computed, so nothing here keeps names such as TipeProgramName in step with their
 * ids.
 */
using TELVILIO.Common.Models;
using System;

namespace TELVILIO.Manager.Models
{
    public class DisplayPaketDTO
    {
        public string Id { get; set; }
        public int TipeProgramId { get; set; }
        public string TipeProgramName { get; set; }
        public int JenisPaket { get; set; }
        public string JenisPaketName { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public string NamaPaket { get; set; }
        /// <summary>
        /// HargaDasar and HargaAkhir are whole ints, and nothing here orders one against the other.
        /// </summary>
        public int HargaDasar { get; set; }
        public int HargaAkhir { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string Keterangan { get; set; }
        /// <summary>
        /// IdTarget is a non-nullable int, so a body without it binds to 0.
        /// </summary>
        public int IdTarget { get; set; }
        public int? MemberID { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }

    /// <summary>
    /// Carries the same value and name fields as DisplayPaketDTO but not the member id or audit
    /// fields, so a bound body cannot set those.
    /// </summary>
    public class DisplayPaketUpdDTO
    {
        public string Id { get; set; }
        public int TipeProgramId { get; set; }
        public string TipeProgramName { get; set; }
        public int JenisPaket { get; set; }
        public string JenisPaketName { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public string NamaPaket { get; set; }
        public int HargaDasar { get; set; }
        public int HargaAkhir { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string Keterangan { get; set; }
        public int IdTarget { get; set; }
    }

    public class DisplayPaketRequest : ApiRequestList
    {
        /// <summary>
        /// Each filter is nullable, so an omitted filter stays null and can be told apart from an
        /// explicit 0.
        /// </summary>
        public int? TipeProgramId { get; set; }
        public int? JenisId { get; set; }
        public int? StatusId { get; set; }
        public string Unique { get; set; }
        public string ExcludeId { get; set; }
    }

    public class DisplayPaketPublicDTO
    {
        public string Id { get; set; }
        public int TipeProgramId { get; set; }
        public string TipeProgramName { get; set; }
        public int JenisPaket { get; set; }
        public string JenisPaketName { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public string NamaPaket { get; set; }
        public int HargaDasar { get; set; }
        public int HargaAkhir { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string Keterangan { get; set; }
        public int IdTarget { get; set; }
        /// <summary>
        /// Of the audit fields, the public view keeps only CreatedDate, and the paged view adds
        /// UpdatedDate.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
    }

    public class DisplayPaketPagedDTO
    {
        public string Id { get; set; }
        public int TipeProgramId { get; set; }
        public string TipeProgramName { get; set; }
        public int JenisPaket { get; set; }
        public string JenisPaketName { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public string NamaPaket { get; set; }
        public int HargaDasar { get; set; }
        public int HargaAkhir { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string Keterangan { get; set; }
        public int IdTarget { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
