/*
 * Lists the calling student's packages of one kind, pages through the videos of a TryoutKu's
 * package, and looks up a streaming link. GetPaketKu reads one of three database views depending
 * on type and pages in SQL. It then relabels unpaid purchases past their deadline as expired,
 * labels them through SetStatusPaketBeli, and adds per-row summaries or lock flags. GetPageVideo
 * builds its sort from GetOrder and applies the same Jenis tier filter as the online-class page.
 * It pages in memory and maps rows to views with the MappingProfileAddon profile.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TELVILIO.Manager.Models;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        /// <summary>
        /// Type 1 reads viewVideoKu, type 2 reads ViewKelasOnline and type 3 reads VTryoutKu. Each
        /// is filtered to the caller, sorted newest CreatedDate first and paged with OFFSET and
        /// FETCH; any other type returns an empty page with status 200. TotalRecords stays 0, and
        /// TotalRecordsFiltered is set only for type 1, as the size of the returned page.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<TryoutKuDTO>>> GetPaketKu(ApiRequestList value, int type, CurrentUser currentUser)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuDTO>>();
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var records = new List<TryoutKuDTO>{};
            string temp = string.Empty;
            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                // SiswaID and MemberID are integers written straight into the condition text, so
                // the parameter object below does not carry them. Rows with statusID 5 never
                // appear.
                var condition = $"where siswaID={currentUser.SiswaID} and statusID!={5} and memberID={currentUser.MemberID}";
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    temp = ExpressionExtension.EncodeForLike(value.Keyword);
                    condition += " and Nama like @term ";
                }
                if((value.StatusIds != null) && (value.StatusIds.Count > 0))
                {
                    condition += " and StatusId in @statusIds ";
                }
                var args = new
                {
                    value.Skip,
                    value.PageSize,
                    term = temp,
                    value.StatusIds
                };
                if (type == 1)
                {
                    var query = $"select * from viewVideoKu {condition} ";
                    query += " ORDER BY row_number() OVER (ORDER BY [CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";
                    records = connection.Query<TryoutKuDTO>(query, args).ToList();
                    foreach (var item in records)
                    {
                        // An unpaid purchase whose Expired time has already passed in UTC is shown
                        // as expired. This is the same rule GetKeranjang applies with literal
                        // status IDs.
                        if (item.Expired != null && item.StatusID == (int)Enum.GlobalDataStatusEnum.WaitingPayment && item.Expired < DateTime.UtcNow)
                        {
                            item.StatusID = (int)Enum.GlobalDataStatusEnum.Expired;
                        }
                        SetStatusPaketBeli(item.StatusID, out var sts1, out var sts2, out var sts3);
                        item.StatusName = sts1;
                        item.StatusStyle = sts2;
                        item.StatusCode = sts3;

                        if (value.IncSummaryPaket)
                        {
                            // With IncSummaryPaket set, each row costs one extra count query, and
                            // TotalVideo is read from the dynamic row's total column.
                            var total = connection.Query("select count(*) as total from PaketProgramVideo where PaketProgramID = @id", new { id = item.PaketProgramID }).FirstOrDefault();
                            if (total != null)
                            {
                                item.TotalVideo = total.total;
                            }
                        }
                    }
                    totalRecordsFiltered = records.Count();
                }
                else if (type == 2)
                {
                    var query = $"select * from ViewKelasOnline {condition} ";
                    query += " ORDER BY row_number() OVER (ORDER BY [CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY";
                    records = connection.Query<TryoutKuDTO>(query, args).ToList();
                    foreach (var item in records)
                    {
                        if (item.Expired != null && item.StatusID == (int)Enum.GlobalDataStatusEnum.WaitingPayment && item.Expired < DateTime.UtcNow)
                        {
                            item.StatusID = (int)Enum.GlobalDataStatusEnum.Expired;
                        }
                        SetStatusPaketBeli(item.StatusID, out var sts1, out var sts2, out var sts3);
                        item.StatusName = sts1;
                        item.StatusStyle = sts2;
                        item.StatusCode = sts3;

                        if (value.IncSummaryPaket)
                        {
                            var currDate = DateTime.UtcNow;
                            // One aggregate over the package's sessions, joined to JadwalStreaming
                            // in the database named by dbName. It returns all sessions, those
                            // ended at or before now in UTC, the earliest start and the latest
                            // end.
                            string q = $@"
                                        SELECT 
                                            COUNT(*) AS total_count,
                                            SUM(CASE WHEN js.TanggalSelesai <= @CurrentDateUtc THEN 1 ELSE 0 END) AS count_finish,
                                            MIN(js.TanggalMulai) as tanggal_mulai,
                                            MAX(js.TanggalSelesai) as tanggal_selesai
                                        FROM 
                                            PaketProgramStreaming pps
                                        inner join {dbName}.dbo.JadwalStreaming js on pps.JadwalStreamingID=js.JadwalStreamingID
                                        WHERE PaketProgramID = @id
                                    ";
                            var total = connection.Query(q, new { id = item.PaketProgramID, CurrentDateUtc = currDate }).FirstOrDefault();
                            if (total != null)
                            {
                                item.TanggalMulai = total.tanggal_mulai;
                                item.TanggalSelesai = total.tanggal_selesai;
                                item.TotalPertemuan = total.total_count;
                                item.TotalPertemuanSelesai = total.count_finish;
                                // The finished share is stored as a whole percent, and zero
                                // sessions give 0. Math.Round uses banker's rounding by default,
                                // so 3 of 8 finished gives 37.5, which rounds to 38, while 1 of 8
                                // gives 12.5, which rounds to 12.
                                item.KelasOnlinePercentage = Math.Round(item.TotalPertemuan == 0 ? 0 : item.TotalPertemuanSelesai * 100.0 / item.TotalPertemuan, 0);
                            }
                        }
                    }
                }
                else if (type == 3)
                {
                    var query = $"select * from VTryoutKu {condition} ";
                    // OPTION (RECOMPILE) makes SQL Server build a fresh plan on each run.
                    query += " ORDER BY row_number() OVER (ORDER BY [CreatedDate] DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY OPTION (RECOMPILE)";
                    records = connection.Query<TryoutKuDTO>(query, args).ToList();
                    records = connection.Query<TryoutKuDTO>(query, args).ToList();
                    foreach (var item in records)
                    {
                        if (item.Expired != null && item.StatusID == (int)Enum.GlobalDataStatusEnum.WaitingPayment && item.Expired < DateTime.UtcNow)
                        {
                            item.StatusID = (int)Enum.GlobalDataStatusEnum.Expired;
                        }
                        SetStatusPaketBeli(item.StatusID, out var sts1, out var sts2, out var sts3);
                        item.StatusName = sts1;
                        item.StatusStyle = sts2;
                        item.StatusCode = sts3;
                        // Both flags are reset for each row before evaluation. Free packages are
                        // locked. Free and Regular packages show the regular view when
                        // VTryoutKuPaket holds a row for the same creator and TryoutKu with a
                        // positive JadwalUjianAbsensiID. Other Jenis values keep both flags false.
                        item.IsLock = false;
                        item.ShowRegular = false;
                        if (item.Jenis == (int)Enum.GlobalJenisPaketProgramEnum.Free)
                        {
                            item.IsLock = true;
                        }
                        if (item.Jenis == (int)Enum.GlobalJenisPaketProgramEnum.Free || item.Jenis == (int)Enum.GlobalJenisPaketProgramEnum.Regular)
                        {
                            var q = "select * from VTryoutKuPaket where createdBy=@createdBy and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID>0 OPTION (RECOMPILE)";
                            var ada = connection.QueryFirstOrDefault<TryoutKuPaketDTO>(q, new { createdBy = item.CreatedBy, TryoutKuID = item.TryoutKuID });
                            if (ada != null)
                            {
                                item.ShowRegular = true;
                            }
                        }
                    }
                }
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuDTO>()
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return resp;
        }
        /// <summary>
        /// Returns one page of videos from the package bound to the given TryoutKu, sorted by the
        /// requested column and direction, or by 'Seq Asc' when either is missing. Tier filtering,
        /// counting and paging happen in memory after the whole sorted list is loaded. Material
        /// lists are attached only when IncSummaryPaket is set.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<PaketProgramVideoView>>> GetPageVideo(VideoKuDto videoKu, PaketProgramVideoListReq value, CurrentUser currentUser)
        {
            var resp = new ApiResponse<ApiResponseList<PaketProgramVideoView>>();
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var records = new List<PaketProgramVideoView>() { };
            string keyword = string.Empty;
            string criteria = string.Empty;
            string orderBy = GetOrder(value.SortCol, value.SortDir);
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "Seq Asc";
            }
            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                var tryoutKu = connection.Get<TryoutKu>(videoKu.TryoutKuID);
                if (tryoutKu != null)
                {
                    criteria += "where PaketProgramID=@PaketProgramID";
                }
                // Unless IsSkipSequence is set, a positive Seq limits the list to later videos;
                // Seq 4 keeps videos with seq 5 and higher.
                if (!value.IsSkipSequence && videoKu.Seq > 0)
                {
                    criteria += " and seq > @Seq";
                }
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    keyword = ExpressionExtension.EncodeForLike(value.Keyword);
                    criteria += " and Nama like @keyword ";
                }
                // SimpleCRUD's GetListAsync takes the condition text, here with the order clause
                // appended, and binds PaketProgramID, Seq and keyword from the object.
                var q = await connection.GetListAsync<PaketProgramVideo>(
                    criteria + " order by " + orderBy,
                    new { PaketProgramID = tryoutKu.PaketProgramID, Seq = videoKu.Seq, keyword = keyword });
                if (q.Any())
                {
                    var jenis = tryoutKu.Jenis;
                    // Each tier keeps videos flagged for it, plus videos with none of IniGratis,
                    // IniReguler or IniPremium set. A Jenis outside the three enum values keeps
                    // every video.
                    if (jenis == (int)Enum.GlobalJenisPaketProgramEnum.Free)
                    {
                        q = q.Where(x => x.IniGratis || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                    }
                    else if (jenis == (int)Enum.GlobalJenisPaketProgramEnum.Regular)
                    {
                        q = q.Where(x => x.IniReguler || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                    }
                    else if (jenis == (int)Enum.GlobalJenisPaketProgramEnum.Premium)
                    {
                        q = q.Where(x => x.IniPremium || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                    }
                    // The count is taken after the tier filter and before paging. With 12 matching
                    // videos, Skip 10 and PageSize 5 return 2 videos while TotalRecords reports
                    // 12.
                    totalRecords = q.Count();
                    q = q.Skip(value.Skip).Take(value.PageSize).ToList();

                    var config = new MapperConfiguration(cfg =>
                    {
                        cfg.AddProfile<MappingProfileAddon>();
                    });

                    var mapper = config.CreateMapper();
                    records = mapper.Map<List<PaketProgramVideoView>>(q.ToList());
                    totalRecordsFiltered = totalRecords;

                    if (value.IncSummaryPaket)
                    {
                        foreach (var item in records)
                        {
                            item.DataMateri = connection.Query<PaketProgramVideoMateri>("select * from PaketProgramVideoMateri where PaketProgramVideoID = @id", new { id = item.PaketProgramVideoID }).ToList();
                        }
                    }
                }
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<PaketProgramVideoView>()
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return resp;
        }

        /// <summary>
        /// Returns the Link of the streaming schedule found for the caller's member, or null when
        /// the manager returns no schedule.
        /// </summary>
        public string GetLink(long id, CurrentUser currentUser)
        {
            JadwalStreamingDTO jadwal = jadwalStreamingManager.GetById(id, currentUser.MemberID);

            if (jadwal != null)
            {
                return jadwal.Link;
            }
            return null;
        }
    }

}
