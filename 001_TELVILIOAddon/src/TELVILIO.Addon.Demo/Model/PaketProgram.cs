/*
 * Models for PaketProgram records, their detail rows and purchase (Beli) rows, marked with
 * Dapper.Contrib keys. The View and Update types extend PaketProgram. PaketProgramView turns the
 * integer Jenis, Tipe and StatusID fields into names by casting them to enums. PaketProgramDetail
 * links a PaketProgramID to a JadwalUjianID, and the View and Update types carry lists of these
 * details.
 */
using TELVILIO.Addon.Demo.Enum;
using System;
using System.Collections.Generic;

namespace TELVILIO.Addon.Demo.Model
{
    public class PaketProgram : BaseDTO
    {
        /// <summary>
        /// In Dapper.Contrib, Key marks a database-generated id: Insert leaves it out, and Update
        /// and Delete match rows on it.
        /// </summary>
        [Dapper.Contrib.Extensions.KeyAttribute]
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public int Tipe { get; set; }
        public int Harga { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }
    }
    
    public class PaketProgramView : PaketProgram
    {

        public DateTime? TanggalSelesai {get;set;}
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
        /// <summary>
        /// Casting an int to an enum never throws. A value with no matching member prints as its
        /// digits, so 99 becomes "99" if no member has that value.
        /// </summary>
        public string JenisName { get { return ((DemoJenisPaketProgramEnum)this.Jenis).ToString(); } }

        public string TipeName { get { return ((DemoTipePaketProgramEnum)this.Tipe).ToString(); } }

        /// <summary>
        /// A null StatusID gives null instead of a name. Otherwise this uses the same
        /// cast-and-ToString approach as JenisName.
        /// </summary>
        public string StatusName { get { return this.StatusID.HasValue ? ((DemoStatusPaketEnum)this.StatusID.Value).ToString() : null; } }

        /// <summary>
        /// These settable names are separate from the computed JenisName, TipeName and StatusName
        /// above. Nothing in this class fills them.
        /// </summary>
        public string NamaStatus { get; set; }
        public string NamaJenis { get; set; }
        public string NamaTipe { get; set; }
    }
    
    public class PaketProgramUpdate : PaketProgram
    {
         public List<PaketProgramDetail> DataPaketProgramDetail {get;set;} 
    }

    public class PaketProgramBeli
    {
        /// <summary>
        /// Key marks the purchase id that Dapper.Contrib generates on Insert and matches on Update
        /// and Delete.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramBeliID { get; set; }

        public int PaketProgramID { get; set; }
        
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
        public string OrderTransaction { get; set; }
        public string TokenTransaction { get; set; }
        public int StatusTransaction { get; set; }
    }

    public class PaketProgramBeliView : PaketProgramBeli
    {
        public string Nama {get;set;}
        public int Jenis {get;set;}
        public string JenisName { get { return ((DemoJenisPaketProgramEnum)this.Jenis).ToString(); } }
    }

    public class PaketProgramBeliBuktiView : PaketProgramBeliBukti
    { 
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }

    public class PaketProgramDetail : BaseDTO
    {
        /// <summary>
        /// Key marks the detail row id in the same way. PaketProgramID is not a key and only points
        /// back to the parent record.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramDetailID { get; set; }
        public int PaketProgramID { get; set; }
        public int JadwalUjianID { get; set; }
    }
}
