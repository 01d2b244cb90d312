/*
 * Runs RawManager.SpGenerateNilaiCentral for one exam schedule and writes a log line before and
 * after the call.
 */
using TELVILIO.Common.Handlers;
using TELVILIO.Manager;
using System;
using System.Threading.Tasks;

namespace TELVILIO.API.Handler
{
    public class GenerateService
    {
        private readonly RawManager rawManager;

        public GenerateService()
        {
            rawManager = new RawManager();
        }

        public async Task GetNilai(int jadwalUjianId, int? jenis, int memberId, int? userId)
        {
            // A fresh GUID ends both log lines, so the start and end entries of one run can be
            // paired.
            string guid = Guid.NewGuid().ToString();

            LoggerHandler.Info($"Start Generate Nilai Member {memberId} with id {jadwalUjianId};{guid}");

            rawManager.SpGenerateNilaiCentral(jadwalUjianId);

            LoggerHandler.Info($"End Generate Nilai Member {memberId} with id {jadwalUjianId};{guid}");
        }
    }
}
