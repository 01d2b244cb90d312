/*
 * One faculty and major row under a PassingID, with a passing grade, tuition and living costs,
 * city, data source, status, category and university name.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class PassingDetailDTO : BaseDTO
    {
        public int PassingDetailID { get; set; }
        public int PassingID { get; set; }
        public string Fakultas { get; set; }
        public string Jurusan { get; set; }
        public int? Type { get; set; }
        /// <summary>
        /// PassingGrade is a non-nullable double, so a missing value becomes 0.
        /// </summary>
        public double PassingGrade { get; set; }

        /// <summary>
        /// The five numbered tuition fields and the other cost fields are each nullable and
        /// independent, so any of them may be absent.
        /// </summary>
        public double? BiayaKuliah1 { get; set; }
        public double? BiayaKuliah2 { get; set; }
        public double? BiayaKuliah3 { get; set; }
        public double? BiayaKuliah4 { get; set; }
        public double? BiayaKuliah5 { get; set; }
        public double? BiayaHidup { get; set; }
        public double? UangMasukMandiri { get; set; }
        public double? UangSemesterMandiri { get; set; }
        public string Kota { get; set; }
        public string SumberData { get; set; }
        public int? StatusID { get; set; }
        public string Kategori{ get; set; }
        public string NamaUniversitas { get; set; }
    }
}
