namespace TELVILIO.API.Configs
{
    // status PaketProgramBeli (GlobalDataStatusEnum): 1 = menunggu pembayaran, 3 = sudah dibayar
    public enum StatusTransaksiEnum : int
    {
        /// <summary>
        /// Values must match the stored StatusID. Status 2 has no member here.
        /// </summary>
        Dibuat = 1,
        Sukses = 3
    }
}
