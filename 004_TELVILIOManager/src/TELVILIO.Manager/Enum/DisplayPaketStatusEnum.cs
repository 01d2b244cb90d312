using System;

namespace TELVILIO.Manager.Enum
{
    // status untuk yang di tampilkan didepan, paket nya sendiri sudah di hapus in active del di tabel paket nya
    public enum DisplayPaketStatusEnum : int
    {
        /// <summary>
        /// Values start at 1, so default(DisplayPaketStatusEnum), which is 0, matches no status.
        /// </summary>
        Draft = 1,
        Publish = 2,
        Cancel = 3,
    }
}
