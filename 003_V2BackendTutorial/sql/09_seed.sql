-- TELVILIO_OBSATO: the smallest data a first login needs.
-- Logins (POST /api/auth, username "username#memberKode"):
--   admin#DEMO / admin123   (member 1, default tenant)
--   admin#MAX  / admin123   (member 2, the Obsato storefront)
--   admin#PSD  / admin123   (member 35, the PSD psychotest)
-- Passwords are stored as Encryptor.ToMD5 makes them: lowercase hex MD5 of the UTF-8 bytes.
USE [TELVILIO_OBSATO]
GO

-- Roles: the ids are fixed (RoleEnum, and UserManager checks RoleID 2 and 3);
-- the code looks roles up by Code (A, C, P, S, CSI, IT) and by Name (Cabang, Pengajar, Siswa).
SET IDENTITY_INSERT [dbo].[Role] ON;
GO
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (1, N'A', N'Administrator', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (2, N'P', N'Pengajar', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (3, N'S', N'Siswa', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (4, N'C', N'Cabang', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (5, N'CSI', N'CSI', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Role] ([RoleID], [Code], [Name], [StatusId], [CreatedBy], [CreatedDate]) VALUES (6, N'IT', N'IT', 1, 1, GETUTCDATE());
GO
SET IDENTITY_INSERT [dbo].[Role] OFF;
GO

-- Members the code names by id: 1 default tenant, 2 Obsato storefront (MemberEnum.MAX), 35 PSD psychotest.
SET IDENTITY_INSERT [dbo].[Member] ON;
GO
-- Payment settings point at the stand-ins in stubs/Services: MidtransToken is sent as Basic auth as it stands
-- ("serverKey:"), the BNI virtual account is BNIPrefix + BNIClientID + SiswaID, Mandiri VA invoices start with MandiriBiller.
INSERT INTO [dbo].[Member] ([MemberID], [Kode], [Nama], [Jenis], [MidtransToken], [BNIPrefix], [BNIClientID], [MandiriBiller], [WaBlasToken], [CreatedBy], [CreatedDate]) VALUES (1, N'DEMO', N'Demo', 1, N'SB-Mid-server-STANDIN:', N'988', N'12345', N'89012', N'wablas-standin-token', 1, GETUTCDATE());
INSERT INTO [dbo].[Member] ([MemberID], [Kode], [Nama], [Jenis], [MidtransToken], [CreatedBy], [CreatedDate]) VALUES (2, N'MAX', N'Obsato', 1, N'SB-Mid-server-STANDIN:', 1, GETUTCDATE());
INSERT INTO [dbo].[Member] ([MemberID], [Kode], [Nama], [Jenis], [CreatedBy], [CreatedDate]) VALUES (35, N'PSD', N'PSD', 1, 1, GETUTCDATE());
GO
SET IDENTITY_INSERT [dbo].[Member] OFF;
GO

-- Tenant settings (PengaturanManager, UserManager.ResetPassword reads DefaultPassword).
INSERT INTO [dbo].[Pengaturan] ([Nama], [MemberID], [CekTipeSiswa], [DefaultPassword], [MaksimalDevice], [AppConfig], [CreatedBy], [CreatedDate]) VALUES (N'Demo', 1, 0, N'123456', 3, N'{}', 1, GETUTCDATE());
INSERT INTO [dbo].[Pengaturan] ([Nama], [MemberID], [CekTipeSiswa], [DefaultPassword], [MaksimalDevice], [AppConfig], [CreatedBy], [CreatedDate]) VALUES (N'Obsato', 2, 0, N'123456', 3, N'{}', 1, GETUTCDATE());
INSERT INTO [dbo].[Pengaturan] ([Nama], [MemberID], [CekTipeSiswa], [DefaultPassword], [MaksimalDevice], [AppConfig], [CreatedBy], [CreatedDate]) VALUES (N'PSD', 35, 0, N'123456', 3, N'{}', 1, GETUTCDATE());
GO

-- Settings read from the AppSetting table.
INSERT INTO [dbo].[AppSetting] ([Kode], [Value], [Keterangan]) VALUES (N'AnswerStorageType', N'1', N'Penyimpanan jawaban: 1 = langsung disimpan, 2 = saat selesai');
INSERT INTO [dbo].[AppSetting] ([Kode], [Value], [Keterangan]) VALUES (N'JamKerjaSocratic', N'60', N'Jam kerja hitung cepat (menit)');
GO

-- One administrator login per member (password admin123).
INSERT INTO [dbo].[User] ([RoleID], [MemberID], [Username], [Password], [StatusID], [CreatedBy], [CreatedDate]) VALUES (1, 1, N'admin', N'0192023a7bbd73250516f069df18b500', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[User] ([RoleID], [MemberID], [Username], [Password], [StatusID], [CreatedBy], [CreatedDate]) VALUES (1, 2, N'admin', N'0192023a7bbd73250516f069df18b500', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[User] ([RoleID], [MemberID], [Username], [Password], [StatusID], [CreatedBy], [CreatedDate]) VALUES (1, 35, N'admin', N'0192023a7bbd73250516f069df18b500', 1, 1, GETUTCDATE());
GO

-- A branch and a class session for the storefront members: self-registration
-- (GlobalService.Konfirmasi) puts new students into the first Cabang and KelasSesi of the member.
INSERT INTO [dbo].[Cabang] ([UserID], [Nama], [Kota], [MemberID], [CreatedBy], [CreatedDate])
SELECT u.[UserID], N'Pusat', N'Jakarta', u.[MemberID], 1, GETUTCDATE() FROM [dbo].[User] u WHERE u.[Username] = N'admin' AND u.[MemberID] IN (1, 2);
INSERT INTO [dbo].[Program] ([Nama], [StatusID], [MemberID], [MaksimalPertemuan], [CreatedBy], [CreatedDate]) VALUES (N'Reguler', 1, 1, 0, 1, GETUTCDATE());
INSERT INTO [dbo].[Program] ([Nama], [StatusID], [MemberID], [MaksimalPertemuan], [CreatedBy], [CreatedDate]) VALUES (N'Reguler', 1, 2, 0, 1, GETUTCDATE());
INSERT INTO [dbo].[Kelas] ([Kode], [Nama], [MemberID], [CreatedBy], [CreatedDate]) VALUES (N'UMUM', N'Umum', 1, 1, GETUTCDATE());
INSERT INTO [dbo].[Kelas] ([Kode], [Nama], [MemberID], [CreatedBy], [CreatedDate]) VALUES (N'UMUM', N'Umum', 2, 1, GETUTCDATE());
INSERT INTO [dbo].[TahunAjaran] ([Kode], [Tahun], [Semester], [StatusID], [MemberID], [CreatedBy], [CreatedDate]) VALUES (N'2025-1', N'2025/2026', 1, 1, 1, 1, GETUTCDATE());
INSERT INTO [dbo].[TahunAjaran] ([Kode], [Tahun], [Semester], [StatusID], [MemberID], [CreatedBy], [CreatedDate]) VALUES (N'2025-1', N'2025/2026', 1, 1, 2, 1, GETUTCDATE());
GO
INSERT INTO [dbo].[KelasSesi] ([CabangID], [ProgramID], [KelasID], [TahunAjaranID], [PengajarID], [Nomor], [Nama], [Kode], [StatusID], [MemberID], [CreatedBy], [CreatedDate])
SELECT c.[CabangID], p.[ProgramID], k.[KelasID], t.[TahunAjaranID], 0, 1, N'Umum 1', N'UMUM-1', 1, c.[MemberID], 1, GETUTCDATE()
FROM [dbo].[Cabang] c
INNER JOIN [dbo].[Program] p ON p.[MemberID] = c.[MemberID]
INNER JOIN [dbo].[Kelas] k ON k.[MemberID] = c.[MemberID]
INNER JOIN [dbo].[TahunAjaran] t ON t.[MemberID] = c.[MemberID]
WHERE c.[MemberID] IN (1, 2);
GO
