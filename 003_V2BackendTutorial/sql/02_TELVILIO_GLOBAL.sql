USE [TELVILIO_GLOBAL]
GO
-- Global add-on (storefront) database, connection string GlobalConnection.
-- Written from the Dapper/SimpleCRUD models of TELVILIO.Addon.Global (class = table, property = column)
-- and the SQL strings in 001_TELVILIOAddon / 002_TELVILIOAPI. Views join the main database by
-- three-part name (TELVILIO_OBSATO.dbo.X), so 01_TELVILIO_OBSATO.sql runs first.
-- Every "BaseDTO" table ends with MemberID, CreatedDate, UpdatedDate, CreatedBy, UpdatedBy.

CREATE TABLE PaketProgram (
  PaketProgramID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Kode nvarchar(100) NULL, Nama nvarchar(255) NULL, Tipe int NOT NULL,
  Keterangan nvarchar(max) NULL, UrlImage nvarchar(max) NULL, StatusID int NULL,
  PaketGratis bit NULL, PaketReguler bit NULL, HargaBaseReguler int NOT NULL, HargaReguler int NOT NULL,
  PaketPremium bit NULL, HargaBasePremium int NOT NULL, HargaPremium int NOT NULL,
  AdaTryout bit NULL, AdaVideo bit NULL, AdaKelasOnline bit NULL,
  UrlDemoVideo nvarchar(max) NULL, KeteranganLengkap nvarchar(max) NULL, AutoApprovePremium bit NULL,
  IsRekomendasi bit NULL, IsFavorit bit NULL, PersiapanKelas nvarchar(max) NULL, MentorID int NULL,
  Kuota int NULL, ExpiredDays int NULL, UrlImageMobile nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramDetail (
  PaketProgramDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, JadwalUjianID int NOT NULL, Seq int NOT NULL, Deskripsi nvarchar(max) NULL,
  IniGratis bit NULL, IniReguler bit NULL, IniPremium bit NULL, Alias nvarchar(255) NULL, TagID int NULL,
  GrupAngkatan nvarchar(255) NULL, GrupBelajar nvarchar(255) NULL, UrlThumbnail nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramDetailMateri (
  PaketProgramDetailMateriID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramDetailID int NOT NULL, Nama nvarchar(255) NULL, Link nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramDetailTag (
  PaketProgramDetailTagID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramDetailID int NOT NULL, TagID int NOT NULL, CreatedDate datetime NULL, CreatedBy int NULL
)
GO
CREATE TABLE PaketProgramVideo (
  PaketProgramVideoID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, Nama nvarchar(255) NULL, Url nvarchar(max) NULL, UrlThumbnail nvarchar(max) NULL,
  Seq int NOT NULL, Deskripsi nvarchar(max) NULL, IniGratis bit NOT NULL, IniReguler bit NOT NULL, IniPremium bit NOT NULL,
  GrupAngkatan nvarchar(255) NULL, GrupBelajar nvarchar(255) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramVideoMateri (
  PaketProgramVideoMateriID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramVideoID int NOT NULL, Nama nvarchar(255) NULL, Link nvarchar(max) NULL, Type int NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- JadwalStreamingID points at TELVILIO_OBSATO.dbo.JadwalStreaming
CREATE TABLE PaketProgramStreaming (
  PaketProgramStreamingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, JadwalStreamingID int NOT NULL, Seq int NOT NULL, UrlThumbnail nvarchar(max) NULL,
  Deskripsi nvarchar(max) NULL, IniGratis bit NOT NULL, IniReguler bit NOT NULL, IniPremium bit NOT NULL,
  GrupAngkatan nvarchar(255) NULL, GrupBelajar nvarchar(255) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramStreamingMateri (
  PaketProgramStreamingMateriID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramStreamingID int NOT NULL, Nama nvarchar(255) NULL, Type int NULL, Link nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramBundling (
  PaketProgramBundlingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, Jenis int NOT NULL, Jumlah int NOT NULL, Harga int NOT NULL, Seq int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramMateri (
  PaketProgramMateriID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL, Nama nvarchar(255) NULL, Link nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- a purchase; StatusID 1 belum bayar, 2 sedang diperiksa, 3 sedang berjalan (paid), 4 dibatalkan, 7 kedaluwarsa;
-- MetodeBayar 0 lainnya, 1 transfer, 2 BNI VA, 3 BSI VA, 4 Mandiri VA, 5 Mandiri QRIS. A sold package cannot be deleted (547).
CREATE TABLE PaketProgramBeli (
  PaketProgramBeliID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramID int NOT NULL,
  HargaAwal int NULL, Potongan int NULL, Harga int NOT NULL, StatusID int NOT NULL, SiswaID int NOT NULL,
  PromoID int NULL, PromoKode nvarchar(100) NULL, OrderTransaction nvarchar(255) NULL, TokenTransaction nvarchar(255) NULL,
  StatusTransaction int NOT NULL, MetodeBayar int NOT NULL, Jenis int NOT NULL, IsBundle bit NOT NULL, ExpiredTransaction datetime NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL,
  FOREIGN KEY (PaketProgramID) REFERENCES PaketProgram (PaketProgramID)
)
GO
CREATE TABLE PaketProgramBeliBukti (
  PaketProgramBeliBuktiID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NOT NULL, AtasNama nvarchar(255) NULL,
  UrlImage1 nvarchar(max) NULL, UrlImage2 nvarchar(max) NULL, UrlImage3 nvarchar(max) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramBeliEmail (
  PaketProgramBeliEmailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NOT NULL, Email nvarchar(255) NULL, SiswaID int NOT NULL, Harga int NOT NULL,
  NamaLengkap nvarchar(255) NULL, NamaPanggilan nvarchar(255) NULL, NIK nvarchar(50) NULL, Domisili nvarchar(255) NULL,
  NoWhatsapp nvarchar(50) NULL, NoWhatsappWali nvarchar(50) NULL, RiwayatPenyakit nvarchar(max) NULL, KodeUnik nvarchar(100) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PaketProgramBeliPassing (
  PaketProgramBeliPassingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NOT NULL, PaketProgramDetailID int NOT NULL, PassingID int NOT NULL, PassingDetailID int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- a package a student owns (Jenis 1 gratis, 2 reguler, 3 premium)
CREATE TABLE TryoutKu (
  TryoutKuID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  SiswaID int NOT NULL, PaketProgramID int NOT NULL,
  Jenis int NOT NULL, Tipe int NULL, Harga int NULL, StatusID int NULL, PaketProgramBeliID int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL,
  FOREIGN KEY (PaketProgramID) REFERENCES PaketProgram (PaketProgramID)
)
GO
-- PassingID / PassingDetailID point at TELVILIO_OBSATO.dbo.Passing / PassingDetail
CREATE TABLE TryoutKuPassing (
  TryoutKuPassingID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  TryoutKuID int NOT NULL, PaketProgramDetailID int NOT NULL, PassingID int NOT NULL, PassingDetailID int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE Pendaftar (
  PendaftarID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nama nvarchar(255) NULL, Email nvarchar(255) NULL, Password nvarchar(255) NULL, Token nvarchar(50) NULL,
  ExpiredDate datetime NULL, StatusID int NULL, Tipe int NULL, Telepon nvarchar(50) NULL, TanggalLahir datetime NULL,
  NamaAyah nvarchar(255) NULL, WaAyah nvarchar(50) NULL, Prefix nvarchar(100) NULL, PendidikanTerakhir nvarchar(255) NULL,
  AsalSekolah nvarchar(255) NULL, ProvinsiID int NULL, KabupatenID int NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE Promo (
  PromoID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Kode nvarchar(100) NULL, Referensi nvarchar(255) NULL, Jenis int NULL, Persentase int NULL, Nominal int NULL,
  Maksimal int NULL, Keterangan nvarchar(max) NULL, StatusID int NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE PromoDetail (
  PromoDetailID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PromoID int NOT NULL, PaketProgramID int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- a tree of tags (ParentTagID); JadwalUjianID points at TELVILIO_OBSATO.dbo.JadwalUjian
CREATE TABLE Tag (
  TagID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  ParentTagID int NULL, Kode nvarchar(100) NULL, Nama nvarchar(255) NULL, IsLastTag bit NULL, JadwalUjianID int NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE Mentor (
  MentorID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Nama nvarchar(255) NULL, Posisi nvarchar(255) NULL, StatusID int NOT NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- book-receipt vouchers; BeliIds is a comma list of PaketProgramBeliID that used it
CREATE TABLE DaftarResi (
  DaftarResiID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  NomorResi nvarchar(100) NULL, BeliIds nvarchar(max) NULL, Jumlah int NOT NULL, Dipakai int NOT NULL, StatusID int NULL,
  KodePaketProgram nvarchar(100) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- a receipt number is issued once per member (the import reports "sudah ada"; a single create answers 2601)
CREATE UNIQUE INDEX UX_DaftarResi_Member_Nomor ON DaftarResi (MemberID, NomorResi)
GO
-- bills read by the banks' host-to-host side (BSI VA, Mandiri VA, Mandiri QRIS)
CREATE TABLE TagihanBayarBsi (
  Id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NULL, IdInvoice nvarchar(100) NULL, NominalTagihan int NULL, BiayaAdmin int NULL,
  Informasi nvarchar(max) NULL, NomorJurnalPembukuan nvarchar(100) NULL, WaktuTransaksi datetime NULL, ExpiredTagihan datetime NULL,
  ChannelPembayaran nvarchar(100) NULL, StatusPembayaranId int NOT NULL, StatusPembayaranNama nvarchar(100) NULL,
  Email nvarchar(255) NULL, MemberKode nvarchar(50) NULL, NamaSiswa nvarchar(255) NULL, PaketProgramNama nvarchar(255) NULL,
  TokenTransaction nvarchar(255) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
CREATE TABLE TagihanBayarMandiri (
  Id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NULL, IdInvoice nvarchar(100) NULL, NominalTagihan int NULL, BiayaAdmin int NULL,
  Informasi nvarchar(max) NULL, NomorJurnalPembukuan nvarchar(100) NULL, WaktuTransaksi datetime NULL, ExpiredTagihan datetime NULL,
  ChannelPembayaran nvarchar(100) NULL, StatusPembayaranId int NOT NULL, StatusPembayaranNama nvarchar(100) NULL,
  Email nvarchar(255) NULL, MemberKode nvarchar(50) NULL, NamaSiswa nvarchar(255) NULL, PaketProgramNama nvarchar(255) NULL,
  TokenTransaction nvarchar(255) NULL,
  MemberID int NOT NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- written by the Mandiri QRIS side (ClientService.MandiriQrisGenerate); the code reads QrContent by PaketProgramBeliID
CREATE TABLE TagihanBayarMandiriQris (
  Id bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PaketProgramBeliID int NULL, SiswaID int NULL, SiswaName nvarchar(255) NULL, UserID int NULL,
  PartnerReferenceNo nvarchar(100) NULL, ReferenceNo nvarchar(100) NULL, Amount decimal(18,2) NULL, FeeAmount decimal(18,2) NULL,
  QrContent nvarchar(max) NULL, ExpiredTagihan datetime NULL, StatusPembayaranId int NULL, StatusPembayaranNama nvarchar(100) NULL,
  MemberID int NULL, CreatedDate datetime NULL, UpdatedDate datetime NULL, CreatedBy int NULL, UpdatedBy int NULL
)
GO
-- TOEFL/EA certificate numbers; the number shown is SertifikatID
CREATE TABLE Sertifikat (
  SertifikatID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  SiswaID int NOT NULL, [Year] int NOT NULL, [Month] int NOT NULL, JadwalUjianID int NOT NULL, JadwalUjianAbsensiID int NOT NULL,
  Seq int NOT NULL, Nomor nvarchar(100) NULL, MemberID int NOT NULL, CreatedDate datetime NULL, CreatedBy int NULL
)
GO
-- result tables filled by the score generation (SpGenerateNilaiV2 of the main database, through SpGenerateHasilTryout)
-- and cleared by ResetPengerjaan; one row per attempt of a try-out (TempTryoutKuHasilPaket)
-- and per attempt and subject (TempNilaiUjianUTBK). No PassingID/PassingDetailID here: the code joins
-- TryoutKuPassing / PaketProgramBeliPassing and names those columns unqualified.
CREATE TABLE TempTryoutKuHasilPaket (
  TempTryoutKuHasilPaketID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  TryoutKuID int NULL, TryoutKuPassingID int NULL, PaketProgramBeliID int NULL, PaketProgramBeliPassingID int NULL,
  PaketProgramID int NULL, PaketProgramDetailID int NULL, PaketID int NULL, JadwalUjianID int NOT NULL, JadwalUjianAbsensiID int NULL,
  SiswaID int NOT NULL, NamaSiswa nvarchar(255) NULL, NamaPaket nvarchar(255) NULL, JenisWaktu int NULL, Durasi float NULL,
  Tanggal datetime NULL, TanggalSelesai datetime NULL, Nilai float NULL, NilaiPassing float NULL, HasilStatus nvarchar(50) NULL,
  NamaUniversitas nvarchar(255) NULL, Jurusan nvarchar(255) NULL, NilaiPassing2 float NULL,
  NamaUniversitas2 nvarchar(255) NULL, Jurusan2 nvarchar(255) NULL, MemberID int NULL, CreatedDate datetime NULL
)
GO
CREATE TABLE TempNilaiUjianUTBK (
  TempNilaiUjianUTBKID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  MemberID int NOT NULL, UserID int NULL, SiswaID int NOT NULL, NamaSiswa nvarchar(255) NULL, JadwalUjianID int NOT NULL,
  JadwalUjianAbsensiID int NULL, PaketID int NULL, NamaPaket nvarchar(255) NULL, PaketPelajaranID int NULL, PelajaranID int NULL,
  NamaPelajaran nvarchar(255) NULL, Seq int NULL, Jenis int NULL, Benar int NULL, Salah int NULL, Kosong int NULL, JumlahSoal int NULL,
  BenarPG int NULL, SalahPG int NULL, KosongPG int NULL, BenarEsai int NULL, SalahEsai int NULL, KosongEsai int NULL,
  NilaiUTBK float NULL, Passing float NULL, NilaiAkhir float NULL, PersentaseBenar float NULL, CreatedDate datetime NULL
)
GO
CREATE TABLE TempNilaiPsikotestPsd (
  TempNilaiPsikotestPsdID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  SiswaID int NOT NULL, JadwalUjianID int NOT NULL, UserID int NOT NULL, CabangID int NOT NULL, MemberID int NOT NULL,
  JadwalUjianAbsensiID int NULL, NamaSiswa nvarchar(255) NULL, Username nvarchar(255) NULL, AsalSekolah nvarchar(255) NULL,
  Visual float NULL, Audio float NULL, Kinestetik float NULL, Dominance float NULL, Influence float NULL, Steadiness float NULL,
  Conscientiousness float NULL, Extrovert float NULL, Introvert float NULL, Sensorik float NULL, Intuisif float NULL,
  Thinking float NULL, Feeling float NULL, Judging float NULL, Percelving float NULL, OtakKanan float NULL, OtakKiri float NULL,
  Marah float NULL, Cemas float NULL, MerasaBersalah float NULL, KepercayaanDiri float NULL, Penalaran float NULL,
  DayaTangkap float NULL, BerfikirLogis float NULL, AbstraksiBahasa float NULL, DayaIngat float NULL, PraktisBerhitung float NULL,
  TeoritisBerhitung float NULL, Sintesa float NULL, Analisa float NULL, DayaBangunRuang float NULL, Aesthetic float NULL,
  Medical float NULL, Practical float NULL, Outdoor float NULL, Scientific float NULL, Mecanical float NULL, Literary float NULL,
  SocialService float NULL, Clerical float NULL, PersonilContact float NULL, Computational float NULL, Musical float NULL,
  SkorKuantitatif float NULL, SkorVerbal float NULL, SkorPenalaran float NULL, IndexKuantitatif float NULL, IndexVerbal float NULL,
  IndexPenalaran float NULL, IQ int NULL, SaranJurusan nvarchar(255) NULL, Rekomendasi nvarchar(max) NULL,
  CreatedBy int NULL, CreatedDate datetime NULL
)
GO

-- ===================== views =====================
-- packages on sale (StatusID 1 = Ready), read as PaketProgramView; TanggalSelesai = last try-out end
CREATE VIEW VPaketProgramAktif AS
SELECT pp.*,
  (SELECT MAX(ju.TanggalSelesai) FROM PaketProgramDetail d
     JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = d.JadwalUjianID
    WHERE d.PaketProgramID = pp.PaketProgramID) AS TanggalSelesai
FROM PaketProgram pp
WHERE pp.StatusID = 1
GO
-- every package, read as PaketProgramDTO (Jenis = the lowest level it is sold at: 1 gratis, 2 reguler, 3 premium)
CREATE VIEW VPaketProgram AS
SELECT pp.*,
  CASE WHEN pp.PaketGratis = 1 THEN 1 WHEN pp.PaketReguler = 1 THEN 2 WHEN pp.PaketPremium = 1 THEN 3 ELSE 0 END AS Jenis,
  (SELECT MAX(ju.TanggalSelesai) FROM PaketProgramDetail d
     JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = d.JadwalUjianID
    WHERE d.PaketProgramID = pp.PaketProgramID) AS TanggalSelesai
FROM PaketProgram pp
GO
-- the packages a student bought or was given
CREATE VIEW VPaketKu AS
SELECT pb.SiswaID, pb.PaketProgramID, pb.PaketProgramBeliID, pb.Jenis, pb.StatusID, pb.MemberID FROM PaketProgramBeli pb
UNION
SELECT tk.SiswaID, tk.PaketProgramID, tk.PaketProgramBeliID, tk.Jenis, tk.StatusID, tk.MemberID FROM TryoutKu tk
GO
-- my packages (TryoutKuDTO): try-out, video and online-class packages
CREATE VIEW VTryoutKu AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, tk.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, tk.MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate,
  pp.Kode, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pp.PersiapanKelas, pp.ExpiredDays,
  pp.MentorID AS MentorId, m.Nama AS MentorNama, m.Posisi AS MentorPosisi,
  pb.MetodeBayar, pb.ExpiredTransaction AS Expired,
  (SELECT MAX(ju.TanggalSelesai) FROM PaketProgramDetail d
     JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = d.JadwalUjianID
    WHERE d.PaketProgramID = tk.PaketProgramID) AS TanggalSelesai
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = tk.PaketProgramBeliID
LEFT JOIN Mentor m ON m.MentorID = pp.MentorID
WHERE pp.AdaTryout = 1
GO
CREATE VIEW ViewVideoKu AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, tk.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, tk.MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate,
  pp.Kode, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pp.PersiapanKelas, pp.ExpiredDays,
  pp.MentorID AS MentorId, m.Nama AS MentorNama, m.Posisi AS MentorPosisi,
  pb.MetodeBayar, pb.ExpiredTransaction AS Expired
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = tk.PaketProgramBeliID
LEFT JOIN Mentor m ON m.MentorID = pp.MentorID
WHERE pp.AdaVideo = 1
GO
CREATE VIEW ViewKelasOnline AS
SELECT tk.TryoutKuID, tk.SiswaID, tk.PaketProgramID, tk.PaketProgramBeliID, tk.Jenis, tk.Harga, tk.StatusID, tk.MemberID,
  tk.CreatedBy, tk.CreatedDate, tk.UpdatedBy, tk.UpdatedDate,
  pp.Kode, pp.Nama, pp.Tipe, pp.Keterangan, pp.UrlImage, pp.PersiapanKelas, pp.ExpiredDays,
  pp.MentorID AS MentorId, m.Nama AS MentorNama, m.Posisi AS MentorPosisi,
  pb.MetodeBayar, pb.ExpiredTransaction AS Expired,
  (SELECT MIN(js.TanggalMulai) FROM PaketProgramStreaming s
     JOIN TELVILIO_OBSATO.dbo.JadwalStreaming js ON js.JadwalStreamingID = s.JadwalStreamingID
    WHERE s.PaketProgramID = tk.PaketProgramID) AS TanggalMulai,
  (SELECT MAX(js.TanggalSelesai) FROM PaketProgramStreaming s
     JOIN TELVILIO_OBSATO.dbo.JadwalStreaming js ON js.JadwalStreamingID = s.JadwalStreamingID
    WHERE s.PaketProgramID = tk.PaketProgramID) AS TanggalSelesai
FROM TryoutKu tk
JOIN PaketProgram pp ON pp.PaketProgramID = tk.PaketProgramID
LEFT JOIN PaketProgramBeli pb ON pb.PaketProgramBeliID = tk.PaketProgramBeliID
LEFT JOIN Mentor m ON m.MentorID = pp.MentorID
WHERE pp.AdaKelasOnline = 1
GO
-- one row per owned package and try-out in it (TryoutKuPaketDTO), with the student's first attempt
-- (JadwalUjianAbsensiID 0 = not started); CreatedBy is the owner's user
CREATE VIEW VTryoutKuPaket AS
SELECT tk.TryoutKuID, tk.PaketProgramID, tk.PaketProgramBeliID, tk.SiswaID, tk.MemberID, tk.CreatedBy,
  tk.Jenis, tk.Jenis AS JenisPaket, pp.Tipe, pp.UrlImage,
  ppd.PaketProgramDetailID, ppd.JadwalUjianID, ppd.Seq, ppd.Deskripsi, ppd.IniGratis, ppd.IniReguler, ppd.IniPremium,
  ppd.GrupAngkatan, ppd.GrupBelajar, ppd.UrlThumbnail,
  ju.JenisWaktu, ju.Durasi, ju.IsFullDay, ju.Tanggal, ju.TanggalSelesai, ju.Jenis AS JadwalUjianJenis,
  CAST(CASE WHEN ju.Token IS NULL OR ju.Token = '' THEN 0 ELSE 1 END AS bit) AS HaveToken,
  p.Nama AS NamaPaket, p.UrlVideo,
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
-- paid purchases (StatusID 3) per package, member and month of purchase (ViewDetailProgram)
CREATE VIEW ViewDetailProgram AS
SELECT pp.PaketProgramID, pb.MemberID, YEAR(pb.CreatedDate) AS [Year], MONTH(pb.CreatedDate) AS [Month],
  pp.Nama, pp.HargaReguler AS Harga, COUNT(1) AS JumlahPendaftar, CAST(SUM(pb.Harga) AS bigint) AS Total,
  CASE WHEN pp.AdaKelasOnline = 1 THEN 1 ELSE 0 END AS AdaKelasOnline,
  CASE WHEN pp.AdaVideo = 1 THEN 1 ELSE 0 END AS AdaVideo,
  CASE WHEN pp.AdaTryout = 1 THEN 1 ELSE 0 END AS AdaTryout
FROM PaketProgramBeli pb
JOIN PaketProgram pp ON pp.PaketProgramID = pb.PaketProgramID
WHERE pb.StatusID = 3
GROUP BY pp.PaketProgramID, pb.MemberID, YEAR(pb.CreatedDate), MONTH(pb.CreatedDate), pp.Nama, pp.HargaReguler,
  pp.AdaKelasOnline, pp.AdaVideo, pp.AdaTryout
GO
-- storefront counters per member (DashboardGlobalDTO); the code fills the revenue of last month from GetSummaryPembelian
CREATE VIEW VDashboard AS
SELECT pb.MemberID,
  COUNT(1) AS PendaftarSemua,
  SUM(CASE WHEN YEAR(pb.CreatedDate) = YEAR(GETUTCDATE()) AND MONTH(pb.CreatedDate) = MONTH(GETUTCDATE()) THEN 1 ELSE 0 END) AS PendaftarBulanIni,
  SUM(CASE WHEN CAST(pb.CreatedDate AS date) = CAST(GETUTCDATE() AS date) THEN 1 ELSE 0 END) AS PendaftarHariIni,
  SUM(CASE WHEN pb.StatusID = 2 THEN 1 ELSE 0 END) AS PendaftarOnCheck,
  CAST(SUM(CASE WHEN pb.StatusID = 3 AND YEAR(pb.CreatedDate) = YEAR(GETUTCDATE()) AND MONTH(pb.CreatedDate) = MONTH(GETUTCDATE())
    THEN pb.Harga ELSE 0 END) AS bigint) AS PendapatanBulanIni
FROM PaketProgramBeli pb
GROUP BY pb.MemberID
GO
-- average score per try-out schedule and session (ViewNilaiRataRata)
CREATE VIEW ViewNilaiRataRata AS
SELECT t.JadwalUjianID, ju.Sesi, CAST(FLOOR(AVG(t.Nilai)) AS int) AS Rate
FROM TempTryoutKuHasilPaket t
JOIN TELVILIO_OBSATO.dbo.JadwalUjian ju ON ju.JadwalUjianID = t.JadwalUjianID
GROUP BY t.JadwalUjianID, ju.Sesi
GO

-- ===================== procedures =====================
-- Tags of a member with their path from the root (Mapping, up to four levels, "Root > ... > Tag").
-- @TagID / @ChildMappingID: only that tag (NULL matches nothing); else @IsLastTag 1 = leaf tags only,
-- 0 = folders only (IsLastTag 0 or NULL), NULL = all.
CREATE PROCEDURE SP_TagMapping @MemberID int, @TagID int = -1, @ChildMappingID int = -1, @IsLastTag bit = NULL
AS
SELECT t.*, p1.Nama AS ParentTagNama,
  CONCAT(CASE WHEN p3.TagID IS NULL THEN '' ELSE CONCAT(p3.Nama, ' > ') END,
         CASE WHEN p2.TagID IS NULL THEN '' ELSE CONCAT(p2.Nama, ' > ') END,
         CASE WHEN p1.TagID IS NULL THEN '' ELSE CONCAT(p1.Nama, ' > ') END, t.Nama) AS Mapping
FROM Tag t
LEFT JOIN Tag p1 ON p1.TagID = t.ParentTagID
LEFT JOIN Tag p2 ON p2.TagID = p1.ParentTagID
LEFT JOIN Tag p3 ON p3.TagID = p2.ParentTagID
WHERE t.MemberID = @MemberID
  AND (@TagID = -1 OR t.TagID = @TagID)
  AND (@ChildMappingID = -1 OR t.TagID = @ChildMappingID)
  AND (@IsLastTag IS NULL OR @TagID <> -1 OR @ChildMappingID <> -1
       OR (@IsLastTag = 1 AND t.IsLastTag = 1)
       OR (@IsLastTag = 0 AND (t.IsLastTag = 0 OR t.IsLastTag IS NULL)))
ORDER BY Mapping
GO
-- mentors of a member for pickers (MentorView); mentors have no hierarchy, so @IsLastMentor changes nothing
CREATE PROCEDURE SP_MentorMapping @MemberID int, @IsLastMentor bit = NULL
AS
SELECT m.* FROM Mentor m WHERE m.MemberID = @MemberID ORDER BY m.Nama
GO
-- paid purchases of one month per package (rows ViewDetailProgram)
CREATE PROCEDURE GetSummaryPembelian @Year int, @Month int, @MemberID int
AS
SELECT v.PaketProgramID, v.Nama, v.Harga, v.JumlahPendaftar, v.Total, v.AdaKelasOnline, v.AdaVideo, v.AdaTryout
FROM ViewDetailProgram v
WHERE v.MemberID = @MemberID AND v.[Year] = @Year AND v.[Month] = @Month
ORDER BY v.Total DESC
GO
-- Results of the try-outs the students own (TryoutKu), from the scores of their attempts; run by the main
-- database's SpGenerateNilaiV2 for the attempt or the schedule it scores, replacing the earlier rows of those attempts.
-- One row per attempt (TempTryoutKuHasilPaket: score against the first and second passing goal chosen for the try-out,
-- TryoutKuPassing), one row per attempt and subject (TempNilaiUjianUTBK) and one row per attempt and chosen goal in the
-- main database (JadwalUjianPassing), ranked among the attempts of the schedule that chose the same goal.
CREATE PROCEDURE SpGenerateHasilTryout @JadwalUjianID int, @JadwalUjianAbsensiID int = NULL
AS
BEGIN
  SET NOCOUNT ON;
  DELETE FROM TempTryoutKuHasilPaket WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);
  DELETE FROM TempNilaiUjianUTBK WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);

  INSERT INTO TempTryoutKuHasilPaket (TryoutKuID, TryoutKuPassingID, PaketProgramBeliID, PaketProgramID, PaketProgramDetailID, PaketID, JadwalUjianID, JadwalUjianAbsensiID,
    SiswaID, NamaSiswa, NamaPaket, JenisWaktu, Durasi, Tanggal, TanggalSelesai, Nilai, NilaiPassing, HasilStatus, NamaUniversitas, Jurusan,
    NilaiPassing2, NamaUniversitas2, Jurusan2, MemberID, CreatedDate)
  SELECT tk.TryoutKuID, tkp.TryoutKuPassingID, tk.PaketProgramBeliID, tk.PaketProgramID, d.PaketProgramDetailID, ju.PaketID, ju.JadwalUjianID, jua.JadwalUjianAbsensiID,
    jua.SiswaID, s.Nama, p.Nama, ju.JenisWaktu, ju.Durasi, ju.Tanggal, ju.TanggalSelesai, n.Nilai, pd.PassingGrade,
    CASE WHEN pd.PassingDetailID IS NULL THEN NULL WHEN n.Nilai >= pd.PassingGrade THEN 'Lulus' ELSE 'Tidak Lulus' END,
    ps.NamaUniversitas, pd.Jurusan, pd2.PassingGrade, ps2.NamaUniversitas, pd2.Jurusan, jua.MemberID, GETUTCDATE()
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
  LEFT JOIN TryoutKuPassing tkp2 ON tkp2.TryoutKuPassingID = (SELECT MIN(x.TryoutKuPassingID) FROM TryoutKuPassing x
    WHERE x.TryoutKuID = tk.TryoutKuID AND x.PaketProgramDetailID = d.PaketProgramDetailID AND x.TryoutKuPassingID > tkp.TryoutKuPassingID)
  LEFT JOIN TELVILIO_OBSATO.dbo.PassingDetail pd2 ON pd2.PassingDetailID = tkp2.PassingDetailID
  LEFT JOIN TELVILIO_OBSATO.dbo.Passing ps2 ON ps2.PassingID = pd2.PassingID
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

  DELETE FROM TELVILIO_OBSATO.dbo.JadwalUjianPassing WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);
  INSERT INTO TELVILIO_OBSATO.dbo.JadwalUjianPassing (MemberId, JadwalUjianID, SiswaID, JadwalUjianAbsensiID, PassingID, PassingDetailID, Nilai, NilaiPassing, CreatedDate)
  SELECT t.MemberID, t.JadwalUjianID, t.SiswaID, t.JadwalUjianAbsensiID, x.PassingID, x.PassingDetailID, t.Nilai, pd.PassingGrade, GETUTCDATE()
  FROM TempTryoutKuHasilPaket t
  JOIN TryoutKuPassing x ON x.TryoutKuID = t.TryoutKuID AND x.PaketProgramDetailID = t.PaketProgramDetailID
  JOIN TELVILIO_OBSATO.dbo.PassingDetail pd ON pd.PassingDetailID = x.PassingDetailID
  WHERE t.JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR t.JadwalUjianAbsensiID = @JadwalUjianAbsensiID);
  UPDATE TELVILIO_OBSATO.dbo.JadwalUjianPassing
  SET Ranking = 1 + (SELECT COUNT(1) FROM TELVILIO_OBSATO.dbo.JadwalUjianPassing b WHERE b.JadwalUjianID = JadwalUjianPassing.JadwalUjianID
        AND b.PassingID = JadwalUjianPassing.PassingID AND b.PassingDetailID = JadwalUjianPassing.PassingDetailID AND b.Nilai > JadwalUjianPassing.Nilai),
    Total = (SELECT COUNT(1) FROM TELVILIO_OBSATO.dbo.JadwalUjianPassing b WHERE b.JadwalUjianID = JadwalUjianPassing.JadwalUjianID
        AND b.PassingID = JadwalUjianPassing.PassingID AND b.PassingDetailID = JadwalUjianPassing.PassingDetailID)
  WHERE JadwalUjianID = @JadwalUjianID;
END
GO
