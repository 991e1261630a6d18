using System;
using System.Data;
using System.Linq;
using Npgsql;

namespace Jalbeno.DataClasses.Connection
{
    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseIntegratedSecurity { get; set; }
    }

    /// <summary>
    /// Access to the PostgreSQL database. Each command takes a connection from the pool and gives it back,
    /// so one TsDBA serves concurrent callers. Values are passed as parameters @p0, @p1, ...
    /// </summary>
    public class TsDBA
    {
        private readonly string m_connectionString;

        public TsDBA(ConnectionInfo connectionInfo) : this(connectionInfo, true)
        {
        }

        /// <param name="connectionInfo">Where the database is.</param>
        /// <param name="openConnection">True to connect at once, so that a wrong setting fails here.</param>
        public TsDBA(ConnectionInfo connectionInfo, bool openConnection)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = connectionInfo.ServerName,
                Database = connectionInfo.DatabaseName,
                Username = connectionInfo.UserName,
                Password = connectionInfo.Password,
                // Commands commit on their own; none joins an ambient System.Transactions transaction, such as
                // the one Mono's net.tcp client channels leave open on a thread.
                Enlist = false
            };
            if (connectionInfo.UseIntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }

            m_connectionString = builder.ConnectionString;

            if (openConnection)
            {
                using (Open())
                {
                }
            }
        }

        public void Query(string sql, Action<IDataRecord> read, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    read(reader);
                }
            }
        }

        public int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, sql, args))
            {
                var result = command.ExecuteScalar();
                return result is DBNull ? null : result;
            }
        }

        /// <summary>
        /// The identifier of this database, made when its schema was created.
        /// </summary>
        public string GetFullDatabaseIdentifier()
        {
            return (string)ExecuteScalar("SELECT identifier FROM ts_databaseidentifier");
        }

        /// <summary>
        /// No connection is held between commands, so there is nothing left to close.
        /// </summary>
        public void CloseConnection()
        {
        }

        private NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(m_connectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, string sql, object[] args)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (var i = 0; i < args.Length; i++)
            {
                var value = args[i] is Enum ? Convert.ToInt32(args[i]) : args[i];
                command.Parameters.AddWithValue("p" + i, value ?? DBNull.Value);
            }

            return command;
        }
    }
}
