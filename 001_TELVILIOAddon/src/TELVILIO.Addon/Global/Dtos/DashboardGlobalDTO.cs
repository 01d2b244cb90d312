/*
 * Holds plain data shapes with no behaviour: dashboard totals, a name and value pair, and tryout
 * results per Pelajaran.
 */
using System.Collections.Generic;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Manager.Models;

namespace TELVILIO.Addon.Global.Dtos
{
    /// <summary>
    /// The Pendaftar counts are ints, while the two Pendapatan totals are long, so those sums can
    /// go past the int range. The two Rekap lists hold ViewDetailProgram rows.
    /// </summary>
    public class DashboardGlobalDTO
    {
        public int PendaftarSemua { get; set; }
        public int PendaftarBulanIni { get; set; }
        public int PendaftarHariIni { get; set; }
        public int PendaftarOnCheck { get; set; }
        public long PendapatanBulanIni { get; set; }
        public long PendapatanBulanLalu { get; set; }
        public List<ViewDetailProgram> RekapPaketBulanIni { get; set; }
        public List<ViewDetailProgram> RekapJenisBulanIni { get; set; }

        public int TotalSiswa { get; set; }
        public int TotalKeseluruhanSiswa { get; set; }
    }

    /// <summary>
    /// Pairs one text label with one int value.
    /// </summary>
    public class NameValueDto
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Extends BaseDTO with results for a PelajaranID within a JadwalUjian. It holds overall Benar,
    /// Salah and JumlahSoal, the same figures split into PG and Esai with Kosong counts, and
    /// nullable Passing, NilaiAkhir, Kosong and PersentaseBenar that may be absent.
    /// </summary>
    public class HasilTryoutDTO : TELVILIO.Manager.Models.BaseDTO
    {
        public int UserID { get; set; }
        public int SiswaID { get; set; }
        public int JadwalUjianID { get; set; }
        public int PaketPelajaranID { get; set; }
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public int Benar { get; set; }
        public int Salah { get; set; }
        public int JumlahSoal { get; set; }
        public double NilaiUTBK { get; set; }
        public double? Passing { get; set; }

        public int BenarPG { get; set; }
        public int SalahPG { get; set; }
        public int KosongPG { get; set; }
        public int BenarEsai { get; set; }
        public int SalahEsai { get; set; }
        public int KosongEsai { get; set; }
        public int Jenis { get; set; }
        public double? NilaiAkhir { get; set; }

        public string NamaPaket { get; set; }
        public int? Kosong { get; set; }
        public double? PersentaseBenar { get; set; }
    }
}
