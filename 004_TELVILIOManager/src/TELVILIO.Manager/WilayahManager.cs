/*
 * Manages Wilayah rows, which are not scoped by member, arranged in four levels by Jenis (1 to 4)
 * and linked to parent rows through KodeProvinsi, KodeKabupaten and KodeKecamatan. All projects
 * each row to WilayahDTO together with a text label for its level. The lookup methods build on All
 * to list one level, or the children of one parent code, sorted by Nama. Create, Update and Delete
 * copy fields by hand, check the "creating", "updating" or "deleting" rule set, and save at once,
 * returning the SaveChanges count.
 */
using TELVILIO.Common;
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
using TELVILIO.Mongo.Entities;

using TELVILIO.Manager.Validations;
using TELVILIO.Common.Exceptions;
using TELVILIO.Mongo;
using AutoMapper;

namespace TELVILIO.Manager
{
    public class WilayahManager
    {
        private readonly TELVILIOEntities context;
        private readonly WilayahValidator validator;

        public WilayahManager()
        {
            context = new TELVILIOEntities();
            validator = new WilayahValidator();
        }

        /// <summary>
        /// JenisNama is computed in the query. 1 gives "Provinsi", 2 gives "Kabupaten/Kota" and 3
        /// gives "Kecamatan". Any other value, such as 0 or 5, falls through to "Desa/Kelurahan".
        /// </summary>
        public IQueryable<WilayahDTO> All()
        {
            return context.Wilayahs
              .Select(w => new WilayahDTO
              {
                  WilayahID = w.WilayahID,
                  Kode = w.Kode,
                  Nama = w.Nama,
                  Jenis = w.Jenis,
                  KodeProvinsi = w.KodeProvinsi,
                  KodeKabupaten = w.KodeKabupaten,
                  KodeKecamatan = w.KodeKecamatan,
                  JenisNama = w.Jenis == 1 ? "Provinsi" : w.Jenis == 2 ? "Kabupaten/Kota" : w.Jenis == 3 ? "Kecamatan" : "Desa/Kelurahan"
              });
        }

        public int Create(WilayahDTO value)
        {
            // WilayahID is not copied, so the value in the DTO is ignored on create.
            Wilayah newData = new Wilayah
            {
                Kode = value.Kode,
                Nama = value.Nama,
                Jenis = value.Jenis,
                KodeProvinsi = value.KodeProvinsi,
                KodeKabupaten  = value.KodeKabupaten,
                KodeKecamatan = value.KodeKecamatan,
            };
            
            // Validation runs before Add, so an invalid row never reaches the context.
            ValidationResult results = validator.Validate(newData, ruleSet: "creating");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            context.Wilayahs.Add(newData);
            return context.SaveChanges();
        }

        public int Update(WilayahDTO value)
        {
            var oData = context.Wilayahs.Find(value.WilayahID);
            if (oData == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.WilayahID));

            // Every editable field is overwritten, including with null, while WilayahID stays as
            // it was found.
            oData.Kode = value.Kode;
            oData.Nama = value.Nama;
            oData.Jenis = value.Jenis;
            oData.KodeProvinsi = value.KodeProvinsi;
            oData.KodeKabupaten = value.KodeKabupaten;
            oData.KodeKecamatan = value.KodeKecamatan;

            ValidationResult results = validator.Validate(oData, ruleSet: "updating");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            return context.SaveChanges();
        }

        /// <summary>
        /// Unlike TahunAjarManager.Delete, this method saves at once, and it returns the number of
        /// entries written.
        /// </summary>
        public int Delete(long id)
        {
            var oData = context.Wilayahs.Find(id);
            if (oData == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));

            ValidationResult results = validator.Validate(oData, ruleSet: "deleting");
            if (!results.IsValid)
                throw new ApiException(string.Format(results.ToString()));

            context.Wilayahs.Remove(oData);
            return context.SaveChanges();
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public WilayahDTO GetById(long id)
        {
            return All().Where(w => w.WilayahID == id).FirstOrDefault();
        }
        
        public WilayahDTO GetByKode(string kode)
        {
            return All().Where(w => w.Kode == kode).FirstOrDefault();
        }

        /// <summary>
        /// Matches one exact level and sorts by Nama. GetProvinsi passes 1.
        /// </summary>
        public List<WilayahDTO> GetByJenis(byte jenis)
        {
            return All().Where(w => w.Jenis == jenis).OrderBy(w => w.Nama).ToList();
        }

        public List<WilayahDTO> GetProvinsi()
        {
            return GetByJenis(1);
        }

        /// <summary>
        /// Returns only level 2 rows whose KodeProvinsi equals the argument. The next two methods
        /// repeat this one level down, as level 3 by KodeKabupaten and level 4 by KodeKecamatan.
        /// </summary>
        public List<WilayahDTO> GetKabupatenByProvinsi(string kodeProvinsi)
        {
            return All().Where(w => w.Jenis == 2 && w.KodeProvinsi == kodeProvinsi).OrderBy(w => w.Nama).ToList();
        }

        public List<WilayahDTO> GetKecamatanByKabupaten(string kodeKabupaten)
        {
            return All().Where(w => w.Jenis == 3 && w.KodeKabupaten == kodeKabupaten).OrderBy(w => w.Nama).ToList();
        }

        public List<WilayahDTO> GetDesaByKecamatan(string kodeKecamatan)
        {
            return All().Where(w => w.Jenis == 4 && w.KodeKecamatan == kodeKecamatan).OrderBy(w => w.Nama).ToList();
        }

        /// <summary>
        /// totalRecords ignores both where and keyword, while totalRecordsFiltered reflects both.
        /// When order is blank, rows sort by level, then by Nama.
        /// </summary>
        public List<WilayahDTO> GetByKeyword(Expression<Func<WilayahDTO, bool>> where, string order, int skip, int pageSize, string keyword, out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All().Count();
            var data = where == null ? All() : All().Where(where);

            if (!String.IsNullOrEmpty(keyword))
            {
                // A non-empty keyword keeps rows whose Nama or Kode contains it as a substring. It
                // is applied before the filtered count is taken.
                data = data.Where(x => x.Nama.Contains(keyword) || x.Kode.Contains(keyword));
            }

            totalRecordsFiltered = data.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                data = data.OrderBy(order);
            }
            else
            {
                data = data.OrderBy(w => w.Jenis).ThenBy(w => w.Nama);
            }

            // Paging comes after the sort. With skip 0 and pageSize 25, the first 25 sorted rows
            // are returned.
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
