/*
 * Service host factory that replaces each created host's authorization manager with a
 * JwtAuthorizationManager and adds a database check on top of it. After the JWT manager grants
 * access, the AdditionalCheckAccess handler looks at service types marked with
 * VerifyDatabaseIdentifierAttribute. For those it requires a JalbenoDatabaseIdentifier request
 * header equal to this database's identifier. That identifier is fetched once per factory instance
 * and cached under a lock.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using Jalbeno.Framework.Authentication;
using Jalbeno.WCF.Common.Properties;

namespace Jalbeno.WCF.Common
{
    public class JwtAuthorizationManagerServiceHostFactory : ServiceHostFactory
    {
        /// <summary>
        /// Guards the one-time load of the cached identifier below.
        /// </summary>
        private readonly object m_databaseIdentifierFromDatabaseLock = new object();

        /// <summary>
        /// Null or empty means not loaded yet, so an empty result from the lookup is fetched again
        /// on the next request.
        /// </summary>
        private string m_databaseIdentifierFromDatabase;

        /// <summary>
        /// When overridden in a derived class, creates a <see cref="T:System.ServiceModel.ServiceHost" /> for a specified type of service with a specific base address.
        /// </summary>
        /// <param name="serviceType">Specifies the type of service to host.</param>
        /// <param name="baseAddresses">The <see cref="T:System.Array" /> of type <see cref="T:System.Uri" /> that contains the base addresses for the service hosted.</param>
        /// <returns>
        /// A <see cref="T:System.ServiceModel.ServiceHost" /> for the type of service specified with a specific base address.
        /// </returns>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var serviceHost = base.CreateServiceHost(serviceType, baseAddresses);
            // Set on the host the base factory returned, before that host is opened.
            serviceHost.Authorization.ServiceAuthorizationManager = this.InitializeServiceAuthorizationManager();
            return serviceHost;
        }

        private ServiceAuthorizationManager InitializeServiceAuthorizationManager()
        {
            var options =
                new JalbenoDataServiceOptions(
                    Settings.Default
                        .DataServiceOptionsConfiguration);

            var serviceAuthorizationManager = new JwtAuthorizationManager(options);

            // The handler runs after the JWT manager's own decision and may revoke access.
            serviceAuthorizationManager.AdditionalCheckAccess += this.ServiceAuthorizationManagerOnAdditionalCheckAccess;

            return serviceAuthorizationManager;
        }

        private void ServiceAuthorizationManagerOnAdditionalCheckAccess(object sender,
            AdditionalCheckAccessEventArgs e)
        {
            // Only narrows a grant: requests already denied stay denied.
            if (!e.AccessGranted)
            {
                return;
            }

            var hasVerifyDatabaseIdentifierAttribute = e.CustomAttributesOnType.Any(a => a is VerifyDatabaseIdentifierAttribute);

            // Service types without the attribute need no header.
            if (!hasVerifyDatabaseIdentifierAttribute)
            {
                return;
            }

            // A missing header collection gives null here, which the next check denies like a
            // missing header.
            var databaseIdentifier = e.HttpRequestHeaders?.Get("JalbenoDatabaseIdentifier");

            if (string.IsNullOrEmpty(databaseIdentifier))
            {
                e.Message = "No JalbenoDatabaseIdentifier header";
                e.AccessGranted = false;
                return;
            }

            // The comparison ignores case: header "abc" matches a stored "ABC".
            if (!string.Equals(databaseIdentifier, this.DatabaseIdentifier, StringComparison.OrdinalIgnoreCase))
            {
                e.Message = "JalbenoDatabaseIdentifier do not match. Wrong Database.";
                e.AccessGranted = false;
                return;
            }

            e.AccessGranted = true;
        }

        private string DatabaseIdentifier
        {
            get
            {
                // Double-checked lookup: the lock is taken only until a non-empty value is cached,
                // and the second check stops a waiting thread from fetching again.
                if (!string.IsNullOrEmpty(this.m_databaseIdentifierFromDatabase))
                {
                    return this.m_databaseIdentifierFromDatabase;
                }

                lock (this.m_databaseIdentifierFromDatabaseLock)
                {
                    if (!string.IsNullOrEmpty(this.m_databaseIdentifierFromDatabase))
                    {
                        return this.m_databaseIdentifierFromDatabase;
                    }

                    this.m_databaseIdentifierFromDatabase = Jalbenov4Utilities.GetFullDatabaseIdentifier();

                    return this.m_databaseIdentifierFromDatabase;
                }
            }
        }
    }
}
