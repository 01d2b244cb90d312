/*
 * Manages Member rows with a single TELVILIOEntities context that each instance creates. All
 * projects every member, with its mail, messaging and payment settings, into MemberDTO, and
 * GetById, GetByKode and GetByKeyword add filters and paging on top of that query. Create and
 * Update go through AutoMapper with MappingProfile and save at once. Delete only stages the
 * removal, which a later Save or SaveAsync on the same instance commits. Unlike the per-member
 * managers, nothing here narrows rows by MemberID.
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
    public class MemberManager : IDisposable
    {
        private readonly TELVILIOEntities context;

        public MemberManager()
        {
            this.context = new TELVILIOEntities();
        }

        /// <summary>
        /// No MemberID filter applies here, so the query covers the whole Member table and copies
        /// each listed column one to one into MemberDTO.
        /// </summary>
        public IQueryable<MemberDTO> All()
        {
            return context.Members.Select(m => new MemberDTO
            {
                MemberID = m.MemberID,
                Nama=m.Nama,
                Kode = m.Kode,
                EmailSMTP=m.EmailSMTP,
                EmailPassword=m.EmailPassword,
                EmailUsername=m.EmailUsername,
                WhatsappNomor = m.WhatsappNomor,
                MidtransToken=m.MidtransToken,
                TelegramBotToken=m.TelegramBotToken,
                CreatedBy = m.CreatedBy,
                CreatedDate = m.CreatedDate,
                UpdatedBy=m.UpdatedBy,
                UpdatedDate=m.UpdatedDate,
                BNIClientID=m.BNIClientID,
                BNIPrefix=m.BNIPrefix,
                BNISecretKey=m.BNISecretKey,
                BSIBiller=m.BSIBiller,
                BSISecretKey=m.BSISecretKey,
                MandiriBiller=m.MandiriBiller,
                MandiriSecretKey=m.MandiriSecretKey,
                WaBlasToken=m.WaBlasToken
            });
        }

        public int Create(MemberDTO value)
        {
            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper iMapper = config.CreateMapper();
            var dbSurveyor = iMapper.Map<Member>(value);

            // Both stamps are set in UTC after mapping, so they override any values the DTO
            // carried.
            dbSurveyor.CreatedDate = DateTime.UtcNow;
            dbSurveyor.UpdatedDate = DateTime.UtcNow;

            context.Members.Add(dbSurveyor);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            var existingCategory = context.Members.Find(id);
            if(existingCategory== null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            // The removal is only staged; the row stays in the database until Save or SaveAsync
            // runs on this instance.
            context.Members.Remove(existingCategory);
        }

        public int Update(MemberDTO value)
        {
            // The key comes from the DTO, and an unknown MemberID throws ApiException before any
            // mapping takes place.
            var existingCategory = context.Members.Find(value.MemberID);
            if (existingCategory == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.MemberID));
            }
            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper iMapper = config.CreateMapper();
            // Maps onto the already tracked entity instead of creating a new one, so SaveChanges
            // issues an update rather than an insert.
            iMapper.Map(value, existingCategory);

            existingCategory.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        public MemberDTO GetById(int id)
        {
            // Returns null when no member has this id.
            return All().Where(c => c.MemberID == id).FirstOrDefault();
        }

        public MemberDTO GetByKode(string kode)
        {
            // Kode must match exactly. If several rows share a Kode, which one is returned is not
            // fixed, because no order is applied, and null is returned when none match.
            return All().Where(c => c.Kode == kode).FirstOrDefault();
        }

        public List<MemberDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<MemberDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // Counts the whole table before the where filter or the keyword, to give the
            // unfiltered total.
            totalRecords = All().Count();
            var rows = (where == null) ? All() : All().Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                // A member is kept when the keyword is a substring of either Nama or Kode; for
                // example, "01" keeps a member whose Kode is "A01" even if its Nama lacks it.
                rows = rows.Where(x => x.Nama.Contains(keyword) || x.Kode.Contains(keyword));
            }

            // Counted after filtering but before Skip and Take, so it gives the filtered total
            // across all pages, not the size of one page.
            totalRecordsFiltered = rows.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses this text against MemberDTO properties, for example
                // "Nama asc".
                rows = rows.OrderBy(order);
            }
            else
            {
                // With no order given, the most recently created members come first, which gives
                // Skip and Take a defined order.
                rows = rows.OrderByDescending(c => c.CreatedDate);
            }

            return rows.Skip(skip).Take(pageSize).ToList();
        }

        public int Save()
        {
            // Commits all pending changes on this context, including removals staged by Delete,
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
