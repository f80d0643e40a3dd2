// Stand-in for Oracle's ODP.NET client: see OracleConnection.cs.
using System.Globalization;

namespace Oracle.ManagedDataAccess.Types
{
    /// <summary>A stored function's NUMBER result.</summary>
    public struct OracleDecimal
    {
        private readonly decimal value;

        public OracleDecimal(decimal value)
        {
            this.value = value;
        }

        public double ToDouble() => (double)value;

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }
}
