/*
 * Entity for the Ebooks set, linked to one Kela and one Pelajaran through the non-nullable KelasID
 * and PelajaranID, and owning a collection of EbookFile rows. Besides those file rows it stores a
 * single Url string. TahunAjaranID and KelasSesiID are nullable plain ids with no navigation
 * property.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class Ebook
    {
        /// <summary>
        /// EbookFiles starts as an empty HashSet, so files can be attached to a new Ebook before it
        /// is saved.
        /// </summary>
        public Ebook()
        {
            this.EbookFiles = new HashSet<EbookFile>();
        }
    
        public int EbookID { get; set; }
        public int PelajaranID { get; set; }
        public int KelasID { get; set; }
        public string Judul { get; set; }
        public string Deskripsi { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public string Url { get; set; }
        public Nullable<int> TahunAjaranID { get; set; }
        public Nullable<int> KelasSesiID { get; set; }
        public virtual Kela Kela { get; set; }
        public virtual ICollection<EbookFile> EbookFiles { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
    }
}
