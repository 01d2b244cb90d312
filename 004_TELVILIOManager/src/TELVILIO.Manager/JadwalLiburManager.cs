/*
 * Gives callers create, read, update and delete access to JadwalLibur rows through one
 * TELVILIOEntities context that each manager instance creates and keeps. Reads start from All,
 * which limits rows to one MemberID and projects them to JadwalLiburDTO, and GetById and
 * GetByKeyword build on that query, so they do not return other members' rows. Create and Update
 * map DTOs to entities with AutoMapper using MappingProfile and save at once. Delete only stages a
 * removal, which Save or SaveAsync must then commit on the same instance.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class JadwalLiburManager : IDisposable
    {
        private readonly TELVILIOEntities context;

        public JadwalLiburManager()
        {
            this.context = new TELVILIOEntities();
        }

        /// <summary>
        /// Returns a query that has not run yet, so callers can add filters, ordering and paging to
        /// it; nothing is read until it is enumerated or counted.
        /// </summary>
        public IQueryable<JadwalLiburDTO> All(int memberID)
        {
            return context.JadwalLiburs.Where(p => p.MemberID == memberID).Select(p => new JadwalLiburDTO
            {
                JadwalLiburID = p.JadwalLiburID,
                Tanggal = p.Tanggal,
                Keterangan = p.Keterangan,
                CreatedBy = p.CreatedBy,
                CreatedDate = p.CreatedDate,
                UpdatedBy = p.UpdatedBy,
                UpdatedDate = p.UpdatedDate
            });
        }

        public int Create(JadwalLiburDTO value)
        {
            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper iMapper = config.CreateMapper();
            var dbSurveyor = iMapper.Map<JadwalLibur>(value);

            // Both stamps are set after mapping, so they replace whatever the DTO carried, and
            // both are in UTC.
            dbSurveyor.CreatedDate = DateTime.UtcNow;
            dbSurveyor.UpdatedDate = DateTime.UtcNow;

            context.JadwalLiburs.Add(dbSurveyor);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            var existingCategory = context.JadwalLiburs.Find(id);
            if(existingCategory== null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            // This only marks the entity as deleted on the context; the row stays until Save or
            // SaveAsync is called on this same manager.
            context.JadwalLiburs.Remove(existingCategory);
        }

        public int Update(JadwalLiburDTO value)
        {
            var existingCategory = context.JadwalLiburs.Find(value.JadwalLiburID);
            if (existingCategory == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.JadwalLiburID));
            }

            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper iMapper = config.CreateMapper();
            // Copies the DTO onto the tracked entity as MappingProfile defines, and the context
            // detects which properties changed so SaveChanges writes only those.
            iMapper.Map(value, existingCategory);

            existingCategory.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        public JadwalLiburDTO GetById(long id, int memberID)
        {
            // Returns null when the id does not exist or belongs to another member.
            return All(memberID).Where(c => c.JadwalLiburID == id).FirstOrDefault();
        }

        /// <summary>
        /// For example, if the member has 50 rows, where matches 20 and keyword narrows them to 8,
        /// then totalRecords is 50, totalRecordsFiltered is 8, and skip 5 with pageSize 5 returns 3
        /// rows.
        /// </summary>
        public List<JadwalLiburDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<JadwalLiburDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();
            var rows = (where == null) ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                rows = rows.Where(x => x.Keterangan.Contains(keyword));
            }

            totalRecordsFiltered = rows.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses the order string against JadwalLiburDTO properties,
                // for example "Tanggal desc".
                rows = rows.OrderBy(order);
            }
            else
            {
                // With no order given, the newest CreatedDate comes first, so pages keep a defined
                // order.
                rows = rows.OrderByDescending(c => c.CreatedDate);
            }

            return rows.Skip(skip).Take(pageSize).ToList();
        }

        public int Save()
        {
            // Commits every pending change on this context, including removals staged by Delete,
            // and returns the number of affected rows.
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
