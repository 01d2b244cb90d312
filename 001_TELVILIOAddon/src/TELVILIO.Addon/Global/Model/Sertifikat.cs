/*
 * A certificate record tied to a student and an exam attendance, with year, month, sequence and
 * number; it does not extend BaseDTO.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper;
    using Newtonsoft.Json;
    using System;

    public class Sertifikat
    {
        public Sertifikat()
        {
        }

        [Key]
        public int SertifikatID { get; set; }

        public int SiswaID { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int JadwalUjianID { get; set; }

        public int JadwalUjianAbsensiID { get; set; }

        public int Seq { get; set; }

        public string Nomor { get; set; }

        /// <summary>
        /// Newtonsoft.Json leaves MemberID and CreatedBy out when serializing and ignores them when
        /// reading JSON.
        /// </summary>
        [JsonIgnore]
        public int MemberID { get; set; }

        public DateTime? CreatedDate { get; set; }

        [JsonIgnore]
        public int? CreatedBy { get; set; }
    }
}
