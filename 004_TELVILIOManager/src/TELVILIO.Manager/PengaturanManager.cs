/*
 * Reads and writes per-member settings rows and their bank entries through one Entity Framework
 * context that lives as long as the manager. Reads build on All, which projects settings rows to
 * view DTOs filtered by member ID, so GetById, GetListBank and GetByKeyword are scoped to one
 * member. Create, Update and the bank methods map DTOs with an AutoMapper configuration rebuilt on
 * each call, stamp UTC times and save at once. Delete only marks the row, so a later Save,
 * SaveAsync or other saving call commits it.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using FluentValidation.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class PengaturanManager
    {
        /// <summary>
        /// Shared by every method, so tracked changes persist across calls and any SaveChanges call
        /// also commits earlier pending changes, such as a removal from Delete.
        /// </summary>
        private readonly TELVILIOEntities context;

        public PengaturanManager()
        {
            context = new TELVILIOEntities();
        }

        public IQueryable<PengaturanViewDTO> All(int memberID)
        {
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper();
            // The member filter runs on the projected query, so it is translated into the database
            // query and nothing executes until the result is enumerated.
            return context.Pengaturans.ProjectTo<PengaturanViewDTO>(mapper.ConfigurationProvider).Where(q => q.MemberID == memberID).AsQueryable();
        }

        #region -- Public Method --
        public int Create(PengaturanDTO value)
        {
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper();

            Pengaturan data = mapper.Map<Pengaturan>(value);
            // A new row gets the same creation and update time; Update later refreshes only
            // UpdatedDate.
            data.CreatedDate = DateTime.UtcNow;
            data.UpdatedDate = DateTime.UtcNow;

            context.Pengaturans.Add(data);

            // Returns the count of rows written, for example 1 for a lone insert, more if other
            // changes were pending.
            return context.SaveChanges();
        }
        public int CreateBank(PengaturanBankDTO value)
        {
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper();

            PengaturanBank data = mapper.Map<PengaturanBank>(value);
            data.CreatedDate = DateTime.UtcNow;

            context.PengaturanBanks.Add(data);

            return context.SaveChanges();
        }
        public void Delete(long id)
        {
            // Find looks up by primary key, first among tracked entities, then in the database,
            // with no member check.
            var toDelete = context.Pengaturans.Find(id);
            if (toDelete == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            // Not saved here; the removal waits for the next SaveChanges.
            context.Pengaturans.Remove(toDelete);
        }
        public int DeleteBank(int id, int memberID)
        {
            // Ownership is checked through the parent settings row, so a bank ID belonging to
            // another member yields the same not-found exception as a missing one.
            var toDelete = context.PengaturanBanks.FirstOrDefault(x => x.PengaturanBankID == id && x.Pengaturan.MemberID == memberID);
            if (toDelete == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            context.PengaturanBanks.Remove(toDelete);

            return context.SaveChanges();
        }
        public int Update(PengaturanDTO value)
        {
            Pengaturan data = context.Pengaturans.Find(value.PengaturanID);
            if (data == null)
            {
                throw new ApiException($"Data with id:{value.PengaturanID} does not exists");
            }

            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper();
            // Copies DTO values onto the tracked entity, so change tracking sees the modified
            // properties and no Add or Attach is needed.
            mapper.Map(value, data);
            data.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Get By Member Id
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public PengaturanViewDTO GetById(int memberID)
        {
            // With no ordering, which row is first is left to the database if a member has several
            // settings rows.
            return All(memberID).FirstOrDefault();
        }
        public PublicInfoDTO GetByMemberKode(string memberKode)
        {
            var member = context.Members.FirstOrDefault(q => q.Kode == memberKode);
            int? memberID = member?.MemberID;
            // An unknown code leaves memberID null, and when no settings row matches, the call
            // ends in the not-found exception below.
            Pengaturan data = context.Pengaturans.FirstOrDefault(q => q.MemberID == memberID);
            if (data == null)
            {
                throw new ApiException($"Data with code:{memberKode} does not exists");
            }

            // Only the four follower counts are exposed to the public result.
            var result = new PublicInfoDTO();

            result.FollowerInstagram = data.FollowerInstagram;
            result.FollowerTiktok = data.FollowerTiktok;
            result.FollowerTwitter = data.FollowerTwitter;
            result.SubscriberYoutube = data.SubscriberYoutube;

            return result;
        }
        /// <summary>
        /// Get By Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public PengaturanViewDTO GetById(int id, int memberID)
        {
            return All(memberID).Where(c => c.PengaturanID == id).FirstOrDefault();
        }
        public object GetAppConfig(int memberID)
        {
            string appConfig = context.Pengaturans.FirstOrDefault(q => q.MemberID == memberID)?.AppConfig;
            if (!string.IsNullOrEmpty(appConfig))
            {
                // Without a target type, Json.NET returns a JSON token tree such as a JObject;
                // null or empty config returns null instead.
                return JsonConvert.DeserializeObject(appConfig);
            }

            return null;
        }
        public List<PengaturanBankViewDTO> GetListBank(int memberID)
        {
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper();

            // A member without settings gets an empty list rather than an exception; otherwise
            // banks are filtered by that settings ID.
            PengaturanViewDTO pengaturan = this.All(memberID).FirstOrDefault();
            if (pengaturan == null)
            {
                return new List<PengaturanBankViewDTO>();
            }

            return context.PengaturanBanks.ProjectTo<PengaturanBankViewDTO>(mapper.ConfigurationProvider).Where(q => q.PengaturanID == pengaturan.PengaturanID).AsQueryable().ToList();
        }
        /// <summary>
        /// Get All By Keyword
        /// </summary>
        /// <returns>List of Pengaturan</returns>
        public List<PengaturanDTO> GetByKeyword(Expression<Func<PengaturanDTO, bool>> where,
                        string order, int skip, int pageSize, int memberID, out int totalRecords,
                        out int totalRecordsFiltered)
        {
            IQueryable<PengaturanDTO> data;

            // Counts before and after the filter feed paging totals: with 10 rows, a filter
            // matching 4, skip 0 and pageSize 2, the totals are 10 and 4 and two rows return.
            totalRecords = All(memberID).Count();

            if (where != null)
            {
                data = All(memberID).Where(where).AsQueryable();
            }
            else
            {
                data = All(memberID).AsQueryable();
            }

            totalRecordsFiltered = data.Count();

            // The order string is parsed by System.Linq.Dynamic; without it, newest rows come
            // first, and an order is needed because Entity Framework rejects Skip on an unsorted
            // query.
            if (!String.IsNullOrWhiteSpace(order))
                data = data.OrderBy(order);
            else

                data = data.OrderByDescending(t => t.CreatedDate);

            return data.Skip(skip).Take(pageSize).ToList();
        }
        /// <summary>
        /// Save data to database
        /// </summary>
        /// <returns>number of changes</returns>
        public int Save()
        {
            // Commits every pending change on the shared context, including removals from Delete.
            return context.SaveChanges();
        }

        /// <summary>
        /// Save data to database
        /// </summary>
        /// <returns>number of changes</returns>
        public async Task<int> SaveAsync()
        {
            int result = await context.SaveChangesAsync();
            return result;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
