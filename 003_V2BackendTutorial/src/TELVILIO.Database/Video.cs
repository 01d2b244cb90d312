/*
 * Video row with a required PelajaranID and KelasID, a Judul, Deskripsi, cover URL and file URL,
 * audit fields and MemberID, and navigation to its Kela and Pelajaran.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class Video
    {
        public int VideoID { get; set; }
        public int PelajaranID { get; set; }
        public int KelasID { get; set; }
        public string Judul { get; set; }
        public string Deskripsi { get; set; }
        public string UrlCover { get; set; }
        public string UrlFile { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Kela Kela { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
    }
}
