/*
 * Flat entity for the JadwalUjianPassings set with no navigation properties. It repeats
 * JadwalUjianID, SiswaID and JadwalUjianAbsensiID beside PassingID and PassingDetailID as plain
 * ints, so related rows are found by id. The member column is spelled MemberId here.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalUjianPassing
    {
        public int ID { get; set; }
        public int MemberId { get; set; }
        public int JadwalUjianID { get; set; }
        public int SiswaID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int PassingID { get; set; }
        public int PassingDetailID { get; set; }
        public double Nilai { get; set; }
        public Nullable<double> NilaiPassing { get; set; }
        public Nullable<int> Ranking { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
    }
}
