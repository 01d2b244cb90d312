/*
 * Creates a holiday with a unique description and finds it by that keyword. It then updates and
 * deletes it by id, checking each step through the single-item GET, which returns a null data
 * field once the holiday is gone.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J20 manage holidays; PUT and DELETE go by the default route (?id=)
    public class JadwalLiburTests
    {
        [Fact]
        public void HolidayIsCreatedFoundUpdatedAndDeleted()
        {
            var keterangan = Api.Unique("Libur ");
            Api.Call(HttpMethod.Post, "/api/jadwallibur", new { Tanggal = "2031-08-17T00:00:00", Keterangan = keterangan });
            var libur = Api.Call(HttpMethod.Post, "/api/jadwallibur/get", new { PageIndex = 1, PageSize = 5, Keyword = keterangan })["data"]["records"].Single();
            // The date is compared as a DateTime, so the stored value must keep the same day at
            // midnight.
            Assert.Equal(new DateTime(2031, 8, 17), (DateTime)libur["tanggal"]);
            int id = (int)libur["jadwalLiburID"];

            // The PUT body repeats the id as JadwalLiburID next to the query-string id.
            Api.Call(HttpMethod.Put, "/api/jadwallibur?id=" + id, new { JadwalLiburID = id, Tanggal = "2031-12-25T00:00:00", Keterangan = "Natal" });
            Assert.Equal("Natal", (string)Api.Call(HttpMethod.Get, "/api/jadwallibur/" + id)["data"]["keterangan"]);

            Api.Call(HttpMethod.Delete, "/api/jadwallibur?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/jadwallibur/" + id)["data"]);
        }
    }
}
