using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J40 save answers one at a time into Kantong (TELVILIOKantongConn); a second answer to a question replaces the first
    public class JawabanTests
    {
        [Fact]
        public void AnswersSavedOneByOneAreReadBackMarked()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 3);
            u.Jawab(1, 2);
            // Answering question 0 again replaces the 3 with 1, which counts as correct.
            u.Jawab(0, 1);

            Assert.Equal(new[] { "0:1:1", "1:2:1" }, u.Jawaban());
        }
    }
}
