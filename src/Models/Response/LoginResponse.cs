/*
 * Holds the user name, access token, first and last name, user id and database name returned at
 * login.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Response {
    public class LoginResponse {
        public string UserName { get; set; }
        public string AccessToken { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserId { get; set; }
        public string DataBaseName { get; set; }
    }
}
