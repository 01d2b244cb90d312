/*
 * Row of one payment-proof upload for a purchase (PaketProgramBeliID), with up to three image URLs
 * and the key Dapper.Contrib uses.
 */
namespace TELVILIO.Addon.Demo.Model
{
    public class PaketProgramBeliBukti : BaseDTO
    {
        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramBeliBuktiID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string UrlImage1 { get; set; }
        public string UrlImage2 { get; set; }
        public string UrlImage3 { get; set; }
    }
}
