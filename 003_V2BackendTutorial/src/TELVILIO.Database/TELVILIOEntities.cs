/*
 * Entity Framework context that gives the rest of the program one DbSet per entity class for
 * querying and saving rows. The parameterless constructor takes its connection from the
 * configuration entry named TELVILIOEntities. OnModelCreating refuses to build a model from code,
 * so the mapping has to come from the model metadata named in that connection string.
 */
namespace TELVILIO.Database
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class TELVILIOEntities : DbContext
    {
        /// <summary>
        /// The name= prefix makes Entity Framework look up a connection string with exactly that
        /// name in the application configuration and fail if it is absent. Without the prefix, the
        /// text would not be restricted to a configuration lookup.
        /// </summary>
        public TELVILIOEntities()
            : base("name=TELVILIOEntities")
        {
        }
    
        /// <summary>
        /// Entity Framework calls this only when it builds a model from code. Throwing
        /// UnintentionalCodeFirstException stops that path, so the context works only with a
        /// connection string that carries model metadata, and fluent configuration added here would
        /// never be applied.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is a public virtual auto-property that DbContext fills when the context is
        /// constructed, so a new context has every set ready without further setup. Because the
        /// properties are virtual, a subclass can replace them.
        /// </summary>
        public virtual DbSet<Cabang> Cabangs { get; set; }
        public virtual DbSet<Ebook> Ebooks { get; set; }
        public virtual DbSet<EbookFile> EbookFiles { get; set; }
        public virtual DbSet<Galeri> Galeris { get; set; }
        public virtual DbSet<GaleriFile> GaleriFiles { get; set; }
        public virtual DbSet<JadwalDiskusi> JadwalDiskusis { get; set; }
        public virtual DbSet<JadwalKela> JadwalKelas { get; set; }
        public virtual DbSet<JadwalPembinaan> JadwalPembinaans { get; set; }
        public virtual DbSet<Kela> Kelas { get; set; }
        public virtual DbSet<KelasSesi> KelasSesis { get; set; }
        public virtual DbSet<KritikSaran> KritikSarans { get; set; }
        public virtual DbSet<OtherFile> OtherFiles { get; set; }
        public virtual DbSet<Paket> Pakets { get; set; }
        public virtual DbSet<Pesan> Pesans { get; set; }
        public virtual DbSet<Program> Programs { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<Saran> Sarans { get; set; }
        public virtual DbSet<Silabu> Silabus { get; set; }
        public virtual DbSet<TahunAjaran> TahunAjarans { get; set; }
        public virtual DbSet<TugasPengajar> TugasPengajars { get; set; }
        public virtual DbSet<Video> Videos { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Passing> Passings { get; set; }
        public virtual DbSet<PassingDetail> PassingDetails { get; set; }
        public virtual DbSet<NilaiUjian> NilaiUjians { get; set; }
        public virtual DbSet<Pelajaran> Pelajarans { get; set; }
        public virtual DbSet<JadwalKelasAbsensi> JadwalKelasAbsensis { get; set; }
        public virtual DbSet<JadwalLibur> JadwalLiburs { get; set; }
        public virtual DbSet<Kantong> Kantongs { get; set; }
        public virtual DbSet<JadwalUjianNilai> JadwalUjianNilais { get; set; }
        public virtual DbSet<PengajarPelajaran> PengajarPelajarans { get; set; }
        public virtual DbSet<Pengajar> Pengajars { get; set; }
        public virtual DbSet<MemberTelegram> MemberTelegrams { get; set; }
        public virtual DbSet<PengaturanBank> PengaturanBanks { get; set; }
        public virtual DbSet<JadwalStreaming> JadwalStreamings { get; set; }
        /// <summary>
        /// vDurasiPerPelajarans is exposed like the table sets. Whether rows can be saved through
        /// it depends on the model mapping, not on this class.
        /// </summary>
        public virtual DbSet<vDurasiPerPelajaran> vDurasiPerPelajarans { get; set; }
        public virtual DbSet<SoalFile> SoalFiles { get; set; }
        public virtual DbSet<LoginSession> LoginSessions { get; set; }
        public virtual DbSet<LoginHistory> LoginHistories { get; set; }
        public virtual DbSet<UserDevice> UserDevices { get; set; }
        public virtual DbSet<Pengaturan> Pengaturans { get; set; }
        public virtual DbSet<PaketPelajaran> PaketPelajarans { get; set; }
        public virtual DbSet<Member> Members { get; set; }
        public virtual DbSet<JadwalUjianAbsensi> JadwalUjianAbsensis { get; set; }
        public virtual DbSet<UserResetPass> UserResetPasses { get; set; }
        public virtual DbSet<AppSetting> AppSettings { get; set; }
        public virtual DbSet<JadwalUjianPassing> JadwalUjianPassings { get; set; }
        public virtual DbSet<Testimoni> Testimonis { get; set; }
        public virtual DbSet<Soal> Soals { get; set; }
        public virtual DbSet<Siswa> Siswas { get; set; }
        public virtual DbSet<Wilayah> Wilayahs { get; set; }
        public virtual DbSet<Absensi> Absensis { get; set; }
        public virtual DbSet<AbsensiToken> AbsensiTokens { get; set; }
        public virtual DbSet<JadwalUjian> JadwalUjians { get; set; }
    }
}
