/*
 * Issues short-lived attendance tokens and turns their use into check-in and check-out records.
 * GenerateToken reuses an unexpired token for the same student, member and streaming schedule, or
 * makes one through Create, then reads it back through All. All joins tokens to students and
 * users. UseToken finds the token through All, marks it used, and either adds an attendance row on
 * check-in or closes the day's open row on check-out. Every method works through the one context
 * created in the constructor.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Linq;

namespace TELVILIO.Manager
{
    public partial class AbsensiTokenManager
    {
        /// <summary>
        /// Created once per manager and shared by every query and save in this class.
        /// </summary>
        private readonly TELVILIOEntities context;

        public AbsensiTokenManager()
        {
            context = new TELVILIOEntities();
        }

        public IQueryable<AbsensiTokenViewDTO> All(int memberID)
        {
            // The DefaultIfEmpty joins keep tokens that have no matching student or user row. Only
            // the member filter is applied, and IsExpired and IsUsed are worked out when the query
            // runs.
            return from c in context.AbsensiTokens
                   from s in context.Siswas.Where(w => w.SiswaID == c.SiswaID).DefaultIfEmpty()
                   from u in context.Users.Where(w => w.UserID == c.UserID).DefaultIfEmpty()
                   where c.MemberID == memberID
                   select new AbsensiTokenViewDTO
                   {
                       Id = c.Id,
                       SiswaID = c.SiswaID,
                       UserID = c.UserID,
                       MemberID = c.MemberID,
                       Token = c.Token,
                       ExpiredDate = c.ExpiredDate,
                       TypeID = c.TypeID,
                       JadwalStreamingID = c.JadwalStreamingID,
                       Nama = s.Nama,
                       Username = u.Username,
                       Email = s.Email,
                       KelasNama = s.KelasSesi.Kela.Nama,
                       UsedDate = c.UsedDate,
                       CreatedDate = c.CreatedDate,
                       CreatedBy = c.CreatedBy,
                       UpdatedDate = c.UpdatedDate,
                       UpdatedBy = c.UpdatedBy,
                       IsExpired = c.ExpiredDate < DateTime.UtcNow,
                       IsUsed = c.UsedDate.HasValue
                   };
        }

        public int Create(AbsensiTokenCreateDTO value)
        {
            var today = DateTime.UtcNow;

            // The mapper configuration is rebuilt from MappingProfile on every call. CreatedDate
            // is set after mapping, so it replaces whatever the mapping produced.
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            var mapper = mapperConfiguration.CreateMapper();

            var absensi = mapper.Map<AbsensiToken>(value);
            absensi.CreatedDate = today;
            context.AbsensiTokens.Add(absensi);
            // GenerateToken uses this count of written rows to decide whether to read the new
            // token back.
            return context.SaveChanges();
        }

        public AbsensiTokenViewDTO GenerateToken(AbsensiTokenGenerateDTO request, CurrentUser currentUser)
        {
            // The token is the GUID as 32 upper-case hex digits with no dashes. It expires five
            // minutes after creation, so a token created at 10:00 UTC expires at 10:05.
            var token = Guid.NewGuid().ToString("N").ToUpper();
            var today = DateTime.UtcNow;
            var expired = today.AddMinutes(5);
            // This lookup ignores UsedDate, so a token that is already used but not yet expired is
            // handed back instead of a new one being made.
            var exist = context.AbsensiTokens.Where(x => x.SiswaID == currentUser.SiswaID &&
                                                 x.MemberID == currentUser.MemberID &&
                                                 x.JadwalStreamingID == request.JadwalStreamingID &&
                                                 x.ExpiredDate > today).FirstOrDefault();

            if (exist == null)
            {
                // UserID falls back to 0 when the current user has none, while CreatedBy keeps the
                // null.
                var absensi = new AbsensiTokenCreateDTO
                {
                    UserID = currentUser.UserID ?? 0,
                    SiswaID = currentUser.SiswaID,
                    MemberID = currentUser.MemberID,
                    Token = token,
                    ExpiredDate = expired,
                    CreatedBy = currentUser.UserID,
                    JadwalStreamingID = request.JadwalStreamingID
                };

                var result = Create(absensi);
                if (result > 0)
                {
                    // Reading back through All returns the joined view. If nothing was saved, the
                    // method falls through to return null.
                    return All(currentUser.MemberID)
                        .Where(x => x.Token == token).FirstOrDefault();
                }
            }
            else
            {
                return All(currentUser.MemberID)
                        .Where(x => x.Token == exist.Token).FirstOrDefault();
            }
            return null;
        }

        public AbsensiTokenViewDTO UseToken(AbsensiTokenUseDTO value, CurrentUser currentUser)
        {
            var result = All(currentUser.MemberID).Where(x => x.Token == value.Token).FirstOrDefault();
            // Only unused, unexpired tokens are consumed, and they must belong to the caller's
            // member because All filters on it. An unknown token returns null without an error. A
            // token whose expiry equals the current instant matches none of the branches and is
            // returned unchanged.
            if (result != null && !result.UsedDate.HasValue && result.ExpiredDate > DateTime.UtcNow)
            {
                var absensiToken = context.AbsensiTokens.Where(x => x.Id == result.Id).FirstOrDefault();
                absensiToken.TypeID = value.TypeID;
                absensiToken.UsedDate = DateTime.UtcNow;
                absensiToken.UpdatedBy = currentUser.MemberID;
                absensiToken.UpdatedDate = DateTime.UtcNow;

                var today = DateTime.UtcNow;
                // The start of the current UTC day and the start of the next day bound the
                // check-out search.
                var todayDate = today.Date;
                var tomorrow = todayDate.AddDays(1);
                if (value.TypeID == (int)AbsensiType.CheckIn)
                {
                    var absensi = new Absensi
                    {
                        UserID = absensiToken.UserID,
                        SiswaID = absensiToken.SiswaID,
                        MemberID = currentUser.MemberID,
                        CheckIn = today,
                        CreatedBy = currentUser.UserID,
                        CreatedDate = today,
                        JadwalStreamingID = absensiToken.JadwalStreamingID
                    };
                    context.Absensis.Add(absensi);
                }
                else if (value.TypeID == (int)AbsensiType.CheckOut)
                {
                    // Check-out closes the first open check-in for this student and member that
                    // started during the current UTC day. If there is none, or the TypeID is
                    // neither check-in nor check-out, only the token is marked used.
                    var absensi = context.Absensis.Where(x =>
                        x.SiswaID == absensiToken.SiswaID
                        && x.MemberID == currentUser.MemberID
                        && x.CheckIn >= todayDate && x.CheckIn < tomorrow
                        && !x.CheckOut.HasValue).FirstOrDefault();
                    if (absensi != null)
                    {
                        absensi.CheckOut = today;
                        // The duration is in whole minutes, truncated. A check-in at 08:00 and a
                        // check-out at 09:30:45 give 90.
                        absensi.Duration = (int)(today - absensi.CheckIn.Value).TotalMinutes;
                        absensi.UpdatedBy = currentUser.UserID;
                        absensi.UpdatedDate = today;
                    }
                }

                context.SaveChanges();
            }
            else if (result != null && !result.UsedDate.HasValue && result.ExpiredDate < DateTime.UtcNow)
            {
                throw new ApiException("token already expired");
            }
            else if (result != null && result.UsedDate.HasValue)
            {
                throw new ApiException("token already used");
            }

            // This is the view read before the update, so its UsedDate and TypeID show the token
            // as it was before it was consumed.
            return result;
        }

        public int Count(int? userId, int? siswaId, int memberId, int? jadwalStreamingId)
        {
            // Only used tokens are counted, and all four identifiers must match.
            return context.AbsensiTokens
                .Where(x => x.UserID == userId && x.SiswaID == siswaId && x.MemberID == memberId
                       && x.JadwalStreamingID == jadwalStreamingId && x.UsedDate != null).Count();
        }

        public void Delete(int id)
        {
            // Find looks the row up by primary key. A missing id raises an ApiException instead of
            // a silent no-op.
            var absensiToken = context.AbsensiTokens.Find(id);
            if (absensiToken == null) throw new ApiException($"Token with id:{id} does not exists");
            context.AbsensiTokens.Remove(absensiToken);
            context.SaveChanges();
        }
    }
}
