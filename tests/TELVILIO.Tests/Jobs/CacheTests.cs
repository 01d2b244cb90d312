using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J71 clear the exam caches of a member (Redis keys Ujian/Pembahasan/Soal:{memberID}:*); CurrentUser is read from the request body. Member MAX, so running exams of DEMO keep theirs.
    public class CacheTests
    {
        [Fact]
        public void ExamCachesOfTheMemberAreDeleted()
        {
            Bahan.Redis("SET Ujian:2:0 x");
            Bahan.Redis("SET Pembahasan:2:0 x");
            Assert.Equal(200, (int)Api.Call(HttpMethod.Get, "/api/cache/delete/cache", new { MemberID = 2 })["statusCode"]);
            // EXISTS counts how many of the listed keys still exist, so the integer reply ":0"
            // means both keys of member 2 were removed.
            Assert.Equal(":0", Bahan.Redis("EXISTS Ujian:2:0 Pembahasan:2:0"));
        }
    }
}
