using System;
using System.Linq;
using System.Net.Http;

namespace TELVILIO.Tests.Jobs
{
    /// <summary>Storefront packages of member DEMO (and of the Obsato storefront, member MAX), made and sold through the API as the administrators and students do.</summary>
    public static class Toko
    {
        /// <summary>A package on sale at the regular price of 90000 with one try-out (a new exam schedule), a module and,
        /// when asked, one video and one online-class session (a new live-streaming schedule), each with a material; its PaketProgramID.</summary>
        public static int Paket(string nama, bool video = false, bool kelasOnline = false, string kode = "TK")
        {
            // The package is created with prices only. Its try-outs, videos, sessions and
            // materials are attached by the PUT below, which needs the new id.
            Api.Call(HttpMethod.Post, "/api/global/paket-program", new { Kode = kode, Nama = nama, Tipe = 1, StatusID = 1, PaketReguler = true, HargaBaseReguler = 100000, HargaReguler = 90000 });
            // The lookup uses the name as keyword on a page of one. Single fails unless this
            // package is the only match.
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/master-paket-program", new { PageIndex = 1, PageSize = 1, Keyword = nama })["data"]["records"].Single()["paketProgramID"];
            var materi = new[] { new { Nama = "Ringkasan", Link = "https://materi.example/1", Type = 1 } };
            // The live session is dated a day back and lasts two hours, so it starts and ends
            // before now.
            var mulai = DateTime.UtcNow.AddDays(-1);
            if (kelasOnline)
            {
                // The schedule has to exist before the PUT, because Streaming looks it up by the
                // title "Live " + nama.
                Api.Call(HttpMethod.Post, "/api/jadwalstreaming", new { Tipe = 1, KelasID = 1, KelasSesiID = 1, CabangID = 1, TanggalMulai = mulai, TanggalSelesai = mulai.AddHours(2), Judul = "Live " + nama, Link = "https://meet.example/" + id, StatusID = 1 });
            }
            // The PUT sends the code, name and prices again. Its try-out is a new exam schedule
            // named "Ujian " + nama, the name Jadwal later searches for.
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

        /// <summary>
        /// Finds the schedule id by its title. Single throws when there is no match or more than
        /// one.
        /// </summary>
        private static int Streaming(string judul)
        {
            return (int)Api.Call(HttpMethod.Post, "/api/JadwalStreaming/get", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = new object[0] })["data"]["records"].Single()["jadwalStreamingID"];
        }

        /// <summary>The student buys the package at the regular price, uploads the transfer proof and the administrator approves it;
        /// its PaketProgramBeliID.</summary>
        public static int Milik(Pembeli pembeli, int paketId)
        {
            // Passes the buyer's login and name to the overload below.
            return Milik(pembeli.Login, pembeli.Nama, paketId);
        }

        public static int Milik(string login, string nama, int paketId)
        {
            // The purchase and the proof go as the student's login. The approval below passes no
            // user, so it goes as the default login.
            int beliId = (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1 }, login)["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/global/paket-program/bukti", new { PaketProgramBeliID = beliId, AtasNama = nama, UrlImage1 = "https://bukti.example/1.jpg" }, login);
            // StatusID 3 is the approval step that makes the student own the package.
            Api.Call(HttpMethod.Put, "/api/global/pembelian-paket", new { PaketProgramBeliID = beliId, StatusID = 3 });
            return beliId;
        }

