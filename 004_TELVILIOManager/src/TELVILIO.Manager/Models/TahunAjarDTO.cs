/*
 * TahunAjaran record whose StatusName is computed on read by comparing StatusID against
 * DataStatusEnum values.
 */
using TELVILIO.Manager.Enum;

namespace TELVILIO.Manager.Models
{
    public class TahunAjarDTO : BaseDTO
    {
        public int TahunAjaranID { get; set; }
        public string Kode { get; set; }
        public string Tahun { get; set; }
        public int Semester { get; set; }
        public int? StatusID { get; set; }
        /// <summary>
        /// Unlike the sibling DTOs, it compares against DataStatusEnum casts, and the Active text
        /// comes from the enum member name, so renaming that member changes the label. A null or
        /// any other value gives "None".
        /// </summary>
        public string StatusName
        {
            get
            {
                string result = "None";

                if (StatusID == (int)DataStatusEnum.Active)
                {
                    result = DataStatusEnum.Active.ToString();
                }
                else if (StatusID == (int)DataStatusEnum.NotActive)
                {
                    result = "Not Active";
                }
                else if (StatusID == (int)DataStatusEnum.Deleted)
                {
                    result = "Deleted";
                }

                return result;
            }
        }
    }
}
