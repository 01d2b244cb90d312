/*
 * Manages branch records scoped to a member, where each branch is tied to a login account that is
 * created and removed through UserManager. Reads go through All, which filters by member and
 * projects rows with the linked username into CabangDTO, and the lookup and paging methods build
 * on that query. Create first finds a free username, inserts the user, then validates and inserts
 * the branch, deleting the user again if validation fails. Delete removes the branch and then its
 * user, and Update rewrites only the editable fields; each write checks a named validator rule set
 * before saving.
 */
using AutoMapper;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Validations;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Configuration;
using FluentValidation.Results;
using FluentValidation;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class CabangManager
    {
        /// <summary>
        /// Entity context created per manager; all queries and saves here go through it, so changes
        /// tracked by one call are written by the next SaveChanges on it.
        /// </summary>
        private readonly TELVILIOEntities context;
        /// <summary>
        /// Holds the creating, updating and deleting rule sets, which the write methods pick by
        /// name.
        /// </summary>
        private readonly CabangValidator validator;
        /// <summary>
        /// Handles the account side: username generation, existence checks, creation and removal.
        /// </summary>
        private readonly UserManager userManager;


        public CabangManager()
        {
            context = new TELVILIOEntities();
            validator = new CabangValidator();
            userManager = new UserManager();
        }

        /// <summary>
        /// Get all data as queryable
        /// </summary>
        /// <returns></returns>
        public IQueryable<CabangDTO> All(int memberID)
        {
            // Returns an unexecuted query, so callers can add filters, ordering and paging that
            // run in the database; UserName comes from the linked User row.
            return context.Cabangs.Include("User").Where(w => w.MemberID == memberID).Select(c => new CabangDTO
            {
                CabangID = c.CabangID,
                UserID = c.UserID,
                UserName= c.User.Username,
                Nama = c.Nama,
                Kota = c.Kota,
                Alamat = c.Alamat,
                Telepon = c.Telepon,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        /// <summary>
        /// Insert new Cabang together with its user account
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(CabangDTO value)
        {
            // Starts from candidate 0 and, while AnyUsername reports the name as taken for this
            // member, asks for the next candidate with a rising try count; if the names for 0 and
            // 1 are taken, the loop stops on the one generated for 2.
            string _username = userManager.GetNewUsername('C', value.MemberID, 0);
            bool _doLoopUser = true;
            int _tryCount = 0;
            while (_doLoopUser)
            {
                try
                {
                    int totalUser = userManager.AnyUsername(_username, value.MemberID);

                    if (totalUser > 0)
                    {
                        _tryCount++;
                        _username = userManager.GetNewUsername('C', value.MemberID, _tryCount);
                        _doLoopUser = true;
                    }
                    else
                    {
                        _doLoopUser = false;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // create method from context
            if(userManager.Create(new User {
                Username = _username,
                MemberID = value.MemberID ?? 0,
                Password = Encryptor.ToMD5(ConfigurationManager.AppSettings["PasswordDefault"]),
                RoleID = context.Roles.Where(x => x.Name == "Cabang").FirstOrDefault().RoleID,
                StatusID = 1,
                CreatedBy = value.CreatedBy?? 0,
                UpdatedBy = value.UpdatedBy
            }) == 0)
            {
                // The account gets the hashed PasswordDefault app setting, the role named Cabang
                // and status 1; a result of 0 from Create stops here before any branch row exists.
                throw new ApiException("Failed Create New User ");
            }

            // UserID is read back by username and member from this manager's context, since only
            // the new account's username is known at this point.
            var cabangs = new Cabang
            {
                UserID = context.Users.Where(x => x.Username == _username && x.MemberID == value.MemberID).FirstOrDefault().UserID,
                Nama = value.Nama,
                Kota = value.Kota,
                Alamat = value.Alamat,
                Telepon = value.Telepon,
                MemberID = value.MemberID,
                CreatedBy = value.CreatedBy,
                CreatedDate = DateTime.UtcNow,
                UpdatedBy = value.UpdatedBy,
                UpdatedDate = DateTime.UtcNow
            };

            // Validation runs after the account exists, so a failure must delete that account
            // before throwing; the joined validation messages become the exception text.
            ValidationResult results = validator.Validate(cabangs, ruleSet: "creating");
            if (!results.IsValid)
            {
                userManager.TryDelete(cabangs.UserID);
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            // Branch insert and save happen in one SaveChanges call, whose written-row count is
            // returned.
            context.Cabangs.Add(cabangs);
            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, also removes the related user
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int Delete(long id)
        {
            // Found by key alone, with no member check; a missing ID raises ApiException.
            Cabang cabang = context.Cabangs.Find(id);

            if (cabang == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            ValidationResult results = validator.Validate(cabang, ruleSet: "deleting");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            context.Cabangs.Remove(cabang);
            // The user is removed only after the branch deletion is saved, so if Save throws the
            // account stays; the returned count covers only the branch save.
            int rv=Save();

            userManager.TryDelete(cabang.UserID);

            return rv;

            
        }

        /// <summary>
        /// Update Cabang
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(CabangDTO value)
        {
            Cabang cabang = context.Cabangs.Find(value.CabangID);

            if (cabang == null)
            {
                throw new ApiException($"Data with id:{value.CabangID} does not exists");
            }


            // Only name, address, phone, city and UpdatedBy come from the DTO; UserID, MemberID
            // and the created fields keep their stored values.
            cabang.Nama = value.Nama;
            cabang.Alamat = value.Alamat;
            cabang.Telepon = value.Telepon;
            cabang.Kota = value.Kota;
            cabang.UpdatedBy = value.UpdatedBy;
            cabang.UpdatedDate = DateTime.UtcNow;

            // The rule set judges the edited entity, so the new values are checked before
            // SaveChanges writes them.
            ValidationResult results = validator.Validate(cabang, ruleSet: "updating");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            return context.SaveChanges();
        }

        /// <summary>
        /// Get Cabang By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public CabangDTO GetById(long id, int memberID)
        {
            // Built on All, so a branch of another member yields null, the same as a missing one.
            var model = All(memberID).Where(c => c.CabangID == id).FirstOrDefault();
          
            return model;
        }

        /// <summary>
        /// Get Cabang By User ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public CabangDTO GetByUserId(int? id, int memberID)
        {
            var model = All(memberID).Where(c => c.UserID == id).FirstOrDefault();

            return model;
        }

        /// <summary>
        /// Get Cabang By Username
        /// </summary>
        /// <param name="username"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public CabangDTO GetByUsername(string username, int memberID)
        {
            var model = All(memberID).Where(c => c.UserName== username).FirstOrDefault();

            return model;
        }

        /// <summary>
        /// Get Cabang Filtered With Keyword
        /// </summary>
        /// <param name="where"></param>
        /// <param name="order"></param>
        /// <param name="skip"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <param name="memberID"></param>
        /// <param name="totalRecords"></param>
        /// <param name="totalRecordsFiltered"></param>
        /// <returns></returns>
        public List<CabangDTO> GetByKeyword(Expression<Func<CabangDTO, bool>> where,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  string keyword,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // totalRecords counts every branch of the member before where or keyword, and
            // totalRecordsFiltered counts after both, so a grid can show 8 of 120.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                // IsNullOrEmpty lets a whitespace keyword through, so " " still keeps only names
                // containing a space.
                find = find.Where(x => x.Nama.Contains(keyword));
            }
            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // order is a System.Linq.Dynamic string such as "Nama desc"; without one, newest
                // CreatedDate comes first. A sort is always applied because Entity Framework only
                // allows Skip on sorted queries.
                find = find.OrderBy(order);
            }
            else
            {
                find = find.OrderByDescending(c => c.CreatedDate);
            }

            return find.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Save changes
        /// </summary>
        /// <returns></returns>
        public int Save()
        {
            // Commits whatever the context is tracking; Delete uses it for the branch removal.
            return context.SaveChanges();
        }

        /// <summary>
        /// AsyncSave
        /// </summary>
        /// <returns></returns>
        public async Task<int> SaveAsync()
        {
            return await context.SaveChangesAsync();
        }

        public void Dispose()
        {
            // Only suppresses finalization for this instance; nothing held by the manager is
            // released here.
            GC.SuppressFinalize(this);
        }
    }
}
