-- TELVILIO_OBSATO: the main database behind the EF model TELVILIOEntities
-- (connection strings TELVILIOEntities and TELVILIOConnection).
-- Tables follow the entity classes of TELVILIO.Database and the model in
-- src/TELVILIO.Database/TELVILIOModel.ssdl; foreign keys are the model's
-- associations. Run in the database TELVILIO_OBSATO; batches end with GO.
USE [TELVILIO_OBSATO]
GO

CREATE TABLE [dbo].[Role] (
    [RoleID] INT IDENTITY(1,1) NOT NULL,
    [Code] NVARCHAR(10) NULL,
    [Name] NVARCHAR(MAX) NULL,
    [StatusId] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Role] PRIMARY KEY ([RoleID])
);
GO

CREATE TABLE [dbo].[User] (
    [UserID] INT IDENTITY(1,1) NOT NULL,
    [RoleID] INT NOT NULL,
    [MemberID] INT NOT NULL,
    [Username] NVARCHAR(100) NULL,
    [Password] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    CONSTRAINT [PK_User] PRIMARY KEY ([UserID]),
    CONSTRAINT [FK_User_Role] FOREIGN KEY ([RoleID]) REFERENCES [dbo].[Role] ([RoleID])
);
GO

CREATE TABLE [dbo].[Cabang] (
    [CabangID] INT IDENTITY(1,1) NOT NULL,
    [UserID] INT NOT NULL,
    [Nama] NVARCHAR(100) NULL,
    [Alamat] NVARCHAR(MAX) NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [Telepon] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Cabang] PRIMARY KEY ([CabangID]),
    CONSTRAINT [FK_Cabang_User] FOREIGN KEY ([UserID]) REFERENCES [dbo].[User] ([UserID])
);
GO

CREATE TABLE [dbo].[Program] (
    [ProgramID] INT IDENTITY(1,1) NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [MaksimalPertemuan] INT NOT NULL,
    CONSTRAINT [PK_Program] PRIMARY KEY ([ProgramID])
);
GO

CREATE TABLE [dbo].[TahunAjaran] (
    [TahunAjaranID] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(MAX) NULL,
    [Tahun] NVARCHAR(10) NULL,
    [Semester] INT NOT NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_TahunAjaran] PRIMARY KEY ([TahunAjaranID])
);
GO

CREATE TABLE [dbo].[Kelas] (
    [KelasID] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(10) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Kelas] PRIMARY KEY ([KelasID])
);
GO

CREATE TABLE [dbo].[KelasSesi] (
    [KelasSesiID] INT IDENTITY(1,1) NOT NULL,
    [CabangID] INT NOT NULL,
    [ProgramID] INT NOT NULL,
    [KelasID] INT NOT NULL,
    [TahunAjaranID] INT NOT NULL,
    [PengajarID] INT NOT NULL,
    [Nomor] INT NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Kapasitas] INT NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [Kode] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_KelasSesi] PRIMARY KEY ([KelasSesiID]),
    CONSTRAINT [FK_KelasSesi_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_KelasSesi_Kelas] FOREIGN KEY ([KelasID]) REFERENCES [dbo].[Kelas] ([KelasID]),
    CONSTRAINT [FK_KelasSesi_Program] FOREIGN KEY ([ProgramID]) REFERENCES [dbo].[Program] ([ProgramID]),
    CONSTRAINT [FK_KelasSesi_TahunAjaran] FOREIGN KEY ([TahunAjaranID]) REFERENCES [dbo].[TahunAjaran] ([TahunAjaranID])
);
GO

CREATE TABLE [dbo].[Siswa] (
    [SiswaID] INT IDENTITY(1,1) NOT NULL,
    [UserID] INT NOT NULL,
    [CabangID] INT NOT NULL,
    [KelasSesiID] INT NOT NULL,
    [ProgramID] INT NOT NULL,
    [TahunAjaranID] INT NULL,
    [TanggalDaftar] DATETIME NULL,
    [NIS] NVARCHAR(MAX) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Kelamin] NVARCHAR(MAX) NULL,
    [Alamat] NVARCHAR(MAX) NULL,
    [Telepon] NVARCHAR(MAX) NULL,
    [Email] NVARCHAR(MAX) NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [TempatLahir] NVARCHAR(MAX) NULL,
    [TanggalLahir] DATETIME NULL,
    [AsalSekolah] NVARCHAR(MAX) NULL,
    [NamaAyah] NVARCHAR(MAX) NULL,
    [TeleponAyah] NVARCHAR(MAX) NULL,
    [WaAyah] NVARCHAR(MAX) NULL,
    [NamaIbu] NVARCHAR(MAX) NULL,
    [TeleponIbu] NVARCHAR(MAX) NULL,
    [WaIbu] NVARCHAR(MAX) NULL,
    [PengajarID] INT NULL,
    [UrlFoto] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [BiayaPendidikanTahun] BIGINT NULL,
    [BiayaHidupBulan] BIGINT NULL,
    [Smptn1] INT NULL,
    [SmptnJurusan1] INT NULL,
    [Smptn2] INT NULL,
    [SmptnJurusan2] INT NULL,
    [Smptn3] INT NULL,
    [SmptnJurusan3] INT NULL,
    [Sbmptn1] INT NULL,
    [SbmptnJurusan1] INT NULL,
    [Sbmptn2] INT NULL,
    [SbmptnJurusan2] INT NULL,
    [Sbmptn3] INT NULL,
    [SbmptnJurusan3] INT NULL,
    [UjiMandiri] INT NULL,
    [UjiMandiriJurusan1] INT NULL,
    [UjiMandiriJurusan2] INT NULL,
    [UjiMandiriJurusan3] INT NULL,
    [AsalKelas] INT NULL,
    [PekerjaanIbu] NVARCHAR(MAX) NULL,
    [PekerjaanAyah] NVARCHAR(MAX) NULL,
    [Tipe] INT NULL,
    [Prefix] NVARCHAR(MAX) NULL,
    [PendidikanTerakhir] NVARCHAR(MAX) NULL,
    [ProvinsiID] INT NULL,
    [KabupatenID] INT NULL,
    CONSTRAINT [PK_Siswa] PRIMARY KEY ([SiswaID]),
    CONSTRAINT [FK_Siswa_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_Siswa_KelasSesi] FOREIGN KEY ([KelasSesiID]) REFERENCES [dbo].[KelasSesi] ([KelasSesiID]),
    CONSTRAINT [FK_Siswa_Program] FOREIGN KEY ([ProgramID]) REFERENCES [dbo].[Program] ([ProgramID]),
    CONSTRAINT [FK_Siswa_TahunAjaran] FOREIGN KEY ([TahunAjaranID]) REFERENCES [dbo].[TahunAjaran] ([TahunAjaranID]),
    CONSTRAINT [FK_Siswa_User] FOREIGN KEY ([UserID]) REFERENCES [dbo].[User] ([UserID])
);
GO

