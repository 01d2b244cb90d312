/*
 * Manages Paket records and their PaketPelajaran child rows for one member through a single Entity
 * Framework context kept for the manager's lifetime. Reads go through All, which filters by member
 * and projects into PaketDTO, and GetById, GetPaketByPaketPelajaranID and GetByKeyword build on
 * it. Create and Update save immediately. Delete only marks rows for removal, so the caller must
 * follow it with Save or SaveAsync on the same instance. Update matches the stored lesson rows
 * against the incoming list by PaketPelajaranID and removes, edits or inserts each one.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
	public class PaketManager : IDisposable
	{
		/// <summary>
		/// Every query and pending change in this class shares this one context, which is what lets
		/// Delete's removals be committed later through Save.
		/// </summary>
		private readonly TELVILIOEntities context;

		public PaketManager()
		{
			this.context = new TELVILIOEntities();
		}

		public IQueryable<PaketDTO> All(int memberID)
		{
			return this.context.Pakets.Where(s => s.MemberID == memberID).Select(s => new PaketDTO
			{
				PaketID = s.PaketID,
				Nama = s.Nama,
                Deskripsi = s.Deskripsi,
                UrlVideo = s.UrlVideo,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                UpdatedBy = s.UpdatedBy,
                UpdatedDate = s.UpdatedDate,
            });
		}

		public int Create(PaketDTO value)
		{
            var datetimeNow = DateTime.UtcNow;

			var mapper = new MapperConfiguration(cfg =>
			{
				cfg.AddProfile<MappingProfile>();
			}).CreateMapper();

            var data = mapper.Map<Paket>(value);
			data.CreatedDate = datetimeNow;
			data.UpdatedDate = datetimeNow;

            // Each lesson entry takes its member and audit users from the parent and the same
            // timestamp, so the parent and its children share one CreatedDate.
            foreach (var item in value.DataPaketPelajaran)
            {
                var mappingpelajaran = mapper.Map<PaketPelajaran>(item);
                mappingpelajaran.MemberID = data.MemberID;
                mappingpelajaran.CreatedBy = data.CreatedBy;
                mappingpelajaran.CreatedDate = datetimeNow;
                mappingpelajaran.UpdatedBy = data.UpdatedBy;
                mappingpelajaran.UpdatedDate = datetimeNow;
                this.context.PaketPelajarans.Add(mappingpelajaran);
            }

            this.context.Pakets.Add(data);
			this.context.SaveChanges();

			// PaketID is read only after SaveChanges, which writes a database-generated key back
			// onto the tracked entity.
			return data.PaketID;
		}

		public void Delete(long id)
		{
			var existing = this.context.Pakets.Find(id);

			if (existing == null)
			{
				throw new ApiException(string.Format("Data with id:{0} does not exists", id));
			}

            // The child lesson rows are removed along with the parent; nothing is written until
            // Save or SaveAsync runs on this same instance.
            var existingPelajaran = this.context.PaketPelajarans.Where(x => x.PaketID == existing.PaketID).ToList();
            this.context.PaketPelajarans.RemoveRange(existingPelajaran);
			this.context.Pakets.Remove(existing);

        }

        public int Update(PaketDTO value)
		{
            var datetimeNow = DateTime.UtcNow;

			var mapper = new MapperConfiguration(cfg =>
			{
				cfg.AddProfile<MappingProfile>();
			}).CreateMapper();

			var existing = this.context.Pakets.Find(value.PaketID);

			if (existing == null)
			{
				throw new ApiException(string.Format("Data with id:{0} does not exists", value.PaketID));
            }
            existing.Nama = value.Nama;
            existing.Deskripsi = value.Deskripsi;
            existing.UrlVideo = value.UrlVideo;
            existing.UpdatedBy = value.UpdatedBy;
            existing.UpdatedDate = datetimeNow;


            // In the first pass, any stored lesson row whose PaketPelajaranID is absent from the
            // incoming list is deleted. For example, with stored rows 5 and 6 and an incoming list
            // of 6 plus one new entry with ID 0, row 5 is removed, row 6 is edited below and the
            // new entry is inserted.
            foreach (var item in this.context.PaketPelajarans.Where(x => x.PaketID == existing.PaketID).ToList())
            {
                if (value.DataPaketPelajaran.FirstOrDefault(x => x.PaketPelajaranID == item.PaketPelajaranID) == null)
                {
                    this.context.PaketPelajarans.Remove(item);
                }
            }

            var insertData = new List<PaketPelajaran>();
			foreach (var item in value.DataPaketPelajaran)
			{ 
				// Find matches on PaketPelajaranID alone, and an ID with no row, such as 0 for a
				// new entry, takes the insert branch.
				var paketPelajaran = this.context.PaketPelajarans.Find(item.PaketPelajaranID);

				if (paketPelajaran != null)
				{
					paketPelajaran.PelajaranID = item.PelajaranID;
					paketPelajaran.Seq = item.Seq;
					paketPelajaran.TipeSkor = item.TipeSkor;
					paketPelajaran.Durasi = item.Durasi;
                    paketPelajaran.Istirahat = item.Istirahat;

                    paketPelajaran.MemberID = existing.MemberID;
                    paketPelajaran.UpdatedBy = existing.UpdatedBy;
                    paketPelajaran.UpdatedDate = datetimeNow;
                }
				else
				{
					var mappingpelajaran = mapper.Map<PaketPelajaran>(item);
					mappingpelajaran.MemberID = existing.MemberID;
                    mappingpelajaran.TipeSkor = item.TipeSkor;
					mappingpelajaran.CreatedBy = existing.UpdatedBy;
					mappingpelajaran.CreatedDate = datetimeNow;
					mappingpelajaran.UpdatedBy = existing.UpdatedBy;
					mappingpelajaran.UpdatedDate = datetimeNow;
                    insertData.Add(mappingpelajaran);
				}
			}

			this.context.PaketPelajarans.AddRange(insertData);

			// Returns the number of entries SaveChanges wrote: the parent plus each removed,
			// edited and inserted lesson row.
			int result = this.context.SaveChanges();

			return result;
		}

		public PaketDTO GetPaketByPaketPelajaranID(int? id, int memberID)
		{
			var existingPaketPelajaran = this.context.PaketPelajarans.Find(id);
			return this.All(memberID).FirstOrDefault(p => p.PaketID == existingPaketPelajaran.PaketID);
		}

		public PaketDTO GetById(int id, int memberID)
		{

			// The header comes from All, so it is scoped to memberID, and its lesson list is then
			// loaded by PaketID in a second query.
			var model = this.All(memberID).Where(c => c.PaketID == id).FirstOrDefault();

			// JumlahSoal here is counted live from the Soals navigation, unlike
			// GetPaketPelajaranById, which reads the stored column.
			model.DataPaketPelajaran = this.context.PaketPelajarans.Include("Pelajaran").Include("Soal").Where(z => z.PaketID == id).Select(x => new PaketPelajaranDTO
			{
				Seq = x.Seq,
				Durasi = x.Durasi,
                Istirahat = x.Istirahat,
				PaketID = x.PaketID,
				PelajaranID = x.PelajaranID,
				PaketPelajaranID = x.PaketPelajaranID,
				NamaPelajaran = x.Pelajaran.Nama,
				KodePelajaran = x.Pelajaran.Kode,
                TipeSkor = x.TipeSkor,
                Passing = x.Pelajaran.NilaiPassing,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                UpdatedBy = x.UpdatedBy,
                UpdatedDate = x.UpdatedDate,
                JumlahSoal = x.Soals.Count(),
            }).ToList();
            return model;
		}

		public PaketPelajaranDTO GetPaketPelajaranById(long id)
		{
			// Returns one lesson row with its Pelajaran and Paket details, or null when nothing
			// matches, looked up by ID with no member filter. JumlahSoal comes from the stored
			// column that SoalManager.UpdateCountSoal maintains, and it reads as 0 when null.
			var model = this.context.PaketPelajarans

				.Include("Pelajaran")
				.Include("Paket")

				.Where(z => z.PaketPelajaranID == id).Select(x => new PaketPelajaranDTO
				{
					Seq = x.Seq,
					Durasi = x.Durasi,
                    Istirahat = x.Istirahat,
					PaketID = x.PaketID,
					KodePelajaran = x.Pelajaran.Kode,
					PelajaranID = x.PelajaranID,
					PaketPelajaranID = x.PaketPelajaranID,
					NamaPelajaran = x.Pelajaran.Nama,
					NamaPaket = x.Paket.Nama,
					TipeSkor = x.TipeSkor,
					DeskripsiPaket = x.Paket.Deskripsi,
					Passing = x.Pelajaran.NilaiPassing,
					IndukPertanyaan = x.IndukPertanyaan,
					FileAudio = x.FileAudio,
					CreatedBy = x.CreatedBy,
					CreatedDate = x.CreatedDate,
					UpdatedBy = x.UpdatedBy,
					UpdatedDate = x.UpdatedDate,
					JumlahSoal = x.JumlahSoal ?? 0,	
					Jenis = x.Jenis
				}).FirstOrDefault();
			return model;
		}

		public List<PaketDTO> GetByKeyword(Expression<Func<PaketDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
		{
			var data = where == null ? this.All(memberID) : this.All(memberID).Where(where);
			if (!String.IsNullOrEmpty(keyword))
			{
				data = data.Where(x => x.Nama.Contains(keyword));
			};
			// Both totals are the count after the where and keyword filters, taken before paging,
			// so they describe the whole filtered set.
			totalRecordsFiltered = data.Count();
			totalRecords = totalRecordsFiltered;
			if (!string.IsNullOrWhiteSpace(order))
			{
				// order is a System.Linq.Dynamic string such as "Nama desc". Without one, the
				// newest CreatedDate comes first.
				data = data.OrderBy(order);
			}
			else
			{
				data = data.OrderByDescending(c => c.CreatedDate);
			}

            var result = data.Skip(skip).Take(pageSize).ToList();
            // JumlahPelajaran is filled after paging with one count query per returned Paket, so a
            // page of 10 runs 10 extra queries.
            foreach (var item in result)
            {
                item.JumlahPelajaran = this.context.PaketPelajarans.Where(x => x.PaketID == item.PaketID).Count();
            }
            return result;
		}

		public int Save()
		{
			return this.context.SaveChanges();
		}

		public async Task<int> SaveAsync()
		{
			return await this.context.SaveChangesAsync();
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
