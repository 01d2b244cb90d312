/*
 * Entity for the EbookFiles set that describes one file of an Ebook through its Nama, UniqueID,
 * FilePath and WebPath strings and an int Type. The key is a long, and the non-nullable EbookID
 * ties each row to the Ebook navigation property.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class EbookFile
    {
        public long EbookFileID { get; set; }
        public int EbookID { get; set; }
        public int Type { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Ebook Ebook { get; set; }
    }
}
