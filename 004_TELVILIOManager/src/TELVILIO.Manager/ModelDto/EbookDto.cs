/*
 * Ebook records come in several shapes. EbookDTO holds the editable fields. EbookViewDTO extends
 * it with joined display names, file and cover paths and audit values for reading. EbookCreateDTO
 * extends it with audit fields that JSON cannot carry. EbookUpdDTO stands alone and repeats the
 * editable fields plus EbookID, leaving out MemberID. PelajaranEbookDTO groups view records under
 * one subject, so one subject id, code and name head a list of that subject's ebooks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class EbookDTO
    {
        public int PelajaranID { get; set; }
        public int KelasID { get; set; }
        public string Judul { get; set; }
        public string Deskripsi { get; set; }
        public string Url { get; set; }
        public int? TahunAjaranID { get; set; }
        public int? MemberID { get; set; }
        public int? KelasSesiID { get; set; }
    }

    public class EbookViewDTO : EbookDTO
    {
        public int EbookID { get; set; }
        public string NamaKelas { get; set; }
        public string NamaPelajaran { get; set; }
        public string KodePelajaran { get; set; }
        public string NamaTahunAjaran { get; set; }
        public string NamaCover { get; set; }
        public string WebPathCover { get; set; }
        public string WebPathFile { get; set; }
        public string NamaFile { get; set; }
        public int? Semester { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public string NamaKelasSesi { get; set; }
    }

    public class EbookCreateDTO : EbookDTO
    {
        /// <summary>
        /// JsonIgnore makes Newtonsoft skip these fields both ways, so a JSON request body cannot
        /// set CreatedDate or CreatedBy. Code has to assign them after the body is read.
        /// </summary>
        [JsonIgnore]
        public DateTime? CreatedDate { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
    }

    /// <summary>
    /// This class does not inherit EbookDTO, so fields added to EbookDTO do not appear here.
    /// MemberID cannot be sent with an update.
    /// </summary>
    public class EbookUpdDTO
    {
        public int EbookID { get; set; }
        public int PelajaranID { get; set; }
        public int KelasID { get; set; }
        public string Judul { get; set; }
        public string Deskripsi { get; set; }
        public string Url { get; set; }
        public int? TahunAjaranID { get; set; }
        public int? KelasSesiID { get; set; }
        /// <summary>
        /// As with the create shape, the update audit fields are ignored in JSON and are filled
        /// only by code.
        /// </summary>
        [JsonIgnore]
        public DateTime? UpdatedDate { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }

    public class PelajaranEbookDTO
    {
        public int PelajaranID { get; set; }
        public string PelajaranKode { get; set; }
        public string PelajaranNama { get; set; }
        /// <summary>
        /// DataEbook has no initializer, so it stays null until a list is assigned.
        /// </summary>
        public List<EbookViewDTO> DataEbook { get; set; }
    }
}
