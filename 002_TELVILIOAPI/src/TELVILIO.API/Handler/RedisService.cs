/*
 * Caches exam, question, program and public-info data in Redis as JSON strings, and loads it from
 * manager classes on a miss. All instances share one static ConnectionMultiplexer. It is created
 * lazily under a lock and replaced when it reports itself disconnected; DisposeConnection tears it
 * down, and the next call reconnects. The read methods follow a cache-aside pattern: GetCache
 * returns null for a missing key, an empty value or any error, and the manager's result is then
 * written back through SetCache, by default with a 30-day expiry. The delete methods rebuild the
 * same key formats to evict entries, while SaveJawaban stores answers in a Redis hash instead of a
 * string.
 */
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Manager;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;

namespace TELVILIO.API.Handler
{
    public class RedisService
    {
        /// <summary>
        /// Static, so every RedisService instance reuses the same multiplexer and constructing the
        /// class costs nothing.
        /// </summary>
        private static ConnectionMultiplexer _redisConnection;
        private static readonly object _lock = new object();
        private static bool _isDisposed = false;

        public RedisService()
        {
        }

        private ConnectionMultiplexer GetConnection()
        {
            // This first check runs without the lock, so calls on a live connection never contend.
            // The check is repeated inside the lock because another thread may have reconnected
            // while this one waited.
            if (_redisConnection != null && _redisConnection.IsConnected)
                return _redisConnection;

            lock (_lock)
            {
                if (_redisConnection != null && _redisConnection.IsConnected)
                    return _redisConnection;

                // Dispose existing connection before creating new one
                if (_redisConnection != null)
                {
                    // The stale multiplexer is released before a new one is built. Errors from
                    // disposing it are swallowed so that a broken old connection cannot block the
                    // reconnect.
                    try { _redisConnection.Dispose(); } catch { }
                }

                // The setting is read on each reconnect, not once. A missing or empty value throws
                // here, and GetDatabase wraps that error.
                var redisConnectionstring = ConfigurationManager.AppSettings["RedisConnection"];
                if (string.IsNullOrEmpty(redisConnectionstring))
                    throw new InvalidOperationException("Redis connection string is not configured");

                _redisConnection = ConnectionMultiplexer.Connect(redisConnectionstring);
                return _redisConnection;
            }
        }

        private IDatabase GetDatabase()
        {
            try
            {
                var conn = GetConnection();
                return conn.GetDatabase();
            }
            catch (Exception ex)
            {
                // Configuration errors and Connect failures both reach callers as this exception,
                // with the original kept as the inner exception.
                throw new InvalidOperationException("Failed to connect to Redis", ex);
            }
        }

        public static void DisposeConnection()
        {
            lock (_lock)
            {
                if (_redisConnection != null)
                {
                    try
                    {
                        // The field is cleared in finally, so even if Close or Dispose throws, the
                        // next GetConnection builds a fresh connection.
                        _redisConnection.Close();
                        _redisConnection.Dispose();
                    }
                    catch
                    {
                        // Ignore disposal errors
                    }
                    finally
                    {
                        _redisConnection = null;
                        _isDisposed = true;
                    }
                }
            }
        }

        public async Task<UjianDTO> GetCacheUjianAsync(int jadwalUjianID, int memberID)
        {
            var cache = GetDatabase();
            // For memberID 7 and jadwalUjianID 40, the key is the Ujian prefix followed by
            // ":7:40".
            var cacheKey = $"{CacheEnum.Ujian}:{memberID}:{jadwalUjianID}";

            // A null here means a miss. If the loader also returns null, SetCache stores the JSON
            // text "null", which deserializes back to null, so that schedule is reloaded on every
            // call.
            var ujianDto = GetCache<UjianDTO>(cache, cacheKey); ;
            if (ujianDto == null)
            {
                var m = new UjianManager();
                ujianDto = m.GetByJadwalId(jadwalUjianID, memberID, true);

                SetCache(cache, cacheKey, ujianDto);
                return ujianDto;
            }

            return ujianDto;
        }

        public async Task<UjianDTO> GetCachePembahasan(int jadwalUjianID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Pembahasan}:{memberID}:{jadwalUjianID}";

