/*
 * Reads and writes PaketProgram rows and their child rows (tryout details, videos, streaming
 * items, bundling prices and materials) in SQL Server, using Dapper and the Dapper SimpleCRUD
 * extensions. Every public method opens its own connection through GetOpenConnection and disposes
 * it before returning. Entity rows are turned into view types by an AutoMapper configuration that
 * is built on each call from MappingProfileAddon. List methods either build a WHERE clause with
 * bound parameters or filter a list the caller passes in, and several call MapSummaryPaket to
 * attach per-row counts and materials. Update reconciles each child collection against the
 * request, and then it and Delete evict two MemoryCache keys.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Obsato;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using static Dapper.SqlMapper;

namespace TELVILIO.Addon.Global.Manager
{
    public class PaketProgramManager
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and read by GetOpenConnection, so every method connects to
        /// the same database.
        /// </summary>
        private readonly string GlobalConnectionString;
        /// <summary>
        /// Holds MemoryCache.Default, which is shared across the whole process, so the keys Update
        /// and Delete remove are visible to any other code that uses the default cache. No method
        /// here adds entries.
        /// </summary>
        private readonly MemoryCache cache;
        private readonly string dbName = "telvilio_obsato";
        /// <summary>
        /// These helpers are created together with this manager. GetPage uses siswaManager to
        /// resolve the student type, and GetLatihanDetail uses the two schedule helpers to attach a
        /// schedule and an attendance record to each child tag.
        /// </summary>
        JadwalUjianManager jadwalUjianManager = new JadwalUjianManager();
        SiswaManager siswaManager = new SiswaManager();
        JadwalUjianAbsensiManager jadwalAbsensiManager = new JadwalUjianAbsensiManager();
        #endregion Fields

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PaketProgramManager"/> class.
        /// </summary>
        /// <param name="GlobalConnectionString">The connection string.</param>

        public PaketProgramManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            // Uses the process-wide default instance rather than a private cache, so evictions
            // reach entries stored under the same keys elsewhere.
            cache = MemoryCache.Default;
        }


        #endregion Ctor

        #region Methods

        /// <summary>
        /// Gets the open connection.
        /// </summary>
        /// <returns>
        /// System.Data.IDbConnection.
        /// </returns>
        private IDbConnection GetOpenConnection()
        {
            // Each call creates a new connection. Callers wrap it in using, so it is closed when
            // their block ends.
            var connection = new SqlConnection(GlobalConnectionString);
            // SimpleCRUD keeps its dialect as a static setting. Setting it before each use makes
            // Get, Insert, GetListPaged and RecordCount produce SQL Server syntax no matter what
            // was set before.
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            // The connection is opened here so callers can run queries straight away without
            // opening it themselves.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Gets the element by the specified Id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Task&lt;PaketProgramView&gt;.</returns>
        public async Task<PaketProgramView> GetById(int id, CurrentUser currentUser)
        {
            // Builds one PaketProgramView with all of its child collections, using a single
            // connection for every query below.
            using (IDbConnection cn = GetOpenConnection())
            {
                // When no row has this key the result is null, and the null check below then skips
                // all child loading, so the method returns null.
                var dt = await cn.GetAsync<PaketProgram>(id);
                // A new mapper configuration is built on every call. MappingProfileAddon supplies
                // the PaketProgram to PaketProgramView map that the next line uses.
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<PaketProgramView>(dt);
                if (data != null)
                {
                    // The appended text starts with " where", so BankQuery.QueryTryout must end at
                    // a point where a WHERE clause can follow, with no WHERE of its own.
                    data.DataPaketProgramDetail = cn.Query<PaketProgramDetailView>(BankQuery.QueryTryout + " where PaketProgramID=@id", new { id = id }).ToList();
                    if (data.DataPaketProgramDetail.Any())
                    {
                        var materiItems = new List<PaketProgramDetailMateri>();
                        // The detail IDs are collected so all detail materials load in one IN
                        // query instead of one query per detail. Dapper expands the list into
                        // separate parameters.
                        var ids = data.DataPaketProgramDetail.Select(s => s.PaketProgramDetailID).ToList();
                        // Keeps an empty ID list away from the IN query. An empty list leaves
                        // materiItems empty, so every detail gets an empty DataMateri.
                        if (ids.Count > 0)
                        {
                            materiItems = cn.Query<PaketProgramDetailMateri>("select * from PaketProgramDetailMateri where PaketProgramDetailID in @ids", new { ids = ids }).ToList();
                        }

                        foreach (var item in data.DataPaketProgramDetail)
                        {
                            // One stored procedure call per detail, keyed by the current member
                            // and the detail's TagID. When the procedure returns no row,
                            // TagMapping keeps whatever value the query gave it.
                            var tag = cn.QueryFirstOrDefault<TagView>("SP_TagMapping", new { MemberID = currentUser.MemberID, TagID = item.TagID }, commandType: CommandType.StoredProcedure);

                            if (tag != null)
                            {
                                item.TagMapping = tag.Mapping;
                            }
                            // Groups the materials loaded earlier in memory. For example, details
                            // 5 and 7 with material rows for 5, 5 and 7 end up with two materials
                            // on detail 5 and one on detail 7.
                            item.DataMateri = materiItems.Where(q => q.PaketProgramDetailID == item.PaketProgramDetailID).ToList();
                        }
                    }
                    // Videos follow the same pattern as details: load the parent rows, then fetch
                    // all of their materials in one IN query and split them per video.
                    data.DataPaketProgramVideo = cn.Query<PaketProgramVideoView>("select * from PaketProgramVideo where PaketProgramID=@id", new { id = id }).ToList();
                    if (data.DataPaketProgramVideo.Any())
                    {
                        var materiItems = new List<PaketProgramVideoMateri>();
                        var ids = data.DataPaketProgramVideo.Select(s => s.PaketProgramVideoID).ToList();
                        if (ids.Count > 0)
                        {
                            materiItems = cn.Query<PaketProgramVideoMateri>("select * from PaketProgramVideoMateri where PaketProgramVideoID in @ids", new { ids = ids }).ToList();
                        }

                        foreach (var item in data.DataPaketProgramVideo)
                        {
                            item.DataMateri = materiItems.Where(q => q.PaketProgramVideoID == item.PaketProgramVideoID).ToList();
                        }
                    }

                    // Streaming items load through BankQuery.QueryStreaming, which has the same
                    // rule as QueryTryout: its text must accept an appended WHERE clause.
                    data.DataPaketProgramStreaming = cn.Query<PaketProgramStreamingView>(BankQuery.QueryStreaming + " Where PaketProgramID=@id", new { id = id }).ToList();
                    if (data.DataPaketProgramStreaming.Any())
                    {
                        var materiItems = new List<PaketProgramStreamingMateri>();
                        var ids = data.DataPaketProgramStreaming.Select(s => s.PaketProgramStreamingID).ToList();
                        if (ids.Count > 0)
                        {
                            materiItems = cn.Query<PaketProgramStreamingMateri>("select * from PaketProgramStreamingMateri where PaketProgramStreamingID in @ids", new { ids = ids }).ToList();
                        }

                        foreach (var item in data.DataPaketProgramStreaming)
                        {
                            item.DataMateri = materiItems.Where(q => q.PaketProgramStreamingID == item.PaketProgramStreamingID).ToList();
                        }
                    }

                    // Bundling rows and package-level materials have no children of their own, so
                    // each needs only one query.
                    data.DataBundling = cn.Query<PaketProgramBundlingView>("select * from PaketProgramBundling Where PaketProgramID=@id", new { id = id }).ToList();

                    data.DataMateri = cn.Query<PaketProgramMateri>("select * from PaketProgramMateri where PaketProgramID=@id", new { id = id }).ToList();

                    // Only the mentor's name is copied. An unknown MentorID leaves MentorNama as
                    // it was mapped.
                    if (data.MentorID != null)
                    {
                        var mentor = cn.Query<Mentor>("select * from Mentor where MentorID=@id", new { id = data.MentorID }).FirstOrDefault();
                        if (mentor != null)
                        {
                            data.MentorNama = mentor.Nama;
                        }
                    }


                }

                return data;
            }
        }
        /// <summary>
        /// Returns every active row for the member with summaries always attached. Sorting by
        /// UpdatedDate, newest first, happens in memory after the query.
        /// </summary>
        public async Task<List<PaketProgramView>> GetPaketProgramAktiv(int memberId)
        {

            using (IDbConnection connection = GetOpenConnection())
            {
                // VPaketProgramAktif already limits rows to active packages, so this method adds
                // only the member filter.
                var sql = $"select * from VPaketProgramAktif where MemberID=@memberId ";
                var records = connection.Query<PaketProgramView>(sql, new { memberId = memberId }).OrderByDescending(q => q.UpdatedDate).ToList();
                MapSummaryPaket(true, records, connection);

                return records;

            }

        }
        /// <summary>
        /// Has two paths with the same filters. When useRedis is false, a WHERE clause is built
        /// over VPaketProgramAktif. When it is true, the caller-supplied paketProgramViews list is
        /// filtered in memory instead, and that list must not be null because the type filter
        /// always calls Where on it. Neither path pages its rows: PageIndex and PageSize are only
        /// echoed back.
        /// </summary>
        public async Task<ApiResponseList<PaketProgramView>> GetPage(ApiRequestCustom value, CurrentUser currentUser, bool adaTryout = false, bool adaVideo = false, bool adaKelasOnline = false, int tipeHarga = 0, bool useRedis = false, List<PaketProgramView> paketProgramViews = null)
        {
            if (!useRedis)
            {
                using (IDbConnection connection = GetOpenConnection())
                {
                    var sql = $"select * from VPaketProgramAktif where MemberID=@MemberID ";
                    var parameters = new DynamicParameters();
                    parameters.Add("MemberID", currentUser.MemberID);

                    // A null TanpaPaketKu counts as true. Unless the request sets it to false,
                    // packages the student has in paketprogrambeli or tryoutku are left out.
                    if (value.TanpaPaketKu.GetValueOrDefault(true))
                    {
                        var PaketProgramBeliIds = connection.Query<int>("select paketProgramID from paketprogrambeli (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        var TryoutKuIds = connection.Query<int>("select paketProgramID from tryoutku (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        // The two ID lists are joined as they are. Duplicates do no harm in an IN
                        // list. With no IDs, Dapper rewrites the list so it matches nothing, which
                        // makes NOT IN keep every row.
                        var paketProgramIds = PaketProgramBeliIds.Concat(TryoutKuIds).ToArray();

                        parameters.Add("PaketProgramIds", paketProgramIds);
                        sql += " and PaketProgramID NOT IN @PaketProgramIds ";
                    }

                    // Narrows the result to the packages the student already has, using the same
                    // two sources as the exclusion above.
                    if (value.HanyaPaketKu)
                    {
                        var PaketProgramBeliIds = connection.Query<int>("select paketProgramID from paketprogrambeli (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        var TryoutKuIds = connection.Query<int>("select paketProgramID from tryoutku (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        var paketProgramIds = PaketProgramBeliIds.Concat(TryoutKuIds).ToArray();

                        parameters.Add("PaketProgramIds", paketProgramIds);
                        sql += " and PaketProgramID IN @PaketProgramIds ";
                    }

                    //filter berdasarkan keword
                    if (!string.IsNullOrEmpty(value.Keyword))
                    {
                        // The keyword is wrapped in % so it matches anywhere inside nama or kode.
                        parameters.Add("keyword", $"%{value.Keyword}%");
                        sql += " and (nama like @keyword or kode like @keyword) ";
                    }
                    //filter berdasarkan subkeyword
                    if (!string.IsNullOrEmpty(value.SubKeyword))
                    {
                        // The subkeyword is a second, separate LIKE group joined with AND, so a
                        // row must match both the keyword and the subkeyword.
                        parameters.Add("subkeyword", $"%{value.SubKeyword}%");
                        sql += " and (nama like @subkeyword or kode like @subkeyword) ";
                    }

                    // A missing SiswaID is passed as 0, and a null type result falls back to 1.
                    // For example, type 2 keeps only Tipe = 2, while type 1 keeps both Tipe 1 and
                    // Tipe 3.
                    var tipe = siswaManager.GetTipeSiswa(currentUser.SiswaID ?? 0, currentUser.MemberID) ?? 1;
                    if (tipe == 1)
                    {
                        parameters.Add("TipeUtbk", 1);
                        parameters.Add("TipeUTBKNonIRT", 3);
                        sql += " and (Tipe = @TipeUtbk or Tipe = @TipeUTBKNonIRT) ";
                    }
                    else
                    {
                        parameters.Add("Tipe", tipe);
                        sql += " and Tipe = @Tipe ";
                    }


                    // Only one of these three flags applies, in this order: kelas online, then
                    // video (without kelas online), then tryout (without video or kelas online).
                    if (adaKelasOnline)
                    {
                        sql += " and AdaKelasOnline = 1 ";
                    }
                    else if (adaVideo)
                    {
                        sql += " and AdaVideo = 1 and AdaKelasOnline = 0 ";
                    }
                    else if (adaTryout)
                    {
                        sql += " and AdaTryout = 1 and AdaVideo = 0 and AdaKelasOnline = 0 ";
                    }

                    // The Has flags are joined with OR and then added as one AND group. For
                    // example, HasVideo and HasTryout add " and (AdaVideo = 1 OR AdaTryout = 1)".
                    var filterOR = new List<string>();
                    if (value.HasKelasOnline)
                    {
                        filterOR.Add("AdaKelasOnline = 1");
                    }
                    if (value.HasVideo)
                    {
                        filterOR.Add("AdaVideo = 1");
                    }
                    if (value.HasTryout)
                    {
                        filterOR.Add("AdaTryout = 1");
                    }
                    if (filterOR.Count > 0)
                    {
                        sql += $" and ({string.Join(" OR ", filterOR)})";
                    }

                    //filter berdasarkan harga reguler dan premium
                    if (tipeHarga > 0)
                    {
                        sql += $" and ( PaketReguler = 1 or PaketPremium = 1 ) ";
                    }
                    else if (tipeHarga < 0)
                    {
                        sql += $" and PaketGratis = 1 ";
                    }

                    if (value.IsRekomendasi.GetValueOrDefault())
                    {
                        sql += $" and IsRekomendasi = 1 ";
                    }
                    // All matching rows are fetched and then sorted by UpdatedDate, newest first,
                    // in memory. Because nothing is paged, TotalRecords equals the number of
                    // records returned.
                    var records = connection.Query<PaketProgramView>(sql, parameters).OrderByDescending(q => q.UpdatedDate).ToList();
                    // Summary counts and materials are added only when the request sets
                    // IncSummaryPaket, at a cost of several queries per row.
                    MapSummaryPaket(value.IncSummaryPaket, records, connection);


                    var totalRecords = records.Count();
                    return new ApiResponseList<PaketProgramView>
                    {
                        Records = records,
                        PageIndex = value?.PageIndex ?? 0,
                        PageSize = value?.PageSize ?? 0,
                        TotalRecords = totalRecords,
                        TotalRecordsFiltered = totalRecords,
                    };


                }
            }
            else
            {
                using (IDbConnection connection = GetOpenConnection())
                {
                    // On this path the only database query is the ownership lookup. Every other
                    // filter runs in memory on the supplied list.
                    var paketProgramList = paketProgramViews;

                    if (value.TanpaPaketKu.GetValueOrDefault(true))
                    {
                        var PaketProgramBeliIds = connection.Query<int>("select paketProgramID from paketprogrambeli (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        var TryoutKuIds = connection.Query<int>("select paketProgramID from tryoutku (nolock) where siswaID=@SiswaID", new { SiswaID = currentUser.SiswaID }).ToList();
                        var paketProgramIds = PaketProgramBeliIds.Concat(TryoutKuIds).ToArray();

                        // Leaves out packages the student owns by checking membership in the
                        // combined ID array, which matches the NOT IN clause of the SQL path.
                        paketProgramList = paketProgramList.Where(x => !paketProgramIds.Contains(x.PaketProgramID)).ToList();
                    }

                    //filter berdasarkan keword
                    if (!string.IsNullOrEmpty(value.Keyword))
                    {
                        // Matching is case-insensitive through ToLower. Every row needs a non-null
                        // Nama and Kode, because either being null throws here.
                        paketProgramList = paketProgramList.Where(c => c.Nama.ToLower().Contains(value.Keyword.ToLower()) || c.Kode.ToLower().Contains(value.Keyword.ToLower())).ToList();
                    }
                    //filter berdasarkan subkeyword
                    if (!string.IsNullOrEmpty(value.SubKeyword))
                    {
                        paketProgramList = paketProgramList.Where(c => c.Nama.ToLower().Contains(value.SubKeyword.ToLower()) || c.Kode.ToLower().Contains(value.SubKeyword.ToLower())).ToList();
                    }

                    var tipe = siswaManager.GetTipeSiswa(currentUser.SiswaID ?? 0, currentUser.MemberID) ?? 1;
                    if (tipe == 1)
                    {
                        // Applies the same type rule as the SQL path: student type 1 accepts
                        // package types 1 and 3.
                        paketProgramList = paketProgramList.Where(c => c.Tipe == 1 || c.Tipe == 3).ToList();
                    }
                    else
                    {
                        paketProgramList = paketProgramList.Where(c => c.Tipe == tipe).ToList();
                    }

                    if (adaKelasOnline)
                    {
                        paketProgramList = paketProgramList.Where(c => c.AdaKelasOnline.GetValueOrDefault()).ToList();
                    }
                    else if (adaVideo)
                    {
                        // Comparing a nullable bool with true or false never matches null, so a
                        // row whose AdaKelasOnline is null is dropped by the video and tryout
                        // filters.
                        paketProgramList = paketProgramList.Where(c => c.AdaVideo == true && c.AdaKelasOnline == false).ToList();
                    }
                    else if (adaTryout)
                    {
                        paketProgramList = paketProgramList.Where(c => c.AdaTryout == true && c.AdaVideo == false && c.AdaKelasOnline == false).ToList();
                    }

                    //filter berdasarkan harga reguler dan premium
                    if (tipeHarga > 0)
                    {
                        paketProgramList = paketProgramList.Where(c => c.PaketReguler == true || c.PaketPremium == true).ToList();
                    }
                    else if (tipeHarga < 0)
                    {
                        paketProgramList = paketProgramList.Where(c => c.PaketGratis == true).ToList();
                    }

                    if (value.IsRekomendasi.GetValueOrDefault())
                    {
                        paketProgramList = paketProgramList.Where(q => q.IsRekomendasi.GetValueOrDefault()).ToList();
                    }

                    // MapSummaryPaket is not called on this path, so the records keep whatever
                    // summary values the supplied list already had.
                    var totalRecords = paketProgramList.Count();
                    return new ApiResponseList<PaketProgramView>
                    {
                        Records = paketProgramList,
                        PageIndex = value?.PageIndex ?? 0,
                        PageSize = value?.PageSize ?? 0,
                        TotalRecords = totalRecords,
                        TotalRecordsFiltered = totalRecords,
                    };
                }
            }
        }


        /// <summary>
        /// Gets the list by the specified request.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Task&lt;ApiResponseList&lt;PaketProgramView&gt;&gt;.</returns>
        public async Task<ApiResponseList<PaketProgramView>> GetPage(ApiRequestList value, CurrentUser currentUser)
        {
            // Pages at the database through SimpleCRUD. Unlike the other GetPage overload, this
            // one reads PaketProgram directly rather than the active view.
            using (IDbConnection connection = GetOpenConnection())
            {
                var orderBy = string.Empty;
                string conditions = string.Empty;
                var parameters = new DynamicParameters();

                // Every query is scoped to the current member. The conditions text and its
                // parameters are built together so RecordCount can reuse both.
                conditions = $"where MemberID=@memberID ";

                parameters.Add("memberID", currentUser.MemberID);

                //Set the filter
                FilterExtension.SetFilter(value, ref conditions, ref parameters);

                //filter berdasarkan keword
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    conditions += " and (nama like @keyword or kode like @keyword)";
                    // The keyword goes through EncodeForLike before it is bound, unlike the
                    // overload above, which adds % around the raw keyword.
                    parameters.Add("keyword", value.Keyword.EncodeForLike());

                }

                //sortby 
                if (!string.IsNullOrEmpty(value.SortCol) && !string.IsNullOrEmpty(value.SortDir)
                    && Regex.IsMatch(value.SortCol, "^[A-Za-z0-9_]+$")
                    && (value.SortDir.Equals("asc", StringComparison.OrdinalIgnoreCase) || value.SortDir.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                {
                    orderBy = $"{value.SortCol} {value.SortDir}";
                }
                else
                {
                    orderBy = "PaketProgramID Desc";
                }


                // The page number, page size, conditions and order all come from the request as
                // checked above.
                var records = await connection.GetListPagedAsync<PaketProgram>(pageNumber: value.PageIndex, rowsPerPage: value.PageSize, conditions: conditions, orderBy: orderBy, parameters: parameters);
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<List<PaketProgramView>>(records.ToList());
                // The count uses the same conditions and parameters as the page, so TotalRecords
                // reflects the filtered set. TotalRecordsFiltered equals it.
                int totalRecords = connection.RecordCount<PaketProgram>(conditions: conditions, parameters: parameters);
                int totalRecordsFiltered = totalRecords;

                return new ApiResponseList<PaketProgramView>
                {
                    Records = data,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered,
                };
            }
        }

        /// <summary>
        /// Creates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="currentUser">The current user.</param>
        /// <returns>Task&lt;System.Nullable&lt;System.Int32&gt;&gt;.</returns>
        public async Task<int?> Create(PaketProgram value, CurrentUser currentUser)
        {
            // MemberID, CreatedBy and CreatedDate are always overwritten from the current user and
            // the current UTC time. The method returns the key that InsertAsync generates.
            using (IDbConnection connection = GetOpenConnection())
            {
                value.MemberID = currentUser.MemberID;
                value.CreatedBy = currentUser.UserID;
                value.CreatedDate = DateTimeExtension.GetUTC();
                var result = await connection.InsertAsync<PaketProgram>(value);
                return result;
            }
        }

        /// <summary>
        /// Updates the specified id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="currentUser">The current user.</param>
        public async Task Update(int id, PaketProgramUpdate value, CurrentUser currentUser)
        {
            // The mapper is needed only to turn new child items from the request into entity types
            // before they are inserted.
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfileAddon());
            }).CreateMapper();
            // No transaction wraps the steps below. Each statement takes effect on its own, so an
            // exception partway through leaves the writes already done in place.
            using (IDbConnection cn = GetOpenConnection())
            {
                #region PaketProgram

                // A missing id gives null here, and the assignments below then throw, so the
                // package must already exist.
                var dto = cn.Get<PaketProgram>(id);
                dto.Kode = value.Kode;
                dto.Nama = value.Nama;
                dto.Tipe = value.Tipe;
                dto.PaketGratis = value.PaketGratis;
                dto.PaketReguler = value.PaketReguler;
                dto.HargaReguler = value.HargaReguler;
                dto.HargaBaseReguler = value.HargaBaseReguler;
                dto.PaketPremium = value.PaketPremium;
                dto.HargaPremium = value.HargaPremium;
                dto.HargaBasePremium = value.HargaBasePremium;
                dto.StatusID = value.StatusID;
                dto.Keterangan = value.Keterangan.Convert();
                dto.KeteranganLengkap = value.KeteranganLengkap.Convert();

                dto.UrlImage = value.UrlImage;
                dto.UrlDemoVideo = value.UrlDemoVideo;

                dto.AdaKelasOnline = false;
                // These flags are derived from the request's collections, so
                // DataPaketProgramDetail, DataPaketProgramVideo and DataPaketProgramStreaming must
                // all be non-null. The final AdaKelasOnline value comes from the streaming list.
                dto.AdaTryout = value.DataPaketProgramDetail.Any();
                dto.AdaVideo = value.DataPaketProgramVideo.Any();
                dto.AdaKelasOnline = value.DataPaketProgramStreaming.Any();

                dto.UpdatedBy = currentUser.UserID;
                dto.UpdatedDate = DateTimeExtension.GetUTC();
                dto.IsRekomendasi = value.IsRekomendasi;
                dto.IsFavorit = value.IsFavorit;
                dto.PersiapanKelas = value.PersiapanKelas;
                dto.MentorID = value.MentorID;
                dto.Kuota = value.Kuota;
                dto.ExpiredDays = value.ExpiredDays;
                dto.UrlImageMobile = value.UrlImageMobile;
                await cn.UpdateAsync(dto);
                #endregion

                #region update dataPaketProgramDetail

                // Child rows are found by value.PaketProgramID, while the parent row above was
                // loaded by id, so callers must pass matching values for both.
                var existItems = cn.GetList<PaketProgramDetail>($"where paketProgramID={value.PaketProgramID}");

                // Reconciles details by ID. An existing row missing from the request is deleted,
                // and a row present in it is updated in place. New rows are handled further down.
                foreach (var detail in existItems)
                {
                    var cek = value.DataPaketProgramDetail.FirstOrDefault(x => x.PaketProgramDetailID == detail.PaketProgramDetailID);
                    if (cek == null)
                    {
                        // A removed detail has its PaketProgramDetailTag rows deleted one by one
                        // before the detail row itself is deleted.
                        var tags = cn.GetList<PaketProgramDetailTag>($"where paketProgramDetailID={detail.PaketProgramDetailID}");
                        if (tags.Any())
                        {
                            foreach (var tag in tags)
                            {
                                await cn.DeleteAsync(tag);
                            }
                        }

                        await cn.DeleteAsync<PaketProgramDetail>(detail.PaketProgramDetailID);
                        continue;
                    }

                    #region Relation Table
                    // Copies the editable fields from the request. Tag rows for an existing detail
                    // are left alone; they are written only when a detail is new.
                    detail.JadwalUjianID = cek.JadwalUjianID;
                    detail.Seq = cek.Seq;
                    detail.Deskripsi = cek.Deskripsi;
                    detail.IniGratis = cek.IniGratis;
                    detail.IniReguler = cek.IniReguler;
                    detail.IniPremium = cek.IniPremium;
                    detail.Alias = cek.Alias;
                    detail.TagID = cek.TagID;
                    detail.GrupAngkatan = cek.GrupAngkatan;
                    detail.GrupBelajar = cek.GrupBelajar;
                    detail.UrlThumbnail = cek.UrlThumbnail;
                    detail.UpdatedDate = DateTimeExtension.GetUTC();
                    detail.UpdatedBy = currentUser.UserID;
                    await cn.UpdateAsync(detail);


                    // Materials are replaced as a whole: every row for the detail is deleted, then
                    // the request's list is inserted again. A null DataMateri leaves the detail
                    // with no materials. For example, three stored rows and two in the request end
                    // as two rows with new keys.
                    await cn.DeleteListAsync<PaketProgramDetailMateri>($"where paketProgramDetailID={detail.PaketProgramDetailID}");
                    if (cek.DataMateri != null)
                    {
                        foreach (var it in cek.DataMateri)
                        {
                            await cn.InsertAsync(new PaketProgramDetailMateri
                            {
                                PaketProgramDetailID = detail.PaketProgramDetailID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }

                    }

                    #endregion
                }

                // Only items with ID 0 count as new. An item that carries a nonzero ID with no
                // matching stored row is neither updated nor inserted.
                var newItems = value.DataPaketProgramDetail.Where(x => x.PaketProgramDetailID == 0).ToList();
                foreach (var item in newItems)
                {
                    var model = item;
                    model.MemberID = currentUser.MemberID;
                    model.CreatedBy = currentUser.UserID;
                    model.CreatedDate = DateTimeExtension.GetUTC();
                    model.PaketProgramID = value.PaketProgramID;
                    // The generated key is written back into the request item so the tag and
                    // material rows below point at it. A null key becomes 0.
                    model.PaketProgramDetailID = (await cn.InsertAsync(mapper.Map<PaketProgramDetail>(model))).GetValueOrDefault();
                    // TagIDs must be non-null on every new detail, because Any is called on it
                    // directly.
                    if (model.TagIDs.Any())
                    {
                        foreach (var tagID in model.TagIDs)
                        {
                            await cn.InsertAsync(new PaketProgramDetailTag
                            {
                                TagID = tagID,
                                PaketProgramDetailID = model.PaketProgramDetailID,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }
                    }


                    // The detail was just inserted, so this delete normally finds no rows. It
                    // keeps the material step the same as for existing details.
                    await cn.DeleteListAsync<PaketProgramDetailMateri>($"where paketProgramDetailID={model.PaketProgramDetailID}");
                    if (model.DataMateri != null)
                    {
                        foreach (var it in model.DataMateri)
                        {
                            await cn.InsertAsync(new PaketProgramDetailMateri
                            {
                                PaketProgramDetailID = model.PaketProgramDetailID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }
                    }
                }
                #endregion

                #region update dataPaketProgramVideo
                // Videos are reconciled the same way as details. A removed video has its materials
                // deleted first and then its own row.
                var existsVideos = cn.GetList<PaketProgramVideo>($"where paketProgramID={value.PaketProgramID}");

                foreach (var exist in existsVideos)
                {
                    var dto2 = value.DataPaketProgramVideo.FirstOrDefault(x => x.PaketProgramVideoID == exist.PaketProgramVideoID);
                    if (dto2 == null)
                    {
                        await cn.DeleteListAsync<PaketProgramVideoMateri>($"where paketProgramVideoID={exist.PaketProgramVideoID}");
                        await cn.DeleteAsync<PaketProgramVideo>(exist.PaketProgramVideoID);
                        continue;
                    }
                    // Copies the editable fields. The video's parent key and creation fields stay
                    // as stored.
                    exist.Url = dto2.Url;
                    exist.UrlThumbnail = dto2.UrlThumbnail;
                    exist.Nama = dto2.Nama;
                    exist.Seq = dto2.Seq;
                    exist.Deskripsi = dto2.Deskripsi;
                    exist.IniGratis = dto2.IniGratis;
                    exist.IniReguler = dto2.IniReguler;
                    exist.IniPremium = dto2.IniPremium;
                    exist.GrupAngkatan = dto2.GrupAngkatan;
                    exist.GrupBelajar = dto2.GrupBelajar;
                    exist.UpdatedDate = DateTimeExtension.GetUTC();
                    exist.UpdatedBy = currentUser.UserID;
                    await cn.UpdateAsync(exist);

                    // Video materials are replaced as a whole, and the material Type is carried
                    // over along with Nama and Link.
                    await cn.DeleteListAsync<PaketProgramVideoMateri>($"where paketProgramVideoID={exist.PaketProgramVideoID}");
                    if (dto2.DataMateri != null)
                    {
                        foreach (var it in dto2.DataMateri)
                        {
                            await cn.InsertAsync(new PaketProgramVideoMateri
                            {
                                PaketProgramVideoID = exist.PaketProgramVideoID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                Type = it.Type,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }

                    }



                }

                var newVideos = value.DataPaketProgramVideo.Where(x => x.PaketProgramVideoID == 0).ToList();
                foreach (var item in newVideos)
                {
                    var dto2 = item;
                    dto2.MemberID = currentUser.MemberID;
                    dto2.CreatedBy = currentUser.UserID;
                    dto2.CreatedDate = DateTimeExtension.GetUTC();
                    dto2.PaketProgramID = value.PaketProgramID;
                    // The request item is mapped to PaketProgramVideo for the insert, and the new
                    // key is written back so its materials attach to it.
                    dto2.PaketProgramVideoID = (await cn.InsertAsync(mapper.Map<PaketProgramVideo>(dto2))).GetValueOrDefault();
                    await cn.DeleteListAsync<PaketProgramVideoMateri>($"where paketProgramVideoID={dto2.PaketProgramVideoID}");
                    if (dto2.DataMateri != null)
                    {
                        foreach (var it in dto2.DataMateri)
                        {
                            await cn.InsertAsync(new PaketProgramVideoMateri
                            {
                                PaketProgramVideoID = dto2.PaketProgramVideoID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                Type = it.Type,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }
                    }

                }

                #endregion

                #region update dataPaketProgramStreaming
                // Streaming items follow the same delete, update and insert pattern, with their
                // own material table.
                var existsStreams = cn.GetList<PaketProgramStreaming>($"where paketProgramID={value.PaketProgramID}");


                foreach (var exist in existsStreams)
                {
                    var dto2 = value.DataPaketProgramStreaming.FirstOrDefault(x => x.PaketProgramStreamingID == exist.PaketProgramStreamingID);
                    if (dto2 == null)
                    {
                        await cn.DeleteListAsync<PaketProgramStreamingMateri>($"where paketProgramStreamingID={exist.PaketProgramStreamingID}");
                        await cn.DeleteAsync<PaketProgramStreaming>(exist.PaketProgramStreamingID);
                        continue;
                    }
                    // JadwalStreamingID links the item to a schedule row. GetPeserta and the
                    // meeting counts in GetKelasOnlineByTryoutkuId join on this key.
                    exist.JadwalStreamingID = dto2.JadwalStreamingID;
                    exist.Seq = dto2.Seq;

                    exist.UrlThumbnail = dto2.UrlThumbnail;
                    exist.Deskripsi = dto2.Deskripsi;
                    exist.IniGratis = dto2.IniGratis;
                    exist.IniReguler = dto2.IniReguler;
                    exist.IniPremium = dto2.IniPremium;
                    exist.GrupAngkatan = dto2.GrupAngkatan;
                    exist.GrupBelajar = dto2.GrupBelajar;

                    exist.UpdatedDate = DateTimeExtension.GetUTC();
                    exist.UpdatedBy = currentUser.UserID;
                    await cn.UpdateAsync(exist);

                    await cn.DeleteListAsync<PaketProgramStreamingMateri>($"where paketProgramStreamingID={exist.PaketProgramStreamingID}");
                    if (dto2.DataMateri != null)
                    {
                        foreach (var it in dto2.DataMateri)
                        {
                            // dto2 was matched on this very ID, so its PaketProgramStreamingID
                            // equals the stored row's key.
                            await cn.InsertAsync(new PaketProgramStreamingMateri
                            {
                                PaketProgramStreamingID = dto2.PaketProgramStreamingID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                Type = it.Type,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }
                    }
                }

                var newStreams = value.DataPaketProgramStreaming.Where(x => x.PaketProgramStreamingID == 0).ToList();
                foreach (var item in newStreams)
                {
                    var dto2 = item;
                    dto2.MemberID = currentUser.MemberID;
                    dto2.CreatedBy = currentUser.UserID;
                    dto2.CreatedDate = DateTimeExtension.GetUTC();
                    dto2.PaketProgramID = value.PaketProgramID;
                    // The new streaming key goes back onto the request item before its materials
                    // are inserted.
                    dto2.PaketProgramStreamingID = (await cn.InsertAsync(mapper.Map<PaketProgramStreaming>(dto2))).GetValueOrDefault();
                    await cn.DeleteListAsync<PaketProgramStreamingMateri>($"where paketProgramStreamingID={dto2.PaketProgramStreamingID}");
                    if (dto2.DataMateri != null)
                    {
                        foreach (var it in dto2.DataMateri)
                        {
                            await cn.InsertAsync(new PaketProgramStreamingMateri
                            {
                                PaketProgramStreamingID = dto2.PaketProgramStreamingID,
                                MemberID = currentUser.MemberID,
                                Nama = it.Nama,
                                Link = it.Link,
                                Type = it.Type,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = DateTimeExtension.GetUTC()
                            });
                        }
                    }
                }
                #endregion

                #region Bundling
                // Bundling rows have no materials. Only Jumlah, Harga and Seq are updated on rows
                // the request keeps.
                var existBundling = cn.GetList<PaketProgramBundling>($"where paketProgramID={value.PaketProgramID}");
                foreach (var exist in existBundling)
                {
                    var dto2 = value.DataBundling.FirstOrDefault(x => x.PaketProgramBundlingID == exist.PaketProgramBundlingID);
                    if (dto2 == null)
                    {
                        await cn.DeleteAsync<PaketProgramBundling>(exist.PaketProgramBundlingID);
                        continue;
                    }
                    exist.Jumlah = dto2.Jumlah;
                    exist.Harga = dto2.Harga;
                    exist.Seq = dto2.Seq;
                    exist.UpdatedDate = DateTimeExtension.GetUTC();
                    exist.UpdatedBy = currentUser.UserID;
                    await cn.UpdateAsync(exist);
                }

                var newBundlings = value.DataBundling.Where(x => x.PaketProgramBundlingID == 0).ToList();
                foreach (var item in newBundlings)
                {
                    var dto2 = item;
                    dto2.MemberID = currentUser.MemberID;
                    dto2.CreatedBy = currentUser.UserID;
                    dto2.CreatedDate = DateTimeExtension.GetUTC();
                    dto2.PaketProgramID = value.PaketProgramID;
                    // New bundling items are inserted as they come in the request, without the
                    // mapper, after the member, creator, date and parent key are set on them.
                    await cn.InsertAsync(dto2);
                }
                #endregion

                #region PaketProgramMateri
                // Package materials are not matched by ID. Every stored row is deleted, then every
                // item in value.DataMateri is inserted again, so DataMateri must be non-null.
                var existMateri = await cn.GetListAsync<PaketProgramMateri>($"where PaketProgramID={value.PaketProgramID}");
                foreach (var exist in existMateri)
                {
                    await cn.DeleteAsync<PaketProgramMateri>(exist.PaketProgramMateriID);
                }

                foreach (var materi in value.DataMateri)
                {
                    materi.MemberID = currentUser.MemberID;
                    materi.CreatedBy = currentUser.UserID;
                    materi.CreatedDate = DateTimeExtension.GetUTC();
                    materi.PaketProgramID = value.PaketProgramID;
                    await cn.InsertAsync(materi);
                }

                #endregion

                // Evicts both the member-wide list key and this package's own key, so later reads
                // of either miss the cache.
                cache.Remove($"paketprogram#{currentUser.MemberID}");
                cache.Remove($"paketprogram#{currentUser.MemberID}#{id}");
            }
        }


        /// <summary>
        /// Deletes the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="currentUser">The current user.</param>
        /// <returns>Task&lt;System.Nullable&lt;System.Int32&gt;&gt;.</returns>
        public async Task<int?> Delete(int id, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // The row is loaded first because the DeleteAsync call below takes the entity
                // rather than a key.
                var dto = connection.Get<PaketProgram>(id);

                // Both cache keys are evicted before the delete runs, so they are cleared even if
                // the delete then fails.
                cache.Remove($"paketprogram#{currentUser.MemberID}");
                cache.Remove($"paketprogram#{currentUser.MemberID}#{id}");

                // Returns the result of DeleteAsync as the method's result.
                var result = await connection.DeleteAsync<PaketProgram>(dto);
                return result;
            }
        }

        public async Task<PaketProgramVideoView> GetVideoKuId(int id, CurrentUser currentUser, bool incSummaryPaket = false)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Checks access first. The video must belong to a package listed in the student's
                // tryoutku, otherwise the method returns null without loading the video.
                var sql = $"select PaketProgramVideoID from tryoutku v inner join PaketProgramVideo p on v.PaketProgramID=p.PaketProgramID where v.SiswaID={currentUser.SiswaID} and PaketProgramVideoID={id}";
                var exist = connection.QueryFirstOrDefault<int?>(sql);
                if (!exist.HasValue)
                {
                    return null;
                }
                var dt = await connection.GetAsync<PaketProgramVideo>(id);
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<PaketProgramVideoView>(dt);

                // Video materials load only when incSummaryPaket is true. Otherwise DataMateri
                // keeps its mapped value.
                if (incSummaryPaket)
                {
                    data.DataMateri = connection.Query<PaketProgramVideoMateri>("select * from PaketProgramVideoMateri where PaketProgramVideoID = @id", new { id = data.PaketProgramVideoID }).ToList();
                }

                return data;
            }
        }

        public async Task<PaketProgramVideoView> GetVideoKuBySeq(int id, int seq, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Here id is a PaketProgramID, not a video ID, and seq picks the video. The
                // subquery limits the result to packages in the student's tryoutku, so no match
                // leads to mapping a null row.
                var dt = connection.Query<PaketProgramVideo>("select * from PaketProgramVideo (nolock) where PaketProgramID=@id and Seq=@seq and PaketProgramID in (select PaketProgramID from tryoutku where SiswaID=@SiswaID)", new { id = id, seq = seq, SiswaID = currentUser.SiswaID }).FirstOrDefault();

                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                return mapper.Map<PaketProgramVideoView>(dt);
            }
        }

        public async Task<ApiResponseList<PaketProgramView>> GetDashboardPaket(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var where = "where p.MemberID=@MemberID and p.StatusID=@statusID ";
                // The type filter comes from the registrant row whose Email equals the user's
                // UserName and whose StatusID is 2. No row, or a null or 1 Tipe, means package
                // types 1 and 3.
                var pendaftar = connection.QueryFirstOrDefault<Pendaftar>($"select * from pendaftar  (nolock) where  MemberID={currentUser.MemberID} and Email=@Email and StatusID=2", new { Email = currentUser.UserName });
                if (pendaftar?.Tipe == null || pendaftar.Tipe == 1)
                {
                    where += "and ( p.Tipe=1 or p.Tipe=3 ) ";
                }
                else
                {
                    where += $"and p.Tipe={(int)pendaftar.Tipe}";
                }


                string keyword = string.Empty;
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    // The keyword parameter is always sent, as an empty string when unused, but it
                    // is referenced only when the LIKE clause is added.
                    keyword = value.Keyword.EncodeForLike();
                    where += " and p.Nama like @keyword";
                }

                // Left-joins the student's VPaketKu rows so that packages without a matching row
                // still appear, with null join columns.
                var query = "select p.* from PaketProgram (nolock) p left join ( select * from VPaketKu where SiswaID=@SiswaID ) as v on p.PaketProgramID=v.PaketProgramID ";
                // Keeps only packages the student has no purchase for: the joined
                // PaketProgramBeliID is null or 0.
                query += " " + where + " and (v.PaketProgramBeliID is null or v.PaketProgramBeliID = 0) ";
                // Sorted by CreatedDate, newest first, and paged at the database with OFFSET and
                // FETCH using the request's Skip and PageSize.
                query += " ORDER BY row_number() OVER (ORDER BY p.[CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";

               var data = connection.Query<PaketProgramView>(query, new { SiswaID = currentUser.SiswaID, Skip = value.Skip, PageSize = value.PageSize, keyword = keyword, MemberID = currentUser.MemberID, statusID = 1 }).ToList();


                MapSummaryPaket(value.IncSummaryPaket, data, connection);

                // Totals are not computed on this path. Both are returned as 0.
                var totalRecords = 0;
                var totalRecordsFiltered = totalRecords;

                return new ApiResponseList<PaketProgramView>
                {
                    Records = data,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered,
                };
            }
        }

        public async Task<PaketProgramView> GetPaketProgramForSiswaAsync(int id, CurrentUser currentUser, bool incSummaryPaket = false)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // A missing id returns null before any purchase, mentor or summary data is loaded.
                var dt = connection.Get<PaketProgram>(id);
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<PaketProgramView>(dt);
                if (data != null)
                {
                    data.DataBundling = connection.Query<PaketProgramBundlingView>("select * from PaketProgramBundling (nolock) Where PaketProgramID=@id", new { id = id }).ToList();
                }

                if (data == null)
                {
                    return data;
                }

                // Looks up the current user's purchases of this package along with the package
                // name. LastOrDefault keeps the final row of the result.
                var query = "SELECT pb.*,p.nama FROM PaketProgramBeli (nolock) pb left join PaketProgram (nolock) p on pb.paketProgramID=p.paketProgramID where pb.CreatedBy=@UserID and pb.PaketProgramID=@id";
                data.PaketProgramBeli = connection.Query<PaketProgramBeliDTO>(query, new { id = id, UserID = currentUser.UserID }).LastOrDefault();
                if (data.PaketProgramBeli != null)
                {
                    // Emails attached to that purchase are loaded only when a purchase exists.
                    data.PaketProgramBeli.Emails = connection.GetList<PaketProgramBeliEmail>($"where PaketProgramBeliID=@id", new { id = data.PaketProgramBeli.PaketProgramBeliID }).ToList();
                }
                // Unlike GetById, this copies both the mentor's name and position.
                if (data.MentorID != null)
                {
                    var mentor = connection.Query<Mentor>("select * from Mentor where MentorID=@id", new { id = data.MentorID }).FirstOrDefault();
                    if (mentor != null)
                    {
                        data.MentorNama = mentor.Nama;
                        data.MentorPosisi = mentor.Posisi;
                    }

                }

                // Each count is a separate query read from a dynamic row's total column. Materials
                // are loaded as well when incSummaryPaket is true.
                if (incSummaryPaket)
                {
                    var totalPertemuan = connection.Query("select count(*) as total from PaketProgramStreaming (nolock) where PaketProgramID = @id", new { id = data.PaketProgramID }).FirstOrDefault();
                    if (totalPertemuan != null)
                    {
                        data.TotalPertemuan = totalPertemuan.total;
                    }

                    var totalMateri = connection.Query("select count(*) as total from PaketProgramMateri (nolock) where PaketProgramID = @id", new { id = data.PaketProgramID }).FirstOrDefault();
                    if (totalMateri != null)
                    {
                        data.TotalMateri = totalMateri.total;
                    }

                    var totalVideo = connection.Query("select count(*) as total from PaketProgramVideo (nolock) where PaketProgramID = @id", new { id = data.PaketProgramID }).FirstOrDefault();
                    if (totalVideo != null)
                    {
                        data.TotalVideo = totalVideo.total;
                    }
                    data.DataMateri = connection.Query<PaketProgramMateri>("select * from PaketProgramMateri (nolock) where PaketProgramID=@id", new { id = id }).ToList();
                }
                return data;
            }
        }

        public async Task<ApiResponseList<PaketProgramView>> GetPaketProgram(ApiRequestList value, string kode, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Matches any active package of the member whose Kode contains the given text,
                // paged newest first. Totals are returned as 0.
                var where = "where p.MemberID=@MemberID and p.StatusID=@statusID and p.Kode like @kode";

                var query = "select p.* from PaketProgram p " + where + "  ";
                query += " ORDER BY row_number() OVER (ORDER BY p.[CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";

                var data = connection.Query<PaketProgramView>(query, new { SiswaID = currentUser.SiswaID, Skip = value.Skip, PageSize = value.PageSize, keyword = string.Empty, MemberID = currentUser.MemberID, statusID = 1, kode = $"%{kode}%" }).ToList();

                var totalRecords = 0;
                var totalRecordsFiltered = totalRecords;

                return new ApiResponseList<PaketProgramView>
                {
                    Records = data,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered,
                };
            }
        }


        public async Task<ApiResponseList<TagView>> GetLatihan(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                string keyword = string.Empty;

                // Lists the member's top-level tags (no ParentTagID), newest first, with OFFSET
                // and FETCH paging.
                var query = "select p.* from Tag p where p.MemberID=@MemberID and p.ParentTagID is null  ";
                query += " ORDER BY row_number() OVER (ORDER BY p.[CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";

                var data = connection.Query<TagView>(query, new { Skip = value.Skip, PageSize = value.PageSize, keyword = keyword, MemberID = currentUser.MemberID, statusID = 1 }).ToList();

                var totalRecords = 0;
                var totalRecordsFiltered = totalRecords;

                return new ApiResponseList<TagView>
                {
                    Records = data,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered,
                };
            }
        }


        public async Task<TagView> GetLatihanDetail(int parentTagID, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // Loads one tag, then its direct children. For each child that has a schedule, it
                // attaches the schedule and the current user's attendance for it.
                var dt = await cn.GetAsync<Tag>(parentTagID);
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<TagView>(dt);
                if (data != null)
                {
                    var query = "select * from tag where MemberID=@MemberID and ParentTagID=@parentTagID";
                    var childrens= cn.Query<TagView>(query, new { MemberID = currentUser.MemberID, parentTagID = parentTagID }).ToList();
                    if (childrens.Any())
                    {

                        foreach (var item in childrens)
                        {

                            if (item.JadwalUjianID.HasValue)
                            {
                                // One call to the schedule helper per child with a JadwalUjianID.
                                // A null schedule leaves that child without JadwalUjian or
                                // Absensi.
                                var jadwal = jadwalUjianManager.GetSimpleById(item.JadwalUjianID.GetValueOrDefault(), currentUser.MemberID);
                                if (jadwal != null)
                                {
                                    item.JadwalUjian = jadwal;
                                    // Attendance is looked up for the current user, so different
                                    // users see different Absensi values for the same tag.
                                    var absensi = jadwalAbsensiManager.Get(jadwal.JadwalUjianID, currentUser.UserID, currentUser.MemberID);
                                    if (absensi != null)
                                    {
                                        item.Absensi = absensi;
                                    }

                                }
                            }
                        }
                        // Children are assigned only when at least one exists, so a tag with no
                        // children keeps the mapped value.
                        data.Children = childrens;
                    }

                }

                return data;
            }
        }


        public async Task<List<TagView>> GetFolderLatihan(int id,int folderid, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
              // Lists the member's tags under folderid. The id argument is a PaketProgramID, used
              // below to look up schedules.
              var records= await cn.GetListAsync<Tag>(" where MemberID=@MemberID and ParentTagID=@folderid",new {MemberID=currentUser.MemberID,folderid= folderid });
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                var data = mapper.Map<List<TagView>>(records);
                if (data != null)
                {
                  var lists= cn.Query<PaketProgramDetailView>(BankQuery.QueryTryout + " where PaketProgramID=@id", new { id = id }).ToList();
                    if (lists.Any())
                    {
                        foreach (var item in data)
                        {
                            // Each tag takes the JadwalUjianID of the first tryout detail in the
                            // package with the same TagID. For example, details with TagIDs 4 and
                            // 9 give tag 4 the first one's schedule, and a tag with no match gets
                            // null.
                            item.JadwalUjianID = lists.FirstOrDefault(x => x.TagID == item.TagID)?.JadwalUjianID;
                        }
                    }
                }


                return data;
            }
        }
        public async Task<List<PaketProgramStreamingMateriView>> GetKelasOnlineMateri(int id,int type, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // SimpleCRUD turns the anonymous object into equality conditions joined by AND, so
                // rows must match the streaming item, the member and the material Type.
                var records = await connection.GetListAsync<PaketProgramStreamingMateri>(new 
                { 
                    PaketProgramStreamingID = id, 
                    MemberID = currentUser.MemberID,
                    Type = type
                });
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                return mapper.Map<List<PaketProgramStreamingMateriView>>(records);
            }
        }
        public async Task<List<PaketProgramVideoMateriView>> GetVideoMateri(int id,int type, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Same lookup as GetKelasOnlineMateri, but for the materials of one video.
                var records = await connection.GetListAsync<PaketProgramVideoMateri>(new
                {
                    PaketProgramVideoID = id,
                    MemberID = currentUser.MemberID,
                    Type = type
                });
                var mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile(new MappingProfileAddon());
                }).CreateMapper();

                return mapper.Map<List<PaketProgramVideoMateriView>>(records);
            }
        }
        public async Task<TryoutKuDTO> GetKelasOnlineByTryoutkuId(Int64 tryoutKuID, ApiRequestList value, CurrentUser currentUser)
        {
           
            using (IDbConnection connection = GetOpenConnection())
            {
                // Reads one row of ViewKelasOnline, limited to the current student and member, so
                // another student's tryoutKuID gives null.
                var sql = $"select * from ViewKelasOnline where tryoutKuID=@tryoutKuID and SiswaID=@SiswaID and memberID=@MemberID";
                var data = connection.QueryFirstOrDefault<TryoutKuDTO>(sql, new { MemberID = currentUser.MemberID, SiswaID = currentUser.SiswaID,tryoutKuID= tryoutKuID });



                if (value.IncSummaryPaket && data != null)
                {
                    // A meeting counts as finished when its schedule's TanggalSelesai is at or
                    // before this UTC instant.
                    var now = DateTime.UtcNow;
                    // Joins across to the telvilio_obsato database to read each streaming item's
                    // schedule. COUNT gives all meetings, and the CASE sum gives the finished
                    // ones.
                    var query = @"
                                        SELECT 
                                            COUNT(*) AS total_count,
                                            SUM(CASE WHEN js.TanggalSelesai <= @CurrentDateUtc THEN 1 ELSE 0 END) AS count_finish
                                        FROM 
                                            PaketProgramStreaming pps
                                        inner join telvilio_obsato.dbo.JadwalStreaming js on pps.JadwalStreamingID=js.JadwalStreamingID
                                        WHERE PaketProgramID = @id
                                    ";
                    var totalPertemuan = connection.Query(query, new { id = data.PaketProgramID, CurrentDateUtc=now }).FirstOrDefault();
                    if (totalPertemuan != null)
                    {
                        data.TotalPertemuan = totalPertemuan.total_count;
                        data.TotalPertemuanSelesai = totalPertemuan.count_finish;
                        // The percentage is rounded with Math.Round's default to-even rule. For
                        // example, 1 of 8 finished is 12.5, which becomes 12, and 3 of 8 is 37.5,
                        // which becomes 38. A total of 0 gives 0.
                        data.KelasOnlinePercentage = Math.Round(data.TotalPertemuan == 0 ? 0 : (data.TotalPertemuanSelesai * 100) / (double)data.TotalPertemuan);
                    }
                    // PersiapanKelas comes from the package row itself. Package materials load
                    // only when that row is found.
                    var persiapanKelas = connection.Query("select PersiapanKelas from PaketProgram where PaketProgramID=@paketProgramID", new { paketProgramID = data.PaketProgramID }).FirstOrDefault();
                    if (persiapanKelas != null)
                    {
                        data.PersiapanKelas = persiapanKelas.PersiapanKelas;
                        data.DataMateri = connection.Query<PaketProgramMateri>("select * from PaketProgramMateri where PaketProgramID=@id", new { id = data.PaketProgramID }).ToList();
                    }
                   

                }
                return data;

            }
        }

        public async Task<TryoutKuDTO> GetVideokuByTryoutkuId(Int64 tryoutKuID, ApiRequestList value, CurrentUser currentUser)
        {

            using (IDbConnection connection = GetOpenConnection())
            {
                // Same access scoping as the kelas online lookup, over ViewVideoKu, with no
                // summary data added.
                var sql = $"select * from ViewVideoKu where tryoutKuID=@tryoutKuID and SiswaID=@SiswaID and memberID=@MemberID";
                return connection.QueryFirstOrDefault<TryoutKuDTO>(sql, new { MemberID = currentUser.MemberID, SiswaID = currentUser.SiswaID, tryoutKuID = tryoutKuID });

            }
        }


        #endregion Methods

        /// <summary>
        /// For each record this runs up to four queries (meetings, materials count, videos,
        /// materials list), so the cost grows with the number of records. Nothing changes when
        /// include is false.
        /// </summary>
        private void MapSummaryPaket(bool include, List<PaketProgramView> records, IDbConnection connection)
        {
            if (include)
            {
                foreach (var record in records)
                {
                    var totalPertemuan = connection.Query("select count(1) as total from PaketProgramStreaming (nolock) where PaketProgramID = @id", new { id = record.PaketProgramID }).FirstOrDefault();
                    if (totalPertemuan != null)
                    {
                        record.TotalPertemuan = totalPertemuan.total;
                    }
                    // Materials are counted only for packages with no meetings. A package with
                    // meetings keeps whatever TotalMateri it was mapped with.
                    if (record.TotalPertemuan == 0)
                    {
                        var totalMateri = connection.Query("select count(1) as total from PaketProgramMateri (nolock) where PaketProgramID = @id", new { id = record.PaketProgramID }).FirstOrDefault();
                        if (totalMateri != null)
                        {
                            record.TotalMateri = totalMateri.total;
                        }
                    }
                    var totalVideo = connection.Query("select count(*) as total from PaketProgramVideo (nolock) where PaketProgramID = @id", new { id = record.PaketProgramID }).FirstOrDefault();
                    if (totalVideo != null)
                    {
                        record.TotalVideo = totalVideo.total;
                    }
                    // The full material list is loaded for every record whether or not TotalMateri
                    // was counted.
                    record.DataMateri = connection.Query<PaketProgramMateri>("select * from PaketProgramMateri (nolock) where PaketProgramID=@id", new { id = record.PaketProgramID }).ToList();
                }
            }
        }        public async Task<ApiResponseList<PaketProgramView>> GetPublic(ApiRequestCustom value, bool adaTryout = false, bool adaVideo = false, bool adaKelasOnline = false, int tipeHarga = 0, List<PaketProgramView> paketProgramViews = null)
        {
            // Filters only the caller-supplied list, with no member, student, ownership or type
            // filter. paketProgramViews must be non-null whenever any filter below applies.
            using (IDbConnection connection = GetOpenConnection())
            {
                var paketProgramList = paketProgramViews;

                //filter berdasarkan keword
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    paketProgramList = paketProgramList.Where(c => c.Nama.ToLower().Contains(value.Keyword.ToLower()) || c.Kode.ToLower().Contains(value.Keyword.ToLower())).ToList();

                }

                if (adaKelasOnline)
                {
                    paketProgramList = paketProgramList.Where(c => c.AdaKelasOnline.GetValueOrDefault()).ToList();
                }
                else if (adaVideo)
                {
                    paketProgramList = paketProgramList.Where(c => c.AdaVideo == true && c.AdaKelasOnline == false).ToList();
                }
                else if (adaTryout)
                {
                    paketProgramList = paketProgramList.Where(c => c.AdaTryout == true && c.AdaVideo == false && c.AdaKelasOnline == false).ToList();
                }

                //filter berdasarkan harga reguler dan premium
                if (tipeHarga > 0)
                {
                    paketProgramList = paketProgramList.Where(c => c.PaketReguler == true || c.PaketPremium == true).ToList();
                }
                else if (tipeHarga < 0)
                {
                    paketProgramList = paketProgramList.Where(c => c.PaketGratis == true).ToList();
                }

                if (value.IsRekomendasi.GetValueOrDefault())
                {
                    paketProgramList = paketProgramList.Where(q => q.IsRekomendasi.GetValueOrDefault()).ToList();
                }
                // Removes a single package by ID. For example, ExcludeId 12 drops the package with
                // PaketProgramID 12 and keeps the rest.
                if (value.ExcludeId.HasValue)
                {
                    paketProgramList = paketProgramList.Where(q => q.PaketProgramID != value.ExcludeId.GetValueOrDefault()).ToList();
                }
                if (value.IsRekomendasi.GetValueOrDefault())
                {
                    paketProgramList = paketProgramList.Where(q => q.IsRekomendasi.GetValueOrDefault()).ToList();
                }

                var totalRecords = paketProgramList.Count();
                return new ApiResponseList<PaketProgramView>
                {
                    Records = paketProgramList,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecords,
                };
            }
        }

        public async Task<ApiResponseList<KelasOnlinePesertaDto>> GetPeserta(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {

                DynamicParameters parameters = new DynamicParameters();

                parameters.Add("MemberID", currentUser.MemberID);
                parameters.Add("SiswaID", currentUser.SiswaID);
                parameters.Add("Skip", value.Skip);
                parameters.Add("PageSize", value.PageSize);

                // Every participant row is limited to streaming schedules of the current member.
                string condition = $"where jk.MemberID=@MemberID ";

                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    parameters.Add("keyword", $"%{value.Keyword}%");
                    // The keyword is matched anywhere in the student's name, the username or the
                    // schedule title.
                    condition += " and (s.nama like @keyword or u.username like @keyword or jk.judul like @keyword) ";

                }

                // Follows schedule, streaming item, package, TryoutKu, student and user, with
                // attendance left-joined by student. Grouping yields one row per student, schedule
                // and CheckIn value, dated by the student's earliest TryoutKu CreatedDate.
                string cte = $"select * from (select jk.MemberID,tk.SiswaID,s.Nama,u.Username, jk.Judul,jk.TanggalMulai,jk.TanggalSelesai,a.CheckIn,jk.JadwalStreamingID,s.UserID,Min(tk.CreatedDate) as CreatedDate from TELVILIO_OBSATO.dbo.JadwalStreaming (nolock) jk inner join PaketProgramStreaming (nolock) pps on jk.JadwalStreamingID=pps.JadwalStreamingID inner join TryoutKu (nolock) tk on pps.PaketProgramID=tk.PaketProgramID inner join TELVILIO_OBSATO.dbo.Siswa (nolock) s on tk.SiswaID=s.SiswaID inner join TELVILIO_OBSATO.dbo.[User] (nolock) u on s.UserID=u.UserID left join TELVILIO_OBSATO.dbo.Absensi (nolock) a on tk.SiswaID=a.SiswaID {condition} group by jk.MemberID,tk.SiswaID,s.Nama,u.Username, jk.Judul,jk.TanggalMulai,jk.TanggalSelesai,a.CheckIn,jk.JadwalStreamingID,s.UserID  ) as qry";

                // Pages the grouped rows newest first with OFFSET and FETCH.
                string orderBy = $" ORDER BY row_number() OVER (ORDER BY [CreatedDate] DESC) OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";
                var sql = cte + orderBy;

                var records = cn.Query<KelasOnlinePesertaDto>(sql, parameters).ToList();
                // The total comes from running the unpaged query again and counting the returned
                // rows in memory.
                var totalRecords = cn.Query<object>(cte, parameters).Count();
                var totalRecordsFiltered = totalRecords;


                return new ApiResponseList<KelasOnlinePesertaDto>
                {
                    Records = records,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered,
                };
            }
        }
    }
}
