/*
 * Opens connections and builds commands for a database provider chosen at run time. The static
 * constructor registers the SQL Server and MySqlConnector factories. InitSystemSetting then picks
 * one factory and the connection string, and must run before CreateConnection, which otherwise
 * dereferences a null factory. ExecuteNonQuery builds a command on the caller's connection, which
 * it neither opens nor closes, runs it and disposes the command.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using MySqlConnector;

namespace ProspectDirector.Tools.PDDBX
{
    /// <summary>
    /// Data access. The provider's invariant name is read from PDDBX_PROVIDER (System.Data.SqlClient
    /// when unset) and the connection string from PDDBX_CONNECTION.
    /// </summary>
    internal sealed class DAL
    {
        private DbProviderFactory factory;
        private String connectionString;

        static DAL()
        {
            // These are the only names GetFactory can resolve, so any other PDDBX_PROVIDER value
            // makes InitSystemSetting throw.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory("MySqlConnector", MySqlConnectorFactory.Instance);
        }

        internal void InitSystemSetting()
        {
            var provider = Environment.GetEnvironmentVariable("PDDBX_PROVIDER") ?? "System.Data.SqlClient";
            factory = DbProviderFactories.GetFactory(provider);
            connectionString = Environment.GetEnvironmentVariable("PDDBX_CONNECTION");
        }

        internal DbConnection CreateConnection()
        {
            var conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            return conn;
        }

        /// <summary>
        /// Each parameter's name and value are copied into a parameter of the connection's own provider.
        /// </summary>
        internal DbCommand CreateCommand(DbConnection conn, String sql, params SqlParameter[] parameters)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var parameter in parameters)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = parameter.ParameterName;
                p.Value = parameter.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        internal Int32 ExecuteNonQuery(DbConnection conn, String sql, params SqlParameter[] parameters)
        {
            using (var cmd = CreateCommand(conn, sql, parameters))
            {
                // Only the command is disposed here, so the connection stays usable for further
                // statements; the result is the provider's affected-row count.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
