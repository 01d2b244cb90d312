/*
 * Handles Testimoni rows through a private TELVILIOEntities context, with two read paths. The
 * first is a member-ID scoped query, All, which projects full TestimoniDTO records including audit
 * fields for management use. The second is GetAll, which resolves a member by its Kode and returns
 * a reduced TestimoniPublicDTO list ordered by Seq. Create and Update save immediately, while
 * Delete needs a later Save or SaveAsync on the same instance.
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
    public class TestimoniManager
    {
        private readonly TELVILIOEntities context;

        public TestimoniManager()
        {
            context = new TELVILIOEntities();
        }

        public IQueryable<TestimoniDTO> All(int memberID)
        {
            // The query is deferred, so filters added by GetById or GetByKeyword still run in the
            // database.
            return context.Testimonis
                .Where(k=>k.MemberID == memberID)
                .Select(k => new TestimoniDTO
                {
                    TestimoniID = k.TestimoniID,
                    Nama = k.Nama,
                    MemberID = k.MemberID,
                    Pesan = k.Pesan,
                    Jurusan = k.Jurusan,
                    Universitas = k.Universitas,
                    UrlImage = k.UrlImage,
                    Seq = k.Seq,
                    CreatedBy = k.CreatedBy,
                    CreatedDate = k.CreatedDate,
                    UpdatedBy = k.UpdatedBy,
                    UpdatedDate = k.UpdatedDate
                });
        }

        public int Create(TestimoniDTO value)
        {
            // A mapper configuration is created from MappingProfile for each call.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            Testimoni entity = mapper.Map<Testimoni>(value);
            // The two UtcNow reads are separate, so CreatedDate and UpdatedDate may differ
            // slightly.
            entity.CreatedDate = DateTime.UtcNow;
            entity.UpdatedDate = DateTime.UtcNow;
            context.Testimonis.Add(entity);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            var result = context.Testimonis.Find(id);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));

            // The row is only marked as deleted here. The DELETE is issued by a following Save or
            // SaveAsync on the same instance.
            context.Testimonis.Remove(result);
        }
        public int Update(TestimoniDTO value)
        {
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            // The row is found by key alone, without checking MemberID.
            var result = context.Testimonis.Find(value.TestimoniID);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.TestimoniID));

            mapper.Map(value, result);

            // The timestamp is stamped after mapping so the DTO's UpdatedDate does not survive.
            result.UpdatedDate = DateTime.UtcNow;
            return Save();
        }

        public TestimoniDTO GetById(long id, int memberID)
        {
            // Returns null for an unknown ID or one owned by a different member.
            var result = All(memberID).Where(c => c.TestimoniID == id).FirstOrDefault();

            return result;
        }

        public List<TestimoniPublicDTO> GetAll(string memberKode)
        {
            // An unknown member code raises ApiException instead of returning an empty list.
            var member = context.Members.Where(q => q.Kode == memberKode).FirstOrDefault();
            if (member == null)
                throw new ApiException("Data not found.");

            return context.Testimonis
                .Where(k => k.MemberID == member.MemberID)
                .OrderBy(k =>k.Seq)
                .Select(k => new TestimoniPublicDTO() {
                    Nama = k.Nama,
                    Jurusan = k.Jurusan,
                    Pesan = k.Pesan,
                    Seq = k.Seq,
                    Universitas = k.Universitas,
                    UrlImage = k.UrlImage
                }).ToList();
        }

        public List<TestimoniDTO> GetByKeyword(System.Linq.Expressions.Expression<System.Func<TestimoniDTO, bool>> where,
            string order,
            int skip,
            int pageSize,
            string keyword,
            int memberID,
            out int totalRecords,
            out int totalRecordsFiltered)
        {
            // totalRecords counts every testimoni of the member, ignoring both the predicate and
            // the keyword. totalRecordsFiltered counts after both have been applied.
            totalRecords = All(memberID).Count();
            var model = (where == null) ? All(memberID) : All(memberID).Where(where);
            if (!string.IsNullOrEmpty(keyword))
            {
                // A keyword matches as a substring of Nama, Jurusan or Universitas. With a null or
                // empty keyword, only the predicate applies.
                model = model.Where(x => x.Nama.Contains(keyword) || x.Jurusan.Contains(keyword) || x.Universitas.Contains(keyword));
            }

            totalRecordsFiltered = model.Count();

            // optional: sort
            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic reads the order text as DTO property names, for example "Seq
                // asc".
                model = model.OrderBy(order);
            }
            else
            {
                // Without an order string, the newest testimonials by CreatedDate come first.
                model = model.OrderByDescending(c => c.CreatedDate);
            }

            // Paging runs after sorting. Skip 10 with pageSize 5 returns items 11 to 15.
            return model.Skip(skip).Take(pageSize).ToList();
        }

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
