/*
 * Drives the CashAndExempt action end to end through Api.Post, then reads the TXN_DETAIL row it
 * wrote by the TXN_NO taken from its ResponseMessage. Request builds every body from one template,
 * so each test changes only the fields it cares about. Most tests use a new VRN, because a cash
 * VRN already recorded is refused with 205. The fares and codes asserted come from the shared
 * database's tariff data.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MobileAPITms.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CashAndExemptTests
    {
        /// <summary>
        /// The property names become the JSON keys, spelled as the controller expects, journyType
        /// included. The receipt number "R-" plus the VRN is what CashOnline checks in RECEIPT_NO.
        /// </summary>
        public static object Request(string laneNo, string vrn, string txnType, string mopOrExemptType, string user = "TC01",
            int vehicleClass = 1, string journey = "SINGLE", string tariffCode = "0", string image = "", string plazaCode = "5401")
        {
            return new
            {
                plazaCode, laneNo, userId = user, tagId_OR_vrn = vrn, vehicleClass, journyType = journey, TxnType = txnType,
                MopORExemptType = mopOrExemptType, TariffCode = tariffCode, receiptNo = "R-" + vrn, TxnTimeStamp = "1765700000",
                ImageBase64 = image
            };
        }

        /// <summary>
        /// Api.Post already asserts HTTP 200, so each outcome shows only in ResponseCode.
        /// </summary>
        private static JObject CashAndExempt(object request)
        {
            return Api.Post(new MobileAppReqResAPIController().CashAndExempt, request);
        }

        [Fact]
        public void CashOnlineWritesTransactionAndPhotoThenRefusesSameVrn()
        {
            // A real 4x4 JPEG, so the image decodes and can be saved as a file.
            MemoryStream photo = new MemoryStream();
            new Bitmap(4, 4).Save(photo, ImageFormat.Jpeg);

            JObject answer = CashAndExempt(Request("1", "KA10CA0001", "CASH", "CASH", image: Convert.ToBase64String(photo.ToArray())));

            Assert.Equal("200", (string)answer["ResponseCode"]);
            string txnNo = Api.TxnNo(answer);
            Assert.Equal("KA10CA0001", Api.Txn("VEH_REG_NO", txnNo));
            Assert.Equal("11", Api.Txn("TXN_TYPE_CODE", txnNo));
            Assert.Equal("101", Api.Txn("TARIFF_CODE", txnNo));
            Assert.Equal("100", Api.Txn("TARIFF_AMT", txnNo));
            Assert.Equal("R-KA10CA0001", Api.Txn("RECEIPT_NO", txnNo));
            DateTime now = DateTime.Now;
            // The photo is expected under ImagePath\yyyy\MMM\dd\<txn no>.jpg for today's date,
            // where MMM is the abbreviated month name, such as "Dec".
            Assert.True(File.Exists(Path.Combine(ConfigurationManager.AppSettings["ImagePath"], now.ToString("yyyy"), now.ToString("MMM"), now.ToString("dd"), txnNo + ".jpg")));

            // The same VRN paid by cash again, now without an image, is expected to be refused
            // with 205.
            JObject again = CashAndExempt(Request("1", "KA10CA0001", "CASH", "CASH"));
            Assert.Equal("205", (string)again["ResponseCode"]);
        }

        [Fact]
        public void CashFareFollowsJourneyOrGivenTariffCode()
        {
            // A RETURN journey is expected to give tariff code 102 at 150, against 101 at 100 for
            // the SINGLE journey in the first test.
            string returnTxn = Api.TxnNo(CashAndExempt(Request("1", "KA10CA0002", "CASH", "CASH", journey: "RETURN")));
            Assert.Equal("102", Api.Txn("TARIFF_CODE", returnTxn));
            Assert.Equal("150", Api.Txn("TARIFF_AMT", returnTxn));

            // A given tariff code 202 for class 2 is expected to give 240.
            string givenTariffTxn = Api.TxnNo(CashAndExempt(Request("1", "KA10CA0003", "CASH", "CASH", vehicleClass: 2, tariffCode: "202")));
            Assert.Equal("240", Api.Txn("TARIFF_AMT", givenTariffTxn));
        }

        [Fact]
        public void ExemptOnlineWritesTransactionOfItsExemptType()
        {
            // EXEMPT with MILITARY for class 2 is expected to record type 14, sub-type 2, tariff
            // 212 and an exempt fare of 160.
            JObject answer = CashAndExempt(Request("1", "KA10EX0001", "EXEMPT", "MILITARY", vehicleClass: 2));

            Assert.Equal("200", (string)answer["ResponseCode"]);
            string txnNo = Api.TxnNo(answer);
            Assert.Equal("14", Api.Txn("TXN_TYPE_CODE", txnNo));
            Assert.Equal("2", Api.Txn("SUBTXN_CODE", txnNo));
            Assert.Equal("212", Api.Txn("TARIFF_CODE", txnNo));
            Assert.Equal("160", Api.Txn("EXEMPT_FARE", txnNo));

            string givenTariffTxn = Api.TxnNo(CashAndExempt(Request("1", "KA10EX0002", "EXEMPT", "MILITARY", vehicleClass: 2, tariffCode: "212")));
            Assert.Equal("2", Api.Txn("SUBTXN_CODE", givenTariffTxn));
        }

        [Fact]
        public void MoreTransactionsThanTheConnectionPoolHoldsAllGoThrough()
        {
            // 101 calls in a row, each expected to give 200. All of them reuse one VRN, so exempt
            // transactions, unlike cash, are not refused as repeats.
            for (int i = 0; i < 101; i++)
            {
                Assert.Equal("200", (string)CashAndExempt(Request("1", "KA10EX1000", "EXEMPT", "VIP"))["ResponseCode"]);
            }
        }

        [Fact]
        public void PartialOnlineLaneRecordsTransaction()
        {
            // Lane 2 hands the transaction to the physical lane over TCP; the reply still has to
            // carry a TXN_NO.
            JObject answer = CashAndExempt(Request("2", "KA10PO0001", "CASH", "CASH"));

            Assert.Equal("200", (string)answer["ResponseCode"]);
            Assert.StartsWith(" CASH/EXEMPT TXN DONE IN PHYSICAL LANE, TXN_NO: ", (string)answer["ResponseMessage"]);
            Assert.NotEqual("", Api.TxnNo(answer));
        }

        [Fact]
        public void RefusesOtherPlazaInactiveLaneAndUnknownTxnType()
        {
            // Expected codes: 201 for a plaza other than 5401, 203 for lane 3, and 204 for a
            // transaction type other than CASH or EXEMPT.
            Assert.Equal("201", (string)CashAndExempt(Request("1", "KA10RF0001", "CASH", "CASH", plazaCode: "9999"))["ResponseCode"]);
            Assert.Equal("203", (string)CashAndExempt(Request("3", "KA10RF0002", "CASH", "CASH"))["ResponseCode"]);
            JObject unknownType = CashAndExempt(Request("1", "KA10RF0003", "CARD", "CARD"));
            Assert.Equal("204", (string)unknownType["ResponseCode"]);
            Assert.Equal("TXN TYPE NOT PROPER", (string)unknownType["ResponseMessage"]);
        }
    }
}
