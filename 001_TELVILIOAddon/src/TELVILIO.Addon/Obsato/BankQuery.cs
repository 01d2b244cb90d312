/*
 * Builds the SQL strings the Obsato add-on uses: lists of package purchases with matching row
 * counts, tryout schedule details, and streaming schedules. Each query joins local tables to
 * tables in the database named by dbName and wraps the result in a derived table called qry. The
 * Global variants are not separate SQL; they are the base strings with MemberID spliced into the
 * select list.
 */
namespace TELVILIO.Addon.Obsato
{
    public static class BankQuery
    {
        /// <summary>
        /// Tables prefixed with this name (Siswa, JadwalUjian, Paket, JadwalStreaming) are looked
        /// up in that database through three-part names. Unprefixed tables are looked up in the
        /// connection's current database.
        /// </summary>
        private readonly static string dbName = "telvilio_obsato";

        public static string PembelianPaket
        {
            get
            {
                // The inner joins drop any purchase whose package or student row is missing, and
                // Persentase and Nominal are always 0. Because of the qry wrapper, SQL appended
                // after this string must use projected names such as NamaSiswa, not b. or s.
                // columns.
                return "select * from ( " +
                    "select b.MetodeBayar,b.PaketProgramBeliID,b.PaketProgramID, " +
                    "c.Nama NamaPaket, s.Nama NamaSiswa, b.StatusID,b.CreatedBy,b.CreatedDate,b.Harga,b.hargaAwal, " +
                    "b.PromoID,b.PromoKode,0 as Persentase,0 as Nominal,b.Potongan,s.Email,s.Telepon " +
                    "from PaketProgramBeli b (nolock) " +
                    "inner join PaketProgram c (nolock) on b.PaketProgramID = c.PaketProgramID " +
                    "inner join " + dbName + ".dbo.Siswa s (nolock) on b.SiswaID = s.SiswaID " +

                ") qry ";
            }
        }

        public static string PembelianPaketCount
        {
            get
            {
                // Keep the from and join clauses identical to PembelianPaket so this count equals
                // the number of rows that query lists.
                return "select count(*) from ( " +
                    "select b.PaketProgramBeliID, " +
                    "c.Nama NamaPaket, s.Nama NamaSiswa, b.StatusID,b.CreatedBy,b.CreatedDate,b.Harga, " +
                    "b.PromoID,b.PromoKode,0 as Persentase,0 as Nominal,b.Potongan,s.Email,s.Telepon " +
                    "from PaketProgramBeli b (nolock) " +
                    "inner join PaketProgram c (nolock) on b.PaketProgramID = c.PaketProgramID " +
                    "inner join " + dbName + ".dbo.Siswa s (nolock) on b.SiswaID = s.SiswaID " +

                ") qry ";
            }
        }



        // the same lists on the Global add-on, whose PaketProgramBeli holds the MemberID (and MetodeBayar) that its managers filter on
        public static string PembelianPaketGlobal
        {
            get
            {
                // This depends on the exact prefix text. If that text changes in PembelianPaket,
                // Replace finds nothing and returns the query without MemberID.
                return PembelianPaket.Replace("select b.MetodeBayar,", "select b.MetodeBayar,b.MemberID,");
            }
        }

        public static string PembelianPaketGlobalCount
        {
            get
            {
                return PembelianPaketCount.Replace("select b.PaketProgramBeliID,", "select b.MetodeBayar,b.MemberID,b.PaketProgramBeliID,");
            }
        }

        public static string QueryTryout
        {
            get
            {
                // The left joins keep every PaketProgramDetail row. PaketNama, TanggalMulai and
                // TanggalSelesai are null when no schedule or package matches.
                return " select * from ( select ppd.*,p.Nama as PaketNama,ju.Tanggal as TanggalMulai,ju.TanggalSelesai as TanggalSelesai "+
                    " from PaketProgramDetail ppd (nolock) "+
                    " left join " + dbName +".dbo.JadwalUjian ju (nolock) on ppd.JadwalUjianID=ju.JadwalUjianID "+
                    " left join "+dbName+".dbo.Paket p (nolock) on ju.PaketID=p.PaketID "+
                    " ) qry ";
            }
        }

        public static string QueryStreaming
        {
            get
            {
                // Every PaketProgramStreaming row is kept, with Judul and the dates null when no
                // schedule matches.
                return "select * from ( select ps.*,js.Judul,js.TanggalMulai,js.TanggalSelesai from PaketProgramStreaming ps  "+
                    " left join "+ dbName+ ".dbo.JadwalStreaming js on ps.JadwalStreamingID=js.JadwalStreamingID )"+
                    " as qry";
            }
        }
    }
}
