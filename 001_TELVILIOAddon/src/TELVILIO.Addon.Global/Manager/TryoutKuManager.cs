/*
 * Reads a member's tryout package (TryoutKu) with summary counts, and the passing-grade results
 * for an exam attendance. GetTryoutKu uses this manager's connection string and is limited to the
 * caller's MemberID, while GetPassing goes through QueryHandler with the TELVILIOConnection
 * connection name.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global.Manager
{
    public class TryoutKuManager
    {
        private readonly string GlobalConnectionString;
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly int IntervalShortCache = 2;
        public TryoutKuManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;

            this.cache = MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
        }

        private IDbConnection GetOpenConnection()
        {
            var connection = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Returns null when no row matches both the id and the member; otherwise it fills the
        /// extra fields on the view row.
        /// </summary>
        public async Task<TryoutKuDTO> GetTryoutKu(long tryoutKuId, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                // OPTION (RECOMPILE) makes SQL Server build a fresh plan for each id and member
                // value.
                var query = "select * from VTryoutKu where TryoutKuID=@tryoutKuId and memberId=@MemberID OPTION (RECOMPILE)";
                var data = connection.QueryFirstOrDefault<TryoutKuDTO>(query, new { tryoutKuId, MemberID = currentUser.MemberID });
                if (data != null)
                {
                    // For Jenis 2, ShowRegular becomes true only when the current user created at
                    // least one package row of this tryout with an attendance id above 0.
                    // Otherwise it keeps the value read from the view.
                    if(data.Jenis == 2)
                    {
                        var queryKu = "select * from VTryoutKuPaket where createdBy=@createdBy and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID > 0 OPTION (RECOMPILE)";
                        var absensi = connection.QueryFirstOrDefault<TryoutKuPaketDTO>(queryKu, new { createdBy = currentUser.UserID, TryoutKuID = data.TryoutKuID });
                        if (absensi != null)
                        {
                            data.ShowRegular = true;
                        }
                    }
                    // Three separate counts of the package's videos, tryout details and streaming
                    // sessions; a package with none of a kind gives 0.
                    data.TotalVideo = connection.QuerySingleOrDefault<int>("SELECT COUNT(*) FROM PaketProgramVideo WHERE PaketProgramID = @id",new { id = data.PaketProgramID });
                    data.TotalTryout = connection.QuerySingleOrDefault<int>("SELECT COUNT(*) FROM PaketProgramDetail WHERE PaketProgramID = @id", new { id = data.PaketProgramID });
                    data.TotalPertemuan = connection.QuerySingleOrDefault<int>("SELECT COUNT(*) FROM PaketProgramStreaming WHERE PaketProgramID = @id", new { id = data.PaketProgramID });
                }
                return data;
            }
        }

        /// <summary>
        /// Runs synchronously inside the async method. The result lists each passing target
        /// recorded for the attendance, with university, major, ranking and scores.
        /// </summary>
        public async Task<List<TELVILIO.Manager.Models.JadwalUjianPassingView>> GetPassing(int jadwalUjianAbsensiID)
        {
            var sql = " select jp.Nilai,jp.NilaiPassing,p.NamaUniversitas,pd.Jurusan,jp.Ranking,jp.Total ";
            sql += " from JadwalUjianPassing as jp with(nolock) ";
            sql += " join Passing as p with(nolock) on jp.PassingID=p.PassingID ";
            sql += " join PassingDetail as pd with(nolock) on jp.PassingDetailID=pd.PassingDetailID ";
            sql += " where JadwalUjianAbsensiID = @JadwalUjianAbsensiID";
            return TELVILIO.Common.Handlers.QueryHandler.GetData<TELVILIO.Manager.Models.JadwalUjianPassingView>("TELVILIOConnection", sql, new { JadwalUjianAbsensiID = jadwalUjianAbsensiID });
        }
    }
}
