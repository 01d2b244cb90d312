/*
 * Creates, updates, deletes and pages TahunAjaran rows for one member through a TELVILIOEntities
 * context owned by the manager. Reads go through All, which filters by MemberID and projects to
 * TahunAjarDTO inside the query. Writes map the DTO to the entity with MappingProfile, stamp UTC
 * dates and run a FluentValidation rule set before touching the context. Create and Update save at
 * once, but Delete only marks the row, so the caller must follow it with Save or SaveAsync.
 */
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Dynamic;
using System.Threading.Tasks;
using TELVILIO.Common;
using TELVILIO.Manager.Validations;
using TELVILIO.Common.Exceptions;
using AutoMapper;
using System.Net.Mail;
using Newtonsoft.Json;
using TELVILIO.Mongo;
using TELVILIO.Mongo.Entities;

namespace TELVILIO.Manager
{
    public class TahunAjarManager
    {

        /// <summary>
        /// One context lives for the manager's lifetime, so tracked changes from any method stay
        /// pending until the next SaveChanges.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly TahunAjaranValidator validator;

        public TahunAjarManager()
        {
            context = new TELVILIOEntities();
            validator = new TahunAjaranValidator();
        }

        /// <summary>
        /// Returns a deferred query, so GetById, GetByKode and GetByKeyword add their filters and
        /// the database runs a single query.
        /// </summary>
        public IQueryable<TahunAjarDTO> All(int memberID)
        {
            return context.TahunAjarans.Where(s => s.MemberID == memberID)
                .Select(s => new TahunAjarDTO
                {
                    TahunAjaranID = s.TahunAjaranID,
                    Kode = s.Kode,
                    Semester = s.Semester,
                    StatusID = s.StatusID,
                    Tahun = s.Tahun,
                    CreatedBy = s.CreatedBy,
                    CreatedDate = s.CreatedDate,
                    UpdatedBy = s.UpdatedBy,
                    UpdatedDate = s.UpdatedDate
                });
        }

        public int Create(TahunAjarDTO value)
        {
            // A new mapper configuration is built on each call from MappingProfile.
            var config = new MapperConfiguration(cfg => {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();

            var newData = mapper.Map<TahunAjaran>(value);
            // Both dates are set after mapping, so they override any dates the DTO carried.
            newData.CreatedDate = DateTime.UtcNow;
            newData.UpdatedDate = DateTime.UtcNow;

            // A failed "creating" rule set throws before Add, so nothing is left in the context.
            ValidationResult results = validator.Validate(newData, ruleSet: "creating");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            context.TahunAjarans.Add(newData);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            // Find looks up by primary key only, with no MemberID check.
            var oData = context.TahunAjarans.Find(id);
            if (oData == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));

            ValidationResult results = validator.Validate(oData, ruleSet: "deleting");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            // The row is only marked for removal here. It is deleted on a later Save or SaveAsync.
            context.TahunAjarans.Remove(oData);
        }

        public int Update(TahunAjarDTO value)
        {
            var oData = context.TahunAjarans.Find(value.TahunAjaranID);
            if (oData == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.TahunAjaranID));

            var config = new MapperConfiguration(cfg => {
                cfg.AddProfile(new MappingProfile());
            });
            IMapper mapper = config.CreateMapper();
            // Copies the DTO members onto the tracked entity in place, including same-named
            // members such as CreatedDate and CreatedBy.
            mapper.Map(value, oData);
            oData.UpdatedDate = DateTime.UtcNow;

            ValidationResult results = validator.Validate(oData, ruleSet: "updating");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            return context.SaveChanges();
        }

        /// <summary>
        /// The lookup stays within memberID, and it returns null when no row matches.
        /// </summary>
        public TahunAjarDTO GetById(long id, int memberID)
        {
            return All(memberID)
                .Where(c => c.TahunAjaranID == id).FirstOrDefault();
        }

        public TahunAjarDTO GetByKode(string kode, int memberID)
        {
            return All(memberID)
                .Where(c => c.Kode == kode).FirstOrDefault();
        }

        /// <summary>
        /// totalRecords counts all of the member's rows, and totalRecordsFiltered counts them after
        /// where. order is a dynamic LINQ string such as "Tahun desc". When order is blank, the
        /// newest CreatedDate comes first. With skip 20 and pageSize 10, rows 21 to 30 are
        /// returned.
        /// </summary>
        public List<TahunAjarDTO> GetByKeyword(Expression<Func<TahunAjarDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();
            var data = where == null ? All(memberID) : All(memberID).Where(where);
            totalRecordsFiltered = data.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                data = data.OrderBy(order);
            }
            else
            {
                data = data.OrderByDescending(c => c.CreatedDate);
            }

            return data.Skip(skip).Take(pageSize).ToList();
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