CREATE TABLE [dbo].[Pengajar] (
    [PengajarID] INT IDENTITY(1,1) NOT NULL,
    [CabangID] INT NOT NULL,
    [UserID] INT NOT NULL,
    [Kode] NVARCHAR(MAX) NULL,
    [NIP] NVARCHAR(MAX) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [TempatLahir] NVARCHAR(MAX) NULL,
    [TanggalLahir] DATETIME NULL,
    [Alamat] NVARCHAR(MAX) NULL,
    [Kelamin] NVARCHAR(MAX) NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [Telepon] NVARCHAR(MAX) NULL,
    [Email] NVARCHAR(MAX) NULL,
    [UrlFoto] NVARCHAR(MAX) NULL,
    [NomorKTP] NVARCHAR(MAX) NULL,
    [StatusID] INT NOT NULL,
    [PendidikanTerakhir] NVARCHAR(MAX) NULL,
    [GelarTerakhir] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [RuangOnlineID] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_Pengajar] PRIMARY KEY ([PengajarID]),
    CONSTRAINT [FK_Pengajar_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_Pengajar_User] FOREIGN KEY ([UserID]) REFERENCES [dbo].[User] ([UserID])
);
GO

CREATE TABLE [dbo].[Pelajaran] (
    [PelajaranID] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(10) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [NilaiPassing] FLOAT NULL,
    CONSTRAINT [PK_Pelajaran] PRIMARY KEY ([PelajaranID])
);
GO

CREATE TABLE [dbo].[JadwalDiskusi] (
    [JadwalDiskusiID] INT IDENTITY(1,1) NOT NULL,
    [CabangID] INT NOT NULL,
    [SiswaID] INT NOT NULL,
    [PengajarID] INT NOT NULL,
    [PelajaranID] INT NOT NULL,
    [Tema] NVARCHAR(MAX) NULL,
    [TanggalMulai] DATETIME NOT NULL,
    [TanggalSelesai] DATETIME NULL,
    [StatusID] INT NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [RatingPengajar] INT NULL,
    [Jenis] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_JadwalDiskusi] PRIMARY KEY ([JadwalDiskusiID]),
    CONSTRAINT [FK_JadwalDiskusi_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_JadwalDiskusi_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID]),
    CONSTRAINT [FK_JadwalDiskusi_Pengajar] FOREIGN KEY ([PengajarID]) REFERENCES [dbo].[Pengajar] ([PengajarID]),
    CONSTRAINT [FK_JadwalDiskusi_Siswa] FOREIGN KEY ([SiswaID]) REFERENCES [dbo].[Siswa] ([SiswaID])
);
GO

CREATE TABLE [dbo].[Ebook] (
    [EbookID] INT IDENTITY(1,1) NOT NULL,
    [PelajaranID] INT NOT NULL,
    [KelasID] INT NOT NULL,
    [Judul] NVARCHAR(MAX) NULL,
    [Deskripsi] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [Url] NVARCHAR(MAX) NULL,
    [TahunAjaranID] INT NULL,
    [KelasSesiID] INT NULL,
    CONSTRAINT [PK_Ebook] PRIMARY KEY ([EbookID]),
    CONSTRAINT [FK_Ebook_Kelas] FOREIGN KEY ([KelasID]) REFERENCES [dbo].[Kelas] ([KelasID]),
    CONSTRAINT [FK_Ebook_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID])
);
GO

CREATE TABLE [dbo].[EbookFile] (
    [EbookFileID] BIGINT IDENTITY(1,1) NOT NULL,
    [EbookID] INT NOT NULL,
    [Type] INT NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [UniqueID] NVARCHAR(MAX) NULL,
    [FilePath] NVARCHAR(MAX) NULL,
    [WebPath] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_EbookFile] PRIMARY KEY ([EbookFileID]),
    CONSTRAINT [FK_EbookFile_Ebook] FOREIGN KEY ([EbookID]) REFERENCES [dbo].[Ebook] ([EbookID])
);
GO

CREATE TABLE [dbo].[JadwalStreaming] (
    [JadwalStreamingID] INT IDENTITY(1,1) NOT NULL,
    [Tipe] INT NOT NULL,
    [KelasID] INT NOT NULL,
    [KelasSesiID] INT NOT NULL,
    [TanggalMulai] DATETIME NULL,
    [TanggalSelesai] DATETIME NULL,
    [Judul] NVARCHAR(MAX) NULL,
    [Materi] NVARCHAR(MAX) NULL,
    [Link] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [MemberID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [NeedAbsensi] BIT NULL,
    CONSTRAINT [PK_JadwalStreaming] PRIMARY KEY ([JadwalStreamingID]),
    CONSTRAINT [FK_JadwalStreaming_Kelas] FOREIGN KEY ([KelasID]) REFERENCES [dbo].[Kelas] ([KelasID]),
    CONSTRAINT [FK_JadwalStreaming_KelasSesi] FOREIGN KEY ([KelasSesiID]) REFERENCES [dbo].[KelasSesi] ([KelasSesiID])
);
GO

CREATE TABLE [dbo].[JadwalKelas] (
    [JadwalKelasID] INT IDENTITY(1,1) NOT NULL,
    [CabangID] INT NULL,
    [KelasSesiID] INT NULL,
    [PelajaranID] INT NULL,
    [PengajarID] INT NULL,
    [Durasi] INT NULL,
    [Tanggal] DATETIME NULL,
    [Ref] INT NULL,
    [RevisiTanggal] DATETIME NULL,
    [StatusID] INT NULL,
    [MetodeID] INT NULL,
    [SilabusID] INT NULL,
    [Catatan] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_JadwalKelas] PRIMARY KEY ([JadwalKelasID]),
    CONSTRAINT [FK_JadwalKelas_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_JadwalKelas_KelasSesi] FOREIGN KEY ([KelasSesiID]) REFERENCES [dbo].[KelasSesi] ([KelasSesiID]),
    CONSTRAINT [FK_JadwalKelas_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID]),
    CONSTRAINT [FK_JadwalKelas_Pengajar] FOREIGN KEY ([PengajarID]) REFERENCES [dbo].[Pengajar] ([PengajarID])
);
GO

CREATE TABLE [dbo].[JadwalKelasAbsensi] (
    [JadwalKelasAbsensiID] INT IDENTITY(1,1) NOT NULL,
    [JadwalKelasID] INT NOT NULL,
    [SiswaID] INT NOT NULL,
    [Absen] NVARCHAR(MAX) NULL,
    [Sikap] NVARCHAR(MAX) NULL,
    [PostTest] INT NULL,
    [Saran] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_JadwalKelasAbsensi] PRIMARY KEY ([JadwalKelasAbsensiID]),
    CONSTRAINT [FK_JadwalKelasAbsensi_JadwalKelas] FOREIGN KEY ([JadwalKelasID]) REFERENCES [dbo].[JadwalKelas] ([JadwalKelasID]),
    CONSTRAINT [FK_JadwalKelasAbsensi_Siswa] FOREIGN KEY ([SiswaID]) REFERENCES [dbo].[Siswa] ([SiswaID])
);
GO

CREATE TABLE [dbo].[KritikSaran] (
    [KritikSaranID] INT IDENTITY(1,1) NOT NULL,
    [SiswaID] INT NOT NULL,
    [Subject] NVARCHAR(MAX) NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_KritikSaran] PRIMARY KEY ([KritikSaranID]),
    CONSTRAINT [FK_KritikSaran_Siswa] FOREIGN KEY ([SiswaID]) REFERENCES [dbo].[Siswa] ([SiswaID])
);
GO

CREATE TABLE [dbo].[Paket] (
    [PaketID] INT IDENTITY(1,1) NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Deskripsi] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [TotalSiswa] INT NULL,
    [UrlVideo] NVARCHAR(MAX) NULL,
    [NilaiRataRata] FLOAT NULL,
    CONSTRAINT [PK_Paket] PRIMARY KEY ([PaketID])
);
GO

