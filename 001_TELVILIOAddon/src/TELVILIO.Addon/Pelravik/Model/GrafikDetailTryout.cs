/*
 * Chart data for tryout details, held as separate lists of package names, tryout counts, scores
 * and averages.
 */
using System.Collections.Generic;

namespace TELVILIO.Addon.Pelravik.Model
{
    public class GrafikDetailTryoutDto
    {
        public List<string> NamaPaket { get; set; }
        public List<int> JumlahTryout { get; set; }
        public List<double> NilaiTryout { get; set; }
        public List<double> NilaiRataRata { get; set; }
    }
}
