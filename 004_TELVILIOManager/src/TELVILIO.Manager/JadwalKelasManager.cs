/*
 * Manages class schedule entries for a member and records attendance for each student per entry,
 * using one Entity Framework context per instance plus a SiswaManager for the student roster. All
 * projects the member's schedules into DTOs carrying the names of teacher, branch, subject, class
 * and optional syllabus. GetById adds the attendance list, and GetByKeyword filters and pages the
 * query. Create, CreateMultipleAsync, PostAbsensi and Update save at once, while Delete only marks
 * the row and needs a later Save or SaveAsync on the same instance.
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
using TELVILIO.Common.Models;

namespace TELVILIO.Manager
{
	public partial class JadwalKelasManager : IDisposable
	{
		private readonly TELVILIOEntities context;
		/// <summary>
		/// Supplies the class-session roster when a schedule has no stored attendance rows yet.
		/// </summary>
		private readonly SiswaManager siswaManager;

		public JadwalKelasManager()
		{
			context = new TELVILIOEntities();
			siswaManager = new SiswaManager();
		}

		public IQueryable<JadwalKelasDTO> All(int memberID)
		{
			// Syllabus is joined with DefaultIfEmpty so schedules without one still appear, with
			// null syllabus names; the other names come through navigation properties.
			return from c in context.JadwalKelas
				   from s in context.Silabus.Where(w => w.SilabusID == c.SilabusID).DefaultIfEmpty()
				   where c.MemberID == memberID
				   select new JadwalKelasDTO
				   {
					   JadwalKelasID = c.JadwalKelasID,
					   CabangID = c.CabangID,
					   KelasSesiID = c.KelasSesiID,
					   PelajaranID = c.PelajaranID,
					   PengajarID = c.PengajarID,
					   Durasi = c.Durasi,
					   Tanggal = c.Tanggal,
					   Ref = c.Ref,
					   RevisiTanggal = c.RevisiTanggal,
					   StatusID = c.StatusID,
					   MetodeID = c.MetodeID,
					   SilabusID = c.SilabusID,
					   Catatan = c.Catatan,
					   NamaPengajar = c.Pengajar.Nama,
					   NamaCabang = c.Cabang.Nama,
					   NamaPelajaran = c.Pelajaran.Nama,
					   NamaKelas = c.KelasSesi.Kela.Nama,
					   NamaSilabus = s.Nama,
					   KodePelajaran = c.Pelajaran.Kode,
					   PelajaranNama = c.Pelajaran.Nama,
					   PelajaranKode = c.Pelajaran.Kode,
					   PengajarNama = c.Pengajar.Nama,
					   CabangNama = c.Cabang.Nama,
					   KelasSesiNama = c.KelasSesi.Nama,
					   SilabusNama = s.Nama,
					   MemberID = c.MemberID,
					   CreatedBy = c.CreatedBy,
					   CreatedDate = c.CreatedDate,
					   UpdatedBy = c.UpdatedBy,
					   UpdatedDate = c.UpdatedDate
				   };
		}

		public int Create(JadwalKelasDTO value)
		{
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });
			var mapper = mapperConfiguration.CreateMapper();
			JadwalKela product = mapper.Map<JadwalKela>(value);
			product.CreatedDate = DateTime.UtcNow;
			product.UpdatedDate = DateTime.UtcNow;

			context.JadwalKelas.Add(product);
			// Returns the number of rows saved, not the new id.
			return context.SaveChanges();
		}

		public async Task<int> CreateMultipleAsync(List<JadwalKelasDTO> values, CurrentUser user)
        {
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });
			var mapper = mapperConfiguration.CreateMapper();

			foreach(var item in values)
            {
				// Audit fields and MemberID come from the current user and override whatever the
				// mapped DTO held.
				JadwalKela product = mapper.Map<JadwalKela>(item);
				product.CreatedBy = user.UserID;
				product.UpdatedBy = user.UserID;
				product.MemberID = user.MemberID;
				product.CreatedDate = DateTime.UtcNow;
				product.UpdatedDate = DateTime.UtcNow;

				context.JadwalKelas.Add(product);
			}			

			// All items are added first and saved in one call, so an empty list saves nothing and
			// returns 0.
			return await context.SaveChangesAsync();
		}

		public int PostAbsensi(JadwalKelasDTO value, int? userID)
		{
			JadwalKela product = context.JadwalKelas.Find(value.JadwalKelasID);
			if (product == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", value.JadwalKelasID));

			// Only the method, syllabus and note of the schedule change here; its other fields
			// stay as stored.
			product.MetodeID = value.MetodeID;
			product.SilabusID = value.SilabusID;
			product.Catatan = value.Catatan;
			product.UpdatedBy = userID;
			product.UpdatedDate = DateTime.UtcNow;

			// Upsert per student: a row is looked up by the item's own JadwalKelasID and SiswaID,
			// added when missing and updated otherwise.
			foreach (var item in value.SiswaAbsensi)
            {
				var siswaAbsensi = context.JadwalKelasAbsensis.Where(x => x.JadwalKelasID == item.JadwalKelasID && x.SiswaID == item.SiswaID).FirstOrDefault();
				if(siswaAbsensi == null)
                {
					context.JadwalKelasAbsensis.Add(new JadwalKelasAbsensi
					{
						JadwalKelasID = item.JadwalKelasID,
						SiswaID = item.SiswaID,
						Absen = item.Absen,
						Sikap = item.Sikap,
						PostTest = item.PostTest,
						Saran = item.Saran,
						MemberID = product.MemberID,
						CreatedBy = userID,
						CreatedDate = DateTime.UtcNow,
						UpdatedBy = userID,
						UpdatedDate = DateTime.UtcNow
					});
                }
                else
                {
					siswaAbsensi.JadwalKelasID = item.JadwalKelasID;
					siswaAbsensi.Absen = item.Absen;
					siswaAbsensi.Sikap = item.Sikap;
					siswaAbsensi.PostTest = item.PostTest;
					siswaAbsensi.Saran = item.Saran;
					siswaAbsensi.UpdatedBy = userID;
					siswaAbsensi.UpdatedDate = DateTime.UtcNow;
				}				
			}

			// The schedule change and every attendance insert and update are committed together by
			// this one call.
			return context.SaveChanges();
		}

		public void Delete(long id)
		{
			JadwalKela product = context.JadwalKelas.Find(id);
			if (product == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", id));

			// Not written until Save or SaveAsync is called on this instance.
			context.JadwalKelas.Remove(product);
		}

		public int Update(JadwalKelasDTO value)
		{
			var mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); });

			var mapper = mapperConfiguration.CreateMapper();

			JadwalKela product = context.JadwalKelas.Find(value.JadwalKelasID);
			if (product == null)
				throw new ApiException(string.Format("Data with id:{0} does not exists", value.JadwalKelasID));

			// Copies the DTO fields over the tracked entity; the count of rows written is
			// returned.
			mapper.Map(value, product);
			product.UpdatedDate = DateTime.UtcNow;

			return context.SaveChanges();
		}

		public JadwalKelasDTO GetById(long id, int memberID)
		{
			JadwalKelasDTO qry = All(memberID).Where(c => c.JadwalKelasID == id).FirstOrDefault();
			if (qry == null)
				return null;

			// Stored attendance rows come first, sorted by student name.
			qry.SiswaAbsensi = context.JadwalKelasAbsensis.Include("Siswa").Where(x => x.JadwalKelasID == id).Select(j => new SiswaAbsenDTO
				{
					JadwalKelasAbsensiID = j.JadwalKelasAbsensiID,
					SiswaID = j.SiswaID,
					JadwalKelasID = (int)id,					
					NIS = j.Siswa.NIS,
					Nama = j.Siswa.Nama,
					Absen = j.Absen,
					Sikap = j.Sikap,
					PostTest = j.PostTest,
					Saran = j.Saran
				}).OrderBy(x => x.Nama).ToList();

            // When none are stored, the roster of students in the schedule's class session is
            // returned with empty attendance fields and no JadwalKelasAbsensiID, so attendance can
            // be entered the first time.
            if (qry.SiswaAbsensi == null || qry.SiswaAbsensi.Count == 0)
            {
				qry.SiswaAbsensi = siswaManager.AllDto(memberID).Where(x => x.KelasSesiID == qry.KelasSesiID).Select(j => new SiswaAbsenDTO
				{
					SiswaID = j.SiswaID,
					JadwalKelasID = (int)id,
					NIS = j.NIS,
					Nama = j.Nama
				}).OrderBy(x => x.Nama).ToList();
			}

			return qry;
		}

		public List<JadwalKelasDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<JadwalKelasDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
		{
			// totalRecords counts all of the member's schedules and totalRecordsFiltered counts
			// them after the filter, the pair a paged grid needs.
			totalRecords = All(memberID).Count();
			var qry = where == null ? All(memberID) : All(memberID).Where(where);

			totalRecordsFiltered = qry.Count();
			if (!string.IsNullOrWhiteSpace(order))
				qry = qry.OrderBy(order);
			else
				qry = qry.OrderByDescending(c => c.Tanggal);

			return qry.Skip(skip).Take(pageSize).ToList();
		}

		public int Save()
		{
			// Commits pending changes, such as a removal from Delete, and returns the affected row
			// count.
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
