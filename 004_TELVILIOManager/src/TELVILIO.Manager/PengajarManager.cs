/*
 * Manages Pengajar records for one MemberID at a time. All projects Pengajar rows, with their
 * Cabang name and User username, into PengajarDTO, and every lookup and the paged keyword search
 * build on that query. Create first makes a login User through UserManager, then adds the Pengajar
 * and its PengajarPelajaran rows and saves them together. Update and Delete keep the linked User
 * and the PengajarPelajaran rows in step. Every method shares one long-lived context, so changes
 * that are still pending in it are written by whichever SaveChanges call runs next.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Const;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Dynamic;
using System.Threading.Tasks;
using TELVILIO.Common;

namespace TELVILIO.Manager
{
    public class PengajarManager
    {
        /// <summary>
        /// All reads and writes in this class are tracked by this single context, and Save,
        /// SaveAsync, Create and Update all commit through it.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly UserManager userManager;

        public PengajarManager()
        {
            context = new TELVILIOEntities();
            userManager = new UserManager();
        }

        #region Others
        /// <summary>
        /// Returns an unexecuted query limited to one MemberID, so the Where, Count, OrderBy and
        /// Skip calls that callers add are translated into the same database query.
        /// </summary>
        public IQueryable<PengajarDTO> All(int memberID)
        {
            return context.Pengajars.Include("Cabang").Include("User").Where(w => w.MemberID == memberID).Select(s => new PengajarDTO
            {
                PengajarID = s.PengajarID,
                CabangID = s.CabangID,
                UserName = s.User.Username,
                UrlFoto = s.UrlFoto,
                TempatLahir = s.TempatLahir,
                Nama = s.Nama,
                Telepon = s.Telepon,
                Alamat = s.Alamat,
                Email = s.Email,
                Kelamin = s.Kelamin,
                Kota = s.Kota,
                NIP = s.NIP,
                Kode = s.Kode,
                TanggalLahir = s.TanggalLahir,
                PendidikanTerakhir = s.PendidikanTerakhir,
                GelarTerakhir = s.GelarTerakhir,
                NomorKTP = s.NomorKTP,
                StatusID = s.StatusID,
                NamaCabang = s.Cabang.Nama,
                RuangOnlineID = s.RuangOnlineID,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                UpdatedBy = s.UpdatedBy,
                UpdatedDate = s.UpdatedDate
            });

              
        }
        #endregion

        #region InserUpdateDelete

        /// <summary>
        /// Returns the number of rows SaveChanges wrote: the Pengajar, each PengajarPelajaran, and
        /// anything else pending on the shared context. The User is created earlier by UserManager,
        /// so a failure in the final save does not remove that User here.
        /// </summary>
        public int Create(PengajarDTO value)
        {
            DateTime now = DateTime.UtcNow;

            // The mapper is rebuilt from MappingProfile on every call, and the same one is reused
            // below to map the PengajarPelajaran items.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper mapper = config.CreateMapper();
            var pengajar = mapper.Map<Pengajar>(value);

            pengajar.CreatedDate = now;
            pengajar.UpdatedDate = now;

            #region Add to User Username

            string username = value.UserName;

            // With no username supplied, candidates come from GetNewUsername with counter 0, 1, 2
            // and so on. For example, if the candidates for 0 and 1 already exist, the one for 2
            // is used. The loop ends only through the break, because isDuplicate is never set to
            // false.
            if (string.IsNullOrEmpty(username))
            {
                username = userManager.GetNewUsername('P', value.MemberID, 0);
                // Autocheck if username exists, auto adjust to new username
                bool isDuplicate = true;
                int counter = 0;

                while (isDuplicate)
                {
                    var countDuplicate = userManager.AnyUsername(username, value.MemberID);
                    if (countDuplicate <= 0)
                    {
                        break;
                    }
                    else
                    {
                        counter++;
                        username = userManager.GetNewUsername('P', value.MemberID, counter);
                        isDuplicate = true;
                    }
                }
            }
            userManager.CheckDuplicate(value.UserName, value.MemberID);

            var user = userManager;
            // The default password comes from the PasswordDefault app setting and is hashed with
            // ToMD5. If no Role is named "Pengajar", FirstOrDefault returns null and reading
            // RoleID throws.
            int res = user.Create(new User()
            {
                Username = username,
                MemberID = value.MemberID.GetValueOrDefault(),
                Password = TELVILIO.Common.Encryptor.ToMD5(ConfigurationManager.AppSettings["PasswordDefault"]),
                RoleID = context.Roles.FirstOrDefault(x => x.Name == "Pengajar").RoleID,
                StatusID = (int)Constants.Status.Aktif,
                CreatedBy = value.CreatedBy.GetValueOrDefault(),
                UpdatedBy = value.UpdatedBy
            });

            // A result of 0 from UserManager.Create is treated as failure, and the exception stops
            // the method before any Pengajar is added.
            if (res == 0)
            {
                throw new ApiException("Failed Create New User ");
            }

            // The new UserID is read back from the database by username and MemberID, not taken
            // from res, so this relies on UserManager having already saved the User.
            pengajar.UserID = context.Users.FirstOrDefault(x => x.Username == username && x.MemberID == value.MemberID).UserID;

            #endregion

            pengajar.StatusID = (int)Constants.Status.Aktif;
            context.Pengajars.Add(pengajar);

            #region Pengajar Pelajaran
            if (value.DataPengajarPelajaran != null)
            {
                foreach (var pengajarPelajaran in value.DataPengajarPelajaran)
                {
                    var ppelajaran = mapper.Map<PengajarPelajaran>(pengajarPelajaran);
                    ppelajaran.MemberID = value.MemberID;
                    // The keys of the new Pengajar are only filled in on save, so this navigation
                    // link is what attaches each PengajarPelajaran row to it.
                    ppelajaran.Pengajar = pengajar;
                    ppelajaran.PengajarID = pengajar.PengajarID;
                    ppelajaran.CreatedBy = value.UpdatedBy;
                    ppelajaran.CreatedDate = now;
                    ppelajaran.UpdatedDate = null;
                    context.PengajarPelajarans.Add(ppelajaran);
                }
            }
            #endregion

            return context.SaveChanges();

           
        }

        /// <summary>
        /// Maps the DTOs straight to entities and saves them in one call. Unlike Create, it creates
        /// no User and sets no timestamps or status here.
        /// </summary>
        public int CreateMultiple(List<PengajarDTO> values)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });
            IMapper mapper = config.CreateMapper();
            var mappedValues = mapper.Map<List<Pengajar>>(values);

            context.Pengajars.AddRange(mappedValues);

            return context.SaveChanges();
        }

        /// <summary>
        /// Throws ApiException when the id is not found. The PengajarPelajaran rows are removed
        /// together with the Pengajar so both deletions go out in the same save.
        /// </summary>
        public int Delete(long id)
        {
            Pengajar pengajar = context.Pengajars.Find(id);
            if (pengajar == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            var detailPelajaran = pengajar.PengajarPelajarans.ToList();
            if (detailPelajaran.Any())
			{
				context.PengajarPelajarans.RemoveRange(detailPelajaran);
			}

            context.Pengajars.Remove(pengajar);

            int saveValue = Save();

            // The User is removed only after the save succeeds. Its UserID is still readable from
            // the in-memory entity even though that row is deleted.
            userManager.TryDelete(pengajar.UserID);
            return saveValue;
        }

        /// <summary>
        /// A changed username is checked for duplicates and saved through UserManager before the
        /// Pengajar itself is mapped and saved.
        /// </summary>
        public int Update(PengajarDTO value)
        {
            DateTime now = DateTime.UtcNow;

            Pengajar existing = context.Pengajars.Find(value.PengajarID);
            if (existing == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.PengajarID));
            }

            var userData = userManager.GetByUserID(existing.UserID);
            if (userData != null && userData.Username != value.UserName)
            {
                userManager.CheckDuplicate(value.UserName, value.MemberID);

                userData.Username = value.UserName;
                userData.UpdatedBy = value.UpdatedBy;
                userData.UpdatedDate = now;
                userManager.Update(userData);
            }

            // These values are copied from the stored row onto the DTO so that mapping the DTO
            // onto the entity keeps UserID, CreatedBy and CreatedDate.
            value.UserID = existing.UserID;
            value.CreatedBy = existing.CreatedBy;
            value.CreatedDate = existing.CreatedDate;
            value.UpdatedDate = now;

            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper mapper = config.CreateMapper();
            // Maps onto the tracked entity in place, so SaveChanges writes the changed columns.
            mapper.Map<PengajarDTO, Pengajar>(value, existing);

			#region Pengajar Pelajaran
            var listCP = existing.PengajarPelajarans.ToList();

			// DataPengajarPelajaran must not be null here; unlike Create, there is no null check
			// before Select.
			var ids = (value.DataPengajarPelajaran.Select(x => x.PelajaranID)).ToList();
			// Stored rows whose PelajaranID is no longer requested are removed. For example,
			// stored {1,2,3} with incoming {2,4} removes 1 and 3, keeps 2 untouched and adds 4.
			var detail = listCP.Where(x => !ids.Contains(x.PelajaranID) && x.PengajarID == existing.PengajarID);
			if (detail.Any())
			{
				context.PengajarPelajarans.RemoveRange(detail);
			}

			foreach (var item in value.DataPengajarPelajaran)
			{
				// The match is made against the snapshot taken before removals, so only
				// PelajaranIDs that have no stored row at all are added.
				PengajarPelajaran newPel = listCP.FirstOrDefault(x => x.PelajaranID == item.PelajaranID);

				if (newPel == null)
				{
					var pengajarPelajaran = mapper.Map<PengajarPelajaran>(item);
					pengajarPelajaran.MemberID = existing.MemberID;
					pengajarPelajaran.PengajarID = existing.PengajarID;
					pengajarPelajaran.CreatedBy = value.UpdatedBy;
					pengajarPelajaran.CreatedDate = now;
					pengajarPelajaran.UpdatedDate = null;
					context.PengajarPelajarans.Add(pengajarPelajaran);
				}
			}

			#endregion

			return context.SaveChanges();
        }
        #endregion

        #region Search
        /// <summary>
        /// Returns null when the id does not exist within the member. Otherwise it makes a second
        /// query to attach the PengajarPelajaran rows, projected through the mapper configuration.
        /// </summary>
        public PengajarDTO GetById(long id, int memberID)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });
            IMapper mapper = config.CreateMapper();

            var Pengajar = All(memberID).Where(c => c.PengajarID == id).FirstOrDefault();

            if (Pengajar != null)
            {
                Pengajar.DataPengajarPelajaran = context.PengajarPelajarans.Where(x => x.PengajarID == Pengajar.PengajarID).ProjectTo<PengajarPelajaranDto>(mapper.ConfigurationProvider).ToList();
            }

            return Pengajar;
        }

        /// <summary>
        /// Returns the first match within the member, or null.
        /// </summary>
        public PengajarDTO GetByUsername(string username, int memberID)
        {
            return All(memberID).Where(c => c.UserName == username).FirstOrDefault();
        }

        public PengajarDTO GetByKode(string kode, int memberID)
        {
            return All(memberID).Where(c => c.Kode == kode).FirstOrDefault();
        }

        /// <summary>
        /// totalRecords counts every Pengajar of the member before any filter, and
        /// totalRecordsFiltered counts after the optional where and the Nama substring keyword, so
        /// both are available for paging.
        /// </summary>
        public List<PengajarDTO> GetByKeyword(Expression<Func<PengajarDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();

            var Pengajars = where == null
                ? All(memberID)        // Apply all
                : All(memberID).Where(where);   // Apply filter

            if (!string.IsNullOrEmpty(keyword))
            {
                Pengajars = Pengajars.Where(x =>
                   (x.Nama.Contains(keyword)));
            }

            totalRecordsFiltered = Pengajars.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed by System.Linq.Dynamic as property names with an
                // optional direction. Without one, the newest CreatedDate comes first.
                Pengajars = Pengajars.OrderBy(order);
            }
            else
            {
                Pengajars = Pengajars.OrderByDescending(c => c.CreatedDate);
            }


            // Paging is applied last, so skip and pageSize count rows that are already filtered
            // and ordered.
            var filteredPagedPengajars = Pengajars
                .Skip(skip)
                .Take(pageSize)
                .ToList();

            return filteredPagedPengajars;
        }


        #endregion

        #region Others
        /// <summary>
        /// Commits everything pending on the shared context, for example the removals queued by
        /// Delete.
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
        #endregion
    }
}
