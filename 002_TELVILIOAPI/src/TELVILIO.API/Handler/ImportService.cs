/*
 * Takes uploaded files from the current HTTP request, saves each under App_Data/Upload, reads it
 * into a DataTable and turns the rows into stored records for questions, students, teachers or
 * class schedules. Question imports go straight to the Soal table by SqlBulkCopy and then refresh
 * counts and drop exam caches for the affected paket. The other three imports check each row's
 * codes against the managers, collect error messages as HTML paragraphs, and write nothing from a
 * file once a row fails. Each public import reads HttpContext.Current, so it has to run inside a
 * request.
 */
using TELVILIO.Common;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

namespace TELVILIO.API.Handler
{
    /// <summary>
    /// Every instance builds its own manager and cache objects and reads both connection strings
    /// while it is being constructed, so both connection string entries must exist or construction
    /// throws.
    /// </summary>
    public class ImportService
    {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
        private readonly string kantongConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
        private readonly UjianManager ujianManager;
        private readonly KelasSesiManager kelasSesiManager;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly JadwalKelasManager jadwalKelasManager;
        private readonly CabangManager cabangManager;
        private readonly PaketManager paketManager;
        private readonly TELVILIO.Manager.TahunAjarManager tahunAjarManager;
        private readonly TELVILIO.Manager.PengajarManager pengajarManager;
        private readonly TELVILIO.Manager.UserManager userManager;
        private readonly TELVILIO.Manager.SiswaManager siswaManager;
        private readonly PelajaranManager pelajaranManager;
        private readonly CacheService cacheService;
        private readonly TELVILIO.Manager.SoalFileManager soalFileManager;
        private readonly RedisService redisService;
        private readonly TELVILIO.Manager.SoalManager soalManager;

        /// <summary>
        /// inisialisasi service import
        /// </summary>
        public ImportService()
        {
            ujianManager = new UjianManager();
            jadwalUjianManager = new JadwalUjianManager();
            jadwalKelasManager = new JadwalKelasManager();
            kelasSesiManager = new KelasSesiManager();
            paketManager = new PaketManager();
            cacheService = new CacheService();
            cabangManager = new CabangManager();
            tahunAjarManager = new TELVILIO.Manager.TahunAjarManager();
            pengajarManager = new TELVILIO.Manager.PengajarManager();
            userManager = new TELVILIO.Manager.UserManager();
            siswaManager = new TELVILIO.Manager.SiswaManager();
            pelajaranManager = new PelajaranManager();
            soalFileManager = new TELVILIO.Manager.SoalFileManager();
            redisService = new RedisService();
            soalManager = new TELVILIO.Manager.SoalManager();

        }

        /// <summary>
        /// Adds the audit columns every imported question row needs: each is given a DefaultValue,
        /// so all rows carry the caller's MemberID and UserID and a single UTC timestamp shared by
        /// the whole file.
        /// </summary>
        private void SetAuditTable(DataTable dt, CurrentUser currentUser)
        {
            DataColumn memberID = new DataColumn("MemberID");
            memberID.DefaultValue = currentUser.MemberID;
            dt.Columns.Add(memberID);

            DataColumn createdBy = new DataColumn("CreatedBy");
            createdBy.DefaultValue = currentUser.UserID;
            dt.Columns.Add(createdBy);

            DataColumn createdDate = new DataColumn("CreatedDate");
            createdDate.DefaultValue = DateTime.UtcNow;
            dt.Columns.Add(createdDate);

            // A Jenis column defaulting to 1 is only added when the sheet has none of these three
            // headers, so an uploaded type column is never replaced.
            if (!dt.Columns.Contains("jenis") && !dt.Columns.Contains("JENIS") && !dt.Columns.Contains("Jenis Soal"))
            {
                DataColumn typeID = new DataColumn("Jenis");
                typeID.DefaultValue = 1;
                dt.Columns.Add(typeID);
            }
        }

