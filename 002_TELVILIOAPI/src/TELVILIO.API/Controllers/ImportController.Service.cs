using TELVILIO.API.Handler;
using TELVILIO.Common.Models;
using TELVILIO.Manager.Models;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace TELVILIO.API.Controllers
{
    public partial class ImportController : ApiController
    {
        /// <summary>
        /// Web API creates a controller per request, so each request gets its own ImportService.
        /// Every action only awaits the matching service method and returns its response unchanged.
        /// The routes marked Order = 1 are matched after attribute routes with the default order 0.
        /// </summary>
        private readonly ImportService service = new ImportService();

        /// <summary>
        /// lakukan import excel soal bedasarkan ujianid
        /// </summary>
        /// <param name="id">Bank Soal ID</param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/import/soal/{id}")]
        public async Task<ApiResponse<SoalDTO>> ImportSoal(int id, CurrentUser currentUser)
        {
            return await service.ImportSoal(id, currentUser);
        }

        /// <summary>
        /// lakukan import excel siswa
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/import/siswa", Order = 1)]
        public async Task<ApiResponse<string>> ImportSiswa(CurrentUser model)
        {
            return await service.ImportSiswa(model);
        }

        /// <summary>
        /// lakukan import pengajar
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/import/pengajar", Order = 1)]
        public async Task<ApiResponse<string>> ImportPengajar(CurrentUser currentUser)
        {
            return await service.ImportPengajar(currentUser);
        }

        /// <summary>
        /// to import jadwal kelas
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/import/jadwal-kelas", Order = 1)]
        public async Task<ApiResponse<string>> ImportJadwalKelas(CurrentUser currentUser)
        {
            return await service.ImportJadwalKelas(currentUser);
        }
    }
}