CREATE TABLE [dbo].[JadwalUjian] (
    [JadwalUjianID] INT IDENTITY(1,1) NOT NULL,
    [CabangID] INT NULL,
    [KelasSesiID] INT NOT NULL,
    [PaketID] INT NULL,
    [PengajarID] INT NOT NULL,
    [Sesi] INT NOT NULL,
    [KodeKelas] NVARCHAR(MAX) NULL,
    [Program] NVARCHAR(MAX) NULL,
    [Durasi] FLOAT NOT NULL,
    [Tanggal] DATETIME NOT NULL,
    [TanggalSelesai] DATETIME NOT NULL,
    [Jenis] INT NULL,
    [JenisWaktu] INT NULL,
    [IsFullDay] BIT NULL,
    [MemberID] INT NULL,
    [NilaiRataRata] FLOAT NULL,
    [TotalSiswa] INT NULL,
    [HideTimer] BIT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [Token] NVARCHAR(MAX) NULL,
    [LayoutUjian] INT NULL,
    [UsePreventFraud] BIT NULL,
    [UseRandomQuestion] BIT NULL,
    CONSTRAINT [PK_JadwalUjian] PRIMARY KEY ([JadwalUjianID]),
    CONSTRAINT [FK_JadwalUjian_Cabang] FOREIGN KEY ([CabangID]) REFERENCES [dbo].[Cabang] ([CabangID]),
    CONSTRAINT [FK_JadwalUjian_KelasSesi] FOREIGN KEY ([KelasSesiID]) REFERENCES [dbo].[KelasSesi] ([KelasSesiID]),
    CONSTRAINT [FK_JadwalUjian_Paket] FOREIGN KEY ([PaketID]) REFERENCES [dbo].[Paket] ([PaketID]),
    CONSTRAINT [FK_JadwalUjian_Pengajar] FOREIGN KEY ([PengajarID]) REFERENCES [dbo].[Pengajar] ([PengajarID])
);
GO

CREATE TABLE [dbo].[JadwalUjianAbsensi] (
    [JadwalUjianAbsensiID] INT IDENTITY(1,1) NOT NULL,
    [JadwalUjianID] INT NOT NULL,
    [SiswaID] INT NULL,
    [StatusID] INT NULL,
    [StartUjian] DATETIME NOT NULL,
    [EndUjian] DATETIME NULL,
    [LamaPengerjaan] INT NULL,
    [PelajaranKe] INT NULL,
    [PelajaranKeStart] DATETIME NULL,
    [Skor] INT NULL,
    [RankingPaket] INT NULL,
    [RankingJadwal] INT NULL,
    [Retry] INT NULL,
    [Sequence] INT NULL,
    [MemberID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [Tipe] INT NULL,
    [IsFraud] BIT NULL,
    [TotalFraud] INT NULL,
    [PilihanPelajaran1] INT NULL,
    [PilihanPelajaran2] INT NULL,
    CONSTRAINT [PK_JadwalUjianAbsensi] PRIMARY KEY ([JadwalUjianAbsensiID]),
    CONSTRAINT [FK_JadwalUjianAbsensi_JadwalUjian] FOREIGN KEY ([JadwalUjianID]) REFERENCES [dbo].[JadwalUjian] ([JadwalUjianID])
);
GO

CREATE TABLE [dbo].[PaketPelajaran] (
    [PaketPelajaranID] INT IDENTITY(1,1) NOT NULL,
    [PaketID] INT NOT NULL,
    [PelajaranID] INT NOT NULL,
    [ReferenceID] INT NULL,
    [Seq] INT NULL,
    [Durasi] FLOAT NULL,
    [Istirahat] FLOAT NULL,
    [TipeSkor] INT NULL,
    [JumlahSoal] INT NULL,
    [IndukPertanyaan] NVARCHAR(MAX) NULL,
    [FileAudio] NVARCHAR(MAX) NULL,
    [MemberID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [Jenis] INT NULL,
    CONSTRAINT [PK_PaketPelajaran] PRIMARY KEY ([PaketPelajaranID]),
    CONSTRAINT [FK_PaketPelajaran_Paket] FOREIGN KEY ([PaketID]) REFERENCES [dbo].[Paket] ([PaketID]),
    CONSTRAINT [FK_PaketPelajaran_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID])
);
GO

CREATE TABLE [dbo].[JadwalUjianNilai] (
    [JadwalUjianNilaiID] INT IDENTITY(1,1) NOT NULL,
    [JadwalUjianAbsensiID] INT NOT NULL,
    [PaketPelajaranID] INT NOT NULL,
    [Benar] INT NULL,
    [Salah] INT NULL,
    [Skor] FLOAT NULL,
    [Passing] FLOAT NULL,
    [Hasil] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [Kosong] INT NULL,
    [Durasi] DECIMAL(18,2) NULL,
    CONSTRAINT [PK_JadwalUjianNilai] PRIMARY KEY ([JadwalUjianNilaiID]),
    CONSTRAINT [FK_JadwalUjianNilai_JadwalUjianAbsensi] FOREIGN KEY ([JadwalUjianAbsensiID]) REFERENCES [dbo].[JadwalUjianAbsensi] ([JadwalUjianAbsensiID]),
    CONSTRAINT [FK_JadwalUjianNilai_PaketPelajaran] FOREIGN KEY ([PaketPelajaranID]) REFERENCES [dbo].[PaketPelajaran] ([PaketPelajaranID])
);
GO

CREATE TABLE [dbo].[Soal] (
    [SoalID] INT IDENTITY(1,1) NOT NULL,
    [PaketPelajaranID] INT NULL,
    [Jenis] INT NULL,
    [Bab] NVARCHAR(MAX) NULL,
    [Pertanyaan] NVARCHAR(MAX) NULL,
    [Pembahasan] NVARCHAR(MAX) NULL,
    [UrlFile] NVARCHAR(MAX) NULL,
    [UrlVideo] NVARCHAR(MAX) NULL,
    [UrlPDF] NVARCHAR(MAX) NULL,
    [Pilihan1] NVARCHAR(MAX) NULL,
    [Pilihan2] NVARCHAR(MAX) NULL,
    [Pilihan3] NVARCHAR(MAX) NULL,
    [Pilihan4] NVARCHAR(MAX) NULL,
    [Pilihan5] NVARCHAR(MAX) NULL,
    [Pilihan6] NVARCHAR(MAX) NULL,
    [Pilihan7] NVARCHAR(MAX) NULL,
    [Pilihan8] NVARCHAR(MAX) NULL,
    [Pilihan9] NVARCHAR(MAX) NULL,
    [Jawaban] INT NOT NULL,
    [JawabanEsai] NVARCHAR(MAX) NULL,
    [Skor] FLOAT NULL,
    [SkorPilihan1] FLOAT NULL,
    [SkorPilihan2] FLOAT NULL,
    [SkorPilihan3] FLOAT NULL,
    [SkorPilihan4] FLOAT NULL,
    [SkorPilihan5] FLOAT NULL,
    [SkorPilihan6] FLOAT NULL,
    [SkorPilihan7] FLOAT NULL,
    [SkorPilihan8] FLOAT NULL,
    [SkorPilihan9] FLOAT NULL,
    [SkorBenar] FLOAT NULL,
    [SkorSalah] FLOAT NULL,
    [SkorKosong] FLOAT NULL,
    [LabelBenar] NVARCHAR(MAX) NULL,
    [LabelSalah] NVARCHAR(MAX) NULL,
    [LabelPernyataan] NVARCHAR(MAX) NULL,
    [FileAudio] NVARCHAR(MAX) NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Soal] PRIMARY KEY ([SoalID]),
    CONSTRAINT [FK_Soal_PaketPelajaran] FOREIGN KEY ([PaketPelajaranID]) REFERENCES [dbo].[PaketPelajaran] ([PaketPelajaranID])
);
GO

