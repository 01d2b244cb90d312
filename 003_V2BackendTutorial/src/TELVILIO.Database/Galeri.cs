/*
 * Entity for the Galeris set: a named group with a string Type that owns a collection of
 * GaleriFile rows. It has the same shape as the Ebook and EbookFile pair.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class Galeri
    {
        /// <summary>
        /// GaleriFiles starts empty rather than null, so callers can add files to a new Galeri
        /// directly.
        /// </summary>
        public Galeri()
        {
            this.GaleriFiles = new HashSet<GaleriFile>();
        }
    
        public int GaleriID { get; set; }
        public string Type { get; set; }
        public string Nama { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<GaleriFile> GaleriFiles { get; set; }
    }
}
