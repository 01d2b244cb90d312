/*
 * Manages Soal rows through a single Entity Framework context kept for the manager's lifetime, and
 * keeps the stored JumlahSoal count on their PaketPelajaran up to date. Reads go through All,
 * which filters by member and adds PaketID and TipeSkor from the parent PaketPelajaran;
 * GetByKeyword, GetById and GetByPaketId build on it, while GetSimple projects a shorter shape.
 * Create, BulkInsert, Update and UpdateCountSoal save at once. Delete only marks the row, so Save
 * or SaveAsync must follow on the same instance.
 */
namespace TELVILIO.Manager
{
	using AutoMapper;
	using TELVILIO.Common.Exceptions;
	using TELVILIO.Common.Models;
	using TELVILIO.Database;
	using TELVILIO.Manager.Models;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Data.Entity;
	using System.Linq.Dynamic;
	using System.Linq.Expressions;
	using System.Threading.Tasks;

	public class SoalManager : IDisposable
	{
		private readonly TELVILIOEntities context;

		public SoalManager()
		{
			this.context = new TELVILIOEntities();
		}

		public IQueryable<SoalDTO> All(int memberID)
		{
			// PaketID and TipeSkor are read through the PaketPelajaran navigation, so filters on
			// PaketID run in the database.
			return this.context.Soals.Where(s => s.MemberID == memberID).Select(s => new SoalDTO
			{
				SoalID = s.SoalID,
				PaketPelajaranID = s.PaketPelajaranID,
				Jenis = s.Jenis,
				Pertanyaan = s.Pertanyaan,
				Pembahasan = s.Pembahasan,
				Jawaban = s.Jawaban,
				UrlFile = s.UrlFile,
				UrlVideo = s.UrlVideo,
				UrlPDF = s.UrlPDF,
				Bab = s.Bab,
				Pilihan1 = s.Pilihan1,
				Pilihan2 = s.Pilihan2,
				Pilihan3 = s.Pilihan3,
				Pilihan4 = s.Pilihan4,
				Pilihan5 = s.Pilihan5,
				Pilihan6 = s.Pilihan6,
				Pilihan7 = s.Pilihan7,
				Pilihan8 = s.Pilihan8,
				Pilihan9 = s.Pilihan9,
				SkorBenar = s.SkorBenar,
				SkorSalah = s.SkorSalah,
				SkorKosong = s.SkorKosong,
				SkorPilihan1 = s.SkorPilihan1,
				SkorPilihan2 = s.SkorPilihan2,
				SkorPilihan3 = s.SkorPilihan3,
				SkorPilihan4 = s.SkorPilihan4,
				SkorPilihan5 = s.SkorPilihan5,
				SkorPilihan6 = s.SkorPilihan6,
				SkorPilihan7 = s.SkorPilihan7,
				SkorPilihan8 = s.SkorPilihan8,
				SkorPilihan9 = s.SkorPilihan9,
				JawabanEsai = s.JawabanEsai,
				LabelBenar = s.LabelBenar,
				LabelSalah = s.LabelSalah,
				FileAudio = s.FileAudio,
				CreatedBy = s.CreatedBy,
				CreatedDate = s.CreatedDate,
				UpdatedBy = s.UpdatedBy,
				UpdatedDate = s.UpdatedDate,
				PaketID = s.PaketPelajaran.PaketID,
				TipeSkor = s.PaketPelajaran.TipeSkor,
				Keterangan = s.Keterangan,
				LabelPernyataan = s.LabelPernyataan
			});
		}

		public int Create(SoalDTO value)
		{
			var datetimeNow = DateTime.UtcNow;

			var mapper = new MapperConfiguration(cfg =>
			{
				cfg.AddProfile<MappingProfile>();
			}).CreateMapper();

			// Unlike BulkInsert, this method takes the member and audit users from the DTO as
			// mapped and sets only the two dates here.
			var data = mapper.Map<Soal>(value);
			data.CreatedDate = datetimeNow;
			data.UpdatedDate = datetimeNow;

			this.context.Soals.Add(data);

			int result = this.context.SaveChanges();

			return result;
		}

		/// <summary>
		/// Every row shares one timestamp and the caller's MemberID and UserID, which override any
		/// values in the DTOs. The rows go in with a single SaveChanges, so the batch is written
		/// together, and the return value is the number of rows written.
		/// </summary>
		public int BulkInsert(List<SoalDTO> values, CurrentUser currentUser)
		{
			var datetimeNow = DateTime.UtcNow;

			var mapper = new MapperConfiguration(cfg =>
			{
				cfg.AddProfile<MappingProfile>();
			}).CreateMapper();

			foreach (var item in values)
			{
				var data = mapper.Map<Soal>(item);
				data.MemberID = currentUser.MemberID;
				data.CreatedBy = currentUser.UserID;
				data.CreatedDate = datetimeNow;
				data.UpdatedBy = currentUser.UserID;
				data.UpdatedDate = datetimeNow;
				this.context.Soals.Add(data);
			}

			var result = this.context.SaveChanges();

			return result;
		}