        /// <summary>The exam schedule of the try-out of <see cref="Paket"/>.</summary>
        public static int Jadwal(string nama)
        {
            // Searches for "Ujian " + nama, the name Paket gives the try-out's schedule.
            return (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = "Ujian " + nama, Filters = new object[0] })["data"]["records"].Single()["jadwalUjianID"];
        }

        /// <summary>The student starts the try-out, picks the given choice for its one question (right is 2) and finishes, which scores
        /// the attempt; its JadwalUjianAbsensiID.</summary>
        public static int Kerjakan(string login, int jadwalUjianId, int jawaban)
        {
            int absenId = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { JadwalUjianID = jadwalUjianId }, login)["data"]["jadwalUjianAbsensiID"];
            // The exam has one subject with one question, so the first question of the first
            // subject is the only one.
            int soalId = (int)Api.Call(HttpMethod.Get, "/api/ujian/" + jadwalUjianId, null, login)["data"]["ujianPelajaran"][0]["dataSoal"][0]["soalID"];
            Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID = jadwalUjianId, SoalID = soalId, Jawaban = jawaban, JadwalUJianAbsensiID = absenId }, login);
            // Scoring happens at finish, so the answer must be saved first. With the two calls
            // swapped, the score would see no answer.
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { JadwalUjianID = jadwalUjianId, JadwalUjianAbsensiID = absenId }, login);
            return absenId;
        }

        /// <summary>A package of the Obsato storefront (member MAX) with one try-out, a new exam of one question (key 2)
        /// for class session 2; its PaketProgramID.</summary>
        public static int PaketObsato(string nama, out int jadwalUjianId)
        {
            // Every call here goes as MAX's administrator, so the exam, question, schedule and
            // package all belong to that member.
            const string max = "admin#MAX";
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = "Ujian " + nama, DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 30, TipeSkor = 1 } } }, max)["data"];
            Api.Call(HttpMethod.Post, "/api/soal", new { PaketPelajaranID = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"], Jenis = 1, Pertanyaan = "1 + 1 = ?", Pilihan1 = "1", Pilihan2 = "2", Jawaban = 2 }, max);
            // Branch 2, class session 2 is where the student made in
            // TheObsatoTryoutShowsTheScoredResult is placed.
            Api.Call(HttpMethod.Post, "/api/jadwalujian", new { CabangID = 2, KelasSesiID = 2, PaketID = (int)paket["paketID"], PengajarID = Bahan.Pengajar(), Sesi = 1, Durasi = 60, Tanggal = DateTime.UtcNow, Jenis = 3 }, max);
            jadwalUjianId = (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = "Ujian " + nama, Filters = new object[0] }, max)["data"]["records"].Single()["jadwalUjianID"];
            Api.Call(HttpMethod.Post, "/api/obsato/paket-program", new { Nama = nama, Tipe = 1, StatusID = 1, PaketReguler = true, HargaReguler = 50000 }, max);
            int id = (int)Api.Call(HttpMethod.Post, "/api/obsato/master-paket-program", new { PageIndex = 1, PageSize = 1, Keyword = nama }, max)["data"]["records"].Single()["paketProgramID"];
            Api.Call(HttpMethod.Put, "/api/obsato/paket-program", new
            {
                PaketProgramID = id, Nama = nama, Tipe = 1, StatusID = 1, PaketReguler = true, HargaReguler = 50000,
                DataPaketProgramDetail = new[] { new { JadwalUjianID = jadwalUjianId, Seq = 1 } },
                DataPaketProgramVideo = new object[0], DataPaketProgramStreaming = new object[0], DataBundling = new object[0], DataMateri = new object[0]
            }, max);
            return id;
        }

        /// <summary>A student of member MAX buys the Obsato package, uploads the proof and the administrator approves it; its TryoutKuID.</summary>
        public static int MilikObsato(string login, int paketId)
        {
            int beliId = (int)Api.Call(HttpMethod.Post, "/api/obsato/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1 }, login)["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/obsato/paket-program/bukti", new { PaketProgramBeliID = beliId, AtasNama = login, UrlImage1 = "https://bukti.example/2.jpg" }, login);
            Api.Call(HttpMethod.Put, "/api/obsato/pembelian-paket", new { PaketProgramBeliID = beliId, StatusID = 3 }, "admin#MAX");
            // Single assumes the student owns only this one Obsato try-out.
            return (int)Api.Call(HttpMethod.Post, "/api/obsato/tryoutku", new { PageIndex = 1, PageSize = 10 }, login)["data"]["records"].Single()["tryoutKuID"];
        }
    }
}
