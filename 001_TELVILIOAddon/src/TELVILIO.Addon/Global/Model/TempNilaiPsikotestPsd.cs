/*
 * Flat row of one student's test results for one JadwalUjianID. It names who took the test
 * (student, user, branch, member, attendance) and holds many nullable scores, an integer IQ and
 * two text fields. It has no key attribute, does not extend BaseDTO, and keeps its own CreatedBy
 * and CreatedDate.
 */
namespace TELVILIO.Addon.Global.Model
{
    using System;
    using TELVILIO.Common.Models;

    public class TempNilaiPsikotestPsd
    {
        public int SiswaID { get; set; }

        public int JadwalUjianID { get; set; }

        public int UserID { get; set; }

        public int CabangID { get; set; }

        public int MemberID { get; set; }

        /// <summary>
        /// Nullable while JadwalUjianID is not, so a row can exist without an attendance link.
        /// </summary>
        public int? JadwalUjianAbsensiID { get; set; }

        public string NamaSiswa { get; set; }

        public string Username { get; set; }

        public string AsalSekolah { get; set; }

        /// <summary>
        /// Every score from here through IndexPenalaran is double?, so a missing score stays null
        /// rather than 0, and any sum or average must skip or default it.
        /// </summary>
        public double? Visual { get; set; }

        public double? Audio { get; set; }

        public double? Kinestetik { get; set; }

        public double? Dominance { get; set; }

        public double? Influence { get; set; }

        public double? Steadiness { get; set; }

        public double? Conscientiousness { get; set; }

        public double? Extrovert { get; set; }

        public double? Introvert { get; set; }

        public double? Sensorik { get; set; }

        public double? Intuisif { get; set; }

        public double? Thinking { get; set; }

        public double? Feeling { get; set; }

        public double? Judging { get; set; }

        public double? Percelving { get; set; }

        public double? OtakKanan { get; set; }

        public double? OtakKiri { get; set; }

        public double? Marah { get; set; }

        public double? Cemas { get; set; }

        public double? MerasaBersalah { get; set; }

        public double? KepercayaanDiri { get; set; }

        public double? Penalaran { get; set; }

        public double? DayaTangkap { get; set; }

        public double? BerfikirLogis { get; set; }

        public double? AbstraksiBahasa { get; set; }

        public double? DayaIngat { get; set; }

        public double? PraktisBerhitung { get; set; }

        public double? TeoritisBerhitung { get; set; }

        public double? Sintesa { get; set; }

        public double? Analisa { get; set; }

        public double? DayaBangunRuang { get; set; }

        public double? Aesthetic { get; set; }

        public double? Medical { get; set; }

        public double? Practical { get; set; }

        public double? Outdoor { get; set; }

        public double? Scientific { get; set; }

        public double? Mecanical { get; set; }

        public double? Literary { get; set; }

        public double? SocialService { get; set; }

        public double? Clerical { get; set; }

        public double? PersonilContact { get; set; }

        public double? Computational { get; set; }

        public double? Musical { get; set; }

        /// <summary>
        /// The Skor and Index fields come in pairs for Kuantitatif, Verbal and Penalaran.
        /// </summary>
        public double? SkorKuantitatif { get; set; }

        public double? SkorVerbal { get; set; }

        public double? SkorPenalaran { get; set; }

        public double? IndexKuantitatif { get; set; }

        public double? IndexVerbal { get; set; }

        public double? IndexPenalaran { get; set; }

        /// <summary>
        /// Unlike the double scores, IQ is a nullable int and holds whole numbers only.
        /// </summary>
        public int? IQ { get; set; }

        public string SaranJurusan { get; set; }

        public string Rekomendasi { get; set; }

        /// <summary>
        /// Both audit fields are nullable, and nothing in this type fills them.
        /// </summary>
        public int? CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }
    }
}
