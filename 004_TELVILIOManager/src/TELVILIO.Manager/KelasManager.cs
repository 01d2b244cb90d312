/*
 * Manages Kelas rows for a member. Reads project rows into KelasDTO queries filtered by MemberID.
 * Writes map a DTO onto a Kela entity and run the FluentValidation rule set named for the
 * operation; if that fails, they throw ApiException with the validation text. Create and Update
 * save at once, while Delete only marks the entity as removed and needs a later Save, or another
 * save on the same instance, to reach the database. GetById and GetByKeyword build on All, so
 * member scoping and the DTO shape are defined in one place.
 */
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Validations;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Collections.Generic;
using FluentValidation.Results;
using FluentValidation;

namespace TELVILIO.Manager
{
    public class KelasManager
    {
        /// <summary>
        /// This context is shared by every method of this instance, so a removal staged by Delete
        /// is written by the next Save, Create or Update on the same manager.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly KelasValidator validator;

        public KelasManager()
        {
            context = new TELVILIOEntities();
            validator = new KelasValidator();
        }

        /// <summary>
        /// Get all data as queryable
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public IQueryable<KelasDTO> All(int memberID)
        {
            // Returns an unexecuted query; the filters, counts and paging that callers add run in
            // the database.
            return context.Kelas.Where(w => w.MemberID == memberID).Select(c => new KelasDTO
            {
                KelasID = c.KelasID,
                Kode = c.Kode,
                Nama = c.Nama,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        /// <summary>
        /// Insert new Kelas
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(KelasDTO value)
        {
            var kelas = new Kela
            {
                Kode = value.Kode,
                Nama = value.Nama,
                MemberID = value.MemberID,
                CreatedBy = value.CreatedBy,
                CreatedDate = DateTime.UtcNow,
                UpdatedBy = value.UpdatedBy,
                UpdatedDate = DateTime.UtcNow
            };

            // The "creating" rule set checks the entity before it is added, so invalid input
            // throws without touching the context.
            ValidationResult results = validator.Validate(kelas, ruleSet: "creating");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            context.Kelas.Add(kelas);
            // Returns the number of entries SaveChanges wrote, which includes any changes already
            // pending on this context.
            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, saved by Save()
        /// </summary>
        /// <param name="id"></param>
        public void Delete(long id)
        {
            // Find looks up by primary key only, with no MemberID check; the long id is cast to
            // int to match the key.
            Kela kelas = context.Kelas.Find((int)id);

            if (kelas == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            ValidationResult results = validator.Validate(kelas, ruleSet: "deleting");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            // This only marks the entity as deleted; nothing is written until Save is called.
            context.Kelas.Remove(kelas);
        }

        /// <summary>
        /// Update Kelas
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(KelasDTO value)
        {
            Kela kelas = context.Kelas.Find(value.KelasID);

            if (kelas == null)
            {
                throw new ApiException($"Data with id:{value.KelasID} does not exists");
            }

            // Only Kode, Nama and the update stamps change; MemberID and the creation fields keep
            // their stored values.
            kelas.Kode = value.Kode;
            kelas.Nama = value.Nama;
            kelas.UpdatedBy = value.UpdatedBy;
            kelas.UpdatedDate = DateTime.UtcNow;

            // Validation runs on the tracked entity after the new values are applied. If it fails,
            // those values stay in the context and a later save on this instance would write them.
            ValidationResult results = validator.Validate(kelas, ruleSet: "updating");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            return context.SaveChanges();
        }

        /// <summary>
        /// Get Kelas By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public KelasDTO GetById(long id, int memberID)
        {
            // Scoped by memberID, so an ID that belongs to another member returns null.
            return All(memberID).Where(c => c.KelasID == id).FirstOrDefault();
        }

        /// <summary>
        /// Get Kelas Filtered With Keyword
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
        public List<KelasDTO> GetByKeyword(Expression<Func<KelasDTO, bool>> where,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  string keyword,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // totalRecords counts every row of the member and ignores both where and keyword.
            // totalRecordsFiltered counts after both filters but before paging. For example, with
            // 50 rows, 12 keyword matches, skip 10 and pageSize 10, the method returns 2 items
            // with totals 50 and 12.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                find = find.Where(x => x.Nama.Contains(keyword) || x.Kode.Contains(keyword));
            }
            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses the order string, for example "Nama desc"; when no
                // order is given, the newest CreatedDate comes first.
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
            return context.SaveChanges();
        }
    }
}
