/*
 * Passing record for a university, with cost fields and a DataPassingDetail list that has no
 * initializer and may be null.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class PassingDTO:BaseDTO
    {
        public int PassingID { get; set; }
        public string NamaUniversitas { get; set; }
        public int? Type { get; set; }
        /// <summary>
        /// A null Type is read as 0, so TypeName becomes the PassingGradeEnum name for 0, or "0" if
        /// no member has that value.
        /// </summary>
        public string TypeName { get { return ((TELVILIO.Manager.Enum.PassingGradeEnum)Type.GetValueOrDefault()).ToString(); } }
        public string Akreditasi { get; set; }
        public double? BiayaKost { get; set; }
        public double? BiayaHidup { get; set; }
        public double? UangMasuk { get; set; }
        public string Kota { get; set; }
        public string SumberData { get; set; }
        public int? StatusID { get; set; }
        public List<PassingDetailDTO> DataPassingDetail { get; set; }
    }
}
