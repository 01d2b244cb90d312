/*
 * Holds one Passing record with nullable double cost values, text fields such as NamaUniversitas
 * and Kota, and a PassingDetails collection the constructor starts empty. Each PassingDetail
 * points back through PassingID and its Passing property.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Passing
    {
        public Passing()
        {
            this.PassingDetails = new HashSet<PassingDetail>();
        }

        public int PassingID { get; set; }
        public string NamaUniversitas { get; set; }
        public Nullable<int> Type { get; set; }
        public string Akreditasi { get; set; }
        /// <summary>
        /// BiayaHidup, BiayaKost and UangMasuk are Nullable&lt;double&gt;, so a missing value is
        /// null rather than 0.
        /// </summary>
        public Nullable<double> BiayaHidup { get; set; }
        public Nullable<double> BiayaKost { get; set; }
        public Nullable<double> UangMasuk { get; set; }
        public string Kota { get; set; }
        public string SumberData { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<PassingDetail> PassingDetails { get; set; }
    }
}
