/*
 * Manages Pelajaran rows for a member. Reads project rows into PelajaranDTO queries filtered by
 * MemberID, and lookups by ID, by Kode and by keyword page all build on that query. Writes copy a
 * DTO onto a Pelajaran entity and validate it with the FluentValidation rule set named for the
 * operation, throwing ApiException when it fails. Create and Update save at once, while Delete
 * only stages a removal for Save. StatusID defaults to Aktif on insert and is kept as it is when
 * an update leaves it null.
 */
using TELVILIO.Common.Const;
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
    public class PelajaranManager
    {
        /// <summary>
        /// All methods of one instance share this context, so a removal staged by Delete is written
        /// by the next save on that instance, whichever method calls it.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly PelajaranValidator validator;

        public PelajaranManager()
        {
            context = new TELVILIOEntities();
            validator = new PelajaranValidator();
        }

        /// <summary>
        /// Get all data as queryable
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public IQueryable<PelajaranDTO> All(int memberID)
        {
            // The query stays unexecuted until a caller enumerates or counts it, so filters and
            // paging added later run in the database.
            return context.Pelajarans.Where(w => w.MemberID == memberID).Select(c => new PelajaranDTO
            {
                PelajaranID = c.PelajaranID,
                Kode = c.Kode,
                Nama = c.Nama,
                StatusID = c.StatusID,
                NilaiPassing = c.NilaiPassing,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        /// <summary>
        /// Insert new Pelajaran
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(PelajaranDTO value)
        {
            var pelajaran = new Pelajaran
            {
                Kode = value.Kode,
                Nama = value.Nama,
                StatusID = value.StatusID ?? (int)Constants.Status.Aktif,
                NilaiPassing = value.NilaiPassing,
                MemberID = value.MemberID,
                CreatedBy = value.CreatedBy,
                CreatedDate = DateTime.UtcNow,
                UpdatedBy = value.UpdatedBy,
                UpdatedDate = DateTime.UtcNow
            };

            // The entity is validated under the "creating" rule set before it is added; a failure
            // throws and leaves the context unchanged.
            ValidationResult results = validator.Validate(pelajaran, ruleSet: "creating");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            context.Pelajarans.Add(pelajaran);
            // Returns the count of entries written, including any changes already pending on this
            // context, such as an earlier Delete.
            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, saved by Save()
        /// </summary>
        /// <param name="id"></param>
        public void Delete(long id)
        {
            // Find matches on primary key alone, without checking MemberID, and may return an
            // entity this context already tracks.
            Pelajaran pelajaran = context.Pelajarans.Find((int)id);

            if (pelajaran == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            ValidationResult results = validator.Validate(pelajaran, ruleSet: "deleting");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            // Marks the entity for removal only; Save writes it.
            context.Pelajarans.Remove(pelajaran);
        }

        /// <summary>
        /// Update Pelajaran
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(PelajaranDTO value)
        {
            Pelajaran pelajaran = context.Pelajarans.Find(value.PelajaranID);

            if (pelajaran == null)
            {
                throw new ApiException($"Data with id:{value.PelajaranID} does not exists");
            }

            pelajaran.Kode = value.Kode;
            pelajaran.Nama = value.Nama;
            // A null StatusID keeps the stored status, while NilaiPassing is always overwritten,
            // so a null there clears the stored value.
            pelajaran.StatusID = value.StatusID ?? pelajaran.StatusID;
            pelajaran.NilaiPassing = value.NilaiPassing;
            pelajaran.UpdatedBy = value.UpdatedBy;
            pelajaran.UpdatedDate = DateTime.UtcNow;

            // The "updating" rule set checks the already modified tracked entity. If it throws,
            // the changed values remain in the context and a later save on this instance would
            // persist them.
            ValidationResult results = validator.Validate(pelajaran, ruleSet: "updating");
            if (!results.IsValid)
            {
                throw new ApiException(string.Format(results.ToString(), Array.Empty<object>()));
            }

            return context.SaveChanges();
        }

        /// <summary>
        /// Get Pelajaran By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public PelajaranDTO GetById(long id, int memberID)
        {
            // Because the query is scoped by memberID, an ID from another member yields null.
            return All(memberID).Where(c => c.PelajaranID == id).FirstOrDefault();
        }

        /// <summary>
        /// Get Pelajaran By Kode
        /// </summary>
        /// <param name="kode"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public PelajaranDTO GetByKode(string kode, int memberID)
        {
            // Exact match on Kode within the member. If several rows share a code, whichever row
            // the query returns first is used; if none match, the result is null.
            return All(memberID).Where(c => c.Kode == kode).FirstOrDefault();
        }

        /// <summary>
        /// Get Pelajaran Filtered With Keyword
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
        public List<PelajaranDTO> GetByKeyword(Expression<Func<PelajaranDTO, bool>> where,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  string keyword,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // totalRecords counts all of the member's rows and ignores both filters.
            // totalRecordsFiltered applies where and keyword but not paging. For example, 40 rows
            // with 7 keyword matches, skip 5 and pageSize 5 return 2 items with totals 40 and 7.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches a substring of either Nama or Kode.
                find = find.Where(x => x.Nama.Contains(keyword) || x.Kode.Contains(keyword));
            }
            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed by System.Linq.Dynamic, for example "Kode asc";
                // without it, results come newest CreatedDate first.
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
