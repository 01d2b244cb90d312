using TELVILIO.Mongo.Entities;

namespace TELVILIO.Mongo.Repositories
{
    /// <summary>
    /// Binds the shared repository operations to the collection named DisplayPaket.
    /// </summary>
    public class DisplayPaketRepository : BaseRepository<DisplayPaket>
    {
        public DisplayPaketRepository() : base("DisplayPaket")
        {
        }
    }
}
