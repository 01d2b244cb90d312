// ObsatoService: the storefront services of the Obsato add-on ("MAX", member 2) that ObsatoController calls, on the
// Obsato add-on database (ObsatoConnection, rows without MemberID) and the main TELVILIO database; the work GlobalService
// does on the Global database, written on the Obsato models like the per-tenant services (PelravikService, DemoService).
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Obsato.Dtos;
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Addon.Obsato.Manager;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Hosting;

namespace TELVILIO.Addon.Obsato
{
    public class ObsatoService
    {
        #region constructor
        /// <summary>
        /// Main database: GetOpenConnection("TELVILIO") opens it to read Cabang, KelasSesi and
        /// Siswa rows, which filter on the memberID field.
        /// </summary>
        private readonly string TELVILIOConnectionString;
        /// <summary>
        /// Add-on database. It is the default of GetOpenConnection and is also handed to
        /// PaketProgramManager, so both read the same PaketProgram data.
        /// </summary>
        private readonly string ObsatoConnectionString;
        /// <summary>
        /// Read only in GetTesMinatBakat, which builds a Global SertifikatManager on it for the
        /// TOEFL section scores.
        /// </summary>
        private readonly string GlobalConnectionString;
        /// <summary>
        /// Used as a three-part name prefix in GetPageKelasOnline, so JadwalStreaming is read from
        /// that database on the same server as the add-on connection.
        /// </summary>
        private readonly string dbName = "telvilio_obsato";
        /// <summary>
        /// Passed to every manager call and to the main-database queries, so all Siswa, schedule
        /// and score lookups stay inside this member; ResetPengerjaanByAbsenId shadows it with its
        /// own parameter.
        /// </summary>
        private readonly int memberID = 2;
        /// <summary>
        /// Built in the constructor because it needs the add-on connection string; the other
        /// managers are created with no arguments.
        /// </summary>
        private readonly PaketProgramManager paketProgramManager;
        private readonly SiswaManager siswaManager = new SiswaManager();
        private readonly UserManager userManager = new UserManager();
        private readonly MemberManager memberManager = new MemberManager();
        private readonly PaketManager paketManager = new PaketManager();
        private readonly OtherFileManager otherFileManager = new OtherFileManager();
        private readonly JadwalUjianManager jadwalUjianManager = new JadwalUjianManager();
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
        private readonly JadwalUjianNilaiManager jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
        /// <summary>
        /// Turns Promo rows into PromoView objects for the promo list and promo detail calls.
        /// </summary>
        private readonly IMapper mapper;