            var ujianDto = GetCache<UjianDTO>(cache, cacheKey);
            if (ujianDto == null)
            {
                var m = new UjianManager();
                // This differs from GetCacheUjianAsync only by the extra true argument and the
                // Pembahasan prefix, so the two results are cached and evicted separately.
                ujianDto = m.GetByJadwalId(jadwalUjianID, memberID, true, true);

                SetCache(cache, cacheKey, ujianDto);
                return ujianDto;
            }

            return ujianDto;
        }

        public async Task<List<PaketProgramView>> GetCachePaketProgramAktiv(int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.PaketProgramAktif}:{memberID}";

            var res = GetCache<List<PaketProgramView>>(cache, cacheKey);
            if (res is null)
            {
                // The connection string is read only on a miss. Unlike the other loaders, this one
                // is awaited.
                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
                var m = new PaketProgramManager(connectionString);
                var result = await m.GetPaketProgramAktiv(memberID);

                SetCache(cache, cacheKey, result);
                return result;
            }

            return res;
        }

        public async Task<List<OtherFileDTO>> GetOtherFileType(int type, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.OtherFileType}:{memberID}:{type}";

            var m = new List<OtherFileDTO>();
            var OtherFileTypeData = GetCache<List<OtherFileDTO>>(cache, cacheKey);
            if (OtherFileTypeData == null)
            {
                var mglm = new OtherFileManager();
                var datas = mglm.GetByType(type, memberID);

                m = datas;
                SetCache(cache, cacheKey, m);
                return m;
            }
            else
            {
                return OtherFileTypeData;
            }
        }

        public async Task<List<SoalDTO>> GetSoal(int jadwalUjianID, int memberID)
        {
            var cache = GetDatabase();
            var jm = new JadwalUjianManager();
            // The schedule lookup runs on every call, hit or miss, because the key needs its
            // PaketID.
            var ju = jm.GetSimpleById(jadwalUjianID, memberID);

            // If PaketID is null, the last key segment is empty, while the loader below queries
            // with paket 0.
            var cacheKey = $"{CacheEnum.Soal}:{memberID}:{ju.PaketID}";
            var m = new List<SoalDTO>();
            var soalData = GetCache<List<SoalDTO>>(cache, cacheKey);
            if (soalData == null)
            {
                var mglm = new SoalManager();
                var datas = mglm.GetByPaketId(ju.PaketID.GetValueOrDefault(), memberID);

                m = datas;
                SetCache(cache, cacheKey, m);
                return m;
            }
            else
            {
                return soalData;
            }
        }

        public async Task<SoalDTO> GetSoalBySoalID(long soalID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Soal2}:{memberID}:{soalID}";

            var soalData = GetCache<SoalDTO>(cache, cacheKey);
            if (soalData == null)
            {
                var m = new SoalManager();
                var datas = m.GetById(soalID, memberID);

                // Only a found question is stored, and it expires after one day instead of the
                // 30-day default.
                if (datas != null)
                {
                    SetCache(cache, cacheKey, datas, TimeSpan.FromDays(1));
                }

                return datas;
            }
            else
            {
                return soalData;
            }
        }

        public async Task<List<TryoutKuDTO>> GetTryoutku(int? siswaID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Tryoutku}:{memberID}:{siswaID}";

            // There is no loader here: the result stays null until SetTryoutku has stored a list
            // under the same key. A null siswaID gives an empty trailing segment, e.g. memberID 3
            // yields the Tryoutku prefix plus ":3:".
            var res = GetCache<List<TryoutKuDTO>>(cache, cacheKey);
            return res;
        }

        public async Task SetTryoutku(List<TryoutKuDTO> data, int? siswaID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Tryoutku}:{memberID}:{siswaID}";

            SetCache(cache, cacheKey, data);
        }

        public async Task<TELVILIO.Addon.Obsato.Model.PaketProgramView> GetMaxPaketProgram(int paketProgramID)
        {
            var cache = GetDatabase();
            // The middle segment is the literal 2, so the key depends only on paketProgramID.
            // DeletePaketProgram removes this entry only when it is called with memberID 2.
            var cacheKey = $"{CacheEnum.PaketProgram}:{2}:{paketProgramID}";

            var res = GetCache<TELVILIO.Addon.Obsato.Model.PaketProgramView>(cache, cacheKey);
            return res;
        }

        public async Task SetMaxPaketProgram(TELVILIO.Addon.Obsato.Model.PaketProgramView data)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.PaketProgram}:{2}:{data.PaketProgramID}";

            SetCache(cache, cacheKey, data);
        }

        public async Task SaveJawaban(KantongDTO value)
        {
            var cache = GetDatabase();
            // Answers are grouped in one hash per member, creator and attendance ID.
            var cacheKey = $"{CacheEnum.KantongJawaban}:{value.MemberID}:{value.CreatedBy}:{value.JadwalUJianAbsensiID}";

            // Each question keeps a single hash field keyed by SoalID, so a later answer to the
            // same question replaces the earlier one. No expiry is set on the hash.
            cache.HashDelete(cacheKey, value.SoalID);
            cache.HashSet(cacheKey, new HashEntry[] { new HashEntry(value.SoalID, JsonConvert.SerializeObject(value)) });
        }

        public async Task<int> GetTotalSiswaByMemberId(int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.TotalSiswa}:{memberID}";

            // The count is wrapped in NameValueDto because GetCache needs a reference type, where
            // null marks a miss. A cached total of 0 therefore still counts as a hit. The entry
            // expires after 60 minutes.
            var res = GetCache<NameValueDto>(cache, cacheKey);
            if (res is null)
            {
                var handler = new SiswaManager();
                var total = handler.GetTotalSiswaByMember(memberID);

                SetCache(cache, cacheKey, new NameValueDto() { Name = memberID.ToString(), Value = total }, expired: new TimeSpan(0, 60, 0));
                return total;
            }

            return res.Value;
        }

        public async Task<int> GetTotalSiswaByCodeLike(string keyword)
        {
            var cache = GetDatabase();
            // This shares the TotalSiswa prefix with the member-based key, so keyword "12" and
            // memberID 12 map to the same key, and DeleteTotalSiswa(12) clears both.
            var cacheKey = $"{CacheEnum.TotalSiswa}:{keyword}";

            var res = GetCache<NameValueDto>(cache, cacheKey);
            if (res is null)
            {
                var handler = new SiswaManager();
                var total = handler.GetTotalSiswaByCodeLike(keyword);

                SetCache(cache, cacheKey, new NameValueDto() { Name = keyword, Value = total }, expired: new TimeSpan(0, 60, 0));
                return total;
            }

            return res.Value;
        }

        public async Task<List<TestimoniPublicDTO>> GetTestimoni(string memberKode)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Testimoni}:{memberKode}";

            var res = GetCache<List<TestimoniPublicDTO>>(cache, cacheKey);
            if (res is null)
            {
                var m = new TestimoniManager();
                var result = m.GetAll(memberKode);

                // Public testimonials are keyed by member code and kept for one day.
                SetCache(cache, cacheKey, result, expired: TimeSpan.FromDays(1));
                return result;
            }

            return res;
        }

        public async Task<PublicInfoDTO> GetInfo(string memberKode)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Info}:{memberKode}";

            var res = GetCache<PublicInfoDTO>(cache, cacheKey);
            if (res is null)
            {
                var m = new PengaturanManager();
                var result = m.GetByMemberKode(memberKode);

                SetCache(cache, cacheKey, result, expired: TimeSpan.FromDays(1));
                return result;
            }

            return res;
        }

        public void DeleleteCacheUjianByPaketID(int paketID, int memberID)
        {
            var jm = new JadwalUjianManager();
            var ju = jm.GetListByPaketId(paketID, memberID);

            if (ju != null)
            {
                // Each schedule of the package has its exam and discussion entries evicted.
                // DeleteSoalPaket takes paketID, so the same question-list key is deleted on every
                // pass. With a null or empty list, nothing is removed, including that
                // question-list entry.
                foreach (var item in ju)
                {
                    DeleleteCachePembahasan(item.JadwalUjianID, memberID);
                    DeleleteCacheUjian(item.JadwalUjianID, memberID);
                    DeleteSoalPaket(paketID, memberID);
                }
            }
        }

        public void DeleleteCacheUjian(long jadwalUjianID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Ujian}:{memberID}:{jadwalUjianID}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteCacheUjian(int memberID)
        {
            var cache = GetDatabase();
            // Keys are enumerated on every endpoint in the database index that cache uses. For
            // memberID 7, the patterns are each prefix followed by ":7:*", and every match is
            // deleted one at a time.
            var conn = GetConnection();
            foreach (var endPoint in conn.GetEndPoints())
            {
                var server = conn.GetServer(endPoint);
                // Only the exam, discussion and per-package question entries of the member are
                // swept. Other prefixes written by this class are left in place.
                foreach (var prefix in new[] { CacheEnum.Ujian, CacheEnum.Pembahasan, CacheEnum.Soal })
                {
                    foreach (var key in server.Keys(cache.Database, $"{prefix}:{memberID}:*"))
                    {
                        cache.KeyDelete(key);
                    }
                }
            }
        }

        public void DeleleteCachePembahasan(long jadwalUjianID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Pembahasan}:{memberID}:{jadwalUjianID}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteCachePaketProgramAktiv(int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.PaketProgramAktif}:{memberID}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteOtherFileType(int type, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.OtherFileType}:{memberID}:{type}";
            cache.KeyDelete(cacheKey);
        }
        
        public void DeleteSoalPaket(int paketId, int memberID)
        {
            var cache = GetDatabase();
            // The key matches GetSoal only when paketId equals the schedule's PaketID.
            var cacheKey = $"{CacheEnum.Soal}:{memberID}:{paketId}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteSoalBySoalID(long soalID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.Soal2}:{memberID}:{soalID}";
            // This removes the single-question entry written by GetSoalBySoalID.
            cache.KeyDelete(cacheKey);
        }
        
        public void DeletePaketProgram(int paketProgramID, int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.PaketProgram}:{memberID}:{paketProgramID}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteTotalSiswa(int memberID)
        {
            var cache = GetDatabase();
            var cacheKey = $"{CacheEnum.TotalSiswa}:{memberID}";
            cache.KeyDelete(cacheKey);
        }

        public void DeleteTestimoni(int memberId)
        {
            var cache = GetDatabase();
            var mm = new MemberManager();
            var m = mm.GetById(memberId);
            // Testimonial and info keys are built from the member code, so the member is loaded
            // first to turn the numeric ID into Kode.
            var cacheKey = $"{CacheEnum.Testimoni}:{m.Kode}";
            cache.KeyDelete(cacheKey);
        }
        
        public void DeleteInfo(int memberId)
        {
            var cache = GetDatabase();
            var mm = new MemberManager();
            var m = mm.GetById(memberId);
            var cacheKey = $"{CacheEnum.Info}:{m.Kode}";
            cache.KeyDelete(cacheKey);
        }

        #region Private

        private void SetCache<T>(IDatabase cache, string key, T data, TimeSpan? expired = default(TimeSpan?))
        {
            try
            {
                // Callers that pass no expiry get 30 days. The TotalSiswa entries pass 60 minutes,
                // and the question, testimonial and info entries pass one day.
                if (expired == null)
                {
                    expired = TimeSpan.FromDays(30);
                }

                // Any serialization or Redis error is swallowed and the StringSet result is
                // ignored, so a failed write only means the next read goes back to the manager.
                var dataJson = JsonConvert.SerializeObject(data);
                bool isCache = cache.StringSet(key, dataJson, expired);
            }
            catch (Exception)
            {
            }
        }

        private T GetCache<T>(IDatabase cache, string key) where T : class
        {
            try
            {
                // The RedisValue is converted to string, which is null when the key does not
                // exist.
                string dataJson = cache.StringGet(key);
                if (!string.IsNullOrEmpty(dataJson))
                {
                    return JsonConvert.DeserializeObject<T>(dataJson);
                }
            }
            catch (Exception)
            {
            }
            // A missing key, an empty value and a Redis or JSON error all end here as null, which
            // every caller treats as a cache miss.
            return default(T);
        }
        #endregion
    }
}
