/*
 * Keeps per-device session values (password, outlet, user, token, names, features and serialized
 * user info) as string entries in the ApplicationSetting singleton, each behind an async get and
 * set pair keyed by a fixed string. Some values are also cached in static members. OutletId and
 * UserId are refreshed by their getters and setters. The token is kept in _Token, so Token can be
 * read synchronously once GetToken or SetToken has run. Missing outlet and user ids are looked up
 * through the repositories instead.
 */
using BraneTro.Repositories;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using PCLStorage;
using BraneTro.Service.Storage;
namespace BraneTro.Service
{
    public class LocalData
    {
        //Local DB Filename
        protected const string _fileName = "data.db3";

        //Local DB file path
        public static async Task<string> GetFilePath()
        {
            // OpenIfExists opens the file if it is there and creates an empty one if not, so a
            // path is returned whether or not the database has been written yet.
            IFile file = await FileSystem.Current.LocalStorage.CreateFileAsync(_fileName, CreationCollisionOption.OpenIfExists);
            return file.Path;
        }

        public static ApplicationSetting Settings
        {
            get { return ApplicationSetting.Instance; }
        }

        public static async Task<string> GetPassword()
        {
            return await Settings.Get("dashboard_key");
        }

        public static async Task SetPassword(string id)
        {
            await Settings.Set("dashboard_key", id);
        }

        public static async Task<string> GetCurrentOutletId()
        {
            // Overwrites the cached OutletId with the stored value each time, so the property
            // matches settings after this call.
            OutletId = await Settings.Get("outlet_id");
            return OutletId;
        }

        private static string _Token;

        public static string OutletId { get; set; }

        public static async Task SetOutletId(string id = "")
        {
            // An empty or omitted id asks OutletRepository for the current outlet instead. Either
            // way, the chosen id is cached and then persisted.
            if (string.IsNullOrEmpty(id))
            {
                OutletId = await OutletRepository.GetCurrentOutletId(true);
            }
            else
            {
                OutletId = id;
            }
            await Settings.Set("outlet_id", OutletId);
        }

        public static async Task<string> GetFeatures()
        {
            return await Settings.Get("features");
        }

        public static async Task SetFeatures(string id)
        {
            await Settings.Set("features", id);
        }

        public static string UserId { get; set; }

        public static async Task<string> GetUserId()
        {
            UserId = await Settings.Get("user_id");

            // When no id is stored, the registration id from AccountRepository is used. It is
            // cached in UserId but not written to settings, so the lookup repeats on every call
            // until SetUserId runs.
            UserId = string.IsNullOrEmpty(UserId) ? (await AccountRepository.GetRegistrationInfo()).RegistrationId.ToString() : UserId;

            return UserId;
        }

        public static async Task SetUserId(string id)
        {
            UserId = id;

            await Settings.Set("user_id", id);
        }

        public static async Task SetOutletName(string outletName)
        {
            await Settings.Set("outlet_name", outletName);
        }

        public static async Task<string> GetOutletName()
        {
            return await Settings.Get("outlet_name");
        }

        public static async Task<string> GetUsername()
        {
            return await Settings.Get("username");
        }

        public static async Task SetUsername(string username)
        {
            await Settings.Set("username", username);
        }

        public static async Task<string> GetToken()
        {
            // Refreshes the cache behind the Token property, which stays null until this or
            // SetToken has run.
            _Token = await Settings.Get("access_token");
            return _Token;
        }

        public static string Token
        {
            get { return _Token; }
        }

        public static async Task SetToken(string token)
        {
            await Settings.Set("access_token", token);
            // The cache is updated before WebClient.UpdateToken, so the update runs only after
            // both the setting and the static field hold the new token.
            _Token = token;

            //So we don't have to hammer the DB on every HTTP request
            WebClient.UpdateToken();
        }

        public static async Task<string> GetFullname()
        {
            return await Settings.Get("fullname");
        }

        public static async Task SetFullname(string fullname)
        {
            await Settings.Set("fullname", fullname);
        }

        public static async Task SetUserInfo(UserInfo userInfo)
        {
            // Stored as one JSON string under a single key. GetUserInfo reverses it with the same
            // serializer.
            var json = JsonConvert.SerializeObject(userInfo);
            await Settings.Set("user_info", json);
        }

        public static async Task<UserInfo> GetUserInfo()
        {
            var json = await Settings.Get("user_info");
            return JsonConvert.DeserializeObject<UserInfo>(json);
        }

        public static async Task<bool> GetOfflineOrdersEnabled()
        {
            // Reading this value also switches InternetManager into offline mode, and the result
            // is always true.
            InternetManager.OfflineModeEnabled = true;
            return true;
        }

        public static async Task SetOfflineOrdersEnabled(bool enable)
        {
            InternetManager.OfflineModeEnabled = true;
        }
    }
}
