/*
 * Mentor is the stored mentor record with name, position and status; MentorView and MentorUpdate
 * add nothing to it, and MentorCreate wraps one Mentor for a create request.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using Newtonsoft.Json;

    public class Mentor : BaseDTO
    {
        public Mentor()
        {
        }

        [Key]
        public int MentorID { get; set; }

        public string Nama { get; set; }

        public string Posisi { get; set; }

        public int StatusID { get; set; }
    }

    public class MentorView : Mentor
    {
        public MentorView()
        {
        }
    }

    public class MentorUpdate : Mentor
    {
        public MentorUpdate()
        {
        }
    }

    public class MentorCreate
    {
        public Mentor Mentor { get; set; }
    }
}
