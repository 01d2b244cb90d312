/*
 * Testimoni row: Nama, Jurusan and Universitas, the Pesan text, an image URL and an optional Seq
 * number, plus audit fields and MemberID. It has no navigation properties.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class Testimoni
    {
        public int TestimoniID { get; set; }
        public string Nama { get; set; }
        public string Jurusan { get; set; }
        public string Universitas { get; set; }
        public string Pesan { get; set; }
        public string UrlImage { get; set; }
        public Nullable<int> Seq { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
