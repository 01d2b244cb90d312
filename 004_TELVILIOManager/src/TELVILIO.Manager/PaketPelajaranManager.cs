/*
 * Reads and updates PaketPelajaran rows, projecting each one with names and details from its
 * Pelajaran and Paket into PaketPelajaranDTO. The member-scoped query from All feeds GetById and
 * GetPilihan. GetById additionally looks up a SoalFiles row to attach the audio file's name.
 * Update maps and saves at once, while GetJumlahSoalByPaketPelajaranIds reads a few columns
 * directly for a list of IDs.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace TELVILIO.Manager
{
    public class PaketPelajaranManager
    {
        private readonly TELVILIOEntities context;

        public PaketPelajaranManager()
        {
            context = new TELVILIOEntities();
        }

        public IQueryable<PaketPelajaranDTO> All(int memberId)
        {
            // Passing is taken from the linked Pelajaran's NilaiPassing. A null JumlahSoal is
            // reported as 0.
            return context.PaketPelajarans.Include("Pelajaran").Include("Paket")
                .Where(z => z.MemberID == memberId)
                .Select(x => new PaketPelajaranDTO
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
                    Jenis = x.Jenis,
                    JumlahSoal = x.JumlahSoal ?? 0
                });
        }

        public PaketPelajaranDTO GetById(long id, int memberID)
        {
            var result = All(memberID).Where(c => c.PaketPelajaranID == id).FirstOrDefault();

            // The second lookup runs only when a row was found and it carries a FileAudio value.
            if (result != null && result.FileAudio != null)
            {
                // FileAudio is matched against SoalFiles.UniqueID. When no file matches,
                // FileAudioNama keeps its default.
                var audio = context.SoalFiles
                                .Where(x => x.UniqueID == result.FileAudio)
                                .FirstOrDefault();

                if (audio != null)
                {
                    result.FileAudioNama = audio.Nama;
                }
            }

            return result;
        }
        
        public List<PaketPelajaranDTO> GetPilihan(int jadwalUjianID, int memberID)
        {
            // First finds the Paket linked to the given JadwalUjian, then selects that Paket's
            // entries whose Jenis equals the Pilihan enum value.
            var paketID = context.JadwalUjians.Where(q => q.JadwalUjianID == jadwalUjianID).FirstOrDefault().PaketID;

            var result = All(memberID).Where(c => c.PaketID == paketID && c.Jenis == (int)Enum.PaketPelajaranJenisEnum.Pilihan).ToList();

            return result;
        }

        public int Update(PaketPelajaranDTO value)
        {
            var now = DateTime.UtcNow;
            // The mapper is built from MappingProfile on every call.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();

            var result = context.PaketPelajarans.Find(value.PaketPelajaranID);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.PaketPelajaranID));

            mapper.Map(value, result);

            // UpdatedBy and UpdatedDate are set after the mapping, so these values win over
            // whatever the profile copied.
            result.UpdatedBy = value.UpdatedBy;
            result.UpdatedDate = now;
            return context.SaveChanges();
        }

        public List<PaketPelajaranDTO> GetJumlahSoalByPaketPelajaranIds(List<int> ids)
        {
            // The Contains call on a list is translated into a SQL IN over the IDs. An empty list
            // returns an empty result.
            return context.PaketPelajarans
                .Where(z => ids.Contains(z.PaketPelajaranID))
                .Select(x => new PaketPelajaranDTO
                {
                    PaketPelajaranID = x.PaketPelajaranID,
                    JumlahSoal = x.JumlahSoal ?? 0,
                    Jenis = x.Jenis
                }).ToList();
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
