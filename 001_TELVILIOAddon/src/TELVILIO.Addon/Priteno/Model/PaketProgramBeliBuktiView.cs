/*
 * Adds six plain properties to PaketProgramBeliBukti, so one object carries every base field plus
 * names, Harga and status values.
 */
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Priteno.Model
{
    public class PaketProgramBeliBuktiView:PaketProgramBeliBukti
    {
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }
}
