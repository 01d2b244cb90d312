namespace TELVILIO.Common.Models
{
    // satu baris laporan hitung cepat: skor siswa per operasi
    public class ExcelHitungCepatRow
    {
        public string Name { get; set; }
        public decimal? Penjumlahan { get; set; }
        public decimal? Pengurangan { get; set; }
        public decimal? Perkalian { get; set; }
        public decimal? Pembagian { get; set; }
    }
}
