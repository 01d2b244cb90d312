using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global.Manager
{
    /// <summary>
    /// Manages promo codes and their package links in the database, and prices a package under a
    /// promo. Active promos are cached in the process-wide MemoryCache, keyed by member and code.
    /// </summary>
    public class PromoManager
    {
        private readonly string GlobalConnectionString;
        private readonly int IntervalShortCache = 2;
        /// <summary>
        /// MemoryCache.Default is one shared instance for the whole process, so entries written
        /// here are seen by every PromoManager.
        /// </summary>
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly MemberManager memberManager;
        public PromoManager(string  GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            cache = MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
            memberManager = new MemberManager();
        }
        /// <summary>
        /// Each call opens a new SqlConnection and sets the SimpleCRUD dialect to SQL Server first;
        /// the caller owns the connection and closes it through its using block.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var conn = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            conn.Open();
            return conn;
        }
        /// <summary>
        /// Inserts only the Promo row from the request and returns the key SimpleCRUD reports for
        /// it; no PromoDetail rows are written here.
        /// </summary>
        public async Task<int?> CreatePromoAsync(PromoCreate value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var rslt = await Dapper.SimpleCRUD.InsertAsync(connection, value.Promo);
                return rslt;
            }
        }
        /// <summary>
        /// Loads a promo by id and maps it to PromoView; returns null when no row exists, since
        /// mapping a null source yields null and the detail lookup is skipped.
        /// </summary>
        public async Task<PromoView> GetPromoAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var promo = await Dapper.SimpleCRUD.GetAsync<Promo>(connection, id);
                var config = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfileAddon()); });
                var mapper = config.CreateMapper();
                var ret = mapper.Map<PromoView>(promo);
                if (ret != null)
                {
                    // Each detail is enriched with its package's Kode, Nama and Tipe by one IN
                    // query over all linked package ids, instead of one query per detail.
                    var promoDetails = Dapper.SimpleCRUD.GetList<PromoDetail>(connection, "where PromoID=@id",new {id}).ToList();
                    if (promoDetails.Any())
                    {
                        ret.PromoDetails = new List<PromoDetailView>();
                        // The ids are ints, so joining them with commas gives a plain list such as
                        // "4,9,12" for the IN clause.
                        var paketIDs = promoDetails.Select(x => x.PaketProgramID).ToList();
                        var strIDs = String.Join(",", paketIDs);
                        List<PaketProgram> paketPrograms = Dapper.SimpleCRUD.GetList<PaketProgram>(connection, $"where PaketProgramID in ({strIDs}) ").ToList();
                        foreach (var item in promoDetails)
                        {
                            var pd = mapper.Map<PromoDetailView>(item);
                            var pro = paketPrograms.FirstOrDefault(x => x.PaketProgramID == item.PaketProgramID);
                            // A detail whose package row is missing is still added, with
                            // KodePaket, NamaPaket and Tipe left unset.
                            if (pro != null)
                            {
                                pd.KodePaket = pro.Kode;
                                pd.NamaPaket = pro.Nama;
                                pd.Tipe = pro.Tipe;
                            }
                            ret.PromoDetails.Add(pd);
                        }
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Prices a package under a promo code for the current user's member. Returns null when the
        /// code has no active cached promo or the package is not linked to it.
        /// </summary>
        public async Task<PromoUsingView> GetPromoAsync(string kode, int paketProgramID, int jenis, double hargaPaketSebelumnya, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // The lookup goes through the cache, so it only finds promos with StatusID 1, and
                // edits may take effect only after the cache entry is removed or expires.
                var promo = await GetCachePromo(kode, currentUser.MemberID);
                if (promo != null)
                {
                    // The package counts as linked if it is a PromoDetail row or an item of an
                    // affiliate template tied to the promo, as merged by GetCachePromo.
                    var isValid = promo.PromoDetails.Where(x => x.PaketProgramID == paketProgramID).FirstOrDefault();
                    if (isValid != null)
                    {
                        PromoUsingView ret = new PromoUsingView
                        {
                            PromoID = promo.PromoID,
                            Persentase = promo.Persentase,
                            Nominal = promo.Nominal,
                            HargaPaketSebelumnya= hargaPaketSebelumnya
                        };
                        // If the package row is not found, the view is returned with Potongan and
                        // HargaAkhir never set.
                        var paketProgram = await Dapper.SimpleCRUD.GetAsync<PaketProgram>(connection, paketProgramID);
                        if (paketProgram != null)
                        {
                            // Any jenis other than 2 or 3 leaves hargaPaket at 0, so both Potongan
                            // and HargaAkhir come out as 0.
                            int hargaPaket = 0;
                            if (jenis == 2) //reguler
                            {
                                hargaPaket = paketProgram.HargaReguler;
                            }
                            else if (jenis == 3)//premium
                            {
                                hargaPaket = paketProgram.HargaPremium;
                            }
                                
                            ret.Potongan = 0;
                            ret.HargaAkhir = 0;
                            if (hargaPaket > 0)
                            {
                                // Promo.Jenis 1 is a percentage discount capped by Maksimal; Jenis
                                // 2 is a fixed amount. Any other value leaves Potongan 0 and
                                // HargaAkhir 0 before the previous-price step.
                                if (promo.Jenis == 1) //persentase
                                {
                                    // The ?? binds looser than *, so a null Persentase makes the
                                    // whole product null and the discount 0. Example: hargaPaket
                                    // 200000 and Persentase 10 give 20000; with Maksimal 15000 it
                                    // is capped to 15000 and HargaAkhir is 185000.
                                    ret.Potongan = (hargaPaket * promo.Persentase ?? 0) / 100;
                                    if (promo.Maksimal > 0 && ret.Potongan > promo.Maksimal)
                                    {
                                        ret.Potongan = promo.Maksimal.Value;
                                    }
                                    ret.HargaAkhir = hargaPaket - ret.Potongan;
                                }
                                else if (promo.Jenis == 2) //nominal
                                {
                                    ret.Potongan = promo.Nominal ?? 0;
                                    ret.HargaAkhir = hargaPaket - ret.Potongan;
                                }
                                // The price of a package already paid is subtracted after the
                                // discount. Example: 185000 minus 50000 gives 135000.
                                if (hargaPaketSebelumnya > 0)
                                {
                                    ret.HargaAkhir = ret.HargaAkhir - hargaPaketSebelumnya;
                                }

                                // The floor at 0 covers both a discount above the package price
                                // and a previous price above the discounted price.
                                if (ret.HargaAkhir < 0)
                                    ret.HargaAkhir = 0;
                            }
                        }
                        return ret;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns one page of the caller's promos, filtered by whichever of Kode, Referensi, Jenis
        /// and StatusID are set.
        /// </summary>
        public async Task<ApiResponseList<PromoView>> GetPromoListAsync(PromoRequest request, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // MemberID is overwritten from the current user, so the caller cannot list another
                // member's promos through the request.
                request.MemberID = currentUser.MemberID;
                string conditions = "where MemberID=@MemberID";
                if (!String.IsNullOrEmpty(request.Kode))
                {
                    // The Kode and Referensi values are passed unchanged to LIKE, so wildcards
                    // must already be in the request values; without them the match is exact.
                    conditions += " and Kode like @Kode";
                }
                if (!String.IsNullOrEmpty(request.Referensi))
                {
                    conditions += " and Referensi like @Referensi";
                }
                if (request.Jenis.HasValue)
                {
                    conditions += " and Jenis=@Jenis";
                }
                if (request.StatusID.HasValue)
                {
                    conditions += " and StatusID=@StatusID";
                }
                // A missing or rejected sort falls back to newest first by PromoID.
                var order = GetOrder(request.SortCol,request.SortDir);
                if (String.IsNullOrEmpty(order))
                {
                    order = "PromoID Desc";
                }
                var dataList = await SimpleCRUD.GetListPagedAsync<Promo>(connection, request.PageIndex, request.PageSize, conditions, order,request);
                var config = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfileAddon()); });
                var mapper = config.CreateMapper(); var ret = mapper.Map<List<PromoView>>(dataList.ToList());
                // The count reuses the same condition string and parameter object as the page
                // query, so TotalRecords counts every matching row, not just the current page.
                int totalRecords = Dapper.SqlMapper.QueryFirst<int>(connection, "select count(*) FROM Promo " + conditions, request);
                // No separate filtered count is computed; TotalRecordsFiltered always equals
                // TotalRecords.
                int totalRecordsFiltered = totalRecords;
                ApiResponseList<PromoView> rsp = new ApiResponseList<PromoView>
                {
                    Records = ret,
                    PageIndex = request?.PageIndex ?? 0,
                    PageSize = request?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered
                };
                return rsp;
            }
        }
        /// <summary>
        /// Resolves the member by its code and reports whether that member has any promo with the
        /// given code. StatusID is not checked, so inactive promos count too. An unknown member
        /// code throws ApiException rather than returning false.
        /// </summary>
        public async Task<bool> ValdiatePromoKode(string promoKode, string memberKode)
        {
            var member = memberManager.GetByKode(memberKode);
            if (member == null)
                throw new ApiException("Member not found");
            using (IDbConnection connection = GetOpenConnection())
            {
                var data = Dapper.SimpleCRUD.GetList<Promo>(connection, "where MemberId=@MemberID and Kode=@promoKode", new { MemberID= member.MemberID, promoKode = promoKode }).ToList();
                if (data.Any())
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Copies the editable fields onto the stored promo row and then syncs its detail rows to
        /// the request list. Returns the number of promo rows updated.
        /// </summary>
        public async Task<int?> UpdatePromoAsync(PromoUpdate value)
        {
            int? ret = 0;
            DateTime dt = DateTime.UtcNow;
            var promo = value.Promo;
            using (IDbConnection connection = GetOpenConnection())
            {
                var data = Dapper.SimpleCRUD.Get<Promo>(connection, promo.PromoID);
                // The old code is kept so that both the old and the new cache keys can be cleared
                // after a rename.
                var oldKode = data.Kode;
                data.Kode = promo.Kode;
                data.Referensi = promo.Referensi;
                data.Jenis = promo.Jenis;
                data.Persentase = promo.Persentase;
                data.Nominal = promo.Nominal;
                data.Maksimal = promo.Maksimal;
                data.StatusID = promo.StatusID;
                data.Keterangan = promo.Keterangan;
                data.UpdatedBy = promo.UpdatedBy;
                data.UpdatedDate = dt;

                int updatedRowsReg = await connection.UpdateAsync(data);
                ret = updatedRowsReg;
                var existingDetail = Dapper.SimpleCRUD.GetList<PromoDetail>(connection, "where PromoID=@PromoID", new { PromoID = promo.PromoID }).ToList();
                // Stored details whose ids are absent from the request are marked for deletion.
                // When value.PromoDetails is null, nothing is marked, so every existing detail is
                // kept.
                var delRow = existingDetail.Where(x => value.PromoDetails != null && !value.PromoDetails.Select(y=>y.PromoDetailID).ToList().Contains(x.PromoDetailID)).ToList();
                if (value.PromoDetails!=null)
                {
                    foreach (var item in value.PromoDetails)
                    {
                        // A request item whose PromoDetailID matches a stored row updates that
                        // row's package; any other id, such as 0, inserts a new detail under this
                        // promo.
                        var existing= existingDetail.FirstOrDefault(x=>x.PromoDetailID==item.PromoDetailID);
                        if (existing != null)
                        {
                            existing.PaketProgramID = item.PaketProgramID;
                            existing.UpdatedBy = promo.UpdatedBy;
                            existing.UpdatedDate = dt;
                            await connection.UpdateAsync(existing);
                        }
                        else
                        {
                            PromoDetail pd = new PromoDetail
                            {
                                PromoID = promo.PromoID,
                                PaketProgramID = item.PaketProgramID,
                                CreatedBy = promo.UpdatedBy,
                                CreatedDate = dt,
                            };
                            await connection.InsertAsync(pd);
                        }                        
                    }
                }
                // Deletions run after the updates and inserts, and work only on rows loaded before
                // the loop.
                if(delRow.Any())
                {
                    foreach (var delItem in delRow)
                    {
                        await connection.DeleteAsync(delItem);
                    }
                }
                // Removing both keys stops GetPromoAsync from serving the old promo by its old
                // code or stale data under its new code. If the code did not change, the second
                // call just finds nothing to remove.
                RemoveCachePromo(oldKode,data.MemberID);
                RemoveCachePromo(data.Kode,data.MemberID);
            }
            return ret;
        }
        /// <summary>
        /// Deletes the Promo row by id and clears its cache entry; this method does not touch
        /// PromoDetail rows.
        /// </summary>
        public async Task<int?> DeletePromoAsync(int id)
        {
            int? ret = 0;
            using (IDbConnection connection = GetOpenConnection())
            {
                var data = Dapper.SimpleCRUD.Get<Promo>(connection, id);
                int deletedRows = await connection.DeleteAsync(data);
                ret = deletedRows;
                RemoveCachePromo(data.Kode,data.MemberID);
            }
            return ret;
        }
        /// <summary>
        /// Builds the same key format as GetCachePromo, e.g. member 7 and code "HEMAT" give
        /// "promo#7#HEMAT".
        /// </summary>
        private void RemoveCachePromo(string kode, int memberId)
        {
            var cacheKey = $"promo#{memberId}#{kode}";
            cache.Remove(cacheKey);
        }
        /// <summary>
        /// Returns the active promo for a code and member, from the cache or built from the
        /// database. Only a found promo is stored, so an unknown code queries the database on every
        /// call.
        /// </summary>
        private async Task<PromoView> GetCachePromo(string kode,int memberId)
        {
            var cacheKey = $"promo#{memberId}#{kode}";
            PromoView rslt;
            if (cache.Contains(cacheKey))
            {
                rslt = (PromoView)cache.Get(cacheKey);
            }
            else
            {
                using (IDbConnection connection = GetOpenConnection())
                {
                    // Only StatusID 1 promos are loaded. If several rows match, the first one
                    // returned is used.
                    var promos= Dapper.SimpleCRUD.GetList<Promo>(connection, "where kode=@kode and memberID=@memberId and statusID=@statusID", new { kode = kode, memberId=memberId,statusID=1 })
                    .ToList();
                    var promo = promos.FirstOrDefault();
                    var config = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfileAddon()); });
                    var mapper = config.CreateMapper();
                    rslt = mapper.Map<PromoView>(promo);
                    if (rslt != null)
                    {
                        List<int> ids = new List<int>();
                        var promoDetails = Dapper.SimpleCRUD.GetList<PromoDetail>(connection, "where PromoID=@id", new { id = promo.PromoID }).ToList();
                        if (promoDetails.Count>0)
                        {
                            ids = promoDetails.Select(x => x.PaketProgramID).ToList();
                        }
                        // The affiliate template items are appended to both the id list and the
                        // detail list, so their packages get the same Kode, Nama and Tipe
                        // enrichment as regular details.
                        var promoAffiliator = await GetPromoAffiliator(promo.PromoID);
                        if (promoAffiliator.Count>0)
                        {
                            var tid = promoAffiliator.Select(q => q.PaketProgramID).ToList();
                            ids.AddRange(tid);
                            promoDetails.AddRange(promoAffiliator);
                        }
                        // With no linked packages at all, PromoDetails stays as the mapper left
                        // it, and GetPromoAsync then searches that value.
                        if (ids.Count > 0)
                        {
                            var strIDs = String.Join(",", ids);
                            List<PaketProgram> paketPrograms = Dapper.SimpleCRUD.GetList<PaketProgram>(connection, $"where PaketProgramID in ({strIDs}) ").ToList();
                            rslt.PromoDetails = new List<PromoDetailView>();
                            foreach (var item in promoDetails)
                            {
                                var pd = mapper.Map<PromoDetailView>(item);
                                var pro = paketPrograms.FirstOrDefault(x => x.PaketProgramID == item.PaketProgramID);
                                if (pro != null)
                                {
                                    pd.KodePaket = pro.Kode;
                                    pd.NamaPaket = pro.Nama;
                                    pd.Tipe = pro.Tipe;
                                }
                                rslt.PromoDetails.Add(pd);
                            }
                        }
                    }
                    // The sliding expiration keeps a promo cached while it is read at least once a
                    // minute; it drops one minute after the last read.
                    CacheItemPolicy policy = new CacheItemPolicy
                    {
                        SlidingExpiration = TimeSpan.FromMinutes(1)
                    };
                    if (rslt != null)
                        cache.Add(cacheKey, rslt, policy);
                }
            }            
            return rslt;
        }
        /// <summary>
        /// Builds an ORDER BY fragment only when both parts are given, the column is a plain
        /// identifier, and the direction is asc or desc in any case. Example: ("Kode", "ASC") gives
        /// "Kode ASC"; ("Kode;x", "asc") or ("Kode", "up") give null.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            if (!String.IsNullOrEmpty(column) && !String.IsNullOrEmpty(order))
            {
                if (!Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                    return null;
                if (!order.Equals("asc", StringComparison.OrdinalIgnoreCase) && !order.Equals("desc", StringComparison.OrdinalIgnoreCase))
                    return null;
                return $"{column} {order}";
            }
            return null;
        }
        /// <summary>
        /// Reads the package ids of the affiliate templates tied to a promo, each returned as a
        /// PromoDetailView with only PaketProgramID and PromoID set. It opens its own connection,
        /// separate from the caller's.
        /// </summary>
        private async Task<List<PromoDetailView>> GetPromoAffiliator(int promoId)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                string q = @"select tpi.ItemId as PaketProgramID,ap.PromoId as PromoID
                            from TALLAVEX_AFFILIATE.dbo.AffiliatorPromo (nolock) as ap 
                            join TALLAVEX_AFFILIATE.dbo.TemplatePromo (nolock) as tp on ap.TemplatePromoId=tp.Id
                            join TALLAVEX_AFFILIATE.dbo.TemplatePromoItem (nolock) as tpi on tp.Id=tpi.TemplatePromoId
                            where ap.PromoId=@promoId";
                return Dapper.SqlMapper.Query<PromoDetailView>(connection, q, new { promoId }).ToList();
            }
        }
    }
}
