/*
 * Creates a study program, finds it by keyword and in the plain GET list, changes its maximum
 * number of meetings, then deletes it. Each step reads the stored row back, so a failed write
 * shows up in the following assertion.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J11 manage study programs; PUT and DELETE go by the default route (?id=)
    public class ProgramTests
    {
        [Fact]
        public void ProgramIsCreatedListedUpdatedAndDeleted()
        {
            var nama = Api.Unique("Program ");
            // The name comes from Api.Unique, so the keyword search below returns only this
            // program and Single holds.
            Api.Call(HttpMethod.Post, "/api/program", new { Nama = nama, MaksimalPertemuan = 8, StatusID = 1 });
            var program = Api.Call(HttpMethod.Post, "/api/program/get", new { PageIndex = 1, PageSize = 5, Keyword = nama })["data"]["records"].Single();
            Assert.Equal(8, (int)program["maksimalPertemuan"]);
            int id = (int)program["programID"];
            // Page size 50 is large enough for the new program to appear in the listing.
            Assert.Contains(Api.Call(HttpMethod.Get, "/api/program?PageIndex=1&PageSize=50")["data"]["records"], p => (int)p["programID"] == id);

            // The id is sent both in the query string and in the body.
            Api.Call(HttpMethod.Put, "/api/program?id=" + id, new { ProgramID = id, Nama = nama, MaksimalPertemuan = 12, StatusID = 1 });
            Assert.Equal(12, (int)Api.Call(HttpMethod.Get, "/api/program/" + id)["data"]["maksimalPertemuan"]);

            Api.Call(HttpMethod.Delete, "/api/program?id=" + id);
            // After the delete, a read of the same id gives null data rather than an error.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/program/" + id)["data"]);
        }
    }
}
