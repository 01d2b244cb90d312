/*
 * Stores and lists one member's feedback entries through an Entity Framework context that the
 * instance creates and keeps. Queries are projected to DTOs that also carry the student's name and
 * the name of the student's class session. Create and Update save at once through Save. Delete
 * only marks the row, so Save or SaveAsync must follow on the same instance. Paged listing takes
 * the same count, filter, order and page steps as GaleriManager.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class KritikSaranManager
    {
        private readonly TELVILIOEntities context;
        public KritikSaranManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// NamaKelasSesi is read from the class session reached through Siswa, not from the entry's
        /// own KelasSesi. The query stays deferred until the caller enumerates it.
        /// </summary>
        public IQueryable<KritikSaranDTO> All(int memberID)
        {
            return context.KritikSarans.Include("Siswa").Include("KelasSesi")
                            .Where(w => w.MemberID == memberID)
                            .Select(k => new KritikSaranDTO
                            {
                                KritikSaranID = k.KritikSaranID,
                                SiswaID = k.SiswaID,
                                Subject = k.Subject,
                                Keterangan = k.Keterangan,
                                NamaSiswa = k.Siswa.Nama,
                                NamaKelasSesi = k.Siswa.KelasSesi.Nama,
                                CreatedBy = k.CreatedBy,
                                CreatedDate = k.CreatedDate,
                                UpdatedBy = k.UpdatedBy,
                                UpdatedDate = k.UpdatedDate,
                            });
        }

        /// <summary>
        /// Builds a mapper on each call, stamps both dates in UTC and returns the number of rows
        /// saved.
        /// </summary>
        public int Create(KritikSaranDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = iMapper.Map<KritikSaran>(value);

            item.CreatedDate = DateTime.UtcNow;
            item.UpdatedDate = DateTime.UtcNow;

            context.KritikSarans.Add(item);
            return Save();
        }

        /// <summary>
        /// Throws ApiException for an unknown ID. Otherwise it only marks the row, which is removed
        /// when Save or SaveAsync runs on this instance.
        /// </summary>
        public void Delete(long id)
        {
            var item = context.KritikSarans.Find(id);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            //delete 
            context.KritikSarans.Remove(item);
        }

        /// <summary>
        /// Copies the DTO onto the tracked row with the mapper. UpdatedDate is set afterwards, so
        /// any UpdatedDate the caller sends is replaced with UTC now.
        /// </summary>
        public int Update(KritikSaranDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = context.KritikSarans.Find(value.KritikSaranID);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.KritikSaranID));
            }

            iMapper.Map(value, item);
            item.UpdatedDate = DateTime.UtcNow;

            return Save();
        }

        public KritikSaranDTO GetById(long id, int memberID)
        {
            // Null when the ID is missing or belongs to another member.
            return All(memberID).Where(c => c.KritikSaranID == id).FirstOrDefault();
        }

        /// <summary>
        /// totalRecords counts all of the member's entries, and totalRecordsFiltered counts those
        /// that match where. For example, skip 0 with pageSize 25 returns the first 25 of the
        /// ordered, filtered entries.
        /// </summary>
        public List<KritikSaranDTO> GetByKeyword(Expression<Func<KritikSaranDTO, bool>> where, string order, int skip, int pageSize, int memberID,
                                        out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();

            var q = where == null
                    ? All(memberID)
                    : All(memberID).Where(where);

            totalRecordsFiltered = q.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The Dynamic LINQ order string names DTO properties, such as "NamaSiswa asc", and
                // is parsed at run time.
                q = q.OrderBy(order);
            }
            else
            {
                // Newest entries come first by default; an ordering has to be in place before
                // Skip.
                q = q.OrderByDescending(c => c.CreatedDate);
            }

            return q.Skip(skip).Take(pageSize).ToList();
        }


        /// <summary>
        /// Also commits removals marked by Delete; the result is the number of rows affected.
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
