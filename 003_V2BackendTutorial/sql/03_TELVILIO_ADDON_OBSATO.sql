USE [TELVILIO_ADDON_OBSATO]
GO
-- Obsato add-on database (storefront "MAX" of member 2), connection string ObsatoConnection.
-- Same shape as the Global add-on, written from the TELVILIO.Addon.Obsato models and the SQL of
-- ObsatoController and the Obsato managers. Obsato rows carry no MemberID (the database is member 2's);
-- views that a member-scoped reader may filter expose 2 AS MemberID.

CREATE TABLE PaketProgram (
  PaketProgramID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nama nvarchar(255) NULL, Tipe int NOT NULL, Keterangan nvarchar(max) NULL, UrlImage nvarchar(max) NULL, StatusID int NULL,
  PaketGratis bit NULL, PaketReguler bit NULL, HargaReguler int NOT NULL, PaketPremium bit NULL, HargaPremium int NOT NULL,
  AdaTryout bit NULL, AdaVideo bit NULL, AdaKelasOnline bit NULL, UrlDemoVideo nvarchar(max) NULL, KeteranganLengkap nvarchar(max) NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramDetail (
  PaketProgramDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, JadwalUjianID int NOT NULL, Seq int NOT NULL, TotalBolehReset int NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramVideo (
  PaketProgramVideoID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, Nama nvarchar(255) NULL, Url nvarchar(max) NULL, Seq int NOT NULL,
  UrlThumbnail nvarchar(max) NULL, Deskripsi nvarchar(max) NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramStreaming (
  PaketProgramStreamingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, JadwalStreamingID int NOT NULL, Seq int NOT NULL,
  UrlThumbnail nvarchar(max) NULL, Deskripsi nvarchar(max) NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramBeli (
  PaketProgramBeliID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL,
  HargaAwal int NULL, Potongan int NULL, Harga int NOT NULL, StatusID int NOT NULL, SiswaID int NOT NULL,
  PromoID int NULL, PromoKode nvarchar(100) NULL, OrderTransaction nvarchar(255) NULL, TokenTransaction nvarchar(255) NULL,
  StatusTransaction int NOT NULL, MetodeBayar int NOT NULL, Jenis int NOT NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL,
  FOREIGN KEY (PaketProgramID) REFERENCES PaketProgram (PaketProgramID)
)
GO
CREATE TABLE PaketProgramBeliBukti (
  PaketProgramBeliBuktiID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NOT NULL, AtasNama nvarchar(255) NULL,
  UrlImage1 nvarchar(max) NULL, UrlImage2 nvarchar(max) NULL, UrlImage3 nvarchar(max) NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE TryoutKu (
  TryoutKuID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  SiswaID int NOT NULL, PaketProgramID int NOT NULL,
  Jenis int NOT NULL, Tipe int NULL, Harga int NULL, StatusID int NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL,
  FOREIGN KEY (PaketProgramID) REFERENCES PaketProgram (PaketProgramID)
)
GO
CREATE TABLE TryoutKuPassing (
  TryoutKuPassingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  TryoutKuID int NOT NULL, PaketProgramDetailID int NOT NULL, PassingID int NOT NULL, PassingDetailID int NOT NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE Pendaftar (
  PendaftarID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nama nvarchar(255) NULL, Email nvarchar(255) NULL, Password nvarchar(255) NULL, Token nvarchar(50) NULL,
  ExpiredDate datetime NULL, StatusID int NULL, Tipe int NULL, Telepon nvarchar(50) NULL,
  KodeReferensi nvarchar(100) NULL, Sales nvarchar(255) NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE Promo (
  PromoID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Kode nvarchar(100) NULL, Referensi nvarchar(255) NULL, Jenis int NULL, Persentase int NULL, Nominal int NULL,
  Maksimal int NULL, Keterangan nvarchar(max) NULL, StatusID int NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PromoDetail (
  PromoDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PromoID int NOT NULL, PaketProgramID int NOT NULL,
  CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- result tables filled by the score generation, same as in TELVILIO_GLOBAL
CREATE TABLE TempTryoutKuHasilPaket (
  TempTryoutKuHasilPaketID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  TryoutKuID int NULL, TryoutKuPassingID int NULL, PaketProgramBeliID int NULL, PaketProgramID int NULL,
  PaketProgramDetailID int NULL, PaketID int NULL, JadwalUjianID int NOT NULL, JadwalUjianAbsensiID int NULL,
  SiswaID int NOT NULL, NamaSiswa nvarchar(255) NULL, NamaPaket nvarchar(255) NULL, JenisWaktu int NULL, Durasi float NULL,
  Tanggal datetime NULL, TanggalSelesai datetime NULL, Nilai float NULL, NilaiPassing float NULL, HasilStatus nvarchar(50) NULL,
  NamaUniversitas nvarchar(255) NULL, Jurusan nvarchar(255) NULL, MemberID int NULL, CreatedDate datetime NULL
)
GO
CREATE TABLE TempNilaiUjianUTBK (
  TempNilaiUjianUTBKID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  MemberID int NULL, UserID int NULL, SiswaID int NOT NULL, NamaSiswa nvarchar(255) NULL, JadwalUjianID int NOT NULL,
  JadwalUjianAbsensiID int NULL, PaketID int NULL, NamaPaket nvarchar(255) NULL, PaketPelajaranID int NULL, PelajaranID int NULL,
  NamaPelajaran nvarchar(255) NULL, Seq int NULL, Jenis int NULL, Benar int NULL, Salah int NULL, Kosong int NULL, JumlahSoal int NULL,
  NilaiUTBK float NULL, Passing float NULL, NilaiAkhir float NULL, PersentaseBenar float NULL, CreatedDate datetime NULL
)
GO

-- ===================== views =====================
CREATE VIEW VPaketProgram AS
SELECT pp.*,
  CASE WHEN pp.PaketGratis = 1 THEN 1 WHEN pp.PaketReguler = 1 THEN 2 WHEN pp.PaketPremium = 1 THEN 3 ELSE 0 END AS Jenis,
  (SELECT MAX(ju.TanggalSelesai) FROM PaketProgramDetail d
     JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = d.JadwalUjianID
    WHERE d.PaketProgramID = pp.PaketProgramID) AS TanggalSelesai
FROM PaketProgram pp
GO
-- my packages (TryoutKuDTO); the purchase is the student's latest one of the package
CREATE VIEW VTryoutKu AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, pb.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, 2 AS MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pb.MetodeBayar,
  (SELECT MAX(ju.TanggalSelesai) FROM PaketProgramDetail d
     JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = d.JadwalUjianID
    WHERE d.PaketProgramID = tk.PaketProgramID) AS TanggalSelesai
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = (SELECT MAX(b.PaketProgramBeliID) FROM PaketProgramBeli b
  WHERE b.SiswaID = tk.SiswaID AND b.PaketProgramID = tk.PaketProgramID)
WHERE pp.AdaTryout = 1
GO
CREATE VIEW ViewVideoKu AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, pb.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, 2 AS MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pb.MetodeBayar
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = (SELECT MAX(b.PaketProgramBeliID) FROM PaketProgramBeli b
  WHERE b.SiswaID = tk.SiswaID AND b.PaketProgramID = tk.PaketProgramID)
WHERE pp.AdaVideo = 1
GO
CREATE VIEW ViewKelasOnline AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, pb.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, 2 AS MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pb.MetodeBayar,
  (SELECT MIN(js.TanggalMulai) FROM PaketProgramStreaming s
     JOIN TELVILIO_OBSATO.dbo.JadwalStreaming js ON js.JadwalStreamingID = s.JadwalStreamingID
    WHERE s.PaketProgramID = tk.PaketProgramID) AS TanggalMulai,
  (SELECT MAX(js.TanggalSelesai) FROM PaketProgramStreaming s
     JOIN TELVILIO_OBSATO.dbo.JadwalStreaming js ON js.JadwalStreamingID = s.JadwalStreamingID
    WHERE s.PaketProgramID = tk.PaketProgramID) AS TanggalSelesai
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = (SELECT MAX(b.PaketProgramBeliID) FROM PaketProgramBeli b
  WHERE b.SiswaID = tk.SiswaID AND b.PaketProgramID = tk.PaketProgramID)
WHERE pp.AdaKelasOnline = 1
GO
-- one row per owned package and try-out in it, with the student's first attempt (0 = not started)
CREATE VIEW VTryoutKuPaket AS
SELECT tk.TryoutKuID, tk.PaketProgramID, tk.SiswaID, 2 AS MemberID, tk.CreatedBy, tk.Jenis, tk.Jenis AS JenisPaket,
  pp.Tipe, pp.UrlImage, ppd.PaketProgramDetailID, ppd.JadwalUjianID, ppd.Seq, ppd.TotalBolehReset,
  ju.JenisWaktu, ju.Durasi, ju.IsFullDay, ju.Tanggal, ju.TanggalSelesai, ju.Jenis AS JadwalUjianJenis,
  CAST(CASE WHEN ju.Token IS NULL OR ju.Token = '' THEN 0 ELSE 1 END AS bit) AS HaveToken,
  p.Nama AS NamaPaket, p.Deskripsi, p.UrlVideo,
  ISNULL(jua.JadwalUjianAbsensiID, 0) AS JadwalUjianAbsensiID, jua.StatusID AS JadwalUjianAbsensiStatus,
  (SELECT MIN(tp.TryoutKuPassingID) FROM TryoutKuPassing tp
    WHERE tp.TryoutKuID = tk.TryoutKuID AND tp.PaketProgramDetailID = ppd.PaketProgramDetailID) AS TryoutKuPassingID
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
JOIN PaketProgramDetail ppd ON ppd.PaketProgramID = tk.PaketProgramID
LEFT JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = ppd.JadwalUjianID
LEFT JOIN TELVILIO_OBSATO.dbo.Paket p ON p.PaketID = ju.PaketID
LEFT JOIN TELVILIO_OBSATO.dbo.JadwalUjianAbsensi jua
  ON jua.JadwalUjianID = ppd.JadwalUjianID AND jua.SiswaID = tk.SiswaID AND ISNULL(jua.Sequence, 1) = 1
GO
CREATE VIEW ViewDetailProgram AS
SELECT pp.PaketProgramID, 2 AS MemberID, YEAR(pb.CreatedDate) AS [Year], MONTH(pb.CreatedDate) AS [Month],
  pp.Nama, pp.HargaReguler AS Harga, COUNT(1) AS JumlahPendaftar, CAST(SUM(pb.Harga) AS bigint) AS Total,
  CASE WHEN pp.AdaKelasOnline = 1 THEN 1 ELSE 0 END AS AdaKelasOnline,
  CASE WHEN pp.AdaVideo = 1 THEN 1 ELSE 0 END AS AdaVideo,
  CASE WHEN pp.AdaTryout = 1 THEN 1 ELSE 0 END AS AdaTryout
FROM PaketProgramBeli pb
JOIN PaketProgram pp ON pp.PaketProgramID = pb.PaketProgramID
WHERE pb.StatusID = 3
GROUP BY pp.PaketProgramID, YEAR(pb.CreatedDate), MONTH(pb.CreatedDate), pp.Nama, pp.HargaReguler,
  pp.AdaKelasOnline, pp.AdaVideo, pp.AdaTryout
GO
CREATE VIEW VDashboard AS
SELECT 2 AS MemberID,
  COUNT(1) AS PendaftarSemua,
  SUM(CASE WHEN YEAR(pb.CreatedDate) = YEAR(GETUTCDATE()) AND MONTH(pb.CreatedDate) = MONTH(GETUTCDATE()) THEN 1 ELSE 0 END) AS PendaftarBulanIni,
  SUM(CASE WHEN CAST(pb.CreatedDate AS date) = CAST(GETUTCDATE() AS date) THEN 1 ELSE 0 END) AS PendaftarHariIni,
  SUM(CASE WHEN pb.StatusID = 2 THEN 1 ELSE 0 END) AS PendaftarOnCheck,
  CAST(SUM(CASE WHEN pb.StatusID = 3 AND YEAR(pb.CreatedDate) = YEAR(GETUTCDATE()) AND MONTH(pb.CreatedDate) = MONTH(GETUTCDATE())
    THEN pb.Harga ELSE 0 END) AS bigint) AS PendapatanBulanIni
FROM PaketProgramBeli pb
GO
CREATE VIEW ViewNilaiRataRata AS
SELECT t.JadwalUjianID, ju.Sesi, CAST(FLOOR(AVG(t.Nilai)) AS int) AS Rate
FROM TempTryoutKuHasilPaket t
JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = t.JadwalUjianID
GROUP BY t.JadwalUjianID, ju.Sesi
GO
-- paid purchases of one month per package; @MemberID is accepted for the Global callers' shape
CREATE PROCEDURE GetSummaryPembelian @Year int, @Month int, @MemberID int = 2
AS
SELECT v.PaketProgramID, v.Nama, v.Harga, v.JumlahPendaftar, v.Total, v.AdaKelasOnline, v.AdaVideo, v.AdaTryout
FROM ViewDetailProgram v
WHERE v.[Year] = @Year AND v.[Month] = @Month
ORDER BY v.Total DESC
GO
-- Results of the try-outs the students own (TryoutKu), from the scores of their attempts; run by the main
-- database's SpGenerateNilaiV2 for the attempt or the schedule it scores, replacing the earlier rows of those attempts.
-- One row per attempt (TempTryoutKuHasilPaket: score against the passing goal chosen for the try-out, TryoutKuPassing)
-- and one row per attempt and subject (TempNilaiUjianUTBK).
CREATE PROCEDURE SpGenerateHasilTryout @JadwalUjianID int, @JadwalUjianAbsensiID int = NULL
AS
BEGIN
  SET NOCOUNT ON;
  DELETE FROM TempTryoutKuHasilPaket WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);
  DELETE FROM TempNilaiUjianUTBK WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);

  INSERT INTO TempTryoutKuHasilPaket (TryoutKuID, TryoutKuPassingID, PaketProgramID, PaketProgramDetailID, PaketID, JadwalUjianID, JadwalUjianAbsensiID,
    SiswaID, NamaSiswa, NamaPaket, JenisWaktu, Durasi, Tanggal, TanggalSelesai, Nilai, NilaiPassing, HasilStatus, NamaUniversitas, Jurusan, MemberID, CreatedDate)
  SELECT tk.TryoutKuID, tkp.TryoutKuPassingID, tk.PaketProgramID, d.PaketProgramDetailID, ju.PaketID, ju.JadwalUjianID, jua.JadwalUjianAbsensiID,
    jua.SiswaID, s.Nama, p.Nama, ju.JenisWaktu, ju.Durasi, ju.Tanggal, ju.TanggalSelesai, n.Nilai, pd.PassingGrade,
    CASE WHEN pd.PassingDetailID IS NULL THEN NULL WHEN n.Nilai >= pd.PassingGrade THEN 'Lulus' ELSE 'Tidak Lulus' END,
    ps.NamaUniversitas, pd.Jurusan, jua.MemberID, GETUTCDATE()
  FROM TELVILIO_OBSATO.dbo.JadwalUjianAbsensi jua
  JOIN (SELECT JadwalUjianAbsensiID, SUM(Skor) AS Nilai FROM TELVILIO_OBSATO.dbo.JadwalUjianNilai GROUP BY JadwalUjianAbsensiID) n ON n.JadwalUjianAbsensiID = jua.JadwalUjianAbsensiID
  JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = jua.JadwalUjianID
  JOIN TELVILIO_OBSATO.dbo.Paket p ON p.PaketID = ju.PaketID
  JOIN TELVILIO_OBSATO.dbo.Siswa s ON s.SiswaID = jua.SiswaID
  JOIN TryoutKu tk ON tk.SiswaID = jua.SiswaID
  JOIN PaketProgramDetail d ON d.PaketProgramID = tk.PaketProgramID AND d.JadwalUjianID = jua.JadwalUjianID
  LEFT JOIN TryoutKuPassing tkp ON tkp.TryoutKuPassingID = (SELECT MIN(x.TryoutKuPassingID) FROM TryoutKuPassing x
    WHERE x.TryoutKuID = tk.TryoutKuID AND x.PaketProgramDetailID = d.PaketProgramDetailID)
  LEFT JOIN TELVILIO_OBSATO.dbo.PassingDetail pd ON pd.PassingDetailID = tkp.PassingDetailID
  LEFT JOIN TELVILIO_OBSATO.dbo.Passing ps ON ps.PassingID = pd.PassingID
  WHERE jua.JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR jua.JadwalUjianAbsensiID = @JadwalUjianAbsensiID);

  INSERT INTO TempNilaiUjianUTBK (MemberID, UserID, SiswaID, NamaSiswa, JadwalUjianID, JadwalUjianAbsensiID, PaketID, NamaPaket, PaketPelajaranID, PelajaranID,
    NamaPelajaran, Seq, Benar, Salah, Kosong, JumlahSoal, NilaiUTBK, Passing, CreatedDate)
  SELECT t.MemberID, jua.CreatedBy, t.SiswaID, t.NamaSiswa, t.JadwalUjianID, t.JadwalUjianAbsensiID, t.PaketID, t.NamaPaket, n.PaketPelajaranID, pp.PelajaranID,
    pl.Nama, pp.Seq, n.Benar, n.Salah, n.Kosong, ISNULL(n.Benar, 0) + ISNULL(n.Salah, 0) + ISNULL(n.Kosong, 0), n.Skor, n.Passing, GETUTCDATE()
  FROM TempTryoutKuHasilPaket t
  JOIN TELVILIO_OBSATO.dbo.JadwalUjianAbsensi jua ON jua.JadwalUjianAbsensiID = t.JadwalUjianAbsensiID
  JOIN TELVILIO_OBSATO.dbo.JadwalUjianNilai n ON n.JadwalUjianAbsensiID = t.JadwalUjianAbsensiID
  JOIN TELVILIO_OBSATO.dbo.PaketPelajaran pp ON pp.PaketPelajaranID = n.PaketPelajaranID
  JOIN TELVILIO_OBSATO.dbo.Pelajaran pl ON pl.PelajaranID = pp.PelajaranID
  WHERE t.JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR t.JadwalUjianAbsensiID = @JadwalUjianAbsensiID);
END
GO
