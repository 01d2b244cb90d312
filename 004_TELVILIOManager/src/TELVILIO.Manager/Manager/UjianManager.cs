/*
 * Builds exam views for a member from the entity context. All projects the member's Paket rows
 * into UjianDTO as a query. GetByJadwalId resolves a schedule to its package through All and
 * copies the schedule's timing and display settings onto it, optionally attaching subjects and
 * questions with answer data hidden unless asked for. GetJawabanByUserID loads a package's
 * subjects, reads stored answers through RawManager, and files those answers under each subject by
 * the question IDs the caller passes in. All queries share the one context created by the
 * constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;

namespace TELVILIO.Manager
{
    public partial class UjianManager
    {
        /// <summary>
        /// Created once per manager instance, so every query made by the same manager goes through
        /// the same change tracker.
        /// </summary>
        private readonly TELVILIOEntities context;

        public UjianManager()
        {
            context = new TELVILIOEntities();
        }
        /// <summary>
        /// Returns a query that has not run yet and is filtered to memberID, so callers can add
        /// filters that are translated into the same SQL.
        /// </summary>
        public IQueryable<UjianDTO> All(int memberID)
        {
            return context.Pakets
                .Where(w => w.MemberID == memberID)
                .Select(s => new UjianDTO
                {
                    PaketID = s.PaketID,
                    Nama = s.Nama,
                    Deskripsi = s.Deskripsi,
                    CreatedBy = s.CreatedBy,
                    CreatedDate = s.CreatedDate,
                    UpdatedBy = s.UpdatedBy,
                    UpdatedDate = s.UpdatedDate
                });
        }
        public UjianDTO GetByJadwalId(int id, int memberID, bool withPelajaran = false, bool withJawaban = false)
        {
            // Find looks the schedule up by key with no member filter; membership is checked
            // afterwards, because the package must come from All(memberID) or an ApiException is
            // thrown.
            var dtJadwal = context.JadwalUjians.Find(id);
            if (dtJadwal == null)
                throw new ApiException("Jadwal ujian tidak ditemukan.");

            var dtPaket = All(memberID).Where(c => c.PaketID == dtJadwal.PaketID).FirstOrDefault();
            if (dtPaket == null)
                throw new ApiException("Paket ujian tidak ditemukan.");
            // Schedule fields are copied onto the DTO after it is loaded. EndUjian is the start
            // plus Durasi minutes, e.g. 08:00 with Durasi 90 gives 09:30. JenisWaktu 2 or 3 marks
            // per-subject timing, a null HideTimer becomes false and a null LayoutUjian becomes 1.
            dtPaket.JadwalUjianID = id;
            dtPaket.StartUjian = dtJadwal.Tanggal;
            dtPaket.EndUjian = dtPaket.StartUjian.AddMinutes(dtJadwal.Durasi);
            dtPaket.IsPerPelajaran = dtJadwal.JenisWaktu == 2 || dtJadwal.JenisWaktu == 3;
            dtPaket.HideTimer = dtJadwal.HideTimer ?? false;
            dtPaket.LayoutUjian = dtJadwal.LayoutUjian ?? 1;
            dtPaket.UsePreventFraud = dtJadwal.UsePreventFraud;
            dtPaket.UseRandomQuestion = dtJadwal.UseRandomQuestion;
            if (withPelajaran)
            {
                // Loads the package's subjects with their questions, ordered by Seq. When
                // withJawaban is false, every Skor is 1 and the answer key, discussion, essay
                // answer and file, video and PDF URLs are set to 0 or empty. When withJawaban is
                // true, a null Skor becomes 0.
                dtPaket.UjianPelajaran = context.PaketPelajarans.Include("Pelajaran").Include("Soal")
                    .Where(z => z.PaketID == dtPaket.PaketID)
                    .Select(x => new UjianPelajaranDTO
                    {
                        Seq = x.Seq,
                        Durasi = x.Durasi,
                        Istirahat = x.Istirahat,
                        PaketID = x.PaketID,
                        PelajaranID = x.PelajaranID,
                        PaketPelajaranID = x.PaketPelajaranID,
                        NamaPelajaran = x.Pelajaran.Nama,
                        CreatedBy = x.CreatedBy,
                        CreatedDate = x.CreatedDate,
                        UpdatedBy = x.UpdatedBy,
                        IndukPertanyaan = x.IndukPertanyaan,
                        FileAudio = x.FileAudio,
                        UpdatedDate = x.UpdatedDate,
                        NilaiPassing = x.Pelajaran.NilaiPassing,
                        Jenis = x.Jenis,
                        DataSoal = x.Soals.Select(y => new SoalUjianDTO
                        {
                            SoalID = y.SoalID,
                            Bab = y.Bab,
                            Skor = withJawaban ? y.Skor ?? 0 : 1,
                            Pertanyaan = y.Pertanyaan,
                            Pilihan1 = y.Pilihan1,
                            Pilihan2 = y.Pilihan2,
                            Pilihan3 = y.Pilihan3,
                            Pilihan4 = y.Pilihan4,
                            Pilihan5 = y.Pilihan5,
                            Pilihan6 = y.Pilihan6,
                            Pilihan7 = y.Pilihan7,
                            Pilihan8 = y.Pilihan8,
                            Pilihan9 = y.Pilihan9,
                            JawabanBenar = withJawaban ? y.Jawaban : 0,
                            Pembahasan = withJawaban ? y.Pembahasan : "",
                            JawabanEsai = withJawaban ? y.JawabanEsai : "",
                            UrlFile = withJawaban ? y.UrlFile : "",
                            UrlVideo = withJawaban ? y.UrlVideo : "",
                            UrlPDF = withJawaban ? y.UrlPDF : "",
                            Jenis = y.Jenis,
                            LabelBenar = y.LabelBenar,
                            LabelSalah = y.LabelSalah,
                            FileAudio = y.FileAudio,
                            Keterangan = y.Keterangan,
                            LabelPernyataan = y.LabelPernyataan
                        }).ToList()
                    }).OrderBy(x => x.Seq).ToList();
            }
            return dtPaket; ;
        }
        /// <summary>
        /// Returns every subject of the package. DataSoal is assigned only for subjects that appear
        /// in soalUjians, and only when the answer source returned rows.
        /// </summary>
        public async Task<List<UjianJawbanResDTO>> GetJawabanByUserID(int? userID, int? jadwalUjianID, int paketID, int? absensiId, List<SoalUjianDTO> soalUjians, string telvilioKantongConn = "")
        {
            var dtPaket = context.PaketPelajarans.Where(x => x.PaketID == paketID).Select(x => new UjianJawbanResDTO
            {
                PelajaranID = x.PelajaranID,
                PaketPelajaranID = x.PaketPelajaranID,
                NamaPelajaran = x.Pelajaran.Nama
            }).AsNoTracking().ToList();
            if (dtPaket != null)
            {
                var rawMan = new RawManager();
                // Reads answers through RawManager, passing the optional connection string. An
                // empty result leaves every subject's DataSoal unassigned.
                var dtKantong = rawMan.GetKantongBaru(userID, jadwalUjianID, absensiId, telvilioKantongConn);
                if (dtKantong.Count > 0)
                {
                    // Maps each PaketPelajaranID to the set of question IDs the caller supplied,
                    // so a SoalID listed twice counts once.
                    var soalLookup = soalUjians
                        .GroupBy(s => s.PaketPelajaranID)
                        .ToDictionary(g => g.Key, g => g.Select(x => x.SoalID).ToHashSet());


                    // Groups answer rows by SoalID, so a question with several stored rows keeps
                    // all of them.
                    var jawabanLookup = dtKantong
                        .GroupBy(j => j.SoalID)
                        .ToDictionary(g => g.Key, g => g.ToList());

                    foreach (var paket in dtPaket)
                    {
                        if (soalLookup.TryGetValue(paket.PaketPelajaranID, out var ids))
                        {
                            // If a subject's question IDs are {3, 7} and only 7 has answers,
                            // DataSoal gets the rows for 7. Questions without answers add nothing.
                            paket.DataSoal = ids
                                .Where(jawabanLookup.ContainsKey)
                                .SelectMany(id => jawabanLookup[id])
                                .ToList();
                        }
                    }
                }
            }
            return dtPaket;
        }
    }
}
