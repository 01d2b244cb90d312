/*
 * Lists a student's purchased program packages with progress counts, and records new package
 * purchases, including bundles bought for several students by email. GetPaketKuCache reads
 * tryoutku rows joined to PaketProgram for the current student and member, then runs three count
 * queries per row to fill video, live-session and tryout totals. CreatePaketProgramBeli rejects
 * repeat purchases, validates bundle emails, prices the order from the package tier, quota and
 * promo, inserts one PaketProgramBeli row plus one PaketProgramBeliEmail row per email, and
 * removes a cache entry keyed by the student. CheckBundle passes a purchase to
 * CreateUpdateTryoutKu, once per stored bundle student or once for a single purchase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;


namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        /// <summary>
        /// Builds the student's package list newest first by CreatedDate. Each row is then enriched
        /// with status display fields and per-package totals, so each package costs three extra
        /// queries on the same open connection.
        /// </summary>
        public async Task<List<TryoutKuDTO>> GetPaketKuCache(ApiRequestList value, CurrentUser currentUser)
        {
            var result = new List<TryoutKuDTO>();             
            var orderby = string.Empty;
            
            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                // Scopes rows to the current student and member and always hides Canceled
                // purchases, whatever StatusIds holds.
                var additionalFilter = string.Format("where siswaID={0} and pb.statusID!={1} and pb.memberID={2}", currentUser.SiswaID, (int)Enum.GlobalDataStatusEnum.Canceled, currentUser.MemberID);
                // The status restriction is added only when at least one status is supplied. With
                // no statuses, every non-canceled status is returned.
                if (value.StatusIds != null && value.StatusIds.Count > 0)
                {
                    additionalFilter += " and pb.StatusId in @statusIds ";
                }
                var args = new
                {
                    itemskip = value.Skip,
                    itemTake = value.PageSize,
                    orderby = orderby,
                    statusIds = value.StatusIds
                };
                var sql = "select TryoutKuID,pb.SiswaID,pb.Harga,pb.StatusID,pb.CreatedBy,pb.CreatedDate,pb.PaketProgramID,pb.Jenis,p.Nama,p.MemberID,p.Keterangan,p.UrlImage,p.Tipe ";
                sql += " from tryoutku pb (nolock) inner join PaketProgram as p (nolock) on pb.PaketProgramID=p.PaketProgramID";
                sql = sql + " " + additionalFilter;
                sql += " order by CreatedDate desc";
                result = cn.Query<TryoutKuDTO>(sql, args).ToList();
                if(result.Count>0) 
                { 
                        foreach (var item in result)
                        {
                            string str_st, str_style, str_Code;
                            // Turns the numeric StatusID into the name, style and code the DTO
                            // exposes for display.
                            SetStatusPaketBeli(item.StatusID, out str_st , out str_style , out str_Code);
                            item.StatusName = str_st;
                            item.StatusStyle = str_style;
                            item.StatusCode = str_Code;
                         
                            // Dynamic Dapper row. COUNT(*) yields one row even for zero matches,
                            // so total is 0 rather than missing when a package has no videos.
                            var countDetailVideo = cn.Query("select count(*) as total from PaketProgramVideo where PaketProgramID = @id", new { id = item.PaketProgramID }).FirstOrDefault();
                            if (countDetailVideo != null)
                            {
                                item.TotalVideo = countDetailVideo.total;
                            }

                            // JadwalStreaming lives in the database named by dbName, so the join
                            // is fully qualified. count_finish counts sessions whose
                            // TanggalSelesai is at or before the current UTC time.
                            var countDetailKelas =  @"
                                        SELECT 
                                            COUNT(*) AS total_count,
                                            SUM(CASE WHEN js.TanggalSelesai <= GETUTCDATE() THEN 1 ELSE 0 END) AS count_finish
                                        FROM 
                                            PaketProgramStreaming pps
                                        inner join " + this.dbName + @".dbo.JadwalStreaming js on pps.JadwalStreamingID=js.JadwalStreamingID
                                        WHERE PaketProgramID = @id
                                    ";
                            
                    var paketProgramDetails = cn.Query(countDetailKelas, new { id = item.PaketProgramID }).FirstOrDefault();
                            if (paketProgramDetails != null)
                            {
                                item.TotalPertemuan = paketProgramDetails.total_count;
                                // SUM over zero joined rows returns NULL, so count_finish falls
                                // back to 0 for a package with no sessions.
                                item.TotalPertemuanSelesai = paketProgramDetails.count_finish ?? 0;
                                // Finished sessions as a whole percent. Example: 3 of 8 gives
                                // 37.5, which Math.Round's default midpoint-to-even rule makes 38.
                                // A zero total yields 0 instead of dividing by zero.
                                item.KelasOnlinePercentage = Math.Round(item.TotalPertemuan == 0 ? 0 : (item.TotalPertemuanSelesai * 100.0 / item.TotalPertemuan), 0);
                            }

                            // TotalTryout counts the package's PaketProgramDetail rows.
                            var countTryouts = cn.Query("select count(*) as total from PaketProgramDetail where PaketProgramID = @id", new { id = item.PaketProgramID }).FirstOrDefault();
                            if (countTryouts != null)
                            {
                                item.TotalTryout = countTryouts.total;
                            }
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates an order in WaitingPayment state. Validation failures return StatusCode 500 with
        /// a message. Unknown or already-purchased bundle emails surface as ApiException instead.
        /// </summary>
        public async Task<ApiResponse<PaketProgramBeliDTO>> CreatePaketProgramBeli(PaketProgramBeliDTO value, CurrentUser currentUser)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            var utcnow = DateTimeExtension.GetUTC();

            using (IDbConnection cn = GetOpenConnection("GLOBAL"))
            {
                //validasi beli paket program lebih dari 1
                int check = await cn.RecordCountAsync(new PaketProgramBeli() { CreatedBy = currentUser.UserID, Jenis = value.Jenis, PaketProgramID = value.PaketProgramID });
                // A second duplicate check goes through the student's tryoutku entries. A null
                // SiswaID is treated as 0.
                int order = await cn.RecordCountAsync(new TryoutKu() { SiswaID = currentUser.SiswaID.GetValueOrDefault(), Jenis = value.Jenis, PaketProgramID = value.PaketProgramID });
                if (check > 0 || order > 0)
                {
                    resp.StatusCode = 500;
                    resp.Message = "Kamu sudah mempunyai paket program ini";
                    return resp;
                }
                
                // An order counts as a bundle as soon as any email is supplied. Without emails,
                // both email checks below are skipped.
                var isBundle = (value.Emails != null && value.Emails.Any());
                if (!value.SkipEmailValidation && isBundle)
                {
                    // Full check: every email must resolve to a student who has not already bought
                    // this package and Jenis.
                    await CheckEmail(value, currentUser);
                }
                else if (isBundle)
                {
                    // With SkipEmailValidation, only existence is checked. The first email with no
                    // matching student aborts the order.
                    var missing = value.Emails.FirstOrDefault(e => siswaManager.GetByUsername(e.Email, currentUser.MemberID) == null);
                    if (missing != null)
                    {
                        throw new ApiException("Email " + missing.Email + "  tidak ditemukan");
                    }
                }

                //Get Harga Awal
                int hargaAwal = 0;
                int harga = 0;

                int hargaToi = 0;
                int potongan = 0;
                var data = cn.Get<PaketProgram>(value.PaketProgramID);
                if (data == null)
                {
                    resp.StatusCode = 500;
                    resp.Message = "Paket Program tidak ditemukan!";
                    return resp;
                }
                //abaikan harga awal paketprogram, hanya buat dummi awal saja
                if (value.Jenis == 2)
                {
                    // Jenis 2 charges the regular price as is.
                    hargaAwal = data.HargaReguler;
                    harga = hargaAwal;
                }
                else if (value.Jenis == 3)
                {
                    // Jenis 3 is priced as an upgrade: the premium price minus the hargaAwal of
                    // the user's Jenis 2 purchase of the same package. Example: premium 300000 and
                    // a regular hargaAwal of 100000 give harga 200000. With no regular purchase,
                    // LastOrDefault gives 0 and the full premium is charged. Any other Jenis
                    // leaves both prices at 0.
                    hargaAwal = data.HargaPremium;
                    hargaToi = cn.Query<int>("select hargaAwal from PaketProgramBeli where jenis=2 and CreatedBy=@CreatedBy and PaketProgramID=@PaketProgramID", new { CreatedBy = currentUser.UserID, PaketProgramID = value.PaketProgramID }).LastOrDefault();
                    harga = hargaAwal - hargaToi;
                }
                var totalEmail = value.Emails is null ? 0 : value.Emails.Count;
                // Quota is enforced only when the package has a positive Kuota and
                // SkipEmailValidation is set. Example: Kuota 10 with 8 reserved leaves 2, so a
                // 3-email order is refused with "hanya tersisa 2".
                if (value.SkipEmailValidation)
                {
                    //jika paket berkata kuota dan kuota diisi maka cek kuota
                    if (data.Kuota != null && data.Kuota > 0)
                    {
                        var totalOrder = data.Kuota;
                        int reseved = GetKuotaReseved(data.PaketProgramID, currentUser);
                        var sisaKapasitas = totalOrder - reseved;
                        if (sisaKapasitas < totalEmail)
                        {
                            resp.StatusCode = 500;
                            resp.Message = string.Format("Kuota tidak terpenuhi, hanya tersisa {0}!", sisaKapasitas);
                            return resp;
                        }
                    }
                }
                
                //Get Harga dan Potongan SiSwa Jika Ada Promo
                int? promoid = null;
                // Promos apply only above Jenis 1. hargaToi is passed so the promo can be priced
                // against the upgrade. A code that resolves to nothing rejects the whole order
                // rather than ignoring the code.
                if (!string.IsNullOrEmpty(value.PromoKode) && value.Jenis > 1) 
                {
                    var promoViewHeader =await promoManager.GetPromoAsync(value.PromoKode, value.PaketProgramID, value.Jenis, hargaToi, currentUser);
                    if (promoViewHeader != null)
                    {
                        promoid = promoViewHeader.PromoID;
                        potongan = Convert.ToInt32(promoViewHeader.Potongan);
                        // A valid promo replaces the tier price with its final price and records
                        // its discount.
                        harga = Convert.ToInt32(promoViewHeader.HargaAkhir);
                    }
                    else
                    {
                        resp.StatusCode = 500;
                        resp.Message = "Kode Promo tidak ditemukan!";
                        return resp;
                    }
                }
                  
                // Prices computed so far are per seat and are multiplied by the email count.
                // Example: harga 200000 with 3 emails stores 600000. Orders without emails keep
                // the single price.
                if (totalEmail > 0)
                {
                    hargaAwal = hargaAwal * totalEmail;
                    harga = harga * totalEmail;
                    potongan = potongan * totalEmail;
                }

                // The payment window is one day from now. PromoKode is stored only when a promo
                // actually resolved.
                var insertedId = await cn.InsertAsync(new PaketProgramBeli()
                {
                    PaketProgramID = value.PaketProgramID,
                    SiswaID = currentUser.SiswaID.GetValueOrDefault(),
                    StatusID = (int)Enum.GlobalDataStatusEnum.WaitingPayment,
                    HargaAwal = hargaAwal,
                    Potongan = potongan,
                    Harga = harga,
                    PromoID = promoid,
                    PromoKode = !promoid.HasValue?string.Empty: value.PromoKode,
                    Jenis = value.Jenis,
                    MetodeBayar = value.MetodeBayar,
                    IsBundle = isBundle,
                    OrderTransaction = value.OrderTransaction,
                    TokenTransaction = value.TokenTransaction,
                    StatusTransaction = value.StatusTransaction,
                    ExpiredTransaction = DateTime.UtcNow.AddDays(1),
                    MemberID = currentUser.MemberID,
                    CreatedBy = currentUser.UserID,
                    CreatedDate = utcnow

                });
                if (value.Emails != null)
                {
                    foreach (var email in value.Emails)
                    {
                        // Each bundle row is linked to the new purchase and gets its own GUID
                        // code. The student is looked up again by username, so an email must still
                        // resolve at this point.
                        email.SiswaID = siswaManager.GetByUsername(email.Email, currentUser.MemberID).SiswaID; ;
                        email.PaketProgramBeliID = insertedId.GetValueOrDefault();
                        email.MemberID = currentUser.MemberID;
                        email.CreatedBy = currentUser.UserID;
                        email.CreatedDate = utcnow;
                        email.KodeUnik = Guid.NewGuid().ToString();
                        await cn.InsertAsync(email);
                    }
                }

                // Re-reads the inserted row with the package name joined in, so the response
                // carries the stored values.
                string sql = @"SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID where pb.paketProgramBeliID=@paketProgramBeliID";
                var paketbeli = cn.QueryFirstOrDefault<PaketProgramBeliDTO>(sql, new { paketProgramBeliID = insertedId });
                //remove track cache

                cache.Remove(string.Format($"tryoutku#{currentUser.SiswaID}"));
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = paketbeli;

                return resp;

            }

        }

        /// <summary>
        /// Checks emails in order and throws on the first one that has no student or whose student
        /// already has a purchase of this package and Jenis. A fresh connection is opened for each
        /// email.
        /// </summary>
        private async Task CheckEmail(PaketProgramBeliDTO value, CurrentUser currentUser)
        {
            foreach (var item in value.Emails)
            {
                var student = this.siswaManager.GetByUsername(item.Email, currentUser.MemberID);
                if (student == null)
                {
                    throw new ApiException("Email " + item.Email + "  tidak ditemukan");
                }
                using (IDbConnection cn = GetOpenConnection("GLOBAL"))
                {
                    int check = await cn.RecordCountAsync(new PaketProgramBeli() { SiswaID = student.SiswaID, Jenis = value.Jenis, PaketProgramID = value.PaketProgramID });
                    if (check > 0)
                    {
                        throw new ApiException("Email " + item.Email + "  sudah pernah membeli");
                    }
                }


            }
        }

        /// <summary>
        /// A bundle fans out to one CreateUpdateTryoutKu call per stored email student, each
        /// receiving the purchase's IDs, Jenis and Harga unchanged. A bundle with no stored email
        /// rows creates nothing. A non-bundle purchase is passed through as is.
        /// </summary>
        private async Task CheckBundle(PaketProgramBeli beli, CurrentUser currentUser)
        {
            if (beli.IsBundle)
            {
                using (IDbConnection cn = GetOpenConnection("GLOBAL"))
                {
                    // Only SiswaID is selected, so the other fields of each PaketProgramBeliEmail
                    // stay at their defaults. Rows are further limited to the current member.
                    var emails = cn.Query<PaketProgramBeliEmail>("Select SiswaID From PaketProgramBeliEmail where PaketProgramBeliID=@PaketProgramBeliID and MemberID=@MemberID", new { PaketProgramBeliID = beli.PaketProgramBeliID, MemberID = currentUser.MemberID }).ToList();
                    if (emails.Count > 0)
                    {
                        foreach (var item2 in emails)
                        {
                            await this.CreateUpdateTryoutKu(new PaketProgramBeli()
                            {
                                SiswaID = item2.SiswaID,
                                PaketProgramBeliID = beli.PaketProgramBeliID,
                                PaketProgramID = beli.PaketProgramID,
                                Jenis = beli.Jenis,
                                Harga = beli.Harga
                            }, currentUser);
                        }
                    }
                }

            }
            else
                await this.CreateUpdateTryoutKu(beli, currentUser);
        }
    }
}
