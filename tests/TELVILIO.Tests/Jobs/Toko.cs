using System;
using System.Linq;
using System.Net.Http;

namespace TELVILIO.Tests.Jobs
{
    /// <summary>Storefront packages of member DEMO, made and sold through the API as its administrator and students do.</summary>
    public static class Toko
    {
        /// <summary>A package on sale at the regular price of 90000 with one try-out (a new exam schedule), a module and,
        /// when asked, one video and one online-class session (a new live-streaming schedule), each with a material; its PaketProgramID.</summary>
        public static int Paket(string nama, bool video = false, bool kelasOnline = false, string kode = "TK")
        {
            Api.Call(HttpMethod.Post, "/api/global/paket-program", new { Kode = kode, Nama = nama, Tipe = 1, StatusID = 1, PaketReguler = true, HargaBaseReguler = 100000, HargaReguler = 90000 });
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/master-paket-program", new { PageIndex = 1, PageSize = 1, Keyword = nama })["data"]["records"].Single()["paketProgramID"];
            var materi = new[] { new { Nama = "Ringkasan", Link = "https://materi.example/1", Type = 1 } };
            var mulai = DateTime.UtcNow.AddDays(-1);
            if (kelasOnline)
            {
                Api.Call(HttpMethod.Post, "/api/jadwalstreaming", new { Tipe = 1, KelasID = 1, KelasSesiID = 1, CabangID = 1, TanggalMulai = mulai, TanggalSelesai = mulai.AddHours(2), Judul = "Live " + nama, Link = "https://meet.example/" + id, StatusID = 1 });
            }
            Api.Call(HttpMethod.Put, "/api/global/paket-program?id=" + id, new
            {
                PaketProgramID = id, Kode = kode, Nama = nama, Tipe = 1, StatusID = 1, Keterangan = "Paket " + nama, KeteranganLengkap = "Lengkap",
                PaketReguler = true, HargaBaseReguler = 100000, HargaReguler = 90000,
                DataPaketProgramDetail = new[] { new { JadwalUjianID = Bahan.JadwalUjian("Ujian " + nama), Seq = 1, IniReguler = true, Alias = "TO 1", TagIDs = new int[0] } },
                DataPaketProgramVideo = video ? new object[] { new { Nama = "Video 1", Url = "https://video.example/1", Seq = 1, IniReguler = true, DataMateri = materi } } : new object[0],
                DataPaketProgramStreaming = kelasOnline ? new object[] { new { JadwalStreamingID = Streaming("Live " + nama), Seq = 1, IniReguler = true, DataMateri = materi } } : new object[0],
                DataBundling = new object[0],
                DataMateri = new[] { new { Nama = "Modul", Link = "https://materi.example/modul" } }
            });
            return id;
        }

        private static int Streaming(string judul)
        {
            return (int)Api.Call(HttpMethod.Post, "/api/JadwalStreaming/get", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = new object[0] })["data"]["records"].Single()["jadwalStreamingID"];
        }

        /// <summary>The student buys the package at the regular price, uploads the transfer proof and the administrator approves it;
        /// its PaketProgramBeliID.</summary>
        public static int Milik(Pembeli pembeli, int paketId)
        {
            int beliId = (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1 }, pembeli.Login)["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/global/paket-program/bukti", new { PaketProgramBeliID = beliId, AtasNama = pembeli.Nama, UrlImage1 = "https://bukti.example/1.jpg" }, pembeli.Login);
            Api.Call(HttpMethod.Put, "/api/global/pembelian-paket", new { PaketProgramBeliID = beliId, StatusID = 3 });
            return beliId;
        }
    }
}
