/*
 * Drives the login action of MobileAppReqResAPIController through a helper that always posts lane
 * 1. Each test then checks the JSON answer and the shift rows that the call leaves in
 * MD_SHIFT_DETAIL and TXN_SHIFT_DETAIL. The logout test needs a LOGIN first, so that its cash
 * transaction falls into TC02's open shift.
 */
using DAL;
using MobileAPITms.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Lane is fixed at "1", so every shift query below filters on LANE_NO = 1.
        /// </summary>
        private static JObject Login(string plazaCode, string user, string password, string action)
        {
            return Api.Post(new MobileAppReqResAPIController().CheckUserLogin,
                new { plazaCode, laneNo = "1", userId = user, password, action });
        }

        [Fact]
        public void LogsInRole105UserWithRightPassword()
        {
            JObject answer = Login("5401", "TC01", "tc01@123", "LOGIN");

            Assert.Equal("200", (string)answer["ResponseCode"]);
            Assert.Equal("TC01 Logged in successfully ", (string)answer["ResponseMessage"]);
            Assert.Equal("TC01", DBCommon.GetSingleRecord("TC_ID", "MD_SHIFT_DETAIL", "WHERE TC_ID = 'TC01' AND LANE_NO = 1"));
            // After LOGIN the session status is O; the logout test expects C once the shift is
            // closed.
            Assert.Equal("O", DBCommon.GetSingleRecord("SESSION_STATUS", "TXN_SHIFT_DETAIL", "WHERE USER_ID = 'TC01' AND LANE_NO = 1"));
        }

        [Fact]
        public void LogoutClosesShiftWithItsTransactions()
        {
            Assert.Equal("200", (string)Login("5401", "TC02", "tc02@123", "LOGIN")["ResponseCode"]);
            // The one cash transaction must fall inside TC02's shift, which is why its number is
            // expected as both TXN_NO_1 and TXN_NO_2 and TOT_TXN_NO is 1.
            string txnNo = Api.TxnNo(Api.Post(new MobileAppReqResAPIController().CashAndExempt, CashAndExemptTests.Request("1", "KA10LO0001", "CASH", "CASH", "TC02")));

            // LOGOUT is sent with a null password.
            JObject answer = Login("5401", "TC02", null, "LOGOUT");

            Assert.Equal("200", (string)answer["ResponseCode"]);
            string where = "WHERE USER_ID = 'TC02' AND LANE_NO = 1";
            Assert.Equal("C", DBCommon.GetSingleRecord("SESSION_STATUS", "TXN_SHIFT_DETAIL", where));
            Assert.Equal(txnNo, DBCommon.GetSingleRecord("TXN_NO_1", "TXN_SHIFT_DETAIL", where));
            Assert.Equal(txnNo, DBCommon.GetSingleRecord("TXN_NO_2", "TXN_SHIFT_DETAIL", where));
            Assert.Equal("1", DBCommon.GetSingleRecord("TOT_TXN_NO", "TXN_SHIFT_DETAIL", where));
        }

        [Fact]
        public void RefusesWrongPasswordOtherRoleAndOtherPlaza()
        {
            JObject wrongPassword = Login("5401", "TC02", "wrong", "LOGIN");
            Assert.Equal("201", (string)wrongPassword["ResponseCode"]);
            Assert.Equal("TC02 Unable to Log In, Error : NO_DATA_FOUND", (string)wrongPassword["ResponseMessage"]);

            // SUP01 gets 203 instead of 201; the test name ties this refusal to the user's role.
            Assert.Equal("203", (string)Login("5401", "SUP01", "sup@123", "LOGIN")["ResponseCode"]);

            JObject otherPlaza = Login("9999", "TC01", "tc01@123", "LOGIN");
            Assert.Equal("201", (string)otherPlaza["ResponseCode"]);
            Assert.Equal("Entered Plaza Code Not belong to this Plaza", (string)otherPlaza["ResponseMessage"]);
        }
    }
}
