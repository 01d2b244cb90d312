/*
 * Reads and writes ebook records and their attached files for one member through one Entity
 * Framework context that each manager instance creates for itself. All builds the member-scoped
 * query of view DTOs, joining optional academic year and class session rows and picking the cover
 * (type 1) and main file (type 2) names and paths. GetById, GetByKeyword and GetByFolder filter,
 * page or group that query. Create, CreateFileImage and Update save at once, while Delete and
 * DeleteFile only mark rows for removal, so callers must follow them with Save or SaveAsync on the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using TELVILIO.Database;
using TELVILIO.Common.Exceptions;
using TELVILIO.Manager.Models;
using System.Linq.Dynamic;

namespace TELVILIO.Manager
{
	public partial class EbookManager : IDisposable
	{
		/// <summary>
		/// Shared by every query and write of this instance, so rows that Delete or DeleteFile mark
		/// for removal are what a later Save on the same instance commits.
		/// </summary>
		private readonly TELVILIOEntities context;

		public EbookManager()
		{
			context = new TELVILIOEntities();
		}

		public IQueryable<EbookViewDTO> All(int memberID)
		{
			// The DefaultIfEmpty joins make academic year and class session optional: an ebook
			// without them still appears, with NamaTahunAjaran, Semester and NamaKelasSesi null,
			// which is why Semester is cast to int?.
			return from c in context.Ebooks
				   from t in context.TahunAjarans.Where(w => w.TahunAjaranID == c.TahunAjaranID).DefaultIfEmpty()
				   from k in context.KelasSesis.Where(w => w.KelasSesiID == c.KelasSesiID).DefaultIfEmpty()
				   where c.MemberID == memberID
				   select new EbookViewDTO
				   {
					   EbookID = c.EbookID,
					   PelajaranID = c.PelajaranID,
					   KelasID = c.KelasID,
					   Judul = c.Judul,
					   Deskripsi = c.Deskripsi,
					   Url = c.Url,
					   TahunAjaranID = c.TahunAjaranID,
					   MemberID = c.MemberID,
					   KelasSesiID = c.KelasSesiID,
					   NamaKelas = c.Kela.Nama,
					   NamaPelajaran = c.Pelajaran.Nama,
					   KodePelajaran = c.Pelajaran.Kode,
					   NamaTahunAjaran = t.Tahun,
					   Semester = (int?)t.Semester,
					   NamaKelasSesi = k.Nama,
					   NamaCover = c.EbookFiles.Where(f => f.Type == 1).Select(f => f.Nama).FirstOrDefault(),
					   WebPathCover = c.EbookFiles.Where(f => f.Type == 1).Select(f => f.WebPath).FirstOrDefault(),
					   NamaFile = c.EbookFiles.Where(f => f.Type == 2).Select(f => f.Nama).FirstOrDefault(),
					   WebPathFile = c.EbookFiles.Where(f => f.Type == 2).Select(f => f.WebPath).FirstOrDefault(),
					   CreatedBy = c.CreatedBy,
					   CreatedDate = c.CreatedDate,
					   UpdatedBy = c.UpdatedBy,
					   UpdatedDate = c.UpdatedDate
				   };
		}

		/// <summary>
		/// Not filtered by member; callers narrow it by EbookID or UniqueID.
		/// </summary>
		public IQueryable<EbookFileDTO> AllFile
		{
			get
			{
				var query = context.EbookFiles
					.Select(file => new EbookFileDTO
					{
						EbookFileID = file.EbookFileID,
						Type = file.Type,
						Nama = file.Nama,
						UniqueID = file.UniqueID,
						FilePath = file.FilePath,
						WebPath = file.WebPath,
						EbookID = file.EbookID
					});

				return query;
			}
		}

		public int Create(EbookCreateDTO value)
		{
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });
			var mapper = mapperConfiguration.CreateMapper();
			Ebook product = mapper.Map<Ebook>(value);
			// Only CreatedDate is stamped here; the other audit fields come from the mapped DTO.
			product.CreatedDate = DateTime.UtcNow;

			context.Ebooks.Add(product);
			context.SaveChanges();

			// SaveChanges fills the generated key into the entity, so the new id can be returned.
			return product.EbookID;
		}

		public long CreateFileImage(EbookFileDTO value)
		{
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });
			var mapper = mapperConfiguration.CreateMapper();
			EbookFile product = mapper.Map<EbookFile>(value);
			product.CreatedDate = DateTime.UtcNow;
			product.UpdatedDate = DateTime.UtcNow;

			context.EbookFiles.Add(product);
			context.SaveChanges();

			// Returns the parent ebook id from the input, not the key of the new file row.
			return value.EbookID;
		}

		public void Delete(long id)
		{
			Ebook product = context.Ebooks.Find(id);
			if (product == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", id));

			// The ebook's files are removed along with it; nothing reaches the database until Save
			// or SaveAsync runs.
			var fileData = context.EbookFiles.Where(x => x.EbookID == id).ToList();
			if(fileData.Count > 0)
            {
				context.EbookFiles.RemoveRange(fileData);
			}

			context.Ebooks.Remove(product);
		}

		public void DeleteFile(long ebookID, int type)
		{
			// Removes every file of the given type for the ebook, so type 1 clears all its covers;
			// a match with no rows removes nothing.
			var fileData = context.EbookFiles.Where(x => x.EbookID == ebookID && x.Type == type).ToList();
			if (fileData == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", ebookID));

			context.EbookFiles.RemoveRange(fileData);
		}

		public int Update(EbookUpdDTO value)
		{
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });

			var mapper = mapperConfiguration.CreateMapper();

			Ebook product = context.Ebooks.Find(value.EbookID);
			if (product == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", value.EbookID));

			// Mapping onto the tracked entity copies the DTO fields over it so SaveChanges writes
			// them; the return value is the count of rows written.
			mapper.Map(value, product);
			product.UpdatedDate = DateTime.UtcNow;

			return context.SaveChanges();
		}

		public EbookViewDTO GetById(long id, int memberID)
		{
			// Scoping through All means an ebook of another member gives null, not an error.
			EbookViewDTO qry = All(memberID).Where(c => c.EbookID == id).FirstOrDefault();
			if (qry == null)
				return null;
			
			// Paths from the file rows replace those projected by All only when a file of that
			// type exists.
			var datafile = AllFile.Where(q => q.EbookID == id).ToList();

			var fileCover = datafile.FirstOrDefault(q => q.Type == 1); if (fileCover != null) { qry.WebPathCover = fileCover.WebPath; }
			var fileSoal = datafile.FirstOrDefault(q => q.Type == 2); if (fileSoal != null) { qry.WebPathFile = fileSoal.WebPath; }

			return qry;
		}

		public EbookFileDTO GetFileImageByUniqueID(string uniqueID)
        {
			return AllFile.Where(c => c.UniqueID == uniqueID).FirstOrDefault();
		}

		public List<EbookViewDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<EbookViewDTO, bool>> where, string order, int skip, int pageSize, TELVILIO.Common.Models.CurrentUser currentUser, out int totalRecords, out int totalRecordsFiltered)
		{
			var memberID = currentUser.MemberID;
			// totalRecords counts all of the member's ebooks before any filter, while
			// totalRecordsFiltered counts them after the filter and the student restriction.
			totalRecords = All(memberID).Count();
			var qry = where == null ? All(memberID) : All(memberID).Where(where);

			// For role code S, the current user's student row sets the academic year, and only
			// ebooks of that year are kept.
			if (currentUser.RoleCode == "S")
            {
				var siswaInfo = context.Siswas.Where(s => s.SiswaID == currentUser.SiswaID).FirstOrDefault();
				var tahunAjaranId = siswaInfo.TahunAjaranID;
				qry = qry.Where(q => q.TahunAjaranID == tahunAjaranId);
			}

			totalRecordsFiltered = qry.Count();
			if (!string.IsNullOrWhiteSpace(order))
				qry = qry.OrderBy(order);
			else
				qry = qry.OrderByDescending(c => c.CreatedDate);

			// With skip 20 and pageSize 10 this returns rows 21 to 30 of the ordered result.
			var data = qry.Skip(skip).Take(pageSize).ToList();

			var ebookIds = data.Select(s => s.EbookID).ToList();
			// One query loads the files of every ebook on the page, and the loop below matches
			// them in memory rather than querying once per ebook.
			var datafile = AllFile.Where(q => ebookIds.Contains(q.EbookID)).ToList();

			foreach (var ebook in data)
            {
				var fileCover = datafile.FirstOrDefault(q => q.EbookID == ebook.EbookID && q.Type == 1); if (fileCover != null) { ebook.WebPathCover = fileCover.WebPath; }
				var fileSoal = datafile.FirstOrDefault(q => q.EbookID == ebook.EbookID && q.Type == 2); if (fileSoal != null) { ebook.WebPathFile = fileSoal.WebPath; }
			}

			return data;
		}

		public List<PelajaranEbookDTO> GetByFolder(System.Linq.Expressions.Expression<Func<EbookViewDTO, bool>> where, int memberID)
		{
			var qry = where == null ? All(memberID) : All(memberID).Where(where);

			qry = qry.OrderByDescending(c => c.CreatedDate);
			// The whole filtered set is loaded, and grouping and the per-subject lists are built
			// in memory.
			var data = qry.ToList();

			// One entry per distinct subject id, code and name; each then gets its ebooks, newest
			// first, because data keeps the order set above.
			var result = data.GroupBy(x => new { x.PelajaranID, x.KodePelajaran, x.NamaPelajaran }).Select(x => new PelajaranEbookDTO()
			{
				PelajaranID = x.Key.PelajaranID,
				PelajaranKode = x.Key.KodePelajaran,
				PelajaranNama = x.Key.NamaPelajaran
			}).ToList();

			result.ForEach(x =>
			{
				x.DataEbook = data.Where(y => y.PelajaranID == x.PelajaranID).ToList();
			});

			return result;
		}

		public int Save()
		{
			// Commits pending changes, such as removals from Delete and DeleteFile, and returns
			// the number of affected rows.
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
