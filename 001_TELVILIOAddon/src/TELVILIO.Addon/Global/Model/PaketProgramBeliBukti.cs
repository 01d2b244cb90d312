/*
 * Stores payment proof for one purchase, linked by PaketProgramBeliID, with the AtasNama name and
 * up to three image URLs.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;

    public class PaketProgramBeliBukti : BaseDTO
    {
        public PaketProgramBeliBukti()
        {
        }

        [Key]
        public int PaketProgramBeliBuktiID { get; set; }

        public int PaketProgramBeliID { get; set; }

        public string AtasNama { get; set; }

        public string UrlImage1 { get; set; }

        public string UrlImage2 { get; set; }

        public string UrlImage3 { get; set; }
    }

    /// <summary>
    /// Unlike the other views here, StatusName and StatusStyle are plain strings set by the caller,
    /// not derived from StatusID.
    /// </summary>
    public class PaketProgramBeliBuktiView : PaketProgramBeliBukti
    {
        public string NamaSiswa { get; set; }

        public string NamaPaket { get; set; }

        public int Harga { get; set; }

        public int StatusID { get; set; }

        public string StatusName { get; set; }

        public string StatusStyle { get; set; }
    }
}
