USE [TELVILIO_KANTONG]
GO
-- Kantong database (connection string TELVILIOKantongConn): the answers of an exam attempt, one row per
-- question. Written from the Kantong entity (003) and RawManager / ImportService (insert, upsert, bulk copy).
CREATE TABLE Kantong (
  KantongID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  JadwalUjianID int NOT NULL, SoalID int NOT NULL, Jawaban int NOT NULL, CreatedDate datetime NOT NULL, CreatedBy int NOT NULL,
  UpdatedDate datetime NULL, UpdatedBy int NULL, MemberID int NULL, Nilai int NULL, Skor float NULL,
  JawabanEsai nvarchar(max) NULL, JadwalUjianAbsensiID int NULL, Durasi decimal(18,2) NULL
)
GO
-- one answer per user, question and attempt: RawManager.InsertKantong falls back to UPDATE on error 2627/2601
CREATE UNIQUE INDEX UX_Kantong_Jawaban ON Kantong (CreatedBy, SoalID, JadwalUjianID, JadwalUjianAbsensiID)
GO
