/*
 * Defines the Artikel shapes: a full record with audit fields, an update body, a list request that
 * extends ApiRequestList with extra filters, and trimmed public and paged views. Nothing here
 * computes values. Each type only narrows which fields travel as JSON: the public view leaves out
 * status and audit fields, and the paged view leaves out Isi.
 */
using TELVILIO.Common.Models;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class ArtikelDTO
    {
        /// <summary>
        /// Id is a string in every Artikel shape that has one, unlike the int ids of the types
        /// built on BaseDTO.
        /// </summary>
        public string Id { get; set; }
        public string Judul { get; set; }
        public string Isi { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageMobile { get; set; }
        public string Penulis { get; set; }
        public int? MemberID { get; set; }
        /// <summary>
        /// These audit fields carry no JsonIgnore, so unlike those in BaseDTO they are read from
        /// and written to JSON.
        /// </summary>
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public List<string> Tags { get; set; }
    }

    /// <summary>
    /// The update body has no display names and no audit fields, so a bound body sets only the
    /// values listed here.
    /// </summary>
    public class ArtikelUpdDTO
    {
        public string Id { get; set; }
        public string Judul { get; set; }
        public string Isi { get; set; }
        public int JenisId { get; set; }
        public int StatusId { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageMobile { get; set; }
        public string Penulis { get; set; }
        public List<string> Tags { get; set; }
    }

    public class ArtikelRequest : ApiRequestList
    {
        /// <summary>
        /// JenisId is nullable, so leaving it out keeps it null rather than 0.
        /// </summary>
        public int? JenisId { get; set; }
        public string Unique { get; set; }
        public string Penulis { get; set; }
        public string ExcludeId { get; set; }
    }

    public class ArtikelPublicDTO
    {
        public string Id { get; set; }
        public string Judul { get; set; }
        public string JenisName { get; set; }
        public string Isi { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageMobile { get; set; }
        public string Penulis { get; set; }
        public DateTime? CreatedDate { get; set; }
        public List<string> Tags { get; set; }
    }

    public class ArtikelPagedDTO
    {
        public string Id { get; set; }
        public string Judul { get; set; }
        public int JenisId { get; set; }
        public string JenisName { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public string UrlImage { get; set; }
        public string UrlImageMobile { get; set; }
        public string Penulis { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public List<string> Tags { get; set; }
    }

}
