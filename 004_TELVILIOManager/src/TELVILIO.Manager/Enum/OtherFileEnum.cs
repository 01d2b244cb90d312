using System;

namespace TELVILIO.Manager.Enum
{
    //diisi nilai random jangan sampai overlap, harus saling bebas gk ada basis angka
    public enum OtherFileEnum : int
    {
        /// <summary>
        /// Values are spread out (25, 30, 40, 50). A new member needs a number not used here.
        /// </summary>
        BuktiTransfer = 25,
        ProfilPengajar = 30,
        ProfilSiswa = 40,
        BuktiGratisDanTransfer = 50
    }
}
