/*
 * Binds the shared repository operations to the collection named Artikel.
 */
using TELVILIO.Mongo.Entities;

namespace TELVILIO.Mongo.Repositories
{
    public class ArtikelRepository : BaseRepository<Artikel>
    {
        public ArtikelRepository() : base("Artikel")
        {
        }
    }
}
