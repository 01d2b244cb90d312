/*
 * Runs two create-read-update-delete cycles: a class level found by keyword and a class session
 * found by filtering on its unique code. Each is read back by id after the update, and the GET
 * returns a null data field after deletion.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J12 class levels, J13 class sessions (a session number is unique per branch, program and year); PUT and DELETE go by the default route (?id=)
    public class KelasTests
    {
        [Fact]
        public void ClassLevelIsCreatedListedUpdatedAndDeleted()
        {
            var kode = Api.Unique("K");
            Api.Call(HttpMethod.Post, "/api/kelas", new { Kode = kode, Nama = "Kelas " + kode });
            // Single throws unless the unique code matches exactly one class level.
            int id = (int)Api.Call(HttpMethod.Post, "/api/kelas/get", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["kelasID"];

            Api.Call(HttpMethod.Put, "/api/kelas?id=" + id, new { KelasID = id, Kode = kode, Nama = "Kelas Ubah" });
            Assert.Equal("Kelas Ubah", (string)Api.Call(HttpMethod.Get, "/api/kelas/" + id)["data"]["nama"]);

            Api.Call(HttpMethod.Delete, "/api/kelas?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/kelas/" + id)["data"]);
        }

        [Fact]
        public void ClassSessionIsCreatedFilteredUpdatedAndDeleted()
        {
            var kode = Api.Unique("KS");
            // Nomor is random from 2 upward so repeated runs don't collide with an existing
            // session for branch 1, program 1 and year 1.
            var sesi = new { Kode = kode, Nama = "Sesi " + kode, CabangID = 1, ProgramID = 1, KelasID = 1, TahunAjaranID = 1, Nomor = new Random().Next(2, int.MaxValue), Kapasitas = 30, StatusID = 1 };
            Api.Call(HttpMethod.Post, "/api/kelassesi", sesi);
            var filter = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "Kode", Operator = "=", Value = kode } } };
            var dibuat = Api.Call(HttpMethod.Post, "/api/kelasSesi/get", filter)["data"]["records"].Single();
            // The list joins in names, so branch 1 shows as 'Pusat'.
            Assert.Equal("Pusat", (string)dibuat["namaCabang"]);
            Assert.Equal("2025/2026", (string)dibuat["namaTahunAjar"]);
            int id = (int)dibuat["kelasSesiID"];

            // The update resends every field of the original, changing only Nama and Kapasitas, so
            // Nomor keeps its value.
            Api.Call(HttpMethod.Put, "/api/kelassesi?id=" + id, new { KelasSesiID = id, sesi.Kode, Nama = "Sesi Ubah", sesi.CabangID, sesi.ProgramID, sesi.KelasID, sesi.TahunAjaranID, sesi.Nomor, Kapasitas = 20, sesi.StatusID });
            Assert.Equal(20, (int)Api.Call(HttpMethod.Get, "/api/kelasSesi/" + id)["data"]["kapasitas"]);

            Api.Call(HttpMethod.Delete, "/api/kelassesi?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/kelasSesi/" + id)["data"]);
        }
    }
}