CREATE TABLE [dbo].[Kantong] (
    [KantongID] INT IDENTITY(1,1) NOT NULL,
    [JadwalUjianID] INT NOT NULL,
    [SoalID] INT NOT NULL,
    [Jawaban] INT NOT NULL,
    [CreatedDate] DATETIME NOT NULL,
    [CreatedBy] INT NOT NULL,
    [UpdatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [MemberID] INT NULL,
    [Nilai] INT NULL,
    [Skor] FLOAT NULL,
    [JawabanEsai] NVARCHAR(MAX) NULL,
    [JadwalUjianAbsensiID] INT NULL,
    [Durasi] DECIMAL(18,2) NULL,
    CONSTRAINT [PK_Kantong] PRIMARY KEY ([KantongID]),
    CONSTRAINT [FK_Kantong_JadwalUjian] FOREIGN KEY ([JadwalUjianID]) REFERENCES [dbo].[JadwalUjian] ([JadwalUjianID]),
    CONSTRAINT [FK_Kantong_Soal] FOREIGN KEY ([SoalID]) REFERENCES [dbo].[Soal] ([SoalID])
);
GO

CREATE TABLE [dbo].[PengajarPelajaran] (
    [PengajarPelajaranID] INT IDENTITY(1,1) NOT NULL,
    [PengajarID] INT NOT NULL,
    [PelajaranID] INT NOT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_PengajarPelajaran] PRIMARY KEY ([PengajarPelajaranID]),
    CONSTRAINT [FK_PengajarPelajaran_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID]),
    CONSTRAINT [FK_PengajarPelajaran_Pengajar] FOREIGN KEY ([PengajarID]) REFERENCES [dbo].[Pengajar] ([PengajarID])
);
GO

CREATE TABLE [dbo].[Video] (
    [VideoID] INT IDENTITY(1,1) NOT NULL,
    [PelajaranID] INT NOT NULL,
    [KelasID] INT NOT NULL,
    [Judul] NVARCHAR(MAX) NULL,
    [Deskripsi] NVARCHAR(MAX) NULL,
    [UrlCover] NVARCHAR(MAX) NULL,
    [UrlFile] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Video] PRIMARY KEY ([VideoID]),
    CONSTRAINT [FK_Video_Kelas] FOREIGN KEY ([KelasID]) REFERENCES [dbo].[Kelas] ([KelasID]),
    CONSTRAINT [FK_Video_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID])
);
GO

CREATE TABLE [dbo].[Silabus] (
    [SilabusID] INT IDENTITY(1,1) NOT NULL,
    [PelajaranID] INT NULL,
    [KelasID] INT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Silabus] PRIMARY KEY ([SilabusID]),
    CONSTRAINT [FK_Silabus_Pelajaran] FOREIGN KEY ([PelajaranID]) REFERENCES [dbo].[Pelajaran] ([PelajaranID])
);
GO

CREATE TABLE [dbo].[Galeri] (
    [GaleriID] INT IDENTITY(1,1) NOT NULL,
    [Type] NVARCHAR(MAX) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Galeri] PRIMARY KEY ([GaleriID])
);
GO

CREATE TABLE [dbo].[GaleriFile] (
    [GaleriFileID] BIGINT IDENTITY(1,1) NOT NULL,
    [GaleriID] INT NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [UniqueID] NVARCHAR(MAX) NULL,
    [FilePath] NVARCHAR(MAX) NULL,
    [WebPath] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_GaleriFile] PRIMARY KEY ([GaleriFileID]),
    CONSTRAINT [FK_GaleriFile_Galeri] FOREIGN KEY ([GaleriID]) REFERENCES [dbo].[Galeri] ([GaleriID])
);
GO

CREATE TABLE [dbo].[JadwalPembinaan] (
    [JadwalPembinaanID] INT IDENTITY(1,1) NOT NULL,
    [SiswaID] INT NULL,
    [Judul] NVARCHAR(MAX) NULL,
    [Tanggal] DATETIME NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [Approve] BIT NULL,
    [TanggalSelesai] DATETIME NULL,
    [Tema] NVARCHAR(MAX) NULL,
    [Tipe] NVARCHAR(MAX) NULL,
    [Lampiran] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_JadwalPembinaan] PRIMARY KEY ([JadwalPembinaanID])
);
GO

CREATE TABLE [dbo].[OtherFile] (
    [OtherFileID] BIGINT IDENTITY(1,1) NOT NULL,
    [Type] INT NOT NULL,
    [FileType] INT NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [UniqueID] NVARCHAR(MAX) NULL,
    [FilePath] NVARCHAR(MAX) NULL,
    [WebPath] NVARCHAR(MAX) NULL,
    [TargetUrl] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_OtherFile] PRIMARY KEY ([OtherFileID])
);
GO

CREATE TABLE [dbo].[Pesan] (
    [id_pesan] INT IDENTITY(1,1) NOT NULL,
    [pengirim] NVARCHAR(MAX) NULL,
    [penerima] NVARCHAR(MAX) NULL,
    [tgl] DATETIME NOT NULL,
    [judul] NVARCHAR(MAX) NULL,
    [isi] NVARCHAR(MAX) NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Pesan] PRIMARY KEY ([id_pesan])
);
GO

CREATE TABLE [dbo].[Saran] (
    [id_saran] INT IDENTITY(1,1) NOT NULL,
    [judul] NVARCHAR(MAX) NULL,
    [saran1] NVARCHAR(MAX) NULL,
    [id_cabang] NVARCHAR(MAX) NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Saran] PRIMARY KEY ([id_saran])
);
GO

CREATE TABLE [dbo].[TugasPengajar] (
    [TugasPengajarID] INT IDENTITY(1,1) NOT NULL,
    [PengajarID] INT NOT NULL,
    [PelajaranID] INT NULL,
    [KelasSesiID] INT NULL,
    [Judul] NVARCHAR(MAX) NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [Tanggal] DATETIME NULL,
    [TanggalSelesai] DATETIME NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_TugasPengajar] PRIMARY KEY ([TugasPengajarID])
);
GO

CREATE TABLE [dbo].[Passing] (
    [PassingID] INT IDENTITY(1,1) NOT NULL,
    [NamaUniversitas] NVARCHAR(MAX) NULL,
    [Type] INT NULL,
    [Akreditasi] NVARCHAR(MAX) NULL,
    [BiayaHidup] FLOAT NULL,
    [BiayaKost] FLOAT NULL,
    [UangMasuk] FLOAT NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [SumberData] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Passing] PRIMARY KEY ([PassingID])
);
GO

CREATE TABLE [dbo].[PassingDetail] (
    [PassingDetailID] INT IDENTITY(1,1) NOT NULL,
    [PassingID] INT NOT NULL,
    [Fakultas] NVARCHAR(MAX) NULL,
    [Jurusan] NVARCHAR(MAX) NULL,
    [Type] INT NULL,
    [PassingGrade] FLOAT NOT NULL,
    [BiayaKuliah1] FLOAT NULL,
    [BiayaKuliah2] FLOAT NULL,
    [BiayaKuliah3] FLOAT NULL,
    [BiayaKuliah4] FLOAT NULL,
    [BiayaKuliah5] FLOAT NULL,
    [BiayaHidup] FLOAT NULL,
    [UangMasukMandiri] FLOAT NULL,
    [UangSemesterMandiri] FLOAT NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [SumberData] NVARCHAR(MAX) NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    [Kategori] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_PassingDetail] PRIMARY KEY ([PassingDetailID]),
    CONSTRAINT [FK_PassingDetail_Passing] FOREIGN KEY ([PassingID]) REFERENCES [dbo].[Passing] ([PassingID])
);
GO

