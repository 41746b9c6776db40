/*
 * Exposes HTTP endpoints under api/Benutzer for changing a user's profile, settings and email and
 * for deleting a user. The authorized endpoints take the current user from the request context and
 * pass its Id, or the user object itself, on to BenutzerService, which does the work and supplies
 * the return value. Request bodies are read as loose JSON, and any missing field becomes an empty
 * string before the service call. The two email-change endpoints carry no authorization attribute
 * and pass a username and password to the service instead.
 */
using Microsoft.AspNetCore.Mvc;
using PriraRen.Server.ContentModel;
using Microsoft.Extensions.Logging;
using PriraRen.Server.Service;
using PriraRen.Server.Auth;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class BenutzerController : ControllerBase
    {
        private readonly ILogger<BenutzerController> _logger;
        private readonly BenutzerService _benutzerService;
        private readonly ElectronService _electronService;

        public BenutzerController(ILogger<BenutzerController> logger, BenutzerService benutzerService)
        {
            _logger = logger;
            this._benutzerService = benutzerService;
            // The Electron state comes from the shared singleton instance rather than from the
            // constructor parameters, so every controller instance reads the same flag.
            _electronService = ElectronService.Instance;
        }



        [HttpPut]
        [RenvodorAuthorize]
        [Route("updateProfile")]
        public Benutzer UpdateProfile([FromBody] JObject data)
        {
            // Every missing JSON field becomes an empty string, so the service always receives
            // non-null strings for all six values.
            string email = data["email"]?.ToString() ?? "";
            string vorname = data["vorname"]?.ToString() ?? "";
            string name = data["name"]?.ToString() ?? "";
            string unterschrift = data["unterschrift"]?.ToString() ?? "";
            string kundennummer = data["kundennummer"]?.ToString() ?? "";
            string settings = data["settings"]?.ToString() ?? "";

            // If no user object is stored under "User" in the request items, the method returns
            // null and never calls the service.
            Benutzer? ben = HttpContext.Items["User"] as Benutzer;
            if (ben == null) return null;

            return _benutzerService.UpdateBenutzer(ben.Id, name, vorname, email, unterschrift, kundennummer, settings);
        }

        [HttpPut]
        [RenvodorAuthorize]
        [Route("updateSettings")]
        public Benutzer UpdateSettings([FromBody] JObject data)
        {
            // Only the settings field is read, so any other profile fields in the body are ignored
            // here.
            string settings = data["settings"]?.ToString() ?? "";
            Benutzer? ben = HttpContext.Items["User"] as Benutzer;
            if (ben == null) return null;

            return _benutzerService.UpdateBenutzerSettings(ben.Id, settings);
        }


        


        [HttpDelete]
        [RenvodorAuthorize]
        [Route("delete")]
        public void DeleteBenutzer(Guid idUser)
        {
            // The delete runs only while Electron is active and only when the requested id equals
            // the caller's own id. Otherwise the request ends with no effect and no error.
            if(_electronService.IsElectronActive && idUser == HttpContext.GetBenutzer().Id) {
                _benutzerService.DeleteUser(idUser);
            }
        }

        [HttpDelete]
        [RenvodorAuthorize]
        [Route("deleteOwn")]
        public bool DeleteOwnBenutzer(dynamic data) 
        {
            var password = data["password"].Value;
            this._benutzerService.DeleteOwnUser(HttpContext.GetBenutzer(), password);
            // The result is always true once DeleteOwnUser returns, so a failure there can only
            // surface as an exception.
            return true;
        }

        [HttpPut]
        [RenvodorAuthorize]
        [Route("updateEmail")]
        public Benutzer UpdateEmail([FromBody] JObject data)
        {
            string email = data["email"]?.ToString() ?? "";
            string currentPassword = data["currentPassword"]?.ToString() ?? "";
            
            // The user object is passed whole, together with the current password from the body.
            Benutzer? ben = HttpContext.GetBenutzer();
            return this._benutzerService.UpdateEmail(email, currentPassword, ben);
        }

        [HttpPost]
        [Route("cancelEmailChange")]
        public bool CancelEmailChange([FromBody] JObject data)
        {
            // The username and password from the body are the only identification handed to the
            // service.
            string username = data["username"]?.ToString() ?? "";
            string password = data["password"]?.ToString() ?? "";

            return this._benutzerService.CancelEmailChange(username, password);
        }

        [HttpPost]
        [Route("resendEmailChangeConfirmation")]
        public bool ResendEmailChangeConfirmation([FromBody] JObject data)
        {
            string username = data["username"]?.ToString() ?? "";
            string password = data["password"]?.ToString() ?? "";

            return this._benutzerService.ResendEmailChangeConfirmation(username, password);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with MD5 and returns them as uppercase hex, two
        /// characters per byte, so the result is 32 characters long. For example, the byte 0x0A
        /// becomes "0A". A null input returns an empty string.
        /// </summary>
        public static string CreateMD5(string input)
        {
            if (input == null) return "";   
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                byte[] data = encoding.GetBytes(input);
                byte[] hash = md5.ComputeHash(data);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("X2"));
                return sb.ToString();
            }
            
        }


    }
}
