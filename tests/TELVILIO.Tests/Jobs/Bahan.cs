using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace TELVILIO.Tests.Jobs
{
    /// <summary>What the schedule, file and attendance tests build on: rows made through the API as an administrator does.</summary>
    public static class Bahan
    {
        /// <summary>A new student of member DEMO in class session 1 (academic year 1), logged in; its login name.</summary>
        public static string Siswa(out int siswaId)
        {
            // A unique user name lets the test run repeatedly against the same database.
            var username = Api.Unique("sw");
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa " + username, CabangID = 1, KelasSesiID = 1, ProgramID = 1, TahunAjaranID = 1 });
            // The login name carries the member suffix "#DEMO" and the default password. Callers
            // pass the returned name as the login for later calls.
            Api.Login(username + "#DEMO", "telvilio123");
            siswaId = (int)Api.Call(HttpMethod.Get, "/api/siswa/username/" + username)["data"]["siswaID"];
            return username + "#DEMO";
        }

        public static int Pelajaran()
        {
            var kode = Api.Unique("P");
            Api.Call(HttpMethod.Post, "/api/pelajaran", new { Kode = kode, Nama = "Pelajaran " + kode, StatusID = 1 });
            // The subject's ID is found by searching its unique code. Single fails if the search
            // returns anything other than exactly one record.
            return (int)Api.Call(HttpMethod.Post, "/api/pelajaran/get", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["pelajaranID"];
        }

        public static int Pengajar()
        {
            var username = Api.Unique("guru");
            Api.Call(HttpMethod.Post, "/api/pengajar", new { UserName = username, Nama = "Guru " + username, CabangID = 1 });
            // The teacher is found by user name in the same way, and exactly one record must
            // match.
            return (int)Api.Call(HttpMethod.Post, "/api/pengajar/get", new { PageIndex = 1, PageSize = 5, Keyword = username })["data"]["records"].Single()["pengajarID"];
        }

        /// <summary>An exam for class session 1 of branch 1: a package with one subject holding one question; its JadwalUjianID.</summary>
        public static int JadwalUjian(string namaPaket)
        {
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = namaPaket, DataPaketPelajaran = new[] { new { PelajaranID = Pelajaran(), Durasi = 30, TipeSkor = 1 } } })["data"];
            // The question goes into the package's first and only subject. Jawaban 2 points at
            // Pilihan2.
            Api.Call(HttpMethod.Post, "/api/soal", new { PaketPelajaranID = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"], Jenis = 1, Pertanyaan = "1 + 1 = ?", Pilihan1 = "1", Pilihan2 = "2", Jawaban = 2 });
            Api.Call(HttpMethod.Post, "/api/jadwalujian", new { CabangID = 1, KelasSesiID = 1, PaketID = (int)paket["paketID"], PengajarID = Pengajar(), Sesi = 1, Durasi = 60, Tanggal = System.DateTime.UtcNow, Jenis = 1 });
            // The exam is looked up by package name, so namaPaket must be unique or Single fails.
            return (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = namaPaket, Filters = new object[0] })["data"]["records"].Single()["jadwalUjianID"];
        }

        /// <summary>A small PNG drawn here.</summary>
        public static byte[] Gambar()
        {
            using (var bitmap = new Bitmap(12, 8))
            using (var ms = new MemoryStream())
            {
                // One solid colour fills the 12 × 8 bitmap. Served copies are later checked for
                // this same size.
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Posts one file as multipart/form-data (with the given form fields) as the seeded administrator.</summary>
        public static JToken Unggah(string path, string fileName, byte[] isi, string contentType, params string[] fields)
        {
            return Unggah(path, new[] { fileName }, isi, contentType, fields);
        }

        /// <summary>Posts files of the same content in one multipart/form-data request, as <see cref="Unggah(string, string, byte[], string, string[])"/>.</summary>
        public static JToken Unggah(string path, string[] fileNames, byte[] isi, string contentType, params string[] fields)
        {
            var form = new MultipartFormDataContent();
            // fields are name/value pairs. A trailing name without a value is ignored.
            for (int i = 0; i + 1 < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
            foreach (var fileName in fileNames)
            {
                // Each file gets its own content object with the same bytes, and all of them go
                // under the form name "file".
                var file = new ByteArrayContent(isi);
                file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                form.Add(file, "file", fileName);
            }
            var request = new HttpRequestMessage(HttpMethod.Post, Api.Url + path) { Content = form };
            // The token comes from Api.Login() with no arguments, the seeded administrator.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Api.Login());
            // This blocks on the send and parses the body as JSON whatever the status code, so
            // refusals are read from "message".
            return JToken.Parse(new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>One inline command to the Redis the program uses (127.0.0.1:6379); the first reply line.</summary>
        public static string Redis(string perintah)
        {
            using (var tcp = new TcpClient("127.0.0.1", 6379))
            using (var stream = tcp.GetStream())
            {
                // An inline command ends with CRLF. Only the first reply line is returned, so a
                // bulk reply gives just its "$length" line.
                var bytes = System.Text.Encoding.ASCII.GetBytes(perintah + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                return new StreamReader(stream).ReadLine();
            }
        }
    }
}
