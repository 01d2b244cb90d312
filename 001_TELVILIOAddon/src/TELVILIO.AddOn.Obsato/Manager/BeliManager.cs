/*
 * Grants one program package to every student of a class session. InjectPaketProgram fetches the
 * session's students and loads the package once to pick a price from the requested tier. For each
 * student it inserts a purchase row and a matching TryoutKu row inside that student's own
 * transaction. One connection from GetOpenConnection is shared by all of those transactions and
 * disposed at the end, and the result counts the students whose pair of rows committed.
 */
using Dapper;
using System.Threading.Tasks;
using System.Data.SqlClient;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Data;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Manager.Models;
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Addon.Obsato.Dtos;

namespace TELVILIO.Addon.Obsato.Manager
{
    public class BeliManager
    {
        private readonly string ObsatoConnectionString;
        private readonly System.Runtime.Caching.MemoryCache cache;
        private readonly JadwalUjianManager jadwalUjianManager;
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager;
        private readonly SiswaManager siswaManager;
        private readonly PaketProgramManager paketProgramManager;

        public BeliManager(string ObsatoConnectionString)
        {
            this.ObsatoConnectionString = ObsatoConnectionString;
            cache = System.Runtime.Caching.MemoryCache.Default;
            jadwalUjianManager = new JadwalUjianManager();
            jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            siswaManager = new SiswaManager();
            paketProgramManager = new PaketProgramManager(ObsatoConnectionString);
        }

        /// <summary>
        /// Returns an already opened connection that the caller must dispose. Before opening, it
        /// sets SimpleCRUD's library-wide dialect to SQL Server so that generated SQL uses that
        /// syntax.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var cn = new SqlConnection(ObsatoConnectionString);
            Dapper.SimpleCRUD.SetDialect(Dapper.SimpleCRUD.Dialect.SQLServer);
            cn.Open();
            return cn;
        }

        public async Task<int> InjectPaketProgram(InjectPaketProgramBeliDTO request, CurrentUser currentUser)
        {
            int successInsert = 0;
            // Students are looked up by class session and the caller's MemberID. An empty list
            // skips all work, opens no connection and returns 0.
            List<SiswaDTO> dataSiswa =  siswaManager.GetByKelasSesiId(request.KelasSesiID, currentUser.MemberID);
            if (dataSiswa.Count > 0)
            {
                using (var cn = GetOpenConnection())
                {
                    // Taken once before the loop so every row created by this call carries the
                    // same CreatedDate.
                    var currentTime = DateTimeExtension.GetUTC();
                    var paketProgram = await Dapper.SimpleCRUD.GetAsync<PaketProgram>(cn, request.PaketProgramID);

                    int harga = 0; 

                    // Price by tier: Gratis gives 0, Regular gives HargaReguler, and any other
                    // Jenis value falls to HargaPremium. For example, a Premium request on a
                    // package with HargaPremium 150000 stores 150000 as both Harga and HargaAwal,
                    // with Potongan 0.
                    if (request.Jenis == (int)ObsatoJenisPaketProgramEnum.Gratis)
                    {
                        harga = 0;
                    }
                    else if (request.Jenis == (int)ObsatoJenisPaketProgramEnum.Regular)
                    {
                        harga = paketProgram.HargaReguler;
                    }
                    else
                    {
                        harga = paketProgram.HargaPremium;
                    }
                    foreach (SiswaDTO item in dataSiswa)
                    {
                        // With one transaction per student, a failure rolls back only that
                        // student's two rows, and students already committed stay committed.
                        IDbTransaction transaction = cn.BeginTransaction();
                        try
                        {
                            PaketProgramBeli paketProgramBeli = new PaketProgramBeli()
                            {
                                PaketProgramID = request.PaketProgramID,
                                SiswaID = item.SiswaID,
                                StatusID = (int)ObsatoDataStatusEnum.Ready,
                                MetodeBayar = (int)ObsatoMetodeBayarEnum.Lainnya,
                                Jenis = request.Jenis,
                                Harga = harga,
                                HargaAwal = harga,
                                Potongan = 0,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = currentTime,
                            };
                            // Each insert must get the transaction, because SqlClient rejects
                            // commands on a connection with a pending local transaction unless
                            // they enlist in it.
                            await Dapper.SimpleCRUD.InsertAsync(cn, paketProgramBeli, transaction);
                            // Mirrors the purchase for the same student and package, taking Tipe
                            // from the loaded package.
                            TryoutKu q = new TryoutKu()
                            {
                                PaketProgramID = request.PaketProgramID,
                                SiswaID = item.SiswaID,
                                StatusID = (int)ObsatoDataStatusEnum.Ready,
                                Jenis = paketProgramBeli.Jenis,
                                Tipe = paketProgram.Tipe,
                                Harga = harga,
                                CreatedBy = currentUser.UserID,
                                CreatedDate = currentTime,
                            };
                            await Dapper.SimpleCRUD.InsertAsync(cn, q, transaction);
                            transaction.Commit();

                            successInsert += 1;
                        }
                        catch (Exception)
                        {
                            // The exception is discarded and the loop moves on, so callers see a
                            // failure only as a lower count. For example, 30 students with 2
                            // failing returns 28.
                            transaction.Rollback();
                        }
                    }
                }
            }
            return successInsert;
        }
    }
}
