using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace TELVILIO.Tests.Jobs
{
    /// <summary>A new student of member DEMO, its purchases, and what the stand-ins in stubs/Services received.</summary>
    public class Pembeli
    {
        /// <summary>
        /// The environment variable overrides the local default for the services that record
        /// payment requests.
        /// </summary>
        public static readonly string StandInUrl = Environment.GetEnvironmentVariable("TELVILIO_SERVICES_URL") ?? "http://127.0.0.1:8091";
        private static readonly HttpClient Client = new HttpClient();

        public readonly string UserName;
        public readonly string Nama;
        public readonly string Login;

        /// <summary>Created by the administrator (POST api/siswa); logs in with PasswordDefault of Web.config.</summary>
        public Pembeli()
        {
            UserName = Api.Unique("pb");
            Nama = Api.Unique("Siswa Bayar ");
            Login = UserName + "#DEMO";
            // Branch, class session and program are always 1. The unique user name keeps each
            // instance a separate student.
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName, Nama, Email = UserName + "@example.com", Telepon = "081234567890", CabangID = 1, KelasSesiID = 1, ProgramID = 1 });
            // The password must match the default the server gives new students, or every test
            // building a Pembeli fails here.
            Api.Login(Login, "telvilio123");
        }

        /// <summary>A new package (as administrator) bought regular by this student with the given MetodeBayar; its PaketProgramBeliID.</summary>
        public int Beli(int metodeBayar)
        {
            var nama = Api.Unique("Paket Bayar ");
            Api.Call(HttpMethod.Post, "/api/global/paket-program", new { Kode = "PB", Nama = nama, Tipe = 1, StatusID = 1, PaketReguler = true, HargaBaseReguler = 150000, HargaReguler = 150000 });
            // PageSize 1 with the unique name. Single() throws if the search finds nothing.
            int paketId = (int)Api.Call(HttpMethod.Post, "/api/global/master-paket-program", new { PageIndex = 1, PageSize = 1, Keyword = nama })["data"]["records"].Single()["paketProgramID"];
            // Jenis 2 at the regular price. The answer's id is what the payment and cart endpoints
            // take.
            return (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = metodeBayar }, Login)["data"]["paketProgramBeliID"];
        }

        /// <summary>The purchase as the student's cart shows it (status and the proof's AtasNama).</summary>
        public JToken Keranjang(int paketProgramBeliId)
        {
            return Api.Call(HttpMethod.Post, "/api/global/keranjang/" + paketProgramBeliId, null, Login)["data"];
        }

        public static JToken StandIn(HttpMethod method, string path)
        {
            // Blocks on .Result because the tests are synchronous. EnsureSuccessStatusCode throws
            // on a non-success answer before any parsing.
            var response = Client.SendAsync(new HttpRequestMessage(method, StandInUrl + path)).Result;
            return JToken.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        /// <summary>One value from the Global database, through the SQL Server stand-in as the program reads it.</summary>
        public static object Global(string sql, int paketProgramBeliId)
        {
            // Reads the database directly on the default SQL Server port, not through the API.
            using (var cn = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=TELVILIO_GLOBAL;User ID=sa;Password=telvilio;Encrypt=False"))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                // Only @id is bound, so the SQL passed in must use that parameter name.
                cmd.Parameters.AddWithValue("@id", paketProgramBeliId);
                // First column of the first row, or null when no row matches.
                return cmd.ExecuteScalar();
            }
        }
    }
}
