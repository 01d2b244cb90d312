/*
 * Defines the JSON shapes for Absensi records, which Newtonsoft.Json reads and writes. BaseDTO
 * holds audit fields shared across the namespace and keeps its ids out of JSON. AbsensiDTO holds
 * the shared record fields, and separate create, update, check-in and check-out shapes take only
 * what each step needs. The view and report shapes add display text and compute RoleName from
 * RoleID through RoleEnum on each read.
 */
using TELVILIO.Common.Models;
using TELVILIO.Manager.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    /// <summary>
    /// Newtonsoft.Json skips the three JsonIgnore ids both when writing and when reading, so they
    /// stay null unless code sets them.
    /// </summary>
    public class BaseDTO
    {
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        [JsonIgnore]
        public int? MemberID { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }

    /// <summary>
    /// UserID is the only non-nullable field, so a body without it binds to 0.
    /// </summary>
    public class AbsensiDTO
    {
        public int? SiswaID { get; set; }
        public int? MemberID { get; set; }
        public DateTime? CheckIn { get; set; }
        public DateTime? CheckOut { get; set; }
        public int? Duration { get; set; }
        public int UserID { get; set; }
        public int? JadwalStreamingID { get; set; }
    }

    public class AbsensiViewDTO : AbsensiDTO
    {
        public int AbsensiID { get; set; }
        public string Nama { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string KelasNama { get; set; }
        public DateTime Tanggal { get; set; }
        public int? Tipe { get; set; }
        public string TipeNama { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public int? RoleID { get; set; }
        /// <summary>
        /// This property is get-only, so it is serialized but never bound. A null RoleID gives an
        /// empty string, and a value with no RoleEnum member gives its digits: 99 gives "99".
        /// </summary>
        public string RoleName
        {
            get
            {
                if (RoleID.HasValue)
                    return ((RoleEnum)RoleID.Value).ToString();
                else
                    return string.Empty;
            }
        }

    }

    /// <summary>
    /// Any values for these two in a request body are dropped, so code must set them.
    /// </summary>
    public class AbsensiCreateDTO : AbsensiDTO
    {
        [JsonIgnore]
        public DateTime? CreatedDate { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
    }

    public class AbsensiUpdateDTO
    {
        public int AbsensiID { get; set; }
        /// <summary>
        /// SiswaID is not nullable here, unlike in AbsensiDTO, so a body without it binds to 0.
        /// </summary>
        public int SiswaID { get; set; }
        public DateTime? CheckIn { get; set; }
        public DateTime? CheckOut { get; set; }
        public int? Duration { get; set; }
        [JsonIgnore]
        public DateTime? UpdatedDate { get; set; }
        [JsonIgnore]
        public int? UpdatedBy { get; set; }
    }

    public class AbsensiCheckInDTO
    {
        public int UserID { get; set; }
        public int SiswaID { get; set; }
        public DateTime? CheckIn { get; set; }
        public int? JadwalStreamingID { get; set; }

    }

    public class AbsensiCheckOutDTO
    {
        public int AbsensiID { get; set; }
        public DateTime? CheckOut { get; set; }
        public int? Duration { get; set; }
    }

    public class AbsensiReportRequest
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public List<ApiRequestFilter> Filters { get; set; }
    }

    public class AbsensiReportDTO
    {
        public int UserID { get; set; }
        public int? SiswaID { get; set; }
        public string Nama { get; set; }
        public string KelasNama { get; set; }
        public int TotalHadir { get; set; }
        public int TotalAlpha { get; set; }
        public int TotalSakit { get; set; }
        public int TotalIzin { get; set; }
        public double PersentaseKehadiran { get; set; }
        public DateTime? Checkin { get; set; }
        public DateTime? CheckinLocal { get; set; }

        public int? RoleID { get; set; }
        /// <summary>
        /// Follows the same rule as AbsensiViewDTO.RoleName.
        /// </summary>
        public string RoleName
        {
            get
            {
                if (RoleID.HasValue)
                    return ((RoleEnum)RoleID.Value).ToString();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// If left unfilled, Month and Year serialize as 0 and the week bounds as
        /// DateTime.MinValue.
        /// </summary>
        public int Month { get; set; }
        public string MonthName { get; set; }
        public int Year { get; set; }
        public DateTime WeekStart { get; set; }
        public DateTime WeekEnd { get; set; }
        public string WeekDescription { get; set; }
    }
}
