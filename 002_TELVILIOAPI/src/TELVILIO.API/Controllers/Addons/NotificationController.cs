/*
 * Sends purchase and registration e-mails through NotificationService. The approve and reject
 * actions take a purchase id and load the purchase with BeliManager over the Global connection.
 * They then load the buying member with MemberManager and e-mail a fixed message to the purchase's
 * address. The register action is exempt from the class-level authorization and builds an HTML
 * body from its query-string values. Each action returns the string Success with HTTP 200 once
 * EmailSend completes.
 */
using System;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Configuration;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Manager;
using TELVILIO.API.Handler;
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers.Addons
{
    [Authorize]
    public class NotificationController : ApiController
    {
        /// <summary>
        /// The leading ~ makes the route absolute; the class has no RoutePrefix, so the path is
        /// exactly as written.
        /// </summary>
        [Route("~/api/notification/belajarpintar/approve")]
        [HttpGet]
        public async Task<IHttpActionResult> NotifBelajarPintarApprove([FromUri] long id)
        {
            // Zero is rejected before any configuration or database access; negative ids are not
            // checked here.
            if (id == 0)
                throw new ApiException("Bad Request");

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var pembeliManager = new BeliManager(connGlobal);
            var memberManager = new MemberManager();

            var notificationService = new NotificationService();
            // The purchase supplies both the recipient address and the MemberID used for the
            // member lookup.
            var purchase = await pembeliManager.GetForNotif(id);

            if (purchase == null)
                throw new ApiException("Not Found");

            // A purchase with no MemberID is looked up as member 0.
            var member = memberManager.GetById(purchase.MemberID.GetValueOrDefault());

            // Plain-text body with \n line breaks, unlike the register mail, which uses <br>.
            var body = "Selamat! Kamu telah berhasil mengakses Try Out dari Sinar Ilmu. \n\n" +
                "Jadwal pengerjaan Try Out bisa dimulai dari saat ini, ya!\n\n" +
                "Semoga pengalaman belajarmu menjadi lebih bermanfaat dan membantu persiapanmu dengan baik. Terus semangat dan selamat belajar!";

            await notificationService.EmailSend(new EmailDTO()
            {
                To = purchase.Email,
                Subject = "Pembelian Paket",
                Body = body,
                MemberKode = member.Kode
            });

            return new IDEActionResult<string>(Request, "Success", HttpStatusCode.OK);
        }

        [Route("~/api/notification/belajarpintar/reject")]
        [HttpGet]
        public async Task<IHttpActionResult> NotifBelajarPintarReject([FromUri] long id)
        {
            // Same checks and lookups as the approve action; only the message body differs.
            if (id == 0)
                throw new ApiException("Bad Request");

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var pembeliManager = new BeliManager(connGlobal);
            var memberManager = new MemberManager();

            var notificationService = new NotificationService();
            var purchase = await pembeliManager.GetForNotif(id);

            if (purchase == null)
                throw new ApiException("Not Found");

            var member = memberManager.GetById(purchase.MemberID.GetValueOrDefault());

            var body =
                "Mohon maaf, saat ini kamu belum dapat mengakses Try Out karena belum memenuhi persyaratan yang diperlukan. Silakan ulangi kembali dan pastikan kamu telah mengikuti semua syarat dan ketentuan dengan benar, ya! Terima kasih ☺\n";

            await notificationService.EmailSend(new EmailDTO()
            {
                To = purchase.Email,
                Subject = "Pembelian Paket",
                Body = body,
                MemberKode = member.Kode
            });
            return new IDEActionResult<string>(Request, "Success", HttpStatusCode.OK);
        }

        [Route("~/api/notification/belajarpintar/register")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<IHttpActionResult> NotifBelajarPintarRegister(
            [FromUri(Name = "email")] string email,
            [FromUri(Name = "memberKode")] string memberKode,
            [FromUri(Name = "password")] string password,
            [FromUri(Name = "url")] string url)
        {
            // Only email and memberKode are required; a null password or url is interpolated as an
            // empty string.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(memberKode))
                throw new ApiException("Bad Request");

            var body = "Kamu telah berhasil melakukan pendaftaran akun pada aplikasi Sinar Ilmu. Berikut informasi akun/akses login Kamu:<br>";
            body += $"Username/email: {email}<br>";
            body += $"Password: {password}<br><br>";
            body += "Yuk mulai belajar bersama Sinar Ilmu dari sekarang, agar kamu bisa meraih cita-citamu!<br><br>";
            body += "Silakan login melalui link berikut yaa<br>";
            body += $"{url}<br><br>";
            body += "Tetap semangat dan selamat belajar";

            var notificationService = new NotificationService();

            // MemberKode comes straight from the query string here rather than from a
            // MemberManager lookup.
            await notificationService.EmailSend(new EmailDTO()
            {
                To = email,
                Subject = "Registrasi Berhasil ",
                Body = body,
                MemberKode = memberKode
            });

            return new IDEActionResult<string>(Request, "Success", HttpStatusCode.OK);
        }
    }
}
