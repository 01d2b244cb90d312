/*
 * Registers pendaftar records, confirms them by token into siswa records, and builds exam
 * rankings. It keeps two connection strings and opens a fresh SQL Server connection for each
 * operation through GetOpenConnection; the manager objects built at construction supply the rest
 * of the data. CreatePendaftarAsync checks the member, email and promo, inserts a Pendaftar with a
 * random token, and then confirms it at once through Konfirmasi, sends the token by WhatsApp, or
 * emails it. Konfirmasi moves the Pendaftar to the confirmed status and creates the siswa through
 * the other connection. GetRanking either reads prenumbered rows (jenis 3) or computes scores from
 * absensi and nilai, then attaches passing details to every record.
 */
using AutoMapper.Configuration;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        #region constructor
        /// <summary>
        /// Used only when GetOpenConnection receives the exact db name it tests for; every other
        /// name falls through to GlobalConnectionString.
        /// </summary>
        private readonly string TELVILIOConnectionString;
        private readonly string GlobalConnectionString;
        /// <summary>
        /// Spliced into the jenis 3 ranking query as a three-part name, so that query joins this
        /// database's Siswa table from the global connection and needs both databases on the same
        /// server.
        /// </summary>
        private readonly string dbName = "telvilio_obsato";
        /// <summary>
        /// MemoryCache.Default is one process-wide instance, so any entry stored through it is
        /// shared by every GlobalService object.
        /// </summary>
        private readonly MemoryCache cache = MemoryCache.Default;
        private readonly JadwalUjianManager jadwalUjianManager = new JadwalUjianManager();
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
        private readonly JadwalUjianNilaiManager jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
        private readonly JadwalStreamingManager jadwalStreamingManager = new JadwalStreamingManager();
        private readonly PaketManager paketManager = new PaketManager();
        private readonly SiswaManager siswaManager = new SiswaManager();
        private readonly MemberManager memberManager = new MemberManager();
        private readonly UserManager userManager = new UserManager();
        private readonly ReportManager reportManager = new ReportManager();
        /// <summary>
        /// These three are assigned in the constructor because they take the global connection
        /// string; the managers above are built with no arguments.
        /// </summary>
        private readonly PromoManager promoManager;
        private readonly TryoutKuManager tryoutKuManager;
        private readonly DaftarResiManager daftarResiManager;

        /// <summary>
        /// telvilioConnString feeds one connection choice, and globConnString feeds the other plus
        /// the promo, tryout and resi managers.
        /// </summary>
        public GlobalService(string telvilioConnString, string globConnString, string kantongConnString)
        {
            this.TELVILIOConnectionString = telvilioConnString;
            this.GlobalConnectionString = globConnString;
            promoManager = new PromoManager(globConnString);
            tryoutKuManager = new TryoutKuManager(globConnString);
            daftarResiManager = new DaftarResiManager(globConnString);
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose, as every
        /// caller here does with using. The dialect is set on each call, before any SimpleCRUD call
        /// such as the InsertAsync in CreatePendaftarAsync uses the connection.
        /// </summary>
        private IDbConnection GetOpenConnection(string db)
        {
            IDbConnection connection;
            if (db == "TELVILIO")
                connection = new SqlConnection(TELVILIOConnectionString);
            else
                connection = new SqlConnection(GlobalConnectionString);
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Passing rows for the whole member, later matched to each ranking record by SiswaID.
        /// </summary>
        private List<SiswaWithPassingDTO> GetDataPassing(int memberID)
        {
            return reportManager.GetSiswaWithPassing(memberID);
        }
        #endregion

        /// <summary>
        /// Builds ranking rows for one paket or one jadwal ujian. The jenis value picks between a
        /// query over precomputed results and an in-memory calculation. Both paths end by filling
        /// DetailPassing from the member's passing data.
        /// </summary>
        public List<RankingDTO> GetRanking(RankingRequestDTO request,CurrentUser currentUser)
        {
            var Id = request.Id;
            var keyword =request.Keyword;
            var withDetail = request.WithDetail;
            var jenis = request.Jenis;
            var memberId = currentUser.MemberID;
            var jadwalUjianId = request.JadwalUjianID;
            PaketDTO pakets = new PaketDTO();
            List<RankingDTO> rankingDtos;
            // Starts as the request's paket Id. A positive JadwalUjianID overrides both paket and
            // jenis with the jadwal's own values, 0 when null. For example, JadwalUjianID 7 whose
            // jadwal has PaketID 12 and Jenis 3 loads paket 12 and takes the jenis 3 path even if
            // the request said 15.
            var getPaketId =Id;
            if (jadwalUjianId > 0)
            {
                var jadwalUjian =jadwalUjianManager.GetById(request.JadwalUjianID,memberId);
                getPaketId =jadwalUjian.PaketID!=null? jadwalUjian.PaketID.GetValueOrDefault():0;
                jenis =jadwalUjian.Jenis!=null? jadwalUjian.Jenis.GetValueOrDefault():0;
            }
            pakets =paketManager.GetById(getPaketId,memberId);
            rankingDtos = new List<RankingDTO>();
            // Loaded once for the member before branching, because both paths use it in the final
            // loop.
            var passingsDtos =GetDataPassing(currentUser.MemberID); 
            using (var connection = GetOpenConnection("GLOBAL"))
            {
                // Jenis 3 reads rows already stored in TempTryoutKuHasilPaket and lets ROW_NUMBER
                // over Nilai descending assign Ranking, so tied scores still get distinct
                // consecutive numbers.
                if (jenis == 3)
                {
                    string query = @"SELECT * FROM ( SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,temp.SiswaID,temp.JadwalUjianID,temp.Nilai,temp.HasilStatus,temp.NamaSiswa,temp.NamaUniversitas,temp.Jurusan from TempTryoutKuHasilPaket  temp ";
                    query = query + " inner join " + dbName + ".dbo.Siswa s on temp.SiswaID=s.SiswaID where 1=1";
                    // Role code "C" narrows the rows to the current user's CabangID.
                    if (currentUser.RoleCode == "C")
                    {
                        query += string.Format(" and s.CabangID={0}", currentUser.CabangID);
                    }

                    if (Id > 0)
                    {
                        query += string.Format(" and  temp.PaketID={0}  ", Id);
                    }

                    if (jadwalUjianId > 0)
                    {
                        query += string.Format(" and temp.JadwalUjianID={0}  ", jadwalUjianId);
                    }

                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // The keyword matches a substring of s.Nama or an exact s.Prefix.
                        query = query + "  and (s.Nama LIKE '%' + @keyword + '%' or s.Prefix=@keyword) ";
                    }

                    query += " ) A ";
                    rankingDtos = connection.Query<RankingDTO>(query, new { Id, keyword }).ToList();

                    if (rankingDtos != null && rankingDtos.Any())
                    {
                        // Distinct jadwal ids of the returned rows, comma joined for the IN list;
                        // rows with ids 4, 4 and 9 give "4,9".
                        var jadwalUjianIds = rankingDtos.GroupBy(x => x.JadwalUjianID).Select(x => x.Key).ToList();
                        var jadwalUjianIdInString = string.Join(",", jadwalUjianIds.Select(x => x.ToString()).ToArray());
                        if (withDetail)
                        {
                            // Per-subject detail rows for those jadwal, narrowed by NamaSiswa only
                            // when a keyword is present.
                            query = "SELECT PelajaranID,NamaPelajaran,NilaiUTBK,Benar,Salah,SiswaID,PaketPelajaranID FROM TempNilaiUjianUTBK WHERE JadwalUjianID in (" + jadwalUjianIdInString + ") And (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )";

                            var rankingDetails = connection.Query<RankingDetailDTO>(query, new { keyword }).ToList();
                            foreach (var record in rankingDtos)
                            {
                                var details = rankingDetails.Where(x => x.SiswaID == record.SiswaID).ToList();
                                var finalDetails = new List<RankingDetailDTO>();
                                // Details follow the paket's DataPaketPelajaran order, with one
                                // entry per paket pelajaran, so every record has the same subject
                                // list. A paket with three pelajaran where the siswa has rows for
                                // two gives two stored entries plus one zero-filled entry.
                                foreach (var paketPelajaran in pakets.DataPaketPelajaran)
                                {
                                    var existDetail = details.FirstOrDefault(x => x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                                    if (existDetail != null)
                                    {
                                        finalDetails.Add(existDetail);
                                    }
                                    else
                                    {
                                        finalDetails.Add(new RankingDetailDTO
                                        {
                                            PaketPelajaranID = paketPelajaran.PaketPelajaranID,
                                            PelajaranID = paketPelajaran.PelajaranID,
                                            NamaPelajaran = paketPelajaran.NamaPelajaran,
                                            Benar = 0,
                                            Salah = 0,
                                            NilaiUTBK = 0,
                                        });
                                    }
                                }
                                record.Details = finalDetails;
                            }
                        }
                    }
                }
                else
                {
                    // Other jenis values compute scores here from absensi and nilai records
                    // instead of a stored result table.
                    var paketPelajarans = pakets.DataPaketPelajaran.ToList();
                    var paketPelajaranIds = paketPelajarans.Select(x => x.PaketPelajaranID).ToList();
                    var jadwalUjianAbsensis = new List<JadwalUjianAbsensiDTO>();
                    // A positive paket Id selects absensi by paket, by cabang as well for role C,
                    // and passes the keyword. Otherwise absensi come from the jadwal ujian id,
                    // with no keyword.
                    if (Id > 0)
                    {
                        if (currentUser.RoleCode == "C")
                        {
                            jadwalUjianAbsensis = jadwalUjianAbsensiManager.GetByPaketByCabang(Id, memberId,currentUser.CabangID.GetValueOrDefault(),request.Keyword);
                        }
                        else
                        {
                            jadwalUjianAbsensis = jadwalUjianAbsensiManager.GetByPaketId(Id, memberId, request.Keyword);
                        }
                    }
                    else
                    {
                        jadwalUjianAbsensis = jadwalUjianAbsensiManager.GetByJadwalUjianID(jadwalUjianId, memberId);
                    }

                    // A null SiswaID becomes 0 in this list.
                    var siswaIds = jadwalUjianAbsensis.Select(x => x.SiswaID.GetValueOrDefault()).ToList();

                    var jadwalUjianNilais = jadwalUjianNilaiManager.GetByPaketPelajaranIds(paketPelajaranIds,memberId, siswaIds);

                    // passing is the sum of the subjects' Passing values, with nulls skipped by
                    // the nullable Sum. totalSoal starts as the sum of all JumlahSoal.
                    var passing = paketPelajarans.Sum(x => x.Passing).GetValueOrDefault();
                    var totalSoal = paketPelajarans.Sum(x => x.JumlahSoal);
                    foreach (var item in jadwalUjianAbsensis)
                    {
                        var details = jadwalUjianNilais.Where(x => x.SiswaID == item.SiswaID).ToList();
                        // Sum over nullable Skor skips nulls and returns 0 for a siswa with no
                        // nilai rows, so nilai is 0 then.
                        var nilai = details.Sum(x => x.Skor).Value;

                        // Jenis 15 replaces the skor sum with the percentage of correct answers.
                        // Benar is summed over all of the siswa's rows. The divisor is the soal
                        // count of the chosen pilihan subjects, or of the whole paket when none
                        // are chosen.
                        if (jenis == 15)
                        {
                            //ambil paketPelajaraanIds yg dari pilihan saja
                            var pilihanPelajaranIds = new List<int>();
                            if (item.PilihanPelajaran1 != null)
                            {
                                pilihanPelajaranIds.Add(item.PilihanPelajaran1.GetValueOrDefault());
                            }

                            if (item.PilihanPelajaran2 != null)
                            {
                                pilihanPelajaranIds.Add(item.PilihanPelajaran2.GetValueOrDefault());
                            }

                            //jika pilihanPelajaran1 & pilihanPelajaran2 != null maka hitung benar / ambil totalSoal stlh dapat pilihain pelajaranyg dipilih
                            totalSoal = paketPelajarans.Sum(x => x.JumlahSoal);
                            // totalSoal is reset just above for each siswa, because it is shared
                            // across iterations; without the reset, one siswa's pilihan total
                            // would carry over to the next.
                            if (pilihanPelajaranIds.Count > 0)
                            {
                                totalSoal = paketPelajarans.Where(z => pilihanPelajaranIds.Contains(z.PaketPelajaranID)).Sum(x => x.JumlahSoal);
                            }

                            // Example: pilihan subjects with 20 and 30 soal give totalSoal 50, and
                            // 35 Benar gives 70.00. A zero totalSoal keeps nilai at 0 instead of
                            // dividing by zero.
                            nilai = totalSoal == 0 ? 0 : Math.Round((details.Sum(x => x.Benar).GetValueOrDefault() / (double)totalSoal) * 100, 2);
                        }

                        // Status starts as "Lulus". It becomes "Belum Lulus" when any subject's
                        // Skor is below that subject's Passing, or when the siswa has no nilai
                        // rows at all.
                        var hasilStatus = "Lulus";
                        if (details.Any())
                        {
                            details.ForEach(x =>
                            {
                                // Each nilai row is matched to its paket pelajaran by
                                // PaketPelajaranID. A comparison involving a null Skor or a null
                                // Passing is false, so such a subject never changes the status.
                                var psPassing = paketPelajarans.FirstOrDefault(y => y.PaketPelajaranID == x.PaketPelajaranID).Passing;
                                if (x.Skor < psPassing)
                                {
                                    hasilStatus = "Belum Lulus";//jika ada 1 nilai dibawah passing grade maka siswa ini harus remidial
                                }
                            });
                        }
                        else
                        {
                            hasilStatus = "Belum Lulus";//jika blm ada sama sekali belum ambil mk siswa ster not yet
                        }

                        // JadwalUjianAbsensiID comes from the first absensi with the same SiswaID,
                        // so repeated absensi for one siswa all carry that first id.
                        var record = new RankingDTO
                        {
                            JadwalUjianAbsensiID = jadwalUjianAbsensis.FirstOrDefault(x => x.SiswaID == item.SiswaID).JadwalUjianAbsensiID,
                            NamaSiswa = item.SiswaNama,
                            SiswaID = item.SiswaID.GetValueOrDefault(),
                            Passing = passing,
                            Nilai = nilai,
                            HasilStatus = hasilStatus,
                            UrlFoto = item.FotoSiswa,
                        };

                        // Detail entries are built for every paket pelajaran, zero-filled unless a
                        // nilai row matches both the siswa and the PaketPelajaranID.
                        if (withDetail)
                        {
                            var details1 = new List<RankingDetailDTO>();
                            foreach (var paketPelajaran in paketPelajarans)
                            {
                                var detail = new RankingDetailDTO();
                                detail.PaketPelajaranID = paketPelajaran.PelajaranID;
                                detail.NamaPelajaran = paketPelajaran.NamaPelajaran;
                                detail.Benar = 0;
                                detail.Salah = 0;
                                detail.NilaiUTBK = 0;

                                var findJadwalUjian = jadwalUjianNilais.FirstOrDefault(x => x.SiswaID == item.SiswaID && x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                                if (findJadwalUjian != null)
                                {
                                    detail.Benar = findJadwalUjian.Benar.GetValueOrDefault();
                                    detail.Salah = findJadwalUjian.Salah.GetValueOrDefault();
                                    detail.NilaiUTBK = findJadwalUjian.Skor.GetValueOrDefault();
                                    // For jenis 15, a subject's NilaiUTBK is its own Benar over
                                    // its own JumlahSoal; for example, 12 of 20 gives 60.00.
                                    if (jenis == 15)
                                    {
                                        detail.NilaiUTBK = totalSoal == 0 ? 0 : Math.Round((detail.Benar / (double)paketPelajaran.JumlahSoal) * 100, 2);
                                    }
                                }

                                details1.Add(detail);
                            }
                            record.Details = details1;
                        }
                        rankingDtos.Add(record);
                    }
                    // Only the computed path is passed through GenerateRanking, and its result
                    // replaces the list. The jenis 3 rows already carry Ranking from the SQL.
                    rankingDtos = GenerateRanking(rankingDtos);
                }

                // Each record's DetailPassing is the flattened passing entries of the same
                // SiswaID, with Lulus meaning Nilai is at least PassingGrade; Nilai 72.5 against
                // PassingGrade 70 gives true.
                foreach (var record in rankingDtos)
                {
                    record.DetailPassing = passingsDtos.Where(q => q.SiswaID == record.SiswaID).SelectMany(q => q.Passing).ToList();
                    record.DetailPassing.ForEach(q =>
                    {
                        q.Lulus = record.Nilai >= q.PassingGrade;
                    });

                    // With no passing data for the siswa, one fallback entry is built from the
                    // record's own universitas, jurusan and summed Passing, so DetailPassing
                    // always has at least one entry.
                    if (record.DetailPassing.Count == 0)
                    {
                        record.DetailPassing.Add(new NilaiDetailPassingDto
                        {
                            NamaUniversitas = record.NamaUniversitas,
                            Jurusan = record.Jurusan,
                            PassingGrade = record.Passing,
                            Lulus = record.Nilai >= record.Passing
                        });
                    }
                }
                return rankingDtos;
            }
        }
        /// <summary>
        /// Returns early with StatusCode 1004 for a missing member kode, an unknown member or a
        /// taken email, and with 1005 for a promo code that fails validation. Otherwise it inserts
        /// the Pendaftar and then follows the autoConfirm, WhatsApp or email path.
        /// </summary>
        public async Task<ApiResponse<DaftarDTO>> CreatePendaftarAsync(DaftarDTO value, bool autoConfirm = false, bool usePinWa = false)
        {
            ApiResponse<DaftarDTO> resp = new ApiResponse<DaftarDTO>();

            if (string.IsNullOrEmpty(value.MemberKode))
            {
                resp.StatusCode = 1004;
                resp.Message = "Pendaftaran gagal";
                return resp;
            }

            var member = memberManager.GetByKode(value.MemberKode);
            if (member == null)
            {
                resp.StatusCode = 1004;
                resp.Message = "Pendaftaran gagal";
                return resp;
            }
            var memberId = member.MemberID;
            value.MemberID = memberId;
            // CHECK IF EMAIL ALREADY TAKEN
            var checkEmail = userManager.AnyUsername(value.Email, memberId);
            // AnyUsername is counted within this member, so the same email can still register
            // under a different member.
            if (checkEmail > 0)
            {
                resp.StatusCode = 1004;
                resp.Message = "Email Sudah Terdaftar";
                return resp;
            }

            // Limit registrasi dengan PROMO harus pada organisasi yg sama
            if(!string.IsNullOrEmpty(value.Prefix))
            {
                // The promo check runs only when a Prefix is given, and it is tied to the member
                // kode, so a code belonging to another member is rejected.
                var isValidPromo = await promoManager.ValdiatePromoKode(value.Prefix, value.MemberKode);
                if(!isValidPromo)
                {
                    resp.StatusCode = 1005;
                    resp.Message = "Kode tidak ditemukan";
                    return resp;
                }
            }

            var createdDate = DateTime.UtcNow;
            // The token is stored on the Pendaftar, sent to the registrant, and later matched by
            // Konfirmasi together with the member id.
            string token = OtherExtension.RandomNumber(6);

            // The password is stored as an MD5 digest, and Konfirmasi copies that digest unchanged
            // into the siswa. StatusID WaitingConfirm is the status Konfirmasi looks for.
            var pendaftar = new Pendaftar()
            {
                Nama = value.Nama,
                Email = value.Email,
                Password = Encryptor.ToMD5(value.Password),
                Token = token,
                StatusID = (int)GlobalStatusPendaftarEnum.WaitingConfirm,
                ExpiredDate = createdDate.AddDays(1),
                Tipe = value.Tipe,
                Telepon = value.Telepon,
                MemberID = memberId,
                CreatedBy = 1,
                CreatedDate = createdDate,
                AsalSekolah = value.AsalSekolah,
                NamaAyah = value.NamaAyah,
                WaAyah = value.WaAyah,
                PendidikanTerakhir = value.PendidikanTerakhir,
                Prefix = value.Prefix,
                TanggalLahir = value.TanggalLahir,
                ProvinsiID = value.ProvinsiID,
                KabupatenID = value.KabupatenID
            };
            using (IDbConnection connection = GetOpenConnection("GLOBAL"))
            {
                // InsertAsync returns a nullable key, stored as 0 when no key comes back.
                pendaftar.PendaftarID = (await connection.InsertAsync(pendaftar)).GetValueOrDefault();
            }

            // autoConfirm passes the new token straight to Konfirmasi. Success returns without
            // Data. Only the already-confirmed and not-found codes get a message here; any other
            // code is returned with its message left as set before.
            if (autoConfirm)
            {
                var isConfirm = await Konfirmasi(token, memberId);
                if (isConfirm == (int)ResponseStatusEnum.Success)
                {
                    resp.StatusCode = (int)ResponseStatusEnum.Success;
                    resp.Message = "Success";
                    return resp;
                }
                else
                {
                    if (isConfirm == (int)ResponseStatusEnum.AlreadyRegisteredPendaftaran)
                        resp.Message = "Token telah terkonfirmasi.";
                    else if (isConfirm == (int)ResponseStatusEnum.NotFound)
                        resp.Message = "Data tidak ditemukan.";

                    resp.StatusCode = isConfirm;
                    return resp;
                }
            }

            // The WhatsApp path sends the token to Telepon with the member's WaBlasToken and
            // returns Success without sending an email.
            if (usePinWa)
            {
                // ================= DIPAKAI API WA BLAST ===================
                      var messageWa =
                    $"Halo *{value.Nama}*,\r\n\r\n" +
                    $"Terima kasih telah mendaftar di *{member.Nama}*!\r\n\r\n" +
                    $"📱 *PIN Verifikasi Anda:* *{token}* \r\n\r\n" +
                    $"*Tim {member.Nama}*\r\n" +
                    $"_Pesan ini dikirim otomatis, mohon tidak membalas._";

                        var serviceClient = new ClientService();
                        await serviceClient.WaBlasSendAsync(value.Telepon, messageWa, null, member.WaBlasToken);
                resp.StatusCode = (int)ResponseStatusEnum.Success;
                resp.Message = "Success";
                resp.Data = value;
                return resp;
            }

            ClientService service = new ClientService();
            // Member-specific template: Kode "ABC" maps to
            // ~/App_Data/Template/abc-konfirmasi-daftar.html. The inline HTML below is used when
            // that file does not exist.
            string pathHtml = HostingEnvironment.MapPath(@"~/App_Data/Template/" + member.Kode.ToLower() + "-konfirmasi-daftar.html");

            string pageContent =
                    @"
<div style='font-family: Arial, sans-serif; font-size: 16px; line-height: 1.6;'>
    Halo <strong>{{nama}}</strong>,<br>
    Terima kasih telah mendaftar di <strong>{{memberNama}}</strong>! 📱<br><br>

    <strong>PIN Verifikasi Anda:</strong><br>
    <span style='font-size: 22px; font-weight: bold; letter-spacing: 2px;'>{{token}}</span><br><br>

    <strong>Tim {{memberNama}}</strong><br>
    <em>Pesan ini dikirim otomatis, mohon tidak membalas.</em>
</div>";
            if (File.Exists(pathHtml))
            {
                pageContent = File.ReadAllText(pathHtml);
            }

            // Every occurrence of each placeholder is replaced, in either the file template or the
            // inline one.
            pageContent = pageContent.Replace("{{nama}}", value.Nama);
            pageContent = pageContent.Replace("{{token}}", token);
            pageContent = pageContent.Replace("{{memberNama}}", member.Nama);

            await service.EmailSend(new EmailDTO()
            {
                To = value.Email,
                Subject = "Konfirmasi Pendaftaran",
                Body = pageContent,
                MemberKode = value.MemberKode
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = value;

            return resp;
        }
        /// <summary>
        /// Returns a ResponseStatusEnum code. A token still waiting is confirmed, and a siswa is
        /// created from it through the other connection; a token that is already confirmed or
        /// unknown returns its own code with no siswa created.
        /// </summary>
        public async Task<int> Konfirmasi(string token, int memberID, bool useWhatsappNumber = false)
        {
            int resultStatus;
            PendaftarDTO pendaftar = new PendaftarDTO();
            bool emailStatus = false;
            using (IDbConnection db = GetOpenConnection("GLOBAL"))
            {
                // Matches on token, member and WaitingConfirm status. QueryFirstOrDefault takes
                // the first match if several waiting rows share a token.
                var query = string.Format(@"SELECT * FROM Pendaftar (nolock) where Token=@Token and StatusID={0} and MemberId={1} ", (int)GlobalStatusPendaftarEnum.WaitingConfirm, memberID);
                pendaftar = db.QueryFirstOrDefault<PendaftarDTO>(query, new { Token = token });
                
                if (pendaftar != null)
                {
                    db.Execute("UPDATE Pendaftar Set StatusID=@StatusID WHERE PendaftarID=@PendaftarID", new { StatusID = GlobalStatusPendaftarEnum.Confirm, pendaftar.PendaftarID });
                    // Reads the row back under the Confirm status, and siswa creation below runs
                    // only if this read finds it.
                    emailStatus = db.Query(string.Format("select PendaftarID from Pendaftar (nolock) where Token=@Token and StatusID={0} and MemberId={1}", (int)GlobalStatusPendaftarEnum.Confirm, memberID), new { Token = token }).Count() > 0;
                }
                else
                {
                    // When nothing is waiting, an already-confirmed row gives
                    // AlreadyRegisteredPendaftaran and anything else gives NotFound; returning
                    // inside using still disposes the connection.
                    query = string.Format(@"SELECT * FROM Pendaftar (nolock) where Token=@Token and StatusID={0} and MemberId={1}", (int)GlobalStatusPendaftarEnum.Confirm, memberID);
                    var pendaftarCheck = db.QueryFirstOrDefault<PendaftarDTO>(query, new { Token = token });
                    if (pendaftarCheck != null)
                    {
                        return (int)ResponseStatusEnum.AlreadyRegisteredPendaftaran;
                    }
                    else
                    {
                        return (int)ResponseStatusEnum.NotFound;
                    }
                }
            }

            var sendUsername = pendaftar.Email;
            // The siswa UserName is the email unless the caller asks for the phone number.
            if (useWhatsappNumber)
            {
                sendUsername = pendaftar.Telepon;
            }

            if (emailStatus)
            {
                using (IDbConnection db = GetOpenConnection("TELVILIO"))
                {
                    var createdDate = DateTime.UtcNow;
                    // Takes the first cabang and the first KelasSesi of the member. With no ORDER
                    // BY, which row is picked when a member has several is up to the database.
                    var cabangId = db.QueryFirstOrDefault<CabangDTO>(string.Format("select CabangID from cabang where MemberID={0}", memberID)).CabangID;
                    var kelasSesi = db.QueryFirstOrDefault<KelasSesiDTO>(string.Format("select * from KelasSesi where MemberID={0}", memberID));

                    var siswa = new SiswaDTO()
                    {
                        UserName = sendUsername,
                        Password = pendaftar.Password,//sudah encrypt dari tbl pendaftar
                        Nama = pendaftar.Nama,
                        Email = pendaftar.Email,
                        CabangID = cabangId,
                        KelasSesiID = kelasSesi.KelasSesiID,
                        ProgramID = kelasSesi.ProgramID,
                        TahunAjaranID = kelasSesi.TahunAjaranID,
                        TanggalDaftar = createdDate,
                        StatusID = (int)TELVILIO.Common.Const.Constants.Status.Aktif,
                        MemberID = memberID,
                        Telepon = pendaftar.Telepon,
                        Tipe = pendaftar.Tipe,
                        CreatedBy = 1,

                        AsalSekolah = pendaftar.AsalSekolah,
                        NamaAyah = pendaftar.NamaAyah,
                        WaAyah = pendaftar.WaAyah,
                        PendidikanTerakhir = pendaftar.PendidikanTerakhir,
                        Prefix = pendaftar.Prefix,
                        TanggalLahir = pendaftar.TanggalLahir,
                        ProvinsiID = pendaftar.ProvinsiID,
                        KabupatenID = pendaftar.KabupatenID
                    };

                    // The siswa is written through SiswaManager rather than the open connection,
                    // and it carries the hashed password from the Pendaftar.
                    siswaManager.Create(siswa);
                }
            }

            // Success is returned once a waiting row was found, whether or not the siswa block
            // ran.
            resultStatus = (int)ResponseStatusEnum.Success;

            return resultStatus;
        }
    }
}
