/*
 * Handles a student's program purchases and tryout results, reading and writing the GLOBAL and
 * TELVILIO databases through Dapper. A payment notification updates the purchase row found by its
 * order id; on StatusCode 200 it goes on to CreateBuktiByOrderId, then CreateBuktiById, which
 * inserts one proof row and calls CheckBundle. Purchase detail reads join the purchase with its
 * proof rows and with per-program item counts, which GetDetailPaketCount computes and
 * GetPaketDetailCountByJenis narrows to one jenis. Other reads build a top-five leaderboard, list
 * finished packages, check a unique code against a streaming schedule and count registered emails.
 * Every method opens and disposes its own connection, so the only state they share is the
 * database.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        /// <summary>
        /// Loads one purchase row for the current student and member, then adds the proof image
        /// URLs, the payer name and the tryout, video and meeting totals for its Jenis. The
        /// response has status 200 and the filled DTO, or status 404 when no row matches.
        /// </summary>
        public async Task<ApiResponse<TryoutKuPembelianDTO>> GetKeranjangDetail(int PaketProgramBeliID, CurrentUser currentUser)
        {
            var response = new ApiResponse<TryoutKuPembelianDTO>();
            TryoutKuPembelianDTO value = new TryoutKuPembelianDTO();
            var msg = string.Empty;
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // ExpiredTransaction is aliased to Expired so Dapper maps it onto that DTO
                // property by name; the LEFT JOIN keeps purchases that have no TryoutKu row,
                // leaving TryoutKuID null.
                var sqlgetpaket = @"
                        SELECT ppb.*, pp.Nama, pp.Keterangan, pp.Tipe, ppb.ExpiredTransaction AS Expired, pp.urlImage, tk.TryoutKuID
                        FROM [PaketProgramBeli] ppb
                        JOIN [PaketProgram] pp ON ppb.PaketProgramID = pp.PaketProgramID
                        LEFT JOIN TryoutKu AS tk ON ppb.PaketProgramID = tk.PaketProgramID AND ppb.SiswaID = tk.SiswaID
                        WHERE ppb.PaketProgramBeliID = @PaketProgramBeliID 
                          AND ppb.SiswaID = @SiswaID
                          AND ppb.MemberID = @MemberID
                        ORDER BY row_number() OVER (ORDER BY ppb.CreatedDate DESC)  ";

                value = connectionGlobal.Query<TryoutKuPembelianDTO>(
                    sqlgetpaket, new { PaketProgramBeliID = PaketProgramBeliID, SiswaID = currentUser.SiswaID, MemberID = currentUser.MemberID }).FirstOrDefault();

                // The SiswaID and MemberID filters act as an ownership check: a PaketProgramBeliID
                // that belongs to another student gets the same 404 as one that does not exist.
                if (value == null)
                {
                    response.StatusCode = 404;
                    response.Message = "Not Found";
                    return response;
                }

                // With no proof rows the block below still runs, leaving UrlImages as an empty
                // list and AtasNama null.
                var bukti = connectionGlobal.Query<PaketProgramBeliBuktiDTO>("select * from PaketProgramBeliBukti where PaketProgramBeliID=@id", new { id = PaketProgramBeliID }).ToList();
                if (bukti != null)
                {
                    var images = new List<string>();
                    // Up to three image URLs are taken from each proof row, in row order, skipping
                    // null or empty slots; e.g. rows (a, "", c) and (d, null, null) give [a, c,
                    // d].
                    foreach (var b in bukti)
                    {
                        if (!string.IsNullOrEmpty(b.UrlImage1))
                        {
                            images.Add(b.UrlImage1);
                        }
                        if (!string.IsNullOrEmpty(b.UrlImage2))
                        {
                            images.Add(b.UrlImage2);
                        }
                        if (!string.IsNullOrEmpty(b.UrlImage3))
                        {
                            images.Add(b.UrlImage3);
                        }
                    }
                    value.UrlImages = images;
                    // The payer name is taken from the last proof row, in query order, that has a
                    // non-empty AtasNama.
                    value.AtasNama = bukti.LastOrDefault(x => !string.IsNullOrEmpty(x.AtasNama))?.AtasNama;
                }

                //get detail paket
                var paket = GetDetailPaketCount(new List<int> { value.PaketProgramID }).FirstOrDefault();
                // No summary comes back when the PaketProgram row is missing; the totals then keep
                // their default values.
                if (paket != null)
                {
                    var detail = GetPaketDetailCountByJenis(paket, value.Jenis);
                    // An unknown Jenis yields an empty array, so this length check prevents
                    // indexing errors; a known Jenis always yields three counts in the order
                    // tryout, video, streaming.
                    if (detail.Length > 0)
                    {
                        value.TotalTryout = detail[0];
                        value.TotalVideo = detail[1];
                        // The streaming count is the one stored as TotalPertemuan.
                        value.TotalPertemuan = detail[2];
                    }
                }
            }

            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = value;
            return response;
        }

        /// <summary>
        /// Builds a leaderboard of at most five top-ranked rows for one package, plus the caller's
        /// own row. Without a paketId (null or 0) it picks the student's most recently finished
        /// package and returns null if there is none. NamaPaket is filled only in that case; with
        /// an explicit paketId the title stays empty.
        /// </summary>
        public async Task<LeaderboardResultDto> GetLeadboard(int? paketId, CurrentUser currentUser)
        {
            var siswaID = currentUser.SiswaID;
            var memberID = currentUser.MemberID;
            string title = "";
            List<RankingDTO> value = new List<RankingDTO>();
            RankingDTO meData = new RankingDTO();
            using (IDbConnection connection = GetOpenConnection("TELVILIO"))
            {
                // The chosen package is the one from this student's attendance rows with status 3
                // or 5 and Sequence 1 that has the latest EndUjian, within the caller's member.
                if (paketId == null || paketId == 0)
                {
                    string sqlgetpaket = @"
                        select p.PaketID, p.Nama, p.MemberID, jua.SiswaID, jua.StatusID from JadwalUjian (nolock) ju 
	                    join JadwalUjianAbsensi (nolock) jua on ju.JadwalUjianID = jua.JadwalUjianID
	                    join Paket (nolock) p on p.PaketID = ju.PaketID
	                    where (jua.StatusID = 3 or jua.StatusID = 5) and jua.SiswaID = @siswaID and p.MemberID = @memberID and jua.Sequence=1
                        order by jua.EndUjian desc";
                    var paket = connection.Query<TryoutPaketDto>(sqlgetpaket, new { siswaID, memberID }).FirstOrDefault();
                    if (paket == null)
                    {
                        return null;
                    }
                    paketId = paket.PaketID;
                    title = paket.Nama; // awal katanya, banyak header di UI, yg bener yg ini aja
                }

                var sqlget = @"
                select top 1 p.PaketID, p.Nama, p.MemberID, jua.SiswaID, jua.StatusID, jua.RankingPaket as Ranking, s.Nama as NamaSiswa, jua.Skor as Nilai from JadwalUjian (nolock)  ju
	                join JadwalUjianAbsensi (nolock) jua on ju.JadwalUjianID = jua.JadwalUjianID
	                join Paket (nolock) p on p.PaketID = ju.PaketID
                    join Siswa (nolock) s on s.SiswaID = jua.SiswaID
	                where (jua.StatusID = 3 or jua.StatusID = 5) and p.MemberID = @memberID and jua.SiswaID = @siswaID and p.PaketID = @paketID and jua.RankingPaket is not null and jua.Sequence=1";

                // meData is the caller's ranked row for this package, or null when the student has
                // no non-null RankingPaket there.
                meData = connection.Query<RankingDTO>(sqlget, new { siswaID, memberID, paketID = paketId }).FirstOrDefault();

                // Returns rows whose RankingPaket is 5 or less for the package and member, with no
                // filter on the student and no Sequence filter.
                var sqlget2 = @"
                    select top 5 p.PaketID, p.Nama, p.MemberID, jua.SiswaID, jua.StatusID, jua.RankingPaket as Ranking, s.Nama as NamaSiswa, jua.Skor as Nilai from JadwalUjian (nolock) ju
                 join JadwalUjianAbsensi (nolock) jua on ju.JadwalUjianID = jua.JadwalUjianID
                 join Paket (nolock) p on p.PaketID = ju.PaketID
                    join Siswa (nolock) s on s.SiswaID = jua.SiswaID
                 where (jua.StatusID = 3 or jua.StatusID = 5) and p.MemberID = @memberID and p.PaketID = @paketID and jua.RankingPaket <= 5";

                value = connection.Query<RankingDTO>(sqlget2, new { memberID, paketID = paketId, siswaID = siswaID }).ToList();
            }

            if (meData != null)
            {
                // The caller's row is appended when it is not already present, so a caller ranked
                // below fifth makes a sixth entry, e.g. ranks 1 to 5 plus 12.
                if (!value.Any(q => q.SiswaID == meData.SiswaID))
                    value.Add(meData);
                // When the caller ranks five or better, the combined list is ordered by Ranking
                // and cut back to five; a caller ranked lower stays as the extra row.
                if(meData.Ranking <= 5)
                {
                    value = value.OrderBy(q => q.Ranking).Take(5).ToList();
                }
            }

            // IsMine marks the rows that belong to the current student.
            value?.ForEach(q =>
            {
                q.IsMine = q.SiswaID == siswaID;
            });

            // The final sort by Ranking puts a low-ranked caller row last, e.g. 1, 2, 3, 4, 5, 12.
            var records = value != null ? value.OrderBy(q => q.Ranking).ToList() : null;

            return new LeaderboardResultDto
            {
                NamaPaket = title,
                PaketID = paketId.GetValueOrDefault(),
                Records = records
            };
        }

        /// <summary>
        /// Lists the packages this student finished with status 3 or 5 within the member, newest
        /// first by latest EndUjian, optionally filtered by a name substring.
        /// </summary>
        public async Task<List<TryoutPaketDto>> GetListPaketTOSelesai(string keyword, CurrentUser currentUser)
        {
            var siswaID = currentUser.SiswaID;
            var memberID = currentUser.MemberID;

            // Unlike the other methods, the connection is built from TELVILIOConnectionString
            // rather than GetOpenConnection; Dapper opens a closed connection for the duration of
            // the query.
            using (IDbConnection connection = new SqlConnection(TELVILIOConnectionString))
            {
                var sqlget = @"
                            select p.PaketID, p.Nama, p.MemberID, jua.SiswaID, jua.StatusID, max(jua.EndUjian) EndUjian 
                            from JadwalUjian ju
                                join JadwalUjianAbsensi jua on ju.JadwalUjianID = jua.JadwalUjianID
                                join Paket p on p.PaketID = ju.PaketID
                            where (jua.StatusID = 3 or jua.StatusID = 5) 
                                and jua.SiswaID = @siswID 
                                and p.MemberID = @memberID";

                // The keyword is wrapped in % on both sides further down, so this is a substring
                // match, and LOWER on both sides makes it case-insensitive.
                if (!string.IsNullOrEmpty(keyword))
                {
                    sqlget += " and LOWER(p.Nama) like LOWER(@keyword)";
                }

                // StatusID is part of the grouping, so a package that has rows in both status 3
                // and status 5 appears twice.
                sqlget += @"
                            group by p.PaketID, p.Nama, p.MemberID, jua.SiswaID, jua.StatusID
                            order by max(jua.EndUjian) desc";

                var value = connection.Query<TryoutPaketDto>(sqlget, new { siswID = siswaID, memberID = memberID, keyword = $"%{keyword}%" }).ToList();
                return value;
            }
        }

        /// <summary>
        /// Applies a payment notification to the purchase whose OrderTransaction equals OrderId,
        /// choosing the action by StatusCode: 200 sets StatusID 3 and creates the proof of payment,
        /// 202 sets StatusID 7 and expires the transaction at once, and 201 only stores the new
        /// expiry time. Any other code changes nothing.
        /// </summary>
        public async Task MidtransNotification(UpdatePaketProgramBeliDTO value)
        {
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                value.UpdatedBy = 99;//sistem
                // The audit fields are set on the DTO itself because the DTO is passed as the
                // parameter object of the UPDATE statements.
                value.UpdatedDate = DateTimeExtension.GetUTC();
                if (value.StatusCode == 200)
                {
                    value.StatusID = 3;
                    string sql = "Update PaketProgramBeli Set StatusTransaction=@StatusCode,StatusID=@StatusID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where OrderTransaction=@OrderId";
                    connectionGlobal.Execute(sql, value);

                    // Proof creation runs after the status update and finds the purchase by the
                    // same order id. Because CreateBuktiById returns early when a proof already
                    // exists, a repeated 200 notification adds no second proof.
                    await CreateBuktiByOrderId(value.OrderId,"midtrans");
                }
                else if (value.StatusCode == 202)
                {
                    value.StatusID = 7;//identitas invalid - cancelled
                    string sql = "Update PaketProgramBeli Set StatusTransaction=@StatusCode,StatusID=@StatusID,ExpiredTransaction=GETUTCDATE(),UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where OrderTransaction=@OrderId";
                    connectionGlobal.Execute(sql, value);
                }
                else if (value.StatusCode == 201)
                {
                    // No status is changed in this branch; only the audit fields and
                    // ExpiredTransaction are set in memory before the entity is written back.
                    var paketProgramBeli = connectionGlobal.GetList<Model.PaketProgramBeli>("where OrderTransaction=@orderId", new { orderId = value.OrderId }).FirstOrDefault();
                    if (paketProgramBeli != null)
                    {
                        paketProgramBeli.UpdatedBy = 99;
                        paketProgramBeli.UpdatedDate = DateTime.UtcNow;
                        paketProgramBeli.ExpiredTransaction = value.ExpiryTime; //simpan 2 kali, veritrans update expirytime saat snaptoken melalui iframe
                        await connectionGlobal.UpdateAsync(paketProgramBeli);
                    }
                }

            }
        }

        /// <summary>
        /// Turns an order id into its PaketProgramBeliID. QueryFirstOrDefault&lt;int&gt; gives 0
        /// when no row matches, and the &gt; 0 check then skips proof creation without an error.
        /// </summary>
        public async Task CreateBuktiByOrderId(string orderId, string atasNama)
        {
            int paketProgramBeliID;
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // This connection is disposed before CreateBuktiById runs, and that method opens
                // its own.
                paketProgramBeliID = connectionGlobal.QueryFirstOrDefault<int>("select PaketProgramBeliID from PaketProgramBeli where OrderTransaction=@orderId", new { orderId });
            }

            if (paketProgramBeliID > 0)
            {
                await CreateBuktiById(paketProgramBeliID, atasNama);
            }
        }

        //bukti bayar dari pembayaran otomatis (midtrans, va, qris), lalu paket diberikan ke siswa
        public async Task CreateBuktiById(int paketProgramBeliID, string atasNama)
        {
            // Inserts a single proof row for the purchase and then calls CheckBundle. The
            // CurrentUser passed on is built from the purchase's creator and member, because a
            // notification carries no user session. A missing purchase or an existing proof
            // returns early, so CheckBundle runs only after the first proof insert.
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                var paketProgramBeli = connectionGlobal.QueryFirstOrDefault<Model.PaketProgramBeli>("select * from PaketProgramBeli where PaketProgramBeliID=@paketProgramBeliID", new { paketProgramBeliID });
                if (paketProgramBeli == null)
                {
                    return;
                }

                //notifikasi bisa terkirim lebih dari sekali, bukti hanya dibuat sekali
                var adaBukti = connectionGlobal.QueryFirst<int>("select count(1) from PaketProgramBeliBukti where PaketProgramBeliID=@paketProgramBeliID", new { paketProgramBeliID }) > 0;
                if (adaBukti)
                {
                    return;
                }

                var query = "insert into PaketProgramBeliBukti (PaketProgramBeliID,AtasNama,MemberID,CreatedBy,CreatedDate) values (@PaketProgramBeliID,@AtasNama,@MemberID,@CreatedBy,@CreatedDate)";
                // The insert sets only PaketProgramBeliID, AtasNama, MemberID and the audit
                // columns. None of the image URL columns read by GetKeranjangDetail are set.
                connectionGlobal.Execute(query, new { PaketProgramBeliID = paketProgramBeliID, AtasNama = atasNama, paketProgramBeli.MemberID, CreatedBy = 99, CreatedDate = DateTimeExtension.GetUTC() });

                await CheckBundle(paketProgramBeli, new CurrentUser { UserID = paketProgramBeli.CreatedBy, MemberID = paketProgramBeli.MemberID });
            }
        }

        /// <summary>
        /// Counts free, regular and premium items per program across PaketProgramDetail,
        /// PaketProgramVideo and PaketProgramStreaming, and returns one summary for each id that
        /// has a PaketProgram row.
        /// </summary>
        public List<PaketProgramSummary> GetDetailPaketCount(List<int> paketprogramIds)
        {
            // An empty id list returns an empty result without touching the database.
            if (paketprogramIds.Count() == 0)
            {
                return new List<PaketProgramSummary>();
            }

            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {

                // Each kind of item is aggregated per PaketProgramID in its own subquery before
                // the joins, so the joins cannot multiply rows. Joined raw, 2 tryouts and 3 videos
                // would give 6 rows. COALESCE turns a program with no items of a kind into 0.
                string sql = @"
                   SELECT 
                        pp.PaketProgramID,
                        pp.Nama AS PaketProgramName,

                        -- PaketProgramDetail Counts
                        COALESCE(ppd.GratisTryout, 0) AS GratisTryout,
                        COALESCE(ppd.RegulerTryout, 0) AS RegulerTryout,
                        COALESCE(ppd.PremiumTryout, 0) AS PremiumTryout,

                        -- PaketProgramVideo Counts
                        COALESCE(ppv.GratisVideos, 0) AS GratisVideos,
                        COALESCE(ppv.RegulerVideos, 0) AS RegulerVideos,
                        COALESCE(ppv.PremiumVideos, 0) AS PremiumVideos,

                        -- PaketProgramStreaming Counts
                        COALESCE(pps.GratisStreaming, 0) AS GratisStreaming,
                        COALESCE(pps.RegulerStreaming, 0) AS RegulerStreaming,
                        COALESCE(pps.PremiumStreaming, 0) AS PremiumStreaming

                    FROM PaketProgram pp
                    LEFT JOIN (
                        SELECT PaketProgramID,
                            SUM(CASE WHEN IniGratis = 1 THEN 1 ELSE 0 END) AS GratisTryout,
                            SUM(CASE WHEN IniReguler = 1 THEN 1 ELSE 0 END) AS RegulerTryout,
                            SUM(CASE WHEN IniPremium = 1 THEN 1 ELSE 0 END) AS PremiumTryout
                        FROM PaketProgramDetail
                        GROUP BY PaketProgramID
                    ) ppd ON pp.PaketProgramID = ppd.PaketProgramID

                    LEFT JOIN (
                        SELECT PaketProgramID,
                            SUM(CASE WHEN IniGratis = 1 THEN 1 ELSE 0 END) AS GratisVideos,
                            SUM(CASE WHEN IniReguler = 1 THEN 1 ELSE 0 END) AS RegulerVideos,
                            SUM(CASE WHEN IniPremium = 1 THEN 1 ELSE 0 END) AS PremiumVideos
                        FROM PaketProgramVideo
                        GROUP BY PaketProgramID
                    ) ppv ON pp.PaketProgramID = ppv.PaketProgramID

                    LEFT JOIN (
                        SELECT PaketProgramID,
                            SUM(CASE WHEN IniGratis = 1 THEN 1 ELSE 0 END) AS GratisStreaming,
                            SUM(CASE WHEN IniReguler = 1 THEN 1 ELSE 0 END) AS RegulerStreaming,
                            SUM(CASE WHEN IniPremium = 1 THEN 1 ELSE 0 END) AS PremiumStreaming
                        FROM PaketProgramStreaming
                        GROUP BY PaketProgramID
                    ) pps ON pp.PaketProgramID = pps.PaketProgramID

                    WHERE pp.PaketProgramID IN @paketprogramIds;
                ";

                // Dapper expands the list parameter into the IN clause. Ids without a PaketProgram
                // row produce no summary, so the result can be shorter than the input.
                var summaries = connectionGlobal.Query<PaketProgramSummary>(sql, new
                {
                    paketprogramIds = paketprogramIds
                }).ToList();

                return summaries;
            }
        }

        /// <summary>
        /// Picks the three counts that match jenis, always in the order tryout, video, streaming.
        /// For example, Regular with RegulerTryout=4, RegulerVideos=10 and RegulerStreaming=2 gives
        /// [4, 10, 2]. Any other jenis gives an empty array, which callers must check before
        /// indexing.
        /// </summary>
        public int[] GetPaketDetailCountByJenis(PaketProgramSummary summary, int jenis)
        {
            switch (jenis)
            {
                case (int)GlobalJenisPaketProgramEnum.Free:
                    return new[] { summary.GratisTryout, summary.GratisVideos, summary.GratisStreaming };
                case (int)GlobalJenisPaketProgramEnum.Regular:
                    return new[] { summary.RegulerTryout, summary.RegulerVideos, summary.RegulerStreaming };
                case (int)GlobalJenisPaketProgramEnum.Premium:
                    return new[] { summary.PremiumTryout, summary.PremiumVideos, summary.PremiumStreaming };
                default:
                    return new int[0];
            }
        }

        /// <summary>
        /// Finds a purchase created by the current user, by TryoutKuID when it is positive and by
        /// PaketProgramBeliID otherwise. It attaches that purchase and its email rows to the
        /// matching program view from the member's cached list. Returns null when either the
        /// purchase or the cached program is missing.
        /// </summary>
        public async Task<PaketProgramView> GetPaketProgramByBeliIdAsync(KelasOnlineDto req, CurrentUser currentUser)
        {
            int tryoudhID = req.TryoutKuID;
            int paketProgramBeliId = req.PaketProgramBeliID;

            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // Because the join to tryoutku is a LEFT JOIN, a purchase without a TryoutKu row
                // can still be found by PaketProgramBeliID, while a search by TryoutKuID requires
                // that row.
                string query = @"SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID " +
                                "left join tryoutku t on t.PaketProgramBeliID = pb.PaketProgramBeliID where pb.CreatedBy=@UserID";

                if (tryoudhID > 0)
                {
                    query += " and t.TryoutKuID=@TryoutKuID";
                }
                else
                {
                    query += " and pb.PaketProgramBeliID=@PaketProgramBeliID";
                }

                // Both ids are always sent as parameters; only the one named in the appended
                // clause affects the result.
                PaketProgramBeliDTO paketProgramBeli = connectionGlobal.Query<PaketProgramBeliDTO>(query, new { UserID = currentUser.UserID, TryoutKuID = tryoudhID, PaketProgramBeliID = paketProgramBeliId }).FirstOrDefault();

                // The lambda checks paketProgramBeli for null, so a missing purchase leads to a
                // null view rather than an exception.
                var paketProgramView = GetCacheListPaketProgramAsync(currentUser.MemberID).FirstOrDefault(x => paketProgramBeli != null && x.PaketProgramID == paketProgramBeli.PaketProgramID);

                if (paketProgramBeli != null && paketProgramView != null)
                {
                    paketProgramView.PaketProgramBeli = paketProgramBeli;
                    paketProgramView.PaketProgramBeli.Emails = connectionGlobal.GetList<PaketProgramBeliEmail>("where PaketProgramBeliID=@PaketProgramBeliID", new { PaketProgramBeliID = paketProgramView.PaketProgramBeli.PaketProgramBeliID }).ToList();
                    // Unique codes are blanked on the returned emails unless the purchase status
                    // is Ready.
                    if(paketProgramBeli.StatusID != (int)Enum.GlobalDataStatusEnum.Ready)
                    {
                        foreach (var beli in paketProgramView.PaketProgramBeli.Emails) {
                            beli.KodeUnik = null;
                        }
                    }
                }

                return paketProgramView;
            }
        }

        /// <summary>
        /// Checks a unique code step by step: the code must exist, its purchase must exist and be
        /// Ready, and its program must have a streaming schedule whose window contains the current
        /// UTC time. Each failure throws an ApplicationException with a message for the user. On
        /// success it returns the participant fields from the email row together with the package
        /// name.
        /// </summary>
        public async Task<PaketProgramBeliEmailView> ValidateKodeUnikAsync(string kode)
        {
            var dtnow = DateTime.UtcNow;
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                string cek = "SELECT * FROM PaketProgramBeliEmail WHERE KodeUnik = @KodeUnik";
                var value = connectionGlobal.QueryFirstOrDefault<PaketProgramBeliEmail>(cek, new { KodeUnik = kode });

                // An unknown code and a code whose purchase row is missing produce the same
                // message.
                if (value == null)
                    throw new ApplicationException("Kode tidak ditemukan!");

                string cek0 = @"SELECT pb.*, p.nama 
                  FROM PaketProgramBeli pb
                  LEFT JOIN PaketProgram p ON pb.paketProgramID = p.paketProgramID 
                  WHERE pb.PaketProgramBeliID = @PaketProgramBeliID";

                var valuePaketProgramBeli = connectionGlobal.QueryFirstOrDefault<PaketProgramBeliDTO>(cek0, new { PaketProgramBeliID = value.PaketProgramBeliID });

                if (valuePaketProgramBeli == null)
                    throw new ApplicationException($"Kode tidak ditemukan!");

                if(valuePaketProgramBeli.StatusID != (int)Enum.GlobalDataStatusEnum.Ready)
                {
                    // The status name in the message comes from
                    // GlobalEnumHelper.GetNameTranslation.
                    var statusString = GlobalEnumHelper.GetNameTranslation(valuePaketProgramBeli.StatusID);
                    throw new ApplicationException($"Status masih {statusString}");
                }


                // dbName is formatted into the SQL as the database that holds JadwalStreaming. If
                // a program has several schedules, QueryFirstOrDefault uses only the first row
                // returned.
                string sql = string.Format(@"
                        SELECT pps.*, js.Judul, js.TanggalMulai, js.TanggalSelesai, js.Link 
                        FROM PaketProgramStreaming pps
                        INNER JOIN {0}.dbo.JadwalStreaming js ON pps.JadwalStreamingID = js.JadwalStreamingID 
                        WHERE pps.PaketProgramID = @PaketProgramID", dbName);
                var valueStreaming = connectionGlobal.QueryFirstOrDefault<PaketProgramStreamingView>(sql, new { PaketProgramID = valuePaketProgramBeli.PaketProgramID });

                if(valueStreaming == null)
                    throw new ApplicationException($"Jadwal tidak ditemukan");
                
                // The window check compares the stored times with UtcNow directly; the seven-hour
                // shift only changes the times shown in the messages, so a stored start of 01:00
                // is shown as 08:00.
                var tglmulai = valueStreaming.TanggalMulai.AddHours(7);
                var tglselesai = valueStreaming.TanggalSelesai.AddHours(7);
                if (dtnow < valueStreaming.TanggalMulai)
                    throw new ApplicationException($"Tanggal belum dimulai = {tglmulai} sd {tglselesai}");
                else if (dtnow > valueStreaming.TanggalSelesai)
                    throw new ApplicationException($"Tanggal sudah terlewat = {tglmulai} sd {tglselesai}");

                return new PaketProgramBeliEmailView
                {
                    NamaPaket = valuePaketProgramBeli.Nama,
                    NamaLengkap = value.NamaLengkap,
                    NamaPanggilan = value.NamaPanggilan,
                    Domisili = value.Domisili,
                    NIK = value.NIK,
                    NoWhatsapp = value.NoWhatsapp,
                    NoWhatsappWali = value.NoWhatsappWali,
                    RiwayatPenyakit = value.RiwayatPenyakit
                };
            }

        }

        /// <summary>
        /// Counts email registrations across all purchases of one program within the member, where
        /// the program's own StatusID is 1, 2 or 3. Each email row counts once, so a purchase with
        /// three emails adds three.
        /// </summary>
        public int GetKuotaReseved(int paketProgramID, CurrentUser currentUser)
        {
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                string sql = @"
                            SELECT COUNT(*) AS total
                            FROM [PaketProgram] p
                            JOIN [PaketProgramBeli] pb ON p.PaketProgramID = pb.PaketProgramID
                            JOIN [PaketProgramBeliEmail] e ON pb.PaketProgramBeliID = e.PaketProgramBeliID
                            WHERE p.MemberID = @MemberID
                              AND p.PaketProgramID = @PaketProgramID
                              AND p.StatusID IN (1, 2, 3)";

                // COUNT always returns exactly one row, so FirstOrDefault yields the count, which
                // is 0 when nothing matches.
                var t = connectionGlobal.Query<int>(sql, new { MemberID = currentUser.MemberID, PaketProgramID = paketProgramID }).FirstOrDefault();
                return t;
            }
        }
    }
}
