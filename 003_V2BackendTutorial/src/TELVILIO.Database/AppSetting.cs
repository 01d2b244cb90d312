/*
 * Key-value entity for the AppSettings set that pairs a Kode with its string Value and a
 * Keterangan.
 */
namespace TELVILIO.Database
{
    public partial class AppSetting
    {
        public int Id { get; set; }
        public string Kode { get; set; }
        public string Value { get; set; }
        public string Keterangan { get; set; }
    }
}
