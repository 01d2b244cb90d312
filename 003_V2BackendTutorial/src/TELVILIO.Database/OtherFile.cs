/*
 * Holds one OtherFile record keyed by a long OtherFileID, with required int Type and FileType and
 * string Nama, UniqueID, FilePath, WebPath and TargetUrl.
 */
using System;

namespace TELVILIO.Database
{
    public partial class OtherFile
    {
        /// <summary>
        /// The key is long rather than int, unlike the other records in this document, so it can
        /// exceed 2,147,483,647.
        /// </summary>
        public long OtherFileID { get; set; }
        public int Type { get; set; }
        public int FileType { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }
        public string TargetUrl { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
