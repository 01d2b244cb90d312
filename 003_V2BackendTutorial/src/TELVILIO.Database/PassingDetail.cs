/*
 * Holds one PassingDetail record, a child of Passing reached through the required PassingID and
 * virtual Passing property, with text fields and a set of nullable double values.
 */
using System;

namespace TELVILIO.Database
{
    public partial class PassingDetail
    {
        public int PassingDetailID { get; set; }
        public int PassingID { get; set; }
        public string Fakultas { get; set; }
        public string Jurusan { get; set; }
        public Nullable<int> Type { get; set; }
        /// <summary>
        /// PassingGrade is the only non-nullable double, so an unset row reads 0.0 instead of null;
        /// every other non-ID number here may be null.
        /// </summary>
        public double PassingGrade { get; set; }
        /// <summary>
        /// BiayaKuliah1 through BiayaKuliah5 are five separate nullable properties, so each must be
        /// checked for null on its own.
        /// </summary>
        public Nullable<double> BiayaKuliah1 { get; set; }
        public Nullable<double> BiayaKuliah2 { get; set; }
        public Nullable<double> BiayaKuliah3 { get; set; }
        public Nullable<double> BiayaKuliah4 { get; set; }
        public Nullable<double> BiayaKuliah5 { get; set; }
        public Nullable<double> BiayaHidup { get; set; }
        public Nullable<double> UangMasukMandiri { get; set; }
        public Nullable<double> UangSemesterMandiri { get; set; }
        public string Kota { get; set; }
        public string SumberData { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public string Kategori { get; set; }
        public virtual Passing Passing { get; set; }
    }
}
