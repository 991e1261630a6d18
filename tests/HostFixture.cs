/*
 * Hosts the services once for the whole test run and gives tests a database and a client.
 * HostFixture picks a free loopback port and starts ServiceHostRunner on the Web directory. It
 * opens TestDatabase with the connection settings from that directory's Web.config, so the tests
 * write to the same database the services read. Call opens a new channel for each request and
 * sends the bearer token, and on request the database identifier, as HTTP headers. CreateUser
 * inserts a user, adds it to groups and signs it in through the authentication service to get a
 * token. HostCollection makes xUnit build one fixture for every class in the Host collection and
 * dispose it when they finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Host;
using Jalbeno.DataClasses.Connection;
using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;
using Xunit;

namespace Jalbeno.Tests
{
    /// <summary>
    /// The name in this attribute must match the Collection("Host") attribute on the test classes
    /// for them to share the fixture.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>
    /// Starts the Host's services on a free loopback port once for all tests, and calls them as a client does.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Runner started in the constructor and closed in Dispose.
        /// </summary>
        private readonly ServiceHostRunner m_runner;

        public HostFixture()
        {
            // The Web directory sits two levels above the test binaries.
            WebDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "Web"));
            // Binding to port 0 lets the system assign a free port. The listener is stopped
            // straight away so the services can bind that port themselves.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_runner = ServiceHostRunner.Start(WebDir, Port, out _);
            // Uses the same Server, Database, User and Password settings that the services read,
            // so inserted rows are visible to them.
            Db = new TestDatabase(new TsDBA(new ConnectionInfo
            {
                ServerName = Setting("Server"), DatabaseName = Setting("Database"), UserName = Setting("User"), Password = Setting("Password")
            }));
            // Computed once here, and sent with a request only when sendDatabaseIdentifier is set.
            DatabaseIdentifier = Db.Connection.GetFullDatabaseIdentifier();
        }

        public string WebDir { get; }
        public int Port { get; }
        public TestDatabase Db { get; }
        public string DatabaseIdentifier { get; }

        /// <summary>
        /// The settings element of Web.config's applicationSettings with this name.
        /// </summary>
        public XElement SettingElement(string name) =>
            XDocument.Load(Path.Combine(WebDir, "Web.config")).Descendants("setting").First(s => (string)s.Attribute("name") == name).Element("value");

        /// <summary>
        /// Throws when no setting has that name, because First finds no match.
        /// </summary>
        public string Setting(string name) => SettingElement(name).Value;

        /// <summary>
        /// Calls a service with the bearer token (if any) and the database identifier header (if asked). A returned
        /// stream must be read inside <paramref name="call"/>.
        /// </summary>
        public TResult Call<TChannel, TResult>(string service, string token, Func<TChannel, TResult> call, bool sendDatabaseIdentifier = false)
        {
            // Streamed transfer and the maximum message size let responses such as PDF streams
            // through. The five-minute send timeout covers slow operations.
            var binding = new BasicHttpBinding
            {
                TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue, SendTimeout = TimeSpan.FromMinutes(5)
            };
            // Each call gets its own factory, so no channel state carries from one test to
            // another.
            var factory = new ChannelFactory<TChannel>(binding, new EndpointAddress($"http://127.0.0.1:{Port}/{service}"));
            var channel = factory.CreateChannel();
            try
            {
                // The scope makes the outgoing message properties set below apply to calls on this
                // channel.
                using (new OperationContextScope((IContextChannel)channel))
                {
                    var request = new HttpRequestMessageProperty();
                    if (token != null)
                    {
                        request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    }

                    if (sendDatabaseIdentifier)
                    {
                        request.Headers["JalbenoDatabaseIdentifier"] = DatabaseIdentifier;
                    }

                    // Attaches the headers to every message sent inside this scope.
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                    return call(channel);
                }
            }
            finally
            {
                // Aborting in finally tears down the factory and channel at once, both after a
                // fault and after success. For this reason a returned stream is unreadable once
                // call returns.
                factory.Abort();
            }
        }

        /// <summary>
        /// Overload for operations with no result. It wraps the action so it returns null.
        /// </summary>
        public void Call<TChannel>(string service, string token, Action<TChannel> call, bool sendDatabaseIdentifier = false)
        {
            Call<TChannel, object>(service, token, c =>
            {
                call(c);
                return null;
            }, sendDatabaseIdentifier);
        }

        /// <summary>
        /// Signs in without a token and returns the token the authentication service issues.
        /// </summary>
        public string SignIn(string loginName, string password) =>
            Call<IAuthenticationService, string>("AuthenticationService.svc", null, s => s.Authenticate(loginName, password));

        /// <summary>
        /// A new user with the password "secret", a member of the named groups (made if missing), signed in.
        /// </summary>
        public (int UserId, string LoginName, string Token) CreateUser(params string[] groups)
        {
            // A new GUID makes every login name unique, so users never collide across tests or
            // runs.
            var loginName = "user" + Guid.NewGuid().ToString("N");
            var userId = Db.Insert("ts_datauser", new { loginname = loginName, password = "2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411" });
            foreach (var group in groups)
            {
                // Groups are ts_datauser rows with isgroup set. An existing group of that name is
                // reused, so tests asking for the same group share one row.
                var groupId = Db.Scalar<int?>("SELECT userid FROM ts_datauser WHERE loginname = @p0", group)
                              ?? Db.Insert("ts_datauser", new { loginname = group, isgroup = true });
                Db.Insert("ts_datausermembership", new { userid = userId, groupid = groupId });
            }

            // The password hash inserted above matches the password used here.
            return (userId, loginName, SignIn(loginName, "secret"));
        }

        public void Dispose()
        {
            // Stops the hosted services after every test in the collection has run.
            m_runner.Close();
        }
    }

    /// <summary>
    /// SQL on the services' database, for test data.
    /// </summary>
    public class TestDatabase
    {
        public TestDatabase(TsDBA connection)
        {
            Connection = connection;
        }

        public TsDBA Connection { get; }

        public int Execute(string sql, params object[] args) => Connection.Execute(sql, args);

        /// <summary>
        /// A direct cast rather than a conversion, so T must match the type of the value the query
        /// returns.
        /// </summary>
        public T Scalar<T>(string sql, params object[] args) => (T)Connection.ExecuteScalar(sql, args);

        /// <summary>
        /// Inserts a row with the given column values and returns its first column (the key).
        /// </summary>
        public int Insert(string table, object values)
        {
            // Columns and parameters come from the same property array, so @p0, @p1 and so on line
            // up with the values passed below. Quoting the names allows columns such as start and
            // end.
            var properties = values.GetType().GetProperties();
            var columns = string.Join(", ", properties.Select(p => "\"" + p.Name + "\""));
            var parameters = string.Join(", ", properties.Select((p, i) => "@p" + i));
            var row = 0;
            // RETURNING * hands back the inserted row, and its first column is taken as the key.
            // If no row comes back, 0 is returned.
            Connection.Query($"INSERT INTO {table} ({columns}) VALUES ({parameters}) RETURNING *", r => row = Convert.ToInt32(r.GetValue(0)),
                properties.Select(p => p.GetValue(values)).ToArray());
            return row;
        }
    }
}
