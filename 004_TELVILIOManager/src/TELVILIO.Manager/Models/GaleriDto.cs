/*
 * Gallery records and their files, both on BaseDTO.
 */
using System.Collections.Generic;
using TELVILIO.Database;

namespace TELVILIO.Manager.Models
{
    public class GaleriFileDTO : BaseDTO
    {
        public long GaleriFileID { get; set; }
        public int GaleriID { get; set; }
        public string Nama { get; set; }
        public string UniqueID { get; set; }
        public string FilePath { get; set; }
        public string WebPath { get; set; }

    }

    /// <summary>
    /// GaleriFiles holds GaleriFile objects rather than GaleriFileDTO. Its elements have the shape
    /// of that other type, not the file DTO above. The Type field here is a string.
    /// </summary>
    public class GaleriDTO : BaseDTO
    {
        public int GaleriID { get; set; }
        public string Type { get; set; }
        public string Nama { get; set; }
        public List<GaleriFile> GaleriFiles { get; set; }
    }
}