        /// <summary>
        /// lakukan import excel soal bedasarkan ujianid
        /// </summary>
        /// <param name="id">Bank Soal ID</param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public async Task<ApiResponse<SoalDTO>> ImportSoal(int id, CurrentUser currentUser)
        {
            // Runs once per uploaded file: save it, parse it by the form's Type value, stamp audit
            // and package columns, bulk copy into Soal, then refresh the count and drop caches;
            // the reply is success once every file is done, and any exception stops the import.
            var resp = new ApiResponse<SoalDTO>();
            // ScriptTimeout is in seconds, giving the request up to twenty minutes for large
            // files.
            HttpContext.Current.Server.ScriptTimeout = 1200;
            var httpRequest = HttpContext.Current.Request;
            var form = httpRequest.Form;
            // Type picks the parser: 0 or 3 Excel, 1 Word, 2 a zip of images; any other value,
            // including a missing field, which converts to 0 only when absent, leaves dt as an
            // empty table.
            int type = Convert.ToInt32(form.Get("Type"));

            var folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelSoal"));
            var utc = DateTime.UtcNow;
            for (int i = 0; i < httpRequest.Files.Count; i++)
            {
                var file = httpRequest.Files[i];
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                string extension = Path.GetExtension(file.FileName);

                // utc is taken once before the loop, so every file in one request gets the same
                // stamp in its name.
                var date = utc.ToString("yyyyMMdd_HHmmss");
                // Strips every character other than letters, digits, hyphen and underscore, so
                // with id 42 a file named "Soal Bab 1.xlsx" is saved as "42_SoalBab1_" plus the
                // stamp plus ".xlsx".
                var name = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(file.FileName), "[^0-9a-zA-Z-_]+", "");
                var fileName = id.ToString() + "_" + name + "_" + date + extension;

                string fileSavePath = Path.Combine(folderPath, fileName);

                //Save the file into server
                file.SaveAs(fileSavePath);

                DataTable dt = new DataTable();
                if (type == 0 || type == 3)
                {

                    var excelHandler = new ExcelHandler();
                    // Parsing runs on a thread-pool thread and is awaited, so the file is fully
                    // read before the table is touched.
                    dt = await Task.Run(() =>
                    {
                        var result = excelHandler.Import(fileSavePath);
                        return result;
                    });


                }
                else if (type == 1) //word
                {

                    var wordHandler = new WordHandler();
                    dt = await Task.Run(() =>
                    {
                        var result = wordHandler.Import(fileSavePath);
                        return result;
                    });


                } 
                else if (type == 2)
                {
                    var zipHandler = new ZipImageHandler();
                    // Images are copied into a folder named after the saved zip without its
                    // extension, beside the zip itself.
                    var imageFiles = zipHandler.CopyFiles(fileSavePath, Path.Combine(folderPath, Path.GetFileNameWithoutExtension(fileName)));

                    foreach (var item in imageFiles)
                    {

                        // Format "n" gives 32 hex digits with no hyphens, upper-cased here; this
                        // value keys the stored file record and ends its web path.
                        Guid g = Guid.NewGuid();
                        var uniqueId = g.ToString("n").ToUpper();
                        // Each image is registered as a soal file before the table is built,
                        // because the rows built from the images need the stored web path.
                        var resultCreateSoalFile = await Task.Run(() =>
                        {
                            var result = soalFileManager.Create(new SoalFileDTO()
                            {
                                Nama = item.RawName,
                                Type = (int)Enums.SoalFileType.File,
                                FileType = soalFileManager.GetFileType(item.RawName),
                                TargetUrl = "",
                                UniqueID = uniqueId,
                                FilePath = item.FullPath,
                                WebPath = ConfigurationManager.AppSettings["UriSoalFile"] + uniqueId,

                                CreatedBy = currentUser.UserID,
                                UpdatedBy = currentUser.UserID,
                                MemberID = currentUser.MemberID
                            });
                            return result;
                        });

                        // UniqueId is set on the item only when Create reports a positive result.
                        if (resultCreateSoalFile > 0)
                        {
                            item.UniqueId = uniqueId;
                        }

                        // The web path is read back from the stored record rather than kept from
                        // the value built above, so the table uses what was actually saved.
                        var createdSoalFile = soalFileManager.GetByUniqueID(uniqueId);
                        item.WebPath = createdSoalFile.WebPath;
                    }

                    dt = await Task.Run(() =>
                    {
                        var result = zipHandler.Import(imageFiles);
                        return result;
                    });

                    // Only the uploaded zip is deleted; the extracted images stay in their folder,
                    // where the stored file records point.
                    File.Delete(fileSavePath);
                }




                // With Type outside 0 to 3 the table is empty, so these columns are added, no rows
                // are copied, and the count, paket lookup and cache removal below still run.
                SetAuditTable(dt, currentUser);

                // Every row of this file is tied to the route id through this default value.
                DataColumn paketPelajaranID = new DataColumn("PaketPelajaranID");
                paketPelajaranID.DefaultValue = id;
                dt.Columns.Add(paketPelajaranID);


                // KeepIdentity keeps identity values from the source rather than letting the
                // server assign them.
                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connectionString, SqlBulkCopyOptions.KeepIdentity))
                {
                    //Set the database table name
                    sqlBulkCopy.DestinationTableName = "Soal";

                    //[OPTIONAL]: Map the Excel columns with that of the database table
                    sqlBulkCopy.BulkCopyTimeout = 0;
                    // A timeout of 0 means no time limit; rows are sent in batches of up to 10000.
                    sqlBulkCopy.BatchSize = 10000;

                    // Column 0 is treated as the question type: a value that parses as an integer
                    // is kept, and any other text, such as PG, is written as 1.
                    foreach (DataRow row in dt.Rows)
                    {
                        var jenis = row[0].ToString();
                        if (!Int32.TryParse(jenis, out int jenisID))
                        {
                            var value = jenis.ToUpper();
                            if (value == "PG")
                            {
                                row[0] = 1;
                            }
                            else  {
                                row[0] = 1;
                            }
                        }
                    }
                    // Headers are matched case-insensitively, and for Pilihan1 to Pilihan9 spaces
                    // are ignored too, so "pilihan 3" maps to Pilihan3; once any mapping is added,
                    // SqlBulkCopy copies only mapped columns, so headers outside this list are
                    // dropped.
                    foreach (DataColumn col in dt.Columns)
                    {
                        var colName = col.ColumnName;
                        if (string.Equals(colName, "Jenis", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Jenis");
                        else if (string.Equals(colName, "Jenis Soal", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Jenis");
                        else if (string.Equals(colName, "Bab", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Bab");
                        else if (string.Equals(colName, "Pertanyaan", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pertanyaan");
                        else if (string.Equals(colName, "Pembahasan", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pembahasan");
                        else if (string.Equals(colName, "UrlVideo", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "UrlVideo");
                        else if (string.Equals(colName,"UrlPDF", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "UrlPDF");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan1", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan1");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan2", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan2");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan3", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan3");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan4", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan4");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan5", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan5");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan6", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan6");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan7", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan7");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan8", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan8");
                        else if (string.Equals(colName.Trim().Replace(" ", ""), "Pilihan9", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Pilihan9");
                        else if (string.Equals(colName, "Jawaban", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "Jawaban");
                        else if (string.Equals(colName, "PaketPelajaranID", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "PaketPelajaranID");
                        else if (string.Equals(colName, "MemberID", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "MemberID");
                        else if (string.Equals(colName, "CreatedBy", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "CreatedBy");
                        else if (string.Equals(colName, "CreatedDate", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "CreatedDate");
                        else if (string.Equals(colName, "SkorPilihan1", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan1");
                        else if (string.Equals(colName, "SkorPilihan2", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan2");
                        else if (string.Equals(colName, "SkorPilihan3", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan3");
                        else if (string.Equals(colName, "SkorPilihan4", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan4");
                        else if (string.Equals(colName, "SkorPilihan5", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan5");
                        else if (string.Equals(colName, "SkorPilihan6", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorPilihan6");
                        else if (string.Equals(colName, "SkorBenar", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorBenar");
                        else if (string.Equals(colName, "SkorSalah", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "SkorSalah");
                        else if (string.Equals(colName, "LabelBenar", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "LabelBenar");
                        else if (string.Equals(colName, "LabelSalah", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "LabelSalah");
                        else if (string.Equals(colName, "JawabanEsai", StringComparison.OrdinalIgnoreCase))
                            sqlBulkCopy.ColumnMappings.Add(colName, "JawabanEsai");
                    }
                    // CreateDataReader hands the table's current rows to the copy in table order.
                    sqlBulkCopy.WriteToServer(dt.CreateDataReader());
                    sqlBulkCopy.Close();
                }

                // The table is released before the next file so several large sheets are not held
                // in memory at once.
                dt.Clear();
                dt.Dispose();
                dt = null;


                // The count update and cache removal run per file, after that file's rows are in
                // Soal, so counts and cached exams reflect the new questions.
                soalManager.UpdateCountSoal(id, currentUser);

                // GetPaketByPaketPelajaranID is expected to return a paket here; its PaketID is
                // read without a null check.
                var paket = paketManager.GetPaketByPaketPelajaranID(id, currentUser.MemberID);

                DeleleteCacheUjianByPaketID(paket.PaketID, currentUser.MemberID);



            }



            resp.StatusCode = (int)Common.Enums.StatusCode.Success;
            resp.Message = "Success";
            return resp;

        }


        /// <summary>
        /// lakukan import excel siswa
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public async Task<ApiResponse<string>> ImportSiswa(CurrentUser currentUser)
        {
            // Handles every uploaded sheet in turn, checks each row and builds user and student
            // records, and writes them only if no row problem has been found so far.
            var resp = new ApiResponse<string>();
            HttpContext.Current.Server.ScriptTimeout = 1200;
            var httpRequest = HttpContext.Current.Request;

            var folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelSiswa"));
            var utc = DateTime.UtcNow;
            var msg = string.Empty;
            // These IDs are declared outside both loops; each row sets them from its lookups
            // before they are used, because a failed lookup ends the loop before any record is
            // built.
            var cabangId = 0;
            var kelasSesiId = 0;
            var programId = 0;
            var pengajarId = 0;
            var tahunAjaranId = 0;
            var userId = 0;
            var jmlData = 0;
            // msg is never cleared, so once a file has an error every later file stops at its
            // first row and inserts nothing.
            for (int i = 0; i < httpRequest.Files.Count; i++)
            {
                var file = httpRequest.Files[i];
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                string extension = Path.GetExtension(file.FileName);

                var date = utc.ToString("yyyyMMdd_HHmmss");
                var name = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(file.FileName), "[^0-9a-zA-Z-_]+", "");
                var fileName = name + "_" + date + extension;

                string fileSavePath = Path.Combine(folderPath, fileName);

                //Save the file into server
                file.SaveAs(fileSavePath);

                var excelHandler = new ExcelHandler();
                var dt = await Task.Run(() =>
                {
                    var result = excelHandler.Import(fileSavePath);
                    return result;
                });

                var siswas = new List<SiswaDTO>();
                var users = new List<UserDTO>();

                for (int b = 0; b < dt.Rows.Count; b++)
                {
                    // These columns are required: indexing a header that is not in the sheet
                    // throws and ends the request.
                    var kodeCabang = dt.Rows[b]["KodeCabang"].ToString();
                    var kodeTahunAjar = dt.Rows[b]["KodeTahunAjar"].ToString();
                    var username = dt.Rows[b]["Username"].ToString();
                    var kodeCoach = dt.Rows[b]["KodeCoach"].ToString();
                    var kodeKelasSesi = dt.Rows[b]["KodeKelasSesi"].ToString();

                    // Optional columns read through GetColumnValue come back as "" when the header
                    // is missing or the cell is blank.
                    string TanggalLahirStr = GetColumnValue(dt, b, "TanggalLahir");
                    string tempatLahir = GetColumnValue(dt, b, "TempatLahir");
                    string asalSekolah = GetColumnValue(dt, b, "AsalSekolah");
                    string nis = GetColumnValue(dt, b, "NIS");

                    // The PasswordDefault setting is used unless the sheet has a Password column
                    // with a non-blank value in this row.
                    string defaultPass = ConfigurationManager.AppSettings["PasswordDefault"]?.ToString();
                    string userPassword = defaultPass;

                    if (dt.Columns.Contains("Password"))
                    {
                        var colValue = dt.Rows[b]["Password"];
                        if (colValue != DBNull.Value && !string.IsNullOrWhiteSpace(colValue.ToString()))
                        {
                            userPassword = colValue.ToString();
                        }
                    }
                    DateTime? tanggalLahir = null;

                    // The date is parsed with the server's current culture; text that does not
                    // parse leaves TanggalLahir null and raises no message.
                    if (!string.IsNullOrEmpty(TanggalLahirStr) && DateTime.TryParse(TanggalLahirStr, out var tgl))
                    {
                        tanggalLahir = tgl;
                    }


                    // AnyUsername only sees users already in the database, since this file's users
                    // are not written until the loop ends.
                    var cekUsername = userManager.AnyUsername(username, currentUser.MemberID);
                    if (cekUsername > 0)
                    {
                        
                        // b + 1 numbers data rows from 1, so the third row of the table is
                        // reported as "Baris ke-3".
                        msg += $"<p>Baris ke-{(b + 1)} => Username : {username} sudah ada ! </p>";
                    }

                    var cabang = cabangManager.GetByUsername(kodeCabang, currentUser.MemberID);
                    if (cabang != null)
                    {
                        cabangId = cabang.CabangID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Cabang : {kodeCabang} tidak ditemukan ! </p>";
                    }

                    var tahunAjar = tahunAjarManager.GetByKode(kodeTahunAjar, currentUser.MemberID);
                    if (tahunAjar != null)
                    {
                        tahunAjaranId = tahunAjar.TahunAjaranID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Tahun Ajar : {kodeTahunAjar} tidak ditemukan ! </p>";
                    }

                    var pengajar = pengajarManager.GetByKode(kodeCoach, currentUser.MemberID);
                    if (pengajar != null)
                    {
                        pengajarId = pengajar.PengajarID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Kode Pengajar : {kodeCoach} tidak ditemukan ! </p>";
                    }

                    var kelasSesi = kelasSesiManager.GetByKode(kodeKelasSesi, currentUser.MemberID);
                    if (kelasSesi != null)
                    {
                        kelasSesiId = kelasSesi.KelasSesiID;
                        programId = kelasSesi.ProgramID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Kelas Sesi : {kodeKelasSesi} tidak ditemukan ! </p>";
                    }

                    // All lookups run before this check, so the message lists every problem of the
                    // first failing row; a row with an unknown cabang and an unknown kelas sesi
                    // yields two paragraphs before the loop stops.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        break;
                    }

                    // The password is stored as the output of Encryptor.ToMD5, never as the plain
                    // text from the sheet or settings.
                    var user = new UserDTO()
                    {
                        Username = username,
                        MemberID = currentUser.MemberID,
                        Password = Encryptor.ToMD5(userPassword),
                        RoleID = (int)TELVILIO.Manager.Enum.RoleEnum.Siswa,
                        StatusID = (int)Common.Const.Constants.Status.Aktif,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utc
                    };
                    users.Add(user);

                    // UserID is still 0 at this point and is filled in after the users are
                    // created; the WhatsApp fields reuse the matching telephone columns.
                    var siswa = new SiswaDTO()
                    {
                        TanggalDaftar = utc,
                        MemberID = currentUser.MemberID,
                        CabangID = cabangId,
                        KelasSesiID = kelasSesiId,
                        ProgramID = programId,
                        PengajarID = pengajarId,
                        TahunAjaranID = tahunAjaranId,
                        UserID = userId,
                        UserName = username,
                        Nama = dt.Rows[b]["NamaSiswa"].ToString(),
                        Kelamin = dt.Rows[b]["JenisKelamin"].ToString(),
                        Telepon = dt.Rows[b]["Telepon"].ToString(),
                        NamaIbu = dt.Rows[b]["NamaIbu"].ToString(),
                        TeleponIbu = dt.Rows[b]["TeleponIbu"].ToString(),
                        WaIbu = dt.Rows[b]["TeleponIbu"].ToString(),
                        NamaAyah = dt.Rows[b]["NamaAyah"].ToString(),
                        TeleponAyah = dt.Rows[b]["TeleponAyah"].ToString(),
                        WaAyah = dt.Rows[b]["TeleponAyah"].ToString(),
                        StatusID = 1,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utc,
                        NIS = nis,
                        TempatLahir = tempatLahir,
                        TanggalLahir = tanggalLahir,
                        AsalSekolah = asalSekolah,

                    };
                    siswas.Add(siswa);

                    // jmlData adds up accepted rows over every file and is only shown in the
                    // success message.
                    jmlData += 1;
                }
                


                // Rows are written only when the whole sheet passed, so a failing row stops the
                // file with nothing inserted from it.
                if (string.IsNullOrEmpty(msg))
                {
                    // Users must be created first because each student record needs the new user's
                    // ID, which is fetched back by username.
                    var createUser = userManager.CreateMultiple(users);

                    if (createUser > 0)
                    {
                        // One lookup per student by username and member links each student to its
                        // new user.
                        foreach (var siswa in siswas)
                        {
                            var user = userManager.GetByUsername(siswa.UserName, currentUser.MemberID);
                            siswa.UserID = user.UserID;
                        }

                        siswaManager.CreateMultiple(siswas);
                    }
                }
            }

            // The reply is error with the accumulated HTML messages if any file failed, even when
            // earlier files were already stored.
            if (string.IsNullOrEmpty(msg))
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Success;
                resp.Message = $"Success import {jmlData} siswa baru !";

            }
            else
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Error;
                resp.Message = msg;
            }
            return resp;

        }


        /// <summary>
        /// lakukan import pengajar
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public async Task<ApiResponse<string>> ImportPengajar(CurrentUser currentUser)
        {
            // Follows the same save, read, check and write pattern as the student import, building
            // teacher records from Kode, Nama, JenisKelamin, Telepon, Email and Alamat.
            var resp = new ApiResponse<string>();
            HttpContext.Current.Server.ScriptTimeout = 1200;
            var httpRequest = HttpContext.Current.Request;

            var folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelPengajar"));
            var utc = DateTime.UtcNow;
            var msg = string.Empty;
            var cabangId = 0;
            var userId = 0;
            var jmlData = 0;
            for (int i = 0; i < httpRequest.Files.Count; i++)
            {
                var file = httpRequest.Files[i];
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                string extension = Path.GetExtension(file.FileName);

                var date = utc.ToString("yyyyMMdd_HHmmss");
                var name = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(file.FileName), "[^0-9a-zA-Z-_]+", "");
                var fileName = name + "_" + date + extension;

                string fileSavePath = Path.Combine(folderPath, fileName);

                //Save the file into server
                file.SaveAs(fileSavePath);

                var excelHandler = new ExcelHandler();
                var dt = await Task.Run(() =>
                {
                    var result = excelHandler.Import(fileSavePath);
                    return result;
                });

                var pengajars = new List<PengajarDTO>();
                var users = new List<UserDTO>();

                // Only KodeCabang and Username are checked, against existing cabang codes and
                // existing usernames; the remaining columns are copied as text.
                for (int b = 0; b < dt.Rows.Count; b++)
                {
                    var kodeCabang = dt.Rows[b]["KodeCabang"].ToString();
                    var username = dt.Rows[b]["Username"].ToString();
                    // Every teacher gets PasswordDefault; this sheet has no password column.
                    var defaultPass = ConfigurationManager.AppSettings["PasswordDefault"].ToString();

                    var cekUsername = userManager.AnyUsername(username, currentUser.MemberID);
                    if (cekUsername > 0)
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Username : {username} sudah ada ! </p>";
                    }

                    var cabang = cabangManager.GetByUsername(kodeCabang, currentUser.MemberID);
                    if (cabang != null)
                    {
                        cabangId = cabang.CabangID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Cabang : {kodeCabang} tidak ditemukan ! </p>";
                    }

                    // The first row with a duplicate username or unknown cabang ends the loop, and
                    // msg then blocks this and every later file from being written.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        break;
                    }

                    var user = new UserDTO()
                    {
                        Username = username,
                        MemberID = currentUser.MemberID,
                        Password = Encryptor.ToMD5(defaultPass),
                        RoleID = (int)TELVILIO.Manager.Enum.RoleEnum.Pengajar,
                        StatusID = (int)Common.Const.Constants.Status.Aktif,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utc
                    };
                    users.Add(user);

                    var pengajar = new PengajarDTO()
                    {
                        MemberID = currentUser.MemberID,
                        CabangID = cabangId,
                        UserID = userId,
                        UserName = username,
                        Kode = dt.Rows[b]["Kode"].ToString(),
                        Nama = dt.Rows[b]["Nama"].ToString(),
                        Kelamin = dt.Rows[b]["JenisKelamin"].ToString(),
                        Telepon = dt.Rows[b]["Telepon"].ToString(),
                        Email = dt.Rows[b]["Email"].ToString(),
                        Alamat = dt.Rows[b]["Alamat"].ToString(),
                        StatusID = 1,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utc
                    };
                    pengajars.Add(pengajar);

                    jmlData += 1;
                }



                // Teachers are written only after their users exist, each one taking its UserID
                // from a lookup by username.
                if (string.IsNullOrEmpty(msg))
                {
                    var createUser = userManager.CreateMultiple(users);
                    if (createUser > 0)
                    {
                        foreach (var pengajar in pengajars)
                        {
                            var user = userManager.GetByUsername(pengajar.UserName, currentUser.MemberID);
                            pengajar.UserID = user.UserID;
                        }

                        pengajarManager.CreateMultiple(pengajars);
                    }
                }
            }

            // The count in the success message includes rows from every file processed in this
            // request.
            if (string.IsNullOrEmpty(msg))
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Success;
                resp.Message = $"Success import {jmlData} pengajar baru !";

            }
            else
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Error;
                resp.Message = msg;
            }
            return resp;

        }


        /// <summary>
        /// to import jadwal kelas
        /// </summary>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public async Task<ApiResponse<string>> ImportJadwalKelas(CurrentUser currentUser)
        {
            // Builds class schedules from each uploaded sheet, resolving cabang, teacher, subject
            // and kelas sesi codes to IDs; no user accounts are created here.
            var resp = new ApiResponse<string>();
            HttpContext.Current.Server.ScriptTimeout = 1200;
            var httpRequest = HttpContext.Current.Request;

            var folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelJadwalKelas"));
            var utc = DateTime.UtcNow;
            var msg = string.Empty;
            var cabangId = 0;
            var kelasSesiId = 0;
            var durasi = 0;
            var pengajarId = 0;
            var durasiConvert = 0;
            var pelajaranId = 0;
            var jmlData = 0;
            for (int i = 0; i < httpRequest.Files.Count; i++)
            {
                var file = httpRequest.Files[i];
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                string extension = Path.GetExtension(file.FileName);

                var date = utc.ToString("yyyyMMdd_HHmmss");
                var name = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(file.FileName), "[^0-9a-zA-Z-_]+", "");
                var fileName = name + "_" + date + extension;

                string fileSavePath = Path.Combine(folderPath, fileName);

                //Save the file into server
                file.SaveAs(fileSavePath);

                var excelHandler = new ExcelHandler();
                var dt = await Task.Run(() =>
                {
                    var result = excelHandler.Import(fileSavePath);
                    return result;
                });

                var jadwals = new List<JadwalKelasDTO>();
                var users = new List<UserDTO>();

                // KodeCabang, KodePengajar, KodePelajaran, KodeKelasSesi, Durasi and Catatan must
                // all be sheet headers.
                for (int b = 0; b < dt.Rows.Count; b++)
                {
                    var cabang = dt.Rows[b]["KodeCabang"].ToString();
                    var pengajar = dt.Rows[b]["KodePengajar"].ToString();
                    var pelajaran = dt.Rows[b]["KodePelajaran"].ToString();
                    var kelasSesi = dt.Rows[b]["KodeKelasSesi"].ToString();

                    var cabangDTO = cabangManager.GetByUsername(cabang, currentUser.MemberID);
                    if (cabangDTO != null)
                    {
                        cabangId = cabangDTO.CabangID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Cabang : {cabang} tidak ditemukan ! </p>";
                    }

                    var pengajarDTO = pengajarManager.GetByKode(pengajar, currentUser.MemberID);
                    if (pengajarDTO != null)
                    {
                        pengajarId = pengajarDTO.PengajarID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Kode Pengajar : {pengajar} tidak ditemukan ! </p>";
                    }


                    var pelajaranDTO = pelajaranManager.GetByKode(pelajaran, currentUser.MemberID);
                    if (pelajaranDTO != null)
                    {
                        pelajaranId = pelajaranDTO.PelajaranID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Pelajaran : {pelajaran} tidak ditemukan ! </p>";
                    }

                    var kelasSesiDTO = kelasSesiManager.GetByKode(kelasSesi, currentUser.MemberID);
                    if (kelasSesiDTO != null)
                    {
                        kelasSesiId = kelasSesiDTO.KelasSesiID;
                    }
                    else
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Kelas Sesi : {kelasSesi} tidak ditemukan ! </p>";
                    }


                    // Durasi must be plain integer text; a value like "90" passes, while "90
                    // menit" or a blank cell adds an error for that row.
                    var successConvertDurasi = int.TryParse(dt.Rows[b]["Durasi"].ToString(), out durasiConvert);

                    if (!successConvertDurasi)
                    {
                        msg += $"<p>Baris ke-{(b + 1)} => Karakter Durasi : {dt.Rows[b]["Durasi"]} tidak valid ! </p>";
                    }

                    // As in the other imports, the first row with any error stops the loop with
                    // all of that row's messages in msg.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        break;
                    }

                    var jadwal = new JadwalKelasDTO()
                    {
                        MemberID = currentUser.MemberID,
                        CabangID = cabangId,
                        Durasi = durasiConvert,
                        PengajarID = pengajarId,
                        KelasSesiID = kelasSesiId,
                        PelajaranID = pelajaranId,
                        Catatan = dt.Rows[b]["Catatan"].ToString(),
                        StatusID = 1,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = utc
                    };
                    jadwals.Add(jadwal);

                    jmlData += 1;
                }



                // The schedules of a file are saved in one call, and only when no error has been
                // recorded so far.
                if (string.IsNullOrEmpty(msg))
                {
                    var resultImport = await jadwalKelasManager.CreateMultipleAsync(jadwals, currentUser);
                }
            }

            if (string.IsNullOrEmpty(msg))
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Success;
                resp.Message = $"Success import {jmlData} jadwal kelas baru !";

            }
            else
            {
                resp.StatusCode = (int)Common.Enums.StatusCode.Error;
                resp.Message = msg;
            }
            return resp;


        }



        /// <summary>
        /// lakukan bulk insert kantong dari datatable
        /// </summary>
        /// <param name="dataTable"></param>
        public void BulkInsertKantong(DataTable dataTable)
        {
            // Copies a prepared table into Kantong on the database named by
            // kantongConnectionString; the ten source column names must match the mapping below
            // exactly, or the copy throws.
            using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(kantongConnectionString, SqlBulkCopyOptions.KeepIdentity))
            {
                //Set the database table name
                sqlBulkCopy.DestinationTableName = "Kantong";
                //[OPTIONAL]: Map the Excel columns with that of the database table
                sqlBulkCopy.BulkCopyTimeout = 0;
                sqlBulkCopy.BatchSize = 10000;
                sqlBulkCopy.ColumnMappings.Add("JadwalUjianID", "JadwalUjianID");
                sqlBulkCopy.ColumnMappings.Add("SoalID", "SoalID");
                sqlBulkCopy.ColumnMappings.Add("Jawaban", "Jawaban");
                sqlBulkCopy.ColumnMappings.Add("JawabanEsai", "JawabanEsai");
                sqlBulkCopy.ColumnMappings.Add("Skor", "Skor");
                sqlBulkCopy.ColumnMappings.Add("Nilai", "Nilai");
                sqlBulkCopy.ColumnMappings.Add("JadwalUJianAbsensiID", "JadwalUJianAbsensiID");
                sqlBulkCopy.ColumnMappings.Add("MemberID", "MemberID");
                sqlBulkCopy.ColumnMappings.Add("CreatedBy", "CreatedBy");
                sqlBulkCopy.ColumnMappings.Add("CreatedDate", "CreatedDate");
                // With no timeout and batches of 10000 rows, a large table is sent in several
                // batches within this single call.
                sqlBulkCopy.WriteToServer(dataTable);
                sqlBulkCopy.Close();
            }
        }


        /// <summary>
        /// lakukan insert kantong dari list
        /// </summary>
        /// <param name="kantongs"></param>
        public void BulkInsertKantong(List<KantongDTO> kantongs)
        {
                        // Unlike the DataTable overload, this one writes through connectionString,
                        // issuing one parameterised INSERT per item.
                        using (SqlConnection connection = new SqlConnection(connectionString))
                        {
                            connection.Open();

                            string query = "INSERT INTO Kantong ";
                            query += "(JadwalUjianID, SoalID, Jawaban, CreatedDate, CreatedBy, MemberID, Nilai, Skor, JawabanEsai, JadwalUJianAbsensiID) VALUES";
                            // CreatedDate is set by GETUTCDATE() on the server, so the items
                            // supply no creation time.
                            query += "(@JadwalUjianID,@SoalID,@Jawaban,GETUTCDATE(),@CreatedBy,@MemberID,@Nilai,@Skor,@JawabanEsai,@JadwalUJianAbsensiID);";

                            // All inserts share one transaction: the commit comes only after the
                            // last item, so an exception before it leaves none of the rows stored.
                            using (SqlTransaction transaction = connection.BeginTransaction())
                            {
                                foreach (var k in kantongs)
                                {
                                    using (SqlCommand cmd = new SqlCommand(query, connection, transaction))
                                    {
                                        // Null fields are sent as SQL NULL, except JawabanEsai,
                                        // which is sent as an empty string.
                                        cmd.Parameters.AddWithValue("@JadwalUjianID", (object)k.JadwalUjianID ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@SoalID", (object)k.SoalID ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@Jawaban", (object)k.Jawaban ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@CreatedBy", (object)k.CreatedBy ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@MemberID", (object)k.MemberID ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@Nilai", (object)k.Nilai ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@Skor", (object)k.Skor ?? DBNull.Value);
                                        cmd.Parameters.AddWithValue("@JawabanEsai", (object)k.JawabanEsai ?? string.Empty);
                                        cmd.Parameters.AddWithValue("@JadwalUJianAbsensiID", (object)k.JadwalUJianAbsensiID ?? DBNull.Value);
                                        cmd.ExecuteNonQuery();
                                    }
                                }

                                transaction.Commit();
                            }

                            Console.WriteLine("Data inserted successfully.");
                        }
        }
        /// <summary>
        /// Returns "" for null or empty input and the value unchanged otherwise.
        /// </summary>
        private string Validate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value;
        }


        /// <summary>
        /// Clears cached exams of one paket for one member through Redis when UsingRedis is true,
        /// otherwise through the in-process cache only when UsingCacheForUjian is true; with both
        /// false nothing is cleared.
        /// </summary>
        private void DeleleteCacheUjianByPaketID(int paketID, int memberID)
        {
            bool usingCacheForUjian = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);
            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);




            if (usingRedis)
            {
                redisService.DeleleteCacheUjianByPaketID(paketID, memberID);
            }
            else
            {
                if (usingCacheForUjian)
                {
                    cacheService.DeleleteCacheUjianByPaketID(paketID, memberID);
                    
                }

            }

        }
        /// <summary>
        /// Reads an optional column, giving "" when the header is absent.
        /// </summary>
        private string GetColumnValue(DataTable dt, int rowIndex, string columnName)
        {
            if (!dt.Columns.Contains(columnName)) return ""; // default kosong
            // Blank cells hold DBNull, whose ToString is "", so they also come back as "".
            return dt.Rows[rowIndex][columnName]?.ToString() ?? "";
        }
    }

}
