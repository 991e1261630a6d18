using System.Security.Claims;
using System.Security.Principal;

namespace Jalbeno.Framework.Authentication
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// The user id the token carries, or null when the identity has none.
        /// </summary>
        public static int? GetUserId(this IIdentity identity)
        {
            var value = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            return int.TryParse(value, out var userId) ? userId : (int?)null;
        }
    }
}
