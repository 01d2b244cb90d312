/*
 * Program data carrier with nullable MaksimalPertemuan and StatusID fields.
 */
namespace TELVILIO.Manager.Models
{
    public class ProgramDTO : BaseDTO
    {
        public int ProgramID { get; set; }
        public string Nama { get; set; }
        public int? MaksimalPertemuan { get; set; }
        public int? StatusID { get; set; }
    }
}
