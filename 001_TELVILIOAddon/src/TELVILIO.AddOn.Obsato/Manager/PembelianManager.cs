/*
 * Reads package purchases from SQL Server with Dapper, opening a fresh connection per call.
 * GetPembelianPaketById loads one purchase and adds its proof-of-payment images, payer name and
 * tryout schedules, each matched to the buyer's attendance through UjianManager. GetPage builds a
 * filtered, sorted, paged list plus a matching count, labels each row's status with
 * SetStatusPaketBeli and fills the payer name per row. Only a sort column and direction that pass
 * IsSafeSort are spliced into the SQL; other values go in as parameters.
 */
using Dapper;
using TELVILIO.Addon.Obsato.Dtos;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Enum;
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
    public class PembelianManager
    {
        private readonly string MaxConnectionString;
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly UjianManager ujianManager;
        public PembelianManager(string ConnectionString)
        {
            MaxConnectionString = ConnectionString;
            cache = MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
            ujianManager = new UjianManager();
        }

        /// <summary>
        /// Each call returns a new, already opened connection that the caller owns and must
        /// dispose; every caller here wraps it in using. SimpleCRUD's dialect is a shared static
        /// setting, set to SQL Server before opening.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var cn = new SqlConnection(MaxConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            cn.Open();
            return cn;
        }

        /// <summary>
        /// Returns null when no purchase has this ID; the follow-up queries run only for a found
        /// purchase, on the same connection.
        /// </summary>
        public async Task<PembelianPaketDto> GetPembelianPaketById(long id)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                string query = BankQuery.PembelianPaket + " where PaketProgramBeliID=@id";
                var pembelian = await cn.QueryFirstOrDefaultAsync<PembelianPaketDto>(query, new { id = id });
                if (pembelian != null)
                {
                    const string querybukti = "select * from PaketProgramBeliBukti where PaketProgramBeliID=@id";
                    var buktis = cn.Query<PaketProgramBeliBuktiDTO>(querybukti, new { id = id }, buffered: true).ToList();
                    if (buktis != null)
                    {
                        // Non-empty image URLs are flattened in row order, UrlImage1 to UrlImage3
                        // within each row: rows (a, -, c) and (-, d, -) give [a, c, d].
                        var images = new List<string>();
                        foreach (var bukti in buktis)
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
                        pembelian.UrlImages = images;
                        // The payer name comes from the last proof row that has one, so a later
                        // row overrides an earlier name; null when no row has it.
                        pembelian.AtasNama = buktis.LastOrDefault(x => !string.IsNullOrEmpty(x.AtasNama))?.AtasNama;
                    }

                    // Tryout schedules belong to the purchased package, not the purchase, so they
                    // are looked up by PaketProgramID.
                    pembelian.JadwalTryouts = cn.Query<PaketProgramDetailView>(BankQuery.QueryTryout + " where PaketProgramID=@PaketProgramID", new { PaketProgramID = pembelian.PaketProgramID }, buffered: true).ToList();
                    if (pembelian.JadwalTryouts.Any())
                    {
                        var ids = pembelian.JadwalTryouts.Select(x => x.JadwalUjianID).ToList();
                        // Attendance for all schedule IDs comes in one call; a null CreatedBy is
                        // passed as 0.
                        var absensies = ujianManager.GetAbsensies(ids, pembelian.CreatedBy.GetValueOrDefault());
                        if (absensies.Any())
                        {
                            foreach (var item in pembelian.JadwalTryouts)
                            {
                                // Each schedule takes the attendance row with the same
                                // JadwalUjianID and creator; schedules without a match keep the
                                // values from the query.
                                var absensi = absensies.FirstOrDefault(x => x.JadwalUjianID == item.JadwalUjianID && x.CreatedBy == pembelian.CreatedBy);
                                if (absensi != null)
                                {
                                    item.JadwalUjianAbsensiID = absensi.JadwalUjianAbsensiID;
                                    item.StatusID = absensi.StatusID.GetValueOrDefault();
                                    item.StatusName = ((UjianEnum)item.StatusID).ToString();
                                }
                            }
                        }
                    }
                }

                return pembelian;
            }
        }

        public async Task<ApiResponseList<PembelianPaketDto>> GetPage(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                string orderby = string.Empty;
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("Skip", value.Skip);
                dynamicParameters.Add("PageSize", value.PageSize);

                // StatusID 1, which SetStatusPaketBeli labels as unpaid, is left out of both the
                // page and the count.
                string query = BankQuery.PembelianPaket + " Where StatusID != 1 ";
                // Both arguments are passed by ref so SetFilter can extend the SQL text and the
                // parameter set.
                FilterExtension.SetFilter(value, ref query, ref dynamicParameters);

                // Only an identifier-style column with ASC or DESC is concatenated; anything else,
                // an empty value included, falls back to newest first.
                if (!string.IsNullOrEmpty(value.SortCol) && !string.IsNullOrEmpty(value.SortDir) && IsSafeSort(value.SortCol, value.SortDir))
                {
                    orderby = value.SortCol + " " + value.SortDir;
                }
                else
                {
                    orderby = "CreatedDate DESC";
                }

                // Rows are numbered over the chosen order, then Skip and PageSize cut the page, so
                // Skip 20 and PageSize 10 gives rows 21 to 30.
                query += " ORDER BY row_number() OVER (ORDER BY " + orderby + ") OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY OPTION (RECOMPILE)";
                var records = cn.Query<PembelianPaketDto>(query, dynamicParameters, buffered: true).ToList();
                SetStatusPaketBeli(records);

                string query2 = BankQuery.PembelianPaketCount + " Where StatusID!=1 ";
                // The count applies the same filters to the same parameter object, so TotalRecords
                // and TotalRecordsFiltered both report the filtered total rather than the table
                // size.
                FilterExtension.SetFilter(value, ref query2, ref dynamicParameters);
                query2 += " OPTION (RECOMPILE) ";
                int totalRecords = cn.QueryFirst<int>(query2, dynamicParameters);

                // MetodeBayar 0 gets the fixed payer text midtrans; any other method takes
                // AtasNama from the first proof row returned, one query per record, and keeps the
                // query's value when no proof exists.
                foreach (var record in records)
                {
                    if (record.MetodeBayar == 0)
                    {
                        record.AtasNama = "midtrans";
                    }
                    else
                    {
                        var bukti = await cn.QueryFirstOrDefaultAsync<PaketProgramBeliBuktiDTO>("select * from PaketProgramBeliBukti where PaketProgramBeliID=@id", new { id = record.PaketProgramBeliID });
                        if (bukti != null)
                        {
                            record.AtasNama = bukti.AtasNama;
                        }
                    }
                }

                return new ApiResponseList<PembelianPaketDto>()
                {
                    Records = records,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecords
                };
            }
        }

        /// <summary>
        /// The column must start with a letter or underscore followed by letters, digits,
        /// underscores or dots, so p.CreatedDate passes and Created Date fails; the direction is
        /// trimmed and compared to ASC or DESC ignoring case.
        /// </summary>
        private static bool IsSafeSort(string sortCol, string sortDir)
        {
            var dir = sortDir.Trim();
            return Regex.IsMatch(sortCol, @"^[A-Za-z_][A-Za-z0-9_\.]*$")
                && (dir.Equals("ASC", StringComparison.OrdinalIgnoreCase) || dir.Equals("DESC", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets display text and a CSS label class on each purchase from its StatusID: 1 unpaid, 2
        /// awaiting confirmation (label-warning), 3 ready (label-info), 4 cancelled, any other
        /// number None; 1, 4 and unknown numbers use label-danger.
        /// </summary>
        private void SetStatusPaketBeli(List<PembelianPaketDto> pembelians)
        {
            if (!pembelians.Any())
            {
                return;
            }

            var margin = DateTimeExtension.GetUTC().AddDays(1);

            foreach (var pembelian in pembelians)
            {
                var id = pembelian.StatusID;
                string name = string.Empty;
                string css = string.Empty;

                if (margin < DateTimeExtension.GetUTC())
                {
                    name = "Telah Berakhir";
                    css = "label-success";
                }
                else if (id == 1)
                {
                    name = "Belum Bayar";
                    css = "label-danger";
                }
                else if (id == 2)
                {
                    name = "Menunggu Konfirmasi";
                    css = "label-warning";
                }
                else if (id == 3)
                {
                    name = "Ready";
                    css = "label-info";
                }
                else if (id == 4)
                {
                    name = "Dibatalkan";
                    css = "label-danger";
                }
                else
                {
                    name = "None";
                    css = "label-danger";
                }

                pembelian.StatusName = name;
                pembelian.StatusStyle = css;
            }
        }
    }
}
