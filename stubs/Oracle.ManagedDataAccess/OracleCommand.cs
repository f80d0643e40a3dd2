// Stand-in for Oracle's ODP.NET client: see OracleConnection.cs.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Runs its SQL on PostgreSQL. Oracle's bare sysdate and SYSTIMESTAMP become LOCALTIMESTAMP
    /// and CURRENT_TIMESTAMP; :name bind variables go to Npgsql as written. A StoredProcedure
    /// command with a ReturnValue parameter calls a stored function, SELECT name(...), with the
    /// other parameters by name (BindByName) or in the order added, and puts the result into
    /// the ReturnValue parameter as an OracleDecimal.
    /// </summary>
    public class OracleCommand : DbCommand
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        public bool BindByName { get; set; }
        public override string CommandText { get; set; }
        /// <summary>
        /// ODP.NET's OracleCommand defaults CommandTimeout to 0, no limit; this one starts at 30
        /// seconds.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>
        /// Setting the base DbConnection throws here, where ODP.NET accepts a connection.
        /// </summary>
        protected override DbConnection DbConnection { get => Connection?.Connection; set => throw new NotSupportedException(); }
        /// <summary>
        /// Reading the base parameter collection throws here, where ODP.NET returns the command's
        /// parameters.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing, where ODP.NET tries to cancel the running statement.
        /// </summary>
        public override void Cancel() { }

        public override void Prepare() { }

        /// <summary>
        /// Throws, where ODP.NET returns a new OracleParameter.
        /// </summary>
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();

        public override int ExecuteNonQuery()
        {
            if (CommandType != CommandType.StoredProcedure)
            {
                return ToNpgsql().ExecuteNonQuery();
            }
            object result = ToNpgsql().ExecuteScalar();
            OracleParameter returnValue = Parameters.FirstOrDefault(p => p.Direction == ParameterDirection.ReturnValue);
            if (returnValue != null)
            {
                returnValue.Value = result is DBNull ? result : new OracleDecimal(Convert.ToDecimal(result));
            }
            return -1;
        }

        public override object ExecuteScalar() => ToNpgsql().ExecuteScalar();

        public new OracleDataReader ExecuteReader() => new OracleDataReader(ToNpgsql().ExecuteReader());

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ToNpgsql().ExecuteReader(behavior);

        internal NpgsqlCommand ToNpgsql()
        {
            NpgsqlCommand command = new NpgsqlCommand { Connection = Connection?.Connection, CommandTimeout = CommandTimeout };
            OracleParameter[] inputs = Parameters.Where(p => p.Direction != ParameterDirection.ReturnValue).ToArray();
            for (int i = 0; i < inputs.Length; i++)
            {
                string name = BindByName ? inputs[i].ParameterName : "p" + i;
                command.Parameters.Add(new NpgsqlParameter(name, inputs[i].NpgsqlDbType) { Value = inputs[i].ConvertedValue() });
            }
            if (CommandType == CommandType.StoredProcedure)
            {
                command.CommandText = "SELECT " + CommandText + "(" + string.Join(", ", command.Parameters.Select(p =>
                    BindByName ? p.ParameterName + " => :" + p.ParameterName : ":" + p.ParameterName)) + ")";
            }
            else
            {
                string sql = Regex.Replace(CommandText, @"\bsysdate\b", "LOCALTIMESTAMP", RegexOptions.IgnoreCase);
                command.CommandText = Regex.Replace(sql, @"\bsystimestamp\b", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);
            }
            return command;
        }
    }
}
