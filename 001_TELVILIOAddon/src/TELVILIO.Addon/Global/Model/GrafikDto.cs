/*
 * Chart shapes: GrafikTryoutDto holds per-paket lists of names, counts and scores, and GrafikDto
 * holds category labels with named DetailDto series of numbers.
 */
using System.Collections.Generic;

namespace TELVILIO.Addon.Global.Model
{
    public class GrafikTryoutDto
    {
        public List<string> NamaPaket { get; set; }

        public List<int> JumlahTryout { get; set; }

        public List<double> NilaiTryout { get; set; }

        public List<double> NilaiRataRata { get; set; }
    }

    public class DetailDto
    {
        public string Name { get; set; }
        public List<double> Data { get; set; }
    }

    public class GrafikDto
    {
        public List<string> Categories { get; set; }
        public List<DetailDto> Series { get; set; }
    }
}
