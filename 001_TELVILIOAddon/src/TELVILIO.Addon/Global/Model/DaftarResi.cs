/*
 * Holds a NomorResi record with Jumlah and Dipakai counts and a StatusID, a view that adds a paket
 * name, user and status label, and two wrappers each carrying one DaftarResi for update and create
 * requests.
 */
using Dapper.Contrib.Extensions;

namespace TELVILIO.Addon.Global.Model
{
    public class DaftarResi : BaseDTO
    {
        /// <summary>
        /// Dapper.Contrib treats this property as the database-generated key on insert and update.
        /// </summary>
        [Key]
        public int DaftarResiID { get; set; }
        public string NomorResi { get; set; }
        public string BeliIds { get; set; }
        public int Jumlah { get; set; }
        public int Dipakai { get; set; }
        public int? StatusID { get; set; }

        public string KodePaketProgram { get; set; }
    }


    public class DaftarResiView : DaftarResi
    {
        public string NamaPaketProgram { get; set; }

        /// <summary>
        /// Maps StatusID 1, 2 and 3 to labels; null or any other value, such as 4, gives "None".
        /// </summary>
        public string StatusName
        {
            get
            {
                string status = "None";

                if (StatusID == 1)
                {
                    status = "Active";
                }
                else if (StatusID == 2)
                {
                    status = "Not Active";
                }
                else if (StatusID == 3)
                {
                    status = "Deleted";
                }

                return status;
            }
        }

        public string DipakaiOleh { get; set; }
    }

    public class DaftarResiUpdate
    {
        public DaftarResi DaftarResi { get; set; }
    }

    public class DaftarResiCreate
    {
        public DaftarResi DaftarResi { get; set; }
    }
}
