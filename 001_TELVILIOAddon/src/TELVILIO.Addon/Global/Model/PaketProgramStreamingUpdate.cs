/*
 * Adds the materials saved with a stream row; PaketProgramUpdate carries a list of these.
 */
namespace TELVILIO.Addon.Global.Model
{
    using System.Collections.Generic;

    public class PaketProgramStreamingUpdate : PaketProgramStreaming
    {
        public List<PaketProgramStreamingMateri> DataMateri { get; set; }
    }
}
