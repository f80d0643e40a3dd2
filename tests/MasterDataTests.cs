/*
 * Calls the master data action with a plaza code and a list name. It checks the status held in the
 * first element of Response_Code and the Data array returned beside it. One test inserts and then
 * deletes its own tariff row, so that the fare type can be checked both for a fare with paise and
 * for one without.
 */
using System.Linq;
using DAL;
using MobileAPITms.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class MasterDataTests
    {
        private static JObject MasterData(string plazaCode, string requestData)
        {
            return Api.Post(new MobileAppReqResAPIController().MasterData, new { plazaCode, requestData });
        }

        [Fact]
        public void AnswersEveryList()
        {
            // Each name must give code 200, result SUCCESS and a non-empty Data array; a name that
            // yields no rows fails the loop.
            foreach (string list in new[] { "LANE", "USER", "MACID", "PLAZA", "EXEMPT", "TARIFF", "RECEIPT", "VEHICLE", "JOURNEYS" })
            {
                JObject answer = MasterData("5401", list);
                Assert.Equal("200", (string)answer["Response_Code"][0]["ResponseCode"]);
                Assert.Equal("SUCCESS", (string)answer["Response_Code"][0]["Result"]);
                Assert.NotEmpty(answer["Data"]);
            }

            // These exact counts and values depend on the rows that the database holds for plaza
            // 5401.
            Assert.Equal(3, MasterData("5401", "LANE")["Data"].Count());
            JToken user = MasterData("5401", "USER")["Data"].Single(u => (string)u["USER_ID"] == "TC01");
            Assert.Equal("tc01@123", (string)user["password"]);
            // The user list exposes the password under the field password and carries no USER_PASS
            // field.
            Assert.Null(user["USER_PASS"]);
            Assert.Equal(5401, (int)MasterData("5401", "PLAZA")["Data"][0]["PLAZA_CODE"]);
            Assert.Equal(3, MasterData("5401", "EXEMPT")["Data"].Count());
            Assert.Equal(15, MasterData("5401", "TARIFF")["Data"].Count());
            JToken receipt = MasterData("5401", "RECEIPT")["Data"][0];
            Assert.Equal("24", (string)receipt["VALID_HOURS"]);
            Assert.True((bool)receipt["SHOW_QR"]);
            JToken car = MasterData("5401", "VEHICLE")["Data"][0];
            Assert.Equal("CAR/JEEP/VAN", (string)car["VEH_CLASS_DESC"]);
            Assert.Equal(100, (int)car["fare"]);
        }

        [Fact]
        public void TariffKeepsFaresWithPaise()
        {
            // Code 401 is used so the row can be found and deleted; the finally block removes it
            // even when an assertion fails, so it does not stay in the table.
            DBCommon.sava_data("INSERT INTO PT_PAY_TARIFF VALUES (401, 1, '2020-01-01', 62.05, 11, 1, 4, 5401, 5401, 5401, 0)");
            try
            {
                JToken tariffs = MasterData("5401", "TARIFF")["Data"];
                Assert.Equal(62.05m, (decimal)tariffs.Single(t => (int)t["TARIFF_CODE"] == 401)["TARIFF_FARE"]);
                // Tariff 101 must still come back as a JSON integer, so adding a fare with paise
                // does not turn every fare into a decimal.
                Assert.Equal(JTokenType.Integer, tariffs.Single(t => (int)t["TARIFF_CODE"] == 101)["TARIFF_FARE"].Type);
            }
            finally
            {
                DBCommon.sava_data("DELETE FROM PT_PAY_TARIFF WHERE TARIFF_CODE = 401");
            }
        }

        [Fact]
        public void EmptyFieldAnswers201()
        {
            // An empty list name is answered with 201 inside Response_Code rather than with an
            // exception.
            JObject answer = MasterData("5401", "");

            Assert.Equal("201", (string)answer["Response_Code"][0]["ResponseCode"]);
            Assert.Equal("Incorrect JSON request. Missing Value in requestData", (string)answer["Response_Code"][0]["ResponseMessage"]);
        }
    }
}
