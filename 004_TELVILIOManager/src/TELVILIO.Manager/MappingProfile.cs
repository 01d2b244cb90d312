/*
 * Registers the AutoMapper type maps used to copy data between request and view DTOs and the SQL
 * entities from TELVILIO.Database and the Mongo entities from TELVILIO.Mongo.Entities. Most maps
 * run one way, from DTO to entity, for create and update. Maps ending in ReverseMap also register
 * the entity-to-DTO direction, so one line serves both saving and reading. Managers such as
 * TahunAjarManager build a MapperConfiguration from a new instance of this profile, so every map
 * below is live for each of those calls.
 */
using AutoMapper;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using TELVILIO.Common;

using TELVILIO.Mongo.Entities;


namespace TELVILIO.Manager
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // A null source member is written to the destination as null, rather than being
            // replaced with a new empty object or collection.
            AllowNullDestinationValues = true;

            //Mapping Create

            CreateMap<CabangDTO, Cabang>();
            
            //Mapping view
            CreateMap<Ebook, EbookViewDTO>();

            //mapping create
            CreateMap<EbookCreateDTO, Ebook>();

            //mapping update
            CreateMap<EbookUpdDTO, Ebook>();

            CreateMap<EbookFileDTO, EbookFile>();

            CreateMap<GaleriDTO, Galeri>();
            CreateMap<GaleriFileDTO, GaleriFile>();

            // ReverseMap also adds JadwalDiskusi to JadwalDiskusiDTO, so the same pair works for
            // reads and writes.
            CreateMap<JadwalDiskusiDTO, JadwalDiskusi>().ReverseMap();
            CreateMap<JadwalKelasDTO, JadwalKela>().ReverseMap();
            CreateMap<JadwalUjianDTO, JadwalUjian>().ReverseMap();

            CreateMap<KantongDTO, Kantong>();
            CreateMap<KelasDTO, Kela>();

            CreateMap<KelasSesiDTO, KelasSesi>();

            CreateMap<KritikSaranDTO, KritikSaran>();
            CreateMap<PaketDTO,Paket>();
            CreateMap<PaketPelajaranDTO, PaketPelajaran>();
            
            CreateMap<PassingDTO, Passing>();
            CreateMap<PassingDetailDTO, PassingDetail>();


            // ProfileDTO, SiswaDTO and SiswaRegisterDTO each map onto Siswa, and only members with
            // matching names are copied from each shape.
            CreateMap<ProfileDTO, Siswa>();
            CreateMap<PelajaranDTO, Pelajaran>();
            CreateMap<PengajarDTO, Pengajar>();
            CreateMap<PengajarPelajaranDto, PengajarPelajaran>().ReverseMap();
            CreateMap<ProgramDTO, Program>();
            CreateMap<SilabusDTO, Silabu>();
            CreateMap<SiswaDTO, Siswa>();
            CreateMap<SiswaRegisterDTO, Siswa>();
            CreateMap<SoalDTO, Soal>();
            CreateMap<TahunAjarDTO, TahunAjaran>();
            CreateMap<UserDTO, User>();
            CreateMap<VideoDTO, Video>();
            CreateMap<PengaturanDTO, Pengaturan>();

            CreateMap<OtherFileDTO, OtherFile>();

            CreateMap<JadwalUjianAbsensiDTO, JadwalUjianAbsensi>();

            CreateMap<UserResetPassDTO, UserResetPass>();

            CreateMap<MemberDTO, Member>();

            CreateMap<JadwalLiburDTO, JadwalLibur>();

            CreateMap<JadwalStreamingDTO, JadwalStreaming>().ReverseMap();
            CreateMap<JadwalStreamingViewDTO, JadwalStreaming>().ReverseMap();

            CreateMap<SoalFileDTO, SoalFile>();

            CreateMap<AbsensiTokenCreateDTO, AbsensiToken>();
            CreateMap<AbsensiDTO, Absensi>().ReverseMap();
            CreateMap<AbsensiCreateDTO, Absensi>().ReverseMap();

            CreateMap<PengaturanBankDTO, PengaturanBank>();

            CreateMap<TestimoniDTO, Testimoni>();

            // The create and update maps above are one way, so these three read directions are
            // declared separately.
            CreateMap<User, UserDTO>();
            CreateMap<Pengaturan, PengaturanDTO>();
            CreateMap<UserResetPass, UserResetPassDTO>();

            // The PengaturanBanks collection maps element by element through the PengaturanBank
            // map on the next line.
            CreateMap<Pengaturan, PengaturanViewDTO>().ForMember(x => x.PengaturanBanks, c => c.MapFrom(e => e.PengaturanBanks));
            CreateMap<PengaturanBank, PengaturanBankViewDTO>();

            //mongo
            CreateMap<Artikel, ArtikelDTO>().ReverseMap();
            // One Artikel entity feeds several DTO shapes, and each pair is registered in both
            // directions.
            CreateMap<Artikel, ArtikelPublicDTO>().ReverseMap();
            CreateMap<Artikel, ArtikelPagedDTO>().ReverseMap();
            CreateMap<ArtikelUpdDTO, Artikel>().ReverseMap();

            // DisplayPaket follows the same pattern as Artikel, with one two-way map per DTO
            // shape.
            CreateMap<DisplayPaket, DisplayPaketDTO>().ReverseMap();
            CreateMap<DisplayPaket, DisplayPaketPublicDTO>().ReverseMap();
            CreateMap<DisplayPaket, DisplayPaketPagedDTO>().ReverseMap();
            CreateMap<DisplayPaketUpdDTO, DisplayPaket>().ReverseMap();

        }
    }
}
