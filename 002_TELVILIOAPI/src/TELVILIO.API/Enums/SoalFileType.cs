namespace TELVILIO.API.Enums
{
    // SoalFile.Type: file yang diunggah (gambar/audio soal)
    public enum SoalFileType : int
    {
        /// <summary>
        /// Stored as SoalFile.Type for each image taken from an uploaded zip.
        /// </summary>
        File = 1
    }
}
