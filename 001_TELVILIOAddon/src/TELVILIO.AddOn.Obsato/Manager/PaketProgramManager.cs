/*
 * Stores and reads "paket program" records in SQL Server through Dapper and SimpleCRUD, along with
 * their detail (exam schedule), video and streaming child rows. Each public method opens its own
 * connection with GetOpenConnection and disposes it when it finishes. Rows are mapped to
 * PaketProgramView with an AutoMapper configuration built from MappingProfileAddon. The
 * student-facing GetPage filters in memory the list returned by GetCachePaketPrograms, while the
 * other GetPage overload filters, sorts and pages in SQL. Create, Update and Delete each remove a
 * MemoryCache entry whose key is built from the memberID field.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Obsato.Manager
{
    public class PaketProgramManager
    {
        /// <summary>
        /// Set once in the constructor; every connection this class opens uses this string.
        /// </summary>
        private readonly string ObsatoConnectionString;
        /// <summary>
        /// Used as the database prefix in three-part table names, so the joins in GetById read
        /// JadwalUjian, Paket and JadwalStreaming from this database rather than from the
        /// connection's default one.
        /// </summary>
        private readonly string dbName = "telvilio_obsato";
        /// <summary>
        /// Fixed at 2. It builds the cache key removed on writes and is passed to
        /// jadwalUjianManager in GetPaketProgramAktiv. Inside GetCachePaketPrograms, the parameter
        /// with the same name hides this field.
        /// </summary>
        private readonly int memberID = 2;
        /// <summary>
        /// MemoryCache.Default is one cache shared by the whole process, so removing a key here
        /// also affects any other code that uses the same key.
        /// </summary>
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly SiswaManager siswaManager;

        public PaketProgramManager(string obsatoConnectionString)
        {
            this.ObsatoConnectionString = obsatoConnectionString;
            cache = MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
            siswaManager = new SiswaManager();
        }

        /// <summary>
        /// SimpleCRUD keeps its SQL dialect as a static setting, so it is set to SQL Server before
        /// each connection is handed out. The caller owns the open connection, and every caller
        /// here wraps it in a using block.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            var connection = new SqlConnection(this.ObsatoConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Loads one program by primary key and then its three child lists. When no row exists, the
        /// mapped result is null: the child queries are skipped and null is returned.
        /// </summary>
        public async Task<PaketProgramView> GetById(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var paket = await connection.GetAsync<PaketProgram>(id);
                var mapping = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfileAddon())).CreateMapper();
                var o = mapping.Map<PaketProgramView>(paket);
                if (o != null)
                {
                    // The left joins keep detail rows even when the schedule or paket has no
                    // match; the aliased columns (PaketNama, TanggalMulai, TanggalSelesai) then
                    // come back null in the view.
                    string queryDetail = @" select ppd.*,p.Nama as PaketNama,ju.Tanggal as TanggalMulai,ju.TanggalSelesai as TanggalSelesai  from PaketProgramDetail ppd " +
                                        $" left join {dbName }.dbo.JadwalUjian ju on ppd.JadwalUjianID=ju.JadwalUjianID " +
                                        $" left join {dbName }.dbo.Paket p on ju.PaketID=p.PaketID " +
                                        $" where ppd.PaketProgramID=@id ";
                    o.DataPaketProgramDetail = connection.Query<PaketProgramDetailView>(queryDetail, new { id }).ToList();

                    // Videos need no join, so SimpleCRUD GetList with a raw where clause is
                    // enough.
                    o.DataPaketProgramVideo = connection.GetList<PaketProgramVideo>("where PaketProgramID=@id", new { id = id }).ToList();

                    // Same pattern as the detail query: a left join adds the streaming schedule's
                    // title and dates to each PaketProgramStreaming row.
                    string queryKLOnline = @" select ps.*,js.Judul,js.TanggalMulai,js.TanggalSelesai from PaketProgramStreaming ps  " +
                                        $" left join {dbName}.dbo.JadwalStreaming js on ps.JadwalStreamingID=js.JadwalStreamingID " +
                                        $" where ps.PaketProgramID=@id ";
                    o.DataPaketProgramStreaming = connection.Query<PaketProgramStreamingView>(queryKLOnline, new { id }).ToList();
                }
                return o;
            }
        }

        /// <summary>
        /// Student catalogue. It takes all active programs, removes those the student has already
        /// bought or holds as tryouts, and then filters by keyword, student type and content flags.
        /// Paging happens in memory. A call with only two arguments binds to the other GetPage
        /// overload, because C# prefers the candidate that uses no default parameters. This
        /// overload runs only when at least one of the int flags is passed.
        /// </summary>
        public async Task<ApiResponseList<PaketProgramView>> GetPage(ApiRequestList value, CurrentUser currentUser, int isListHome = 0, int isVideo = 0, int isKelasOnline = 0)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var pakets = connection.Query<int>("select paketProgramID from paketprogrambeli where siswaID=@SiswaID", new { currentUser.SiswaID }).ToList();
                var ujians = connection.Query<int>("select paketProgramID from tryoutku where siswaID=@SiswaID", new { currentUser.SiswaID }).ToList();
                // IDs from both tables are merged; a duplicate does no harm because it is only
                // used with Contains.
                var ids = pakets.Concat(ujians).ToList();

                // GetCachePaketPrograms returns active (StatusID 1) programs, newest first, so
                // exclusion happens before any other filter.
                var data = GetCachePaketPrograms(currentUser.MemberID).Where(x => !ids.Contains(x.PaketProgramID)).ToList();
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    // string.Contains is ordinal and case-sensitive, so "Mat" does not match
                    // "mat".
                    data = data.Where(c => c.Nama.Contains(value.Keyword)).ToList();
                }

                // A missing SiswaID becomes 0 here. When no student is found, the type filter
                // below is skipped.
                var siswa = siswaManager.GetById(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);
                if (siswa != null)
                {
                    // A null Tipe counts as 1. Type 1 students also see programs of Tipe 3; any
                    // other type sees only its own. For example, tipe 2 sees only Tipe 2 programs,
                    // while tipe 1 sees Tipe 1 and 3.
                    var tipe = siswa.Tipe.GetValueOrDefault(1);
                    if (tipe == 1)
                    {
                        data = data.Where(c => c.Tipe == tipe || c.Tipe == 3).ToList();
                    }
                    else
                    {
                        data = data.Where(c => c.Tipe == tipe).ToList();
                    }
                }

                // Only one flag applies, in this priority: kelas online, then video, then home
                // list. Each list excludes the richer kinds. A program with AdaTryout and AdaVideo
                // true appears in the video list, not the home list.
                if (isKelasOnline > 0)
                {
                    data = data.Where(c => c.AdaKelasOnline.GetValueOrDefault()).ToList();
                }
                else if (isVideo > 0)
                {
                    data = data.Where(c => c.AdaVideo.GetValueOrDefault() && !c.AdaKelasOnline.GetValueOrDefault()).ToList();
                }
                else if (isListHome > 0)
                {
                    data = data.Where(c => c.AdaTryout.GetValueOrDefault() && !c.AdaVideo.GetValueOrDefault() && !c.AdaKelasOnline.GetValueOrDefault()).ToList();
                }


                // Counted before Skip/Take, so this is the number of matches across all pages.
                var filterCount = data.Count();
                data = data.OrderByDescending(x => x.CreatedDate).Skip(value.Skip).Take(value.PageSize).ToList();

                // Loads the unfiltered active list again and takes at most PageSize items, so
                // TotalRecords is the smaller of the active count and PageSize. With 45 active
                // programs and PageSize 10, it is 10.
                var count = GetCachePaketPrograms(currentUser.MemberID).Take(value.PageSize).Count();
                // RESPONSE
                return new ApiResponseList<PaketProgramView>
                {
                    Records = data,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = count,
                    TotalRecordsFiltered = filterCount
                };
            }
        }

        /// <summary>
        /// Stamps the creator and UTC time, removes the cache entry, then inserts. The returned
        /// value is the key SimpleCRUD reports for the new row.
        /// </summary>
        public async Task<int?> Create(PaketProgram value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                value.CreatedBy = currentUser.UserID;
                value.CreatedDate = DateTimeExtension.GetUTC();

                cache.Remove($"paketprogram#{memberID}");
                return await connection.InsertAsync(value);
            }
        }

        /// <summary>
        /// Admin-style listing: filters, sorting and paging all run in SQL through SimpleCRUD.
        /// </summary>
        public async Task<ApiResponseList<PaketProgramView>> GetPage(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                string order = string.Empty;
                string conditions = string.Empty;
                DynamicParameters parameters = new DynamicParameters();
                // Starting with "where 1=1" lets SetFilter and the keyword clause each append "
                // and ..." without checking whether a clause already exists.
                conditions = $"where 1=1";
                // Passed by ref so SetFilter can extend both the where text and its parameters.
                value.SetFilter(ref conditions, ref parameters);
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    conditions += " and (nama like @keyword)";
                    // The keyword goes in as a parameter, not as text inside the where clause.
                    parameters.Add($"keyword", $"{(value.Keyword).EncodeForLike()}");
                }
                // ORDER BY cannot be parameterized, so the column must match an identifier pattern
                // and the direction must be asc or desc before both are concatenated. "Nama desc"
                // passes; "Nama;x" or "up" falls back to the default.
                if (!string.IsNullOrEmpty(value.SortCol) && !string.IsNullOrEmpty(value.SortDir)
                    && Regex.IsMatch(value.SortCol, @"^[A-Za-z_][A-Za-z0-9_]*$")
                    && (value.SortDir.Equals("asc", StringComparison.OrdinalIgnoreCase) || value.SortDir.Equals("desc", StringComparison.OrdinalIgnoreCase)))
                {
                    order = value.SortCol + " " + value.SortDir;
                }
                else
                {
                    // Default order puts the highest ID first.
                    order = "PaketProgramID Desc";
                }

                var query = await connection.GetListPagedAsync<PaketProgram>(value.PageIndex, value.PageSize, conditions, order, parameters);
                var mapping = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfileAddon())).CreateMapper();
                var res = mapping.Map<List<PaketProgramView>>(query.ToList());
                // Uses the same conditions and parameters as the page query, so the total counts
                // filtered rows; TotalRecordsFiltered therefore repeats it.
                var totalRecords = connection.RecordCount<PaketProgram>(conditions, parameters);
                var totalRecordsFiltered = totalRecords;

                // RESPONSE
                return new ApiResponseList<PaketProgramView>()
                {
                    Records = res,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecordsFiltered
                };
            }
        }

        /// <summary>
        /// Overwrites the program's editable fields, then syncs each child list against the
        /// request. Existing rows whose ID is missing from the request are deleted, matching rows
        /// are updated, and request items with ID 0 are inserted. A request item with a nonzero ID
        /// that matches no existing row is neither updated nor inserted.
        /// </summary>
        public async Task Update(PaketProgramUpdate value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                var paket = cn.Get<PaketProgram>(value.PaketProgramID);
                paket.Nama = value.Nama;
                paket.Tipe = value.Tipe;
                paket.PaketGratis = value.PaketGratis;
                paket.PaketReguler = value.PaketReguler;
                paket.HargaReguler = value.HargaReguler;
                paket.PaketPremium = value.PaketPremium;
                paket.HargaPremium = value.HargaPremium;
                paket.StatusID = value.StatusID;
                paket.Keterangan = value.Keterangan;
                paket.KeteranganLengkap = value.KeteranganLengkap;
                paket.UrlImage = value.UrlImage;
                paket.UrlDemoVideo = value.UrlDemoVideo;
                // The Ada* flags come from whether each submitted list has any items; the student
                // GetPage filters on these flags.
                paket.AdaTryout = value.DataPaketProgramDetail.Any();
                paket.AdaVideo = value.DataPaketProgramVideo.Any();
                paket.AdaKelasOnline = value.DataPaketProgramStreaming.Any();
                paket.UpdatedBy = currentUser.UserID;
                paket.UpdatedDate = DateTimeExtension.GetUTC();
                await cn.UpdateAsync(paket);

                //Detail
                IEnumerable<PaketProgramDetail> detailExisting = cn.GetList<PaketProgramDetail>("where paketProgramID=@PaketProgramID", new { PaketProgramID = value.PaketProgramID });
                // Existing details are matched by PaketProgramDetailID. Only schedule, sequence
                // and reset count are copied from the request.
                foreach (var detail in detailExisting)
                {
                    var exist = value.DataPaketProgramDetail.FirstOrDefault(x => x.PaketProgramDetailID == detail.PaketProgramDetailID);
                    if (exist == null)
                    {
                        await cn.DeleteAsync(detail);
                    }
                    else
                    {
                        detail.JadwalUjianID = exist.JadwalUjianID;
                        detail.Seq = exist.Seq;
                        detail.TotalBolehReset = exist.TotalBolehReset;
                        detail.UpdatedDate = DateTimeExtension.GetUTC();
                        detail.UpdatedBy = currentUser.UserID;
                        await cn.UpdateAsync(detail);
                    }
                }

                // ID 0 marks a new detail row. It is tied to this program and stamped before
                // insert.
                var detailNew = value.DataPaketProgramDetail.Where(x => x.PaketProgramDetailID == 0).ToList();
                foreach (var obj in detailNew)
                {
                    obj.CreatedBy = currentUser.UserID;
                    obj.CreatedDate = DateTimeExtension.GetUTC();
                    obj.PaketProgramID = value.PaketProgramID;
                    await cn.InsertAsync(obj);
                }

                //video
                IEnumerable<PaketProgramVideo> exitings = cn.GetList<PaketProgramVideo>("where paketProgramID=@PaketProgramID", new { PaketProgramID = value.PaketProgramID });
                // Videos follow the same sync rule, matched by PaketProgramVideoID; URL,
                // thumbnail, name, sequence and description are copied.
                foreach (var exit in exitings)
                {
                    var exist = value.DataPaketProgramVideo.FirstOrDefault(x => x.PaketProgramVideoID == exit.PaketProgramVideoID);
                    if (exist == null)
                    {
                        await cn.DeleteAsync(exit);
                    }
                    else
                    {
                        exit.Url = exist.Url;
                        exit.UrlThumbnail = exist.UrlThumbnail;
                        exit.Nama = exist.Nama;
                        exit.Seq = exist.Seq;
                        exit.Deskripsi = exist.Deskripsi;
                        exit.UpdatedDate = DateTimeExtension.GetUTC();
                        exit.UpdatedBy = currentUser.UserID;
                        await cn.UpdateAsync(exit);
                    }
                }

                // New videos are the request items with ID 0.
                var videoNew = value.DataPaketProgramVideo.Where(x => x.PaketProgramVideoID == 0).ToList();
                foreach (var obj in videoNew)
                {
                    obj.CreatedBy = currentUser.UserID;
                    obj.CreatedDate = DateTimeExtension.GetUTC();
                    obj.PaketProgramID = value.PaketProgramID;
                    await cn.InsertAsync(obj);
                }

                //streaming
                IEnumerable<PaketProgramStreaming> existingStreamings = cn.GetList<PaketProgramStreaming>("where paketProgramID=@PaketProgramID", new { PaketProgramID = value.PaketProgramID });
                // Streamings are matched by PaketProgramStreamingID; schedule, sequence, thumbnail
                // and description are copied.
                foreach (var exist in existingStreamings)
                {
                    var c = value.DataPaketProgramStreaming.FirstOrDefault(x => x.PaketProgramStreamingID == exist.PaketProgramStreamingID);
                    if (c == null)
                    {
                        await cn.DeleteAsync(exist);
                    }
                    else
                    {
                        exist.JadwalStreamingID = c.JadwalStreamingID;
                        exist.Seq = c.Seq;
                        exist.UrlThumbnail = c.UrlThumbnail;
                        exist.Deskripsi = c.Deskripsi;
                        exist.UpdatedDate = DateTimeExtension.GetUTC();
                        exist.UpdatedBy = currentUser.UserID;
                        await cn.UpdateAsync(exist);
                    }
                }

                // New streamings are the request items with ID 0.
                var streamingNew = value.DataPaketProgramStreaming.Where(x => x.PaketProgramStreamingID == 0).ToList();
                foreach (var obj in streamingNew)
                {
                    obj.CreatedBy = currentUser.UserID;
                    obj.CreatedDate = DateTimeExtension.GetUTC();
                    obj.PaketProgramID = value.PaketProgramID;
                    await cn.InsertAsync(obj);
                }

                // The cache entry is removed only after all header and child writes.
                cache.Remove($"paketprogram#{memberID}");
            }
        }

        /// <summary>
        /// Queries every active program on each call with NOLOCK, which allows reading uncommitted
        /// rows. For each program it adds HaveUjian/HaveVideo and the end date of one detail row's
        /// exam schedule. This runs one detail query and one schedule lookup per program, and the
        /// result is sorted newest first.
        /// </summary>
        private List<PaketProgramView> GetCachePaketPrograms(int memberID)
        {
            List<PaketProgramView> paketPrograms;

            using (IDbConnection connection = GetOpenConnection())
            {
                IEnumerable<PaketProgram> query = connection.Query<PaketProgram>("select * from PaketProgram WITH(NOLOCK) where StatusID=@StatusID", new { StatusID = 1 }).ToList();
                var mapping = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfileAddon())).CreateMapper();
                paketPrograms = mapping.Map<List<PaketProgramView>>(query.ToList());
                foreach (var obj in paketPrograms)
                {
                    // A null flag counts as false.
                    obj.HaveUjian = obj.AdaTryout.GetValueOrDefault() == true;
                    obj.HaveVideo = obj.AdaVideo.GetValueOrDefault() == true;

                    // With no ORDER BY, the query does not fix which detail row is picked when a
                    // program has several.
                    var detailExisting = connection.QueryFirstOrDefault<PaketProgramDetail>("select * from PaketProgramDetail WITH(NOLOCK) where PaketProgramID=@PaketProgramID", new { PaketProgramID = obj.PaketProgramID });
                    if (detailExisting != null)
                    {
                        // Uses the memberID parameter, not the field, for the schedule lookup.
                        var jadwalUjian = jadwalUjianManager.GetById(detailExisting.JadwalUjianID, memberID);
                        if (jadwalUjian != null)
                        {
                            obj.TanggalSelesai = jadwalUjian.TanggalSelesai;
                        }
                    }
                }
            }

            return paketPrograms.OrderByDescending(x => x.CreatedDate).ToList();
        }

        /// <summary>
        /// Returns the active programs mapped to views. For each program it also loads every detail
        /// row and looks up its schedule through jadwalUjianManager, using the memberID field.
        /// </summary>
        public async Task<List<PaketProgramView>> GetPaketProgramAktiv()
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                IEnumerable<PaketProgram> query = connection.GetList<PaketProgram>("where StatusID=@StatusId", new { StatusId = 1 });
                var mapping = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfileAddon())).CreateMapper();
                var paketPrograms = mapping.Map<List<PaketProgramView>>(query.ToList());


                foreach (var obj in paketPrograms)
                {
                    var detailExisting = connection.GetList<PaketProgramDetail>("where PaketProgramID=@id", new { id = obj.PaketProgramID }).ToList();
                    if (detailExisting.Any())
                    {
                        var tanggalSelesai = new List<DateTime?>();
                        foreach (var objDetail in detailExisting)
                        {
                            var jadwalUjian = jadwalUjianManager.GetById(objDetail.JadwalUjianID, memberID);
                            if (jadwalUjian != null)
                            {
                                tanggalSelesai.Add(jadwalUjian.TanggalSelesai);
                            }
                        }
                    }
                }

                return paketPrograms;
            }
        }

        /// <summary>
        /// Loads the row by key, removes the cache entry, then deletes through SimpleCRUD and
        /// returns the count it reports.
        /// </summary>
        public async Task<int?> Delete(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var paketProgram = connection.Get<PaketProgram>(id);
                cache.Remove($"paketprogram#{memberID}");
                return await connection.DeleteAsync(paketProgram);
            }
        }
    }
}
