/*
 * Keeps SoalFile records for uploaded files together with the files on disk that they point to,
 * using one TELVILIOEntities context per instance. Most reads go through All, which limits rows to
 * one MemberID, while GetByUniqueID queries the table directly. Create maps a DTO to an entity
 * with AutoMapper and saves it. Update copies a few chosen fields by hand. Delete stages the row
 * removal for a later Save but deletes the physical file at once. GetFileType turns a file
 * extension into the integer code stored in FileType.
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
using System.IO;

namespace TELVILIO.Manager
{
    public class SoalFileManager : IDisposable
    {
        private readonly TELVILIOEntities context;

        public SoalFileManager()
        {
            this.context = new TELVILIOEntities();
        }

        public IQueryable<SoalFileDTO> All(int memberID)
        {
            // Returns a query that has not run yet, holding only this member's files, for other
            // methods or callers to narrow down further.
            return context.SoalFiles.Where(w=>w.MemberID== memberID).Select(f => new SoalFileDTO
            {
                SoalFileID = f.SoalFileID,
                Type = f.Type,
                FileType = f.FileType,
                TargetUrl = f.TargetUrl,
                Nama = f.Nama,
                UniqueID = f.UniqueID,
                FilePath = f.FilePath,
                WebPath = f.WebPath,
                CreatedBy = f.CreatedBy,
                CreatedDate = f.CreatedDate,
                UpdatedBy = f.UpdatedBy,
                UpdatedDate = f.UpdatedDate
            });
        }

        public int Create(SoalFileDTO value)
        {
            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MappingProfile>();
            });

            IMapper iMapper = config.CreateMapper();
            var dbSurveyor = iMapper.Map<SoalFile>(value);

            // Both stamps are set in UTC after mapping, so any values the DTO carried are
            // replaced.
            dbSurveyor.CreatedDate = DateTime.UtcNow;
            dbSurveyor.UpdatedDate = DateTime.UtcNow;

            context.SoalFiles.Add(dbSurveyor);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            var existingCategory = context.SoalFiles.Find(id);
            if(existingCategory== null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            // The row removal is only staged here, but the file below is removed from disk right
            // away, before any Save commits the row removal.
            context.SoalFiles.Remove(existingCategory);

            // File.Exists returns false for a null or missing path, so a record without a file on
            // disk only has its row removed.
            if (File.Exists(existingCategory.FilePath))
            {
                File.Delete(existingCategory.FilePath);
            }
        }

        public int Update(SoalFileDTO value)
        {
            var existingCategory = context.SoalFiles.Find(value.SoalFileID);
            if (existingCategory == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.SoalFileID));
            }

            // Only these four fields and the timestamp change; Nama, UniqueID, FilePath and
            // WebPath keep their stored values, so Update cannot move a file or rename it.
            existingCategory.Type = value.Type;
            existingCategory.FileType = value.FileType;
            existingCategory.TargetUrl = value.TargetUrl;
            existingCategory.UpdatedBy = value.UpdatedBy;
            existingCategory.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        public SoalFileDTO GetById(long id, int memberID)
        {
            // Returns null when the id is unknown or the file belongs to another member.
            return All(memberID).Where(c => c.SoalFileID == id).FirstOrDefault();
        }

        public SoalFileDTO GetByWebPath(string webPath, int memberID)
        {
            // WebPath must match exactly, and null is returned when none of this member's files
            // has that path.
            return All(memberID).Where(c => c.WebPath == webPath).FirstOrDefault();
        }

        public SoalFileDTO GetByUniqueID(string uniqueID)
        {
            // Unlike All, this query applies no MemberID filter, so a UniqueID is looked up across
            // every member's files; it repeats the same projection as All.
            return context.SoalFiles.Where(w => w.UniqueID == uniqueID).Select(f => new SoalFileDTO
            {
                SoalFileID = f.SoalFileID,
                Type = f.Type,
                FileType = f.FileType,
                TargetUrl = f.TargetUrl,
                Nama = f.Nama,
                UniqueID = f.UniqueID,
                FilePath = f.FilePath,
                WebPath = f.WebPath,
                CreatedBy = f.CreatedBy,
                CreatedDate = f.CreatedDate,
                UpdatedBy = f.UpdatedBy,
                UpdatedDate = f.UpdatedDate
            }).FirstOrDefault();
        }

        public List<SoalFileDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<SoalFileDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // Counted before the where filter, so it holds all of this member's files; this method
            // has no keyword step, and only where narrows the rows.
            totalRecords = All(memberID).Count();
            var rows = (where == null) ? All(memberID) : All(memberID).Where(where);
            // Counts the files that pass the where filter, before paging.
            totalRecordsFiltered = rows.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses the text against SoalFileDTO properties, for example
                // "Nama desc".
                rows = rows.OrderBy(order);
            }
            else
            {
                // With no order given, the newest files come first, which gives Skip and Take a
                // defined order.
                rows = rows.OrderByDescending(c => c.CreatedDate);
            }

            return rows.Skip(skip).Take(pageSize).ToList();
        }

        public int GetFileType(string fileType)
        {
            // Any extension not listed below falls back to 1.
            int fileTypeInt = 1;

            // Every dot is removed, not only a leading one: ".XLSX" becomes "XLSX", is lowercased
            // to "xlsx" and maps to 3, while "tar.gz" becomes "targz" and gets 1. A null argument
            // throws at this call.
            fileType = fileType.Replace(".", "");
            switch (fileType.ToLower())
            {
                case "xls":
                case "xlsx":
                    fileTypeInt = 3;
                    break;
                case "pdf":
                    fileTypeInt = 2;
                    break;
                case "mp3":
                    fileTypeInt = 5;
                    break;
            }

            return fileTypeInt;
        }

        public int Save()
        {
            // Commits pending changes on this context, including the row removals staged by
            // Delete, and returns the number of affected rows.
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
