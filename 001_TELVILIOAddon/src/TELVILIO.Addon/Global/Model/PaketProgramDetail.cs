/*
 * Links a package to a JadwalUjianID, with order, description, per-tier flags, alias, tag and
 * group fields. PaketProgramDetailView adds read-side data such as dates, upgrade values, tags,
 * materials and attendance IDs. PaketProgramDetailUpdate adds the tag IDs and materials that are
 * saved with the row.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper;
    using System;
    using System.Collections.Generic;

    public class PaketProgramDetail : BaseDTO
    {
        public PaketProgramDetail()
        {
        }

        [Key]
        public int PaketProgramDetailID { get; set; }

        public int PaketProgramID { get; set; }

        public int JadwalUjianID { get; set; }

        public int Seq { get; set; }

        public string Deskripsi { get; set; }

        /// <summary>
        /// These tier flags are nullable, while the video and stream rows use plain bools, so null
        /// is a third state here.
        /// </summary>
        public bool? IniGratis { get; set; }

        public bool? IniReguler { get; set; }

        public bool? IniPremium { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// The row stores a single nullable TagID, while the view and update forms carry a TagIDs
        /// list.
        /// </summary>
        public int? TagID { get; set; }

        public string GrupAngkatan { get; set; }

        public string GrupBelajar { get; set; }

        public string UrlThumbnail { get; set; }
    }

    public class PaketProgramDetailView : PaketProgramDetail
    {
        public int? UpgradeReguler { get; set; }

        public int? UpgradePremium { get; set; }

        public string PaketNama { get; set; }

        /// <summary>
        /// Non-nullable, so an unfilled date reads as DateTime.MinValue.
        /// </summary>
        public DateTime TanggalMulai { get; set; }

        public DateTime TanggalSelesai { get; set; }

        public String TagMapping { get; set; }

        public List<TagView> Tags { get; set; }

        public List<int> TagIDs { get; set; }

        public List<PaketProgramDetailMateri> DataMateri { get; set; }

        public int? AbsensiID { get; set; }

        public int? AbsensiStatusID { get; set; }
    }

    public class PaketProgramDetailUpdate : PaketProgramDetail
    {
        public List<int> TagIDs { get; set; }

        public List<PaketProgramDetailMateri> DataMateri { get; set; }
    }
}
