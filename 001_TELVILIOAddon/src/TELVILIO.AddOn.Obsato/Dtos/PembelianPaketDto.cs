/*
 * Extends PaketProgramBeliBuktiDTO with the package ID, an optional payment method, e-mail and
 * phone, a list of image URLs and a list of PaketProgramDetailView rows for JadwalTryouts.
 */
using System.Collections.Generic;
using TELVILIO.Addon.Obsato.Model;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class PembelianPaketDto : PaketProgramBeliBuktiDTO
    {
        public int PaketProgramID { get; set; }
        public int? MetodeBayar { get; set; }
        public string Email { get; set; }
        public string Telepon { get; set; }
        public List<string> UrlImages { get; set; }
        public List<PaketProgramDetailView> JadwalTryouts { get; set; }
    }
}
