using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests share one database, the stand-ins and the log files: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Calls a controller action as the host does: a POST whose body is the JSON request.</summary>
    internal static class Api
    {
        public static JObject Post(Func<HttpRequestMessage, HttpResponseMessage> action, object body)
        {
            return PostAsync(request => Task.FromResult(action(request)), body);
        }

        public static JObject PostAsync(Func<HttpRequestMessage, Task<HttpResponseMessage>> action, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/")
            {
                Content = new StringContent(JsonConvert.SerializeObject(body))
            };
            HttpResponseMessage response = action(request).Result;
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The TXN_NO that a transaction's ResponseMessage names.</summary>
        public static string TxnNo(JObject answer)
        {
            return Regex.Match((string)answer["ResponseMessage"], @"TXN_NO: (\d+)").Groups[1].Value;
        }

        /// <summary>A field of the TXN_DETAIL row that a transaction wrote.</summary>
        public static string Txn(string field, string txnNo)
        {
            return DBCommon.GetSingleRecord(field, "TXN_DETAIL", "WHERE TXN_NO = " + txnNo);
        }
    }
}
