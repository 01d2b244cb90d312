namespace TELVILIO.Manager
{
    public static class ExtensionManager
    {
        /// <summary>
        /// Jawaban esai yang dikembalikan ke siswa; disimpan di kantong apa adanya (teks atau daftar jawaban)
        /// </summary>
        public static string GetAllSoalJawabanMedias(string jawabanEsai)
        {
            return jawabanEsai ?? string.Empty;
        }
    }
}
