/*
 * Checks apihelper against the StandIns program's HTTP services. The NIC token and Vahan calls are
 * tested as a pair, because a token from the first is what the second accepts. The tag-mapper
 * lookups are tested by registration number and by TAGID, each for its three outcomes: a tag,
 * "SKIP" and "NOT FOUND".
 */
using DAL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ApiHelperTests
    {
        private const string Services = "http://127.0.0.1:8090/";

        [Fact]
        public void GetsNicTokenThenVehicleDetails()
        {
            apihelper api = new apihelper();

            // The StandIns Token method answers only when the Basic credentials match its NicUser
            // and NicPassword settings, so these two values must match that configuration.
            string token = api.GetNIC_Token(Services + "nic/token", "nicuser", "nicpass", "1").Result;
            Assert.False(string.IsNullOrEmpty(token));
            JObject details = JObject.Parse(api.GetVehDetails(Services + "vahan/vehicledetails", token, "KA02CD5678", "1").Result);
            Assert.Equal("ANITA RAO", (string)details["owner_name"]);

            // A wrong password makes StandIns answer 401 with an empty body, which the helper is
            // expected to turn into null.
            Assert.Null(api.GetNIC_Token(Services + "nic/token", "nicuser", "wrong", "1").Result);
            Assert.Equal("FAILURE", (string)JObject.Parse(api.GetVehDetails(Services + "vahan/vehicledetails", "unknown", "KA02CD5678", "1").Result)["status"]);
        }

        [Fact]
        public void MapperLookupsTellFoundSkipAndNotFound()
        {
            apihelper api = new apihelper();

            Assert.Equal("34021FA8202300789004ABCD_04_607469", api.GetTAGID_ByRegNo_ChasiNo(Services, "KA01AB1234").Result);
            Assert.Equal("SKIP", api.GetTAGID_ByRegNo_ChasiNo(Services, "KA03EF9012").Result);
            Assert.Equal("NOT FOUND", api.GetTAGID_ByRegNo_ChasiNo(Services, "KA99ZZ9999").Result);
            // No service answers this path, which gives 404, and the lookup is expected to give
            // "SKIP" rather than "NOT FOUND".
            Assert.Equal("SKIP", api.GetTAGID_ByRegNo_ChasiNo("http://127.0.0.1:8090/missing/", "KA01AB1234").Result);

            Assert.Equal("34021FA82023015193802222", api.ValidateTagId(Services, "34021FA82023015193802222").Result);
            Assert.Equal("SKIP", api.ValidateTagId(Services, "34021FA8202301BE15403333").Result);
            Assert.Equal("NOT FOUND", api.ValidateTagId(Services, "000000000000000000000000").Result);
        }
    }
}
