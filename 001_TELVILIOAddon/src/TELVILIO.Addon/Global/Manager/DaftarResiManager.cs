/*
 * Stores and reads DaftarResi rows in SQL Server through Dapper and its SimpleCRUD extensions.
 * Every public method opens its own connection through GetOpenConnection and disposes it before
 * returning, so calls share no connection state. GetDaftarResiAsync maps a row to DaftarResiView
 * with AutoMapper, then fills in the package name and user names from related tables.
 * GetDaftarResiListAsync builds one paged query and one count query from the same filter and
 * parameters. Issued consumes one use of a row by raising Dipakai and appending a PaketProgramBeli
 * id to the comma-separated BeliIds text that GetDaftarResiAsync later parses.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global.Manager
{
    public class DaftarResiManager
    {
        private readonly string GlobalConnectionString;
        private readonly JadwalUjianManager jadwalUjianManager;
        public DaftarResiManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            jadwalUjianManager = new JadwalUjianManager();
        }

        private IDbConnection GetOpenConnection()
        {
            var conn = new SqlConnection(GlobalConnectionString);
            // SimpleCRUD keeps its dialect in static state, and its Insert, Get, Update and Delete
            // helpers generate SQL from it. Setting it on every open makes that SQL SQL Server
            // syntax whenever these methods run.
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            conn.Open();
            return conn;
        }

        public async Task<int?> CreateDaftarResiAsync(DaftarResiCreate value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // InsertAsync returns the generated key of the new row as int?.
                return await connection.InsertAsync(value.DaftarResi);
            }
        }

        public async Task CreateMultiDaftarResiAsync(List<DaftarResi> values)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Each row is inserted as its own statement with no transaction, so a failure
                // partway through leaves the earlier rows stored.
                foreach (var value in values)
                {
                    await connection.InsertAsync(value);
                }
            }
        }

        public async Task<DaftarResiView> GetDaftarResiAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // GetAsync yields null when no row has this id. AutoMapper then maps null to null,
                // so the enrichment block is skipped and null is returned.
                var item = await connection.GetAsync<DaftarResi>(id);
                // The mapper configuration is built again on every call from MappingProfileAddon.
                var config = new MapperConfiguration(cfg => {
                    cfg.AddProfile(new MappingProfileAddon());
                });
                IMapper mapper = config.CreateMapper();
                var res = mapper.Map<DaftarResiView>(item);
                if (res!=null)
                {
                    res.NamaPaketProgram = connection.QueryFirstOrDefault<string>("select Nama from PaketProgram (nolock) where Kode=@KodePaketProgram",new { res.KodePaketProgram });
                    if (res.BeliIds!=null)
                    {
                        // The list is seeded with 0 so the IN clause never gets an empty list. For
                        // example, BeliIds "12,15," splits into "12", "15" and "". The empty part
                        // fails TryParse and is dropped, giving {0, 12, 15}.
                        var beliIdList = new List<int> { 0 };
                        foreach (var part in res.BeliIds.Split(','))
                        {
                            int beliId;
                            if (int.TryParse(part.Trim(), out beliId))
                            {
                                beliIdList.Add(beliId);
                            }
                        }
                        // Usernames come from a table in another database, joined on the user who
                        // created each PaketProgramBeli row.
                        var users = connection.Query<string>("select u.Username from PaketProgramBeli as ppb (nolock) join TELVILIO_OBSATO.dbo.[user] as u (nolock) on ppb.CreatedBy=u.UserId where ppb.PaketProgramBeliID in @BeliIdList", new { res.KodePaketProgram, BeliIdList = beliIdList }).ToList();
                        // The names are joined as "a, b". When no purchase matched, the result is
                        // an empty string.
                        res.DipakaiOleh = users.Count>0?string.Join(", ", users):string.Empty;
                    }
                }
                return res;
            }
        }

        public async Task<ApiResponseList<DaftarResiView>> GetDaftarResiListAsync(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                DynamicParameters parameters = new DynamicParameters();

                // Rows are always restricted to the caller's MemberID.
                parameters.Add("MemberID", currentUser.MemberID);
                parameters.Add("Skip", value.Skip);
                parameters.Add("PageSize", value.PageSize);
                string queryFrom = @"select * from (Select dr.*,pp.Nama as NamaPaketProgram from DaftarResi (nolock) dr left join PaketProgram (nolock) pp on dr.KodePaketProgram=pp.Kode) as qry " +
                    @" Where MemberID=@MemberID";

                // SetFilter gets the query text and parameters by ref, so anything it appends
                // applies to this query. It is called again on the count query with the same
                // parameter object.
                value.SetFilter(ref queryFrom, ref parameters);

                var orderBy = "CreatedDate DESC";
                // The sort text is concatenated into SQL only when both parts pass the patterns.
                // For example, SortCol "Nama" with SortDir "asc" gives "Nama asc". A missing or
                // non-matching value falls back to newest first.
                if (!String.IsNullOrEmpty(value.SortCol) && !String.IsNullOrEmpty(value.SortDir)
                    && Regex.IsMatch(value.SortCol, @"^[A-Za-z0-9_\.]+$")
                    && Regex.IsMatch(value.SortDir, @"^(?i)(asc|desc)$"))
                {
                    orderBy = (value.SortCol + " " + value.SortDir);
                }
                else
                {
                    orderBy = "CreatedDate DESC";
                }
                // OFFSET/FETCH takes @Skip rows off the sorted result and returns at most
                // @PageSize rows.
                queryFrom = queryFrom + " ORDER BY row_number() OVER (ORDER BY " + orderBy + ") OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY OPTION (RECOMPILE)";

                var list = connection.Query<DaftarResiView>(queryFrom, parameters).ToList();

                string queryCount = @"select count(*) from (Select dr.*,pp.Nama as NamaPaketProgram from DaftarResi (nolock) dr left join PaketProgram (nolock) pp on dr.KodePaketProgram=pp.Kode) as qry " +
                " Where MemberID=@MemberID";
                value.SetFilter(ref queryCount, ref parameters);
                queryCount += " OPTION (RECOMPILE) ";
                // The count uses the same base query and filter but no paging, so it is the
                // filtered total. It is stored in both total fields below.
                var count = connection.QueryFirst<int>(queryCount, parameters);

                var result = new ApiResponseList<DaftarResiView>();

                result.Records = list;

                result.PageIndex = value?.PageIndex ?? 0;
                result.PageSize = value?.PageSize ?? 0;
                result.TotalRecords = count;
                result.TotalRecordsFiltered = count;

                return result;
            }
        }


        public async Task<int?> UpdateDaftarResiAsync(DaftarResiUpdate value)
        {
            int? result = 0;
            DateTime currentDate = DateTime.UtcNow;
            var item = value.DaftarResi;
            using (IDbConnection connection = GetOpenConnection())
            {
                // The stored row is loaded, and only StatusID, UpdatedBy and UpdatedDate are taken
                // from the input. Every other column keeps its stored value.
                var editedItem = connection.Get<DaftarResi>(item.DaftarResiID);
                editedItem.StatusID = item.StatusID;
                editedItem.UpdatedBy = item.UpdatedBy;
                editedItem.UpdatedDate = currentDate;
                // UpdateAsync returns the number of rows affected, which becomes the result.
                int r = await connection.UpdateAsync(editedItem);

                result = r;
            }
            return result;
        }

        public async Task<int?> DeleteDaftarResiAsync(int id)
        {
            int? result = 0;
            using (IDbConnection connection = GetOpenConnection())
            {
                // The row is loaded first because DeleteAsync takes the entity rather than the id.
                var item = connection.Get<DaftarResi>(id);

                int r = await connection.DeleteAsync(item);

                result = r;
            }
            return result;
        }

        public int AnyData(string nomorResi, int? memberID)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // The result is a count, where 0 means no match. Under SQL's default null
                // comparison, a null memberID matches no row, so the result is 0.
                var result = connection.QueryFirst<int>("select count(1) FROM DaftarResi (nolock) where NomorResi=@nomorResi and MemberID=@memberID", new { nomorResi, memberID }) ;
                return result;
            }
        }

        public int AnyPaketProgram(string kode, int? memberID)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var result = connection.QueryFirst<int>("select count(1) FROM PaketProgram (nolock) where Kode=@kode and MemberID=@memberID", new { kode, memberID });
                return result;
            }
        }

        public async Task<bool> Issued(int paketProgramBeliID, string nomorResi, int paketProgramID, CurrentUser user)
        {
            using (IDbConnection connection= GetOpenConnection())
            {
                // Only rows with uses left qualify. For example, Jumlah 3 with Dipakai 2 matches,
                // but Dipakai 3 does not.
                var query = "select * from DaftarResi (nolock) where NomorResi=@nomorResi and MemberID=@MemberID and Dipakai < Jumlah";
                var daftarResi = connection.QueryFirstOrDefault<DaftarResi>(query, new { nomorResi, MemberId = user.MemberID });
                if (daftarResi != null)
                {
                    // When the row names a package code, the given PaketProgram must carry the
                    // same code, or nothing is changed. An empty code accepts any package.
                    if (!string.IsNullOrEmpty(daftarResi.KodePaketProgram))
                    {
                        var paketProgram = await connection.GetAsync<PaketProgram>(paketProgramID);
                        if (daftarResi.KodePaketProgram!=paketProgram.Kode)
                        {
                            return false;
                        }
                    }

                    daftarResi.StatusID = 1;
                    daftarResi.Dipakai = daftarResi.Dipakai + 1;
                    // The id is appended with a trailing comma. For example, "12," becomes
                    // "12,15,". A null BeliIds concatenates as empty and gives "15,".
                    daftarResi.BeliIds = daftarResi.BeliIds + $"{paketProgramBeliID},";
                    daftarResi.UpdatedBy = user.UserID;
                    daftarResi.UpdatedDate = DateTime.UtcNow;
                    // StatusID, the raised Dipakai, the new BeliIds and the audit fields are
                    // written back in one update.
                    await connection.UpdateAsync(daftarResi);
                    return true;
                }
                return false;
            }
        }
        private string GetOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(order))
            {
                return column + " " + order;
            }
            else
            {
                return null;
            }
        }
    }
}
