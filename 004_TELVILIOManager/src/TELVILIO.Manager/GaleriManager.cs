/*
 * Reads and writes one member's galleries and their image files through an Entity Framework
 * context that the instance creates and keeps. Queries are projected to DTOs and left as
 * IQueryable, so callers and GetByKeyword can add filters, ordering and paging that run in the
 * database. Create, CreateFileImage and Update save at once. Delete and DeleteImage only mark rows
 * for removal, so Save or SaveAsync must then be called on the same instance. DeleteImage also
 * deletes the file from disk straight away.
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
    public class GaleriManager
    {
        /// <summary>
        /// Every method of this instance shares this context, so removals marked by Delete or
        /// DeleteImage wait here until Save is called on the same object.
        /// </summary>
        private readonly TELVILIOEntities context;
        public GaleriManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Returns a deferred query that runs only when the caller enumerates or counts it.
        /// GaleriFiles on the DTO is not set here; GetById fills it.
        /// </summary>
        public IQueryable<GaleriDTO> All(int memberID)
        {
            return context.Galeris.Include("GeleriFile")
                            .Where(w => w.MemberID == memberID)
                            .Select(c => new GaleriDTO
                            {
                                GaleriID = c.GaleriID,
                                Nama = c.Nama,
                                Type = c.Type,
                                CreatedBy = c.CreatedBy,
                                CreatedDate = c.CreatedDate,
                                UpdatedBy = c.UpdatedBy,
                                UpdatedDate = c.UpdatedDate,
                            });
        }

        /// <summary>
        /// Projects every gallery file with no member filter; the lookups below narrow it by ID or
        /// unique ID.
        /// </summary>
        public IQueryable<GaleriFileDTO> AllFile
        {
            get
            {
                return context.GaleriFiles.Select(image => new GaleriFileDTO
                {
                    GaleriFileID = image.GaleriFileID,
                    GaleriID = image.GaleriID,
                    Nama = image.Nama,
                    UniqueID = image.UniqueID,
                    FilePath = image.FilePath,
                    WebPath = image.WebPath
                });
            }
        }

        /// <summary>
        /// Builds a mapper from MappingProfile on each call, stamps both dates with the current UTC
        /// time and saves. The result is the row count from SaveChanges, not the new ID.
        /// </summary>
        public int Create(GaleriDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = iMapper.Map<Galeri>(value);

            item.CreatedDate = DateTime.UtcNow;
            item.UpdatedDate = DateTime.UtcNow;

            context.Galeris.Add(item);
            return context.SaveChanges();
        }

        /// <summary>
        /// Unlike Create, returns the generated key, which Entity Framework writes back onto the
        /// entity once SaveChanges has inserted it.
        /// </summary>
        public long CreateFileImage(GaleriFileDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = iMapper.Map<GaleriFile>(value);

            item.CreatedDate = DateTime.UtcNow;
            item.UpdatedDate = DateTime.UtcNow;

            context.GaleriFiles.Add(item);
            context.SaveChanges();

            return item.GaleriFileID;
        }

        /// <summary>
        /// Throws ApiException when no gallery has this ID. Otherwise it only marks the row as
        /// deleted, and nothing reaches the database until Save or SaveAsync runs on this same
        /// instance.
        /// </summary>
        public void Delete(long id)
        {
            var item = context.Galeris.Find(id);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            //delete 
            context.Galeris.Remove(item);
        }
        
        /// <summary>
        /// The mapper copies the DTO onto the tracked entity, so the change tracker sees each
        /// changed property and SaveChanges writes it. UpdatedDate is then reset to UTC now.
        /// </summary>
        public int Update(GaleriDTO value)
        {
            IMapper iMapper = new MapperConfiguration(cfg => {
                cfg.AddProfile<MappingProfile>();
            }).CreateMapper();
            var item = context.Galeris.Find(value.GaleriID);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.GaleriID));
            }

            iMapper.Map(value, item);
            item.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Null is returned when the ID is missing or belongs to another member. When the gallery
        /// is found, a second query loads that gallery's file rows into GaleriFiles.
        /// </summary>
        public GaleriDTO GetById(long id, int memberID)
        {
            var galeri = All(memberID).Where(c => c.GaleriID == id).FirstOrDefault();
            if (galeri != null)
            {
                galeri.GaleriFiles = context.GaleriFiles.Where(x => x.GaleriID == galeri.GaleriID).ToList();
            }
            return galeri;
        }
        
        /// <summary>
        /// The disk file is deleted at once, while the row is removed only when Save later runs on
        /// this instance.
        /// </summary>
        public void DeleteImage(long id)
        {
            var item = context.GaleriFiles.Find(id);
            if (item == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            //delete 
            context.GaleriFiles.Remove(item);
            // File.Exists returns false for a null or missing path, so a row with no file on disk
            // is still marked for removal without error.
            if (System.IO.File.Exists(item.FilePath))
            {
                System.IO.File.Delete(item.FilePath);
            }
        }

        public GaleriFileDTO GetFileImageByID(long id)
        {
            // FirstOrDefault yields null when no file has this ID.
            return AllFile.Where(c => c.GaleriFileID == id).FirstOrDefault();
        }
        
        public GaleriFileDTO GetFileImageByUniqueID(string uniqueID)
        {
            // Null when no file carries this unique ID.
            return AllFile.Where(c => c.UniqueID == uniqueID).FirstOrDefault();
        }

        /// <summary>
        /// Serves paged listings. totalRecords counts all of the member's galleries, and
        /// totalRecordsFiltered counts those that match where; both are equal when where is null.
        /// One page is then returned, so skip 20 with pageSize 10 gives items 21 to 30 of the
        /// ordered result.
        /// </summary>
        public List<GaleriDTO> GetByKeyword(Expression<Func<GaleriDTO, bool>> where, string order, int skip, int pageSize, int memberID, 
                                        out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();

            var q = where == null
                    ? All(memberID)
                    : All(memberID).Where(where);

            totalRecordsFiltered = q.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // order is a Dynamic LINQ string such as "Nama desc", parsed at run time, so an
                // unknown property name throws when the query is built.
                q = q.OrderBy(order);
            }
            else
            {
                // With no order string the newest galleries come first. Entity Framework needs an
                // ordering before Skip.
                q = q.OrderByDescending(c => c.CreatedDate);
            }

            return q.Skip(skip).Take(pageSize).ToList();
        }


        /// <summary>
        /// Commits pending changes, including removals marked by Delete and DeleteImage, and
        /// returns the number of rows affected.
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
