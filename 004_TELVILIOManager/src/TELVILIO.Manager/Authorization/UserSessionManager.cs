/*
 * Declares an empty manager class that has only a parameterless constructor and holds no state.
 */
namespace TELVILIO.Manager
{
    public class UserSessionManager
    {

        public UserSessionManager()
        {
        }
    }
}
