/*
 * Holds one Pesan record with lower-case fields: int key id_pesan, strings pengirim and penerima,
 * a non-nullable tgl DateTime, judul, isi and nullable MemberID.
 */
using System;

namespace TELVILIO.Database
{
    public partial class Pesan
    {
        public int id_pesan { get; set; }
        public string pengirim { get; set; }
        public string penerima { get; set; }
        public System.DateTime tgl { get; set; }
        public string judul { get; set; }
        public string isi { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
