/*
 * Entity for the Kelas set that heads four collections: Ebook, KelasSesi, Video and
 * JadwalStreaming rows. Both Ebook and JadwalStreaming carry a required KelasID pointing back
 * here.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class Kela
    {
        /// <summary>
        /// Each collection starts as an empty HashSet, so a freshly constructed Kela exposes empty
        /// rather than null collections to code adding children.
        /// </summary>
        public Kela()
        {
            this.Ebooks = new HashSet<Ebook>();
            this.KelasSesis = new HashSet<KelasSesi>();
            this.Videos = new HashSet<Video>();
            this.JadwalStreamings = new HashSet<JadwalStreaming>();
        }
    
        public int KelasID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<Ebook> Ebooks { get; set; }
        public virtual ICollection<KelasSesi> KelasSesis { get; set; }
        public virtual ICollection<Video> Videos { get; set; }
        public virtual ICollection<JadwalStreaming> JadwalStreamings { get; set; }
    }
}
