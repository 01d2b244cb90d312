/*
 * Manages user accounts and their related Siswa and Pengajar rows through one Entity Framework
 * context, covering creation, update, deletion with a status fallback, password changes and
 * resets, reset-code requests and checks, username generation, profile-completeness checks and
 * passing choices. Every method works on the same context, so changes a method leaves tracked but
 * unsaved are written by the next SaveChanges, Save or SaveAsync call on this instance. Delete
 * only marks a row and relies on a later save. Reset requests build a UserResetPass row from the
 * DTO through an AutoMapper mapper made from MappingProfile on each call, and CheckTokenReset and
 * RemoveUserReset later find that row by token.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System.Configuration;

namespace TELVILIO.Manager
{
    public class UserManager
    {
        /// <summary>
        /// Shared by every method and never replaced after construction; pending changes from one
        /// call stay tracked until some later save on this instance.
        /// </summary>
        private readonly TELVILIOEntities context;
        /// <summary>
        /// Used by ResetPassword only when the member has no Pengaturan row or that row's
        /// DefaultPassword is null.
        /// </summary>
        private readonly string defaultPass = "123456";

        /// <summary>
        /// Each instance creates its own context, so tracked entities and unsaved changes are not
        /// shared between UserManager objects.
        /// </summary>
        public UserManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Stamps CreatedDate in UTC, adds the entity and saves at once; the return value is the
        /// count of rows SaveChanges wrote.
        /// </summary>
        public int Create(User value)
        {
            value.CreatedDate = DateTime.UtcNow;

            context.Users.Add(value);
            return context.SaveChanges();

        }
        /// <summary>
        /// Builds a fresh mapper from MappingProfile on every call, maps the DTO to a new User,
        /// then sets CreatedDate after mapping so the UTC stamp wins over any mapped value.
        /// </summary>
        public int CreateFromDTO(UserDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var entity = mapper.Map<User>(value);
            entity.CreatedDate = DateTime.UtcNow;

            context.Users.Add(entity);
            return context.SaveChanges();

        }


        /// <summary>
        /// All mapped users go in through one AddRange and one SaveChanges, so the result is the
        /// total rows written; CreatedDate is left as the mapping produced it.
        /// </summary>
        public int CreateMultiple(List<UserDTO> values)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var entities = mapper.Map<List<User>>(values);

            context.Users.AddRange(entities);
            return context.SaveChanges();
        }

        /// <summary>
        /// Throws ApiException when the id is unknown, otherwise only marks the user Deleted in the
        /// context; nothing reaches the database until Save or SaveAsync runs, as TryDelete does.
        /// </summary>
        public void Delete(long id)
        {
            User user = context.Users.Find(id);
            if (user == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", id));
            }
            context.Users.Remove(user);
        }

        /// <summary>
        /// Attempts a real delete and, on any exception from Delete or Save, falls back to setting
        /// StatusID to 3 on the same user. An unknown id makes Delete throw, the fallback Find
        /// returns null and the method returns 0.
        /// </summary>
        public int TryDelete(long id)
        {
            int val_return = 0;
            try
            {
                Delete(id);
                val_return = Save();
            }
            catch (Exception)
            {
                // After a failed save the user is still tracked as Deleted; without reverting it
                // to Unchanged the fallback Save would retry the delete and fail again.
                var entry = context.ChangeTracker.Entries<User>().FirstOrDefault(e => e.State == EntityState.Deleted && e.Entity.UserID == id);
                if (entry != null)
                {
                    entry.State = EntityState.Unchanged;
                }
                // Find returns the already tracked instance whose state was just reverted, so only
                // the StatusID change is sent.
                User user = context.Users.Find(id);
                if (user != null)
                {
                    user.StatusID = 3;
                    val_return = Save();
                }

            }
            return val_return;
        }

        /// <summary>
        /// Copies Username, Password, RoleID and UpdatedBy from the DTO; the password is stored
        /// exactly as supplied, with no Encryptor call in this method.
        /// </summary>
        public int Update(UserDTO value)
        {
            User user = context.Users.Find(value.UserID);
            if (user == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", value.UserID));
            }

            user.Username = value.Username;
            user.Password = value.Password;
            user.RoleID = value.RoleID;
            user.UpdatedBy = value.UpdatedBy;
            user.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }
        /// <summary>
        /// Finds the user by username within the member rather than by id, and the error text puts
        /// the username in the id slot; PasswordBaru is written as supplied.
        /// </summary>
        public int ChangePassword(ChangePasswordDTO value)
        {
            User user = context.Users.FirstOrDefault(x => x.Username == value.UserName && x.MemberID == value.MemberID);

            if (user == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", value.UserName));
            }
            user.Password = value.PasswordBaru;
            user.UpdatedBy = value.UpdatedBy;
            user.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// The User row is only loaded to prove it exists and is not changed. RoleCode "P" updates
        /// the Pengajar name, "S" maps the ProfileDTO onto the Siswa row, and "C" or any other code
        /// changes nothing, so SaveChanges then returns 0.
        /// </summary>
        public int ChangeProfile(ProfileDTO value)
        {
            var timeUTC = DateTime.UtcNow;
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();
            User user = context.Users.Find(value.UserID);

            if (user == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", value.UserID));
            }


            // RoleCode "C" skips both branches, so only the existence check on the user applies.
            if (value.RoleCode != "C")
            {
                if (value.RoleCode == "P")
                {
                    Pengajar pengajar = context.Pengajars.FirstOrDefault(q => q.UserID == value.UserID);
                    if (pengajar == null)
                        throw new ApiException(String.Format("Data pengajar with userid:{0} does not exists", value.UserID));

                    pengajar.Nama = value.Nama;
                    pengajar.UpdatedBy = value.UpdatedBy;
                    pengajar.UpdatedDate = timeUTC;
                }
                else if (value.RoleCode == "S")
                {
                    Siswa siswa = context.Siswas.FirstOrDefault(q => q.UserID == value.UserID);

                    if (siswa == null)
                        throw new ApiException(String.Format("Data siswa with userid:{0} does not exists", value.UserID));

                    // Mapping onto the existing tracked Siswa updates it in place so change
                    // tracking picks the edits up; the audit fields are set afterwards so the
                    // mapping cannot overwrite them.
                    mapper.Map(value, siswa);
                    siswa.UpdatedBy = value.UpdatedBy;
                    siswa.UpdatedDate = timeUTC;
                }

            }

            return context.SaveChanges();
        }


        /// <summary>
        /// Resolves the member by code and the user by username within it, copies name, email and
        /// phone from the Siswa row for RoleID 3 or the Pengajar row for RoleID 2, then stores a
        /// reset row with a GUID token valid for one day. It has no await, so it runs
        /// synchronously, and returns the filled DTO or null when the save wrote no rows.
        /// </summary>
        public async Task<UserResetPassDTO> RequestResetPassword(UserResetPassDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var existMember = context.Members.FirstOrDefault(x => x.Kode == value.MemberCode);

            if (existMember == null)
            {
                throw new ApiException(String.Format("Data {0} tidak ditemukan (788)", value.Username));
            }

            var existing = context.Users.FirstOrDefault(x => x.Username == value.Username && x.MemberID == existMember.MemberID);

            if (existing == null)
            {
                throw new ApiException(String.Format("Data {0} tidak ditemukan", value.Username));
            }

            // For any RoleID other than 3 or 2, Nama, Email and NomorHP keep the values the caller
            // sent.
            if (existing.RoleID == 3)
            {
                var data = context.Siswas.FirstOrDefault(x => x.UserID == existing.UserID);
                value.Nama = data?.Nama;
                value.Email = data?.Email;
                value.NomorHP = data?.Telepon;
            }
            else if (existing.RoleID == 2)
            {
                var data = context.Pengajars.FirstOrDefault(x => x.UserID == existing.UserID);
                value.Nama = data?.Nama;
                value.Email = data?.Email;
                value.NomorHP = data?.Telepon;
            }
            // A missing contact row also ends here, because the null-conditional reads above leave
            // Email null.
            if (value.Email == null)
            {
                throw new ApiException(String.Format("Email tidak ditemukan", value.Username));
            }

            var time = DateTime.UtcNow;
            value.MemberID = existMember.MemberID;
            value.MemberCode = existMember.Kode;
            value.CreatedDate = time;
            value.UpdatedDate = time;
            // Token and dates are set before mapping so the stored row and the returned DTO carry
            // the same values; a request at 10:00 UTC expires at 10:00 UTC the next day.
            value.Token = Guid.NewGuid().ToString();
            value.StatusID = 1;
            value.ExpiredDate = time.AddDays(1);

            var entity = mapper.Map<UserResetPass>(value);
            context.UserResetPasses.Add(entity);

            if (Save() > 0)
            {
                // Runs after mapping and saving, so only the returned DTO changes while the stored
                // row keeps the original number; "0812" becomes "812", dropping only the first
                // character.
                if (value.NomorHP != null && value.NomorHP.Length >= 2 && value.NomorHP.Substring(0, 2) == "08")
                {
                    value.NomorHP = value.NomorHP.Substring(1, value.NomorHP.Length - 1);
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Limits requests per username and member: while an earlier reset row has not expired it
        /// returns IsValid false with the time left; otherwise it removes that row, stores a new
        /// six-character code valid for five minutes, and returns the message text and delivery
        /// target without sending anything.
        /// </summary>
        public async Task<UserResetPassResponseDTO> RequestResetPassword2(UserResetPassDTO value)
        {
            var utc = DateTime.UtcNow;
            var ret = new UserResetPassResponseDTO();
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var existMember = context.Members.FirstOrDefault(x => x.Kode == value.MemberCode);

            if (existMember == null)
            {
                throw new ApiException(String.Format("Data {0} tidak ditemukan (788)", value.Username));
            }

            var existing = context.UserResetPasses.FirstOrDefault(x => x.Username == value.Username && x.MemberID == existMember.MemberID);
            if (existing != null)
            {
                if (utc < existing.ExpiredDate)
                {
                    ret.IsValid = false;
                    // Both values are fractional totals of the same span: with ExpiredDate
                    // 10:05:00 and now 10:02:30, SisaDetik is 150 and SisaMenit is 2.5.
                    ret.SisaDetik = (existing.ExpiredDate - utc).TotalSeconds;
                    ret.SisaMenit = (existing.ExpiredDate - utc).TotalMinutes;
                    return ret;
                }
                // The expired row is removed and committed through SaveAsync before the new row is
                // added, so the two steps use separate saves.
                await RemoveUserReset(existing.Token);
            }

            var user = context.Users.FirstOrDefault(x => x.Username == value.Username && x.MemberID == existMember.MemberID);

            if (user == null)
            {
                throw new ApiException(String.Format("Data {0} tidak ditemukan", value.Username));
            }

            if (user.RoleID == 3)
            {
                var data = context.Siswas.FirstOrDefault(x => x.UserID == user.UserID);
                value.Nama = data?.Nama;
                value.Email = data?.Email;
                value.NomorHP = data?.Telepon;
            }
            else if (user.RoleID == 2)
            {
                var data = context.Pengajars.FirstOrDefault(x => x.UserID == user.UserID);
                value.Nama = data?.Nama;
                value.Email = data?.Email;
                value.NomorHP = data?.Telepon;
            }
            if (value.Email == null)
            {
                throw new ApiException(String.Format("Email tidak ditemukan", value.Username));
            }
            

            value.MemberID = existMember.MemberID;
            value.MemberCode = existMember.Kode;
            value.CreatedDate = utc;
            value.UpdatedDate = utc;
            // The code comes from OtherExtension.RandomString; the five-minute expiry set below is
            // the window the check above enforces on the next request.
            value.Token = OtherExtension.RandomString(6);
            value.StatusID = 1;
            value.ExpiredDate = utc.AddMinutes(5);

            var entity = mapper.Map<UserResetPass>(value);
            context.UserResetPasses.Add(entity);

            // The result of Save is not checked here, unlike RequestResetPassword, so the response
            // is built whatever number of rows was written.
            Save();


            // A null UseWhatsapp counts as false and takes the email branch. The WhatsApp branch
            // returns the phone number, left unchanged here, and the member's WaBlasToken; the
            // email branch returns the address and its MaskEmail form.
            if (value.UseWhatsapp.GetValueOrDefault() == true)
            {
                var desc = $"Halo {value.Nama}, ini adalah verifikasi akun anda. <br> <br>" +
                $"berikut kode lupa password kamu {value.Token}";
                ret.NomorHP = value.NomorHP;
                ret.WaBlasToken = existMember.WaBlasToken;
                ret.Message = desc;
                ret.IsValid = true;
                return ret;
            }
            else
            {
                var desc = $"Halo {value.Nama}, ini adalah email verifikasi akun anda, mohon klik \"Email Ini Bukan Spam\" bila terdapat pertanyaan diatas. <br> <br>" +
                $"berikut kode lupa password kamu {value.Token}";
                ret.Message = desc;
                ret.Email = value.Email;
                ret.EmailEncrypt = OtherExtension.MaskEmail(ret.Email);
                ret.IsValid = true;
                return ret;

            }


        }


        /// <summary>
        /// Looks the token up within the member given by code, with the same message for an unknown
        /// member and an unknown token. With withValidate false the row is returned even if expired
        /// or already at StatusID 3.
        /// </summary>
        public UserResetPassDTO CheckTokenReset(string token, string memberKode, bool withValidate = true)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var member = context.Members.FirstOrDefault(x => x.Kode == memberKode);

            if (member == null)
            {
                throw new ApiException(String.Format("Kode tidak ditemukan"));
            }

            var existing = context.UserResetPasses.FirstOrDefault(x => x.Token == token && x.MemberID == member.MemberID);
            if (existing == null)
            {
                throw new ApiException(String.Format("Kode tidak ditemukan"));
            }

            if (withValidate)
            {
                // StatusID 3 marks a code already found expired, so later checks fail here without
                // comparing dates.
                if (existing.StatusID == 3)
                {
                    throw new ApiException(String.Format("Kode sudah kadaluwarsa"));
                }

                // The expired row is set to StatusID 3 and saved before throwing so later calls
                // stop at the status check; this Save also writes any other changes pending in the
                // shared context.
                if (existing.ExpiredDate < DateTime.UtcNow)
                {
                    existing.StatusID = 3;
                    Save();
                    throw new ApiException(String.Format("Kode sudah kadaluwarsa"));
                }
            }

            return mapper.Map<UserResetPassDTO>(existing);
        }

        /// <summary>
        /// Returns null rather than throwing when no user has this id, and the DTO from ToUserDto
        /// includes the stored Password.
        /// </summary>
        public UserDTO GetByUserID(int? UserID)
        {
            var user = context.Users.Find(UserID);
            if (user == null)
            {
                return null;
            }
            return ToUserDto(user);
        }

        /// <summary>
        /// The id list becomes a Contains filter combined with the member check, so ids of other
        /// members are dropped; the result is an empty list, never null, when nothing matches.
        /// </summary>
        public List<UserDTO> GetByListUser(List<int?> ids, int memberID)
        {
            var ls = new List<UserDTO>();
            var list = context.Users.Where(x => ids.Contains(x.UserID) && x.MemberID == memberID).ToList();
            if (list.Any())
            {
                foreach (var x in list)
                {
                    ls.Add(ToUserDto(x));
                }
            }
            return ls;
        }

        public UserDTO GetByUsername(string username, int? memberID)
        {
            var user = context.Users.FirstOrDefault(x => x.Username == username && x.MemberID == memberID);
            if (user == null)
            {
                return null;
            }
            return ToUserDto(user);
        }

        /// <summary>
        /// Builds the next username for a role within a member from the latest existing one: its
        /// last five characters (two for 'C') are parsed as a number, numberExtension plus 1 is
        /// added, and the result is zero-padded after the prefix from AppSettings. With last
        /// username ending "00042" and numberExtension 0 the result ends "00043"; with
        /// numberExtension 2 it ends "00045".
        /// </summary>
        public string GetNewUsername(char type, int? memberID, int numberExtension = 0)
        {
            var prefix = "";
            var userTrim = "";

            if (type == 'P') //pengajar
            {
                prefix = ConfigurationManager.AppSettings["PrefixUsernamePengajar"];

                var role = context.Roles.FirstOrDefault(x => x.Name == "Pengajar");

                // Ordering by Username is string ordering, which gives the highest number only
                // while the candidates share one prefix and digit width.
                var existUser = context.Users.Where(x => x.RoleID == role.RoleID && x.MemberID == memberID).OrderByDescending(x => x.Username).FirstOrDefault();

                if (existUser != null)
                {
                    var id = existUser.UserID;
                    var username = existUser.Username;
                    // Convert.ToInt64 throws FormatException when the last five characters are not
                    // digits, and Substring throws when the username is shorter than five
                    // characters.
                    userTrim = prefix + string.Format("{0:00000}", (numberExtension + 1) + Convert.ToInt64(username.Substring(username.Length - 5)));
                }
                else
                {
                    // With no users of this role in the member the result always ends in 00001,
                    // whatever numberExtension is.
                    userTrim = prefix + string.Format("{0:00000}", 1);
                }

            }
            else if (type == 'S') //siswa
            {
                prefix = ConfigurationManager.AppSettings["PrefixUsernameSiswa"];
                var role = context.Roles.FirstOrDefault(x => x.Name == "Siswa");

                var existUser = context.Users.Where(x => x.RoleID == role.RoleID && x.MemberID == memberID).OrderByDescending(x => x.Username).FirstOrDefault();

                if (existUser != null)
                {
                    var id = (existUser.UserID);
                    var username = existUser.Username;
                    userTrim = prefix + string.Format("{0:00000}", (numberExtension + 1) + Convert.ToInt64(username.Substring(username.Length - 5)));
                }
                else
                {
                    userTrim = prefix + string.Format("{0:00000}", 1);
                }

            }
            else if (type == 'C') //cabang
            {
                prefix = ConfigurationManager.AppSettings["PrefixUsernameCabang"];
                var role = context.Roles.FirstOrDefault(x => x.Name == "Cabang");

                // Unlike the 'P' and 'S' branches, the latest user here is picked by highest
                // UserID, not by username.
                var existUser = context.Users.Where(x => x.RoleID == role.RoleID && x.MemberID == memberID).OrderByDescending(x => x.UserID).FirstOrDefault();

                if (existUser != null)
                {
                    var id = Convert.ToInt64(existUser.UserID);
                    var username = existUser.Username;
                    // Uses only the last two characters: a latest username ending "07" with
                    // numberExtension 0 gives "08" after the prefix.
                    userTrim = prefix + string.Format("{0:00}", (numberExtension + 1) + Convert.ToInt64(username.Substring(username.Length - 2)));
                }
                else
                {
                    userTrim = prefix + string.Format("{0:00}", 1);
                }
            }
            else
            {
                // Only 'P', 'S' and 'C' are accepted.
                throw new ApiException("Wrong Prefix Number ");
            }

            return userTrim;
        }

        /// <summary>
        /// Returns null when no user with this username exists in the member.
        /// </summary>
        public int? GetID(string username, int? memberID)
        {
            var res = context.Users.FirstOrDefault(x => x.Username == username && x.MemberID == memberID);
            return res?.UserID;
        }

        /// <summary>
        /// Returns a count rather than a bool; CheckDuplicate treats any count above zero as taken.
        /// </summary>
        public int AnyUsername(string username, int? memberID)
        {
            return context.Users.Where(x => x.Username == username && x.MemberID == memberID).Count();
        }

        public void CheckDuplicate(string UserName, int? memberID)
        {
            if (AnyUsername(UserName, memberID) > 0)
            {
                throw new ApiException("Username already exist.");
            }
        }

        /// <summary>
        /// True only when the user exists, has the Siswa role, and the Siswa row has Telepon,
        /// AsalSekolah and Nama set and an AsalKelas that is neither null nor 0; every other case
        /// returns false.
        /// </summary>
        public CheckCompletedProfileDTO CheckCompletedProfile(int? userID)
        {
            bool res = false;

            var user = GetByUserID(userID);
            if (user != null)
            {
                if (user.RoleID == (int)Enum.RoleEnum.Siswa)
                {
                    var entity = context.Siswas.FirstOrDefault(x => x.UserID == userID);
                    if (entity != null && entity.Telepon != null && entity.AsalSekolah != null && entity.Nama != null
                        && entity.AsalKelas != null && entity.AsalKelas != 0)
                    {
                        res = true;
                    }
                }
            }

            return new CheckCompletedProfileDTO
            {
                Result = res
            };
        }

        /// <summary>
        /// Uses the same rules as CheckCompletedProfile and also requires Smptn1 and SmptnJurusan1,
        /// the first choices that ChangePassing stores.
        /// </summary>
        public CheckCompletedProfileDTO CheckCompletedProfile2(int? userID)
        {
            bool res = false;

            var user = GetByUserID(userID);
            if (user != null)
            {
                if (user.RoleID == (int)Enum.RoleEnum.Siswa)
                {
                    var entity = context.Siswas.FirstOrDefault(x => x.UserID == userID);
                    if (entity.Telepon != null && entity.AsalSekolah != null && entity.Nama != null
                        && entity.AsalKelas != null && entity.AsalKelas != 0
                        && entity.Smptn1 != null && entity.SmptnJurusan1 != null
                        )
                    {
                        res = true;
                    }
                }
            }

            return new CheckCompletedProfileDTO
            {
                Result = res
            };
        }

        /// <summary>
        /// Overwrites all eight choice fields with the request values, nulls included, so omitted
        /// choices are cleared; UpdatedBy is set to the student's own UserID.
        /// </summary>
        public int ChangePassing(UserPassingDTO req)
        {
            var timeUTC = DateTime.UtcNow;
            var entity = context.Siswas.FirstOrDefault(q => q.UserID == req.UserID);

            if (entity == null)
                throw new ApiException(String.Format("Data siswa with userid:{0} does not exists", req.UserID));

            entity.Smptn1 = req.Smptn1;
            entity.SmptnJurusan1 = req.SmptnJurusan1;
            entity.Smptn2 = req.Smptn2;
            entity.SmptnJurusan2 = req.SmptnJurusan2;
            entity.Smptn3 = req.Smptn3;
            entity.SmptnJurusan3 = req.SmptnJurusan3;
            entity.Sbmptn1 = req.Sbmptn1;
            entity.SbmptnJurusan1 = req.SbmptnJurusan1;

            entity.UpdatedBy = req.UserID;
            entity.UpdatedDate = timeUTC;

            return context.SaveChanges();
        }

        /// <summary>
        /// Each choice id that is set is resolved by a separate query, Smptn ids through Passings
        /// and Jurusan ids through PassingDetails. An unset id gives an empty string, and a set id
        /// with no matching row gives null.
        /// </summary>
        public async Task<UserPassingDTO> GetPassing(int userID)
        {
            var existing = context.Siswas.FirstOrDefault(q => q.UserID == userID);
            if (existing == null)
                throw new ApiException(String.Format("Data siswa with userid:{0} does not exists", userID));

            var dto = new UserPassingDTO();

            dto.Smptn1 = existing.Smptn1;
            dto.Smptn1Name = existing.Smptn1 == null ? String.Empty : context.Passings.FirstOrDefault(x => x.PassingID == existing.Smptn1)?.NamaUniversitas;

            dto.Smptn2 = existing.Smptn2;
            dto.Smptn2Name = existing.Smptn2 == null ? String.Empty : context.Passings.FirstOrDefault(x => x.PassingID == existing.Smptn2)?.NamaUniversitas;

            dto.Smptn3 = existing.Smptn3;
            dto.Smptn3Name = existing.Smptn3 == null ? String.Empty : context.Passings.FirstOrDefault(x => x.PassingID == existing.Smptn3)?.NamaUniversitas;

            dto.Sbmptn1 = existing.Sbmptn1;
            dto.Sbmptn1Name = existing.Sbmptn1 == null ? String.Empty : context.Passings.FirstOrDefault(x => x.PassingID == existing.Sbmptn1)?.NamaUniversitas;

            dto.SmptnJurusan1 = existing.SmptnJurusan1;
            dto.SmptnJurusan1Name = existing.SmptnJurusan1 == null ? String.Empty : context.PassingDetails.FirstOrDefault(x => x.PassingDetailID == existing.SmptnJurusan1)?.Jurusan;

            dto.SmptnJurusan2 = existing.SmptnJurusan2;
            dto.SmptnJurusan2Name = existing.SmptnJurusan2 == null ? String.Empty : context.PassingDetails.FirstOrDefault(x => x.PassingDetailID == existing.SmptnJurusan2)?.Jurusan;

            dto.SmptnJurusan3 = existing.SmptnJurusan3;
            dto.SmptnJurusan3Name = existing.SmptnJurusan3 == null ? String.Empty : context.PassingDetails.FirstOrDefault(x => x.PassingDetailID == existing.SmptnJurusan3)?.Jurusan;

            dto.SbmptnJurusan1 = existing.SbmptnJurusan1;
            dto.SbmptnJurusan1Name = existing.SbmptnJurusan1 == null ? String.Empty : context.PassingDetails.FirstOrDefault(x => x.PassingDetailID == existing.SbmptnJurusan1)?.Jurusan;

            return dto;
        }


        /// <summary>
        /// The new password is the member's Pengaturan DefaultPassword, or defaultPass when there
        /// is no setting row or its value is null, and it is passed through Encryptor.ToMD5 before
        /// being stored.
        /// </summary>
        public int ResetPassword(ChangePasswordDTO value)
        {
            User user = context.Users.FirstOrDefault(x => x.Username == value.UserName && x.MemberID == value.MemberID);

            if (user == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", value.UserName));
            }

            //reset
            var setting = context.Pengaturans.FirstOrDefault(x => x.MemberID == value.MemberID);

            var pass = setting?.DefaultPassword ?? defaultPass;
            user.Password = Encryptor.ToMD5(pass);
            user.UpdatedBy = value.UpdatedBy;
            user.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Does nothing when no row has the token; otherwise removes the first row with that token
        /// from any member and commits through SaveAsync, which also writes any other pending
        /// changes.
        /// </summary>
        public async Task RemoveUserReset(string token)
        {

            var exist = context.UserResetPasses.FirstOrDefault(x => x.Token == token);

            if (exist != null)
            {
                context.UserResetPasses.Remove(exist);
                await SaveAsync();
            }

        }


        /// <summary>
        /// Resolves the user id through GetID, then removes all of that user's UserDevices rows in
        /// one save; an unknown user or a user with no devices writes nothing.
        /// </summary>
        public async Task RemovetUserDevice(string username, int? memberId)
        {

            var userId = GetID(username, memberId);

            if (userId != null)
            {

                var list = context.UserDevices.Where(x => x.UserID == userId).ToList();

                if (list.Any())
                {
                    context.UserDevices.RemoveRange(list);
                    await SaveAsync();
                }

            }
        }


        /// <summary>
        /// The returned ProfileDTO carries only the given UserID.
        /// </summary>
        public async Task<ProfileDTO> GetProfile(int userId)
        {
            var siswa = context.Users.Find(userId);

            return new ProfileDTO
            {
                UserID = userId,

            };
        }

        /// <summary>
        /// Copies the User columns by hand instead of through the mapper; a null StatusID becomes
        /// 0.
        /// </summary>
        private UserDTO ToUserDto(User user)
        {
            return new UserDTO
            {
                UserID = user.UserID,
                Username = user.Username,
                RoleID = user.RoleID,
                MemberID = user.MemberID,
                StatusID = user.StatusID ?? 0,
                Password = user.Password,
                CreatedBy = user.CreatedBy,
                CreatedDate = user.CreatedDate,
                UpdatedBy = user.UpdatedBy,
                UpdatedDate = user.UpdatedDate
            };
        }

        /// <summary>
        /// Commits every pending change in the shared context, including rows that Delete only
        /// marked.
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
