/*
 * Counts a package's tryouts, videos and streaming sessions, each as a total plus free, regular
 * and premium counts; no code here ties the three tier counts to the total.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class PaketProgramSummary
    {
        public int PaketProgramID { get; set; }
        public string PaketProgramName { get; set; }
        public int TotalTryout { get; set; }
        public int GratisTryout { get; set; }
        public int RegulerTryout { get; set; }
        public int PremiumTryout { get; set; }
        public int TotalVideos { get; set; }
        public int GratisVideos { get; set; }
        public int RegulerVideos { get; set; }
        public int PremiumVideos { get; set; }
        public int TotalStreaming { get; set; }
        public int GratisStreaming { get; set; }
        public int RegulerStreaming { get; set; }
        public int PremiumStreaming { get; set; }
    }
}
