/*
 * Clears cached data for the calling member through one of two back ends, chosen by the
 * UsingRedis, UsingCacheForUjian and UsingCache app settings.
 */
using TELVILIO.API.Handler;
using TELVILIO.Common.Models;
using System;
using System.Configuration;
using System.Web.Http;

namespace TELVILIO.API.Controllers
{
    public partial class CacheController : ApiController
    {
        private readonly CacheService cacheService;
        private readonly RedisService redisService;
        /// <summary>
        /// to deletee cache controller
        /// </summary>
        public CacheController()
        {
            cacheService = new CacheService();
            redisService = new RedisService();
        }
        /// <summary>
        /// to deletee cachee
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/cache/delete/cache")]
        public ApiResponse<int> DeleteCache(CurrentUser currentUser)
        {
            // Convert.ToBoolean returns false for a missing setting and throws for text other than
            // true or false.
            bool usingCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCache"]);
            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            bool usingCacheForUjian = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);
            bool usingCacheSiswa = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheSiswa"]);

            // With Redis on, only the member's ujian cache is removed, and only when
            // UsingCacheForUjian is also true; either way the reply is 200 and the in-process
            // cache is left alone.
            if (usingRedis)
            {
                if (usingCacheForUjian)
                {
                    redisService.DeleteCacheUjian(currentUser.MemberID);
                }
                return new ApiResponse<int>()
                {
                    StatusCode = 200,
                    Message = "Success"

                };
            }

            // Without Redis, ClearCache's boolean result alone decides between the 200 and 500
            // replies.
            bool deleted = cacheService.ClearCache(usingCache);

            if (deleted)
            {
                return new ApiResponse<int>()
                {
                    StatusCode = 200,
                    Message = "Success"

                };
            }
            else
            {
                return new ApiResponse<int>()
                {
                    StatusCode = 500,
                    Message = "Failed"

                };
            }
        }
    }
}