CREATE TABLE [dbo].[NilaiUjian] (
    [NilaiUjianID] INT IDENTITY(1,1) NOT NULL,
    [JadwalUjianID] INT NULL,
    [PaketPelajaranID] INT NULL,
    [PelajaranID] INT NOT NULL,
    [SiswaID] INT NULL,
    [Benar] INT NULL,
    [Salah] INT NULL,
    [Kosong] INT NOT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_NilaiUjian] PRIMARY KEY ([NilaiUjianID])
);
GO

CREATE TABLE [dbo].[JadwalLibur] (
    [JadwalLiburID] BIGINT IDENTITY(1,1) NOT NULL,
    [Tanggal] DATETIME NOT NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    [MemberID] INT NOT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    CONSTRAINT [PK_JadwalLibur] PRIMARY KEY ([JadwalLiburID])
);
GO

CREATE TABLE [dbo].[Member] (
    [MemberID] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(50) NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [EmailSMTP] NVARCHAR(MAX) NULL,
    [EmailUsername] NVARCHAR(MAX) NULL,
    [EmailPassword] NVARCHAR(MAX) NULL,
    [WhatsappNomor] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MidtransToken] NVARCHAR(MAX) NULL,
    [TelegramBotToken] NVARCHAR(MAX) NULL,
    [Jenis] INT NULL,
    [EmailPort] INT NULL,
    [BNIPrefix] NVARCHAR(MAX) NULL,
    [BNIClientID] NVARCHAR(MAX) NULL,
    [BNISecretKey] NVARCHAR(MAX) NULL,
    [BSIBiller] NVARCHAR(MAX) NULL,
    [BSISecretKey] NVARCHAR(MAX) NULL,
    [MandiriBiller] NVARCHAR(MAX) NULL,
    [MandiriSecretKey] NVARCHAR(MAX) NULL,
    [WaBlasToken] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_Member] PRIMARY KEY ([MemberID])
);
GO

CREATE TABLE [dbo].[MemberTelegram] (
    [MemberTelegramID] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NOT NULL,
    [KodeUnik] NVARCHAR(MAX) NULL,
    [ChatID] BIGINT NULL,
    [TelegramID] BIGINT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    CONSTRAINT [PK_MemberTelegram] PRIMARY KEY ([MemberTelegramID]),
    CONSTRAINT [FK_MemberTelegram_Member] FOREIGN KEY ([MemberID]) REFERENCES [dbo].[Member] ([MemberID])
);
GO

CREATE TABLE [dbo].[Pengaturan] (
    [PengaturanID] INT IDENTITY(1,1) NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Telepon] NVARCHAR(MAX) NULL,
    [Email] NVARCHAR(MAX) NULL,
    [Kota] NVARCHAR(MAX) NULL,
    [Alamat] NVARCHAR(MAX) NULL,
    [Domain] NVARCHAR(MAX) NULL,
    [MemberID] INT NULL,
    [CekTipeSiswa] BIT NULL,
    [DefaultPassword] NVARCHAR(MAX) NULL,
    [MaksimalDevice] INT NULL,
    [UrlTryout] NVARCHAR(MAX) NULL,
    [AppConfig] NVARCHAR(MAX) NULL,
    [CreatedDate] DATETIME NULL,
    [CreatedBy] INT NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [BNIPrefix] NVARCHAR(MAX) NULL,
    [BNIClientID] NVARCHAR(MAX) NULL,
    [BNISecretKey] NVARCHAR(MAX) NULL,
    [FollowerTwitter] INT NULL,
    [FollowerInstagram] INT NULL,
    [FollowerTiktok] INT NULL,
    [SubscriberYoutube] INT NULL,
    CONSTRAINT [PK_Pengaturan] PRIMARY KEY ([PengaturanID])
);
GO

CREATE TABLE [dbo].[PengaturanBank] (
    [PengaturanBankID] INT IDENTITY(1,1) NOT NULL,
    [PengaturanID] INT NULL,
    [BankID] INT NOT NULL,
    [NomorRekening] NVARCHAR(MAX) NULL,
    [AtasNama] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [UrlImage] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_PengaturanBank] PRIMARY KEY ([PengaturanBankID]),
    CONSTRAINT [FK_PengaturanBank_Pengaturan] FOREIGN KEY ([PengaturanID]) REFERENCES [dbo].[Pengaturan] ([PengaturanID])
);
GO

CREATE TABLE [dbo].[SoalFile] (
    [SoalFileID] BIGINT IDENTITY(1,1) NOT NULL,
    [Type] INT NOT NULL,
    [FileType] INT NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [UniqueID] NVARCHAR(MAX) NULL,
    [FilePath] NVARCHAR(MAX) NULL,
    [WebPath] NVARCHAR(MAX) NULL,
    [TargetUrl] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_SoalFile] PRIMARY KEY ([SoalFileID])
);
GO

CREATE TABLE [dbo].[LoginSession] (
    [Token] NVARCHAR(128) NOT NULL,
    [MemberID] INT NOT NULL,
    [UserID] INT NOT NULL,
    [Username] NVARCHAR(MAX) NULL,
    [CreatedDate] DATETIME NULL,
    [ExpiredDate] DATETIME NULL,
    CONSTRAINT [PK_LoginSession] PRIMARY KEY ([Token])
);
GO

CREATE TABLE [dbo].[LoginHistory] (
    [LoginHistoryID] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NOT NULL,
    [UserID] INT NOT NULL,
    [Username] NVARCHAR(MAX) NULL,
    [CreatedDate] DATETIME NULL,
    [ExpiredDate] DATETIME NULL,
    [MacAddress] NVARCHAR(MAX) NULL,
    [Latitude] FLOAT NULL,
    [Longitude] FLOAT NULL,
    [ClientIP] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_LoginHistory] PRIMARY KEY ([LoginHistoryID])
);
GO

CREATE TABLE [dbo].[UserDevice] (
    [UserDeviceID] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NOT NULL,
    [UserID] INT NOT NULL,
    [DeviceID] NVARCHAR(MAX) NULL,
    [UserAgent] NVARCHAR(MAX) NULL,
    [ClientIP] NVARCHAR(MAX) NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedDate] DATETIME NULL,
    CONSTRAINT [PK_UserDevice] PRIMARY KEY ([UserDeviceID])
);
GO

CREATE TABLE [dbo].[UserResetPass] (
    [UserResetPassID] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NOT NULL,
    [Username] NVARCHAR(MAX) NULL,
    [Email] NVARCHAR(MAX) NULL,
    [NomorHP] NVARCHAR(MAX) NULL,
    [Token] NVARCHAR(MAX) NULL,
    [ExpiredDate] DATETIME NOT NULL,
    [StatusID] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    CONSTRAINT [PK_UserResetPass] PRIMARY KEY ([UserResetPassID])
);
GO

