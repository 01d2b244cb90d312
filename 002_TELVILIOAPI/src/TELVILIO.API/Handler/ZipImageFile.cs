namespace TELVILIO.API.Handler
{
    // satu file (gambar/audio) hasil ekstrak zip import soal
    public class ZipImageFile
    {
        public string RawName { get; set; }
        public string FullPath { get; set; }
        public string UniqueId { get; set; }
        /// <summary>
        /// Import skips files whose WebPath is still null or empty.
        /// </summary>
        public string WebPath { get; set; }
    }
}
