/*
 * Keeps string values with an expiry time in the Cache table through the shared base storage, as a
 * single instance. Expired entries are found and deleted only when they are read.
 */
using BraneTro.Models.ORM;
using System;
using System.Threading.Tasks;

namespace BraneTro.Service.Storage
{
    public class Caching: BaseDatabase
    {

        private static readonly Caching _instance = new Caching();

        protected string DBName = "Cache";

        private Caching()
        {
        }

        public static Caching Instance
        {
            get { return _instance; }
        }

        public async Task<Boolean> Set(String key, String value)
        {
            // The default lifetime is seven days from the moment of writing.
            return await Set(key, value, TimeSpan.FromDays(7));
        }

        public async Task<Boolean> Set(String key, String value, TimeSpan ttl)
        {
            return await Set<Cache>(new Cache { Key = key, Value = value, ExpireAt = DateTime.Now.Add(ttl) });
        }

        public async Task<String> Get(String key)
        {
            Cache cache = await Get<Cache>(key);
            if (cache == null)
            {
                return null;
            }
            // Expiry is inclusive: with a one-hour ttl set at 10:00, ExpireAt is 11:00, and a read
            // at exactly 11:00 already returns null.
            if (cache.ExpireAt <= DateTime.Now)
            {
                await Remove(key);
                return null;
            }
            return cache.Value;
        }

        public async Task<Boolean> Remove(String key)
        {
            return await Remove<Cache>(key);
        }
    }
}
