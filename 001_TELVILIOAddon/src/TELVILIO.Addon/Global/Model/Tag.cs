/*
 * Tags form a tree through ParentTagID and can point to a JadwalUjianID. TagView adds parent name
 * and mapping, its own mapping, schedule and attendance data, and a Children list for nesting.
 * TagCreate and TagUpdate each wrap one Tag.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Manager.Models;
    using System.Collections.Generic;

    public class Tag : BaseDTO
    {
        public Tag()
        {
        }

        [Key]
        public int TagID { get; set; }

        /// <summary>
        /// Nullable, so a tag can have no parent.
        /// </summary>
        public int? ParentTagID { get; set; }

        public string Kode { get; set; }

        public string Nama { get; set; }

        public bool? IsLastTag { get; set; }

        public int? JadwalUjianID { get; set; }
    }

    public class TagView : Tag
    {
        public string ParentTagNama { get; set; }

        public string ParentTagMapping { get; set; }

        public string Mapping { get; set; }

        public string JadwalUjianNama { get; set; }

        public JadwalUjianDTO JadwalUjian { get; set; }

        public JadwalUjianAbsensiDTO Absensi { get; set; }

        public List<TagView> Children { get; set; }
    }

    public class TagUpdate
    {
        public Tag Tag { get; set; }
    }

    public class TagCreate
    {
        public Tag Tag { get; set; }
    }
}
