// Stand-in for Oracle's ODP.NET client: see OracleConnection.cs.
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Unlike ODP.NET's OracleDataReader, this derives from no DbDataReader and offers only these
    /// few members.
    /// </summary>
    public class OracleDataReader
    {
        private readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows => reader.HasRows;
        public bool IsClosed => reader.IsClosed;

        public bool Read() => reader.Read();

        public bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);

        public object GetValue(int ordinal) => reader.GetValue(ordinal);

        public void Close() => reader.Close();
    }
}
