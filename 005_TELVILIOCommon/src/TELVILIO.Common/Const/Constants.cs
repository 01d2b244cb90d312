namespace TELVILIO.Common.Const
{
    public static class Constants
    {
        /// <summary>
        /// Kode AppSetting: lama waktu kerja (menit) ujian Socratic / hitung cepat
        /// </summary>
        public const string JamKerjaSocratic = "JamKerjaSocratic";

        public enum Status : int
        {
            Aktif = 1,
            TidakAktif = 2
        }
    }
}
