/*
 * One ranking row that ties a rank and score to an attempt, student, user, exam schedule and
 * member.
 */
namespace TELVILIO.Manager.Models
{
    public class ViewRanking
    {
        public int Ranking { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int SiswaID { get; set; }
        public int UserID { get; set; }
        public int JadwalUjianID { get; set; }
        public int MemberID { get; set; }
        public double Skor { get; set; }
    }
}
