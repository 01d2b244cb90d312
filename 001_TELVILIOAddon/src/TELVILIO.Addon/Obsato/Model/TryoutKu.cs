/*
 * Records that a student holds a package; BeliManager creates one alongside each purchase. The
 * file also holds the passing choices linked to package details and a flat video listing.
 */
using DC = Dapper.Contrib.Extensions;
using TELVILIO.Addon.Obsato.Enum;

namespace TELVILIO.Addon.Obsato.Model
{
    public class TryoutKu : BaseDTO
    {
        [DC.Key]
        public int TryoutKuID { get; set; }

        public int SiswaID { get; set; }

        public int PaketProgramID { get; set; }

        public int Jenis { get; set; }

        /// <summary>
        /// BeliManager fills Tipe from the package and Harga with the price of the chosen tier, so
        /// a Gratis grant stores 0.
        /// </summary>
        public int? Tipe { get; set; }

        public int? Harga { get; set; }

        public int? StatusID { get; set; }
    }

    public class TryoutKuView : TryoutKu
    {
        public string JenisName { get { return ((ObsatoJenisPaketProgramEnum)Jenis).ToString(); } }
        public string TipeName { get { return Tipe.HasValue ? ((ObsatoTipePaketProgramEnum)Tipe.Value).ToString() : null; } }
        /// <summary>
        /// JenisName always renders because Jenis is non-nullable, while TipeName and StatusName
        /// return null when unset.
        /// </summary>
        public string StatusName { get { return StatusID.HasValue ? ((ObsatoDataStatusEnum)StatusID.Value).ToString() : null; } }
    }

    public class TryoutKuPassing : BaseDTO
    {
        [DC.Key]
        public int TryoutKuPassingID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramDetailID { get; set; }

        public int PassingID { get; set; }

        public int PassingDetailID { get; set; }
    }

    public class ViewVideoKu
    {
        /// <summary>
        /// The key is the video ID, not TryoutKuID.
        /// </summary>
        [Dapper.Key]
        public int PaketProgramVideoID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramID { get; set; }

        public string Nama { get; set; }

        public string Url { get; set; }


    }
}
