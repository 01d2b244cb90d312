/*
 * Document shape for the Artikel collection; Id, MemberID and the audit fields come from
 * BaseEntity.
 */
using System.Collections.Generic;

namespace TELVILIO.Mongo.Entities
{
    public class Artikel : BaseEntity
    {
        public string Judul { get; set; }
        public string Isi { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageMobile { get; set; }
        public string Penulis { get; set; }
        /// <summary>
        /// Stored as an array of strings inside the document.
        /// </summary>
        public List<string> Tags { get; set; }
    }
}
