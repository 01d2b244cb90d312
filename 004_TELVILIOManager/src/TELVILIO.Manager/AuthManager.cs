/*
 * Authenticates a user by member code, username and password, then records the client device,
 * opens a login session and returns a session view model. The checks run in a fixed order: member,
 * then credentials, then status, then device limit. The first check that fails returns a view
 * model holding only ErrorCode, and nothing is saved. The device, session and history rows are
 * staged on one context and written together by a single SaveChanges.
 */
using TELVILIO.Common;
using TELVILIO.Common.Const;
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Linq;

namespace TELVILIO.Manager
{
    public class AuthManager
    {
        private readonly TELVILIOEntities context;

        public AuthManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Login with username, member code and password; on failure only ErrorCode (ErrorCodeEnum) is set
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public UserSessionVM Login(LoginRequest value)
        {
            var member = context.Members.FirstOrDefault(x => x.Kode == value.MemberKode);
            if (member == null)
            {
                return new UserSessionVM { ErrorCode = (int)ErrorCodeEnum.MemberNotFound };
            }

            // The hashed password is compared inside the query itself, so an unknown username and
            // a wrong password give the same error.
            var password = Encryptor.ToMD5(value.Password);
            var user = context.Users.FirstOrDefault(x => x.Username == value.Username && x.MemberID == member.MemberID && x.Password == password);
            if (user == null)
            {
                return new UserSessionVM { ErrorCode = (int)ErrorCodeEnum.UsernamePasswordInvalid };
            }

            // Status is checked only after the credentials match, so an inactive user with a wrong
            // password gets UsernamePasswordInvalid, not UserIsNotActive.
            if (user.StatusID != (int)Constants.Status.Aktif)
            {
                return new UserSessionVM { ErrorCode = (int)ErrorCodeEnum.UserIsNotActive };
            }

            var now = DateTime.UtcNow;

            #region Device
            // When no DeviceId is sent, device tracking is skipped entirely, so such logins
            // neither count toward nor hit the device limit.
            if (!string.IsNullOrEmpty(value.DeviceId))
            {
                var device = context.UserDevices.FirstOrDefault(x => x.UserID == user.UserID && x.MemberID == member.MemberID && x.DeviceID == value.DeviceId);
                if (device == null)
                {
                    var maksimalDevice = context.Pengaturans.Where(x => x.MemberID == member.MemberID).Select(x => x.MaksimalDevice).FirstOrDefault();
                    var totalDevice = context.UserDevices.Count(x => x.UserID == user.UserID && x.MemberID == member.MemberID);
                    // A null or zero MaksimalDevice means no limit. For example, with a limit of 3
                    // and three stored devices, a fourth new device is rejected, while each of the
                    // three known devices still logs in through the else branch.
                    if (maksimalDevice.GetValueOrDefault() > 0 && totalDevice >= maksimalDevice.Value)
                    {
                        return new UserSessionVM { ErrorCode = (int)ErrorCodeEnum.MaxClientConnected };
                    }

                    context.UserDevices.Add(new UserDevice
                    {
                        MemberID = member.MemberID,
                        UserID = user.UserID,
                        DeviceID = value.DeviceId,
                        UserAgent = value.UserAgent,
                        ClientIP = value.ClientIp,
                        CreatedDate = now,
                        UpdatedDate = now
                    });
                }
                else
                {
                    device.UserAgent = value.UserAgent;
                    device.ClientIP = value.ClientIp;
                    device.UpdatedDate = now;
                }
            }
            #endregion

            // Each of these lookups may return null; the fallbacks in the result prefer siswa,
            // then pengajar, then cabang.
            var role = context.Roles.FirstOrDefault(x => x.RoleID == user.RoleID);
            var siswa = context.Siswas.FirstOrDefault(x => x.UserID == user.UserID);
            var pengajar = context.Pengajars.FirstOrDefault(x => x.UserID == user.UserID);
            var cabang = context.Cabangs.FirstOrDefault(x => x.UserID == user.UserID);

            #region Session
            // Format "N" gives 32 hex digits without hyphens. The same token is returned as both
            // Token and UniqueCode, and the session expires seven days after the UTC login time.
            var token = Guid.NewGuid().ToString("N");
            var expired = now.AddDays(7);

            context.LoginSessions.Add(new LoginSession
            {
                Token = token,
                MemberID = member.MemberID,
                UserID = user.UserID,
                Username = user.Username,
                CreatedDate = now,
                ExpiredDate = expired
            });

            var history = new LoginHistory
            {
                MemberID = member.MemberID,
                UserID = user.UserID,
                Username = user.Username,
                CreatedDate = now,
                ExpiredDate = expired,
                MacAddress = value.MacAddress,
                ClientIP = value.ClientIp
            };
            context.LoginHistories.Add(history);

            // This one save writes the device insert or update, the session and the history row.
            // LoginHistoryID is read only after this call, so any key generated on insert is
            // available.
            context.SaveChanges();
            #endregion

            // FullName falls back to the username when no profile matches. CabangID takes the
            // cabang row's own ID, else the branch stored on the siswa, else the one on the
            // pengajar.
            return new UserSessionVM
            {
                UserSessionID = history.LoginHistoryID,
                Token = token,
                UserID = user.UserID,
                UserName = user.Username,
                FullName = siswa?.Nama ?? pengajar?.Nama ?? cabang?.Nama ?? user.Username,
                RoleID = user.RoleID,
                RoleCode = role?.Code ?? string.Empty,
                RoleName = role?.Name ?? string.Empty,
                LoginTime = now,
                ClientIP = value.ClientIp,
                ClientInfo = value.UserAgent,
                ForeignID = siswa?.SiswaID ?? pengajar?.PengajarID ?? cabang?.CabangID,
                MemberID = member.MemberID,
                MemberCode = member.Kode,
                Tipe = siswa?.Tipe,
                UniqueCode = token,
                SiswaID = siswa?.SiswaID,
                PengajarID = pengajar?.PengajarID,
                CabangID = cabang?.CabangID ?? siswa?.CabangID ?? pengajar?.CabangID
            };
        }
    }
}
