/*
 * A video entry in a package with URL, thumbnail, order, description, tier flags and groups. The
 * view and update forms each add a materials list, and PaketProgramVideoListReq extends the common
 * list request with IsSkipSequence.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper;
    using TELVILIO.Common.Models;
    using System.Collections.Generic;

    public class PaketProgramVideo : BaseDTO
    {
        public PaketProgramVideo()
        {
        }

        [Key]
        public int PaketProgramVideoID { get; set; }

        public int PaketProgramID { get; set; }

        public string Nama { get; set; }

        public string Url { get; set; }

        public string UrlThumbnail { get; set; }

        /// <summary>
        /// Seq gives the video's position among the package's videos.
        /// </summary>
        public int Seq { get; set; }

        public string Deskripsi { get; set; }

        /// <summary>
        /// Plain bools, so an unset tier flag is false rather than null as on PaketProgramDetail.
        /// </summary>
        public bool IniGratis { get; set; }

        public bool IniReguler { get; set; }

        public bool IniPremium { get; set; }

        public string GrupAngkatan { get; set; }

        public string GrupBelajar { get; set; }
    }

    public class PaketProgramVideoView : PaketProgramVideo
    {
        public List<PaketProgramVideoMateri> DataMateri { get; set; }
    }

    public class PaketProgramVideoUpdate : PaketProgramVideo
    {
        public List<PaketProgramVideoMateri> DataMateri { get; set; }
    }

    public class PaketProgramVideoListReq : ApiRequestList
    {
        public bool IsSkipSequence { get; set; }
    }
}
