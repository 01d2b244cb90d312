/*
 * Holds small shared shapes: a list of API URLs, an id, code and name triple for lists, and the
 * fields of an email.
 */
namespace TELVILIO.Manager.Models
{
    public class ConfigDTO
    {
        public string[] ApiUrls { get; set; }
    }

    public class SimpleListDto
    {
        public int Id { get; set; }
        public string Kode { get; set; }
        public string Name { get; set; }
    }

    public class EmailDTO
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string MemberKode { get; set; }
    }
}
