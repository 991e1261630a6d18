using System.ServiceModel;

namespace Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IAuthenticationService
    {
        /// <summary>
        /// Signs a user in: returns a bearer token for the other services, or null when the name or the
        /// password is wrong.
        /// </summary>
        [OperationContract]
        string Authenticate(string userName, string password);
    }
}
