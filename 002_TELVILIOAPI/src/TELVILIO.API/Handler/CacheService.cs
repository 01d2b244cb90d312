/*
 * Keeps manager lookups in the process-wide MemoryCache.Default so repeated requests for the same
 * exam, discussion, streaming schedule, member list or ranking skip the manager call. Each Get
 * method builds a string key from a CacheEnum name plus its ids. On a hit it returns the stored
 * object; on a miss it loads through a manager on the thread pool, stores the result and returns
 * it. The Delete methods rebuild the same key formats to evict entries, so a key format changed in
 * a getter must change in its deleter too. Member lookups by id or code filter the one cached
 * member list.
 */
using TELVILIO.Manager;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.API.Handler
{
    public class CacheService
    {
        private readonly UjianManager ujianManager;
        private readonly MemberManager memberManager;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager;
        private readonly JadwalStreamingManager jadwalStreamingManager;
        private readonly RawManager rawManager;
        /// <summary>
        /// MemoryCache.Default is one cache for the whole process, so every CacheService instance
        /// reads and evicts the same entries.
        /// </summary>
        private readonly System.Runtime.Caching.MemoryCache cache;
        private readonly int expiredDuration;

        public CacheService()
        {
            cache = System.Runtime.Caching.MemoryCache.Default;
            ujianManager = new UjianManager();
            jadwalUjianManager = new JadwalUjianManager();
            jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            jadwalStreamingManager = new JadwalStreamingManager();
            rawManager = new RawManager();
            memberManager = new MemberManager();
            expiredDuration = 1440;
        }

        #region Ujian

        public async Task<UjianDTO> GetCacheUjianAsync(int id, int memberID)
        {
            // The key is the enum name, the schedule id and the member id, e.g. id 5 and memberID
            // 7 give "Ujian5-7", so each member gets a separate entry per schedule.
            string CacheKey = CacheEnum.Ujian.ToString() + id.ToString() + "-" + memberID.ToString();

            if (cache.Contains(CacheKey))
            {
                return (UjianDTO)cache.Get(CacheKey);
            }
            else
            {
                // The synchronous manager call runs on a thread-pool thread so the caller can
                // await it.
                var result = await Task.Run(() =>
                {
                    return ujianManager.GetByJadwalId(id, memberID, true, false);
                });

                // Sliding expiration of one minute: each read resets the timer, so the entry is
                // dropped only after a full minute with no access.
                var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(1)
                };
                // Add does not overwrite; if a concurrent miss stored the key first, that entry
                // stays and this call still returns its own freshly loaded result.
                cache.Add(CacheKey, result, cacheItemPolicy);

                return result;
            }
        }

        /// <summary>
        /// Same flow as GetCacheUjianAsync, but it loads with the last flag set to true and caches
        /// under the Pembahasan prefix, so the two variants for one schedule and member never share
        /// an entry.
        /// </summary>
        public async Task<UjianDTO> GetCachePembahasan(int id, int memberID)
        {
            string CacheKey = CacheEnum.Pembahasan.ToString() + id.ToString() + "-" + memberID.ToString();

            if (cache.Contains(CacheKey))
            {
                return (UjianDTO)cache.Get(CacheKey);
            }
            else
            {
                var result = await Task.Run(() =>
                {
                    return ujianManager.GetByJadwalId(id, memberID, true, true);
                });

                var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(1)
                };
                cache.Add(CacheKey, result, cacheItemPolicy);

                return result;
            }
        }

        public async Task<List<MemberDTO>> GetCacheMember()
        {
            string CacheKey = CacheEnum.Member.ToString();

            if (cache.Contains(CacheKey))
            {
                return (List<MemberDTO>)cache.Get(CacheKey);
            }
            else
            {
                List<MemberDTO> result = await Task.Run(() =>
                {
                    return memberManager.All().ToList();
                });

                var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(1)
                };
                cache.Add(CacheKey, result, cacheItemPolicy);

                return result;
            }
        }

        public async Task<JadwalStreamingDTO> GetCacheJadwalStreaming(long id, int memberID)
        {
            string CacheKey = CacheEnum.JadwalStreaming.ToString() + id.ToString() + "-" + memberID.ToString();

            if (cache.Contains(CacheKey))
            {
                return (JadwalStreamingDTO)cache.Get(CacheKey);
            }
            else
            {
                var result = await Task.Run(() =>
                {
                    return jadwalStreamingManager.GetById(id, memberID);
                });

                var cacheItemPolicy = new System.Runtime.Caching.CacheItemPolicy()
                {
                    SlidingExpiration = TimeSpan.FromMinutes(1)
                };
                cache.Add(CacheKey, result, cacheItemPolicy);

                return result;
            }
        }

        /// <summary>
        /// Reuses or loads the whole cached member list and returns the first match, or null when
        /// none matches.
        /// </summary>
        public async Task<MemberDTO> GetCacheMemberByID(int? memberID)
        {
            var data = await GetCacheMember();
            return data.FirstOrDefault(x => x.MemberID == memberID);
        }

        public async Task<MemberDTO> GetCacheMemberByKode(string kode)
        {
            var data = await GetCacheMember();
            // Codes are compared case-insensitively by upper-casing both sides; a null kode, or a
            // null Kode on a member checked before the match, throws NullReferenceException.
            return data.FirstOrDefault(x => x.Kode.ToUpper() == kode.ToUpper());
        }

        #endregion Ujian

        public async Task<List<ViewRanking>> GetRanking(int? paketID, int memberID)
        {
            // Interpolated key with dashes, e.g. paketID 3 and memberID 7 give "Ranking-3-7", and
            // a null paketID gives "Ranking--7".
            string CacheKey = $"{CacheEnum.Ranking}-{paketID}-{memberID}";

            if (cache.Contains(CacheKey))
            {
                return (List<ViewRanking>)cache.Get(CacheKey);
            }
            else
            {
                var result = await Task.Run(() =>
                {
                    return rawManager.GetRanking(paketID, memberID);
                });

                // Absolute expiration: the ranking is dropped one minute after it was stored no
                // matter how often it is read, so it is never more than a minute old.
                var cacheItemPolicy1 = new System.Runtime.Caching.CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(1)
                };
                cache.Add(CacheKey, result, cacheItemPolicy1);

                return result;
            }
        }

        #region EndPoint LastCounter

        /// <summary>
        /// Returns the stored counter if present; otherwise it stores last and returns it. Later
        /// calls ignore their argument until the entry is deleted or expires, e.g. a first call
        /// with 5 and then a call with 9 both return 5.
        /// </summary>
        public int GetLastCounterEndPoint(int last = 1)
        {
            string CacheKey = $"{CacheEnum.LastCounterEndPoint}";

            if (cache.Contains(CacheKey))
            {
                return (int)cache.Get(CacheKey);
            }
            else
            {
                // This entry lasts 100 days from when it was stored, regardless of reads.
                var cacheItemPolicy2 = new System.Runtime.Caching.CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(100)
                };

                int result = last;

                cache.Add(CacheKey, result, cacheItemPolicy2);

                return result;
            }
        }

        #endregion EndPoint LastCounter

        #region Delete Cache

        /// <summary>
        /// Fetches the package's schedules for the member and evicts both the Pembahasan and Ujian
        /// entries of each schedule; a null list evicts nothing.
        /// </summary>
        public void DeleleteCacheUjianByPaketID(int id, int memberID)
        {
            var dataJadwal = jadwalUjianManager.GetListByPaketId(id, memberID);
            if (dataJadwal != null)
            {
                foreach (var item in dataJadwal)
                {
                    DeleleteCachePembahasan(item.JadwalUjianID, memberID);
                    DeleleteCacheUjian(item.JadwalUjianID, memberID);
                }
            }
        }

        public void DeleleteCacheUjian(long id, int memberID)
        {
            // Must match the key built in GetCacheUjianAsync; the long id prints the same digits
            // as the int id used there, so the keys line up.
            string CacheKey = CacheEnum.Ujian.ToString() + id.ToString() + "-" + memberID.ToString();
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public void DeleleteCachePembahasan(long id, int memberID)
        {
            string CacheKey = CacheEnum.Pembahasan.ToString() + id.ToString() + "-" + memberID.ToString();
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public void DeleleteRankingByPaketID(long paketID, int memberID)
        {
            string CacheKey = $"{CacheEnum.Ranking}-{paketID}-{memberID}";
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public void DeleleteCacheMember()
        {
            string CacheKey = CacheEnum.Member.ToString();
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public void DeleteCacheJadwalStreaming(long id, int memberID)
        {
            string CacheKey = CacheEnum.JadwalStreaming.ToString() + id.ToString() + "-" + memberID.ToString();
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public void DeleteLastCounterEndPoint()
        {
            string CacheKey = CacheEnum.LastCounterEndPoint.ToString();
            if (cache.Contains(CacheKey))
            {
                cache.Remove(CacheKey);
            }
        }

        public bool ClearCache(bool usingCache)
        {
            // When usingCache is false, nothing is removed and false is returned.
            if (!usingCache)
            {
                return false;
            }

            // Keys are copied into a list first and then removed one by one, which empties the
            // whole shared default cache, including entries this class did not create.
            var keys = cache.Select(x => x.Key).ToList();
            foreach (var key in keys)
            {
                cache.Remove(key);
            }
            return true;
        }

        #endregion Delete Cache
    }
}
