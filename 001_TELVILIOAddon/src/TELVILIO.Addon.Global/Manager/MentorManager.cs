/*
 * Provides create, read, list, update and delete operations for Mentor rows through Dapper and its
 * SimpleCRUD extensions, against the database named by the global connection string. Each public
 * method opens its own connection through GetOpenConnection and disposes it before returning, so
 * calls share no connection state. Reads turn Mentor entities into MentorView with an AutoMapper
 * configuration built from MappingProfileAddon on each call. List and mapping queries are limited
 * to the caller's MemberID. The list sorts by a column that GetOrder accepts, and otherwise puts
 * the highest MentorID first.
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
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global.Manager
{
    public class MentorManager
    {
        private readonly string GlobalConnectionString;
        private readonly JadwalUjianManager jadwalUjianManager;

        public MentorManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            jadwalUjianManager = new JadwalUjianManager();
        }

        /// <summary>
        /// Returns a connection that is already open, and the caller owns it, which each method
        /// honours with a using block. SimpleCRUD keeps its dialect in static state, so this call
        /// sets SQL Server syntax for every SimpleCRUD user in the process before any query runs.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var conn = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            conn.Open();
            return conn;
        }

        public async Task<int?> CreateMentorAsync(MentorCreate value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // SimpleCRUD inserts the Mentor carried inside the request and returns the key it
                // reports for the new row.
                var paketId = await connection.InsertAsync(value.Mentor);

                return paketId;
            }
        }

        public async Task<MentorView> GetMentorAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var jadwalUjian = await connection.GetAsync<Mentor>(id);

                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MappingProfileAddon>();
                });
                var mapper = config.CreateMapper();
                var result = mapper.Map<MentorView>(jadwalUjian);

                return result;
            }
        }

        public async Task<ApiResponseList<MentorView>> GetMentorListAsync(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {

                // Both the page and the count are limited to the caller's member, and the id is
                // passed as a parameter rather than written into the SQL text.
                string where = $@"where MemberID=@MemberID";
                var search = new { MemberID = currentUser.MemberID };

                // Example: SortCol "Nama" with SortDir "asc" gives "Nama asc". An empty or
                // rejected pair gives null, and the rows then come in descending MentorID order.
                string order = GetOrder(value.SortCol, value.SortDir);
                if (string.IsNullOrEmpty(order))
                {
                    order = "MentorID Desc";
                }

                var jadwalUjian = await connection.GetListPagedAsync<Mentor>(value.PageIndex, value.PageSize, where, order, search);
                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MappingProfileAddon>();
                });
                var mapper = config.CreateMapper();
                var result = mapper.Map<List<MentorView>>(jadwalUjian.ToList());

                // Counts all of the member's rows, not just this page, so the client can work out
                // how many pages there are. No filter goes beyond MemberID, so the filtered total
                // is the same number.
                string sqlCount = $@"select count(*) FROM Mentor where MemberID=@MemberID";
                var TCount = connection.QueryFirst<int>(sqlCount, search);

                var TCountFiltered = TCount;

                return new ApiResponseList<MentorView>
                {
                    Records = result,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = TCount,
                    TotalRecordsFiltered = TCountFiltered
                };
            }
        }

        /// <summary>
        /// Runs the SP_MentorMapping stored procedure for the member with the IsLastMentor flag and
        /// returns every row it yields, with columns mapped by name onto MentorView. The request's
        /// paging fields are only echoed back and do not limit the rows. A null request reports a
        /// page index and size of 0.
        /// </summary>
        public async Task<ApiResponseList<MentorView>> GetMentorMappingAsync(ApiRequestList value, bool isLastMentor, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                string sqlDaftar = "SP_MentorMapping";

                var searchDaftar = new
                {
                    MemberID = currentUser.MemberID,
                    IsLastMentor = isLastMentor
                };

                var jadwalUjian = connection
                                .Query<MentorView>(sqlDaftar, searchDaftar, commandType: CommandType.StoredProcedure).ToList();

                string sqlCount = $@"select count(*) FROM Mentor where MemberID=@MemberID";
                var searchCount = new { MemberID = currentUser.MemberID };
                var TCount = connection.QueryFirst<int>(sqlCount, searchCount);

                return new ApiResponseList<MentorView>
                {
                    Records = jadwalUjian,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = TCount,
                    TotalRecordsFiltered = TCount
                };
            }
        }

        /// <summary>
        /// Loads the current row and overwrites only Nama, Posisi, UpdatedBy and UpdatedDate, with
        /// the date in UTC. It then writes the whole entity back and returns the affected-row count
        /// from SimpleCRUD.
        /// </summary>
        public async Task<int?> UpdateMentorAsync(int id, MentorUpdate value, int? userId)
        {
            int? result = 0;
            var dateNow = DateTime.UtcNow;

            using (IDbConnection connection = GetOpenConnection())
            {
                var dataTryout = connection.Get<Mentor>(id);

                dataTryout.Nama = value.Nama;
                dataTryout.Posisi = value.Posisi;
                dataTryout.UpdatedBy = userId;
                dataTryout.UpdatedDate = dateNow;

                var resUpdateTryout = await connection.UpdateAsync(dataTryout);
                result = resUpdateTryout;
            }

            return result;
        }

        /// <summary>
        /// Reads the row first, deletes by that entity and returns the affected-row count.
        /// </summary>
        public async Task<int?> DeleteMentorAsync(int id)
        {
            int? result = 0;

            using (IDbConnection connection = GetOpenConnection())
            {
                var dataTryout = connection.Get<Mentor>(id);
                var resDeleteTryout = await connection.DeleteAsync(dataTryout);

                result = resDeleteTryout;
            }

            return result;
        }

        #region private
        /// <summary>
        /// Builds an ordering fragment only when the column holds nothing but letters, digits or
        /// underscores and the direction is asc or desc in any letter case. Anything else returns
        /// null, and callers then use their default. The column text is placed into the query's
        /// ordering as it stands, so this check decides what reaches the SQL.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(order)
                && column.All(ch => char.IsLetterOrDigit(ch) || ch == '_')
                && (string.Equals(order, "asc", StringComparison.OrdinalIgnoreCase) || string.Equals(order, "desc", StringComparison.OrdinalIgnoreCase)))
            {
                return column + " " + order;
            }
            else
                return null;
        }
        #endregion
    }
}
