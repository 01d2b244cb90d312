/*
 * Carries a student's target university and major for a tryout: one chosen pair with names, two
 * ranked slots of nullable IDs with names, and a list of PassingSelectionDTO picks.
 * TryoutKuPassingSelectDTO is a flat display row for one choice.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System.Collections.Generic;
    using TELVILIO.Manager.Models;

    public class TryoutKuPassingDTO : BaseDTO
    {
        public int TryoutKuPassingID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramDetailID { get; set; }

        public int PassingID { get; set; }

        public string NamaUniversitas { get; set; }

        public int PassingDetailID { get; set; }

        public string Jurusan { get; set; }

        /// <summary>
        /// The two slots are nullable, so an empty choice is null rather than 0.
        /// </summary>
        public int? Smptn1 { get; set; }

        public string Smptn1Name { get; set; }

        public int? SmptnJurusan1 { get; set; }

        public string SmptnJurusan1Name { get; set; }

        public int? Smptn2 { get; set; }

        public string Smptn2Name { get; set; }

        public int? SmptnJurusan2 { get; set; }

        public string SmptnJurusan2Name { get; set; }
        public List<PassingSelectionDTO> PassingSelections { get; set; }
    }

    public class TryoutKuPassingSelectDTO
    {
        public int TryoutKuPassingID { get; set; }

        public int PassingID { get; set; }

        public string NamaUniversitas { get; set; }

        public int PassingDetailID { get; set; }

        public string Jurusan { get; set; }
    }

    public class PassingSelectionDTO
    {
        /// <summary>
        /// Null when the selection carries no TryoutKuPassingID.
        /// </summary>
        public int? TryoutKuPassingID { get; set; }

        public int PassingID { get; set; }

        public int PassingDetailID { get; set; }
    }
}
