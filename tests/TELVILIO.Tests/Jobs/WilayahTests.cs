/*
 * Builds a four-level region tree under a fresh code and checks it from both sides. Writes go
 * through Api.Call, and reads go through Anonim, which sends no login and parses the raw body.
 * Child codes extend their parent's code, and each child also names the codes of its parents. The
 * village is then renamed and deleted.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J16 regions, province to village, looked up without a token and maintained by a signed-in user
    public class WilayahTests
    {
        /// <summary>
        /// Parses the body without checking the status code, so the result of an anonymous lookup
        /// is judged by the asserted data.
        /// </summary>
        private static JToken Anonim(HttpMethod method, string path, object body = null)
        {
            return JToken.Parse(Api.Send(method, path, body).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RegionsAreAddedLevelByLevelAndLookedUpDownToTheVillage()
        {
            // The unique value is used bare as the province code, so each run builds its own tree.
            var prov = Api.Unique("");
            Api.Call(HttpMethod.Post, "/api/wilayah", new { Kode = prov, Nama = "Prov " + prov, Jenis = 1 });
            Api.Call(HttpMethod.Post, "/api/wilayah", new { Kode = prov + ".01", Nama = "Kab " + prov, Jenis = 2, KodeProvinsi = prov });
            Api.Call(HttpMethod.Post, "/api/wilayah", new { Kode = prov + ".01.02", Nama = "Kec " + prov, Jenis = 3, KodeProvinsi = prov, KodeKabupaten = prov + ".01" });
            var desa = new { Kode = prov + ".01.02.2003", Nama = "Desa " + prov, Jenis = 4, KodeProvinsi = prov, KodeKabupaten = prov + ".01", KodeKecamatan = prov + ".01.02" };
            // Only the village insert checks statusCode 200 in the response body.
            Assert.Equal(200, (int)Api.Call(HttpMethod.Post, "/api/wilayah", desa)["statusCode"]);

            Assert.Contains(Anonim(HttpMethod.Get, "/api/wilayah/provinsi")["data"], w => (string)w["kode"] == prov);
            Assert.Equal("Kab " + prov, (string)Anonim(HttpMethod.Get, "/api/wilayah/kabupaten/" + prov)["data"].Single()["nama"]);
            // The district level is identified in the response by its jenisNama.
            Assert.Equal("Kecamatan", (string)Anonim(HttpMethod.Get, "/api/wilayah/kecamatan/" + prov + ".01")["data"].Single()["jenisNama"]);
            int id = (int)Anonim(HttpMethod.Get, "/api/wilayah/desa/" + prov + ".01.02")["data"].Single()["wilayahID"];
            // The keyword matches all four levels because every code and every name contains the
            // province code.
            Assert.Equal(4, Anonim(HttpMethod.Post, "/api/wilayah/get", new { PageIndex = 1, PageSize = 10, Keyword = prov })["data"]["records"].Count());

            // The update sends every field again, with only the name changed.
            Api.Call(HttpMethod.Put, "/api/wilayah/" + id, new { desa.Kode, Nama = "Desa Ubah", desa.Jenis, desa.KodeProvinsi, desa.KodeKabupaten, desa.KodeKecamatan });
            Assert.Equal("Desa Ubah", (string)Anonim(HttpMethod.Get, "/api/wilayah/getbykode/" + desa.Kode)["data"]["nama"]);

            Api.Call(HttpMethod.Delete, "/api/wilayah/" + id);
            // A deleted region reads back as null data.
            Assert.Null(Anonim(HttpMethod.Get, "/api/wilayah/" + id)["data"]);
        }
    }
}
