/*
 * Data shapes for a UTBK certificate result: one SiswaDTO student, a TotalTO count, per-subject
 * lists of nullable UTBK scores, and a list of nullable averages. Passing-grade entries name a
 * university and major with notes, and nested lists hold recommendations. The classes only hold
 * data and do no computation.
 */
using TELVILIO.Manager.Models;
using System.Collections.Generic;

namespace TELVILIO.Addon.Global.Model
{
    public class SertifikatUTBKResult
    {
        public SiswaDTO Siswa { get; set; }
        public int TotalTO { get; set; }
        public List<SertifikatUTBKDetail> Detail { get; set; }
        public List<double?> Average { get; set; }
        public List<SertifikatUTBKPassing> Passing { get; set; }
        public List<List<SertifikatUTBKPassing>> PassingRekomendasi { get; set; }
    }

    public class SertifikatUTBKDetail
    {
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public List<double?> NilaiUTBK { get; set; }
    }

    public class SertifikatUTBKPassing
    {
        public int PassingDetailID { get; set; }
        public string NamaUniversitas { get; set; }
        public string NamaJurusan { get; set; }
        public double Passing { get; set; }
        public List<string> Keterangan { get; set; }
    }
}
