/*
 * Carries a package purchase through checkout and payment: package and buyer, price before and
 * after discount, promo, status, payment method, transaction order and token, gateway response
 * objects, expiry and content counts. UpdatePaketProgramBeliDTO adds snake_case JSON fields so a
 * body using status_code, order_id and expiry_time binds onto the same shape.
 * InjectPaketProgramBeliDTO is a small standalone request naming a class session, a package and a
 * tier.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;
    using System.Collections.Generic;
    using Enum;
    using TELVILIO.Addon.Global.Model;
    using TELVILIO.Common.Models;
    using TELVILIO.Manager.Models;
    using Newtonsoft.Json;

    public class PaketProgramBeliDTO : TELVILIO.Addon.Global.Model.BaseDTO
    {
        public int PaketProgramID { get; set; }

        public int PaketProgramBeliID { get; set; }

        public int? HargaAwal { get; set; }

        public int? Potongan { get; set; }

        public int Harga { get; set; }

        public int StatusID { get; set; }

        public int SiswaID { get; set; }

        public int Jenis { get; set; }

        public int? PromoID { get; set; }

        public string PromoKode { get; set; }

        /// <summary>
        /// Casts the stored int to GlobalJenisPaketProgramEnum on each read: 3 gives "Premium", and
        /// a number with no member, such as 9, gives "9".
        /// </summary>
        public string JenisName => ((GlobalJenisPaketProgramEnum) this.Jenis).ToString();

        public string Nama { get; set; }

        public int MetodeBayar { get; set; }

        public string OrderTransaction { get; set; }

        public string TokenTransaction { get; set; }

        public int StatusTransaction { get; set; }

        public MidtransResponseDto MidtransResponse { get; set; }

        public List<PaketProgramBeliEmail> Emails { get; set; }

        public DateTime? ExpiredTransaction { get; set; }

        public double? SisaMenitExpired { get; set; }

        public int TotalTryout { get; set; }
        public int TotalVideo { get; set; }
        public int TotalPertemuan { get; set; }

        public bool SkipEmailValidation { get; set; } = false;

        /// <summary>
        /// Computed on every read by passing StatusID to GlobalEnumHelper.GetNameTranslation; no
        /// name is stored.
        /// </summary>
        public string StatusName => GlobalEnumHelper.GetNameTranslation(this.StatusID);

        public int TryoutKuID { get; set; }

        public string QrContent { get; set; } = null;

        public MandiriQrisResponse MandiriQrisData { get; set; } = null;
    }

    public class UpdatePaketProgramBeliDTO : PaketProgramBeliDTO
    {
        /// <summary>
        /// Newtonsoft maps this to the JSON key status_code, so incoming JSON with that key fills
        /// StatusCode.
        /// </summary>
        [JsonProperty(PropertyName = "status_code")]
        public int StatusCode { get; set; }

        [JsonProperty(PropertyName = "order_id")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "expiry_time")]
        public DateTime? ExpiryTime { get; set; }
    }

    public class InjectPaketProgramBeliDTO
    {
        public int KelasSesiID { get; set; }
        public int PaketProgramID { get; set; }
        public int Jenis { get; set; }
    }
}
