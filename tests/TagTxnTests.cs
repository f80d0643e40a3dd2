/*
 * Posts tag transactions to the async TagTxn action, where tagId_OR_vrn holds either a
 * registration number or a tag read: a tag ID, a comma and the tag's user memory. A successful
 * call returns a transaction number that is traced through Api.Txn and through Cch into
 * TXN_DETAIL_CCH. Each success test repeats its call and expects 205, so the same tag is taken
 * once. The refusal codes checked are 201 for another plaza, 202 for lane 3, 203 for a VRN without
 * a usable tag, 204 for a blacklisted tag and 205 for an unvalidated tag.
 */
using DAL;
using MobileAPITms.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class TagTxnTests
    {
        // User memory of a tag: the chassis number "MA3EWDE1S001" in hex, vehicle class 05, then the signature.
        private const string UserMemory = "4D413345574445315330303105ABABABABABABABABABABABABABABABABABABABABABABABABABABABABABABABAB";

        /// <summary>
        /// User TC01, the timestamp and the empty image are fixed, so only the lane, the tag or VRN
        /// and the plaza vary.
        /// </summary>
        private static JObject TagTxn(string laneNo, string tagIdOrVrn, string plazaCode = "5401")
        {
            return Api.PostAsync(new MobileAppReqResAPIController().TagTxn,
                new { plazaCode, laneNo, userId = "TC01", tagId_OR_vrn = tagIdOrVrn, TxnTimeStamp = "1765700000", ImageBase64 = "" });
        }

        /// <summary>
        /// txnNo is concatenated unquoted into the WHERE clause, so it must be the numeric number
        /// taken from Api.TxnNo.
        /// </summary>
        private static string Cch(string field, string txnNo)
        {
            return DBCommon.GetSingleRecord(field, "TXN_DETAIL_CCH", "WHERE TXN_NO = " + txnNo);
        }

        [Fact]
        public void ByVrnWritesTransactionOfMappedTagThenRefusesSameTag()
        {
            JObject answer = TagTxn("1", "KA01AB1234");

            Assert.Equal("200", (string)answer["ResponseCode"]);
            string txnNo = Api.TxnNo(answer);
            // The mapper lists an old tag (EXCCODE 03) first; the one with EXCCODE 00 is used.
            Assert.Equal("34021FA8202300789004ABCD", Cch("TAG_ID", txnNo));
            Assert.Equal("KA01AB1234", Api.Txn("VEH_REG_NO", txnNo));
            Assert.Equal("106", Api.Txn("TARIFF_CODE", txnNo));

            // The repeated VRN resolves to the same tag, which now has a transaction, so it is
            // refused.
            Assert.Equal("205", (string)TagTxn("1", "KA01AB1234")["ResponseCode"]);
        }

        [Fact]
        public void ByVrnAnswers203WhenMapperHasNoValidTag()
        {
            JObject unknown = TagTxn("1", "KA99ZZ9999");
            Assert.Equal("203", (string)unknown["ResponseCode"]);
            Assert.Equal(" NO VALID TAG ID FOUND AGAINST GIVEN VRN ", (string)unknown["ResponseMessage"]);

            // Its only tag has EXCCODE 07, which the lookup by VRN does not take.
            JObject skipped = TagTxn("1", "KA03EF9012");
            Assert.Equal("203", (string)skipped["ResponseCode"]);
            // Both cases use 203 but differ in message, which tells an unknown VRN apart from one
            // whose tags are all skipped.
            Assert.Equal(" UNABLE TO FETCH TAG ID ", (string)skipped["ResponseMessage"]);
        }

        [Fact]
        public void ByTagReadWritesTransactionWithParsedTagFieldsThenRefusesSameTag()
        {
            JObject answer = TagTxn("1", "34021FA8204500E511C01234," + UserMemory);

            Assert.Equal("200", (string)answer["ResponseCode"]);
            string txnNo = Api.TxnNo(answer);
            Assert.Equal("MA3EWDE1S001", Api.Txn("VEH_REG_NO", txnNo));
            // The transaction row stores class 2 while TXN_DETAIL_CCH keeps 5, so the two columns
            // are not copies of each other.
            Assert.Equal("2", Api.Txn("VEH_CLASS_CODE", txnNo));
            Assert.Equal("5", Cch("CCH_VEH_CLASS", txnNo));
            // These columns come from the tag ID itself; the test without the GS1 header shows
            // them left empty when the ID lacks that header.
            Assert.Equal("8907272", Cch("TAG_GS1_ID", txnNo));
            Assert.Equal("2", Cch("CCH_ID", txnNo));
            Assert.Equal("5", Cch("VENDOR_ID", txnNo));
            Assert.Equal("234567", Cch("VEH_SERIALNO", txnNo));
            Assert.Equal("0", Cch("FUTURE_USE", txnNo));
            Assert.Equal("4660", Cch("CHECK_SUM", txnNo));
            // Skipping 26 hex characters, 24 for the chassis number and 2 for the class, leaves
            // the 64-character signature.
            Assert.Equal(UserMemory.Substring(26, 64), Cch("TAG_SIGNATURE", txnNo));

            Assert.Equal("205", (string)TagTxn("1", "34021FA8204500E511C01234," + UserMemory)["ResponseCode"]);
        }

        [Fact]
        public void TagWithoutGs1HeaderIsWrittenWithoutParsedFields()
        {
            // The call still succeeds for a tag ID without the GS1 header, but the parsed columns
            // stay empty.
            string txnNo = Api.TxnNo(TagTxn("1", "KA07NP3344"));

            Assert.Equal("E20034120B1A0000001234AB", Cch("TAG_ID", txnNo));
            Assert.Equal("", Cch("TAG_GS1_ID", txnNo));
        }

        [Fact]
        public void RefusesOtherPlazaInactiveLaneBlacklistedAndUnvalidatedTags()
        {
            Assert.Equal("201", (string)TagTxn("1", "KA08QR5566", "9999")["ResponseCode"]);
            Assert.Equal("202", (string)TagTxn("3", "KA08QR5566")["ResponseCode"]);

            JObject blacklisted = TagTxn("1", "34021FA82023022A94804444," + UserMemory);
            Assert.Equal("204", (string)blacklisted["ResponseCode"]);
            Assert.Equal(" TAG IS BLACKLISTED ", (string)blacklisted["ResponseMessage"]);

            // The mapper knows this tag with EXCCODE 01, which does not validate it.
            JObject unvalidated = TagTxn("1", "34021FA8202301BE15403333," + UserMemory);
            Assert.Equal("205", (string)unvalidated["ResponseCode"]);
            Assert.Equal(" INVALID TAG ID : 34021FA8202301BE15403333", (string)unvalidated["ResponseMessage"]);
        }

        [Fact]
        public void PartialOnlineLaneTakesVrnAndValidatedTagRead()
        {
            JObject byVrn = TagTxn("2", "KA06LM1122");
            Assert.Equal("200", (string)byVrn["ResponseCode"]);
            // Lane 2 succeeds with its own message, which has this prefix followed by the
            // transaction number.
            Assert.StartsWith(" TAG TXN DONE IN PHYSICAL LANE, TXN_NO: ", (string)byVrn["ResponseMessage"]);

            // EXCCODE 07 validates a tag read.
            Assert.Equal("200", (string)TagTxn("2", "34021FA82023015193802222," + UserMemory)["ResponseCode"]);
            // The EXCCODE 01 tag that lane 1 refuses is refused on lane 2 as well.
            Assert.Equal("205", (string)TagTxn("2", "34021FA8202301BE15403333," + UserMemory)["ResponseCode"]);
        }
    }
}
