/*
 * Plain class of one PaketProgramID with its Nama and three int figures, Harga, JumlahPendaftar
 * and Total, none of which it computes.
 */
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System.Web;
using System.Net.Http;

namespace TELVILIO.Addon.Priteno.Model
{
    public class ViewDetailProgram
    {
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Harga { get; set; }
        public int JumlahPendaftar { get; set; }
        public int Total { get; set; }
    }
}
