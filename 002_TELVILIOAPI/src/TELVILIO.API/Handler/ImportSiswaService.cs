/*
 * Imports students (siswa) from uploaded spreadsheets for the current member. Each posted file is
 * saved under App_Data with a sanitized, timestamped name, read into a DataTable by ExcelHandler,
 * and turned row by row into a UserDTO and a SiswaDTO. Rows lacking Username, NamaSiswa or Telepon
 * are skipped without a message. A duplicate username, a missing cabang or a missing kelas sesi
 * appends an HTML paragraph to one shared message and stops the row loop. When no message exists,
 * users are bulk-created first so their IDs can be looked up by username and copied into the siswa
 * records before those are bulk-created.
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
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

namespace TELVILIO.API.Handler
{
    public class ImportSiswaService
    {
        private readonly UjianManager ujianManager;
        private readonly KelasSesiManager kelasSesiManager;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly JadwalKelasManager jadwalKelasManager;
        private readonly CabangManager cabangManager;
        private readonly PaketManager paketManager;
        private readonly TahunAjarManager tahunAjarManager;
        private readonly PengajarManager pengajarManager;
        private readonly UserManager userManager;
        private readonly SiswaManager siswaManager;
        private readonly PelajaranManager pelajaranManager;
        private readonly CacheService cacheService;
        private readonly SoalFileManager soalFileManager;
        private readonly RedisService redisService;

        /// <summary>
        /// Both connection strings are read from configuration as the service is constructed, so a
        /// missing entry makes construction itself fail.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
        private readonly string kantongConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

        public ImportSiswaService()
        {
            ujianManager = new UjianManager();
            jadwalUjianManager = new JadwalUjianManager();
            jadwalKelasManager = new JadwalKelasManager();
            kelasSesiManager = new KelasSesiManager();
            paketManager = new PaketManager();
            cacheService = new CacheService();
            cabangManager = new CabangManager();
            tahunAjarManager = new TahunAjarManager();
            pengajarManager = new PengajarManager();
            userManager = new UserManager();
            siswaManager = new SiswaManager();
            pelajaranManager = new PelajaranManager();
            soalFileManager = new SoalFileManager();
            redisService = new RedisService();
        }

        /// <summary>
        /// Adds MemberID, CreatedBy and CreatedDate columns whose default values come from the
        /// caller and the current UTC time. Rows added to the table afterwards are stamped without
        /// setting those fields; rows already present are not.
        /// </summary>
        private void SetAuditTable(DataTable dt, CurrentUser currentUser)
        {
            DataColumn PropertyName = new DataColumn("MemberID");
            PropertyName.DefaultValue = currentUser.MemberID;
            dt.Columns.Add(PropertyName);

            DataColumn CreatedBy = new DataColumn("CreatedBy");
            CreatedBy.DefaultValue = currentUser.UserID;
            dt.Columns.Add(CreatedBy);

            DataColumn CreatedDate = new DataColumn("CreatedDate");
            CreatedDate.DefaultValue = DateTime.UtcNow;
            dt.Columns.Add(CreatedDate);
        }


        public async Task<ApiResponse<string>> ImportSiswaV2(CurrentUser currentUser)
        {
            var resp = new ApiResponse<string>();

            //1200 = 20 menit
            HttpContext.Current.Server.ScriptTimeout = 1200;

            var request = HttpContext.Current.Request;
            SiswaImportRequest dto = new SiswaImportRequest();
            // Each of the four form fields must be present, because ToString is called on it
            // directly. cabangID and kelasSesiID must also parse as integers, or Convert.ToInt32
            // throws.
            dto.CabangID = Convert.ToInt32(request.Form["cabangID"].ToString());
            dto.KelasSesiID = Convert.ToInt32(request.Form["kelasSesiID"].ToString());
            dto.Password = request.Form["password"].ToString();
            dto.KodeUpload = request.Form["kodeUpload"].ToString();

            string folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelSiswa"));

            // The timestamp is taken once, so every saved file name and every record created in
            // this request carry the same time.
            var utc = DateTime.UtcNow;
            // These values persist across all files. msg is never reset, so once any file records
            // an error, every later file breaks on its first qualifying row and none of its rows
            // are saved. jmlData counts rows across all files.
            var i = 0;
            var msg = string.Empty;
            var cabangId = 0;
            var kelasSesiId = 0;
            var programId = 0;
            var pengajarId = 0;
            var tahunAjaranId = 0;
            var userId = 0;
            var jmlData = 0;
            while (i < request.Files.Count)
            {
                var file = request.Files[i];

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }


                var extension = Path.GetExtension(file.FileName);
                string modifiedDateTime = utc.ToString("yyyyMMdd_HHmmss"); // Date as NamaFile_20230421_121212.xlsx
                // Strips every character outside letters, digits, '-' and '_'. For example, "Data
                // Siswa (1).xlsx" becomes "DataSiswa1" and is saved as "DataSiswa1_" plus the
                // yyyyMMdd_HHmmss stamp plus ".xlsx". Two uploads whose stripped names match
                // resolve to the same path.
                string fileName_wo_space = Regex.Replace(Path.GetFileNameWithoutExtension(file.FileName), @"[^0-9a-zA-Z-_]+", "");
                string fileName = fileName_wo_space + "_" + modifiedDateTime + extension;
                var fileSavePath = Path.Combine(folderPath, fileName);
                file.SaveAs(fileSavePath);

                var excelHandler = new ExcelHandler();
                var dt = await Task.Run(() => excelHandler.Import(fileSavePath));

                // Optional columns go through this helper: an absent column or a null cell yields
                // "", and a DBNull cell also converts to "".
                string GetString(DataRow row, string columnName)
                {
                    if (!dt.Columns.Contains(columnName))
                        return "";
                    return row[columnName]?.ToString() ?? "";
                }

                var siswas = new List<SiswaDTO>();
                var users = new List<UserDTO>();

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    // Username, NamaSiswa and Telepon are indexed directly, so the sheet must
                    // contain those columns or the indexer throws.
                    var username = dt.Rows[j]["Username"].ToString();
                    var namaSiswa = dt.Rows[j]["NamaSiswa"].ToString();
                    var telepon = dt.Rows[j]["Telepon"].ToString();
                    var email = GetString(dt.Rows[j], "Email");
                    var tempatLahir = GetString(dt.Rows[j], "TempatLahir");
                    var tanggalLahir = GetString(dt.Rows[j], "TanggalLahir");
                    var asalSekolah = GetString(dt.Rows[j], "AsalSekolah");
                    var nis = GetString(dt.Rows[j], "NIS");

                    // Rows missing any required value are neither counted nor reported.
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(namaSiswa) && !string.IsNullOrEmpty(telepon))
                    {
                        DateTime? tglLahir = null;
                        // A date that does not parse leaves TanggalLahir null rather than
                        // producing an error.
                        if (!string.IsNullOrEmpty(tanggalLahir) && DateTime.TryParse(tanggalLahir, out var parsedDate))
                        {
                            tglLahir = parsedDate;
                        }
                        var username_exists = userManager.AnyUsername(username, currentUser.MemberID);
                        // Catches a name already in the database or repeated earlier in this file.
                        // A file's users are created before the next file is read, so a repeat in
                        // a later file is caught by the database check. No break happens yet, so
                        // the cabang and kelas sesi checks can add more paragraphs for the same
                        // row.
                        if (username_exists > 0 || users.Any(u => u.Username == username))
                        {
                            msg = msg + string.Format("<p>Baris ke-{0} => Username : {1} sudah ada ! </p>", j + 1, username);
                        }

                        // The lookup runs again for every qualifying row with the same form ID, so
                        // every row gets the same result.
                        var cabang = cabangManager.GetById(dto.CabangID, currentUser.MemberID);
                        if (cabang != null)
                        {
                            cabangId = cabang.CabangID;
                        }
                        else
                        {
                            msg = msg + string.Format("<p>Baris ke-{0} => Cabang tidak ditemukan ! </p>", j + 1);
                        }

                        var kelasSesi = kelasSesiManager.GetById(dto.KelasSesiID, currentUser.MemberID);
                        // The kelas sesi also supplies the program, tahun ajaran and pengajar
                        // stored on each siswa.
                        if (kelasSesi != null)
                        {
                            kelasSesiId = kelasSesi.KelasSesiID;
                            programId = kelasSesi.ProgramID;
                            tahunAjaranId = kelasSesi.TahunAjaranID;
                            pengajarId = kelasSesi.PengajarID;
                        }
                        else
                        {
                            msg = msg + string.Format("<p>Baris ke-{0} => Kelas Sesi tidak ditemukan ! </p>", j + 1);
                        }

                        if (!string.IsNullOrEmpty(msg))
                        {
                            // Leaves only this file's row loop. Rows already collected are
                            // discarded, because the save below requires an empty msg.
                            break;
                        }

                        var user = new UserDTO
                        {
                            Username = username,
                            MemberID = currentUser.MemberID,
                            Password = Encryptor.ToMD5(dto.Password),
                            RoleID = 3, //siswa
                            StatusID = 1, //active
                            CreatedBy = currentUser.UserID,
                            CreatedDate = utc
                        };
                        // Every imported user gets the single password supplied in the form.
                        users.Add(user);


                        var siswa = new SiswaDTO
                        {
                            TanggalDaftar = utc,
                            MemberID = currentUser.MemberID,
                            CabangID = cabangId,
                            KelasSesiID = kelasSesiId,
                            ProgramID = programId,
                            PengajarID = pengajarId,
                            TahunAjaranID = tahunAjaranId,
                            UserID = userId,//fill later saat create user
                            UserName = username,
                            Nama = namaSiswa,
                            StatusID = 1,
                            CreatedBy = currentUser.UserID,
                            CreatedDate = utc,
                            Prefix = dto.KodeUpload,
                            Telepon = telepon,
                            Email = email,
                            Tipe = 1,
                            NIS = nis,
                            TempatLahir = tempatLahir,
                            TanggalLahir = tglLahir,
                            AsalSekolah = asalSekolah,
                        };
                        siswas.Add(siswa);

                        // Increments only after both DTOs are queued, so a row that breaks out is
                        // not counted.
                        jmlData++;
                    }
                }

                if (string.IsNullOrEmpty(msg))
                {
                    // Siswa rows are inserted only when user creation reports a positive result.
                    // Each UserID is then fetched by username, one query per siswa, to fill the
                    // placeholder set earlier.
                    var resultUser = userManager.CreateMultiple(users);
                    if (resultUser > 0)
                    {
                        foreach (var siswa in siswas)
                        {
                            var user = userManager.GetByUsername(siswa.UserName, currentUser.MemberID);
                            siswa.UserID = user.UserID;
                        }

                        siswaManager.CreateMultiple(siswas);
                    }
                }
                i++;
            }

            // Success reports the total queued across all files. Any message returns status 500
            // with the accumulated HTML paragraphs as the text.
            if (string.IsNullOrEmpty(msg))
            {
                resp.StatusCode = 200;
                resp.Message = string.Format("Success import {0} siswa baru !", jmlData);
            }
            else
            {
                resp.StatusCode = 500;
                resp.Message = msg;
            }

            return resp;
        }
    }
}
