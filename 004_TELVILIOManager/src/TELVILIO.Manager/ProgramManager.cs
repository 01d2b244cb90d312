/*
 * Reads and writes Program rows through one database context held by each instance, and exposes
 * them as ProgramDTO projections limited to one member. All is the base query; GetById and
 * GetByKeyword add their filters to it, so all three share the member scoping. Create and Update
 * save at once. Delete only marks the row as removed, and it reaches the database on Save or on
 * any later Create or Update on the same instance. A Delete and its Save must therefore go through
 * one ProgramManager.
 */
using TELVILIO.Common.Const;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace TELVILIO.Manager
{
    public class ProgramManager
    {
        /// <summary>
        /// Shared by every method, so an entity that one call finds or removes stays tracked for
        /// the next call.
        /// </summary>
        private readonly TELVILIOEntities context;

        public ProgramManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Get all data as queryable
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public IQueryable<ProgramDTO> All(int memberID)
        {
            // The query does not run here: callers add filters to the projection, and those
            // filters run in the database with the member test, as GetById does with the id.
            return context.Programs.Where(w => w.MemberID == memberID).Select(c => new ProgramDTO
            {
                ProgramID = c.ProgramID,
                Nama = c.Nama,
                MaksimalPertemuan = c.MaksimalPertemuan,
                StatusID = c.StatusID,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        /// <summary>
        /// Insert new Program
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(ProgramDTO value)
        {
            // A null MaksimalPertemuan becomes 0 and a null StatusID becomes Status.Aktif (1);
            // both timestamps come from UtcNow, and the DTO's own dates are ignored.
            var program = new Program
            {
                Nama = value.Nama,
                MaksimalPertemuan = value.MaksimalPertemuan ?? 0,
                StatusID = value.StatusID ?? (int)Constants.Status.Aktif,
                MemberID = value.MemberID,
                CreatedBy = value.CreatedBy,
                CreatedDate = DateTime.UtcNow,
                UpdatedBy = value.UpdatedBy,
                UpdatedDate = DateTime.UtcNow
            };

            context.Programs.Add(program);
            // Returns the number of entries written: 1 for this insert, or more if earlier changes
            // on this context, such as a pending Delete, are written too.
            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, saved by Save()
        /// </summary>
        /// <param name="id"></param>
        public void Delete(long id)
        {
            // The key is looked up as an int, so the long id is narrowed first.
            Program program = context.Programs.Find((int)id);

            // A missing row throws before anything is marked, so the context stays unchanged.
            if (program == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            context.Programs.Remove(program);
        }

        /// <summary>
        /// Update Program
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(ProgramDTO value)
        {
            Program program = context.Programs.Find(value.ProgramID);

            if (program == null)
            {
                throw new ApiException($"Data with id:{value.ProgramID} does not exists");
            }

            // Nama is copied even when null, while the two nullable fields below keep their stored
            // values when the DTO leaves them null; CreatedBy and CreatedDate are never changed.
            program.Nama = value.Nama;
            program.MaksimalPertemuan = value.MaksimalPertemuan ?? program.MaksimalPertemuan;
            program.StatusID = value.StatusID ?? program.StatusID;
            program.UpdatedBy = value.UpdatedBy;
            program.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Get Program By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public ProgramDTO GetById(long id, int memberID)
        {
            // Member and id are tested in one query; the result is null when the id does not exist
            // or belongs to another member.
            return All(memberID).Where(c => c.ProgramID == id).FirstOrDefault();
        }

        /// <summary>
        /// Get Program Filtered With Keyword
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
        public List<ProgramDTO> GetByKeyword(Expression<Func<ProgramDTO, bool>> where,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  string keyword,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // Counted before the where and keyword filters, so this is the member's full total.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                // Contains is translated into a substring test on Nama in the database.
                find = find.Where(x => x.Nama.Contains(keyword));
            }
            // Counted after filtering but before paging, so this is the total across all pages.
            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses the order text, for example "Nama desc"; an unknown
                // property name throws while parsing.
                find = find.OrderBy(order);
            }
            else
            {
                // With no order given, the newest rows come first.
                find = find.OrderByDescending(c => c.CreatedDate);
            }

            // With skip 20 and pageSize 10, rows 21 to 30 of the ordered set are returned; a sort
            // is always applied before Skip.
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
