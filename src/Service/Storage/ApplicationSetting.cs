using BraneTro.Models.ORM;
using System;
using System.Threading.Tasks;

namespace BraneTro.Service.Storage
{
    /// <summary>
    /// The app's settings (token, user, outlet…), kept in SQLite without expiry. Get gives null for a key that is absent.
    /// </summary>
    public class ApplicationSetting : BaseDatabase
    {
        private static readonly ApplicationSetting _instance = new ApplicationSetting();

        private ApplicationSetting()
        {
        }

        public static ApplicationSetting Instance
        {
            get { return _instance; }
        }

        public async Task<String> Get(String key)
        {
            Setting setting = await Get<Setting>(key);
            return setting?.Value;
        }

        public async Task Set(String key, String value)
        {
            await Set<Setting>(new Setting { Key = key, Value = value });
        }

        public async Task Remove(String key)
        {
            await Remove<Setting>(key);
        }
    }
}