CREATE TABLE [dbo].[AppSetting] (
    [Id] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(100) NULL,
    [Value] NVARCHAR(MAX) NULL,
    [Keterangan] NVARCHAR(MAX) NULL,
    CONSTRAINT [PK_AppSetting] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[JadwalUjianPassing] (
    [ID] INT IDENTITY(1,1) NOT NULL,
    [MemberId] INT NOT NULL,
    [JadwalUjianID] INT NOT NULL,
    [SiswaID] INT NOT NULL,
    [JadwalUjianAbsensiID] INT NOT NULL,
    [PassingID] INT NOT NULL,
    [PassingDetailID] INT NOT NULL,
    [Nilai] FLOAT NOT NULL,
    [NilaiPassing] FLOAT NULL,
    [Ranking] INT NULL,
    [Total] INT NULL,
    [CreatedDate] DATETIME NULL,
    CONSTRAINT [PK_JadwalUjianPassing] PRIMARY KEY ([ID])
);
GO

CREATE TABLE [dbo].[Testimoni] (
    [TestimoniID] INT IDENTITY(1,1) NOT NULL,
    [Nama] NVARCHAR(MAX) NULL,
    [Jurusan] NVARCHAR(MAX) NULL,
    [Universitas] NVARCHAR(MAX) NULL,
    [Pesan] NVARCHAR(MAX) NULL,
    [UrlImage] NVARCHAR(MAX) NULL,
    [Seq] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [MemberID] INT NULL,
    CONSTRAINT [PK_Testimoni] PRIMARY KEY ([TestimoniID])
);
GO

CREATE TABLE [dbo].[Wilayah] (
    [WilayahID] INT IDENTITY(1,1) NOT NULL,
    [Kode] NVARCHAR(20) NULL,
    [Nama] NVARCHAR(200) NULL,
    [Jenis] TINYINT NOT NULL,
    [KodeProvinsi] NVARCHAR(20) NULL,
    [KodeKabupaten] NVARCHAR(20) NULL,
    [KodeKecamatan] NVARCHAR(20) NULL,
    CONSTRAINT [PK_Wilayah] PRIMARY KEY ([WilayahID])
);
GO

CREATE TABLE [dbo].[Absensi] (
    [AbsensiID] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NULL,
    [SiswaID] INT NULL,
    [CheckIn] DATETIME NULL,
    [CheckOut] DATETIME NULL,
    [Duration] INT NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [UserID] INT NOT NULL,
    [JadwalStreamingID] INT NULL,
    CONSTRAINT [PK_Absensi] PRIMARY KEY ([AbsensiID])
);
GO

CREATE TABLE [dbo].[AbsensiToken] (
    [Id] INT IDENTITY(1,1) NOT NULL,
    [MemberID] INT NULL,
    [SiswaID] INT NULL,
    [Token] NVARCHAR(MAX) NULL,
    [ExpiredDate] DATETIME NOT NULL,
    [TypeID] INT NULL,
    [UsedDate] DATETIME NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL,
    [UpdatedBy] INT NULL,
    [UpdatedDate] DATETIME NULL,
    [UserID] INT NOT NULL,
    [JadwalStreamingID] INT NULL,
    CONSTRAINT [PK_AbsensiToken] PRIMARY KEY ([Id])
);
GO

-- Tabel hasil psikotes PSD (member 35), diisi oleh SPGeneratePsikotestPsd.
CREATE TABLE [dbo].[TempNilaiPsikotestPsd] (
    [SiswaID] INT NOT NULL,
    [JadwalUjianID] INT NOT NULL,
    [UserID] INT NOT NULL,
    [CabangID] INT NOT NULL,
    [MemberID] INT NOT NULL,
    [JadwalUjianAbsensiID] INT NULL,
    [NamaSiswa] NVARCHAR(MAX) NULL,
    [Username] NVARCHAR(100) NULL,
    [AsalSekolah] NVARCHAR(MAX) NULL,
    [Visual] FLOAT NULL,
    [Audio] FLOAT NULL,
    [Kinestetik] FLOAT NULL,
    [Dominance] FLOAT NULL,
    [Influence] FLOAT NULL,
    [Steadiness] FLOAT NULL,
    [Conscientiousness] FLOAT NULL,
    [Extrovert] FLOAT NULL,
    [Introvert] FLOAT NULL,
    [Sensorik] FLOAT NULL,
    [Intuisif] FLOAT NULL,
    [Thinking] FLOAT NULL,
    [Feeling] FLOAT NULL,
    [Judging] FLOAT NULL,
    [Percelving] FLOAT NULL,
    [OtakKanan] FLOAT NULL,
    [OtakKiri] FLOAT NULL,
    [Marah] FLOAT NULL,
    [Cemas] FLOAT NULL,
    [MerasaBersalah] FLOAT NULL,
    [KepercayaanDiri] FLOAT NULL,
    [Penalaran] FLOAT NULL,
    [DayaTangkap] FLOAT NULL,
    [BerfikirLogis] FLOAT NULL,
    [AbstraksiBahasa] FLOAT NULL,
    [DayaIngat] FLOAT NULL,
    [PraktisBerhitung] FLOAT NULL,
    [TeoritisBerhitung] FLOAT NULL,
    [Sintesa] FLOAT NULL,
    [Analisa] FLOAT NULL,
    [DayaBangunRuang] FLOAT NULL,
    [Aesthetic] FLOAT NULL,
    [Medical] FLOAT NULL,
    [Practical] FLOAT NULL,
    [Outdoor] FLOAT NULL,
    [Scientific] FLOAT NULL,
    [Mecanical] FLOAT NULL,
    [Literary] FLOAT NULL,
    [SocialService] FLOAT NULL,
    [Clerical] FLOAT NULL,
    [PersonilContact] FLOAT NULL,
    [Computational] FLOAT NULL,
    [Musical] FLOAT NULL,
    [SkorKuantitatif] FLOAT NULL,
    [SkorVerbal] FLOAT NULL,
    [SkorPenalaran] FLOAT NULL,
    [IndexKuantitatif] FLOAT NULL,
    [IndexVerbal] FLOAT NULL,
    [IndexPenalaran] FLOAT NULL,
    [IQ] INT NULL,
    [SaranJurusan] NVARCHAR(MAX) NULL,
    [Rekomendasi] NVARCHAR(MAX) NULL,
    [CreatedBy] INT NULL,
    [CreatedDate] DATETIME NULL
);
GO

-- Unique indexes: the validators check these values before saving, the
-- database refuses a duplicate (2601/2627, see IDEExceptionHandler and the
-- Kantong upsert in RawManager.InsertKantong).
CREATE UNIQUE INDEX [UX_Member_Kode] ON [dbo].[Member] ([Kode]);
GO
CREATE UNIQUE INDEX [UX_Role_Code] ON [dbo].[Role] ([Code]);
GO
CREATE UNIQUE INDEX [UX_User_MemberID_Username] ON [dbo].[User] ([MemberID], [Username]);
GO
CREATE UNIQUE INDEX [UX_Cabang_MemberID_Nama] ON [dbo].[Cabang] ([MemberID], [Nama]);
GO
CREATE UNIQUE INDEX [UX_Kelas_MemberID_Kode] ON [dbo].[Kelas] ([MemberID], [Kode]);
GO
CREATE UNIQUE INDEX [UX_Pelajaran_MemberID_Kode] ON [dbo].[Pelajaran] ([MemberID], [Kode]);
GO
CREATE UNIQUE INDEX [UX_TahunAjaran_MemberID_Tahun_Semester] ON [dbo].[TahunAjaran] ([MemberID], [Tahun], [Semester]);
GO
CREATE UNIQUE INDEX [UX_Wilayah_Kode] ON [dbo].[Wilayah] ([Kode]);
GO
CREATE UNIQUE INDEX [UX_AppSetting_Kode] ON [dbo].[AppSetting] ([Kode]);
GO
CREATE UNIQUE INDEX [UX_Kantong_Jawaban] ON [dbo].[Kantong] ([CreatedBy], [SoalID], [JadwalUjianID], [JadwalUjianAbsensiID]);
GO
CREATE UNIQUE INDEX [UX_JadwalUjianNilai_Absensi_PaketPelajaran] ON [dbo].[JadwalUjianNilai] ([JadwalUjianAbsensiID], [PaketPelajaranID]);
GO

-- Total duration of a package when the exam is timed per subject (JenisWaktu 2).
CREATE VIEW [dbo].[vDurasiPerPelajaran]
AS
SELECT pp.PaketID, SUM(pp.Durasi) AS Durasi
FROM dbo.PaketPelajaran pp
GROUP BY pp.PaketID;
GO

-- Scored first attempts with their total score; read by RawManager.GetRanking.
CREATE VIEW [dbo].[ViewRanking]
AS
SELECT jua.JadwalUjianAbsensiID,
    ISNULL(jua.SiswaID, 0) AS SiswaID,
    ISNULL(s.UserID, ISNULL(jua.CreatedBy, 0)) AS UserID,
    jua.JadwalUjianID,
    ISNULL(jua.MemberID, 0) AS MemberID,
    ju.PaketID,
    ISNULL(n.Skor, 0) AS Skor,
    ISNULL(jua.RankingPaket, 0) AS Ranking
FROM dbo.JadwalUjianAbsensi jua
INNER JOIN dbo.JadwalUjian ju ON ju.JadwalUjianID = jua.JadwalUjianID
LEFT JOIN dbo.Siswa s ON s.SiswaID = jua.SiswaID
LEFT JOIN (SELECT JadwalUjianAbsensiID, SUM(Skor) AS Skor FROM dbo.JadwalUjianNilai GROUP BY JadwalUjianAbsensiID) n ON n.JadwalUjianAbsensiID = jua.JadwalUjianAbsensiID
WHERE (jua.StatusID = 3 OR jua.StatusID = 5) AND ISNULL(jua.Sequence, 1) = 1;
GO

-- Scores one attempt of the user (called when a student finishes: RawManager.SpGenerateNilai).
CREATE PROCEDURE [dbo].[SpGenerateNilai]
    @JadwalUjianID INT,
    @UserID INT,
    @MemberID INT,
    @JadwalUjianAbsensiID INT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.JadwalUjianAbsensi WHERE JadwalUjianID = @JadwalUjianID AND JadwalUjianAbsensiID = @JadwalUjianAbsensiID AND CreatedBy = @UserID AND MemberID = @MemberID)
        EXEC dbo.SpGenerateNilaiV2 @JadwalUjianID, @JadwalUjianAbsensiID;
