/*
 * Abstract Unity-based WCF service host factory whose hosts are authorized by a
 * JwtAuthorizationManager with an extra database check. Derived classes supply the Unity container
 * setup; CreateServiceHost lets the base build the host and then installs the manager. Its
 * AdditionalCheckAccess handler keeps a JWT grant only in two cases. Either the service type lacks
 * VerifyDatabaseIdentifierAttribute, or the JalbenoDatabaseIdentifier header matches, ignoring
 * case, the identifier from Jalbenov4Utilities. That identifier is looked up once per factory and
 * cached.
 */
namespace Jalbeno.WCF.Common
{
    using Jalbeno.Framework.Authentication;
    using Jalbeno.WCF.Common.Properties;
    using System;
    using System.Linq;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using Unity.Wcf;
    using System.ServiceModel.Description;

    public abstract class JwtAuthorizationManagerUnityServiceHostFactory : UnityServiceHostFactory
    {
        /// <summary>
        /// Serializes the first identifier lookup, so concurrent requests run it only once.
        /// </summary>
        private readonly object m_databaseIdentifierFromDatabaseLock = new object();

        /// <summary>
        /// Cached identifier. It counts as unloaded while null or empty, so an empty lookup result
        /// is fetched again on later requests.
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
            // The new manager replaces the one on the host that the base factory produced.
            serviceHost.Authorization.ServiceAuthorizationManager = this.InitializeServiceAuthorizationManager();
            return serviceHost;
        }

        private ServiceAuthorizationManager InitializeServiceAuthorizationManager()
        {
            var options = new JalbenoDataServiceOptions(Settings.Default.DataServiceOptionsConfiguration);

            var serviceAuthorizationManager = new JwtAuthorizationManager(options);

            // Subscribing here lets the handler adjust the access decision for this host's
            // requests.
            serviceAuthorizationManager.AdditionalCheckAccess += this.ServiceAuthorizationManagerOnAdditionalCheckAccess;

            return serviceAuthorizationManager;
        }

        private void ServiceAuthorizationManagerOnAdditionalCheckAccess(object sender, AdditionalCheckAccessEventArgs e)
        {
            // A request the JWT manager already rejected is left as it is.
            if (!e.AccessGranted)
            {
                return;
            }

            var hasVerifyDatabaseIdentifierAttribute = e.CustomAttributesOnType.Any(a => a is VerifyDatabaseIdentifierAttribute);

            if (!hasVerifyDatabaseIdentifierAttribute)
            {
                return;
            }

            // With no header collection the value is null, and the request is rejected below with
            // the missing-header message.
            var databaseIdentifier = e.HttpRequestHeaders?.Get("JalbenoDatabaseIdentifier");

            if (string.IsNullOrEmpty(databaseIdentifier))
            {
                e.Message = "No JalbenoDatabaseIdentifier header";
                e.AccessGranted = false;
                return;
            }

            // Example: header "abc" against a cached "ABC" passes, while "xyz" is rejected as the
            // wrong database.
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
                // Fast path without locking once a value is cached. Inside the lock the check
                // repeats, because another thread may have loaded the value in the meantime.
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
