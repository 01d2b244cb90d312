/*
 * Runs raw SQL and stored procedures against the exam database through Dapper, with one Entity
 * Framework call. Most work is on the Kantong answer table: reading, inserting or upserting,
 * counting and deleting answers. Other methods trigger score generation, build a ranking and page
 * through fraud candidates. Methods that take their own connection string or a named connection
 * ignore the instance's connectionString. Only DeleteJadwalUjianNilai uses the Entity Framework
 * context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Enums;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using AutoMapper;
using TELVILIO.Manager.Models;

namespace TELVILIO.Manager
{
    public class RawManager
    {
        #region Variables

        /// <summary>
        /// Used only by DeleteJadwalUjianNilai; the constructors always create it, even when a
        /// separate connection string is supplied.
        /// </summary>
        private readonly Database.TELVILIOEntities context;
        /// <summary>
        /// Default target for every Dapper query that is not given its own connection string or
        /// named connection.
        /// </summary>
        private readonly string connectionString;
        #endregion


        #region Constructors

        /// <summary>
        /// No paramater intialization
        /// </summary>

        public RawManager()
        {
            context = new TELVILIOEntities();
            // Takes the connection string from the Entity Framework context, so plain Dapper
            // queries hit the same database as the context.
            connectionString = context.Database.Connection.ConnectionString;
        }

        /// <summary>
        /// Intialization with another connection (e.g. TELVILIOKantongConn)
        /// </summary>
        public RawManager(string connectionString)
        {
            context = new TELVILIOEntities();
            // The context still uses its default connection, so DeleteJadwalUjianNilai keeps
            // targeting that database while the Dapper methods use the given string.
            this.connectionString = connectionString;
        }
        #endregion

        public void SpGenerateNilai(long jadwalUjianID, int jadwalUjianAbsensiId, int userID, int memberID)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                // The procedure arguments are positional, so their order here must match the
                // procedure's parameter order; the command is cut off after 5 seconds.
                sqlCon.Execute("exec dbo.SpGenerateNilai @JadwalUjianID,@UserID,@MemberID,@jadwalUjianAbsensiId", new
                {
                    JadwalUjianID = jadwalUjianID,
                    UserID = userID,
                    MemberID = memberID,
                    jadwalUjianAbsensiId = jadwalUjianAbsensiId
                }, commandType: CommandType.Text, commandTimeout: 5);
            }
        }

        public void SpGenerateNilaiCentral(long jadwalUjianID)
        {
            // Goes through the named connection "TELVILIOConnection" rather than this instance's
            // connection string, so the constructor choice has no effect here.
            QueryHandler.RunSQL("TELVILIOConnection"
                , "EXEC dbo.SpGenerateNilaiCentral @JadwalUjianID"
                , new { JadwalUjianID = jadwalUjianID }
                , 60);
        }

        public List<ViewRanking> GetRanking(int? paketID, int memberID)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                // Rank counter; it starts at 1 and increments once per row, so tied scores still
                // get distinct ranks.
                int count = 1;
                var param = new { memberID = memberID, paketID = paketID };
                // A null paketID is sent as SQL NULL, and an equality test against NULL matches no
                // row, so the result is then empty.
                List<ViewRanking> result = sqlCon.Query<ViewRanking>("select * from ViewRanking where memberID=@memberID and paketID=@paketID", param).AsList();
                // Highest score first, with ties broken by the lower attendance ID; for example,
                // scores 90 (ID 7), 90 (ID 5) and 80 (ID 9) become ranks 1 for ID 5, 2 for ID 7
                // and 3 for ID 9.
                result = result.OrderByDescending(x => x.Skor).ThenBy(x => x.JadwalUjianAbsensiID).ToList();
                foreach (var r in result)
                {
                    r.Ranking = count++;
                }
                return result;
            }
        }

        public void SpGeneratePsikotestPsd(long jadwalUjianID, CurrentUser currentUser)
        {
            // Rejects every caller whose MemberID is not 35 before any database work is done.
            if (currentUser.MemberID != 35)
            {
                throw new ApiException("Hanya untuk member psd");
            }
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                // Passes the user from currentUser, so the procedure runs on behalf of the caller;
                // it has the same 5-second timeout as SpGenerateNilai.
                sqlCon.Execute("exec dbo.[SPGeneratePsikotestPsd] @JadwalUjianID,@UserID", new
                {
                    JadwalUjianID = jadwalUjianID,
                    UserID = currentUser.UserID
                }, commandType: CommandType.Text, commandTimeout: 5);
            }
        }

        public List<JawabanSoalDTO> GetKantong(int? createdBy, int? jadwalUjianID, int? jadwalUJianAbsensiID)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                var param = new { createdBy = createdBy, jadwalUjianID = jadwalUjianID, jadwalUJianAbsensiID = jadwalUJianAbsensiID };
                // Reads with NOLOCK, so uncommitted answers can appear; a null createdBy or
                // jadwalUjianID matches no rows.
                string query = " select k.SoalID,k.Jawaban,k.JawabanEsai,k.Nilai, k.CreatedDate, k.UpdatedDate, k.Durasi  from Kantong (nolock) as k  where k.CreatedBy=@createdBy and k.JadwalUjianID=@jadwalUjianID";
                // Without an attendance ID, answers from every attendance of that user in the
                // schedule are returned together.
                if (jadwalUJianAbsensiID.HasValue)
                {
                    query += " and k.JadwalUjianAbsensiID = @jadwalUJianAbsensiID";
                }
                List<JawabanSoalDTO> x = sqlCon.Query<JawabanSoalDTO>(query, param).AsList();
                return x;
            }
        }

        /// <summary>
        /// Runs the same query as GetKantong, but against an explicitly supplied answer-store
        /// connection string instead of the instance's connection.
        /// </summary>
        public List<JawabanSoalDTO> GetKantongBaru(int? createdBy, int? jadwalUjianID, int? jadwalUJianAbsensiID, string telvilioKantongConn)
        {
            using (SqlConnection sqlCon = new SqlConnection(telvilioKantongConn))
            {
                var param = new { createdBy = createdBy, jadwalUjianID = jadwalUjianID, jadwalUJianAbsensiID = jadwalUJianAbsensiID };
                string query = " select k.SoalID,k.Jawaban,k.JawabanEsai,k.Nilai, k.CreatedDate, k.UpdatedDate, k.Durasi  from Kantong (nolock) as k  where k.CreatedBy=@createdBy and k.JadwalUjianID=@jadwalUjianID";
                if (jadwalUJianAbsensiID.HasValue)
                {
                    query += " and k.JadwalUjianAbsensiID = @jadwalUJianAbsensiID";
                }
                List<JawabanSoalDTO> x = sqlCon.Query<JawabanSoalDTO>(query, param).AsList();
                return x;
            }
        }

        public void InsertKantong(KantongDTO value, int? commandTimeout, string connectionString)
        {
            // One timestamp serves as CreatedDate on insert or as UpdatedDate if the row already
            // exists.
            var createdDate = DateTime.UtcNow;
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                try
                {
                    string query = @"
                    INSERT INTO [kantong] (Jawaban, JawabanEsai, Nilai, Skor, Durasi, CreatedBy, SoalID, JadwalUjianID, JadwalUjianAbsensiID, CreatedDate, MemberID)
                    VALUES (@Jawaban, @JawabanEsai, @Nilai, @Skor, @Durasi, @CreatedBy, @SoalID, @JadwalUjianID, @JadwalUjianAbsensiID,@CreatedDate, @MemberID)";
                    sqlCon.Execute(query, new
                    {
                        value.Jawaban,
                        value.JawabanEsai,
                        value.Nilai,
                        value.Skor,
                        value.Durasi,
                        value.CreatedBy,
                        value.SoalID,
                        value.JadwalUjianID,
                        value.JadwalUJianAbsensiID,
                        CreatedDate = createdDate,
                        value.MemberID
                    }, commandType: CommandType.Text, commandTimeout: commandTimeout);
                }
                catch (SqlException ex)
                {
                    // SQL Server error numbers 2627 and 2601 are unique-constraint and
                    // unique-index violations, so a duplicate answer turns into an update of the
                    // existing row. Any other SqlException becomes a generic ApiException, and
                    // non-SQL exceptions propagate unchanged.
                    if (ex.Number == 2627 || ex.Number == 2601)
                    {
                        // Matches the existing row on user, question, schedule and attendance.
                        // MemberID is passed but is not part of the WHERE clause.
                        string query = @"
                        UPDATE [kantong]
                        SET Jawaban = @Jawaban,
                            JawabanEsai = @JawabanEsai,
                            Nilai = @Nilai,
                            Skor = @Skor,
                            Durasi = @Durasi,
                            UpdatedBy = @UpdatedBy,
                            UpdatedDate = @UpdatedDate
                        WHERE CreatedBy = @CreatedBy
                        AND SoalID = @SoalID
                        AND JadwalUjianID = @JadwalUjianID
                        AND JadwalUjianAbsensiID = @JadwalUjianAbsensiID";
                        sqlCon.Execute(query, new
                        {
                            value.Jawaban,
                            value.JawabanEsai,
                            value.Nilai,
                            value.Skor,
                            value.Durasi,
                            value.CreatedBy,
                            value.UpdatedBy,
                            value.SoalID,
                            value.JadwalUjianID,
                            value.JadwalUJianAbsensiID,
                            UpdatedDate = createdDate,
                            value.MemberID
                        }, commandType: CommandType.Text, commandTimeout: commandTimeout);
                    }
                    else
                    {
                        throw new ApiException("Gagal simpan jawaban.");
                    }
                }
            }
        }

        public int DeleteKantong(int jadwalUjianID, int jadwalUjianAbsensiId, string connectionString, CurrentUser currentUser)
        {
            // Uses the caller's connection string; the method returns the number of rows deleted
            // for that user, member and attendance.
            using (SqlConnection x = new SqlConnection(connectionString))
            {
                string deleteQuery = "delete from kantong where JadwalUjianID=@JadwalUjianID and CreatedBy=@CreatedBy and MemberID=@MemberID and JadwalUjianAbsensiID=@JadwalUjianAbsensiID ";
                return x.Execute(deleteQuery, new { JadwalUjianID = jadwalUjianID, CreatedBy = currentUser.UserID, MemberID = currentUser.MemberID, JadwalUjianAbsensiID = jadwalUjianAbsensiId }, commandType: CommandType.Text);
            }
        }

        /// <summary>
        /// Deletes from both named connections in order and returns 1 whatever number of rows was
        /// removed.
        /// </summary>
        public int DeleteKantong(int jadwalUjianID, int userId, int memberId)
        {
            string deleteQuery = "delete from kantong where MemberID=@MemberID and CreatedBy=@CreatedBy and JadwalUjianID=@JadwalUjianID";
            var param = new { JadwalUjianID = jadwalUjianID, CreatedBy = userId, MemberID = memberId };
            QueryHandler.RunSQL("TELVILIOConnection", deleteQuery, param);
            QueryHandler.RunSQL("TELVILIOKantongConn", deleteQuery, param);
            return 1;
        }

        /// <summary>
        /// Removes every user's answers for the member and schedule on both connections, because it
        /// has no CreatedBy filter; it also returns a constant 1.
        /// </summary>
        public int DeleteKantong(int jadwalUjianID, int memberId)
        {
            string deleteQuery = "delete from kantong where MemberID=@MemberID and JadwalUjianID=@JadwalUjianID";
            var param = new { JadwalUjianID = jadwalUjianID, MemberID = memberId };
            QueryHandler.RunSQL("TELVILIOConnection", deleteQuery, param);
            QueryHandler.RunSQL("TELVILIOKantongConn", deleteQuery, param);
            return 1;
        }

        public int DeleteJadwalUjianNilai(int jadwalUjianID, int jadwalUjianAbsensiId, CurrentUser currentUser)
        {
            SqlParameter[] prm = { new SqlParameter("@CreatedBy", currentUser.UserID), new SqlParameter("@JadwalUjianAbsensiID", jadwalUjianAbsensiId), new SqlParameter("@MemberID", currentUser.MemberID) };
            string query = "delete from JadwalUjianNilai where CreatedBy=@CreatedBy and MemberID=@MemberID and JadwalUjianAbsensiID=@JadwalUjianAbsensiID ";
            // ExecuteSqlCommand runs immediately outside SaveChanges and returns the affected row
            // count.
            return context.Database.ExecuteSqlCommand(query, prm);
        }

        public void MultiInsertKantong(List<KantongDTO> list, string connectionString, int? commandTiemout, int? commandDelay)
        {
            // A single connection serves the whole batch, and all rows share one CreatedDate.
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                DateTime createdDate = DateTime.UtcNow;
                foreach (KantongDTO value in list)
                {
                    try
                    {
                        // Replaces a null essay answer with an empty string, which also changes
                        // the caller's DTO.
                        if (string.IsNullOrEmpty(value.JawabanEsai))
                        {
                            value.JawabanEsai = string.Empty;
                        }
                        string query = @"
                            INSERT INTO [kantong] (Jawaban, JawabanEsai, Nilai, Skor, Durasi, CreatedBy, SoalID, JadwalUjianID, JadwalUjianAbsensiID, CreatedDate, MemberID)
                            VALUES (@Jawaban, @JawabanEsai, @Nilai, @Skor, @Durasi, @CreatedBy, @SoalID, @JadwalUjianID, @JadwalUjianAbsensiID,@CreatedDate, @MemberID)";
                        // Plain insert with no duplicate handling: a duplicate fails, is logged,
                        // and the loop moves on to the next row.
                        sqlCon.Execute(query, new
                        {
                            value.Jawaban,
                            value.JawabanEsai,
                            value.Nilai,
                            value.Skor,
                            value.Durasi,
                            value.CreatedBy,
                            value.SoalID,
                            value.JadwalUjianID,
                            value.JadwalUJianAbsensiID,
                            CreatedDate = createdDate,
                            value.MemberID
                        }, commandType: CommandType.Text, commandTimeout: commandTiemout);
                        // Blocks the thread for the given milliseconds after each successful
                        // insert; a failed insert skips the delay.
                        if (commandDelay.HasValue && commandDelay > 0)
                        {
                            Task.Delay(commandDelay.GetValueOrDefault()).Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHandler.Error("MultiInsertKantong : " + ex.Message);
                    }
                }
            }
        }

        public int GetCountKantong(int jadwalUjianID, int jadwalUjianAbsensiId, string connectionString, CurrentUser currentUser)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                var param = new { jadwalUjianID = jadwalUjianID, createdBy = currentUser.UserID, jadwalUjianAbsensiID = jadwalUjianAbsensiId, MemberId = currentUser.MemberID };
                string query = "select count(1) as jml from Kantong (nolock) where JadwalUjianID=@jadwalUjianID and CreatedBy=@createdBy and MemberID=@memberID and JadwalUjianAbsensiID=@jadwalUjianAbsensiID ";
                // COUNT always returns exactly one row, so QueryFirst does not throw on an empty
                // match.
                int qry = sqlCon.QueryFirst<int>(query, param);
                return qry;
            }
        }

        public void MultiDeleteKantong(List<KantongDTO> list, string connectionString, int? commandTiemout, int? commandDelay)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                foreach (KantongDTO value in list)
                {
                    try
                    {
                        // Matches rows on user, member, attendance and question; JadwalUjianID is
                        // passed, but the SQL does not use it.
                        string query = "delete from Kantong where CreatedBy=@CreatedBy and MemberID=@MemberID and JadwalUjianAbsensiID=@JadwalUjianAbsensiID and SoalId=@SoalID ";
                        sqlCon.Execute(query, new
                        {
                            value.CreatedBy,
                            value.SoalID,
                            value.JadwalUjianID,
                            value.JadwalUJianAbsensiID,
                            value.MemberID
                        }, commandType: CommandType.Text, commandTimeout: commandTiemout);
                        if (commandDelay.HasValue && commandDelay > 0)
                        {
                            Task.Delay(commandDelay.GetValueOrDefault()).Wait();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public int OpenFraud(int jadwalUjianID, CurrentUser currentUser)
        {
            // Clears the fraud flag on all flagged attendances of the member in that schedule, and
            // stamps the caller as the updater.
            var query = "update JadwalUjianAbsensi set IsFraud=0,UpdatedBy=@UserId,UpdatedDate=GETUTCDATE() where MemberID=@MemberID and JadwalUjianID=@JadwalUjianID and IsFraud=1";
            return QueryHandler.RunSQL("TELVILIOConnection", query, new { JadwalUjianID = jadwalUjianID, MemberID = currentUser.MemberID, UserId = currentUser.UserID });
        }

        public void SpGenerateNilaiV2(long jadwalUjianID, int? jadwalUjianAbsensiId)
        {
            QueryHandler.RunSQL("TELVILIOConnection"
                , "EXEC dbo.SpGenerateNilaiV2 @JadwalUjianID, @JadwalUjianAbsensiID"
                , new { JadwalUjianID = jadwalUjianID, JadwalUjianAbsensiID = jadwalUjianAbsensiId }
                , 60);
        }

        public List<KantongDTO> GetAllJawabanSoalV2(int jadwalUjianID, int memberID, int? jadwalUjianAbsensiID, int? createdBy)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                // A null createdBy matches no rows, so callers must supply it even though the
                // parameter is nullable.
                string query = " select k.KantongID,k.JadwalUjianID,k.SoalID,k.Jawaban,k.JawabanEsai,k.Nilai,k.Skor,k.Durasi,k.JadwalUJianAbsensiID from Kantong (nolock) as k where k.JadwalUjianID=@jadwalUjianID and k.MemberID=@memberID and k.CreatedBy=@createdBy";
                if (jadwalUjianAbsensiID.HasValue)
                {
                    query += " and k.JadwalUjianAbsensiID = @jadwalUjianAbsensiID";
                }
                // Newest answers come first because the order is by descending KantongID.
                return sqlCon.Query<KantongDTO>(query + " order by k.KantongID desc", new { jadwalUjianID, memberID, jadwalUjianAbsensiID, createdBy }).AsList();
            }
        }

        public ApiResponseList<SuspectKecuranganDTO> GetKandidatKecurangan(ApiRequestList request, int memberID)
        {
            using (SqlConnection sqlCon = new SqlConnection(connectionString))
            {
                var param = new DynamicParameters();
                param.Add("MemberID", memberID);
                // The FROM/WHERE fragment is shared by the count and the page queries, so both see
                // the same filter. Candidates are attendances that are flagged or have a positive
                // TotalFraud; the left joins keep rows that have no package, student or user.
                string query = " from JadwalUjianAbsensi ja (nolock) join JadwalUjian j (nolock) on j.JadwalUjianID=ja.JadwalUjianID left join Paket p (nolock) on p.PaketID=j.PaketID left join Siswa s (nolock) on s.SiswaID=ja.SiswaID left join [User] u (nolock) on u.UserID=s.UserID where ja.MemberID=@MemberID and (ja.IsFraud=1 or ja.TotalFraud > 0)";
                if (!string.IsNullOrEmpty(request?.Keyword))
                {
                    query += " and (s.Nama like @Keyword or u.Username like @Keyword or p.Nama like @Keyword)";
                    // Wraps the keyword for a contains match, so "ali" matches "Ali" inside a
                    // student name, a username or a package name.
                    param.Add("Keyword", "%" + request.Keyword + "%");
                }
                // The count runs before paging parameters are added, so total reflects the keyword
                // filter but not the page.
                int total = sqlCon.ExecuteScalar<int>("select count(1)" + query, param);
                param.Add("Skip", request?.Skip ?? 0);
                // Falls back to 10 rows when the request is null or PageSize is not positive; with
                // Skip 20 and size 10, rows 21 to 30 of the ordering are returned.
                param.Add("PageSize", request != null && request.PageSize > 0 ? request.PageSize : 10);
                var records = sqlCon.Query<SuspectKecuranganDTO>("select ja.JadwalUjianAbsensiID,ja.JadwalUjianID,ja.SiswaID,s.Nama as SiswaNama,u.Username,p.Nama as PaketNama,ja.StartUjian,ja.EndUjian,ja.TotalFraud,ja.IsFraud"
                    + query + " order by ja.TotalFraud desc, ja.JadwalUjianAbsensiID desc OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY", param).AsList();
                // TotalRecords and TotalRecordsFiltered both hold the filtered count. PageSize
                // echoes the request's value, or 0, rather than the fallback of 10 actually used.
                return new ApiResponseList<SuspectKecuranganDTO>
                {
                    Records = records,
                    PageIndex = request?.PageIndex ?? 0,
                    PageSize = request?.PageSize ?? 0,
                    TotalRecords = total,
                    TotalRecordsFiltered = total
                };
            }
        }
    }
}
