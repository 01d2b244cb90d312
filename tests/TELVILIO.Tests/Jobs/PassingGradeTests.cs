/*
 * Covers a university and its majors. It is created with one major, found by keyword, and its
 * major is read through a PassingID filter. One PUT that names the existing PassingDetailID then
 * updates both the university and the major. Deletion is refused while a major exists and succeeds
 * after a PUT with an empty major list.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J17 universities and their majors; a university keeps its majors from being deleted until they are removed
    public class PassingGradeTests
    {
        [Fact]
        public void UniversityIsCreatedWithAMajorUpdatedAndDeletedOnceItHasNone()
        {
            var nama = Api.Unique("Univ ");
            Api.Call(HttpMethod.Post, "/api/passinggrade", new { NamaUniversitas = nama, Type = 1, Kota = "Bandung", StatusID = 1, DataPassingDetail = new[] { new { Fakultas = "FMIPA", Jurusan = "Matematika", PassingGrade = 55.5 } } });
            var univ = Api.Call(HttpMethod.Post, "/api/passinggrade/get", new { PageIndex = 1, PageSize = 5, Keyword = nama })["data"]["records"].Single();
            Assert.Equal("Negeri", (string)univ["typeName"]);
            int id = (int)univ["passingID"];
            var detail = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "PassingID", Operator = "=", Value = id } } };
            var jurusan = Api.Call(HttpMethod.Post, "/api/passinggrade/detail", detail)["data"]["records"].Single();
            Assert.Equal(55.5, (double)jurusan["passingGrade"]);

            // Sending the existing PassingDetailID makes this an edit of that major: the detail
            // list afterwards still holds a single record, now Statistika.
            var ubah = new { PassingID = id, NamaUniversitas = nama, Type = 1, Kota = "Bogor", StatusID = 1, DataPassingDetail = new[] { new { PassingDetailID = (int)jurusan["passingDetailID"], PassingID = id, Fakultas = "FMIPA", Jurusan = "Statistika", PassingGrade = 60.0 } } };
            Api.Call(HttpMethod.Put, "/api/passinggrade?id=" + id, ubah);
            Assert.Equal("Bogor", (string)Api.Call(HttpMethod.Get, "/api/passinggrade/" + id)["data"]["kota"]);
            Assert.Equal("Statistika", (string)Api.Call(HttpMethod.Post, "/api/passinggrade/detail", detail)["data"]["records"].Single()["jurusan"]);

            // A refused delete reports 547 in the body's statusCode, so the status is read from
            // the JSON, not from the HTTP response.
            Assert.Equal(547, (int)Api.Call(HttpMethod.Delete, "/api/passinggrade?id=" + id)["statusCode"]);
            // Kota is left out here; this PUT only has to empty DataPassingDetail so the next
            // delete can pass.
            Api.Call(HttpMethod.Put, "/api/passinggrade?id=" + id, new { PassingID = id, NamaUniversitas = nama, Type = 1, StatusID = 1, DataPassingDetail = new object[0] });
            Assert.Equal(200, (int)Api.Call(HttpMethod.Delete, "/api/passinggrade?id=" + id)["statusCode"]);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/passinggrade/" + id)["data"]);
        }
    }
}
