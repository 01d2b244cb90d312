/*
 * Keeps one member's uploaded-file records, each with a disk path, a web path and a unique ID,
 * through an Entity Framework context the instance creates and keeps. Lookups project rows to
 * OtherFileDTO and are limited to one member, except the unique-ID lookup, which searches across
 * members. Create and Update save at once. Delete removes the disk file straight away but only
 * marks the row, so Save or SaveAsync must follow on the same instance. GetFileType turns a file
 * extension into a numeric type code.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class OtherFileManager
    {
        private readonly TELVILIOEntities context;
        public OtherFileManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Returns a deferred query for the member; the callers below add their filters and paging
        /// before it runs.
        /// </summary>
        public IQueryable<OtherFileDTO> All(int memberID)
        {
            return context.OtherFiles.Where(w => w.MemberID == memberID)
                            .Select(f => new OtherFileDTO
                            {
                                OtherFileID = f.OtherFileID,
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
                                UpdatedDate = f.UpdatedDate,
                            });
        }

        /// <summary>
        /// Builds a mapper on each call, stamps both dates in UTC and returns the number of rows
        /// saved, not the new ID.
        /// </summary>
        public int Create(OtherFileDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = iMapper.Map<OtherFile>(value);

            item.CreatedDate = DateTime.UtcNow;
            item.UpdatedDate = DateTime.UtcNow;

            context.OtherFiles.Add(item);
            return context.SaveChanges();
        }

        /// <summary>
        /// Throws ApiException for an unknown ID. Otherwise the row is only marked for removal, and
        /// the disk file is deleted at once.
        /// </summary>
        public void Delete(long id)
        {
            var item = context.OtherFiles.Find(id);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            //delete 
            context.OtherFiles.Remove(item);

            // File.Exists returns false for a null or missing path, so the row is still marked for
            // removal when there is no file.
            if (File.Exists(item.FilePath))
            {
                File.Delete(item.FilePath);
            }
        }

        /// <summary>
        /// Only Type, FileType, TargetUrl and UpdatedBy are copied, so the name, paths and unique
        /// ID cannot be changed here. UpdatedDate is set to UTC now no matter what the DTO holds.
        /// </summary>
        public int Update(OtherFileDTO value)
        {
            var item = context.OtherFiles.Find(value.OtherFileID);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.OtherFileID));
            }

            item.Type = value.Type;
            item.FileType = value.FileType;
            item.TargetUrl = value.TargetUrl;
            item.UpdatedBy = value.UpdatedBy;
            item.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        public OtherFileDTO GetById(long id, int memberID)
        {
            return All(memberID).Where(c => c.OtherFileID == id).FirstOrDefault();
        }

        /// <summary>
        /// Needs an exact web path match within the member; null when there is none.
        /// </summary>
        public OtherFileDTO GetByWebPath(string webPath, int memberID)
        {
            return All(memberID).Where(c => c.WebPath == webPath).FirstOrDefault();
        }

        /// <summary>
        /// Has no member filter, so a file of any member with this unique ID can come back. Null
        /// when there is no match.
        /// </summary>
        public OtherFileDTO GetByUniqueID(string uniqueID)
        {
            return context.OtherFiles.Where(w => w.UniqueID == uniqueID)
                            .Select(f => new OtherFileDTO
                            {
                                OtherFileID = f.OtherFileID,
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
                                UpdatedDate = f.UpdatedDate,
                            }).FirstOrDefault();
        }
        
        /// <summary>
        /// totalRecords counts all of the member's files, and totalRecordsFiltered counts those
        /// that match where. A page of pageSize items starting after skip is then returned, so skip
        /// 10 with pageSize 10 gives items 11 to 20.
        /// </summary>
        public List<OtherFileDTO> GetByKeyword(Expression<Func<OtherFileDTO, bool>> where, string order, int skip, int pageSize, int memberID, 
                                        out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();

            var q = where == null
                    ? All(memberID)
                    : All(memberID).Where(where);

            totalRecordsFiltered = q.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The Dynamic LINQ order string, such as "Nama asc", is parsed at run time, and an
                // unknown property throws.
                q = q.OrderBy(order);
            }
            else
            {
                // Newest files come first by default; the ordering must exist before Skip.
                q = q.OrderByDescending(c => c.CreatedDate);
            }

            return q.Skip(skip).Take(pageSize).ToList();
        }
        
        /// <summary>
        /// Runs at once and returns all of the member's files with this type code, or an empty
        /// list.
        /// </summary>
        public List<OtherFileDTO> GetByType(int type, int memberID)
        {
            return All(memberID).Where(q => q.Type == type).ToList();
        }

        /// <summary>
        /// Maps an extension to a code: xls or xlsx give 3, pdf gives 2, and anything else gives 1.
        /// For example, ".PDF" becomes "PDF", is lower-cased to "pdf" and returns 2. A null
        /// argument throws at Replace.
        /// </summary>
        public int GetFileType(string fileType)
        {
            int tp = 1;

            // Removes every dot, not just a leading one, so "x.ls" is also read as xls and returns
            // 3.
            fileType = fileType.Replace(".", "");
            switch (fileType.ToLower())
            {
                case "xls":
                case "xlsx":
                    tp = 3;
                    break;
                case "pdf":
                    tp = 2;
                    break;
            }
            return tp;
        }

        /// <summary>
        /// Commits pending changes, including rows marked by Delete, and returns the number of rows
        /// affected.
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