END
GO

-- Scores one attempt, or every attempt of the schedule when @JadwalUjianAbsensiID is NULL (UjianManager.GenerateNilaiUjianV2).
CREATE PROCEDURE [dbo].[SpGenerateNilaiV2]
    @JadwalUjianID INT,
    @JadwalUjianAbsensiID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Now DATETIME;
    DECLARE @PaketID INT;
    SET @Now = GETUTCDATE();
    SET @PaketID = (SELECT PaketID FROM dbo.JadwalUjian WHERE JadwalUjianID = @JadwalUjianID);

    DELETE FROM dbo.JadwalUjianNilai
    WHERE JadwalUjianAbsensiID IN (SELECT JadwalUjianAbsensiID FROM dbo.JadwalUjianAbsensi WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID));

    -- one row per subject of the package: right/wrong/empty answers and the score from the answers in Kantong (TELVILIOKantongConn names this database too)
    INSERT INTO dbo.JadwalUjianNilai (JadwalUjianAbsensiID, PaketPelajaranID, Benar, Salah, Kosong, Skor, Passing, Hasil, Durasi, MemberID, CreatedBy, CreatedDate)
    SELECT x.JadwalUjianAbsensiID, x.PaketPelajaranID, x.Benar, x.Salah, x.JumlahSoal - x.Benar - x.Salah, x.Skor, x.NilaiPassing,
        CASE WHEN x.Skor >= ISNULL(x.NilaiPassing, 0) THEN 1 ELSE 0 END, x.Durasi, x.MemberID, x.CreatedBy, @Now
    FROM (
        SELECT jua.JadwalUjianAbsensiID, pp.PaketPelajaranID, p.NilaiPassing, jua.MemberID, jua.CreatedBy,
            COUNT(so.SoalID) AS JumlahSoal,
            SUM(CASE WHEN k.Nilai = 1 THEN 1 ELSE 0 END) AS Benar,
            SUM(CASE WHEN k.KantongID IS NOT NULL AND ISNULL(k.Nilai, 0) <> 1 AND (k.Jawaban <> 0 OR ISNULL(k.JawabanEsai, '') <> '') THEN 1 ELSE 0 END) AS Salah,
            ISNULL(SUM(k.Skor), 0) AS Skor,
            ISNULL(SUM(k.Durasi), 0) AS Durasi
        FROM dbo.JadwalUjianAbsensi jua
        INNER JOIN dbo.JadwalUjian ju ON ju.JadwalUjianID = jua.JadwalUjianID
        INNER JOIN dbo.PaketPelajaran pp ON pp.PaketID = ju.PaketID
        INNER JOIN dbo.Pelajaran p ON p.PelajaranID = pp.PelajaranID
        LEFT JOIN dbo.Soal so ON so.PaketPelajaranID = pp.PaketPelajaranID
        LEFT JOIN dbo.Kantong k ON k.SoalID = so.SoalID AND k.JadwalUjianID = jua.JadwalUjianID
            AND k.CreatedBy = jua.CreatedBy AND k.JadwalUjianAbsensiID = jua.JadwalUjianAbsensiID
        WHERE jua.JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR jua.JadwalUjianAbsensiID = @JadwalUjianAbsensiID)
            AND (ISNULL(pp.Jenis, 0) <> 2 OR pp.PaketPelajaranID = jua.PilihanPelajaran1 OR pp.PaketPelajaranID = jua.PilihanPelajaran2)
        GROUP BY jua.JadwalUjianAbsensiID, pp.PaketPelajaranID, p.NilaiPassing, jua.MemberID, jua.CreatedBy
    ) x;

    UPDATE dbo.JadwalUjianAbsensi
    SET Skor = (SELECT CAST(FLOOR(ISNULL(SUM(n.Skor), 0) + 0.5) AS INT) FROM dbo.JadwalUjianNilai n WHERE n.JadwalUjianAbsensiID = JadwalUjianAbsensi.JadwalUjianAbsensiID)
    WHERE JadwalUjianID = @JadwalUjianID AND (@JadwalUjianAbsensiID IS NULL OR JadwalUjianAbsensiID = @JadwalUjianAbsensiID);

    -- ranking among the scored first attempts of the schedule and of the package
    UPDATE dbo.JadwalUjianAbsensi
    SET RankingJadwal = 1 + (SELECT COUNT(1) FROM dbo.JadwalUjianAbsensi b
            WHERE b.JadwalUjianID = JadwalUjianAbsensi.JadwalUjianID AND b.Skor IS NOT NULL AND ISNULL(b.Sequence, 1) = 1 AND b.Skor > JadwalUjianAbsensi.Skor)
    WHERE JadwalUjianID = @JadwalUjianID AND Skor IS NOT NULL;

    UPDATE dbo.JadwalUjianAbsensi
    SET RankingPaket = 1 + (SELECT COUNT(1) FROM dbo.JadwalUjianAbsensi b INNER JOIN dbo.JadwalUjian jb ON jb.JadwalUjianID = b.JadwalUjianID
            WHERE jb.PaketID = @PaketID AND b.Skor IS NOT NULL AND ISNULL(b.Sequence, 1) = 1 AND b.Skor > JadwalUjianAbsensi.Skor)
    WHERE Skor IS NOT NULL AND JadwalUjianID IN (SELECT JadwalUjianID FROM dbo.JadwalUjian WHERE PaketID = @PaketID);

    -- the try-out results of the storefronts, in their add-on databases
    EXEC TELVILIO_GLOBAL.dbo.SpGenerateHasilTryout @JadwalUjianID, @JadwalUjianAbsensiID;
    EXEC TELVILIO_ADDON_OBSATO.dbo.SpGenerateHasilTryout @JadwalUjianID, @JadwalUjianAbsensiID;
