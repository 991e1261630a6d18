/*
 * Decides for each WCF call whether it may run. The service-class method for the incoming action
 * is found, a bearer token from the HTTP Authorization header is validated, and the principal is
 * stored in the authorization context. Access needs [AllowAnonymous] on the method, or a valid
 * token whose roles meet [Authorize] on both class and method; AdditionalCheckAccess handlers may
 * then overrule that.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Jalbeno.Framework.Authentication
{
    /// <summary>
    /// Grants a call that carries a valid bearer token in its HTTP Authorization header and has the roles
    /// the service's [Authorize] asks for; an operation marked [AllowAnonymous] needs neither. The token's
    /// principal, or an anonymous one without a valid token, goes into the authorization context as "Principal".
    /// </summary>
    public class JwtAuthorizationManager : ServiceAuthorizationManager
    {
        /// <summary>
        /// Supplies SigningKey and TokenValidationParameters; with a null SigningKey no token is
        /// accepted, so only [AllowAnonymous] operations pass unless a handler grants access.
        /// </summary>
        private readonly JalbenoDataServiceOptions m_options;

        public JwtAuthorizationManager(JalbenoDataServiceOptions options)
        {
            m_options = options;
        }

        /// <summary>
        /// Handlers may change AccessGranted and set Message; the values left in the args decide
        /// the call.
        /// </summary>
        public event EventHandler<AdditionalCheckAccessEventArgs> AdditionalCheckAccess;

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            var serviceType = operationContext.Host.Description.ServiceType;
            var method = GetServiceMethod(operationContext, serviceType);
            // Without the HTTP request property, e.g. on a non-HTTP binding, there is no header
            // and the call counts as tokenless.
            var httpRequest = operationContext.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out var property)
                ? property as HttpRequestMessageProperty
                : null;

            var principal = ValidateToken(httpRequest?.Headers[HttpRequestHeader.Authorization]);
            // Set on every call that gets this far, with an identity-less principal when no valid
            // token came, so later code reading it finds no null.
            operationContext.ServiceSecurityContext.AuthorizationContext.Properties["Principal"] = principal ?? new ClaimsPrincipal(new ClaimsIdentity());

            // && binds tighter than ||; a null method is not anonymous, and IsInRoles passes for
            // it, so only the class roles count then.
            var accessGranted = method?.IsDefined(typeof(AllowAnonymousAttribute), true) == true
                                || principal != null && IsInRoles(principal, serviceType) && IsInRoles(principal, method);

            var args = new AdditionalCheckAccessEventArgs
            {
                AccessGranted = accessGranted,
                CustomAttributesOnType = serviceType.GetCustomAttributes(true),
                HttpRequestHeaders = httpRequest?.Headers
            };
            AdditionalCheckAccess?.Invoke(this, args);

            // A denial without a message just returns false to WCF.
            if (!args.AccessGranted && !string.IsNullOrEmpty(args.Message))
            {
                throw new FaultException(args.Message);
            }

            return args.AccessGranted;
        }

        private ClaimsPrincipal ValidateToken(string authorization)
        {
            const string scheme = "Bearer ";
            // Only the "Bearer " scheme, in any letter case, is read: "bearer abc " becomes "abc"
            // after skipping 7 characters and trimming.
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) || m_options.SigningKey == null)
            {
                return null;
            }

            try
            {
                return new JwtSecurityTokenHandler().ValidateToken(authorization.Substring(scheme.Length).Trim(), m_options.TokenValidationParameters, out _);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsInRoles(ClaimsPrincipal principal, MemberInfo member)
        {
            // Each [Authorize] with non-empty Roles is one requirement whose comma list gives
            // alternatives: Roles "A, B" plus Roles "C" needs C and also A or B. No such
            // attributes leaves an empty set, which All accepts; a null member passes.
            var roles = member?.GetCustomAttributes<AuthorizeAttribute>(true)
                .Where(a => !string.IsNullOrEmpty(a.Roles))
                .Select(a => a.Roles.Split(',').Select(r => r.Trim()));
            return roles == null || roles.All(anyOf => anyOf.Any(principal.IsInRole));
        }

        /// <summary>
        /// The method of the service class that implements the called operation.
        /// </summary>
        private static MethodInfo GetServiceMethod(OperationContext operationContext, Type serviceType)
        {
            var action = operationContext.IncomingMessageHeaders.Action;
            foreach (var endpoint in operationContext.Host.Description.Endpoints)
            {
                // The operation whose first message, the request, carries the incoming Action.
                var operation = endpoint.Contract.Operations.FirstOrDefault(o => o.Messages.Count > 0 && o.Messages[0].Action == action);
                if (operation?.SyncMethod != null)
                {
                    var map = serviceType.GetInterfaceMap(endpoint.Contract.ContractType);
                    var index = Array.IndexOf(map.InterfaceMethods, operation.SyncMethod);
                    // Maps the contract method to the class method implementing it, so attributes
                    // placed on the class's method are seen.
                    return index >= 0 ? map.TargetMethods[index] : operation.SyncMethod;
                }
            }

            return null;
        }
    }
}
