/*
 * Stores university passing-grade records for a member, each with a list of faculty and major
 * detail rows. All and GetByKeyword read parent rows as member-scoped DTO queries, and
 * GetDetailByKeyword pages detail rows across the member. Create and Update map DTOs onto entities
 * with an AutoMapper configuration built per call from MappingProfile, and they write parent and
 * details in one SaveChanges. Update also syncs the detail list by adding, editing and removing
 * rows to match the DTO, while Delete only marks the parent for removal and needs a later Save.
 */
using TELVILIO.Database;
using System;
using System.Data.Entity;
using AutoMapper;
using TELVILIO.Manager.Models;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Collections.Generic;
using TELVILIO.Common.Exceptions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class PassingGradeManager
    {

        /// <summary>
        /// Shared by every query and write; a Delete is written only by a later Save through this
        /// same context.
        /// </summary>
        private readonly TELVILIOEntities context;

        public PassingGradeManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Get all data as queryable by member ID
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public IQueryable<PassingDTO> All(int memberID)
        {
            // Unexecuted query of parent rows only; detail rows are not loaded into the DTO here.
            return context.Passings.Where(s => s.MemberID == memberID)
                                    .Select(s => new PassingDTO
                                    {
                                        PassingID = s.PassingID,
                                        NamaUniversitas = s.NamaUniversitas,
                                        BiayaHidup = s.BiayaHidup,
                                        BiayaKost = s.BiayaKost,
                                        UangMasuk= s.UangMasuk,
                                        Akreditasi = s.Akreditasi,
                                        Kota = s.Kota,
                                        Type = s.Type,
                                        SumberData = s.SumberData,
                                        StatusID = s.StatusID,
                                        CreatedBy = s.CreatedBy,
                                        CreatedDate = s.CreatedDate,
                                        UpdatedBy = s.UpdatedBy,
                                        UpdatedDate = s.UpdatedDate,
                                        MemberID = s.MemberID
                                    });
        }

        /// <summary>
        /// Create new Passing from given DTO
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(PassingDTO value)
        {
            // One timestamp is reused for the parent's created and updated dates and each detail's
            // created date, so a record and its details carry the same time.
            var utcNow = DateTime.UtcNow;
            var config = new MapperConfiguration(cfg =>
             {
                 cfg.AddProfile<MappingProfile>();
             });
            IMapper mapper = config.CreateMapper();

            var passingData = mapper.Map<Passing>(value);
            passingData.CreatedDate = utcNow;
            passingData.UpdatedDate = utcNow;

            context.Passings.Add(passingData);

            // Create PassingDetail
            if (value.DataPassingDetail != null)
            {
                // A null or empty detail list creates only the parent row.
                foreach (var item in value.DataPassingDetail)
                {
                    var passingDetailData = mapper.Map<PassingDetail>(item);
                    // Each detail takes MemberID and PassingID from the parent DTO, not from the
                    // item, and its creator is the parent's UpdatedBy; UpdatedDate stays null
                    // until a later edit.
                    passingDetailData.MemberID = value.MemberID;
                    passingDetailData.PassingID = value.PassingID;
                    passingDetailData.Jurusan = item.Jurusan;
                    passingDetailData.Fakultas = item.Fakultas;
                    passingDetailData.PassingGrade = item.PassingGrade;
                    passingDetailData.CreatedBy = value.UpdatedBy;
                    passingDetailData.CreatedDate = utcNow;
                    passingDetailData.UpdatedDate = null;
                    context.PassingDetails.Add(passingDetailData);
                }
            }
            
            // Parent and details are written in one SaveChanges, and its count includes every row,
            // so a parent with three details and nothing else pending returns 4.
            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, using hard delete
        /// </summary>
        /// <param name="id"></param>
        public void Delete(long id)
        {
            // Found by key alone, with no member check; a missing ID raises ApiException.
            Passing soal = context.Passings.Find(id);
            if (soal == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            // Only marks the row as deleted in the context; nothing is written until Save or
            // SaveAsync runs.
            context.Passings.Remove(soal);
        }

        /// <summary>
        /// Update Passing From given DTO
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(PassingDTO value)
        {
            var passing = context.Passings.Find(value.PassingID);


            if (passing == null)
            {
                throw new ApiException($"Data with id:{value.PassingID} does not exists");
            }

            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });
            IMapper mapper = config.CreateMapper();
            // Maps the DTO onto the tracked entity, so mapped fields overwrite the stored ones
            // before UpdatedDate is reset.
            mapper.Map(value, passing);
            passing.UpdatedDate = DateTime.UtcNow;

            // A null detail list leaves every stored detail untouched, because both the sync loop
            // and the removal loop below are skipped.
            if (value.DataPassingDetail != null)
            foreach (var item in value.DataPassingDetail)
            {
                // A positive ID means an existing detail; it changes only if it exists and belongs
                // to both this member and this passing, and any other ID is silently skipped.
                if (item.PassingDetailID > 0)
                {
                    var passingdetail = context.PassingDetails.Find(item.PassingDetailID);
                                        
                    if (passingdetail != null && passingdetail.MemberID == value.MemberID && passingdetail.PassingID == value.PassingID)
                    {
                        // Created fields are saved before mapping and restored after, so whatever
                        // the mapping writes to them is discarded.
                        var createdBy = passingdetail.CreatedBy;
                        var createdDate = passingdetail.CreatedDate;
                        mapper.Map(item, passingdetail);
                        passingdetail.MemberID = value.MemberID;
                        passingdetail.CreatedBy = createdBy;
                        passingdetail.CreatedDate = createdDate;
                        passingdetail.UpdatedBy = value.UpdatedBy;
                        passingdetail.UpdatedDate = DateTime.UtcNow;
                    }
                }
                else
                {
                    // IDs of 0 or less become new rows; their PassingID comes from the mapped item
                    // alone and their MemberID from the parent.
                    var passingdetail = mapper.Map<PassingDetail>(item);
                    passingdetail.MemberID = value.MemberID;
                    passingdetail.CreatedBy = value.CreatedBy;
                    passingdetail.CreatedDate = DateTime.UtcNow;
                    passingdetail.UpdatedBy = value.UpdatedBy;
                    passingdetail.UpdatedDate = DateTime.UtcNow;
                    context.PassingDetails.Add(passingdetail);
                }
            }

            // find all detail by id, check if exists, if not then remove.
            if (value.DataPassingDetail != null)
            foreach (var item in context.PassingDetails.Where(x => x.PassingID == value.PassingID))
            {

                // Each stored detail of this passing whose ID is absent from the DTO list is
                // removed; new items carry ID 0 and never match. With stored 5, 6 and 7 and a DTO
                // list of 5 plus a new item, 5 is updated, one row is added, and 6 and 7 are
                // removed.
                var checkdetail = value.DataPassingDetail.Where(x => x.PassingDetailID == item.PassingDetailID).FirstOrDefault();
                if (checkdetail == null)
                {
                    var passingdetail = context.PassingDetails.Find(item.PassingDetailID);
                    context.PassingDetails.Remove(passingdetail);
                }
            }

            // Parent edits and all detail updates, additions and removals are written by this
            // single SaveChanges.
            return context.SaveChanges();

            
        }

        /// <summary>
        /// Get Passing By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public PassingDTO GetById(long id, int memberID)
        {
            // Member-scoped through All, so another member's ID yields null.
            var model = All(memberID).Where(c => c.PassingID == id).FirstOrDefault();
            
            return model;
        }

        public List<PassingDetailDTO> GetDetailByKeyword(Expression<Func<PassingDetailDTO, bool>> where,
                                                  string keyword,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // Reads details of every passing of the member; narrowing to one passing is left to
            // the where expression.
            var find = context.PassingDetails.Where(x =>x.MemberID == memberID)
                                            .Select(c => new PassingDetailDTO {
                                                PassingDetailID = c.PassingDetailID,
                                                PassingID = c.PassingID,
                                                Fakultas = c.Fakultas,
                                                Jurusan = c.Jurusan,
                                                PassingGrade = c.PassingGrade,
                                                BiayaKuliah1 = c.BiayaKuliah1,
                                                BiayaKuliah2 = c.BiayaKuliah2,
                                                BiayaKuliah3 = c.BiayaKuliah3,
                                                BiayaKuliah4 = c.BiayaKuliah4,
                                                BiayaKuliah5 = c.BiayaKuliah5,
                                                UangMasukMandiri = c.UangMasukMandiri,
                                                UangSemesterMandiri = c.UangSemesterMandiri,
                                                Kategori = c.Kategori,
                                                SumberData = c.SumberData
            });
            
            find = where == null ? find : find.Where(where);

            // Unlike GetByKeyword, totalRecords here is counted after where is applied, and
            // totalRecordsFiltered after the Jurusan keyword as well.
            totalRecords = find.Count();

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Whitespace-only keywords are ignored here because of IsNullOrWhiteSpace.
                find = find.Where(x => x.Jurusan.Contains(keyword));
            }

            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                find = find.OrderBy(order);
            }
            else
            {
                // Default order is newest detail ID first; a sort is always set because Entity
                // Framework only allows Skip on sorted queries.
                find = find.OrderByDescending(c => c.PassingDetailID);
            }

            return find.Skip(skip).Take(pageSize).ToList();

        }

        /// <summary>
        /// Get Passing filtered by keyword
        /// </summary>
        /// <param name="where"></param>
        /// <param name="keyword"></param>
        /// <param name="order"></param>
        /// <param name="skip"></param>
        /// <param name="pageSize"></param>
        /// <param name="memberID"></param>
        /// <param name="totalRecords"></param>
        /// <param name="totalRecordsFiltered"></param>
        /// <returns></returns>
        public List<PassingDTO> GetByKeyword(Expression<Func<PassingDTO, bool>> where,
                                                  string keyword,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // totalRecords counts all of the member's passings before where; the keyword matches
            // NamaUniversitas, and a whitespace keyword still filters because only empty strings
            // are skipped.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                find = find.Where(x => x.NamaUniversitas.Contains(keyword));
            }
            totalRecordsFiltered = find.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // order is a System.Linq.Dynamic string such as "Kota asc"; the default is newest
                // CreatedDate first.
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
            // Commits everything tracked by the context, including a pending Delete.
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
            // Only suppresses finalization; the context is not released here.
            GC.SuppressFinalize(this);
        }
    }
}
