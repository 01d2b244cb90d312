/*
 * Lighter Siswa shape that leaves out the parent, choice and Jadwal fields of SiswaDTO. It comes
 * with two small types: SiswaImportRequest, which groups CabangID, KelasSesiID, Password and
 * KodeUpload, and SiswaWithPassingDTO, which pairs a SiswaID and Nama with a list of
 * NilaiDetailPassingDto entries.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class SiswaPageDTO:BaseDTO
    {
        public int SiswaID { get; set; }
        public int UserID { get; set; }
        public int CabangID { get; set; }
        public int KelasSesiID { get; set; }
        public int ProgramID { get; set; }
        public int? TahunAjaranID { get; set; }
        public DateTime? TanggalDaftar { get; set; }
        public string NIS { get; set; }
        public string Nama { get; set; }
        public string Kelamin { get; set; }
        public string Alamat { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string Kota { get; set; }
        public string TempatLahir { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public int? PengajarID { get; set; }
        public string UrlFoto { get; set; }
        public int? StatusID { get; set; }
        public string NamaCabang { get; set; }
        public string NamaPengajar { get; set; }
        public string NamaKelasSesi { get; set; }
        public string NamaTahunAjaran { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Repeats the SiswaDTO and PengajarDTO status mapping: 1, 2 and 3 give Active, Not Active
        /// and Deleted, and anything else gives None. The copies are separate, so keeping labels
        /// consistent means changing every one.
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
        public string Prefix { get; set; }
        public string PendidikanTerakhir { get; set; }

    }

    public class SiswaImportRequest
    {
        public int CabangID { get; set; }
        public int KelasSesiID { get; set; }
        /// <summary>
        /// Password is held as a plain string alongside the target CabangID and KelasSesiID.
        /// </summary>
        public string Password { get; set; }
        public string KodeUpload { get; set; }
    }

    /// <summary>
    /// Passing has no initializer and stays null until set.
    /// </summary>
    public class SiswaWithPassingDTO
    {
        public int SiswaID { get; set; }
        public string Nama { get; set; }
        public List<NilaiDetailPassingDto> Passing { get; set; }
    }
}
