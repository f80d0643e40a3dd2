/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using System.Data.OleDb;
using System.Net.Http;


namespace DAL
{
    public class NoOpPlaceholder
    {
        public NoOpPlaceholder() { 
        }
    }
}
