/*
 * Finishes an exam attempt in bulk. It loads the cached pembahasan and soal from Redis and
 * converts the submitted kantong JSON into kantong records. It then replaces the attempt's nilai
 * rows and marks the attempt done through PostSelesai with Tipe 2. After that, it deletes and
 * reinserts the attempt's kantong rows in the separate kantong database without making the
 * response wait. One variant does the last step with Task.Run; the other enqueues a Hangfire job.
 * The nilai rows are deleted before they are reinserted, so the nilai for one attempt are replaced
 * rather than added to.
 */
using Dapper;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;

public class UjianHelper
{
    private readonly UjianManager ujianManager;
    private readonly TELVILIO.API.Handler.RedisService redisService;
    private readonly JadwalUjianNilaiManager nilaiManager;

    private readonly string kantongConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
    /// <summary>
    /// Convert.ToInt32 turns a missing app setting into 0. Both values are passed on to
    /// MultiInsertKantong.
    /// </summary>
    private readonly int timeOutInsertKantong = Convert.ToInt32(ConfigurationManager.AppSettings["TimeOutInsertKantong"]);
    private readonly int delayMultiInsertKantong = Convert.ToInt32(ConfigurationManager.AppSettings["DelayMultiInsertKantong"]);

    public UjianHelper()
    {
        ujianManager = new UjianManager();
        redisService = new TELVILIO.API.Handler.RedisService();
        nilaiManager = new JadwalUjianNilaiManager();
    }

    public async Task<JadwalUjianAbsensiDTO> PostSelesaiBulk(JadwalUjianAbsensiDTO value, CurrentUser currentUser)
    {
        // The returned DTO is always a fresh, empty instance; callers get nothing from the stored
        // data.
        JadwalUjianAbsensiDTO resp = new JadwalUjianAbsensiDTO();
        if (value == null)
        {
            throw new ApplicationException("Bad Request");
        }
        value.CreatedBy = currentUser.UserID;
        value.UpdatedBy = currentUser.UserID;
        value.MemberID = currentUser.MemberID;

        var ujianDto = await redisService.GetCachePembahasan(value.JadwalUjianID, currentUser.MemberID);

        var soalDto = await redisService.GetSoal(value.JadwalUjianID, currentUser.MemberID);
        // Kantong records are built before the background step so the closure below can reuse
        // them.
        var kantongs = ujianManager.ConvertToKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, value.KantongJson, soalDto, currentUser);

        var rawManager = new RawManager();
        rawManager.DeleteJadwalUjianNilai(value.JadwalUjianID, value.JadwalUjianAbsensiID, currentUser);
        await nilaiManager.InsertFromKantongJson(ujianDto, value.JadwalUjianAbsensiID, value.KantongJson, currentUser);

        value.Tipe = 2;
        ujianManager.PostSelesai(value);

        // The method returns without waiting for this task, so its delete and insert finish after
        // the response and any exception stays inside the task.
        _ = Task.Run(async () =>
        {
            rawManager.DeleteKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, kantongConnectionString, currentUser);
            rawManager.MultiInsertKantong(kantongs, kantongConnectionString, timeOutInsertKantong, delayMultiInsertKantong);
        });

        return resp;
    }

    public async Task<JadwalUjianAbsensiDTO> PostSelesaiBulkHangfire(JadwalUjianAbsensiDTO value, CurrentUser currentUser)
    {
        JadwalUjianAbsensiDTO resp = new JadwalUjianAbsensiDTO();
        if (value == null)
        {
            throw new ApplicationException("Bad Request");
        }
        value.CreatedBy = currentUser.UserID;
        value.UpdatedBy = currentUser.UserID;
        value.MemberID = currentUser.MemberID;

        var ujianDto = await redisService.GetCachePembahasan(value.JadwalUjianID, currentUser.MemberID);
        var soalDto = await redisService.GetSoal(value.JadwalUjianID, currentUser.MemberID);
        // The job below rebuilds kantongs from value and soalDto itself, because a Hangfire job
        // receives only its serialized arguments.
        var kantongs = ujianManager.ConvertToKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, value.KantongJson, soalDto, currentUser);

        var rawManager = new RawManager();
        rawManager.DeleteJadwalUjianNilai(value.JadwalUjianID, value.JadwalUjianAbsensiID, currentUser);
        await nilaiManager.InsertFromKantongJson(ujianDto, value.JadwalUjianAbsensiID, value.KantongJson, currentUser);
        value.Tipe = 2;
        ujianManager.PostSelesai(value);

        // Hangfire job — proses kantongs setelah response langsung return
        int userID = currentUser.UserID ?? 0;
        int memberID = currentUser.MemberID;
        // Hangfire serializes these arguments into its storage, so value and soalDto must
        // round-trip through serialization for the job to see the same data.
        BackgroundJob.Enqueue(() => ProcessKantongOperations(value, soalDto, kantongConnectionString, userID, memberID, timeOutInsertKantong, delayMultiInsertKantong));

        return resp;
    }

    // Method static untuk Hangfire job
    public static void ProcessKantongOperations(JadwalUjianAbsensiDTO value, List<SoalDTO> soalDto, string connectionString, int userId, int memberId, int timeOutInsertKantong, int delayMultiInsertKantong)
    {
        // Runs outside the request, so it creates its own managers and builds a CurrentUser from
        // the passed IDs before deleting and reinserting the kantong rows.
        var rawManager = new RawManager();
        var ujianManager = new UjianManager();
        CurrentUser currentUser = new CurrentUser { UserID = userId, MemberID = memberId };
        var kantongs = ujianManager.ConvertToKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, value.KantongJson, soalDto, currentUser);

        rawManager.DeleteKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, connectionString, currentUser);
        rawManager.MultiInsertKantong(kantongs, connectionString, timeOutInsertKantong, delayMultiInsertKantong);
    }
}
