// Stand-in for Oracle's ODP.NET client: see OracleConnection.cs.
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Fills tables as Oracle names their columns: an unquoted name in upper case (PostgreSQL
    /// gives it in lower case), a quoted alias as it is written.
    /// </summary>
    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataTable dataTable)
        {
            int rows = new NpgsqlDataAdapter(selectCommand.ToNpgsql()).Fill(dataTable);
            NameColumns(dataTable);
            return rows;
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            int rows = new NpgsqlDataAdapter(selectCommand.ToNpgsql()).Fill(dataSet, srcTable);
            NameColumns(dataSet.Tables[srcTable]);
            return rows;
        }

        private void NameColumns(DataTable table)
        {
            string[] quoted = Regex.Matches(selectCommand.CommandText, "\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            foreach (DataColumn column in table.Columns)
            {
                if (!quoted.Contains(column.ColumnName))
                {
                    column.ColumnName = column.ColumnName.ToUpperInvariant();
                }
            }
        }

        public void Dispose() { }
    }
}
