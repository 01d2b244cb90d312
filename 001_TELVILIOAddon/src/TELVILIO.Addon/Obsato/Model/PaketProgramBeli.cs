/*
 * Purchase record for a student and package, a view that adds the package name, and a
 * payment-proof record holding up to three image URLs, with its own view.
 */
using DC = Dapper.Contrib.Extensions;
using TELVILIO.Addon.Obsato.Enum;
using System;

namespace TELVILIO.Addon.Obsato.Model
{
    public class PaketProgramBeli : BaseDTO
    {
        [DC.Key]
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramID { get; set; }
        /// <summary>
        /// BeliManager sets HargaAwal equal to Harga and Potongan to 0, and leaves PromoID and
        /// PromoKode unset.
        /// </summary>
        public int? HargaAwal { get; set; }
        public int? Potongan { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
        public int? PromoID { get; set; }
        public string PromoKode { get; set; }

        public string OrderTransaction { get; set; }
        public string TokenTransaction { get; set; }
        public int StatusTransaction { get; set; }
        public int MetodeBayar { get; set; }
        public int Jenis { get; set; }
    }

    public class PaketProgramBeliView : PaketProgramBeli
    {
        public string Nama { get; set; }
        /// <summary>
        /// The new modifier hides the inherited Jenis with separate storage. A value set through a
        /// PaketProgramBeli reference is not seen by JenisName, which reads this property.
        /// </summary>
        public new int Jenis { get; set; }
        public string JenisName { get { return ((ObsatoJenisPaketProgramEnum)Jenis).ToString(); } }
    }

    public class PaketProgramBeliBukti : BaseDTO
    {
        [DC.Key]
        public int PaketProgramBeliBuktiID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string AtasNama { get; set; }
        public string UrlImage1 { get; set; }
        public string UrlImage2 { get; set; }
        public string UrlImage3 { get; set; }
    }

    public class PaketProgramBeliBuktiView : PaketProgramBeliBukti
    {
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        /// <summary>
        /// Harga and StatusID are not members of PaketProgramBeliBukti; this view adds them.
        /// </summary>
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }
}
