// Stand-in for Oracle's ODP.NET client (Oracle.ManagedDataAccess), which is not served for
// .NET Framework here and has no Oracle server to reach: every call goes on to PostgreSQL
// through Npgsql. Only the members that DAL.DBCommon calls are here.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>A connection to PostgreSQL; its connection string is an Npgsql one, taken as it is.</summary>
    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Connection;

        public OracleConnection(string connectionString)
        {
            Connection = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State => Connection.State;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();

        public void Dispose() => Connection.Dispose();
    }
}
