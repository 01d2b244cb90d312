/*
 * Reads and writes Siswa rows through one Entity Framework context that the manager owns, with
 * most reads filtered to a single member ID. Create and CreateFromRegister first make a login User
 * through UserManager, then look up that user's ID and store it on the new Siswa.
 * CreateWithoutUser and CreateMultiple add Siswa rows without making a user. Single-record reads
 * start from the AllDto projection, and detail reads then fill in university and major names and
 * upcoming schedules. Writes are tracked on the shared context and reach the database only when
 * SaveChanges runs, either inside a method or through Save and SaveAsync.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using TELVILIO.Manager.Models;
using System.Data.Entity;
using System.Linq.Dynamic;

namespace TELVILIO.Manager
{
    public class SiswaManager
    {

        /// <summary>
        /// Created once for each manager and shared by every method, so entities found or added in
        /// one call stay tracked until the next SaveChanges on this instance.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly UserManager userManager;

        public SiswaManager()
        {
            context = new TELVILIOEntities();
            userManager = new UserManager() ;
        }

        /// <summary>
        /// Returns an unexecuted query; callers add their own Where and materialize it, so the
        /// filter and this projection run together as one SQL statement. Only Siswa rows of the
        /// given member are visible.
        /// </summary>
        public IQueryable<SiswaDTO> AllDto(int memberID)
        {
            return context.Siswas.Include(x => x.Cabang)
                .Include(x => x.TahunAjaran).Include(x => x.KelasSesi).Include(x=> x.User)
                .Where(s => s.MemberID == memberID)
                    .Select(s => new SiswaDTO
                    {
                        UserID = s.UserID,
                        SiswaID = s.SiswaID,
                        CabangID = s.CabangID,
                        KelasSesiID = s.KelasSesiID,
                        PengajarID = s.PengajarID,
                        TahunAjaranID = s.TahunAjaranID,
                        ProgramID = s.ProgramID,                        
                        StatusID = s.StatusID,
                        UserName = s.User.Username,
                        Nama = s.Nama,
                        Alamat = s.Alamat,
                        AsalSekolah = s.AsalSekolah,
                        Kelamin = s.Kelamin,
                        Kota = s.Kota,
                        NIS = s.NIS,
                        NamaAyah = s.NamaAyah,
                        NamaIbu = s.NamaIbu,
                        Telepon = s.Telepon,
                        TeleponAyah = s.TeleponAyah,
                        TeleponIbu = s.TeleponIbu,
                        WaAyah = s.WaAyah,
                        WaIbu = s.WaIbu,
                        TempatLahir = s.TempatLahir,
                        TanggalDaftar = s.TanggalDaftar,
                        TanggalLahir = s.TanggalLahir,
                        NamaCabang = s.Cabang.Nama,
                        NamaTahunAjaran = s.TahunAjaran.Tahun,
                        CreatedBy = s.CreatedBy,
                        CreatedDate = s.CreatedDate,
                        UpdatedBy = s.UpdatedBy,
                        UpdatedDate = s.UpdatedDate,
                        NamaKelasSesi = s.KelasSesi.Nama,
                        UrlFoto = s.UrlFoto,
                        Email = s.Email,
                        BiayaHidupBulan = s.BiayaHidupBulan,
                        BiayaPendidikanTahun = s.BiayaPendidikanTahun,
                        Sbmptn1 = s.Sbmptn1,
                        Sbmptn2 = s.Sbmptn2,
                        Sbmptn3 = s.Sbmptn3,
                        Smptn1 = s.Smptn1,
                        Smptn2 = s.Smptn2,
                        Smptn3 = s.Smptn3,
                        UjiMandiri = s.UjiMandiri,
                        SmptnJurusan1 = s.SmptnJurusan1,
                        SmptnJurusan2 = s.SmptnJurusan2,
                        SmptnJurusan3 = s.SmptnJurusan3,
                        SbmptnJurusan1 = s.SbmptnJurusan1,
                        SbmptnJurusan2 = s.SbmptnJurusan2,
                        SbmptnJurusan3 = s.SbmptnJurusan3,
                        UjiMandiriJurusan1 = s.UjiMandiriJurusan1,
                        UjiMandiriJurusan2 = s.UjiMandiriJurusan2,
                        UjiMandiriJurusan3 = s.UjiMandiriJurusan3,
                        AsalKelas =s.AsalKelas,
                        PekerjaanAyah = s.PekerjaanAyah,
                        PekerjaanIbu = s.PekerjaanIbu,
                        Tipe = s.Tipe,
                        PendidikanTerakhir = s.PendidikanTerakhir,
                        Prefix = s.Prefix,
                    });
        }

        /// <summary>
        /// Username, password and role handling happen in the user table first, because the Siswa
        /// row needs the new user's ID. The mapper configuration is rebuilt on every call from
        /// MappingProfile.
        /// </summary>
        public int Create(SiswaDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            var mapper = config.CreateMapper();
            var datenow = DateTime.UtcNow;
            var entity = mapper.Map<Siswa>(value);
            entity.CreatedDate = datenow;

            var username = value.UserName;
            // With no username supplied, candidates come from GetNewUsername with a growing
            // counter: counter 0 is tried first, and if AnyUsername reports a match for that
            // member, counter 1 is tried, then 2, until a name with no match is found.
            if (string.IsNullOrEmpty(username))
            {
                //set new username
                username = userManager.GetNewUsername('S', value.MemberID, 0);
                var checkingDuplicateUsername = true;
                var loopCounter = 0;
                while (checkingDuplicateUsername)
                {
                    var totalUserWithSimilarUsername = userManager.AnyUsername(username, value.MemberID);
                    if (totalUserWithSimilarUsername > 0)
                    {
                        loopCounter = loopCounter + 1;
                        username = userManager.GetNewUsername('S', value.MemberID, loopCounter);
                        checkingDuplicateUsername = true;
                    }
                    else
                    {
                        checkingDuplicateUsername = false;
                        break;
                    }
                }
            }

            // A missing password becomes the MD5 of the PasswordDefault app setting. A supplied
            // one is passed to the user as given, whereas CreateFromRegister hashes a supplied
            // password itself.
            if (value.Password == null)
            {
                value.Password = Common.Encryptor.ToMD5(ConfigurationManager.AppSettings["PasswordDefault"]);
            }
            userManager.CheckDuplicate(value.UserName, value.MemberID);
            // The new user gets fixed role and status values, and a null MemberID or CreatedBy
            // becomes 0.
            var save = userManager.Create(new User
            {
                Username = username,
                MemberID = value.MemberID ?? 0,
                Password = value.Password,
                RoleID = 3,
                StatusID = 1,
                CreatedBy = value.CreatedBy ?? 0
            });

            if (save == 0)
                throw new ApiException("Failed Create New User ");
                
            // The user ID is looked up again by username and member. A failed lookup gives 0.
            // StatusID 1 is forced regardless of the DTO.
            entity.UserID = userManager.GetID(username, value.MemberID) ?? 0;
            entity.StatusID = 1;
            context.Siswas.Add(entity);
            return context.SaveChanges();
        }

        /// <summary>
        /// Maps and inserts the whole list in one SaveChanges. Unlike Create, it sets no
        /// CreatedDate, UserID or StatusID and makes no users, so those fields keep whatever the
        /// mapping produced.
        /// </summary>
        public int CreateMultiple(List<SiswaDTO> values)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            var mapper = config.CreateMapper();
            var entities = mapper.Map<List<Siswa>>(values);
            context.Siswas.AddRange(entities);
            return context.SaveChanges();
        }       

        /// <summary>
        /// Same mapping and CreatedDate stamping as Create, but no user record is made and UserID
        /// and StatusID come from the mapped DTO.
        /// </summary>
        public int CreateWithoutUser(SiswaDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            var mapper = config.CreateMapper();
            var datenow = DateTime.UtcNow;
            var siswa = mapper.Map<Siswa>(value);
            siswa.CreatedDate = datenow;

            context.Siswas.Add(siswa);
            return context.SaveChanges();
        }

        /// <summary>
        /// Self-registration path: the member is found by its code rather than its ID, and the new
        /// Siswa is placed into that member's first KelasSesi row found.
        /// </summary>
        public int CreateFromRegister(SiswaRegisterDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            var datenow = DateTime.UtcNow;
            var mapper = config.CreateMapper();
            var siswa = mapper.Map<Siswa>(value);
            // Both branches replace value.Password with an MD5 hash before the user is created.
            if (value.Password == null)
            {
                value.Password = Common.Encryptor.ToMD5(ConfigurationManager.AppSettings["PasswordDefault"]);
            }
            else
            {
                value.Password = Common.Encryptor.ToMD5(value.Password);
            }

            // An unknown member code stops the registration before any user is written.
            var member = context.Members.FirstOrDefault(x => x.Kode == value.MemberKode);
            if (member == null)
                throw new ApiException("Member not found !");

            // CheckDuplicate runs before Create so a taken username is handled by UserManager
            // before a second user with the same name is inserted.
            userManager.CheckDuplicate(value.Username, member.MemberID);
            var save = userManager.Create(new User
            {
                Username = value.Username,
                MemberID = member.MemberID,
                Password = value.Password,
                RoleID = 3,
                StatusID = 1,
                CreatedDate = datenow,
                CreatedBy = 1
            });

            if (save == 0)
                throw new ApiException("Failed Create New User ");

            // The first KelasSesi found for the member supplies the default branch, class session,
            // program, academic year and teacher for the registrant.
            var cleassDefault = context.KelasSesis.FirstOrDefault(x => x.MemberID == member.MemberID);
            siswa.CabangID = cleassDefault.CabangID;
            siswa.KelasSesiID = cleassDefault.KelasSesiID;
            siswa.ProgramID = cleassDefault.ProgramID;
            siswa.TahunAjaranID = cleassDefault.TahunAjaranID;
            siswa.PengajarID = cleassDefault.PengajarID;
            siswa.TanggalDaftar = datenow;
            // The Siswa is linked to the user just created by looking it up by username and
            // member; a failed lookup gives 0.
            siswa.UserID = userManager.GetID(value.Username, member.MemberID) ?? 0;
            siswa.StatusID = 1;
            siswa.MemberID = member.MemberID;
            siswa.CreatedDate = datenow;
            // Both the user and the Siswa record CreatedBy as 1 here, since no logged-in creator
            // exists on this path.
            siswa.CreatedBy = 1;

            context.Siswas.Add(siswa);
            return context.SaveChanges();
        }
        
        /// <summary>
        /// Removes and saves the Siswa row first, then asks UserManager to delete the linked user.
        /// The removed entity object still holds UserID in memory, which is why that value can be
        /// read after the save.
        /// </summary>
        public int Delete(long id) 
        {
            var Siswa = context.Siswas.Find(id);
            if (Siswa == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            context.Siswas.Remove(Siswa);
            var result = Save();
            userManager.TryDelete(Siswa.UserID);
            return result;
        }

        public int Update(SiswaDTO value)
        {
            // Find looks in the tracked entities before querying, and the returned entity is
            // tracked, so the mapping below becomes an UPDATE on SaveChanges.
            var Siswa = context.Siswas.Find(value.SiswaID);
            if (Siswa == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.SiswaID));

            //save user_name in table Users
            var userName = userManager.GetByUserID(Siswa.UserID);
            // The user row is touched only when the stored username differs from the DTO's. The
            // new name is checked for duplicates within the member before it is written.
            if (userName != null && userName.Username != value.UserName)
            {
                userManager.CheckDuplicate(value.UserName, value.MemberID);

                userName.Username = value.UserName;
                userName.UpdatedBy = value.UpdatedBy;
                userName.UpdatedDate = DateTime.UtcNow;
                userManager.Update(userName);
            }

            // UserID and CreatedBy are copied from the stored row into the DTO so the mapping
            // cannot change the user link or the creator.
            value.UserID = Siswa.UserID;
            value.CreatedBy = Siswa.CreatedBy;
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            var mapper = config.CreateMapper();
            mapper.Map(value, Siswa);
            // Set after the mapping so the stamp wins over any UpdatedDate carried by the DTO.
            Siswa.UpdatedDate = DateTime.UtcNow;
            return context.SaveChanges();
        }

        public SiswaDTO GetById(int id, int memberID)
        {
            // Returns null when the Siswa does not exist or belongs to another member. Otherwise
            // the university and major names are added, and AsalKelasNama is set only when
            // AsalKelas is above 0.
            var data = AllDto(memberID).Where(c => c.SiswaID == id).FirstOrDefault();
            if (data != null)
            {
               data= SetPassingName(data);
               
                if (data.AsalKelas != null && data.AsalKelas > 0)
                {
                    var kelas = context.Kelas.Where(x => x.KelasID == data.AsalKelas).FirstOrDefault();
                    data.AsalKelasNama = kelas.Nama;
                }
                

            }
            return data;
        }

        public int GetKelasId(int siswaId, int memberID) 
        {
            // The ?. chain gives null when no Siswa matches the ID and member, and that null
            // becomes an ApiException rather than a returned 0.
            var kelasId = context.Siswas.Include(x => x.KelasSesi).Where(s => s.SiswaID == siswaId && s.MemberID == memberID).FirstOrDefault()?.KelasSesi.KelasID;
            if(!kelasId.HasValue) 
            {
                throw new ApiException(string.Format("Data kelas tidak ditemukan "));
            }
            return kelasId.Value;
        }

        public KelasSesiDTO GetKelasSesiBySiswa(int siswaId, int memberID)
        {
            // Returns null when no Siswa matches, instead of throwing as GetKelasId does.
            return context.Siswas.Include(x => x.KelasSesi).Where(s => s.SiswaID == siswaId && s.MemberID == memberID).Select(s => new KelasSesiDTO { KelasSesiID = s.KelasSesiID, KelasID=s.KelasSesi.KelasID }).FirstOrDefault();
        }

        public SiswaDTO GetFullById(long id,int memberID)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            var mapper = config.CreateMapper();
            var data = AllDto(memberID).Where(c => c.SiswaID == id).FirstOrDefault();
            if (data != null)
            {
                data = SetPassingName(data);
                // Up to 10 class schedules of the student's KelasSesi, earliest Tanggal first.
                // Exam schedules below follow the same rule, while discussions are matched by
                // SiswaID and ordered by TanggalMulai.
                var dataJadwalKelas = context.JadwalKelas.Where(x => x.KelasSesiID == data.KelasSesiID).OrderBy(x => x.Tanggal).Take(10).ToList();
                if (dataJadwalKelas != null)
                {
                    data.DataJadwalKelas = mapper.Map<List<JadwalKelasDTO>>(dataJadwalKelas);
                }
                var dataJadwalUjian = context.JadwalUjians.Where(x => x.KelasSesiID == data.KelasSesiID).OrderBy(x => x.Tanggal).Take(10).ToList();
                if (dataJadwalUjian != null)
                {
                    data.DataJadwalUjian = mapper.Map<List<JadwalUjianDTO>>(dataJadwalUjian);
                }
                var dataJadwalDiskusi = context.JadwalDiskusis.Where(x => x.SiswaID == data.SiswaID).OrderBy(x => x.TanggalMulai).Take(10).ToList();
                if (dataJadwalDiskusi != null)
                {
                    data.DataJadwalDiskusi = mapper.Map<List<JadwalDiskusiDTO>>(dataJadwalDiskusi);
                }
                // Today's attendance is always reported as 0 here.
                data.AbsensiHariIni = 0;
            }
            return data;
        }

        public List<SiswaDTO> GetByIds(List<int> ids, int memberID)
        {
            // Contains on the list becomes an IN filter in SQL; an empty list returns an empty
            // result.
            var data = AllDto(memberID).Where(c => ids.Contains(c.SiswaID)).ToList();
            return data;
        }

        public SiswaDTO GetByUsername(string username, int memberID)
        {            
            // Usernames are matched within the member, then the Siswa is found through its UserID.
            // Null results when either the user or the Siswa is missing.
            var user = context.Users.Where(x => x.MemberID == memberID && x.Username == username).FirstOrDefault();
            if (user != null)
            {
                var userId = user.UserID;
                var siswa = AllDto(memberID).Where(c => c.UserID == userId).FirstOrDefault();
                return siswa;
            }
            return null;
        }

        public List<SiswaDTO> GetByKelasSesiId(long id, int memberID)
        {            
            // Only Siswa with StatusID 1 in the given class session are returned.
            var data = AllDto(memberID).Where(c => c.KelasSesiID == id && c.StatusID==1).ToList();
            return data;
        }

        public int GetID(int? userID, int memberID)
        {
            return context.Siswas.FirstOrDefault(x => x.UserID == userID && x.MemberID == memberID).SiswaID;
        }

        /// <summary>
        /// Paging query for list screens. totalRecords counts all of the member's Siswa before the
        /// filter, and totalRecordsFiltered counts them after it. Example: 120 rows for the member,
        /// a filter leaving 30, skip 20 and pageSize 10 return rows 21 to 30, with totals 120 and
        /// 30.
        /// </summary>
        public List<SiswaPageDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<SiswaPageDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            var query = context.Siswas.Include(x => x.Cabang).Include(x => x.TahunAjaran).Include(x => x.KelasSesi).Include(x => x.User)
                .Where(s => s.MemberID == memberID)
                    .Select(s => new SiswaPageDTO
                    {
                        UserID = s.UserID,
                        SiswaID = s.SiswaID,
                        CabangID = s.CabangID,
                        KelasSesiID = s.KelasSesiID,
                        PengajarID = s.PengajarID,
                        TahunAjaranID = s.TahunAjaranID,
                        ProgramID = s.ProgramID,
                        StatusID = s.StatusID,
                        UserName = s.User.Username,
                        Nama = s.Nama,
                        Alamat = s.Alamat,
                        Kelamin = s.Kelamin,
                        Kota = s.Kota,
                        NIS = s.NIS,
                        Telepon = s.Telepon,
                        TempatLahir = s.TempatLahir,
                        TanggalDaftar = s.TanggalDaftar,
                        TanggalLahir = s.TanggalLahir,
                        NamaCabang = s.Cabang.Nama,
                        NamaTahunAjaran = s.TahunAjaran.Tahun,
                        CreatedBy = s.CreatedBy,
                        CreatedDate = s.CreatedDate,
                        UpdatedBy = s.UpdatedBy,
                        UpdatedDate = s.UpdatedDate,
                        NamaKelasSesi = s.KelasSesi.Nama,
                        UrlFoto = s.UrlFoto,
                        Email = s.Email,                        
                    });

            totalRecords =  query.Count();

            if (where != null)
            {
                query = query.Where(where);
            }

            totalRecordsFiltered = query.Count();

            // The order string is parsed by System.Linq.Dynamic against SiswaPageDTO property
            // names, for example "Nama desc". Without one, the newest CreatedDate comes first. An
            // ordering is applied in both branches because Entity Framework requires an ordered
            // query before Skip.
            if (!string.IsNullOrWhiteSpace(order))
            {
                query = query.OrderBy(order);
            }
            else
            {
                query = query.OrderByDescending(c => c.CreatedDate);
            }
            
            return query.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Lighter version of GetByKeyword: only the fields assigned in this projection carry data,
        /// so filters and order strings should use those. With no order string, the highest UserID
        /// comes first.
        /// </summary>
        public List<SiswaPageDTO> GetSimpleByKeyword(System.Linq.Expressions.Expression<Func<SiswaPageDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            var query = context.Siswas.Where(s => s.MemberID == memberID).Select(s => new SiswaPageDTO
            {
                UserID = s.UserID,
                SiswaID = s.SiswaID,                
                UserName = s.User.Username,
                Nama = s.Nama,                
                Telepon = s.Telepon,                
                Email = s.Email,
            });
            
            totalRecords = query.Count();

            if (where != null)
            {
                query = query.Where(where);
            }

            totalRecordsFiltered = query.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                query = query.OrderBy(order);
            }
            else
            {
                query = query.OrderByDescending(c => c.UserID);
            }

            return query.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Fills the display names for the seven university choices and nine major choices. A
        /// choice with no matching row keeps a null name through the ?. operator.
        /// </summary>
        private SiswaDTO SetPassingName(SiswaDTO data)
        {
            if (data == null)
                return null;

            var passingIds = new List<int?>()
                    {
                        data.Smptn1,
                        data.Smptn2,
                        data.Smptn3,
                        data.Sbmptn1,
                        data.Sbmptn2,
                        data.Sbmptn3,
                        data.UjiMandiri
                    };
            // passingDb stays a query, not a loaded list, so each FirstOrDefault below sends its
            // own database query with both the Contains filter and its single-ID test.
            var passingDb = context.Passings.Where(x => passingIds.Contains(x.PassingID));
            data.Smptn1Name = passingDb.FirstOrDefault(x => x.PassingID == data.Smptn1)?.NamaUniversitas;
            data.Smptn2Name = passingDb.FirstOrDefault(x => x.PassingID == data.Smptn2)?.NamaUniversitas;
            data.Smptn3Name = passingDb.FirstOrDefault(x => x.PassingID == data.Smptn3)?.NamaUniversitas;
            data.Sbmptn1Name = passingDb.FirstOrDefault(x => x.PassingID == data.Sbmptn1)?.NamaUniversitas;
            data.Sbmptn2Name = passingDb.FirstOrDefault(x => x.PassingID == data.Sbmptn2)?.NamaUniversitas;
            data.Sbmptn3Name = passingDb.FirstOrDefault(x => x.PassingID == data.Sbmptn3)?.NamaUniversitas;
            data.UjiMandiriName = passingDb.FirstOrDefault(x => x.PassingID == data.UjiMandiri)?.NamaUniversitas;


            var passingDetailIds = new List<int?>()
                    {
                        data.SmptnJurusan1,
                        data.SmptnJurusan2,
                        data.SmptnJurusan3,
                        data.SbmptnJurusan1,
                        data.SbmptnJurusan2,
                        data.SbmptnJurusan3,
                        data.UjiMandiriJurusan1,
                        data.UjiMandiriJurusan2,
                        data.UjiMandiriJurusan3
                    };
            // Same pattern as the university names, against PassingDetails, reading Jurusan.
            var passingDetailDb = context.PassingDetails.Where(x => passingDetailIds.Contains(x.PassingDetailID));

            data.SmptnJurusan1Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SmptnJurusan1)?.Jurusan;
            data.SmptnJurusan2Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SmptnJurusan2)?.Jurusan;
            data.SmptnJurusan3Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SmptnJurusan3)?.Jurusan;
            data.SbmptnJurusan1Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SbmptnJurusan1)?.Jurusan;
            data.SbmptnJurusan2Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SbmptnJurusan2)?.Jurusan;
            data.SbmptnJurusan3Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.SbmptnJurusan3)?.Jurusan;
            data.UjiMandiriJurusan1Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.UjiMandiriJurusan1)?.Jurusan;
            data.UjiMandiriJurusan2Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.UjiMandiriJurusan2)?.Jurusan;
            data.UjiMandiriJurusan3Name = passingDetailDb.FirstOrDefault(x => x.PassingDetailID == data.UjiMandiriJurusan3)?.Jurusan;
            return data;

        }

        public int? GetTipeSiswa(int siswaId, int memberID)
        {
            // Projects only Tipe. FirstOrDefault yields the default of Tipe when no Siswa matches
            // the ID and member.
            var siswaTipe = context.Siswas
                .Where(q => q.SiswaID == siswaId && q.MemberID == memberID)
                .Select(q => q.Tipe)
                .FirstOrDefault();

            return siswaTipe;
        }
        
        public string GetUrlFotoSiswa(int siswaId)
        {
            // Looks up by SiswaID alone, without a member filter, and returns null when no Siswa
            // matches.
            var fotoUrl = context.Siswas
                .FirstOrDefault(q => q.SiswaID == siswaId)
                ?.UrlFoto;

            return fotoUrl;
        }

        public int GetTotalSiswaByMember(int memberID)
        {
            return context.Siswas.Count(q => q.MemberID == memberID);
        }

        public int GetTotalSiswaByCodeLike(string keyword)
        {
            // Counts Siswa whose member's Kode contains the keyword; Contains becomes a SQL LIKE
            // match on the joined Members table.
            return (from siswa in context.Siswas
                            join member in context.Members on siswa.MemberID equals member.MemberID
                            select new { member })
                    .Count(x => x.member.Kode.Contains(keyword));
        }

        /// <summary>
        /// Commits everything tracked on the shared context, including changes made by earlier
        /// calls on this manager, and returns the number of entries written.
        /// </summary>
        public int Save() 
        {
            return context.SaveChanges();
        }

        public async Task<int> SaveAsync()
        {
            return await context.SaveChangesAsync();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
