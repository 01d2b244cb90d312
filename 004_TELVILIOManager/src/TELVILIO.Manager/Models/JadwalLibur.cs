/*
 * Holds one JadwalLibur entry, a date with text, along with the audit fields from BaseDTO.
 */
using TELVILIO.Common.Models;
using TELVILIO.Manager.Enum;
using System;

namespace TELVILIO.Manager.Models
{
    public class JadwalLiburDTO : BaseDTO
    {
        public Int64 JadwalLiburID { get; set; }

        public DateTime Tanggal { get; set; }

        public string Keterangan { get; set; }
    }
}
