/*
 * Document shape for the DisplayPaket collection; each id is stored next to its name, and Id,
 * MemberID and the audit fields come from BaseEntity.
 */
namespace TELVILIO.Mongo.Entities
{
    public class DisplayPaket : BaseEntity
    {
        public int TipeProgramId { get; set; }
        public string TipeProgramName { get; set; }
        public int JenisPaket { get; set; }
        public string JenisPaketName { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public string NamaPaket { get; set; }
        /// <summary>
        /// HargaDasar and HargaAkhir are ints, so they hold whole amounts only.
        /// </summary>
        public int HargaDasar { get; set; }
        public int HargaAkhir { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string Keterangan { get; set; }
        public int IdTarget { get; set; }
    }
}
