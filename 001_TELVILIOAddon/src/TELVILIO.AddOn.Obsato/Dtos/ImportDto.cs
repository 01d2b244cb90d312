/*
 * Shapes for bulk registration import: a request bundles one package, password and type with a
 * list of registrant rows, and a message reports a status and list of texts per email.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class ImportDTO
    {
    }

    public class ImportPembelianRequest
    {
        public int PaketProgramID { get; set; }
        public string Password { get; set; }
        public int Tipe { get; set; }
        public List<DaftarDTO> ListOfData { get; set; }
    }

    public class ImportPembelianMessage
    {
        public string Email { get; set; }
        public string Status { get; set; }
        public List<string> Message { get; set; }
    }

    public class DaftarDTO
    {
        public string Nama { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int Tipe { get; set; }
        public string Telepon { get; set; }
        public string KodeReferensi { get; set; }
        public string Sales { get; set; }
    }

    /// <summary>
    /// Extends a registrant row with its stored ID, a token and an optional expiry that is null
    /// when none is set.
    /// </summary>
    public class PendaftarDTO: DaftarDTO
    {
        public int PendaftarID { get; set; }
        public string Token { get; set; }
        public Nullable<DateTime> ExpiredDate { get; set; }
    }
}
