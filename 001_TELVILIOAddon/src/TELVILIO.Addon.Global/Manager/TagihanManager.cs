/*
 * Creates and reads payment bills for a member's package purchase (PaketProgramBeli), choosing a
 * channel from the purchase's MetodeBayar: 3 builds a BSI virtual-account bill, 4 a Mandiri
 * virtual-account bill, and 5 a Mandiri QRIS code requested through ClientService. Each public
 * method first loads the purchase limited to the caller's MemberID, and a channel runs only while
 * StatusID is 1. The BSI and Mandiri paths insert a local bill row. All three creation paths then
 * write the order id, token and expiry onto both the purchase row and the returned DTO.
 * GetTagihanBayar relies on creation having run first for QRIS, since its inquiry uses the
 * TokenTransaction that creation stored.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global.Manager
{
    public class TagihanManager
    {
        private readonly string GlobalConnectionString;
        private readonly MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly SiswaManager siswaManager;
        private readonly MemberManager memberManager;
        /// <summary>
        /// Flat fee per BSI bill, taken out of the price rather than added to it: a Harga of 150000
        /// gives NominalTagihan 148000 and BiayaAdmin 2000.
        /// </summary>
        private readonly int biayaAdminBsi = 2000; //biaya admin bsi
        /// <summary>
        /// SiswaManager and MemberManager are built once here without the connection string, while
        /// PaketProgramManager is created per call with GlobalConnectionString.
        /// </summary>
        public TagihanManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;

            this.cache = MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
            siswaManager = new SiswaManager();
            memberManager = new MemberManager();
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose. The dialect
        /// is set on SimpleCRUD's static configuration before each open, so that Get and
        /// UpdateAsync build SQL Server syntax.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var connection = new SqlConnection(GlobalConnectionString);

            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);

            connection.Open();
            return connection;
        }

        /// <summary>
        /// Loads the purchase and, while StatusID is 1, issues the bill for its payment method; any
        /// other method or status returns the row as loaded. Creation does not change StatusID, so
        /// a second call for the same purchase runs the channel again.
        /// </summary>
        public async Task<PaketProgramBeliDTO> CreateTagihanBayarAsync(int paketProgramBeliId, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                // The join only adds the package name. The MemberID filter means a purchase id
                // that belongs to another member yields no row. with(nolock) reads without waiting
                // on locks, so uncommitted changes can be seen.
                var sql = "SELECT pb.*,p.nama FROM PaketProgramBeli  pb with(nolock) left join PaketProgram p with(nolock) on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@paketProgramBeliId and pb.MemberID=@MemberID";
                var data = connection.QueryFirstOrDefault<PaketProgramBeliDTO>(sql, new { paketProgramBeliId, MemberID = currentUser.MemberID });
                if (data.MetodeBayar == 3 && data.StatusID == 1)
                {
                    // Each channel method opens a second connection while this one is still open.
                    // It returns the same DTO with its transaction fields filled.
                    data = await CreateTagihanBsi(data, currentUser);
                }
                else if (data.MetodeBayar == 4 && data.StatusID == 1)
                {
                    data = await CreateTagihanMandiri(data, currentUser);
                }
                else if (data.MetodeBayar == 5 && data.StatusID == 1)
                {
                    data = await CreateTagihanMandiriQris(data, currentUser);
                }
                return data;
            }
        }
        /// <summary>
        /// Returns the purchase as stored for methods 3 and 4. For method 5 with StatusID 1, it
        /// also attaches live QRIS data from the gateway.
        /// </summary>
        public async Task<PaketProgramBeliDTO> GetTagihanBayar(int paketProgramBeliId, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                var sql = "SELECT pb.*,p.nama FROM PaketProgramBeli  pb with(nolock) left join PaketProgram p with(nolock) on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@paketProgramBeliId and pb.MemberID=@MemberID";
                var data = connection.QueryFirstOrDefault<PaketProgramBeliDTO>(sql, new { paketProgramBeliId, MemberID = currentUser.MemberID });
                if (data.MetodeBayar == 3 && data.StatusID == 1)
                {
                }
                else if (data.MetodeBayar == 4 && data.StatusID == 1)
                {
                }
                else if (data.MetodeBayar == 5 && data.StatusID == 1)
                {
                    data = await GetTagihanMandiriQris(data, currentUser);
                }
                return data;
            }
        }

        /// <summary>
        /// Needs the package for its name, the current user's student record for email and name,
        /// and the member for its code before building the bill.
        /// </summary>
        private async Task<PaketProgramBeliDTO> CreateTagihanBsi(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                var now = DateTime.UtcNow;
                var nowInMinutes = now.Minute;
                var nowInSeconds = now.Second;
                var PaketProgramManager = new PaketProgramManager(GlobalConnectionString);
                var paketProgram = await PaketProgramManager.GetById(paketProgramBeli.PaketProgramID, currentUser);
                var siswa = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID);
                int period;
                // Validity of the virtual account in hours, read from app settings; a missing or
                // non-integer value falls back to 1 hour.
                if (!int.TryParse(ConfigurationManager.AppSettings["ActivePeriodBSIVa"], out period)) period = 1;
                // Expiry is counted from when the purchase was created, not from now. A purchase
                // made 30 minutes ago with a period of 1 therefore has 30 minutes left. The
                // current UTC time is used only when CreatedDate is null.
                DateTime createdAt = paketProgramBeli.CreatedDate != null ? (DateTime) paketProgramBeli.CreatedDate : DateTime.UtcNow;
                DateTime expiredTransaction = createdAt.AddHours(period);
                var Member = memberManager.GetById(currentUser.MemberID);

                // Purchase id padded to at least seven digits, so 42 becomes 0000042; the same
                // string serves as both invoice id and token.
                var orderId = paketProgramBeli.PaketProgramBeliID.ToString("0000000");
                var tagihanBayar = new TagihanBayarBsi
                {
                    IdInvoice = orderId,
                    TokenTransaction = orderId,
                    Email = siswa.Email,
                    PaketProgramBeliID = paketProgramBeli.PaketProgramBeliID,
                    NamaSiswa = siswa.Nama,
                    PaketProgramNama = paketProgram.Nama,
                    StatusPembayaranId = 0,
                    StatusPembayaranNama = GlobalStatusTagihan.BelumBayar.ToString(),
                    NominalTagihan = paketProgramBeli.Harga - biayaAdminBsi,
                    BiayaAdmin = biayaAdminBsi,
                    ExpiredTagihan = expiredTransaction,
                    MemberID = paketProgramBeli.MemberID,
                    MemberKode = Member.Kode,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = createdAt
                };
                // The bill row is inserted before the purchase is updated. The two writes are
                // separate statements on one connection, with no transaction around them.
                await connection.InsertAsync(tagihanBayar);
                // Reloads the full entity by key so that UpdateAsync writes back every column with
                // its current value and only the transaction fields change.
                var existing = SimpleCRUD.Get<PaketProgramBeli>(connection, paketProgramBeli.PaketProgramBeliID);
                existing.OrderTransaction = orderId;
                existing.StatusTransaction = 0; //committed
                existing.TokenTransaction = orderId;
                existing.ExpiredTransaction = expiredTransaction;
                existing.UpdatedBy = currentUser.UserID;
                // UpdatedDate takes createdAt, the purchase creation time, not the current time.
                existing.UpdatedDate = createdAt;
                var update = await SimpleCRUD.UpdateAsync(connection, existing);
                // Copies the new values onto the DTO so the caller sees them without another
                // query.
                paketProgramBeli.OrderTransaction = existing.OrderTransaction;
                paketProgramBeli.StatusTransaction = existing.StatusTransaction;
                paketProgramBeli.TokenTransaction = existing.TokenTransaction;
                paketProgramBeli.ExpiredTransaction = existing.ExpiredTransaction;
                return paketProgramBeli;
            }
        }
        /// <summary>
        /// Same flow as the BSI path, but with its own period setting, no admin fee (NominalTagihan
        /// is the full Harga) and a Mandiri bill entity.
        /// </summary>
        private async Task<PaketProgramBeliDTO> CreateTagihanMandiri(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                var now = DateTime.UtcNow;
                var nowInMinutes = now.Minute;
                var nowInSeconds = now.Second;
                var PaketProgramManager = new PaketProgramManager(GlobalConnectionString);
                var paketProgram = await PaketProgramManager.GetById(paketProgramBeli.PaketProgramID, currentUser);
                var siswa = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID);
                int period;
                if (!int.TryParse(ConfigurationManager.AppSettings["ActivePeriodMandiriVa"], out period)) period = 1;
                DateTime createdAt = paketProgramBeli.CreatedDate != null ? (DateTime)paketProgramBeli.CreatedDate : DateTime.UtcNow;
                DateTime expiredTransaction = createdAt.AddHours(period);
                var Member = memberManager.GetById(currentUser.MemberID);

                // The virtual account number is the member's MandiriBiller prefix followed by the
                // purchase id padded to nine digits, so id 42 gives the prefix plus 000000042.
                var orderId = Member.MandiriBiller + paketProgramBeli.PaketProgramBeliID.ToString("000000000");
                var tagihanBayar = new TagihanBayarMandiri
                {
                    IdInvoice = orderId,
                    TokenTransaction = orderId,
                    Email = siswa.Email,
                    PaketProgramBeliID = paketProgramBeli.PaketProgramBeliID,
                    NamaSiswa = siswa.Nama,
                    PaketProgramNama = paketProgram.Nama,
                    StatusPembayaranId = 0,
                    StatusPembayaranNama = GlobalStatusTagihan.BelumBayar.ToString(),
                    NominalTagihan = paketProgramBeli.Harga,
                    BiayaAdmin = 0,
                    ExpiredTagihan = expiredTransaction,
                    MemberID = paketProgramBeli.MemberID,
                    MemberKode = Member.Kode,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = createdAt
                };
                await connection.InsertAsync(tagihanBayar);
                var existing = SimpleCRUD.Get<PaketProgramBeli>(connection, paketProgramBeli.PaketProgramBeliID);
                existing.OrderTransaction = orderId;
                existing.StatusTransaction = 0; //committed
                existing.TokenTransaction = orderId;
                existing.ExpiredTransaction = expiredTransaction;
                existing.UpdatedBy = currentUser.UserID;
                existing.UpdatedDate = createdAt;
                var update = await SimpleCRUD.UpdateAsync(connection, existing);
                paketProgramBeli.OrderTransaction = existing.OrderTransaction;
                paketProgramBeli.StatusTransaction = existing.StatusTransaction;
                paketProgramBeli.TokenTransaction = existing.TokenTransaction;
                paketProgramBeli.ExpiredTransaction = existing.ExpiredTransaction;
                return paketProgramBeli;
            }
        }
        /// <summary>
        /// QRIS path: no local bill row is inserted; a QR code is requested from the gateway and
        /// only the purchase row is updated. Expiry is fixed at createdAt plus one hour, with no
        /// app setting.
        /// </summary>
        private async Task<PaketProgramBeliDTO> CreateTagihanMandiriQris(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection())
            {
                var now = DateTime.UtcNow;
                var nowInMinutes = now.Minute;
                var nowInSeconds = now.Second;
                var PaketProgramManager = new PaketProgramManager(GlobalConnectionString);
                var siswa = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID);
                DateTime createdAt = paketProgramBeli.CreatedDate != null ? (DateTime)paketProgramBeli.CreatedDate : DateTime.UtcNow;
                DateTime expiredTransaction = createdAt.AddHours(1);

                MandiriQrisResponse MandiriQrisResponse;
                //request
                var orderId = paketProgramBeli.PaketProgramBeliID.ToString("000000000000000");
                var webService = new ClientService();
                var MandiriQrisGenerate = new MandiriQrisRequest();
                MandiriQrisGenerate.PaketProgramBeliID = paketProgramBeli.PaketProgramBeliID;
                MandiriQrisGenerate.MemberID = currentUser.MemberID;
                // A null UserID is sent as 0.
                MandiriQrisGenerate.UserID = currentUser.UserID.GetValueOrDefault();
                MandiriQrisGenerate.Amount = new Common.Models.Amount()
                {
                    Value = paketProgramBeli.Harga.ToString()
                };
                MandiriQrisGenerate.FeeAmount = new Common.Models.Amount()
                {
                    Value = "0"
                };
                // The request carries the purchase's ExpiredTransaction as loaded; the row is
                // given createdAt plus one hour only after the call.
                MandiriQrisGenerate.Expired = paketProgramBeli.ExpiredTransaction;
                MandiriQrisGenerate.PartnerReferenceNo = orderId;
                MandiriQrisGenerate.SiswaID = siswa.SiswaID;
                MandiriQrisGenerate.SiswaName = siswa.Nama;

                //response
                MandiriQrisResponse = await webService.MandiriQrisGenerate(MandiriQrisGenerate);

                var existing = SimpleCRUD.Get<PaketProgramBeli>(connection, paketProgramBeli.PaketProgramBeliID);
                existing.OrderTransaction = orderId;
                existing.StatusTransaction = 0; //committed
                // Unlike the virtual-account paths, the token here is the gateway's ReferenceNo
                // rather than the order id. GetTagihanMandiriQris later queries with it.
                existing.TokenTransaction = MandiriQrisResponse.ReferenceNo;
                existing.ExpiredTransaction = expiredTransaction;
                existing.UpdatedBy = currentUser.UserID;
                existing.UpdatedDate = createdAt;
                var update = await SimpleCRUD.UpdateAsync(connection, existing);
                paketProgramBeli.OrderTransaction = existing.OrderTransaction;
                paketProgramBeli.StatusTransaction = existing.StatusTransaction;
                paketProgramBeli.TokenTransaction = existing.TokenTransaction;
                paketProgramBeli.ExpiredTransaction = existing.ExpiredTransaction;
                return paketProgramBeli;
            }
        }
        /// <summary>
        /// Asks the gateway for the current state of the QR code using the stored token and
        /// attaches the whole response to the DTO. Nothing is written to the database.
        /// </summary>
        private async Task<PaketProgramBeliDTO> GetTagihanMandiriQris(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            var webService = new ClientService();
            var MandiriQrisInquiry = new MandiriQrisInquiry();
            MandiriQrisInquiry.OriginalReferenceNo = paketProgramBeli.TokenTransaction;
            //response
            var MandiriQrisResponse = await webService.MandiriQrisInquiry(MandiriQrisInquiry);
            paketProgramBeli.MandiriQrisData = MandiriQrisResponse;
            return paketProgramBeli;
        }
    }
}
