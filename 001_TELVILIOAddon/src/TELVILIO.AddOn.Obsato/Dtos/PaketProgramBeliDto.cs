/*
 * Data shapes for tryout results and package purchases. A purchase row keeps the package, prices,
 * status, payment method, transaction identifiers and optional promo, and can carry a Midtrans
 * response; an update variant adds two fields bound from snake_case JSON, and separate shapes
 * describe injecting a package into a class session and a purchase's chosen university and major.
 */
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class HasilTryoutDTO : BaseDTO
    {
        public int UserID { get; set; }
        public int SiswaID { get; set; } 
        public int JadwalUjianID { get; set; } 
        public int PaketPelajaranID { get; set; } 
        public int PelajaranID { get; set; } 
        public string NamaPelajaran { get; set; } 
        public int Benar { get; set; } 
        public int Salah { get; set; } 
        public int JumlahSoal { get; set; } 
        public double NilaiUTBK { get; set; }
        /// <summary>
        /// Nullable, so a result can carry no passing value.
        /// </summary>
        public double? Passing { get; set; }
    }

    public class PaketProgramBeliDTO : TELVILIO.Addon.Obsato.Model.BaseDTO
    {
        public int PaketProgramID { get; set; }

        public int PaketProgramBeliID { get; set; }

        public int? HargaAwal { get; set; }
        public int? Potongan { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
        public int Jenis { get; set; }
        /// <summary>
        /// Computed on each read by casting Jenis to ObsatoJenisPaketProgramEnum; a number with no
        /// matching member prints as its digits.
        /// </summary>
        public string JenisName { get => ((ObsatoJenisPaketProgramEnum)Jenis).ToString(); }
        public string Nama { get; set; }
        public int MetodeBayar { get; set; }
        public string OrderTransaction { get; set; }
        public string TokenTransaction { get; set; }
        public int StatusTransaction { get; set; }

        public int? PromoID { get; set; }
        public string PromoKode { get; set; }

        public MidtransResponseDto MidtransResponse { get; set; }
    }

    public class UpdatePaketProgramBeliDTO: PaketProgramBeliDTO
    {
        /// <summary>
        /// Newtonsoft.Json binds these from the status_code and order_id keys, so incoming JSON
        /// with those names fills them.
        /// </summary>
        [JsonProperty("status_code")]
        public int StatusCode { get; set; }
        [JsonProperty("order_id")]
        public string OrderId { get; set; }
    }

    public class InjectPaketProgramBeliDTO
    {
        public int KelasSesiID { get; set; }
        public int PaketProgramID { get; set; }
        public int Jenis { get; set; }
    }

    public class PaketProgramBeliPassingDTO: BaseDTO
    {
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramDetailID { get; set; }
        public int PassingID { get; set; }
        public string NamaUniversitas { get; set; }
        public int PassingDetailID { get; set; }
        public string Jurusan { get; set; }
    }
}
