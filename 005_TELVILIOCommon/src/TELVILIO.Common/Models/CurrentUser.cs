/*
 * Identity of the signed-in caller: MemberID is non-nullable and defaults to 0, while the user,
 * siswa, pengajar and cabang ids may be null.
 */
namespace TELVILIO.Common.Models
{
    public class CurrentUser
    {
        public int? UserID { get; set; }
        public int MemberID { get; set; }
        public int? SiswaID { get; set; }
        public int? PengajarID { get; set; }
        public int? CabangID { get; set; }
        public string UserName { get; set; }
        public string RoleCode { get; set; }
        public string UniqueCode { get; set; }
    }
}