END
GO

-- Scores every attempt of a schedule and refreshes the averages of the schedule and the package (GenerateService.GetNilai).
CREATE PROCEDURE [dbo].[SpGenerateNilaiCentral]
    @JadwalUjianID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @PaketID INT;
    SET @PaketID = (SELECT PaketID FROM dbo.JadwalUjian WHERE JadwalUjianID = @JadwalUjianID);

    EXEC dbo.SpGenerateNilaiV2 @JadwalUjianID;

    UPDATE dbo.JadwalUjian
    SET TotalSiswa = (SELECT COUNT(1) FROM dbo.JadwalUjianAbsensi a WHERE a.JadwalUjianID = @JadwalUjianID AND a.Skor IS NOT NULL AND ISNULL(a.Sequence, 1) = 1),
        NilaiRataRata = (SELECT AVG(CAST(a.Skor AS FLOAT)) FROM dbo.JadwalUjianAbsensi a WHERE a.JadwalUjianID = @JadwalUjianID AND a.Skor IS NOT NULL AND ISNULL(a.Sequence, 1) = 1)
    WHERE JadwalUjianID = @JadwalUjianID;

    UPDATE dbo.Paket
    SET TotalSiswa = (SELECT COUNT(1) FROM dbo.JadwalUjianAbsensi a INNER JOIN dbo.JadwalUjian j ON j.JadwalUjianID = a.JadwalUjianID
            WHERE j.PaketID = @PaketID AND a.Skor IS NOT NULL AND ISNULL(a.Sequence, 1) = 1),
        NilaiRataRata = (SELECT AVG(CAST(a.Skor AS FLOAT)) FROM dbo.JadwalUjianAbsensi a INNER JOIN dbo.JadwalUjian j ON j.JadwalUjianID = a.JadwalUjianID
            WHERE j.PaketID = @PaketID AND a.Skor IS NOT NULL AND ISNULL(a.Sequence, 1) = 1)
    WHERE PaketID = @PaketID;
END
GO

-- Psychotest PSD (member 35): scores the schedule, then writes one row per student into TempNilaiPsikotestPsd.
-- Each aspect column is the score of the subject (Pelajaran.Nama) that bears the column's name, e.g. 'Visual', 'IQ'.
CREATE PROCEDURE [dbo].[SPGeneratePsikotestPsd]
    @JadwalUjianID INT,
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Now DATETIME;
    SET @Now = GETUTCDATE();

    EXEC dbo.SpGenerateNilaiV2 @JadwalUjianID;

    DELETE FROM TELVILIO_GLOBAL.dbo.TempNilaiPsikotestPsd WHERE JadwalUjianID = @JadwalUjianID;

    INSERT INTO TELVILIO_GLOBAL.dbo.TempNilaiPsikotestPsd (SiswaID, JadwalUjianID, UserID, CabangID, MemberID, JadwalUjianAbsensiID, NamaSiswa, Username, AsalSekolah,
        [Visual], [Audio], [Kinestetik], [Dominance], [Influence], [Steadiness], [Conscientiousness], [Extrovert], [Introvert], [Sensorik], [Intuisif], [Thinking], [Feeling], [Judging], [Percelving], [OtakKanan], [OtakKiri], [Marah], [Cemas], [MerasaBersalah], [KepercayaanDiri], [Penalaran], [DayaTangkap], [BerfikirLogis], [AbstraksiBahasa], [DayaIngat], [PraktisBerhitung], [TeoritisBerhitung], [Sintesa], [Analisa], [DayaBangunRuang], [Aesthetic], [Medical], [Practical], [Outdoor], [Scientific], [Mecanical], [Literary], [SocialService], [Clerical], [PersonilContact], [Computational], [Musical], [SkorKuantitatif], [SkorVerbal], [SkorPenalaran], [IndexKuantitatif], [IndexVerbal], [IndexPenalaran],
        IQ, CreatedBy, CreatedDate)
    SELECT s.SiswaID, jua.JadwalUjianID, s.UserID, s.CabangID, ISNULL(jua.MemberID, ISNULL(s.MemberID, 0)), jua.JadwalUjianAbsensiID, s.Nama, u.Username, s.AsalSekolah,
        SUM(CASE WHEN p.Nama = 'Visual' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Audio' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Kinestetik' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Dominance' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Influence' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Steadiness' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Conscientiousness' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Extrovert' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Introvert' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Sensorik' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Intuisif' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Thinking' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Feeling' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Judging' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Percelving' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'OtakKanan' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'OtakKiri' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Marah' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Cemas' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'MerasaBersalah' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'KepercayaanDiri' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Penalaran' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'DayaTangkap' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'BerfikirLogis' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'AbstraksiBahasa' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'DayaIngat' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'PraktisBerhitung' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'TeoritisBerhitung' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Sintesa' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Analisa' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'DayaBangunRuang' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Aesthetic' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Medical' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Practical' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Outdoor' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Scientific' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Mecanical' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Literary' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'SocialService' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Clerical' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'PersonilContact' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Computational' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'Musical' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'SkorKuantitatif' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'SkorVerbal' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'SkorPenalaran' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'IndexKuantitatif' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'IndexVerbal' THEN n.Skor END),
        SUM(CASE WHEN p.Nama = 'IndexPenalaran' THEN n.Skor END),
        CAST(FLOOR(SUM(CASE WHEN p.Nama = 'IQ' THEN n.Skor END) + 0.5) AS INT), @UserID, @Now
    FROM dbo.JadwalUjianAbsensi jua
    INNER JOIN dbo.Siswa s ON s.SiswaID = jua.SiswaID
    INNER JOIN dbo.[User] u ON u.UserID = s.UserID
    LEFT JOIN dbo.JadwalUjianNilai n ON n.JadwalUjianAbsensiID = jua.JadwalUjianAbsensiID
    LEFT JOIN dbo.PaketPelajaran pp ON pp.PaketPelajaranID = n.PaketPelajaranID
    LEFT JOIN dbo.Pelajaran p ON p.PelajaranID = pp.PelajaranID
    WHERE jua.JadwalUjianID = @JadwalUjianID AND ISNULL(jua.Sequence, 1) = 1
    GROUP BY s.SiswaID, jua.JadwalUjianID, s.UserID, s.CabangID, jua.MemberID, s.MemberID, jua.JadwalUjianAbsensiID, s.Nama, u.Username, s.AsalSekolah;
END
GO
