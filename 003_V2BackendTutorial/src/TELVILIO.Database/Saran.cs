/*
 * Holds one Saran record with lower-case fields; id_cabang is a string, not an int.
 */
using System;

namespace TELVILIO.Database
{
    public partial class Saran
    {
        public int id_saran { get; set; }
        public string judul { get; set; }
        public string saran1 { get; set; }
        public string id_cabang { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
