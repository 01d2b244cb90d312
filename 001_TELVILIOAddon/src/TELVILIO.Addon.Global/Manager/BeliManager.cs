/*
 * Reads, lists, cancels and bulk-creates package purchases (PaketProgramBeli rows) in the global
 * SQL Server database through Dapper and SimpleCRUD. Each query opens its own connection through
 * GetOpenConnection, and most are limited to the caller's MemberID. A purchase's detail is built
 * from the purchase row, its proof rows and its package's tryout schedules, with attendance
 * fetched per schedule from JadwalUjianAbsensiManager. The paged lists share one pattern: a base
 * query, filters from FilterExtension, a checked sort, OFFSET paging, SetStatusPaketBeli for
 * display labels, and a matching count query. OverwritePembelian depends on
 * BatalkanPembelianPaketProgram, which deletes a purchase's child rows before the purchase itself.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Addon.Obsato;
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
    public class BeliManager
    {
        /// <summary>
        /// Every connection this class opens uses this string, and it is also passed to
        /// PaketProgramManager.
        /// </summary>
        private readonly string GlobalConnectionString;
        /// <summary>
        /// MemoryCache.Default is the single process-wide cache instance, so any entries are shared
        /// with all other code that uses it.
        /// </summary>
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager;
        private readonly SiswaManager siswaManager;
        private readonly PaketProgramManager paketProgramManager;

        public BeliManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;

            cache = MemoryCache.Default;

            jadwalUjianManager = new JadwalUjianManager();
            // Supplies the attendance record for each tryout schedule in GetPembelianPaketById.
            jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            // Supplies the list of students in a class session for InjectPaketProgram.
            siswaManager = new SiswaManager();
            // Unlike the other helpers, this one is given the connection string.
            paketProgramManager = new PaketProgramManager(GlobalConnectionString);
        }

        /// <summary>
        /// Creates and opens a new SqlConnection on each call, and the caller owns it and disposes
        /// it with a using block. The SimpleCRUD dialect is a static setting, so it is set here
        /// before any SimpleCRUD call such as GetAsync or InsertAsync runs.
        /// </summary>
        IDbConnection GetOpenConnection()
        {
            var connection = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The sort column and direction are placed into the SQL text rather than passed as
        /// parameters, so they are checked first. The column may hold only letters, digits,
        /// underscores and dots, and the direction must be ASC or DESC in any case. For example,
        /// "CreatedDate" with "desc" passes, but "Nama Paket" fails because of the space. Callers
        /// check for null or empty first, because Regex.IsMatch throws on null input.
        /// </summary>
        private static bool IsSafeSort(string sortCol, string sortDir)
        {
            return Regex.IsMatch(sortCol, @"^[A-Za-z0-9_\.]+$")
                && (sortDir.Equals("ASC", StringComparison.OrdinalIgnoreCase) || sortDir.Equals("DESC", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns one purchase of the current member with its proof images and tryout schedules.
        /// It returns null when no row matches both the id and the MemberID.
        /// </summary>
        public async Task<PembelianPaketDto> GetPembelianPaketById(long id, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {

                var queryBuilder = new System.Text.StringBuilder();
                queryBuilder.Append(BankQuery.PembelianPaketGlobal);
                queryBuilder.Append(" where PaketProgramBeliID=@id and MemberID=@MemberID ");
                // OPTION (RECOMPILE) makes SQL Server compile a fresh plan on each run using the
                // actual parameter values.
                queryBuilder.Append("OPTION (RECOMPILE)");

                string sql = queryBuilder.ToString();
                PembelianPaketDto paket = await cn.QueryFirstOrDefaultAsync<PembelianPaketDto>(sql, new { id = id, MemberID = currentUser.MemberID });
                if (paket != null)
                {

                    // Proof rows are read by purchase id alone, because the query above has
                    // already checked the member.
                    List<PaketProgramBeliBuktiDTO> buktis = cn.Query<PaketProgramBeliBuktiDTO>("select * from PaketProgramBeliBukti where PaketProgramBeliID=@id", new { id }).ToList();
                    if (buktis != null)
                    {
                        List<string> images = new List<string>();
                        // Image URLs are collected in row order, Image1 to Image3 within each row,
                        // and empty ones are skipped. For example, rows (a, b, empty) and (c,
                        // empty, empty) give [a, b, c].
                        foreach (PaketProgramBeliBuktiDTO bukti in buktis)
                        {
                            if (!string.IsNullOrEmpty(bukti.UrlImage1))
                            {
                                images.Add(bukti.UrlImage1);
                            }
                            if (!string.IsNullOrEmpty(bukti.UrlImage2))
                            {
                                images.Add(bukti.UrlImage2);
                            }
                            if (!string.IsNullOrEmpty(bukti.UrlImage3))
                            {
                                images.Add(bukti.UrlImage3);
                            }
                        }

                        paket.UrlImages = images;
                        // The payer name comes from the last proof row, in query order, that has
                        // one.
                        paket.AtasNama = buktis.LastOrDefault(x => !string.IsNullOrEmpty(x.AtasNama))?.AtasNama;
                    }

                    // Tryout schedules belong to the package (PaketProgramID), not to the
                    // purchase, so every purchase of the same package gets the same list.
                    paket.JadwalTryouts = cn.Query<PaketProgramDetailView>(
                        $"{BankQuery.QueryTryout} where PaketProgramID=@PaketProgramID", new { PaketProgramID = paket.PaketProgramID })
                            .ToList();

                    if (paket.JadwalTryouts.Count > 0)
                    {

                        foreach (PaketProgramDetailView jadwal in paket.JadwalTryouts)
                        {
                            // Attendance is looked up per schedule for this purchase's student. A
                            // schedule with no attendance record keeps its default AbsensiID and
                            // AbsensiStatusID.
                            JadwalUjianAbsensiDTO absensi = jadwalUjianAbsensiManager.GetBySiswa(jadwal.JadwalUjianID, paket.SiswaID, currentUser.MemberID);
                            if (absensi != null)
                            {
                                jadwal.AbsensiID = absensi.JadwalUjianAbsensiID;
                                jadwal.AbsensiStatusID = absensi.StatusID;
                            }
                        }
                    }
                }

                return paket;
            }
        }

        /// <summary>
        /// Returns one page of the member's purchases, leaving out StatusID 1. It sets display
        /// labels on the rows and counts the total under the same filters.
        /// </summary>
        public async Task<ApiResponseList<PembelianPaketDto>> GetPage(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                string orderBy = string.Empty;

                var p = new DynamicParameters();

                p.Add("MemberID", currentUser.MemberID);
                p.Add("Skip", value.Skip);
                p.Add("PageSize", value.PageSize);

                string sql = BankQuery.PembelianPaketGlobal + " Where MemberID=@MemberID and StatusID != 1 ";
                // SetFilter can extend both the SQL text and the parameter set. The count query
                // below calls it again on the same parameters, so both queries filter the same
                // way.
                FilterExtension.SetFilter(value, ref sql, ref p);

                // When the sort is missing or fails the check, the list falls back to the highest
                // purchase id first.
                if (!string.IsNullOrEmpty(value.SortCol) && !string.IsNullOrEmpty(value.SortDir) && IsSafeSort(value.SortCol, value.SortDir))
                {
                    orderBy = $"{value.SortCol} {value.SortDir}";
                }
                else
                {
                    orderBy = "PaketProgramBeliID DESC";
                }
                // Rows are ordered by a row_number over the chosen order and then paged. For
                // example, Skip 20 with PageSize 10 returns rows 21 to 30.
                sql += $" ORDER BY row_number() OVER (ORDER BY {orderBy}) OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";
                sql += " OPTION (RECOMPILE) ";

                // Labels are filled after paging, so only the rows on this page are processed.
                var listData = cn.Query<PembelianPaketDto>(sql, p).ToList();
                SetStatusPaketBeli(listData);

                string sqlCount = BankQuery.PembelianPaketGlobalCount + " Where MemberID=@MemberID and StatusID!=1 ";
                FilterExtension.SetFilter(value, ref sqlCount, ref p);
                sqlCount += " OPTION (RECOMPILE) ";

                // The count ignores paging, so it is the total across all pages. It fills both
                // TotalRecords and TotalRecordsFiltered.
                int countData = cn.QueryFirst<int>(sqlCount, p);

                return new ApiResponseList<PembelianPaketDto>
                {
                    Records = listData,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = countData,
                    TotalRecordsFiltered = countData,
                };
            }
        }

        /// <summary>
        /// Uses the same paging pattern as GetPage, but is limited to one exact status and to
        /// MetodeBayar 0. By default it sorts by the newest CreatedDate first.
        /// </summary>
        public async Task<ApiResponseList<PembelianPaketDto>> GetPageByStatus(int statusId, ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                string orderBy = string.Empty;

                var p = new DynamicParameters();

                p.Add("MemberID", currentUser.MemberID);
                p.Add("Skip", value.Skip);
                p.Add("PageSize", value.PageSize);
                p.Add("StatusId", statusId);
                p.Add("MetodeBayar", 0);

                string sql = BankQuery.PembelianPaketGlobal + " Where MemberID=@MemberID and StatusID=@StatusId and MetodeBayar=@MetodeBayar";
                FilterExtension.SetFilter(value, ref sql, ref p);

                if (!string.IsNullOrEmpty(value.SortCol) && !string.IsNullOrEmpty(value.SortDir) && IsSafeSort(value.SortCol, value.SortDir))
                {
                    orderBy = $"{value.SortCol} {value.SortDir}";
                }
                else
                {
                    orderBy = $"CreatedDate DESC";
                }
                sql += $" ORDER BY row_number() OVER (ORDER BY {orderBy}) OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";
                sql += " OPTION (RECOMPILE) ";

                var listData = cn.Query<PembelianPaketDto>(sql, p).ToList();
                SetStatusPaketBeli(listData);

                string sqlCount = BankQuery.PembelianPaketGlobalCount + " Where MemberID=@MemberID and StatusID=@StatusId and MetodeBayar=@MetodeBayar";
                FilterExtension.SetFilter(value, ref sqlCount, ref p);
                sqlCount += " OPTION (RECOMPILE) ";

                int countData = cn.QueryFirst<int>(sqlCount, p);

                return new ApiResponseList<PembelianPaketDto>
                {
                    Records = listData,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = countData,
                    TotalRecordsFiltered = countData,
                };
            }
        }

        /// <summary>
        /// Reads a purchase by id alone, without the MemberID condition that the other reads apply.
        /// It returns null when the id is unknown.
        /// </summary>
        public async Task<PembelianPaketDto> GetForNotif(long id)
        {
            using (IDbConnection cn = GetOpenConnection())
            {

                var queryBuilder = new System.Text.StringBuilder();
                queryBuilder.Append(BankQuery.PembelianPaketGlobal);
                queryBuilder.Append(" where PaketProgramBeliID=@id ");
                queryBuilder.Append("OPTION (RECOMPILE)");

                string sql = queryBuilder.ToString();
                PembelianPaketDto paket = await cn.QueryFirstOrDefaultAsync<PembelianPaketDto>(sql, new { id = id });

                return paket;
            }
        }

        /// <summary>
        /// Sets StatusName and StatusStyle on each row in place, based on StatusID. Status 1 gives
        /// "Belum Bayar", 2 "Sedang Diperiksa", 3 "Sedang Berjalan", 4 "Dibatalkan" and 7
        /// "Kedaluwarsa", each with its own label CSS class. Any other value gets "None". An empty
        /// list returns at once.
        /// </summary>
        private void SetStatusPaketBeli(List<PembelianPaketDto> pembelians)
        {
            if (!pembelians.Any())
            {
                return;
            }

            DateTime sevenDayPrevious = DateTimeExtension.GetUTC().AddDays(1);

            foreach (PembelianPaketDto data in pembelians)
            {
                int currentStatus = data.StatusID;
                string statusName = string.Empty;
                string statusStyle = string.Empty;

                // When this comparison holds, the row gets "Telah Berakhir" whatever its status.
                // Otherwise the status code decides the label.
                if (sevenDayPrevious < DateTimeExtension.GetUTC())
                {
                    statusName = "Telah Berakhir";
                    statusStyle = "label-success";

                }
                else
                {
                    if (currentStatus == 1)
                    {
                        statusName = "Belum Bayar";
                        statusStyle = "label-danger";
                    }
                    else if (currentStatus == 2)
                    {
                        statusName = "Sedang Diperiksa";
                        statusStyle = "label-warning";
                    }
                    else if (currentStatus == 3)
                    {
                        statusName = "Sedang Berjalan";
                        statusStyle = "label-info";
                    }
                    else if (currentStatus == 4)
                    {
                        statusName = "Dibatalkan";
                        statusStyle = "label-danger";
                    }
                    else if (currentStatus == 7)
                    {
                        statusName = "Kedaluwarsa";
                        statusStyle = "label-danger";

                    }
                    else
                    {
                        statusName = "None";
                        statusStyle = "label-danger";
                    }
                }

                data.StatusName = statusName;
                data.StatusStyle = statusStyle;
            }
        }

        /// <summary>
        /// Cancels the other unpaid (StatusID 1) purchases by the same creator with the same
        /// payment method, keeping the given one, and returns the purchases it found. It returns an
        /// empty list when the given id does not exist.
        /// </summary>
        public async Task<List<PaketProgramBeli>> OverwritePembelian(int paketProgramBeliId, int metodeBayar, CurrentUser currentUser)
        {
            List<PaketProgramBeli> result = new List<PaketProgramBeli>();
            using (var cn = new SqlConnection(GlobalConnectionString))
            {
                PaketProgramBeli beli = Dapper.SimpleCRUD.Get<PaketProgramBeli>(cn, paketProgramBeliId);
                if (beli != null)
                {
                    // The condition is built as text from the two integers and the stored
                    // CreatedBy value, for SimpleCRUD's GetListAsync.
                    var where = $"where PaketProgramBeliID!={paketProgramBeliId} ";
                    where += $"and MetodeBayar={metodeBayar} ";
                    where += $"and StatusID={1} ";
                    where += $"and CreatedBy={beli.CreatedBy} ";
                    var others = await Dapper.SimpleCRUD.GetListAsync<PaketProgramBeli>(cn, where);
                    if (others.Any())
                    {
                        foreach (PaketProgramBeli other in others)
                        {
                            // Each cancel runs on its own connection and checks the current user's
                            // MemberID. A purchase that belongs to another member is left in place
                            // and gets only a 1101 response, which is not checked here.
                            await BatalkanPembelianPaketProgram(other.PaketProgramBeliID, currentUser);
                        }
                        // The result lists every match found, whatever each cancel call returned.
                        result = others.ToList();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a purchase of the current member along with its email and proof rows. It returns
        /// 1101 when no row matches, 1102 when the status is not 1, 3, 4 or 7, and 200 on success.
        /// </summary>
        public async Task<ApiResponse<string>> BatalkanPembelianPaketProgram(int id, CurrentUser currentUser)
        {
            ApiResponse<string> resp = new ApiResponse<string>();

            using (IDbConnection connection = GetOpenConnection())
            {
                PaketProgramBeli beli = connection.QueryFirstOrDefault<PaketProgramBeli>("SELECT * FROM PaketProgramBeli WHERE PaketProgramBeliID=@id AND MemberID=@MemberID", new { id, MemberID = currentUser.MemberID });
                if (beli == null)
                {
                    resp.StatusCode = 1101;
                    resp.Message = "Data tidak ditemukan";
                    return resp;
                }

                if (beli.StatusID != 1 && beli.StatusID != 3 && beli.StatusID != 7 && beli.StatusID != 4)
                {
                    resp.StatusCode = 1102;
                    resp.Message = "Data tidak bisa dibatalkan";
                    return resp;
                }

                // Payment method 5 first sends a QRIS cancel request with the stored token and
                // order references, and the full Harga as the refund amount. The rows are deleted
                // only after this call returns.
                if (beli.MetodeBayar == 5)
                {
                    ClientService svc = new ClientService();
                    MandiriQrisCancel data = new MandiriQrisCancel
                    {
                        OriginalReferenceNo = beli.TokenTransaction,
                        OriginalPartnerReferenceNo = beli.OrderTransaction,
                        RefundAmount = new Amount { Value = beli.Harga.ToString() },
                    };

                    await svc.MandiriQrisCancel(data);
                }

                // Child rows are deleted before the purchase row, so no email or proof row is left
                // pointing at a deleted purchase. The int id is formatted directly into each
                // statement.
                string deleteQuery = string.Format("DELETE FROM PaketProgramBeliEmail WHERE PaketProgramBeliID={0}", id);
                connection.Execute(deleteQuery);

                string deleteBuktiQuery = string.Format("DELETE FROM PaketProgramBeliBukti WHERE PaketProgramBeliID={0}", id);
                connection.Execute(deleteBuktiQuery);

                string deleteBeliQuery = string.Format("DELETE FROM PaketProgramBeli WHERE PaketProgramBeliID={0}", id);
                connection.Execute(deleteBeliQuery);

                LoggerHandler.Info($"CancelTryout : Batal beli, atas nama {currentUser.UserName},  paket program id : {beli.PaketProgramID}");

                resp.StatusCode = 200;
                resp.Message = "Success";
                return resp;
            }
        }

        /// <summary>
        /// Gives one package to every student in a class session at once. It returns how many
        /// students got both a purchase row and a TryoutKu row. When the session has no students,
        /// it returns 0 without opening a connection.
        /// </summary>
        public async Task<int> InjectPaketProgram(InjectPaketProgramBeliDTO request, CurrentUser currentUser)
        {
            int successInsert = 0;
            List<SiswaDTO> dataSiswa = siswaManager.GetByKelasSesiId(request.KelasSesiID, currentUser.MemberID);
            if (dataSiswa.Count > 0)
            {
                using (IDbConnection cn = GetOpenConnection())
                {
                    DateTime utcNow = DateTimeExtension.GetUTC();

                    PaketProgram paketProgram = await cn.GetAsync<PaketProgram>(request.PaketProgramID);

                    int harga = 0;

                    // Jenis sets the price: 1 is free, 2 uses HargaBaseReguler, and any other
                    // value uses HargaPremium. For example, Jenis 3 with a HargaPremium of 150000
                    // stores 150000 as both Harga and HargaAwal.
                    if (request.Jenis == 1)
                    {
                        harga = 0; //gratis;
                    }
                    else if (request.Jenis == 2)
                    {
                        harga = paketProgram.HargaBaseReguler;
                    }
                    else
                    {
                        harga = paketProgram.HargaPremium;
                    }

                    foreach (SiswaDTO item in dataSiswa)
                    {
                        try
                        {
                            // The purchase is created already running (StatusID 3), with
                            // MetodeBayar 0 and no discount, so it skips the payment steps.
                            PaketProgramBeli paketProgramBeli = new PaketProgramBeli
                            {
                                PaketProgramID = request.PaketProgramID,
                                SiswaID = item.SiswaID,
                                StatusID = 3, //sedang berjalan,
                                MetodeBayar = 0,
                                Jenis = request.Jenis,
                                Harga = harga,
                                HargaAwal = harga,
                                Potongan = 0,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = utcNow,
                                MemberID = currentUser.MemberID,
                            };

                            int? result = await cn.InsertAsync(paketProgramBeli);
                            // The new purchase id links the TryoutKu row to this purchase. A null
                            // result from InsertAsync becomes 0.
                            int paketProgBeliId = result.GetValueOrDefault();

                            TryoutKu tryout = new TryoutKu
                            {
                                PaketProgramBeliID = paketProgBeliId,
                                PaketProgramID = request.PaketProgramID,
                                SiswaID = item.SiswaID,
                                StatusID = 3,
                                Jenis = paketProgramBeli.Jenis,
                                Tipe = paketProgram.Tipe,
                                Harga = harga,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = utcNow,
                                MemberID = currentUser.MemberID,
                            };

                            _ = await cn.InsertAsync(tryout);
                            // The counter goes up only after both inserts succeed. Any exception
                            // skips that student silently, and the loop moves on to the next
                            // student.
                            successInsert++;
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            return successInsert;
        }
    }
}
