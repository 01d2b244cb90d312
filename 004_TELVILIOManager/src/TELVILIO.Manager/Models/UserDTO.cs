/*
 * User, session and login carriers. ProfileDTO extends UserDTO with personal, parent and choice
 * fields, and UserSessionVM extends UserSessionDTO with an ErrorCode. The remaining types are
 * standalone property bags for password changes, profile checks, passing choices and login input.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class UserDTO : BaseDTO
    {
        public int UserID { get; set; }
        public int RoleID { get; set; }
        public int StatusID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }  

    /// <summary>
    /// Carries both the old and new password together with MemberCode, UserName and Token; no
    /// checks happen in this type.
    /// </summary>
    public class ChangePasswordDTO: BaseDTO
    {
        public string MemberCode { get; set; }

        public string UserName { get; set; }
        public string Token { get; set; }
        public string PasswordBaru { get; set; }
        public string PasswordLama { get; set; }
        
    }

    /// <summary>
    /// Inherits UserID, RoleID, StatusID, Username and Password from UserDTO, so a ProfileDTO also
    /// carries Password.
    /// </summary>
    public class ProfileDTO : UserDTO
    {
        public string RoleCode { get; set; }
        public string Nama { get; set; }
        public string UrlFoto { get; set; }
        public string Alamat { get; set; }
        public string Kelamin { get; set; }
        public string TempatLahir { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public DateTime? TanggalDaftar { get; set; }
        public string Telepon { get; set; }
        public string AsalSekolah { get; set; }
        /// <summary>
        /// Non-nullable int, so a missing AsalKelas reads 0, unlike the int? in SiswaDTO.
        /// </summary>
        public int AsalKelas { get; set; }
        public string Email { get; set; }
        public string NamaAyah { get; set; }
        public string WaAyah { get; set; }
        public string PekerjaanAyah { get; set; }
        public string NamaIbu { get; set; }
        public string WaIbu { get; set; }
        public string PekerjaanIbu { get; set; }

        public int? Smptn1 { get; set; }
        public int? SmptnJurusan1 { get; set; }
        public int? Smptn2 { get; set; }
        public int? SmptnJurusan2 { get; set; }
        public int? Smptn3 { get; set; }
        public int? SmptnJurusan3 { get; set; }
        /// <summary>
        /// Only the first Sbmptn choice and its Jurusan appear here, while SiswaDTO has three.
        /// </summary>
        public int? Sbmptn1 { get; set; }
        public int? SbptnJurusan1 { get; set; }
    }

    public class CheckCompletedProfileDTO
    {
        public bool Result { get; set; }
    } 

    /// <summary>
    /// Pairs each choice ID with its display name for Smptn 1 to 3 and for the first Sbmptn only.
    /// </summary>
    public class UserPassingDTO
    {
        public int UserID { get; set; }
        public int? Smptn1 { get; set; }
        public string Smptn1Name { get; set; }
        public int? SmptnJurusan1 { get; set; }
        public string SmptnJurusan1Name { get; set; }
        public int? Smptn2 { get; set; }
        public string Smptn2Name { get; set; }
        public int? SmptnJurusan2 { get; set; }
        public string SmptnJurusan2Name { get; set; }
        public int? Smptn3 { get; set; }
        public string Smptn3Name { get; set; }
        public int? SmptnJurusan3 { get; set; }
        public string SmptnJurusan3Name { get; set; }
        public int? Sbmptn1 { get; set; }
        public string Sbmptn1Name { get; set; }
        public int? SbmptnJurusan1 { get; set; }
        public string SbmptnJurusan1Name { get; set; }
    }
    /// <summary>
    /// Session record with Token, user and role identity, LoginTime, client info, and optional
    /// ForeignID, MemberID and MemberCode.
    /// </summary>
    public class UserSessionDTO
    {
        public int UserSessionID { get; set; }
        public string Token { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public int RoleID { get; set; }
        public string RoleCode { get; set; }
        public string RoleName { get; set; }
        public DateTime LoginTime { get; set; }
        public string ClientIP { get; set; }
        public string ClientInfo { get; set; }
        public int? ForeignID { get; set; }
        public int? MemberID { get; set; }
        public string MemberCode { get; set; }
        public int? Tipe { get; set; }
        public string UniqueCode { get; set; }

        /// <summary>
        /// Newtonsoft JsonIgnore keeps SiswaID, PengajarID and CabangID out of Json.NET output and
        /// input, so they live only in memory and are never bound from a payload.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int? SiswaID { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int? PengajarID { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int? CabangID { get; set; }
    }

    /// <summary>
    /// Adds a nullable ErrorCode, so the same shape can report an error code alongside the session
    /// fields.
    /// </summary>
    public class UserSessionVM : UserSessionDTO
    {
        public int? ErrorCode { get; set; }
    }

    /// <summary>
    /// Login input that puts client details (ClientIp, MacAddress, DeviceId and UserAgent) next to
    /// the credentials and MemberKode.
    /// </summary>
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string MemberKode { get; set; }
        public string ClientIp { get; set; }
        public string MacAddress { get; set; }
        public string DeviceId { get; set; }
        public string UserAgent { get; set; }
    }
}