		public void Delete(long id)
		{
			var existingTopik = this.context.Soals.Find(id);

			if (existingTopik == null)
			{
				throw new ApiException(string.Format("Data with id:{0} does not exists", id));
			}

			// The removal is only marked here and reaches the database at the next Save or
			// SaveAsync.
			this.context.Soals.Remove(existingTopik);
		}

		public int Update(SoalDTO value)
		{
			var mapper = new MapperConfiguration(cfg =>
			{
				cfg.AddProfile<MappingProfile>();
			}).CreateMapper();

			var existingTopik = this.context.Soals.Find(value.SoalID);

			if (existingTopik == null)
			{
				throw new ApiException(string.Format("Data with id:{0} does not exists", value.SoalID));
			}

			// Mapping onto the tracked entity copies the DTO's mapped fields over the stored ones.
			// UpdatedDate is set afterwards so that the server time wins.
			mapper.Map(value, existingTopik);
			existingTopik.UpdatedDate = DateTime.UtcNow;
			int result = this.context.SaveChanges();

			return result;
		}

		/// <summary>
		/// Recounts the Soal rows for the lesson in the database and stores the result in
		/// JumlahSoal. Because the count queries the store, call this after the inserts or deletes
		/// have been saved; a pending Delete is not counted out.
		/// </summary>
		public int UpdateCountSoal(int paketPelajaranID, CurrentUser user)
		{
			var existingPaketPelajaran = this.context.PaketPelajarans.Where(q => q.PaketPelajaranID == paketPelajaranID).FirstOrDefault();
			if (existingPaketPelajaran == null)
			{
				throw new ApiException(string.Format("Data paket pelajaran tidak ditemukan !", paketPelajaranID));
			}

			int jumlahSoal = this.context.Soals.Where(q => q.PaketPelajaranID == paketPelajaranID).Count();

			existingPaketPelajaran.JumlahSoal = jumlahSoal;
			existingPaketPelajaran.UpdatedBy = user.UserID;
			existingPaketPelajaran.UpdatedDate = DateTime.UtcNow;

			var result = this.context.SaveChanges();
			return result;

		}

		public SoalDTO GetById(long id, int memberID)
		{
			return this.All(memberID).Where(c => c.SoalID == id).FirstOrDefault();
		}

		public List<SoalDTO> GetByKeyword(Expression<Func<SoalDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
		{
			var data = where == null ? this.All(memberID) : this.All(memberID).Where(where);
			// Both totals equal the filtered count taken before paging, and the default order is
			// newest CreatedDate first.
			totalRecordsFiltered = data.Count();
			totalRecords = totalRecordsFiltered;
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

		public List<SoalDTO> GetSimple(Expression<Func<SoalDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
		{
			// Projects a lighter row that keeps only the leading part of Pertanyaan. Its default
			// order below is SoalID ascending, unlike GetByKeyword.
			var data = this.context.Soals.Where(s => s.MemberID == memberID).Select(s => new SoalDTO
			{
				SoalID = s.SoalID,
				PaketPelajaranID = s.PaketPelajaranID,
				Jenis = s.Jenis,
				Bab = s.Bab,
				Pertanyaan = s.Pertanyaan.Substring(0, 100),
				Jawaban = s.Jawaban,
				JawabanEsai = s.JawabanEsai,
				CreatedBy = s.CreatedBy,
				CreatedDate = s.CreatedDate,
				UpdatedBy = s.UpdatedBy,
				UpdatedDate = s.UpdatedDate,
			});

			data = where == null ? data : data.Where(where);
			totalRecordsFiltered = data.Count();
			totalRecords = totalRecordsFiltered;
			if (!string.IsNullOrWhiteSpace(order))
			{
				data = data.OrderBy(order);
			}
			else
			{
				data = data.OrderBy(c => c.SoalID);
			}

			return data.Skip(skip).Take(pageSize).ToList();
		}

		public int GetTotal(int paketPelajaranId)
		{
			// Counts by PaketPelajaranID alone, without the member filter that All applies.
			return this.context.Soals.Where(c => c.PaketPelajaranID == paketPelajaranId).Count();
		}

		public List<SoalDTO> GetByPaketId(int paketId, int memberID)
		{
			// PaketID here is the parent PaketPelajaran's PaketID taken from All, so this returns
			// every Soal across all lessons of one Paket for the member.
			return this.All(memberID).Where(c => c.PaketID == paketId).ToList();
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

		private string MapJawaban(SoalDTO soal)
		{
			string jawaban = string.Empty;

			switch (soal.Jenis)
			{
				case (int)Enum.JenisSoalEnum.PGComplex:
				case (int)Enum.JenisSoalEnum.JawabanGanda:
					string[] jawabanPilgan = soal.JawabanEsai.Split(',');
					break;
			}

			return jawaban;
		}
	}
}
