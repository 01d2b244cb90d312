namespace TELVILIO.Addon.Global.Dtos
{
    using Enum;
    using TELVILIO.Manager.Models;

    public class PaketProgramBeliBuktiUpdDTO : PaketProgramBeliBuktiDTO
    {
        /// <summary>
        /// Nullable, so leaving it out keeps null instead of false.
        /// </summary>
        public bool? IsMidtrans { get; set; }
    }
}
