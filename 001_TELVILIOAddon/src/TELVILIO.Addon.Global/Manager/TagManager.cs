/*
 * Manages a member's Tag rows: create, read, list, update and delete, plus a hierarchy view from
 * the SP_TagMapping stored procedure. Each public method opens and disposes its own connection
 * through GetOpenConnection. Reads turn Tag entities into TagView with an AutoMapper configuration
 * built from MappingProfileAddon on each call. Single and list reads add the parent tag's nama.
 * The single read also fills in the parent's mapping text and, through the JadwalUjianManager
 * field, a JadwalUjian name. Lists are limited to the caller's MemberID and are ordered by a
 * column that GetOrder accepts, or by highest TagID first.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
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
    public class TagManager
    {
        private readonly string GlobalConnectionString;
        private readonly JadwalUjianManager jadwalUjianManager;

        public TagManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            jadwalUjianManager = new JadwalUjianManager();
        }

        /// <summary>
        /// Returns an open connection that the caller must dispose. SimpleCRUD's dialect is static,
        /// so setting it here affects every SimpleCRUD user in the process.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var conn = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            conn.Open();
            return conn;
        }

        public async Task<int?> CreateTagAsync(TagCreate value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // Returns the key SimpleCRUD reports for the Tag taken from the request.
                return await connection.InsertAsync(value.Tag);
            }
        }

        public async Task<TagView> GetTagAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var dataTag = await connection.GetAsync<Tag>(id);

                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MappingProfileAddon>();
                });
                var mapper = config.CreateMapper();
                var result = mapper.Map<TagView>(dataTag);

                // Parent details are gathered only for tags that have a parent. A tag without one
                // comes back with just its own mapped fields, and JadwalUjianNama stays unset as
                // well.
                if (result.ParentTagID is not null)
                {
                    string sqlTag = $@"SP_TagMapping";
                    // Asks SP_TagMapping for the parent's mapping within the tag's own member,
                    // passing the parent id as ChildMappingID and IsLastTag as false. Only the
                    // first returned row is used, and if no row comes back, ParentTagMapping stays
                    // null.
                    var searchTag = new
                    {
                        MemberID = result.MemberID,
                        ChildMappingID = result.ParentTagID,
                        IsLastTag = false
                    };
                    var tagDetail = connection.Query<TagView>(sqlTag, searchTag, commandType: CommandType.StoredProcedure).FirstOrDefault();

                    // QueryFirst expects the parent row to exist and throws when the select
                    // returns no row.
                    result.ParentTagNama = connection.QueryFirst<string>($@"select nama FROM Tag where TagID=@ParentTagID", new { ParentTagID = result.ParentTagID });
                    result.ParentTagMapping = tagDetail?.Mapping;

                    // A missing JadwalUjianID is sent as 0. The name is copied only when a
                    // JadwalUjian is found for that id and member.
                    var jadwalUjian = jadwalUjianManager.GetById(result.JadwalUjianID ?? 0, result.MemberID);
                    if (jadwalUjian is not null)
                    {
                        result.JadwalUjianNama = jadwalUjian.NamaPaket;
                    }
                }


                return result;
            }
        }

        public async Task<ApiResponseList<TagView>> GetTagListAsync(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {

                string where = $@"where MemberID=@MemberID";
                var search = new { MemberID = currentUser.MemberID };

                // Example: SortCol "Kode-1" fails the character check because of the hyphen, so
                // GetOrder returns null and the list falls back to "TagID Desc".
                string order = GetOrder(value.SortCol, value.SortDir);
                if (string.IsNullOrEmpty(order))
                {
                    order = "TagID Desc";
                }

                var dataTagList = await connection.GetListPagedAsync<Tag>(value.PageIndex, value.PageSize, where, order, search);
                var config = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MappingProfileAddon>();
                });
                var mapper = config.CreateMapper();
                var result = mapper.Map<List<TagView>>(dataTagList.ToList());

                // The total covers all of the member's tags, not just the page. The filtered total
                // repeats it because no filter goes beyond MemberID.
                string sqlCount = $@"select count(*) FROM Tag where MemberID=@MemberID";
                var TCount = connection.QueryFirst<int>(sqlCount, search);

                var TCountFiltered = TCount;

                // Fills ParentTagNama with one extra query per row that has a parent. For example,
                // a page of 10 rows where 4 have parents costs 4 more round trips on the same open
                // connection.
                foreach (var item in result)
                {
                    if (item.ParentTagID is not null)
                    {
                        item.ParentTagNama = connection.QueryFirst<string>($@"select nama FROM Tag where TagID=@ParentTagID", new { ParentTagID = item.ParentTagID });
                    }
                }

                return new ApiResponseList<TagView>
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
        /// Returns every row that SP_TagMapping yields for the member and IsLastTag flag, mapped by
        /// column name onto TagView. The paging values are only echoed back and do not limit the
        /// rows. The totals count all of the member's Tag rows.
        /// </summary>
        public async Task<ApiResponseList<TagView>> GetTagMappingAsync(ApiRequestList value, bool isLastTag, CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                string sqlDaftar = "SP_TagMapping";

                var searchDaftar = new
                {
                    MemberID = currentUser.MemberID,
                    IsLastTag = isLastTag
                };

                var TagList = connection
                                .Query<TagView>(sqlDaftar, searchDaftar, commandType: CommandType.StoredProcedure).ToList();

                string sqlCount = $@"select count(*) FROM Tag where MemberID=@MemberID";
                var searchCount = new { MemberID = currentUser.MemberID };
                var TCount = connection.QueryFirst<int>(sqlCount, searchCount);

                return new ApiResponseList<TagView>
                {
                    Records = TagList,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = TCount,
                    TotalRecordsFiltered = TCount
                };
            }
        }


        /// <summary>
        /// Overwrites Kode, Nama, ParentTagID, IsLastTag and JadwalUjianID from the request's Tag,
        /// so a null ParentTagID or JadwalUjianID in the request clears the stored value. UpdatedBy
        /// and a UTC UpdatedDate are set here, and the affected-row count is returned.
        /// </summary>
        public async Task<int?> UpdateTagAsync(int id, TagUpdate value, int? userId)
        {
            int? result = 0;
            var dateNow = DateTime.UtcNow;

            using (IDbConnection connection = GetOpenConnection())
            {
                var dataTryout = connection.Get<Tag>(id);

                dataTryout.Kode = value.Tag.Kode;
                dataTryout.Nama = value.Tag.Nama;
                dataTryout.ParentTagID = value.Tag.ParentTagID;
                dataTryout.IsLastTag = value.Tag.IsLastTag;
                dataTryout.JadwalUjianID = value.Tag.JadwalUjianID;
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
        public async Task<int?> DeleteTagAsync(int id)
        {
            int? result = 0;

            using (IDbConnection connection = GetOpenConnection())
            {
                var dataTryout = connection.Get<Tag>(id);
                var resDeleteTryout = await connection.DeleteAsync(dataTryout);

                result = resDeleteTryout;
            }

            return result;
        }

        #region private
        /// <summary>
        /// Accepts a column made only of letters, digits and underscores with a direction of asc or
        /// desc in any letter case, and returns them joined by a space. Anything else returns null,
        /// so the caller's default order applies.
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
