/*
 * Carries a Pengajar's identity, contact and education fields, the linked NamaCabang and UserName,
 * and a DataPengajarPelajaran list with no initializer. StatusName is computed from StatusID on
 * each read.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class PengajarDTO : BaseDTO
    {

        public string Kode { get; set; }
        public int PengajarID { get; set; }
        public int CabangID { get; set; }
        public int UserID { get; set; }
        public string NIP { get; set; }
        public string Nama { get; set; }
        public string TempatLahir { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public string Alamat { get; set; }
        public string Kelamin { get; set; }
        public string Kota { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string UrlFoto { get; set; }
        public string NomorKTP { get; set; }
        /// <summary>
        /// Non-nullable, so an unset StatusID is 0 and StatusName reports "None".
        /// </summary>
        public int StatusID { get; set; }
        public string PendidikanTerakhir { get; set; }
        public string GelarTerakhir { get; set; }
        public string NamaCabang { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Maps StatusID 1, 2 and 3 to "Active", "Not Active" and "Deleted", the same numbers
        /// DataStatusEnum uses; any other value, including 0, gives "None".
        /// </summary>
        public string StatusName
        {
            get
            {
                string result = "None";

                if (StatusID == 1)
                {
                    result = "Active";
                }
                else if (StatusID == 2)
                {
                    result = "Not Active";
                }
                else if (StatusID == 3)
                {
                    result = "Deleted";
                }

                return result;
            }
        }
        public string RuangOnlineID { get; set; }

        public List<PengajarPelajaranDto> DataPengajarPelajaran { get; set; }
    }
}
