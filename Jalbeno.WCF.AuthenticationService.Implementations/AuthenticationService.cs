// Stand-in for the sign-in service (the product's own is not part of this code): checks a user's name and
// password against the users table (ts_DataUser, password stored as its SHA-256 hash) and returns a token
// signed with the DataServiceOptionsConfiguration settings that carries the user's id and, as roles, the
// names of the user's groups.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Authentication;
using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Properties;

namespace Jalbeno.WCF.AuthenticationService.Implementations
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class AuthenticationService : IAuthenticationService
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(8);

        [AllowAnonymous]
        public string Authenticate(string userName, string password)
        {
            Jalbenov4Utilities.Initialize();

            var user = new ts_DataUser_C(ts_evt.aktConnection, userName).FirstOrDefault(u => !u.IsGroup);
            if (user == null || password == null || user.Password != Hash(password))
            {
                return null;
            }

            var options = new JalbenoDataServiceOptions(Settings.Default.DataServiceOptionsConfiguration);
            var claims = new[] { new Claim(ClaimTypes.NameIdentifier, user.UserID.ToString()), new Claim(ClaimTypes.Name, user.LoginName) }
                .Concat(user.MemberOfGroups.Select(g => new Claim(ClaimTypes.Role, g.LoginName)));
            var token = new JwtSecurityToken(options.Issuer, options.Audience, claims, DateTime.UtcNow, DateTime.UtcNow.Add(TokenLifetime),
                options.SigningCredentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public static void Configure(ServiceConfiguration config)
        {
            config.ConfigureServiceForHttp<IAuthenticationService>(Settings.Default);
        }

        private static string Hash(string password)
        {
            using (var sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
            }
        }
    }
}
