/*
 * Read row pairing a PaketID with a nullable double Durasi.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class vDurasiPerPelajaran
    {
        public int PaketID { get; set; }
        public Nullable<double> Durasi { get; set; }
    }
}
