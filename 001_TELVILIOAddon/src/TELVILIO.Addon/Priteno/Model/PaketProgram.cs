/*
 * Priteno's package data shapes: a shared audit base, the stored package and purchase rows keyed
 * for Dapper, view types that add computed enum names and detail lists, an update shape, and chart
 * DTOs whose lists are index-aligned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Priteno.Model
{
    public class BaseDTO {
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        /// <summary>
        /// Newtonsoft skips CreatedBy and UpdatedBy in both directions, so JSON can neither show
        /// nor set them; the two dates still serialize.
        /// </summary>
        [JsonIgnore]
        public int? CreatedBy { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }

    /// <summary>
    /// Each list holds one entry per charted session, at the same index across all four lists;
    /// GetGrafikTryout fills them.
    /// </summary>
    public class GrafikTryoutDto
    {
        public List<String> NamaPaket { get; set; }
        public List<int> JumlahTryout { get; set; }
        public List<int> NilaiTryout { get; set; }
        public List<int> NilaiRataRata { get; set; }
    }

    public class GrafikDetailTryoutDto
    {
        public List<String> NamaPaket { get; set; }
        public List<int> JumlahTryout { get; set; }
        public List<int> NilaiTryout { get; set; }
        public List<int> NilaiRataRata { get; set; }
    }

    public class PaketProgram : BaseDTO
    {

        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public int KategoriPassingID { get; set; }
        public int Harga { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }
    }

    public class PaketProgramView : PaketProgram
    {
        public DateTime? TanggalSelesai { get; set; }
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
        /// <summary>
        /// An int with no named enum member converts to its digits, e.g. Jenis 99 gives "99".
        /// </summary>
        public string JenisName => ((TELVILIO.Addon.Priteno.Enum.PritenoJenisPaketProgramEnum)Jenis).ToString();
        /// <summary>
        /// A null StatusID yields null rather than a name.
        /// </summary>
        public string StatusName => ((TELVILIO.Addon.Priteno.Enum.PritenoStatusPaketEnum?)StatusID)?.ToString();
    }


    public class PaketProgramUpdate : PaketProgram
    {
        /// <summary>
        /// UpdatePaketProgramAsync copies only the package columns; this list is not written there.
        /// </summary>
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
    }

    public class PaketProgramBeli
    {
        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramID { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
    }

    public class PaketProgramBeliView : PaketProgramBeli
    {
        public String Nama { get; set; }
        public int Jenis { get; set; }
        public string JenisName => ((TELVILIO.Addon.Priteno.Enum.PritenoJenisPaketProgramEnum)Jenis).ToString();
    }
}
