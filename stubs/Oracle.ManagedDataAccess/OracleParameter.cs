// Stand-in for Oracle's ODP.NET client: see OracleConnection.cs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Only four of ODP.NET's many OracleDbType members.
    /// </summary>
    public enum OracleDbType
    {
        Date,
        Int32,
        Int64,
        Varchar2
    }

    public class OracleParameter
    {
        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        /// <summary>
        /// Read-only here; ODP.NET lets both ParameterName and OracleDbType be set after
        /// construction.
        /// </summary>
        public string ParameterName { get; }
        public OracleDbType OracleDbType { get; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        internal NpgsqlDbType NpgsqlDbType =>
            OracleDbType == OracleDbType.Varchar2 ? NpgsqlDbType.Varchar
            : OracleDbType == OracleDbType.Int32 ? NpgsqlDbType.Integer
            : OracleDbType == OracleDbType.Int64 ? NpgsqlDbType.Bigint
            : NpgsqlDbType.Timestamp;

        /// <summary>The value converted to the parameter's type, as Oracle does before it binds; null and DBNull go as NULL.</summary>
        internal object ConvertedValue()
        {
            if (Value == null || Value is DBNull)
            {
                return DBNull.Value;
            }
            switch (OracleDbType)
            {
                case OracleDbType.Varchar2: return Convert.ToString(Value);
                case OracleDbType.Int32: return Convert.ToInt32(Value);
                case OracleDbType.Int64: return Convert.ToInt64(Value);
                default: return Convert.ToDateTime(Value);
            }
        }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string parameterName, OracleDbType type)
        {
            OracleParameter parameter = new OracleParameter(parameterName, type);
            Add(parameter);
            return parameter;
        }

        public OracleParameter this[string parameterName] => this.First(p => p.ParameterName == parameterName);
    }
}