        /// <summary>
        /// Stores the three connection strings. No connection is opened here; each method opens its
        /// own through GetOpenConnection and disposes it.
        /// </summary>
        public ObsatoService(string TELVILIOConnectionString, string ObsatoConnectionString, string GlobalConnectionString)
        {
            this.TELVILIOConnectionString = TELVILIOConnectionString;
            this.ObsatoConnectionString = ObsatoConnectionString;
            this.GlobalConnectionString = GlobalConnectionString;
            paketProgramManager = new PaketProgramManager(ObsatoConnectionString);
            // Each service instance builds its own AutoMapper configuration from
            // MappingProfileAddon.
            mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfileAddon())).CreateMapper();
        }

        /// <summary>
        /// Only the exact value "TELVILIO" selects the main database; the default "MAX" and any
        /// other string open the add-on database. The caller owns the open connection and disposes
        /// it in a using block.
        /// </summary>
        private IDbConnection GetOpenConnection(string db = "MAX")
        {
            IDbConnection connection;
            if (db == "TELVILIO")
                connection = new SqlConnection(TELVILIOConnectionString);
            else
                connection = new SqlConnection(ObsatoConnectionString);
            // The SimpleCRUD extension methods (Get, GetList, RecordCount, GetListPaged, Insert,
            // Update) read a static dialect setting, so SQL Server syntax is set again on every
            // open.
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }
        #endregion

        #region Pendaftar
        /// <summary>
        /// Registers an account in two steps. A Pendaftar row is stored as WaitingConfirm, then
        /// either Konfirmasi runs at once (autoConfirm, used by ImportPembelian) or the PIN is
        /// mailed. The response Data is the input DTO echoed back, not the stored row.
        /// </summary>
        public async Task<ApiResponse<DaftarDTO>> CreatePendaftarAsync(DaftarDTO value, bool autoConfirm = false)
        {
            var resp = new ApiResponse<DaftarDTO>();
            // The duplicate check goes through userManager on this member's existing user
            // accounts. Pendaftar rows still waiting for confirmation are not looked at, so a
            // second registration of an unconfirmed email inserts another row.
            if (userManager.AnyUsername(value.Email, memberID) > 0)
            {
                resp.StatusCode = 1004;
                resp.Message = "Email Sudah Terdaftar";
                return resp;
            }

            // One timestamp feeds both CreatedDate and ExpiredDate, so the expiry is exactly one
            // day after creation. For example, 08:00 UTC gives an expiry of 08:00 UTC the next
            // day.
            var createdDate = DateTime.UtcNow;
            // The same token is the PIN placed in the email and the key Konfirmasi looks the
            // registration up by.
            string token = OtherExtension.RandomNumber(6);
            // The insert is committed on its own connection before any email or confirmation. A
            // later failure leaves the WaitingConfirm row in place.
            using (IDbConnection connection = GetOpenConnection())
            {
                await connection.InsertAsync(new Pendaftar
                {
                    Nama = value.Nama,
                    Email = value.Email,
                    Password = Encryptor.ToMD5(value.Password),
                    Token = token,
                    ExpiredDate = createdDate.AddDays(1),
                    StatusID = (int)ObsatoStatusPendaftarEnum.WaitingConfirm,
                    Tipe = value.Tipe,
                    Telepon = value.Telepon,
                    KodeReferensi = value.KodeReferensi,
                    Sales = value.Sales,
                    CreatedBy = 1,
                    CreatedDate = createdDate
                });
            }

            // Auto-confirmation sends no email, and Konfirmasi's code is passed through: 200
            // succeeds, while 1005 or 1006 produce the failure message.
            if (autoConfirm)
            {
                resp.StatusCode = await Konfirmasi(token);
                resp.Message = resp.StatusCode == 200 ? "Success" : "Konfirmasi pendaftaran gagal";
                resp.Data = value;
                return resp;
            }

            // The member row supplies Kode, used for the template file name and MemberKode, and
            // Nama, which fills {{memberNama}}.
            var member = memberManager.GetById(memberID);
            // The path has the form ~/App_Data/Template/<kode in lower
            // case>-konfirmasi-daftar.html. MapPath can return null outside an ASP.NET host, hence
            // the null test below.
            string pathHtml = HostingEnvironment.MapPath(@"~/App_Data/Template/" + member.Kode.ToLower() + "-konfirmasi-daftar.html");
            string pageContent = "Halo <strong>{{nama}}</strong>,<br>Terima kasih telah mendaftar di <strong>{{memberNama}}</strong>.<br><br>"
                + "<strong>PIN Verifikasi Anda:</strong> <span style='font-size: 22px; font-weight: bold;'>{{token}}</span>";
            // Without the per-member template file, the inline body above is sent. Both forms use
            // the same {{nama}}, {{token}} and {{memberNama}} placeholders that the Replace chain
            // fills.
            if (pathHtml != null && File.Exists(pathHtml))
            {
                pageContent = File.ReadAllText(pathHtml);
            }

            // If sending throws, the exception leaves this method, and the registration row stays
            // stored as WaitingConfirm.
            await new ClientService().EmailSend(new EmailDTO
            {
                To = value.Email,
                Subject = "Konfirmasi Pendaftaran",
                Body = pageContent.Replace("{{nama}}", value.Nama).Replace("{{token}}", token).Replace("{{memberNama}}", member.Nama),
                MemberKode = member.Kode
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = value;
            return resp;
        }

        /// <summary>
        /// Returns a status code rather than throwing for an unknown token. 1005 means the token
        /// belongs to an already confirmed registration, 1006 means no match, and 200 means the row
        /// was confirmed and a Siswa created in the main database. The lookup uses only Token and
        /// StatusID; ExpiredDate is not read.
        /// </summary>
        public async Task<int> Konfirmasi(string token)
        {
            Pendaftar pendaftar;
            using (IDbConnection db = GetOpenConnection())
            {
                // The same query text serves both lookups; only the StatusID argument changes
                // between them.
                const string query = "SELECT * FROM Pendaftar where Token=@Token and StatusID=@StatusID";
                pendaftar = db.QueryFirstOrDefault<Pendaftar>(query, new { Token = token, StatusID = (int)ObsatoStatusPendaftarEnum.WaitingConfirm });
                // If several waiting rows share the token, QueryFirstOrDefault takes whichever row
                // the database returns first.
                if (pendaftar == null)
                {
                    var confirmed = db.QueryFirstOrDefault<Pendaftar>(query, new { Token = token, StatusID = (int)ObsatoStatusPendaftarEnum.Confirm });
                    return confirmed != null ? 1005 : 1006;
                }

                // The status change is committed on the add-on connection before the Siswa is
                // created on another connection, with no transaction spanning both. If the Siswa
                // step fails, retrying the token returns 1005.
                db.Execute("UPDATE Pendaftar Set StatusID=@StatusID,UpdatedDate=@UpdatedDate WHERE PendaftarID=@PendaftarID",
                    new { StatusID = (int)ObsatoStatusPendaftarEnum.Confirm, UpdatedDate = DateTime.UtcNow, pendaftar.PendaftarID });
            }

            // The second step works on the main database, where the Siswa account is created.
            using (IDbConnection db = GetOpenConnection("TELVILIO"))
            {
                // With no Cabang for the member, QueryFirstOrDefault<int> yields 0, and that
                // becomes the CabangID.
                var cabangID = db.QueryFirstOrDefault<int>("select CabangID from Cabang where MemberID=@memberID", new { memberID });
                // The member needs at least one KelasSesi row. With none, kelasSesi is null and
                // reading its KelasSesiID below throws. The first row returned supplies the class,
                // program and school year.
                var kelasSesi = db.QueryFirstOrDefault<KelasSesiDTO>("select * from KelasSesi where MemberID=@memberID", new { memberID });
                // The Siswa user name is the registration email, which lets ImportPembelian find
                // the new account again with siswaManager.GetByUsername(row.Email, memberID). The
                // password passed on is the MD5 value stored at registration.
                siswaManager.Create(new SiswaDTO
                {
                    UserName = pendaftar.Email,
                    Password = pendaftar.Password,
                    Nama = pendaftar.Nama,
                    Email = pendaftar.Email,
                    Telepon = pendaftar.Telepon,
                    Tipe = pendaftar.Tipe,
                    CabangID = cabangID,
                    KelasSesiID = kelasSesi.KelasSesiID,
                    ProgramID = kelasSesi.ProgramID,
                    TahunAjaranID = kelasSesi.TahunAjaranID,
                    TanggalDaftar = DateTime.UtcNow,
                    StatusID = 1,
                    MemberID = memberID,
                    CreatedBy = 1
                });
            }

            return 200;
        }
        #endregion

        #region PaketProgram
        /// <summary>
        /// Requests with a SiswaID go through PaketProgramManager.GetPage. Any other caller,
        /// including an anonymous one with a null currentUser, gets active packages (StatusID=1)
        /// straight from VPaketProgram, newest first.
        /// </summary>
        public async Task<ApiResponseList<PaketProgramView>> GetPaketProgramListForSiswaAsync(ApiRequestList value, CurrentUser currentUser)
        {
            // Zeros are passed for the manager's last three arguments on the student path.
            if (currentUser?.SiswaID != null)
            {
                return await paketProgramManager.GetPage(value, currentUser, 0, 0, 0);
            }

            using (IDbConnection cn = GetOpenConnection())
            {
                // The condition string is shared by the page query and the count query, so the
                // total always reflects the keyword filter.
                var condition = "where StatusID=1";
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    condition += " and Nama like @Keyword";
                }

                // One argument object serves both queries. The keyword is escaped with
                // EncodeForLike, and Skip and PageSize drive the OFFSET/FETCH paging.
                var args = new { Keyword = value.Keyword?.EncodeForLike(), value.Skip, value.PageSize };
                var records = cn.Query<PaketProgramView>("select * from VPaketProgram " + condition
                    + " ORDER BY PaketProgramID DESC OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY", args).ToList();
                // The count ignores paging, so TotalRecords and TotalRecordsFiltered are both the
                // number of filtered rows, not the page length.
                var total = cn.QueryFirst<int>("select count(1) from VPaketProgram " + condition, args);
                return new ApiResponseList<PaketProgramView> { Records = records, PageIndex = value.PageIndex, PageSize = value.PageSize, TotalRecords = total, TotalRecordsFiltered = total };
            }
        }

        /// <summary>
        /// currentUser is not used; the package is returned by id for any caller.
        /// </summary>
        public async Task<PaketProgramView> GetPaketProgramForSiswaAsync(int id, CurrentUser currentUser)
        {
            return await paketProgramManager.GetById(id);
        }

        // the student's latest purchase of the package
        public async Task<PaketProgramBeliDTO> GetPaketProgramBeli(int paketProgramID, CurrentUser currentUser)
        {
            // Reads the add-on database.
            using (IDbConnection cn = GetOpenConnection())
            {
                // TOP 1 with PaketProgramBeliID DESC picks the latest purchase. The left join
                // keeps the purchase even when its package row is gone, leaving Nama null. A null
                // SiswaID never equals a column in SQL, so callers without a SiswaID get null.
                const string sql = "SELECT TOP 1 pb.*,p.Nama FROM PaketProgramBeli pb left join PaketProgram p on pb.PaketProgramID=p.PaketProgramID "
                    + "where pb.PaketProgramID=@paketProgramID and pb.SiswaID=@SiswaID ORDER BY pb.PaketProgramBeliID DESC";
                return await cn.QueryFirstOrDefaultAsync<PaketProgramBeliDTO>(sql, new { paketProgramID, currentUser?.SiswaID });
            }
        }
        #endregion

        #region PaketProgramBeli
        /// <summary>
        /// Creates a purchase awaiting payment and returns it re-read with the package name. Every
        /// early exit keeps StatusCode 500 with a message, and only the full path sets 200.
        /// </summary>
        public async Task<ApiResponse<PaketProgramBeliDTO>> CreatePaketProgramBeli(PaketProgramBeliDTO value, CurrentUser currentUser)
        {
            // 500 is the default status for every rejection below.
            var resp = new ApiResponse<PaketProgramBeliDTO> { StatusCode = 500 };
            // A caller without a SiswaID is treated as student 0.
            var siswaID = currentUser.SiswaID.GetValueOrDefault();
            PaketProgramBeli beli;
            using (IDbConnection cn = GetOpenConnection())
            {
                // The same student, level and package is looked for both among purchases and among
                // owned TryoutKu rows; a hit in either rejects the request. A different level of
                // the same package passes, which is how an upgrade reaches the pricing below.
                if (await cn.RecordCountAsync(new PaketProgramBeli { SiswaID = siswaID, Jenis = value.Jenis, PaketProgramID = value.PaketProgramID }) > 0
                    || await cn.RecordCountAsync(new TryoutKu { SiswaID = siswaID, Jenis = value.Jenis, PaketProgramID = value.PaketProgramID }) > 0)
                {
                    resp.Message = "Kamu sudah mempunyai paket program ini";
                    return resp;
                }

                // The package is read by key; a missing package rejects the request with 500.
                var paket = cn.Get<PaketProgram>(value.PaketProgramID);
                if (paket == null)
                {
                    resp.Message = "Paket Program tidak ditemukan!";
                    return resp;
                }

                // The starting price depends on the level: Regular takes HargaReguler, Premium
                // takes HargaPremium, and any other level keeps 0.
                int hargaAwal = 0;
                int hargaSebelumnya = 0;
                if (value.Jenis == (int)ObsatoJenisPaketProgramEnum.Regular)
                {
                    hargaAwal = paket.HargaReguler;
                }
                else if (value.Jenis == (int)ObsatoJenisPaketProgramEnum.Premium)
                {
                    hargaAwal = paket.HargaPremium;
                    // On a Premium purchase, the HargaAwal of an earlier purchase of this package
                    // with Jenis 2 is credited. LastOrDefault takes the last row returned, or 0
                    // when there is none. Example: HargaReguler 100000 already bought and
                    // HargaPremium 250000 gives harga 150000.
                    hargaSebelumnya = cn.Query<int>("select HargaAwal from PaketProgramBeli where Jenis=2 and SiswaID=@siswaID and PaketProgramID=@PaketProgramID",
                        new { siswaID, value.PaketProgramID }).LastOrDefault();
                }

                // Without a promo, the stored price is the level price minus the earlier payment.
                int harga = hargaAwal - hargaSebelumnya;
                int potongan = 0;
                int? promoID = null;
                // A promo applies only when a code is given and the level is above 1. Otherwise
                // Potongan stays 0 and PromoID stays null.
                if (!string.IsNullOrEmpty(value.PromoKode) && value.Jenis > 1)
                {
                    // An unknown or inactive code, or one not linked to this package, rejects the
                    // whole purchase. A valid one replaces harga with HargaAkhir, which already
                    // subtracts the earlier payment. Example: premium 250000, 10% capped at 20000,
                    // earlier 100000 gives 130000. Convert.ToInt32 rounds any fractional amount
                    // instead of truncating it.
                    var promo = await GetPromoAsync(value.PromoKode, value.PaketProgramID, value.Jenis, hargaSebelumnya);
                    if (promo == null)
                    {
                        resp.Message = "Kode Promo tidak ditemukan!";
                        return resp;
                    }
                    promoID = promo.PromoID;
                    potongan = Convert.ToInt32(promo.Potongan);
                    harga = Convert.ToInt32(promo.HargaAkhir);
                }

                // The purchase starts at WaitingPayment. PromoKode is stored only when a promo was
                // found, and the payment-gateway fields come from the request unchanged.
                beli = new PaketProgramBeli
                {
                    PaketProgramID = value.PaketProgramID,
                    SiswaID = siswaID,
                    StatusID = (int)ObsatoDataStatusEnum.WaitingPayment,
                    HargaAwal = hargaAwal,
                    Potongan = potongan,
                    Harga = harga,
                    PromoID = promoID,
                    PromoKode = promoID.HasValue ? value.PromoKode : string.Empty,
                    Jenis = value.Jenis,
                    MetodeBayar = value.MetodeBayar,
                    OrderTransaction = value.OrderTransaction,
                    TokenTransaction = value.TokenTransaction,
                    StatusTransaction = value.StatusTransaction,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = DateTimeExtension.GetUTC()
                };
                // The insert commits before the connection closes; the response is then built from
                // a fresh read by beli.PaketProgramBeliID.
                await cn.InsertAsync(beli);
            }

            // The re-read adds the package name that the inserted entity does not carry.
            resp.Data = await GetPembelianByBeliId(beli.PaketProgramBeliID);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return resp;
        }

        /// <summary>
        /// Returns one purchase with its package name, or null for an unknown id.
        /// </summary>
        public async Task<PaketProgramBeliDTO> GetPembelianByBeliId(long id)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                const string sql = "SELECT pb.*,p.Nama FROM PaketProgramBeli pb left join PaketProgram p on pb.PaketProgramID=p.PaketProgramID where pb.PaketProgramBeliID=@id";
                return await cn.QueryFirstOrDefaultAsync<PaketProgramBeliDTO>(sql, new { id });
            }
        }

        /// <summary>
        /// Only the three transaction fields and the update stamps change. An unknown
        /// PaketProgramBeliID updates no row and raises nothing.
        /// </summary>
        public async Task UpdateTokenPaketProgram(PaketProgramBeliDTO value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // No status change happens here; status moves through UpdatePaketProgramBeli or
                // CreateBuktiByOrderId.
                const string sql = "UPDATE PaketProgramBeli set OrderTransaction=@OrderTransaction,TokenTransaction=@TokenTransaction,StatusTransaction=@StatusTransaction,"
                    + "UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where PaketProgramBeliID=@PaketProgramBeliID";
                await cn.ExecuteAsync(sql, new { value.OrderTransaction, value.TokenTransaction, value.StatusTransaction, UpdatedBy = currentUser.UserID, UpdatedDate = DateTimeExtension.GetUTC(), value.PaketProgramBeliID });
            }
        }

        // admin approves (2 -> 3) or cancels (3 -> 4) a purchase
        public async Task UpdatePaketProgramBeli(PaketProgramBeliBuktiDTO value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // An unknown purchase id throws ApiException.
                var beli = cn.Get<PaketProgramBeli>(value.PaketProgramBeliID);
                if (beli == null)
                {
                    throw new ApiException("Data tidak ditemukan");
                }

                // Side effects run only on these exact transitions: OnChecking to Ready grants the
                // package, and Ready to Canceled revokes it. Any other pair only stores the new
                // StatusID.
                if (beli.StatusID == (int)ObsatoDataStatusEnum.OnChecking && value.StatusID == (int)ObsatoDataStatusEnum.Ready)
                {
                    // CreateUpdateTryoutKu opens its own connection while this one stays open. If
                    // it throws on a level downgrade, the purchase status below is never saved.
                    await CreateUpdateTryoutKu(beli, currentUser);
                }
                else if (beli.StatusID == (int)ObsatoDataStatusEnum.Ready && value.StatusID == (int)ObsatoDataStatusEnum.Canceled)
                {
                    // Passing rows are removed first because they point at the TryoutKu rows
                    // deleted next. The delete covers every TryoutKu of this student and package,
                    // whatever level granted it.
                    await cn.ExecuteAsync("DELETE FROM TryoutKuPassing WHERE TryoutKuID in (select TryoutKuID from TryoutKu where SiswaID=@SiswaID and PaketProgramID=@PaketProgramID)", new { beli.SiswaID, beli.PaketProgramID });
                    await cn.ExecuteAsync("DELETE FROM TryoutKu WHERE SiswaID=@SiswaID and PaketProgramID=@PaketProgramID", new { beli.SiswaID, beli.PaketProgramID });
                }

                // The new status is written last, after the grant or revoke has succeeded.
                beli.StatusID = value.StatusID;
                beli.UpdatedBy = currentUser.UserID;
                beli.UpdatedDate = DateTimeExtension.GetUTC();
                await cn.UpdateAsync(beli);
            }
        }

        /// <summary>
        /// Keeps one owned-package row per student and package. The first purchase inserts it as
        /// Ready, and later purchases raise its level and add their price.
        /// </summary>
        public async Task CreateUpdateTryoutKu(PaketProgramBeli value, CurrentUser currentUser)
        {
            var utcNow = DateTimeExtension.GetUTC();
            using (IDbConnection cn = GetOpenConnection())
            {
                // If several rows match, the first returned is the one updated.
                var tryoutKu = cn.GetList<TryoutKu>("where SiswaID=@SiswaID and PaketProgramID=@PaketProgramID", new { value.SiswaID, value.PaketProgramID }).FirstOrDefault();
                if (tryoutKu == null)
                {
                    // Tipe is copied from the package, and stays null when the package row is
                    // missing.
                    var paket = cn.Get<PaketProgram>(value.PaketProgramID);
                    await cn.InsertAsync(new TryoutKu
                    {
                        PaketProgramID = value.PaketProgramID,
                        SiswaID = value.SiswaID,
                        Harga = value.Harga,
                        Jenis = value.Jenis,
                        Tipe = paket?.Tipe,
                        StatusID = (int)ObsatoDataStatusEnum.Ready,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utcNow
                    });
                }
                else
                {
                    // Buying a lower level than the one owned throws. The same level is allowed
                    // and adds its price again.
                    if (tryoutKu.Jenis > value.Jenis)
                        throw new Exception("Tidak boleh turun level paket.");

                    tryoutKu.Jenis = value.Jenis;
                    // Prices accumulate. Example: owning Regular at 100000 and upgrading for
                    // 150000 leaves Jenis Premium with Harga 250000.
                    tryoutKu.Harga = value.Harga + tryoutKu.Harga.GetValueOrDefault();
                    tryoutKu.UpdatedBy = currentUser.UserID;
                    tryoutKu.UpdatedDate = utcNow;
                    await cn.UpdateAsync(tryoutKu);
                }
            }
        }

        /// <summary>
        /// Deletes a purchase and its proofs, answering 1101 for an unknown id and 1102 for a
        /// status that may not be cancelled.
        /// </summary>
        public async Task<ApiResponse<string>> BatalkanPembelianPaketProgram(int id, CurrentUser currentUser)
        {
            var resp = new ApiResponse<string>();
            using (IDbConnection cn = GetOpenConnection())
            {
                var beli = cn.Get<PaketProgramBeli>(id);
                if (beli == null)
                {
                    resp.StatusCode = 1101;
                    resp.Message = "Data tidak ditemukan";
                    return resp;
                }

                // Only StatusID 1, 3, 4 or 7 can be cancelled here; any other value is refused
                // with 1102.
                if (beli.StatusID != 1 && beli.StatusID != 3 && beli.StatusID != 7 && beli.StatusID != 4)
                {
                    resp.StatusCode = 1102;
                    resp.Message = "Data tidak bisa dibatalkan";
                    return resp;
                }

                // Proof rows go first because they reference the purchase row deleted next.
                await cn.ExecuteAsync("DELETE FROM PaketProgramBeliBukti WHERE PaketProgramBeliID=@id", new { id });
                await cn.ExecuteAsync("DELETE FROM PaketProgramBeli WHERE PaketProgramBeliID=@id", new { id });
                LoggerHandler.Info($"CancelTryout : Batal beli, atas nama {currentUser.UserName},  paket program id : {beli.PaketProgramID}");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return resp;
        }

        // Midtrans paid: proof "midtrans" and the package in the student's tryoutku, once per order
        public async Task CreateBuktiByOrderId(string orderId)
        {
            PaketProgramBeli beli;
            using (IDbConnection cn = GetOpenConnection())
            {
                // The gateway order id is matched against OrderTransaction; if several purchases
                // share it, the first returned is used.
                beli = cn.GetList<PaketProgramBeli>("where OrderTransaction=@orderId", new { orderId }).FirstOrDefault();
                // Any existing proof, including a manual upload, makes the call a no-op. This
                // keeps a repeated payment notification from granting the package twice.
                if (beli == null || cn.RecordCount<PaketProgramBeliBukti>("where PaketProgramBeliID=@PaketProgramBeliID", new { beli.PaketProgramBeliID }) > 0)
                    return;

                // The gateway proof has no images, and CreatedBy is the fixed value 99.
                await cn.InsertAsync(new PaketProgramBeliBukti
                {
                    PaketProgramBeliID = beli.PaketProgramBeliID,
                    AtasNama = "midtrans",
                    CreatedBy = 99,
                    CreatedDate = DateTimeExtension.GetUTC()
                });
            }

            // The package is granted with the buyer as the acting user, so the TryoutKu stamps
            // carry the purchase's CreatedBy. The purchase StatusID itself is not changed here.
            await CreateUpdateTryoutKu(beli, new CurrentUser { UserID = beli.CreatedBy, SiswaID = beli.SiswaID, MemberID = memberID });
        }

        // deletes the proof images of free purchases older than two days
        public int DeleteBuktiBeli()
        {
            // The cutoff is two days before now in UTC, compared with the proof's CreatedDate.
            var batas = DateTime.UtcNow.AddDays(-2);
            var deletedFiles = 0;
            using (IDbConnection cn = GetOpenConnection())
            {
                const string sql = "select bb.* from PaketProgramBeliBukti bb inner join PaketProgramBeli pb on bb.PaketProgramBeliID=pb.PaketProgramBeliID where pb.Jenis=@Jenis and bb.CreatedDate<@batas";
                // Only proofs of purchases at the Gratis level are selected.
                var buktis = cn.Query<PaketProgramBeliBukti>(sql, new { Jenis = (int)ObsatoJenisPaketProgramEnum.Gratis, batas }).ToList();
                // All three image URLs of each proof are flattened into one sequence, skipping
                // empty ones.
                foreach (var url in buktis.SelectMany(x => new[] { x.UrlImage1, x.UrlImage2, x.UrlImage3 }).Where(x => !string.IsNullOrEmpty(x)))
                {
                    // The web path is resolved to a stored file record of this member. Only files
                    // that exist on disk are deleted and counted, and the proof rows keep their
                    // URLs.
                    var file = otherFileManager.GetByWebPath(url, memberID);
                    if (file != null && File.Exists(file.FilePath))
                    {
                        File.Delete(file.FilePath);
                        deletedFiles++;
                    }
                }
            }
            return deletedFiles;
        }

        // purchases imported from a list (rows of an Excel sheet): the account is registered when missing, the package
        // is given at the highest level it offers
        public async Task<List<ImportPembelianMessage>> ImportPembelian(ImportPembelianRequest value, CurrentUser currentUser)
        {
            // Each input row yields exactly one message, in input order, with Status "Gagal"
            // unless every step for that row succeeded.
            var result = new List<ImportPembelianMessage>();
            PaketProgram paket;
            using (IDbConnection cn = GetOpenConnection())
            {
                // The package is read once for the whole import, and an unknown id throws before
                // any row is processed.
                paket = cn.Get<PaketProgram>(value.PaketProgramID);
            }
            if (paket == null)
            {
                throw new ApiException("Paket Program tidak ditemukan");
            }

            // The highest flagged level is granted. Example: PaketReguler true, PaketPremium false
            // and HargaReguler 100000 gives Regular at 100000. With no flag set, the level is
            // Gratis at price 0.
            var jenis = paket.PaketPremium == true ? ObsatoJenisPaketProgramEnum.Premium : paket.PaketReguler == true ? ObsatoJenisPaketProgramEnum.Regular : ObsatoJenisPaketProgramEnum.Gratis;
            var harga = jenis == ObsatoJenisPaketProgramEnum.Premium ? paket.HargaPremium : jenis == ObsatoJenisPaketProgramEnum.Regular ? paket.HargaReguler : 0;
            // A null list is treated as empty and returns an empty result.
            foreach (var row in value.ListOfData ?? new List<DaftarDTO>())
            {
                // The message is added to the result before any check, so rows that fail early
                // still appear in the output.
                var message = new ImportPembelianMessage { Email = row.Email, Status = "Gagal", Message = new List<string>() };
                result.Add(message);
                if (string.IsNullOrEmpty(row.Email))
                {
                    message.Message.Add("Email kosong");
                    continue;
                }

                var siswa = siswaManager.GetByUsername(row.Email, memberID);
                if (siswa == null)
                {
                    // Missing passwords and a Tipe of 0 fall back to the values given for the
                    // whole import.
                    row.Password = string.IsNullOrEmpty(row.Password) ? value.Password : row.Password;
                    row.Tipe = row.Tipe == 0 ? value.Tipe : row.Tipe;
                    // Auto-confirmation creates the Siswa without sending email. A refusal, such
                    // as 1004 for an already registered email, is recorded and the row skipped.
                    var daftar = await CreatePendaftarAsync(row, true);
                    if (daftar.StatusCode != 200)
                    {
                        message.Message.Add(daftar.Message);
                        continue;
                    }
                    message.Message.Add("Akun siswa baru dibuat");
                    // The account is read again so that siswa.SiswaID is available for the
                    // purchase.
                    siswa = siswaManager.GetByUsername(row.Email, memberID);
                }

                using (IDbConnection cn = GetOpenConnection())
                {
                    // A student who already has a purchase of this package gets the row skipped,
                    // and nothing is inserted.
                    if (await cn.RecordCountAsync(new PaketProgramBeli { SiswaID = siswa.SiswaID, PaketProgramID = paket.PaketProgramID }) > 0)
                    {
                        message.Message.Add("Paket program sudah dimiliki");
                        continue;
                    }

                    // Imported purchases go straight to Ready, with no discount, as bank transfers
                    // and with no proof row.
                    var beli = new PaketProgramBeli
                    {
                        PaketProgramID = paket.PaketProgramID,
                        SiswaID = siswa.SiswaID,
                        StatusID = (int)ObsatoDataStatusEnum.Ready,
                        HargaAwal = harga,
                        Potongan = 0,
                        Harga = harga,
                        Jenis = (int)jenis,
                        MetodeBayar = (int)ObsatoMetodeBayarEnum.TransferBank,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = DateTimeExtension.GetUTC()
                    };
                    // The purchase is committed before the grant runs.
                    await cn.InsertAsync(beli);
                    // If the student already owns a higher level through TryoutKu, this throws
                    // after the purchase is inserted, and the exception ends the whole import.
                    await CreateUpdateTryoutKu(beli, currentUser);
                }

                message.Status = "Sukses";
                message.Message.Add("Pembelian paket program berhasil diimport");
            }
            return result;
        }
        #endregion

        #region TryoutKu
        // tipe: 1 video, 2 kelas online, 3 tryout
        public async Task<ApiResponse<ApiResponseList<TryoutKuDTO>>> GetPaketKu(ApiRequestList value, int tipe, CurrentUser current)
        {
            // Any tipe other than 1 or 2 reads the try-out view.
            var view = tipe == 1 ? "ViewVideoKu" : tipe == 2 ? "ViewKelasOnline" : "VTryoutKu";
            // Rows with StatusID 5 are hidden, while isnull keeps rows whose status is null.
            var condition = "where SiswaID=@SiswaID and isnull(StatusID,0)!=5";
            if (!string.IsNullOrEmpty(value.Keyword))
            {
                condition += " and Nama like @Keyword";
            }
            // Dapper expands "in @StatusIds" into one parameter per list element, which is why an
            // empty list is left out.
            if (value.StatusIds != null && value.StatusIds.Count > 0)
            {
                condition += " and StatusID in @StatusIds";
            }

            // A caller without a SiswaID matches no row, because SiswaID=NULL is never true in
            // SQL.
            var args = new { current.SiswaID, Keyword = value.Keyword?.EncodeForLike(), value.StatusIds, value.Skip, value.PageSize };
            List<TryoutKuDTO> records;
            int total;
            using (IDbConnection cn = GetOpenConnection())
            {
                // Only the three fixed view names above can reach the interpolated SQL, and the
                // same condition feeds both the page and the count.
                records = cn.Query<TryoutKuDTO>($"select * from {view} {condition} ORDER BY CreatedDate DESC OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY", args).ToList();
                total = cn.QueryFirst<int>($"select count(1) from {view} {condition}", args);
                foreach (var item in records)
                {
                    // The labels come from the status and the end date; an end date that has
                    // passed wins over the status.
                    SetStatusPaketBeli(item.StatusID, item.TanggalSelesai, out var statusName, out var statusStyle);
                    item.StatusName = statusName;
                    item.StatusStyle = statusStyle;
                    // Lock and upgrade flags apply only to try-outs.
                    if (tipe == 3)
                    {
                        // Gratis try-outs are locked. ShowRegular needs a level below Premium and
                        // at least one started schedule (JadwalUjianAbsensiID above 0), checked
                        // with one count query per record.
                        item.IsLock = item.Jenis == (int)ObsatoJenisPaketProgramEnum.Gratis;
                        item.ShowRegular = item.Jenis < (int)ObsatoJenisPaketProgramEnum.Premium
                            && cn.QueryFirst<int>("select count(1) from VTryoutKuPaket where SiswaID=@SiswaID and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID>0", new { current.SiswaID, item.TryoutKuID }) > 0;
                    }
                }
            }

            return new ApiResponse<ApiResponseList<TryoutKuDTO>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = new ApiResponseList<TryoutKuDTO> { Records = records, PageIndex = value.PageIndex, PageSize = value.PageSize, TotalRecords = total, TotalRecordsFiltered = total }
            };
        }

        /// <summary>
        /// Returns the package's videos only when the TryoutKu belongs to the caller. Otherwise the
        /// result is an empty list with status 200.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<PaketProgramVideo>>> GetPageVideo(VideoKuDto videoKu, ApiRequestList value, CurrentUser currentUser)
        {
            var records = new List<PaketProgramVideo>();
            using (IDbConnection cn = GetOpenConnection())
            {
                // Matching on both TryoutKuID and SiswaID stops a student from reading another
                // student's package.
                var tryoutKu = cn.GetList<TryoutKu>("where TryoutKuID=@TryoutKuID and SiswaID=@SiswaID", new { videoKu.TryoutKuID, currentUser.SiswaID }).FirstOrDefault();
                if (tryoutKu != null)
                {
                    var criteria = "where PaketProgramID=@PaketProgramID";
                    if (!string.IsNullOrEmpty(value.Keyword))
                    {
                        criteria += " and Nama like @Keyword";
                    }
                    // Sorting accepts only what GetOrder validates; anything else falls back to
                    // "Seq asc".
                    records = (await cn.GetListPagedAsync<PaketProgramVideo>(value.PageIndex, value.PageSize, criteria, GetOrder(value.SortCol, value.SortDir) ?? "Seq asc",
                        new { tryoutKu.PaketProgramID, Keyword = value.Keyword?.EncodeForLike() })).ToList();
                }
            }
            // ListResponse reports the page's own length as the totals, not the full count of
            // videos.
            return ListResponse(records, value);
        }

        /// <summary>
        /// Same ownership rule as GetPageVideo, but the streaming sessions are paged in SQL with
        /// OFFSET/FETCH, ordered by Seq.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<PaketProgramStreamingView>>> GetPageKelasOnline(KelasOnlineDto kelasOnline, ApiRequestList value, CurrentUser currentUser)
        {
            var records = new List<PaketProgramStreamingView>();
            using (IDbConnection cn = GetOpenConnection())
            {
                var tryoutKu = cn.GetList<TryoutKu>("where TryoutKuID=@TryoutKuID and SiswaID=@SiswaID", new { kelasOnline.TryoutKuID, currentUser.SiswaID }).FirstOrDefault();
                if (tryoutKu != null)
                {
                    // The join adds the schedule's title, times and link to each streaming entry
                    // of the package.
                    var sql = "SELECT pps.*,js.Judul,js.TanggalMulai,js.TanggalSelesai,js.Link FROM PaketProgramStreaming pps "
                        + "inner join " + dbName + ".dbo.JadwalStreaming js on pps.JadwalStreamingID=js.JadwalStreamingID where pps.PaketProgramID=@PaketProgramID";
                    if (!string.IsNullOrEmpty(value.Keyword))
                    {
                        sql += " and js.Judul like @Keyword";
                    }
                    // The request's Skip and PageSize drive the paging here.
                    sql += " ORDER BY pps.Seq OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY";
                    records = cn.Query<PaketProgramStreamingView>(sql, new { tryoutKu.PaketProgramID, Keyword = value.Keyword?.EncodeForLike(), value.Skip, value.PageSize }).ToList();
                }
            }
            return ListResponse(records, value);
        }

        /// <summary>
        /// Lists the caller's results for one owned package. UTBK packages read the stored result
        /// table, while other types are computed from each schedule's attempt and scores.
        /// </summary>
        public async Task<List<TryoutKuHasilPaketDTO>> GetHasilPaket(TryoutKuHasilPaketDTO value, CurrentUser currentUser)
        {
            var records = new List<TryoutKuHasilPaketDTO>();
            using (IDbConnection cn = GetOpenConnection())
            {
                var tryoutKu = cn.Get<TryoutKu>(value.TryoutKuID);
                // A missing TryoutKu, or one owned by another student, gives an empty list.
                var paketProgram = tryoutKu == null || tryoutKu.SiswaID != currentUser.SiswaID ? null : cn.Get<PaketProgram>(tryoutKu.PaketProgramID);
                if (paketProgram == null)
                {
                    return records;
                }

                // UTBK results come from TempTryoutKuHasilPaket, which is filled elsewhere by
                // score generation.
                if (paketProgram.Tipe == (int)ObsatoTipePaketProgramEnum.UTBK)
                {
                    // A JadwalUjianID of 0 or below returns every schedule of the package.
                    var sql = "select * from TempTryoutKuHasilPaket where TryoutKuID=@TryoutKuID" + (value.JadwalUjianID > 0 ? " and JadwalUjianID=@JadwalUjianID" : "");
                    records = cn.Query<TryoutKuHasilPaketDTO>(sql, new { value.TryoutKuID, value.JadwalUjianID }).ToList();
                    foreach (var item in records)
                    {
                        item.Tipe = paketProgram.Tipe;
                        SetJenisWaktu(item.JenisWaktu, out var jenisWaktuName, out var jenisWaktuStyle);
                        item.JenisWaktuName = jenisWaktuName;
                        item.JenisWaktuStyle = jenisWaktuStyle;
                        // Ranks are shown only for levels above Gratis.
                        item.ShowRank = tryoutKu.Jenis > (int)ObsatoJenisPaketProgramEnum.Gratis;
                        // Participant count and rank are both taken within the same PaketID, with
                        // two queries per result row.
                        item.PesertaFromPaket = cn.QueryFirst<int>("select count(1) from TempTryoutKuHasilPaket where PaketID=@PaketID", new { item.PaketID });
                        // ROW_NUMBER gives tied scores distinct consecutive ranks. A TryoutKu with
                        // no row in the table yields rank 0.
                        item.RankingFromPaket = cn.QueryFirstOrDefault<int>("select Ranking from ( select ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,TryoutKuID from TempTryoutKuHasilPaket where PaketID=@PaketID ) A where TryoutKuID=@TryoutKuID",
                            new { item.PaketID, item.TryoutKuID });
                    }
                    return records;
                }

                // Schedules are filtered in memory, where 0 means all of them, and reported in Seq
                // order.
                var details = cn.GetList<PaketProgramDetail>("where PaketProgramID=@PaketProgramID", new { tryoutKu.PaketProgramID })
                    .Where(x => value.JadwalUjianID == 0 || x.JadwalUjianID == value.JadwalUjianID).OrderBy(x => x.Seq);
                foreach (var detail in details)
                {
                    // Each schedule needs a schedule row, an attempt by the caller's UserID with
                    // StatusID 3, and at least one score. Otherwise it is skipped.
                    var jadwal = jadwalUjianManager.GetById(detail.JadwalUjianID, memberID);
                    // The attempt is looked up by the caller's UserID, not by SiswaID.
                    var absen = jadwalUjianAbsensiManager.Get(detail.JadwalUjianID, currentUser.UserID, memberID);
                    // A missing schedule or attempt, or an attempt not at StatusID 3, yields an
                    // empty score list, so the schedule is skipped.
                    var nilais = jadwal == null || absen == null || absen.StatusID != 3 ? new List<JadwalUjianNilaiDTO>() : jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, memberID);
                    if (!nilais.Any())
                    {
                        continue;
                    }

                    // Nilai is the sum of subject scores rounded to 2 places. A single subject
                    // below its Passing fails the whole result; for example, scores 30 and 45
                    // against passings 35 and 40 give 75, Tidak Lulus.
                    records.Add(new TryoutKuHasilPaketDTO
                    {
                        Tipe = paketProgram.Tipe,
                        PaketProgramID = tryoutKu.PaketProgramID,
                        TryoutKuID = tryoutKu.TryoutKuID,
                        PaketID = jadwal.PaketID.GetValueOrDefault(),
                        JadwalUjianID = detail.JadwalUjianID,
                        JadwalUjianAbsensiID = absen.JadwalUjianAbsensiID,
                        Durasi = jadwal.Durasi,
                        Tanggal = jadwal.Tanggal ?? DateTimeExtension.GetUTC(),
                        NamaPaket = jadwal.NamaPaket,
                        Nilai = Math.Round(nilais.Sum(x => x.Skor).GetValueOrDefault(), 2),
                        HasilStatus = nilais.Any(x => x.Skor < x.Passing) ? "Tidak Lulus" : "Lulus",
                        ShowRank = true,
                        RankingFromPaket = absen.RankingPaket.GetValueOrDefault(),
                        PesertaFromPaket = jadwal.TotalSiswa.GetValueOrDefault(),
                        Sequence = absen.Sequence
                    });
                }
            }
            return records;
        }

        /// <summary>
        /// Inserts the chosen passing target for a package schedule without checking for an
        /// existing one.
        /// </summary>
        public async Task CreateTryoutKuPassing(TryoutKuPassingDTO value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                await cn.InsertAsync(new TryoutKuPassing
                {
                    TryoutKuID = value.TryoutKuID,
                    PaketProgramDetailID = value.PaketProgramDetailID,
                    PassingID = value.PassingID,
                    PassingDetailID = value.PassingDetailID,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = DateTimeExtension.GetUTC()
                });
            }
        }

        /// <summary>
        /// Resolves purchase to student to attempt. It returns false when any of them is missing;
        /// otherwise it returns ResetNilai's result, but clears the stored results whatever that
        /// result was.
        /// </summary>
        public async Task<bool> ResetPengerjaan(int jadwalUjianID, int paketProgramBeliID, bool deleteKantong)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // An unknown purchase id leaves absensi null, and the method returns false.
                var beli = cn.Get<PaketProgramBeli>(paketProgramBeliID);
                var absensi = beli == null ? null : jadwalUjianAbsensiManager.GetBySiswa(jadwalUjianID, beli.SiswaID, memberID);
                if (absensi == null)
                {
                    return false;
                }

                // deleteKantong is passed through to ResetNilai unchanged.
                var result = jadwalUjianNilaiManager.ResetNilai(absensi.JadwalUjianAbsensiID, deleteKantong);
                await DeleteHasil(cn, beli.SiswaID, jadwalUjianID);
                return result;
            }
        }

        /// <summary>
        /// The memberID parameter hides the field, so the attempt is looked up under the caller's
        /// member. The stored results are cleared only after ResetNilai reports success.
        /// </summary>
        public async Task<bool> ResetPengerjaanByAbsenId(int id, int memberID)
        {
            var absensi = jadwalUjianAbsensiManager.GetById(id, memberID);
            // This path always passes true for deleteKantong.
            if (absensi == null || !jadwalUjianNilaiManager.ResetNilai(absensi.JadwalUjianAbsensiID, true))
            {
                return false;
            }

            using (IDbConnection cn = GetOpenConnection())
            {
                await DeleteHasil(cn, absensi.SiswaID, absensi.JadwalUjianID);
            }
            return true;
        }

        // the try-out results of the student's attempts of the schedule (filled by the score generation)
        private static async Task DeleteHasil(IDbConnection cn, int? siswaID, long jadwalUjianID)
        {
            // One argument object serves both deletes. A null siswaID matches no rows, because
            // SiswaID=NULL is never true in SQL.
            var args = new { SiswaID = siswaID, JadwalUjianID = jadwalUjianID };
            await cn.ExecuteAsync("DELETE FROM TempTryoutKuHasilPaket WHERE SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", args);
            await cn.ExecuteAsync("DELETE FROM TempNilaiUjianUTBK WHERE SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", args);
        }

        // result of the interest/aptitude test of one attempt (JadwalUjianAbsensiID): the TOEFL and IQ parts as scores,
        // every other subject an interest type, the strongest first
        public async Task<TesMinatBakatDTO> GetTesMinatBakat(int id, CurrentUser currentUser)
        {
            // An unknown attempt id gives null.
            var absen = jadwalUjianAbsensiManager.GetById(id, memberID);
            if (absen == null)
            {
                return null;
            }

            // A missing Siswa leaves AsalSekolah null, and the class name then falls back to the
            // attempt's KelasSesiNama.
            var siswa = siswaManager.GetById(absen.SiswaID.GetValueOrDefault(), memberID);
            // Created per call on the Global database, only for the TOEFL score conversion.
            var sertifikatManager = new Global.Manager.SertifikatManager(GlobalConnectionString);
            // The test date is the end time, or the start time when the attempt has not ended.
            var tanggalUjian = absen.EndUjian ?? absen.StartUjian;
            var result = new TesMinatBakatDTO
            {
                SiswaNama = absen.SiswaNama,
                AsalSekolah = siswa?.AsalSekolah,
                AsalKelasNama = siswa?.NamaKelasSesi ?? absen.KelasSesiNama,
                TanggalMulai = absen.StartUjian.GetWib("dd MMMM yyyy"),
                TanggalSelesai = tanggalUjian.GetWib("dd MMMM yyyy"),
                TanggalUjian = tanggalUjian
            };

            foreach (var nilai in jadwalUjianNilaiManager.GetByAbsensiId(id, memberID))
            {
                // Subject names are compared in upper case, and a null name falls through to the
                // interest bucket.
                switch ((nilai.NamaPelajaran ?? string.Empty).ToUpper())
                {
                    // Each TOEFL section is converted from its count of correct answers. If a
                    // section occurs more than once, the last one wins.
                    case "LISTENING":
                        result.NilaiListening = sertifikatManager.CaculateToeflEa(nilai.NamaPelajaran, nilai.Benar);
                        break;
                    case "STRUCTURE":
                    case "STRUCTURE & WRITTEN EXPRESSION":
                        result.NilaiStructure = sertifikatManager.CaculateToeflEa(nilai.NamaPelajaran, nilai.Benar);
                        break;
                    case "READING":
                        result.NilaiReading = sertifikatManager.CaculateToeflEa(nilai.NamaPelajaran, nilai.Benar);
                        break;
                    // IQ is the subject's Skor rounded to a whole number, with null counted as 0.
                    case "IQ":
                        result.NilaiIQ = (int)Math.Round(nilai.Skor.GetValueOrDefault());
                        break;
                    // Every other subject becomes an interest row. TotalSoal is the number of
                    // questions of its package subject, or 0 when the subject is not found.
                    default:
                        result.Details.Add(new TesMinatBakatDetailDTO
                        {
                            NamaPelajaran = nilai.NamaPelajaran,
                            Benar = nilai.Benar.GetValueOrDefault(),
                            Salah = nilai.Salah.GetValueOrDefault(),
                            TotalSoal = paketManager.GetPaketPelajaranById(nilai.PaketPelajaranID)?.JumlahSoal ?? 0
                        });
                        break;
                }
            }

            // Interest rows are ordered by their Percentage value, highest first.
            result.Details = result.Details.OrderByDescending(x => x.Percentage).ToList();
            return result;
        }

        // value.Rankings: the package's attempts ranked by score (CacheService.GetRanking); UTBK (Jenis 3) from TempTryoutKuHasilPaket
        public List<RankingDTO> GetRanking(RankingRequestDTO value)
        {
            // An unknown package gives no subjects, so passing becomes 0 and the detail lists stay
            // empty.
            var pelajarans = paketManager.GetById(value.Id, memberID)?.DataPaketPelajaran ?? new List<PaketPelajaranDTO>();
            // The passing mark is the sum of the subjects' marks. Example: 40, 50 and 60 give 150.
            var passing = pelajarans.Sum(x => x.Passing).GetValueOrDefault();
            List<RankingDTO> rankings;
            // Jenis 3 ranks from the stored UTBK table, with its own passing mark and status.
            // Every other value ranks the supplied list and takes names from the main database.
            if (value.Jenis == 3)
            {
                using (IDbConnection cn = GetOpenConnection())
                {
                    // ROW_NUMBER orders by Nilai, highest first, and ties get distinct consecutive
                    // ranks.
                    const string sql = "SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,SiswaID,JadwalUjianID,JadwalUjianAbsensiID,Nilai,NilaiPassing AS Passing,"
                        + "HasilStatus,NamaSiswa,NamaUniversitas,Jurusan FROM TempTryoutKuHasilPaket WHERE PaketID=@Id";
                    rankings = cn.Query<RankingDTO>(sql, new { value.Id }).ToList();
                }
            }
            else
            {
                // A null list gives an empty ranking.
                var items = value.Rankings ?? new List<ViewRanking>();
                var siswaIds = items.Select(x => x.SiswaID).Distinct().ToList();
                var namas = new Dictionary<int, string>();
                // Names are fetched in one query for all distinct students, and the query is
                // skipped entirely when the list is empty.
                if (siswaIds.Any())
                {
                    using (IDbConnection cn = GetOpenConnection("TELVILIO"))
                    {
                        namas = cn.Query<SiswaDTO>("select SiswaID,Nama from Siswa where SiswaID in @siswaIds", new { siswaIds }).ToDictionary(x => x.SiswaID, x => x.Nama);
                    }
                }

                // A student with no Siswa row keeps a null name. The status is "Lulus" when Skor
                // reaches passing; with passing 150, scores of 150 and above pass and 149 is
                // "Belum Lulus".
                rankings = items.Select(x => new RankingDTO
                {
                    Ranking = x.Ranking,
                    SiswaID = x.SiswaID,
                    JadwalUjianID = x.JadwalUjianID,
                    JadwalUjianAbsensiID = x.JadwalUjianAbsensiID,
                    NamaSiswa = namas.TryGetValue(x.SiswaID, out var nama) ? nama : null,
                    Nilai = x.Skor,
                    Passing = passing,
                    HasilStatus = x.Skor >= passing ? "Lulus" : "Belum Lulus"
                }).ToList();
            }

            // The keyword filter runs after ranking, so the original rank numbers are kept. It is
            // case-insensitive on the name, and rows without a name drop out.
            if (!string.IsNullOrEmpty(value.Keyword))
            {
                rankings = rankings.Where(x => (x.NamaSiswa ?? string.Empty).IndexOf(value.Keyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            // Scores for all subjects and all ranked students are fetched in one call.
            if (value.WithDetail && rankings.Any())
            {
                // Only the students in the filtered ranking are passed, and each value is cast to
                // int.
                var nilais = jadwalUjianNilaiManager.GetByPaketPelajaranIds(pelajarans.Select(x => x.PaketPelajaranID).ToList(), memberID, rankings.Select(x => (int)x.SiswaID).ToList());
                foreach (var ranking in rankings)
                {
                    // Every subject of the package appears for each student, matched on the
                    // attempt and the subject. Missing scores show as zeros.
                    ranking.Details = pelajarans.Select(p =>
                    {
                        var nilai = nilais.FirstOrDefault(x => x.JadwalUjianAbsensiID == ranking.JadwalUjianAbsensiID && x.PaketPelajaranID == p.PaketPelajaranID);
                        return new RankingDetailDTO
                        {
                            SiswaID = ranking.SiswaID,
                            PelajaranID = p.PelajaranID,
                            PaketPelajaranID = p.PaketPelajaranID,
                            NamaPelajaran = p.NamaPelajaran,
                            Benar = nilai?.Benar ?? 0,
                            Salah = nilai?.Salah ?? 0,
                            NilaiUTBK = nilai?.Skor ?? 0
                        };
                    }).ToList();
                }
            }
            return rankings;
        }
        #endregion

        #region Dashboard
        /// <summary>
        /// Combines the VDashboard row, or an empty DTO when the view has none, with purchase
        /// totals for this month and last month.
        /// </summary>
        public DashboardMaxDTO GetDashboard()
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // VDashboard is read from the add-on database.
                var data = cn.QueryFirstOrDefault<DashboardMaxDTO>("SELECT * FROM VDashboard") ?? new DashboardMaxDTO();
                var now = DateTimeExtension.GetUTC();
                // AddMonths also rolls the year, so in January the previous month is December of
                // the year before.
                var bulanLalu = now.AddMonths(-1);
                data.RekapPaketBulanIni = GetRekapPembelian(cn, now.Month, now.Year);
                data.PendapatanBulanIni = data.RekapPaketBulanIni.Sum(x => x.Total);
                data.PendapatanBulanLalu = GetRekapPembelian(cn, bulanLalu.Month, bulanLalu.Year).Sum(x => x.Total);
                return data;
            }
        }

        /// <summary>
        /// Returns all programs, newest first, with no paging.
        /// </summary>
        public async Task<List<ViewDetailProgram>> GetDashboardRekapPendaftarAsync()
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                return (await cn.QueryAsync<ViewDetailProgram>("select * from ViewDetailProgram ORDER BY PaketProgramID DESC")).ToList();
            }
        }

        /// <summary>
        /// Total is the sum of the stored procedure rows for the requested month and year.
        /// </summary>
        public async Task<SummaryPembelianDTO> GetSummaryPembelian(int month, int year)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                var details = GetRekapPembelian(cn, month, year);
                return new SummaryPembelianDTO { Details = details, Total = details.Sum(x => x.Total) };
            }
        }

        // scores of the student's try-outs against the average: UTBK from the result tables, CPNS from the attempts
        public GrafikTryoutDto GetGrafikTryout(CurrentUser currentUser, int siswaID)
        {
            // Returns null when the caller has no confirmed registration under their user name.
            // The chart is for the siswaID argument, not for the caller.
            Pendaftar pendaftar;
            var grafik = new GrafikTryoutDto { NamaPaket = new List<string>(), JumlahTryout = new List<int>(), NilaiTryout = new List<double>(), NilaiRataRata = new List<double>() };
            using (IDbConnection cn = GetOpenConnection())
            {
                // The caller's UserName is matched against the registration Email, since accounts
                // are created with the email as user name.
                pendaftar = cn.QueryFirstOrDefault<Pendaftar>("select TOP 1 * from Pendaftar where Email=@UserName and StatusID=@StatusID",
                    new { currentUser.UserName, StatusID = (int)ObsatoStatusPendaftarEnum.Confirm });
                if (pendaftar == null)
                {
                    return null;
                }

                // A registration with no Tipe counts as type 1 in this comparison.
                if (pendaftar.Tipe.GetValueOrDefault(1) == (int)ObsatoPendaftarEnum.UTBK)
                {
                    // All stored UTBK results of the student are loaded once and matched to the
                    // averages in memory.
                    var tryouts = cn.Query<TempTryoutKuHasilPaket>("select * from TempTryoutKuHasilPaket where SiswaID=@siswaID", new { siswaID }).ToList();
                    // Averages come in Sesi order. Only schedules the student has a result for are
                    // plotted, numbered 1, 2, 3 and so on.
                    foreach (var rata in cn.Query<ViewNilaiRataRata>("select * from ViewNilaiRataRata ORDER BY Sesi").ToList())
                    {
                        var tryout = tryouts.FirstOrDefault(x => x.JadwalUjianID == rata.JadwalUjianID);
                        if (tryout != null)
                        {
                            grafik.JumlahTryout.Add(grafik.JumlahTryout.Count + 1);
                            grafik.NilaiRataRata.Add(rata.Rate);
                            grafik.NilaiTryout.Add(tryout.Nilai);
                            grafik.NamaPaket.Add(tryout.NamaPaket);
                        }
                    }
                    return grafik;
                }
            }

            // Every other type walks the member's attempts in memory, keeping this student's
            // attempts with StatusID 3 and skipping those without scores.
            foreach (var absen in jadwalUjianAbsensiManager.All(memberID).Where(x => x.SiswaID == siswaID && x.StatusID == 3).ToList())
            {
                var nilais = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, memberID);
                if (!nilais.Any())
                {
                    continue;
                }

                // The number of finished attempts on the same package is the divisor for the
                // average.
                var peserta = jadwalUjianAbsensiManager.GetCountSelesaiByPaketId(absen.PaketID, memberID);
                // This is the total score of every attempt on these subjects, not only this
                // student's.
                var totalSkor = jadwalUjianNilaiManager.GetByPaketPelajaranIds(nilais.Select(x => x.PaketPelajaranID).ToList(), memberID).Sum(x => x.Skor.GetValueOrDefault());
                grafik.JumlahTryout.Add(grafik.JumlahTryout.Count + 1);
                // Example: a total of 1500 over 20 participants plots 75. With no participants,
                // the average is 0.
                grafik.NilaiRataRata.Add(peserta == 0 ? 0 : Math.Round(totalSkor / peserta, 2));
                grafik.NilaiTryout.Add(nilais.Sum(x => x.Skor.GetValueOrDefault()));
                // The label is the package of the attempt's first subject, or null when that
                // package is not found.
                grafik.NamaPaket.Add(paketManager.GetPaketByPaketPelajaranID(nilais[0].PaketPelajaranID, memberID)?.Nama);
            }
            return grafik;
        }

        private List<ViewDetailProgram> GetRekapPembelian(IDbConnection cn, int month, int year)
        {
            // The stored procedure receives Year, Month and this member's id, and returns one row
            // per program.
            return cn.Query<ViewDetailProgram>("[GetSummaryPembelian]", new { Year = year, Month = month, MemberID = memberID }, commandType: CommandType.StoredProcedure).ToList();
        }
        #endregion

        #region Promo
        /// <summary>
        /// One condition string drives both the page and the count, so the total matches the
        /// keyword filter. Sorting falls back to "PromoID Desc" when GetOrder rejects the request.
        /// </summary>
        public async Task<ApiResponseList<PromoView>> GetPromoListAsync(ApiRequestList value, CurrentUser currentUser)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // "1=1" lets the keyword clause always be appended with "and".
                var conditions = "where 1=1";
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    conditions += " and (Kode like @Keyword or Referensi like @Keyword)";
                }

                var args = new { Keyword = value.Keyword?.EncodeForLike() };
                // PageIndex is passed to SimpleCRUD's GetListPagedAsync as given.
                var data = await cn.GetListPagedAsync<Promo>(value.PageIndex, value.PageSize, conditions, GetOrder(value.SortCol, value.SortDir) ?? "PromoID Desc", args);
                var total = cn.RecordCount<Promo>(conditions, args);
                return new ApiResponseList<PromoView>
                {
                    Records = mapper.Map<List<PromoView>>(data.ToList()),
                    PageIndex = value.PageIndex,
                    PageSize = value.PageSize,
                    TotalRecords = total,
                    TotalRecordsFiltered = total
                };
            }
        }

        /// <summary>
        /// Inserts the promo and then its package links, and returns the new PromoID. Details
        /// inherit the promo's creation stamps.
        /// </summary>
        public async Task<int?> CreatePromoAsync(PromoCreate value)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                // If no key comes back, details are linked to PromoID 0.
                var promoID = await cn.InsertAsync(value.Promo);
                foreach (var detail in value.PromoDetails ?? new List<PromoDetail>())
                {
                    // Any PromoID sent with a detail is overwritten with the new promo's id.
                    detail.PromoID = promoID.GetValueOrDefault();
                    detail.CreatedBy = value.Promo.CreatedBy;
                    detail.CreatedDate = value.Promo.CreatedDate;
                    await cn.InsertAsync(detail);
                }
                return promoID;
            }
        }

        /// <summary>
        /// Copies the editable fields onto the stored promo and syncs its package links. Details
        /// are matched by PromoDetailID: matches are updated, the rest inserted, and stored ones
        /// missing from the request are deleted. It returns the promo update's result only.
        /// </summary>
        public async Task<int?> UpdatePromoAsync(PromoUpdate value)
        {
            var promo = value.Promo;
            var now = DateTime.UtcNow;
            using (IDbConnection cn = GetOpenConnection())
            {
                // An unknown PromoID leaves data null, and the next line throws.
                var data = cn.Get<Promo>(promo.PromoID);
                data.Kode = promo.Kode;
                data.Referensi = promo.Referensi;
                data.Jenis = promo.Jenis;
                data.Persentase = promo.Persentase;
                data.Nominal = promo.Nominal;
                data.Maksimal = promo.Maksimal;
                data.StatusID = promo.StatusID;
                data.Keterangan = promo.Keterangan;
                data.UpdatedBy = promo.UpdatedBy;
                data.UpdatedDate = now;
                int ret = await cn.UpdateAsync(data);

                // A null list counts as empty, so every stored detail is deleted.
                var details = value.PromoDetails ?? new List<PromoDetail>();
                var existing = cn.GetList<PromoDetail>("where PromoID=@PromoID", new { promo.PromoID }).ToList();
                foreach (var item in details)
                {
                    // A detail whose PromoDetailID is not among this promo's rows, such as 0 for a
                    // new one, is inserted.
                    var exist = existing.FirstOrDefault(x => x.PromoDetailID == item.PromoDetailID);
                    if (exist != null)
                    {
                        exist.PaketProgramID = item.PaketProgramID;
                        exist.UpdatedBy = promo.UpdatedBy;
                        exist.UpdatedDate = now;
                        await cn.UpdateAsync(exist);
                    }
                    else
                    {
                        // Inserted links always belong to this promo, whatever PromoID the request
                        // item carries.
                        await cn.InsertAsync(new PromoDetail { PromoID = promo.PromoID, PaketProgramID = item.PaketProgramID, CreatedBy = promo.UpdatedBy, CreatedDate = now });
                    }
                }

                // Deletion runs after the inserts, and is compared against the rows read before
                // them, so new links are not removed.
                foreach (var item in existing.Where(x => !details.Any(y => y.PromoDetailID == x.PromoDetailID)))
                {
                    await cn.DeleteAsync(item);
                }
                return ret;
            }
        }

        /// <summary>
        /// Deletes by key and returns SimpleCRUD's count of affected rows.
        /// </summary>
        public async Task<int?> DeletePromoAsync(int id)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                return await cn.DeleteAsync<Promo>(id);
            }
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise the mapped promo with its linked packages.
        /// </summary>
        public async Task<PromoView> GetPromoAsync(int id)
        {
            using (IDbConnection cn = GetOpenConnection())
            {
                var promo = mapper.Map<PromoView>(await cn.GetAsync<Promo>(id));
                if (promo != null)
                {
                    promo.PromoDetails = GetPromoDetails(cn, promo.PromoID);
                }
                return promo;
            }
        }

        // the active promo code applied to a package (id) bought at level jenis (2 reguler, 3 premium)
        public async Task<PromoUsingView> GetPromoAsync(string kode, int id, int jenis, int hargaPaketSebelumnya)
        {
            // Prices the promo for one package and level. It returns null when the code is not
            // active or not linked to the package, and leaves Potongan and HargaAkhir at 0 when
            // the level price is 0.
            using (IDbConnection cn = GetOpenConnection())
            {
                // Only active promos (StatusID 1) with this exact code qualify; if codes repeat,
                // the first returned is used.
                var promo = cn.GetList<Promo>("where Kode=@kode and StatusID=@StatusID", new { kode, StatusID = 1 }).FirstOrDefault();
                // The promo must list the package among its details.
                if (promo == null || !GetPromoDetails(cn, promo.PromoID).Any(x => x.PaketProgramID == id))
                {
                    return null;
                }

                var ret = new PromoUsingView
                {
                    PromoID = promo.PromoID,
                    Kode = promo.Kode,
                    Jenis = promo.Jenis,
                    Persentase = promo.Persentase,
                    Nominal = promo.Nominal,
                    HargaPaketSebelumnya = hargaPaketSebelumnya
                };
                // A missing package gives price 0, so no discount is computed.
                var paket = await cn.GetAsync<PaketProgram>(id);
                // Jenis 2 uses the regular price, 3 the premium price, and any other level 0.
                int hargaPaket = paket == null ? 0 : jenis == 2 ? paket.HargaReguler : jenis == 3 ? paket.HargaPremium : 0;
                if (hargaPaket > 0)
                {
                    // A percentage promo takes a share of the level price. A nominal promo takes
                    // its fixed amount, and any other promo type leaves Potongan at 0.
                    if (promo.Jenis == (int)ObsatoJenisPromoEnum.Persentase)
                    {
                        // Example: 10% of 250000 gives 25000.
                        ret.Potongan = hargaPaket * promo.Persentase.GetValueOrDefault() / 100;
                        // A Maksimal above 0 caps the discount, so 25000 with a cap of 20000
                        // becomes 20000. A Maksimal of 0 means no cap.
                        if (promo.Maksimal.GetValueOrDefault() > 0 && ret.Potongan > promo.Maksimal.GetValueOrDefault())
                            ret.Potongan = promo.Maksimal.GetValueOrDefault();
                    }
                    else if (promo.Jenis == (int)ObsatoJenisPromoEnum.Nominal)
                        ret.Potongan = promo.Nominal.GetValueOrDefault();
                    // The earlier payment is subtracted too, and the result never drops below 0.
                    // Example: 250000 - 20000 - 100000 gives 130000.
                    ret.HargaAkhir = Math.Max(0, hargaPaket - ret.Potongan - hargaPaketSebelumnya);
                }
                return ret;
            }
        }

        private List<PromoDetailView> GetPromoDetails(IDbConnection cn, int promoID)
        {
            const string sql = "select pd.*,pp.Nama as NamaPaket,pp.Tipe from PromoDetail pd left join PaketProgram pp on pd.PaketProgramID=pp.PaketProgramID where pd.PromoID=@promoID";
            return cn.Query<PromoDetailView>(sql, new { promoID }).ToList();
        }
        #endregion

        #region helper
        /// <summary>
        /// Totals are the number of records passed in, so paging callers get the page length; a
        /// null request gives PageIndex and PageSize 0.
        /// </summary>
        private ApiResponse<ApiResponseList<T>> ListResponse<T>(List<T> records, ApiRequestList value)
        {
            return new ApiResponse<ApiResponseList<T>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = new ApiResponseList<T> { Records = records, PageIndex = value?.PageIndex ?? 0, PageSize = value?.PageSize ?? 0, TotalRecords = records.Count, TotalRecordsFiltered = records.Count }
            };
        }

        /// <summary>
        /// Maps a purchase status and end date to a label and a CSS style; statuses without their
        /// own style keep "label-danger".
        /// </summary>
        private void SetStatusPaketBeli(int statusID, DateTime tanggalSelesai, out string statusName, out string statusStyle)
        {
            statusStyle = "label-danger";
            // DateTime.MinValue means no end date. A past end date makes "Telah Berakhir" whatever
            // the status is.
            if (tanggalSelesai != DateTime.MinValue && tanggalSelesai < DateTimeExtension.GetUTC())
            {
                statusName = "Telah Berakhir";
                statusStyle = "label-success";
            }
            else if (statusID == (int)ObsatoDataStatusEnum.WaitingPayment)
                statusName = "Belum Bayar";
            else if (statusID == (int)ObsatoDataStatusEnum.OnChecking)
            {
                statusName = "Menunggu Konfirmasi";
                statusStyle = "label-warning";
            }
            else if (statusID == (int)ObsatoDataStatusEnum.Ready)
            {
                statusName = "Ready";
                statusStyle = "label-info";
            }
            else if (statusID == (int)ObsatoDataStatusEnum.Canceled)
                statusName = "Dibatalkan";
            else
                statusName = "None";
        }

        /// <summary>
        /// Only 1 and 2 have labels; any other value gives empty name and style.
        /// </summary>
        private void SetJenisWaktu(int jenisWaktu, out string jenisWaktuName, out string jenisWaktuStyle)
        {
            jenisWaktuName = jenisWaktu == 1 ? "Terjadwal" : jenisWaktu == 2 ? "Per Pelajaran" : "";
            jenisWaktuStyle = jenisWaktu == 1 ? "label-warning" : jenisWaktu == 2 ? "label-info" : "";
        }

        /// <summary>
        /// Returns "column order" only for a plain identifier and asc or desc in any case, and null
        /// otherwise, so callers use their default order. Example: ("Nama", "DESC") gives "Nama
        /// DESC", while ("Nama", "up") gives null.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            // The identifier pattern keeps spaces, dots and punctuation out of the ORDER BY text.
            if (string.IsNullOrEmpty(column) || string.IsNullOrEmpty(order) || !Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*$")
                || !(order.Equals("asc", StringComparison.OrdinalIgnoreCase) || order.Equals("desc", StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return column + " " + order;
        }
        #endregion
    }
}
