/*
 * Holds the process-wide MemoryCache.Default, shared by every instance of this class, together
 * with a fixed expiry value.
 */
using System.Runtime.Caching;
using System.Web;

namespace TELVILIO.Addon.Obsato
{
    public class CacheServiceAddon
    {
        private readonly MemoryCache cache;
        private readonly int expiredDuration;

        public CacheServiceAddon()
        {
            cache = MemoryCache.Default;
            expiredDuration = 1440;
        }
    }
}
