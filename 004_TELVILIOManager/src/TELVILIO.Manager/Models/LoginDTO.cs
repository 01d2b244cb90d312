/*
 * Holds the UserName and Password pair for a login attempt.
 */
namespace TELVILIO.Manager.Models
{
    public class LoginDTO
    {
        public string UserName { get; set; }
        public string Password{ get; set; }

    }
}
