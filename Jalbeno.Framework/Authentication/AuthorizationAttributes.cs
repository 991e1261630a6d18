using System;

namespace Jalbeno.Framework.Authentication
{
    /// <summary>
    /// The operation may be called without a valid token.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowAnonymousAttribute : Attribute
    {
    }

    /// <summary>
    /// The caller needs a valid token and, where Roles is set, one of those comma separated roles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAttribute : Attribute
    {
        public string Roles { get; set; }
    }

    public class AdditionalCheckAccessEventArgs : EventArgs
    {
        public bool AccessGranted { get; set; }

        /// <summary>
        /// The custom attributes of the service class.
        /// </summary>
        public object[] CustomAttributesOnType { get; set; }

        /// <summary>
        /// The headers of the HTTP request, null for a request that did not come over HTTP.
        /// </summary>
        public System.Net.WebHeaderCollection HttpRequestHeaders { get; set; }

        /// <summary>
        /// Why access was refused; sent to the caller as the fault's reason.
        /// </summary>
        public string Message { get; set; }
    }
}
