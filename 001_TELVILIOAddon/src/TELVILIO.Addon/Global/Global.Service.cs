/*
 * Works against the "GLOBAL" connection with Dapper to look up a registrant, reset or retry exam
 * attempts through the jadwalUjian managers, keep TryoutKu entries and their passing choices, and
 * build a purchase DTO. Each method opens its own connection inside a using block and disposes it
 * before returning. Writes that create, update or delete a TryoutKu remove the
 * "tryoutku#{SiswaID}" cache entry for that student, so a later read has to rebuild it. The reset
 * methods return true when at least one ResetNilai call reports success.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        //Get pendaftar
        public Model.Pendaftar GetPendaftar(TELVILIO.Common.Models.CurrentUser currentUser)
        {
            // A null user returns null before any connection is opened.
            if (currentUser == null)
                return null;
            else
            {
                using (IDbConnection connection = GetOpenConnection("GLOBAL"))
                {
                    // A row matches only when MemberID, Email (compared with UserName) and
                    // StatusID 2 all agree; with no match QueryFirstOrDefault gives null. The
                    // nolock hint reads without taking shared locks.
                    var pendaftar = connection.QueryFirstOrDefault<Pendaftar>("select * from pendaftar (nolock) where MemberId=@MemberID and Email=@UserName and StatusID=@StatusID", new { MemberID = currentUser.MemberID, UserName = currentUser.UserName, StatusID = 2 });
                    return pendaftar;
                }
            }
        }

        public async Task<bool> ResetPengerjaan(int paketProgramBeliID, int memberID)
        {
            bool ret = false;
            var paketProgramDetail = new List<PaketProgramDetail>();
            var paketPrgmBeli = new PaketProgramBeli();

            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                // The detail query is filtered by the PaketProgramID of the purchase read here, so
                // the two queries must run in this order.
                paketPrgmBeli = connection.GetList<PaketProgramBeli>("where PaketProgramBeliID=@PaketProgramBeliID", new { PaketProgramBeliID = paketProgramBeliID }).FirstOrDefault();
                paketProgramDetail = connection.GetList<PaketProgramDetail>("where PaketProgramID=@PaketProgramID", new { paketPrgmBeli.PaketProgramID }).ToList();
            }

            if (paketProgramDetail.Any())
            {
                foreach(var paket in paketProgramDetail)
                {
                    var jadwalUjian = jadwalUjianManager.GetById(paket.JadwalUjianID, memberID);
                    // Attendance is looked up by schedule, the purchase's CreatedBy and the
                    // member; schedules with no attendance row are skipped.
                    var absensi = jadwalUjianAbsensiManager.Get(paket.JadwalUjianID, paketPrgmBeli.CreatedBy, memberID);
                    if (absensi != null)
                    {
                        // ret only ever moves from false to true, so with three details where only
                        // the second reset succeeds the method still returns true.
                        var hasil = jadwalUjianNilaiManager.ResetNilai(absensi.JadwalUjianAbsensiID, true);
                        if (hasil)
                        {
                            ret = true;
                        }
                    }
                    
                }
            }

            return ret;
        }

        /// <summary>
        /// Resets a single schedule for the student who owns the purchase, found through the
        /// purchase's SiswaID rather than its creator.
        /// </summary>
        public async Task<bool> ResetPengerjaan(int jadwalUjianID, int paketProgramBeliID, int memberID, bool deleteKantong = true)
        {
            bool ret = false;
            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                var paketProgramBeli = connection.GetList<PaketProgramBeli>("where PaketProgramBeliID=@paketProgramBeliID", new { paketProgramBeliID }).FirstOrDefault();

                var absensi = jadwalUjianAbsensiManager.GetBySiswa(jadwalUjianID, paketProgramBeli.SiswaID, memberID);
                if (absensi != null)
                {
                    // deleteKantong is passed straight to ResetNilai and defaults to true when
                    // callers omit it.
                    var res = jadwalUjianNilaiManager.ResetNilai(absensi.JadwalUjianAbsensiID, deleteKantong);
                    if (res)
                    {
                        ret = true;
                    }

                    // The temporary result rows are deleted whenever attendance exists, even if
                    // ResetNilai returned false; the return value reflects only ResetNilai.
                    await connection.ExecuteAsync("DELETE FROM TempTryoutKuHasilPaket WHERE SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absensi.SiswaID, JadwalUjianID = absensi.JadwalUjianID });

                    // This delete also filters on the attendance's MemberID, unlike the
                    // TempTryoutKuHasilPaket delete above.
                    await connection.ExecuteAsync("DELETE FROM TempNilaiUjianUTBK WHERE MemberID=@MemberID and SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absensi.SiswaID, JadwalUjianID = absensi.JadwalUjianID, absensi.MemberID });
                }
            }

            return ret;
        }

        public async Task<bool> ResetPengerjaanByAbsenId(int id, int userId, int memberID)
        {
            bool result = false;

            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                // id is a JadwalUjianAbsensiID, and the lookup is limited to the given member; an
                // unknown id leaves the result false.
                var absensi = jadwalUjianAbsensiManager.GetById(id, memberID);
                if (absensi != null)
                {
                    var res = jadwalUjianNilaiManager.ResetNilai(absensi.JadwalUjianAbsensiID, true);
                    if (res)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        public async Task<bool> RetryPengerjaan(int id, int userId, int memberID)
        {
            bool result = false;

            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                var absensi = jadwalUjianAbsensiManager.GetById(id, memberID);
                if (absensi != null)
                {
                    // Retry is reached only after the attendance is confirmed for this member, and
                    // its own result becomes the return value.
                    result = jadwalUjianAbsensiManager.Retry(id, userId);
                }
            }

            return result;
        }
        public async Task CreateUpdateTryoutKu(PaketProgramBeli value, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            var utcNow = DateTimeExtension.GetUTC();
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {

                // Finds the existing entry for this student and package program, which decides
                // between insert and update below.
                var tryoutku = cn.GetList<TryoutKu>(new
                {
                    SiswaID = value.SiswaID,
                    PaketProgramID = value.PaketProgramID,
                }).FirstOrDefault();

                if (tryoutku == null)
                {
                    var paket = cn.Get<PaketProgram>(value.PaketProgramID);

                    // A new entry takes Tipe from the package program and starts with StatusID 3,
                    // stamped with the current user's member and user IDs.
                    var tryout = new TryoutKu()
                    {
                        PaketProgramBeliID = value.PaketProgramBeliID,
                        PaketProgramID = value.PaketProgramID,
                        SiswaID = value.SiswaID,
                        Harga = value.Harga,
                        Jenis = value.Jenis,
                        Tipe = paket.Tipe,
                        MemberID = currentUser.MemberID,
                        StatusID = 3,

                        CreatedBy = currentUser.UserID,
                        CreatedDate = utcNow
                    };

                    await cn.InsertAsync(tryout);
                }
                else
                {
                    // Jenis may stay equal or rise but never drop: existing 2 with new 1 throws,
                    // existing 1 with new 2 becomes 2.
                    if (tryoutku.Jenis > value.Jenis)
                        throw new Exception("Tidak boleh turun level paket.");
                    else
                        tryoutku.Jenis = value.Jenis;

                    // Prices accumulate rather than replace, so an existing 100000 plus a new
                    // 50000 is stored as 150000.
                    tryoutku.Harga = value.Harga + tryoutku.Harga;

                    tryoutku.UpdatedBy = currentUser.UserID;
                    tryoutku.UpdatedDate = utcNow;

                    await cn.UpdateAsync(tryoutku);
                }

                // Runs after both the insert and the update branch so the student's cached
                // TryoutKu list is rebuilt on its next read.
                cache.Remove($"tryoutku#{value.SiswaID}");
            }
        }

        //CreateTryoutKuPassing
        public async Task CreateTryoutKuPassing(TryoutKuPassingDTO value, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            var utcNow = DateTimeExtension.GetUTC();
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // These assignments change the caller's DTO as well; the inserted entity gets the
                // same values separately.
                value.CreatedBy = currentUser.UserID;
                value.CreatedDate = utcNow;

                var tryoutkuPassing = new TryoutKuPassing()
                {
                    PassingID = value.PassingID,
                    PassingDetailID = value.PassingDetailID,
                    PaketProgramDetailID = value.PaketProgramDetailID,
                    TryoutKuID = value.TryoutKuID,

                    MemberID = currentUser.MemberID,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = utcNow
                };

                await cn.InsertAsync(tryoutkuPassing);
            }
        }

        public async Task CreateMultiTryoutKuPassing(TryoutKuPassingDTO value, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            var utcNow = DateTimeExtension.GetUTC();
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // Selections without a TryoutKuPassingID become new rows; the ones that have it
                // are updated in place below.
                var ins = value.PassingSelections.Where(x => !x.TryoutKuPassingID.HasValue).Select(x => new TryoutKuPassing()
                {
                    PassingID = x.PassingID,
                    PassingDetailID = x.PassingDetailID,
                    PaketProgramDetailID = value.PaketProgramDetailID,
                    TryoutKuID = value.TryoutKuID,

                    MemberID = currentUser.MemberID,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = utcNow
                }).ToList();

                if (ins.Count > 0)
                {
                    foreach (var p in ins)
                    {
                        await cn.InsertAsync(p);
                    }
                }

                var upd = value.PassingSelections.Where(x => x.TryoutKuPassingID.HasValue).ToList();
                if (upd.Count > 0)
                {
                    foreach (var p in upd)
                    {
                        // UpdatedDate comes from the database's GETUTCDATE() rather than the
                        // utcNow captured at the start.
                        var query = "update TryoutKuPassing set PassingID=@PassingID,PassingDetailID=@PassingDetailID,UpdatedBy=@UserID,UpdatedDate=GETUTCDATE() where TryoutKuPassingID=@TryoutKuPassingID";
                        await cn.ExecuteAsync(query, new
                        {
                            p.PassingID,
                            p.PassingDetailID,
                            currentUser.UserID,
                            p.TryoutKuPassingID
                        });
                    }
                }
            }
        }

        public async Task CreateTryoutKuPassingMultiple(TryoutKuPassingDTO value, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            var utcNow = DateTimeExtension.GetUTC();
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // All existing passing rows for the TryoutKu are removed first, so after this call
                // exactly one row remains, built from the first choice.
                await cn.DeleteListAsync<TryoutKuPassing>("where TryoutKuID=@TryoutKuID", new { value.TryoutKuID });

                var insert = new TryoutKuPassing()
                {
                    PassingID = value.Smptn1 ?? 0,
                    PassingDetailID = value.SmptnJurusan1 ?? 0,
                    PaketProgramDetailID = value.PaketProgramDetailID,
                    TryoutKuID = value.TryoutKuID,

                    MemberID = currentUser.MemberID,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = utcNow
                };

                await cn.InsertAsync(insert);
            }
        }

        public async Task<PaketProgramBeliDTO> GetPaketProgramBeli(long PaketProgramBeliID, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // The left join still returns a purchase whose package program row is absent, with
                // nama null; the memberID filter keeps purchases of other members out.
                string query = "SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@PaketProgramBeliID and pb.memberID=@MemberID ";

                var result = await cn.QueryFirstOrDefaultAsync<PaketProgramBeliDTO>(query, new { PaketProgramBeliID = PaketProgramBeliID, MemberID = currentUser.MemberID });

                if (result != null)
                {
                    result.Emails = cn.GetList<PaketProgramBeliEmail>($"where PaketProgramBeliID=@PaketProgramBeliID", new { PaketProgramBeliID = PaketProgramBeliID }).ToList();
                    if (result.ExpiredTransaction.HasValue)
                    {
                        var now = DateTime.UtcNow;
                        // Gives the minutes left until the transaction expires, negative once
                        // past: expiry 10:30 with now 10:00 gives 30. The HasValue check above
                        // means the fallback to now is not reached.
                        result.SisaMenitExpired = ((result.ExpiredTransaction ?? now) - now).TotalMinutes;
                    }

                    var paketStatistic = GetDetailPaketCount(new List<int> { result.PaketProgramID }).FirstOrDefault();
                    if (paketStatistic != null)
                    {
                        // The returned counts are read by position: index 0 as tryouts, 1 as
                        // videos and 2 as meetings, only when the array is not empty.
                        var countPaketData = GetPaketDetailCountByJenis(paketStatistic, result.Jenis);
                        if (countPaketData.Length > 0)
                        {
                            result.TotalTryout = countPaketData[0];
                            result.TotalVideo = countPaketData[1];
                            result.TotalPertemuan = countPaketData[2];
                        }
                    }

                    // Only when MetodeBayar is 5 is the QR content read from
                    // TagihanBayarMandiriQris for this purchase.
                    if (result.MetodeBayar == 5)
                    {
                        result.QrContent = cn.QueryFirstOrDefault<string>("select QrContent from [TagihanBayarMandiriQris] where PaketProgramBeliID=@PaketProgramBeliID", new { PaketProgramBeliID });
                    }

                }

                return result;
            }
        }

        public async Task DeleteTryoutKu(PaketProgramBeli value, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // Nothing is deleted, cached or logged when the student has no TryoutKu for this
                // package program.
                var exist = cn.GetList<TryoutKu>("where SiswaID=@SiswaID and PaketProgramID=@PaketProgramID", new
                {
                    SiswaID = value.SiswaID,
                    PaketProgramID = value.PaketProgramID,
                }).FirstOrDefault();

                if (exist != null)
                {
                    // Passing rows go first so none remain pointing at the TryoutKuID removed on
                    // the next line.
                    await cn.DeleteListAsync<TryoutKuPassing>("where TryoutKuID=@TryoutKuID", new { TryoutKuID = exist.TryoutKuID });
                    await cn.DeleteAsync<TryoutKu>(exist.TryoutKuID);

                    cache.Remove($"tryoutku#{value.SiswaID}");

                    TELVILIO.Common.Handlers.LoggerHandler.Info($"DeleteTryoutKu : Cacncel pembelian paket program id : {value.PaketProgramID}");
                }
            }
        }

        //Get
        public async Task<TryoutKuDTO> GetTryoutKuById(long tryoutKuId, TELVILIO.Common.Models.CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // OPTION (RECOMPILE) makes SQL Server build a fresh plan for every execution; the
                // memberId filter restricts the lookup to the caller's member.
                string query = @"select * from VTryoutKu where TryoutKuID=@id and memberId=@MemberID OPTION (RECOMPILE)";

                var tryOutGroup = cn.QueryFirstOrDefault<TryoutKuDTO>(query, new { id = tryoutKuId, MemberID = currentUser.MemberID });
                if (tryOutGroup != null)
                {
                    // Converts StatusID into a display name and code; the second output is
                    // discarded.
                    SetStatusPaketBeli(tryOutGroup.StatusID, out var statusName, out _, out var statusCode);
                    tryOutGroup.StatusName = statusName;
                    tryOutGroup.StatusCode = statusCode;
                    // For Jenis 2 entries, ShowRegular is set only when the current user has a
                    // paket row for this TryoutKu with a positive JadwalUjianAbsensiID.
                    if (tryOutGroup.Jenis == 2)
                    {
                        var tryOutGroupPaket = cn.QueryFirstOrDefault<TryoutKuPaketDTO>("select * from VTryoutKuPaket where createdBy=@createdBy and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID > 0 OPTION (RECOMPILE)", new { createdBy = currentUser.UserID, TryoutKuID = tryOutGroup.TryoutKuID });
                        if (tryOutGroupPaket != null)
                        {
                            tryOutGroup.ShowRegular = true;
                        }
                    }
                }

                return tryOutGroup;
            }
        }
    }
}
