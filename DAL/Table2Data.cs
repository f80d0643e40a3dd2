using System.Collections.Generic;

namespace DAL
{
    /// <summary>
    /// One entry of the tag mapper's "Table2" array: its details as Name/Value pairs
    /// (TAGID, VEHICLECLASS, BANKID, EXCCODE).
    /// </summary>
    public class Table2Data
    {
        public List<Table2Detail> Detail { get; set; }
    }

    public class Table2Detail
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
