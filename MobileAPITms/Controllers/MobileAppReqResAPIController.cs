/*
 * Handles three POST endpoints for a handheld app that records cash, exempt and tag transactions
 * at the current plaza, plus a login/logout endpoint and a master-data endpoint. Each endpoint
 * reads the JSON body, checks the plaza code against the md_plaza row with current_plaza = 1, and
 * uses the lane's IS_LANE_PHYSICAL flag to choose between two paths. In ONLINE mode it writes the
 * row itself through DBCommon.ProcessInsertTxnDetail and saves an optional image. In
 * PARTIAL_ONLINE mode it forwards the request to the lane's IP through the shared Client and waits
 * up to three minutes for an "OK,<txnNo>" reply. Tag-decoded values pass from the parsing steps to
 * the insert call through instance fields, and cash/exempt inserts send those fields' starting
 * values. Every endpoint answers HTTP 200; success or failure is carried only in the ResponseCode,
 * Result and ResponseMessage fields of the JSON body.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DAL;
using System.IO;
using System.Text;
using System.Drawing;
using System.Net.Sockets;
using SimpleMessenger;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Parser;

namespace MobileAPITms.Controllers
{
    public class MobileAppReqResAPIController : ApiController
    {
        #region Variable Declaration

        /// <summary>
        /// Encrypts the login password with psEncrypt before DBCommon.CheckUserLogin compares it,
        /// and decrypts stored passwords with psDecrypt for the USER master-data list.
        /// </summary>
        Security onjEnc = new Security();
        /// <summary>
        /// Filled by DBCommon.getCurrentShiftCode during login, and only its first element is used
        /// as the shift code. CashAndExempt and TagTxn declare a local string of the same name,
        /// which hides this field inside those methods.
        /// </summary>
        string[] shiftCode = { };
        /// <summary>
        /// Stays empty for cash and exempt inserts. Only the tag-id-plus-memory path of TagTxn sets
        /// it, first to the whole memory part of the input and then to at most its first 100
        /// characters.
        /// </summary>
        private string l_UserMemory = "";
        /// <summary>
        /// Used only by TagTxn, which calls it to find a tag by registration number and to check a
        /// tag id against the configured mapper URL.
        /// </summary>
        apihelper apihelp = new apihelper();
        private string tokenAPI = "";
        private string vahanDetailsAPI = "";
        /// <summary>
        /// This group of string fields is passed straight into ProcessInsertTxnDetail. The fields
        /// start empty and are filled only by the valid-tag decoding in TagTxn, so cash and exempt
        /// rows receive empty strings for them. ISSUER_ID is the exception: in the registration
        /// path it is also set from the mapper reply.
        /// </summary>
        private string CCHVendor_ID = "";
        private string CHECK_SUM = "";
        private string FUTURE_USE = "";
        private string ISSUER_ID = "";
        private string CCH_VehSerialNumber = "";
        private string TAG_GS1_ID = "";
        private string ETC_PLAZA_CODE = "";
        private string ETC_LANE_CODE = "";
        /// <summary>
        /// Keeps "0" for cash, exempt and registration-lookup tag rows. The tag-id-plus-memory path
        /// replaces it with 64 characters taken from the user memory.
        /// </summary>
        private string Tag_signature = "0";
        /// <summary>
        /// TagTxn replaces this with the ETC plaza code, then the three-character ETC lane code,
        /// then a twelve-digit ddMMyyHHmmss stamp.
        /// </summary>
        private string CCH_TXN_NO = "0";
        /// <summary>
        /// All five of these stay "0" for cash and exempt inserts. In the registration path they
        /// are looked up inside their own try block, so if one lookup throws, the values already
        /// read are kept and the rest stay "0".
        /// </summary>
        private string NUMBER_OF_AXLES = "0"; // if NOT --> 0, else --> Fetch from PT_CCH_VEHCLASS
        private string INTER_AXLE_DISTANCE = "0"; // if NOT --> 0, else --> Fetch from PT_CCH_VEHCLASS
        private string VEH_HEIGHT = "0"; // if NOT --> 0, else --> Fetch from PT_CCH_VEHCLASS
        private string DOUBLE_WHEEL = "0"; // if NOT --> 0, else --> Fetch from PT_CCH_VEHCLASS
        private string VEHICLE_LENGTH = "0"; // if NOT --> 0, else --> Fetch from PT_CCH_VEHCLASS
        /// <summary>
        /// Read once when the controller is built, and it sets the look-back window for duplicate
        /// checks. For example, a value of 10 rejects a repeat vehicle or tag seen in the last ten
        /// minutes. A missing key gives 0. A non-numeric value, or one outside Int16 range, makes
        /// construction throw.
        /// </summary>
        private int cchTxnBeforeMin = Convert.ToInt16(ConfigurationManager.AppSettings["ChechkTxnBeforeMinutes"]);
        /// <summary>
        /// Root folder for saved images. Each image is written to
        /// &lt;root&gt;\&lt;yyyy&gt;\&lt;MMM&gt;\&lt;dd&gt;\&lt;txnNo&gt;.jpg, with MMM being the
        /// culture's abbreviated month name.
        /// </summary>
        private string DirectoryPath = ConfigurationManager.AppSettings["ImagePath"];
        private string accessToken;
        private string tokenApiId;
        private string username;
        private string password;
        private string vahanDetailsAPIId;
        private string mmdraDecryptKey;
        private string vahanDetailsENC;
        private string clientId;
        /// <summary>
        /// Sent as the handheld/tag marker in every insert. It stays 0 for cash and exempt, is 9
        /// when the tag was found by registration number, and is 8 when the tag id and user memory
        /// come from the device.
        /// </summary>
        private int HHT_TAG;
        /// <summary>
        /// These four codes are shared fields, not locals, so each branch must set them before the
        /// tariff queries that read them into the WHERE clause.
        /// </summary>
        private int TxnTypeCode;
        private int subTxnTypeCode;
        private int txnStatus;
        private int subTxnStatus;
        private double PENALTY_AMT;
        private double ETC_PENALTY_AMT;
        private int PENALTY_ID;
        /// <summary>
        /// Class number on the tag side. It comes from the mapper reply or from the user-memory hex
        /// byte, and PT_CCH_VEHCLASS maps it to the plaza's VEH_CLASS_CODE.
        /// </summary>
        private int CCH_VEH_CLASS;
        /// <summary>
        /// Decoded from tag bits 38 to 42 when the tag is valid, and otherwise left at 0.
        /// </summary>
        private int TAG_CCHID;
        /// <summary>
        /// Created the first time a PARTIAL_ONLINE request is handled and then reused within this
        /// controller instance. Each request connects it to the lane and disconnects it after the
        /// reply or timeout.
        /// </summary>
        public Client client;

        #endregion
        #region CASH/EXEMPT
        /// Controller for handling CASH and EXEMPT transaction requests.

        /// <param name="cashAndExempt">The request object containing CASH and EXEMPT transaction details.</param>
        /// <returns>An HTTP response message indicating the result of the operation.</returns>
        [HttpPost]
        [Route("api/mobileAppReqResAPI/CashAndExempt")]
        public HttpResponseMessage CashAndExempt(HttpRequestMessage cashAndExempt)
        {

            // The request's plazaCode must equal this value exactly as text, so a difference in
            // case, spacing or leading zeros fails with 201. This value is also concatenated
            // unquoted into the tariff queries below.
            string plazaCode = DBCommon.GetSingleRecord("plaza_code", "md_plaza", "where current_plaza = 1");
            HttpResponseMessage response = new HttpResponseMessage();
            string action_text = "";
            string errorCode = "";
            string action = "";

            // Date parts are taken once at the start, so the image folder uses the day the request
            // arrived rather than the moment the file is written.
            string day = System.DateTime.Now.ToString("dd");
            string month = System.DateTime.Now.ToString("MMM");
            string year = System.DateTime.Now.ToString("yyyy");
            string requestData = string.Empty;

            // With no request, requestData stays empty, and JObject.Parse below throws inside the
            // try, which produces the generic 501 reply.
            if (cashAndExempt != null)
            {
                // Blocks on .Result until the whole body has been read as a string.
                var jsonTask = cashAndExempt.Content.ReadAsStringAsync();
                requestData = jsonTask.Result.ToString();
            }
            try
            {
                dynamic requestCashAndExempt = JObject.Parse(requestData);
                string plazaCodeCashExempt = (string)requestCashAndExempt.plazaCode;
                string vrn = (string)requestCashAndExempt.tagId_OR_vrn;
                string lane_no = (string)requestCashAndExempt.laneNo;
                string currectTime = (string)requestCashAndExempt.TxnTimeStamp;
                // A value of 1 gives ONLINE and 0 gives PARTIAL_ONLINE. Any other value leaves
                // mode empty, which ends in "Lane Mode Not Correct" with code 202.
                Int32 isLanePhysical = -1;
                string mode = "";
                if (plazaCodeCashExempt != plazaCode)
                {

                    action_text = "Entered Plaza Code Not belong to this Plaza";
                    errorCode = "201";
                    action = "FAILURE";
                }
                else
                {

                    // SqlNumber turns a non-numeric lane into NULL, and LANE_NO=NULL matches no
                    // row.
                    isLanePhysical = Convert.ToInt16(DBCommon.GetSingleRecord("IS_LANE_PHYSICAL", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(lane_no)));

                    if (isLanePhysical == 1)
                    {
                        mode = "ONLINE";

                    }
                    else
                    {
                        mode = isLanePhysical == 0 ? "PARTIAL_ONLINE" : "";

                    }


                    if (mode.ToUpper() == "ONLINE")
                    {
                        string user = (string)requestCashAndExempt.userId;
                        string TxnType = (string)requestCashAndExempt.TxnType;
                        // The explicit int cast throws if vehicleClass is missing or not a number.
                        // The outer catch turns that into a 501 reply.
                        int vehClass = (int)requestCashAndExempt.vehicleClass;
                        string journeyType = (string)requestCashAndExempt.journyType;
                        string MopORExemptType = (string)requestCashAndExempt.MopORExemptType;
                        string Image = (string)requestCashAndExempt.ImageBase64;
                        // An empty string is treated the same as no image, so only a non-empty
                        // value reaches the Base64 decode after the insert.
                        if (Image == "")
                        {
                            Image = null;
                        }
                        string receiptNo = (string)requestCashAndExempt.receiptNo;
                        // A missing TariffCode becomes "0". That tells the branches below to find
                        // the tariff from type, subtype, class, plaza and version instead of using
                        // a given code.
                        string tariffCode = (string)requestCashAndExempt.TariffCode ?? "0";
                        string txnAmtPaid = "0";
                        string txnNo = "0";
                        // "SINGLE" in any case maps to "1", and every other value maps to "2"; the
                        // result becomes the cash sub-type. The request key is spelled journyType.
                        // If it is absent, ToUpper throws and the outer catch returns 501.
                        journeyType = journeyType.ToUpper() != "SINGLE" ? "2" : "1";
                        // The duplicate window runs from now minus cchTxnBeforeMin minutes up to
                        // now. For example, a value of 10 at 14:05:09 gives 13:55:09 to 14:05:09.
                        TimeSpan timebefore = TimeSpan.FromMinutes(cchTxnBeforeMin);
                        DateTime fromtime = DateTime.Now - timebefore;
                        DateTime totime = DateTime.Now;

                        string laneDesc = DBCommon.GetSingleRecord("LANE_DESC", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(lane_no) + " AND ACTIVE_LANE=1");
                        // Picks the highest non-cancelled tariff version whose activation date has
                        // already passed for this plaza. Both branches use it when no tariff code
                        // is supplied.
                        int tariffVer = Convert.ToInt32(DBCommon.GetSingleRecord("MAX(TARIFF_VER)", "PT_PAY_TARIFF", "WHERE TARIFF_ACT_DT<=sysdate AND PLAZA_CODE=" + plazaCode + " AND B_CANCEL=0"));
                        // The generated shift key is passed as the third insert argument, while
                        // the current shift code from the next call is passed separately as an
                        // integer.
                        Int64 ii_shift_code = DBCommon.GenerateShiftCode(plazaCodeCashExempt, lane_no);
                        string shiftCode = DBCommon.DbGetCurrentShiftCode(System.DateTime.Now);

                        // Returns the vehicle number if a TXN_DETAIL row with that number falls
                        // inside the window. The "dd/MM/yyyy H:m:s" text lines up with the
                        // HH24:MI:SS mask, which accepts single-digit parts. Only the CASH branch
                        // uses this result.
                        string Vehicle_Reg_No = DBCommon.GetSingleRecord(" DISTINCT veh_reg_no", "TXN_DETAIL",
                                                                "WHERE veh_reg_no = '" + SqlQuote(vrn) +
                                                                "' AND TIME_STAMP BETWEEN TO_TIMESTAMP('" + fromtime.ToString("dd/MM/yyyy H:m:s") +
                                                                "','DD/MM/YYYY HH24:MI:SS') AND TO_TIMESTAMP('" +
                                                                totime.ToString("dd/MM/yyyy H:m:s") +
                                                                "','DD/MM/YYYY HH24:MI:SS')");


                        // The lane must come back from an active-lane query as exactly the same
                        // text that was sent. For example, "01" finds lane 1, but the returned "1"
                        // is not equal to "01", so it fails with 203.
                        if (lane_no != DBCommon.GetSingleRecord("LANE_NO", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(lane_no) + " AND ACTIVE_LANE=1"))
                        {
                            action_text = "Entered Lane is Not Active";
                            errorCode = "203";
                            action = "FAILURE";

                        }
                        else if (TxnType == "CASH")
                        {
                            try
                            {
                                // Cash rows use type 11, the journey value as sub-type, and status
                                // 0 with sub-status 0.
                                TxnTypeCode = 11; //FOR CASH
                                subTxnTypeCode = Convert.ToInt16(journeyType);
                                txnStatus = 0; //for cash
                                subTxnStatus = 0;

                                double txnAmount = 0.0;
                                // With a supplied code, the fare is read by that code alone.
                                // Otherwise the code is first found for type 11, the journey
                                // sub-type, the class, the current plaza at both ends and
                                // tariffVer, and then its fare is read.
                                if (tariffCode != "0")
                                {
                                    txnAmtPaid = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF", "where TARIFF_CODE=" + SqlNumber(tariffCode));
                                    txnAmount = Convert.ToDouble(txnAmtPaid);
                                }
                                else
                                {
                                    tariffCode = DBCommon.GetSingleRecord("TARIFF_CODE", "PT_PAY_TARIFF", "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + vehClass.ToString() + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString() + "");
                                    txnAmtPaid = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF", "where TARIFF_CODE=" + SqlNumber(tariffCode));
                                    txnAmount = Convert.ToDouble(txnAmtPaid);
                                }
                                // An equal value means the same vehicle already has a row inside
                                // the window, so no new row is written and the reply is 205.
                                if (Vehicle_Reg_No == vrn)
                                {

                                    action_text = " TXN ALREADY DONE AGAINST THIS VRN: " + vrn;
                                    errorCode = "205";
                                    action = "FAILURE";
                                }
                                else
                                {
                                    // The fare is passed both as the parsed txnAmtPaid and as
                                    // txnAmount, so both positions get the same value for cash.
                                    // The request's receiptNo goes into the receipt position.
                                    // ProcessInsertTxnDetail returns the new transaction number as
                                    // text.
                                    txnNo = DBCommon.ProcessInsertTxnDetail(Convert.ToInt32(plazaCodeCashExempt), Convert.ToInt32(lane_no), ii_shift_code, Convert.ToInt32(tariffCode), Convert.ToInt32(vehClass),
                                                                 TxnTypeCode, subTxnTypeCode, Convert.ToDouble(txnAmtPaid), vrn, txnAmount, txnStatus, user, subTxnStatus, receiptNo, Convert.ToInt32(shiftCode), HHT_TAG, "0",
                                                                  TAG_GS1_ID, CCH_VehSerialNumber, 0, TAG_CCHID, CCHVendor_ID, CHECK_SUM, CCH_VEH_CLASS, FUTURE_USE,
                                                                  CCH_TXN_NO, Tag_signature, l_UserMemory, NUMBER_OF_AXLES, INTER_AXLE_DISTANCE, VEH_HEIGHT,
                                                                  DOUBLE_WHEEL, VEHICLE_LENGTH, ISSUER_ID, 0, 0, currectTime);

                                    // A zero or negative number means the insert failed. Text that
                                    // is not a number throws instead and ends in this branch's 501
                                    // catch.
                                    if (Convert.ToInt64(txnNo) <= 0)
                                    {
                                        action_text = " CASH TXN FAILED VRN NO:" + vrn;
                                        errorCode = "206";
                                        action = "FAILURE";
                                    }
                                    else
                                    {

                                        // The image is handled only after the row exists, because
                                        // the file is named after txnNo. If Base64 or image
                                        // decoding throws here, the reply is 501 even though the
                                        // row has already been written.
                                        if (Image != null)
                                        {

                                            byte[] image_data = Convert.FromBase64String(Image);

                                            // Image.FromStream accepts any format GDI+ can decode.
                                            // The file name always ends in .jpg, whatever the
                                            // source format was.
                                            using (MemoryStream memory = new MemoryStream(image_data))
                                            using (System.Drawing.Image imgFromMemoryStream = System.Drawing.Image.FromStream(memory))
                                            {
                                                string filePath = Path.Combine(DirectoryPath, year, month, day);
                                                string DirectoryTargetFile = Path.Combine(filePath, txnNo + ".jpg");
                                                // CreateDirectory also creates the year and month
                                                // levels when they are missing.
                                                if (!Directory.Exists(filePath))
                                                {
                                                    Directory.CreateDirectory(filePath);
                                                }
                                                imgFromMemoryStream.Save(DirectoryTargetFile);
                                            }
                                        }

                                        action_text = " CASH TXN DONE VRN NO:" + vrn + ", TXN_NO: " + txnNo;
                                        errorCode = "200";
                                        action = "SUCCESS";
                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                                action_text = " CASH TXN FAILED IN ONLINE MODE : " + ex.Message.ToString();
                                errorCode = "501";
                                action = "FAILURE";
                            }
                        }
                        else if (TxnType == "EXEMPT")
                        {
                            try
                            {
                                // Exempt rows use type 14 with status 17 and sub-status 1. Unlike
                                // cash, this branch does not run the duplicate-vehicle check.
                                TxnTypeCode = 14; //FOR EXEMPT
                                txnStatus = 17; //for exempt
                                subTxnStatus = 1;
                                double txnAmount = 0.0;

                                // The exempt sub-type is found by matching MopORExemptType exactly
                                // against SUBTXN_DESC under type 14. SqlQuote keeps any quote
                                // inside the literal.
                                subTxnTypeCode = Convert.ToInt16(DBCommon.GetSingleRecord("SUBTXN_CODE", "PT_SUBTXN_TYPE", "where TXN_TYPE_CODE=14 and SUBTXN_DESC='" + SqlQuote(MopORExemptType) + "'"));
                                if (tariffCode != "0")
                                {
                                    txnAmtPaid = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF", "where TARIFF_CODE=" + SqlNumber(tariffCode));
                                    txnAmount = Convert.ToDouble(txnAmtPaid);
                                }
                                else
                                {
                                    // The code and the fare are each read with the same filter,
                                    // not with the fare being read by the code. Both must resolve
                                    // to one row for the Convert calls that follow.
                                    tariffCode = DBCommon.GetSingleRecord("TARIFF_CODE", "PT_PAY_TARIFF", "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + vehClass.ToString() + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString() + "");
                                    txnAmtPaid = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF", "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + vehClass.ToString() + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString() + "");
                                    txnAmount = Convert.ToDouble(txnAmtPaid);
                                }

                                // Exempt rows send "0" as the receipt number, whatever the request
                                // contains.
                                txnNo = DBCommon.ProcessInsertTxnDetail(Convert.ToInt32(plazaCodeCashExempt), Convert.ToInt32(lane_no), ii_shift_code, Convert.ToInt32(tariffCode), Convert.ToInt32(vehClass),
                                                                 TxnTypeCode, subTxnTypeCode, Convert.ToDouble(txnAmtPaid), vrn, txnAmount, txnStatus, user, subTxnStatus, "0", Convert.ToInt32(shiftCode), HHT_TAG, "0",
                                                                  TAG_GS1_ID, CCH_VehSerialNumber, 0, TAG_CCHID, CCHVendor_ID, CHECK_SUM, CCH_VEH_CLASS, FUTURE_USE,
                                                                  CCH_TXN_NO, Tag_signature, l_UserMemory, NUMBER_OF_AXLES, INTER_AXLE_DISTANCE, VEH_HEIGHT,
                                                                  DOUBLE_WHEEL, VEHICLE_LENGTH, ISSUER_ID, 0, 0, currectTime);


                                if (Convert.ToInt64(txnNo) <= 0)
                                {
                                    action_text = " EXEMPT TXN FAILED VRN NO:" + vrn;
                                    errorCode = "";
                                    action = "FAILURE";
                                }
                                else
                                {
                                    if (Image != null)
                                    {

                                        byte[] image_data = Convert.FromBase64String(Image);

                                        using (MemoryStream memory = new MemoryStream(image_data))
                                        using (System.Drawing.Image imgFromMemoryStream = System.Drawing.Image.FromStream(memory))
                                        {
                                            string filePath = Path.Combine(DirectoryPath, year, month, day);


                                            string DirectoryTargetFile = Path.Combine(filePath, txnNo + ".jpg");
                                            if (!Directory.Exists(filePath))
                                            {
                                                Directory.CreateDirectory(filePath);
                                            }
                                            imgFromMemoryStream.Save(DirectoryTargetFile);
                                        }
                                    }
                                    action_text = " EXEMPT TXN DONE VRN NO:" + vrn + ", TXN_NO: " + txnNo;
                                    errorCode = "200";
                                    action = "SUCCESS";
                                }

                            }
                            catch (Exception ex)
                            {
                                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                                action_text = " EXEMPT TXN FAILED IN ONLINE MODE : " + ex.Message.ToString();
                                errorCode = "501";
                                action = "FAILURE";

                            }
                        }
                        else
                        {
                            // TxnType must be exactly "CASH" or "EXEMPT", matched
                            // case-sensitively.
                            action_text = "TXN TYPE NOT PROPER";
                            errorCode = "204";
                            action = "FAILURE";

                        }
                    }
                    else if (mode.ToUpper() == "PARTIAL_ONLINE")
                    {
                        try
                        {
                            // The active-lane check is the same as in ONLINE mode. Only its
                            // message differs.
                            if (lane_no != DBCommon.GetSingleRecord("LANE_NO", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(lane_no) + " AND ACTIVE_LANE=1"))
                            {
                                action_text = "Entered Physical Lane is Not Active";
                                errorCode = "203";
                                action = "FAILURE";
                            }
                            else
                            {
                                // The lane IP comes from the lane row, and the port comes from the
                                // lanePort app setting.
                                string ipAddr = DBCommon.GetSingleRecord("LANE_IP", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(lane_no) + " AND ACTIVE_LANE=1");
                                string port = System.Configuration.ConfigurationManager.AppSettings["lanePort"];

                                try
                                {
                                    // IsValidIPAddress returns false rather than throwing for null
                                    // or malformed text, so a bad LANE_IP gives 204 and no
                                    // connection is attempted.
                                    if (!IsValidIPAddress(ipAddr))
                                    {
                                        action_text = " Lane Ip is Invalid";
                                        errorCode = "204";
                                        action = "FAILURE";
                                    }
                                    else
                                    {
                                        if (client == null)
                                        {
                                            client = new Client();
                                        }
                                        // The device's JSON is forwarded unchanged except for an
                                        // added "mode" property. JObject.Add throws if the request
                                        // already has a "mode" key, and the outer catch turns that
                                        // into 501.
                                        JObject requestParsedWithTxType = JObject.Parse(requestData);
                                        requestParsedWithTxType.Add("mode", "PARTIAL_ONLINE");
                                        string requestPartialOnlineString = requestParsedWithTxType.ToString();
                                        client.Connect(ipAddr, port);
                                        // The payload is encoded with the encoding that
                                        // GetEncoding returns for Constant.SimplifiedChineseCode,
                                        // not with UTF-8.
                                        client.Send(System.Text.Encoding.GetEncoding(Constant.SimplifiedChineseCode).GetBytes(requestPartialOnlineString));
                                        string partialOnlineResponse = null;
                                        ClsMaintainLog.WriteApiLog("CashAndExempt", "PARTIAL_ONLINE", requestPartialOnlineString.ToString());
                                        // The loop polls getResponseFromLane until it gets a
                                        // non-null reply or 180000 ms have passed. The loop adds
                                        // no wait of its own, so its pace depends entirely on
                                        // getResponseFromLane.
                                        int timeout = 180000; // 180 Seconds = 3 min
                                        Stopwatch watch = Stopwatch.StartNew();
                                        while (partialOnlineResponse == null)
                                        {
                                            if (watch.ElapsedMilliseconds > timeout)
                                            {
                                                break;
                                            }

                                            partialOnlineResponse = client.getResponseFromLane();
                                        }
                                        // Disconnects after a reply or a timeout, so the next
                                        // request connects again from scratch.
                                        client.Disconnect();
                                        if (partialOnlineResponse == null)
                                        {
                                            action_text = " Lane Response TimeOut";
                                            errorCode = "205";
                                            action = "FAILURE";
                                        }
                                        else
                                        {
                                            // The lane is expected to reply "OK,<txnNo>", with the
                                            // first field compared case-insensitively. An "OK"
                                            // with no comma makes the index access throw. That
                                            // error is not a SocketException, so it reaches the
                                            // outer catch and returns 501.
                                            string[] partialOnlineResponseSplit = partialOnlineResponse.Split(',');

                                            if (partialOnlineResponseSplit[0].ToUpper() != "OK")
                                            {
                                                action_text = " CASH/EXEMPT TXN FAILED IN PHYSICAL LANE" + partialOnlineResponse;
                                                errorCode = "501";
                                                // A lane refusal puts the whole raw reply in the
                                                // message and sets Result to "FAIL".
                                                action = "FAIL";
                                            }
                                            else
                                            {
                                                action_text = " CASH/EXEMPT TXN DONE IN PHYSICAL LANE" + ", TXN_NO: " + partialOnlineResponseSplit[1];
                                                errorCode = "200";
                                                action = "SUCCESS";
                                            }
                                        }
                                    }

                                }
                                catch (System.Net.Sockets.SocketException ex)
                                {
                                    ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                                    action_text = " TAG TXN FAILED IN PARTIAL_ONLINE MODE FOR " + vrn + " : " + ex.Message.ToString();
                                    errorCode = "501";
                                    action = "FAILURE";
                                }

                            }


                        }
                        catch (Exception ex)
                        {
                            ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                            action_text = " CASH/EXEMPT TXN FAILED IN PARTIAL ONLINE MODE : " + ex.Message.ToString();
                            errorCode = "501";
                            action = "FAILURE";
                        }
                    }
                    else
                    {
                        action_text = "Lane Mode Not Correct";
                        errorCode = "202";
                        action = "FAILURE";
                    }
                }
            }

            catch (Exception ex)
            {
                // Parse errors, missing fields and database lookups that fail before a branch's
                // own try all end up here as 501.
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                action_text = " CASH/EXEMPT TXN FAILED : " + ex.Message.ToString();
                errorCode = "501";
                action = "FAILURE";
            }



            // Built from whichever branch last set the three variables. The API log records the
            // anonymous object's ToString form, while the client receives the JSON form.
            var responseMessage = new { ResponseCode = errorCode, Result = action, ResponseMessage = action_text };

            string result = JsonConvert.SerializeObject(responseMessage);
            ClsMaintainLog.WriteApiLog("CashAndExempt", requestData, responseMessage.ToString());
            response.StatusCode = System.Net.HttpStatusCode.OK;
            response.Content = new StringContent(result, System.Text.Encoding.UTF8, "application/json");
            return response;
        }
        #endregion
        #region Login/logout
        /// Controller for handling user login requests.


        /// <param name="loginrequest">The request object containing user login details.</param>
        /// <returns>An HTTP response message indicating the result of the login operation.</returns>
        [HttpPost]
        [Route("api/mobileAppReqResAPI/CheckUserLogin")]
        public HttpResponseMessage CheckUserLogin(HttpRequestMessage loginrequest)
        {

            // Read before the body is parsed. It is compared exactly with the request's plazaCode.
            string plazaCode = DBCommon.GetSingleRecord("plaza_code", "md_plaza", "where current_plaza = 1");
            HttpResponseMessage response = new HttpResponseMessage();
            string action_text = "";
            string errorCode = "";
            string action = "";
            string requestData = string.Empty;

            // Parsing here sits outside any try, so an empty or malformed body escapes this method
            // as an exception instead of producing the JSON failure reply.
            if (loginrequest != null)
            {
                var jsonTask = loginrequest.Content.ReadAsStringAsync();
                requestData = jsonTask.Result.ToString();
            }

            dynamic request = JObject.Parse(requestData);

            string plazaCodeLogin = (string)request.plazaCode;
            if (plazaCodeLogin != plazaCode)
            {
                action_text = "Entered Plaza Code Not belong to this Plaza";
                errorCode = "201";
                action = "FAILURE";
            }
            else
            {
                string lane_no = (string)request.laneNo;
                string user = (string)request.userId;
                string password = (string)request.password;
                // The password is encrypted before DBCommon.CheckUserLogin is called, so the
                // stored value and the sent value are compared in encrypted form. A null password
                // is passed through as null.
                if (password != null)
                {
                    password = onjEnc.psEncrypt(password);
                }

                // When action is absent the request is treated as LOGIN. Only the exact upper-case
                // "LOGIN" and "LOGOUT" are recognised.
                string action_login_logout = (string)request.action ?? "LOGIN";
                string currentDate = System.DateTime.Now.ToString("dd-MMM-yyyy");
                // Runs outside the inner try blocks, for both login and logout. Only the login
                // branch uses the result.
                int roleID = Convert.ToInt32(DBCommon.GetSingleRecord("ROLE_ID", "MD_ETMS_USERS", " WHERE USER_ID = '" + SqlQuote(user) + "'"));


                if (action_login_logout == "LOGIN")
                {
                    // Login through this endpoint is allowed only when the user's ROLE_ID is 105.
                    // Any other value gives 203 without checking the password.
                    if (roleID != 105)
                    {
                        action_text = user + " Unable to Log In, Incorrect Role ID";
                        errorCode = "203";
                        action = "FAILURE";

                    }
                    else
                    {

                        try
                        {

                            // Returns the user id on success, a status code "1" to "9" when the
                            // login is refused, or null.
                            string checkLogin = DBCommon.CheckUserLogin(user, password);
                            if (checkLogin == null)
                            {
                                action_text = user + " Unable to Log In, Error Code : " + checkLogin;
                                errorCode = "201";
                                action = "FAILURE";

                            }
                            else if (checkLogin != user)
                            {
                                string errMsg = "";
                                // Turns the status code into a message. A code outside "1" to "9"
                                // leaves errMsg empty, but the reply is still 201.
                                switch (checkLogin)
                                {
                                    case "1":
                                        errMsg = "user_stat = 1 OR 0";

                                        break;
                                    case "2":
                                        errMsg = "user_stat = 2";
                                        break;
                                    case "3":
                                        errMsg = "user_stat = 3";
                                        break;
                                    case "4":
                                        errMsg = "user_stat = 6";
                                        break;
                                    case "5":
                                        errMsg = "Incorrect roleId";
                                        break;
                                    case "6":
                                        errMsg = "user_active_dt greater than current_time";
                                        break;
                                    case "7":
                                        errMsg = "user_exp_dt lower than current_time";
                                        break;
                                    case "8":
                                        errMsg = "NO_DATA_FOUND";
                                        break;
                                    case "9":
                                        errMsg = "TOO_MANY_ROWS";
                                        break;
                                }
                                action_text = user + " Unable to Log In, Error : " + errMsg;
                                errorCode = "201";
                                action = "FAILURE";

                            }
                            else
                            {
                                // The shift array must be read before the insert, because its
                                // first element goes into both MD_SHIFT_DETAIL and shift_detail.
                                shiftCode = DBCommon.getCurrentShiftCode();
                                // Opens a shift row with start time and TIME_STAMP set to sysdate,
                                // TXN_DATE set to today, and the user in TC_ID, UID_EBY and
                                // UID_CBY. The count this returns is the only thing that decides
                                // the login reply.
                                int SHIFT_UPDATE = DBCommon.sava_data("INSERT INTO MD_SHIFT_DETAIL (PLAZA_CODE, SHIFT_CODE, LANE_NO, ACTUAL_START_TIME, TC_ID, TOT_TXN_NO, B_CANCEL, DATA_REPLICATE, UID_EBY, UID_CBY, TIME_STAMP, TXN_DATE, END_OF_SHIFT, CTP_REPLICATE) " +
                                                      "VALUES (" + plazaCode + "," + shiftCode[0] + "," + SqlNumber(lane_no) + ", sysdate, '" + SqlQuote(user) + "' , 0, 0, 0, '" + SqlQuote(user) + "' , '" + SqlQuote(user) + "' , sysdate, TO_DATE('" + currentDate + "','dd/mon/yyyy'), 0, 0 )");
                                // The shift key is generated after the MD_SHIFT_DETAIL insert and
                                // handed to shift_detail with flag 1. That call's outcome does not
                                // change the reply.
                                Int64 ii_shift_code = DBCommon.GenerateShiftCode(plazaCodeLogin, lane_no);
                                DBCommon.shift_detail(user, 1, Convert.ToDouble(ii_shift_code), Convert.ToInt16(lane_no), Convert.ToInt16(shiftCode[0]));


                                // Success values are set only when the insert reports a positive
                                // row count.
                                if (SHIFT_UPDATE > 0)
                                {
                                    action_text = user + " Logged in successfully ";
                                    errorCode = "200";
                                    action = "SUCCESS";

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                            action_text = user + " Unable to Log In";
                            errorCode = "201";
                            action = "FAILURE";
                        }

                    }
                }

                else if (action_login_logout == "LOGOUT")
                {
                    try
                    {

                        // Finds the login time of the user's latest TXN_SHIFT_DETAIL row on this
                        // lane, which is the row with the highest SHIFT_CODE. If that row is
                        // missing, Convert.ToDateTime fails and the catch returns 201.
                        DateTime shiftTime = Convert.ToDateTime(DBCommon.GetSingleRecord("LOG_IN_TIME", "TXN_SHIFT_DETAIL", " WHERE SHIFT_CODE = (select max(SHIFT_CODE) from TXN_SHIFT_DETAIL where LANE_NO =" + SqlNumber(lane_no) + " and USER_ID ='" + SqlQuote(user) + "')"));
                        // The minimum, maximum and count of TXN_NO include only this user's
                        // TXN_DETAIL rows on this lane since the login time. Milliseconds are kept
                        // so that the FF3 mask compares at the same precision.
                        string minTransNo = DBCommon.GetSingleRecord("MIN(TXN_NO)", "TXN_DETAIL", " WHERE LANE_NO =" + SqlNumber(lane_no) + " and UID_EBY = '" + SqlQuote(user) + "' and TIME_STAMP >= TO_TIMESTAMP('" + shiftTime.ToString("dd/MM/yyyy H:m:s.fff") + "', 'DD/MM/YYYY HH24:MI:SS.FF3')");
                        string maxTransNo = DBCommon.GetSingleRecord("MAX(TXN_NO)", "TXN_DETAIL", " WHERE LANE_NO =" + SqlNumber(lane_no) + " and UID_EBY = '" + SqlQuote(user) + "' and TIME_STAMP >= TO_TIMESTAMP('" + shiftTime.ToString("dd/MM/yyyy H:m:s.fff") + "', 'DD/MM/YYYY HH24:MI:SS.FF3')");
                        int totalTxn = Convert.ToInt32(DBCommon.GetSingleRecord("COUNT(TXN_NO)", "TXN_DETAIL", " WHERE LANE_NO =" + SqlNumber(lane_no) + " and UID_EBY = '" + SqlQuote(user) + "' and TIME_STAMP >= TO_TIMESTAMP('" + shiftTime.ToString("dd/MM/yyyy H:m:s.fff") + "', 'DD/MM/YYYY HH24:MI:SS.FF3')"));

                        // Handle cases where there are no transactions for the current user and lane
                        if ((minTransNo == null))
                        {
                            // maxTransNo is reset along with minTransNo, so both number columns
                            // receive 0 and the UPDATE text below stays a valid statement.
                            minTransNo = "0";
                            maxTransNo = "0";
                        }

                        // Closes the same highest-SHIFT_CODE row chosen above, stamping
                        // LOG_OUT_TIME, setting SESSION_STATUS to 'C', and storing the first
                        // number, the last number and the total.
                        string logoutQuery = "UPDATE TXN_SHIFT_DETAIL SET LOG_OUT_TIME = SYSTIMESTAMP, SESSION_STATUS = 'C', TXN_NO_1 = " + minTransNo + " , TXN_NO_2 =" + maxTransNo + " , TOT_TXN_NO = " + totalTxn +
                                             " WHERE SHIFT_CODE = (select max(SHIFT_CODE) from TXN_SHIFT_DETAIL where LANE_NO =" + SqlNumber(lane_no) + " and USER_ID ='" + SqlQuote(user) + "')";
                        int shift_update = DBCommon.sava_data(logoutQuery);

                        // Zero updated rows means no session row matched, and that gives 203.
                        if (shift_update > 0)
                        {
                            action_text = user + " Logged out successfully ";
                            errorCode = "200";
                            action = "SUCCESS";
                        }
                        else
                        {
                            action_text = "Error in Logout" + user;
                            errorCode = "203";
                            action = "FAILURE";
                        }

                    }
                    catch (Exception ex)
                    {
                        ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                        action_text = user + " Unable to Log out";
                        errorCode = "201";
                        action = "FAILURE";
                    }
                }
                else
                {
                    // Any other action value, such as lower-case "logout", ends here with 202.
                    action_text = "LOGIN/LOGOUT ACTION NOT MENTIONED";
                    errorCode = "202";
                    action = "FAILURE";

                }
            }
            var responseMessage = new { ResponseCode = errorCode, Result = action, ResponseMessage = action_text };
            string responseMessageString = JsonConvert.SerializeObject(responseMessage);
            ClsMaintainLog.WriteApiLog("CheckUserLogin", requestData, responseMessage.ToString());
            response.StatusCode = System.Net.HttpStatusCode.OK;
            response.Content = new StringContent(responseMessageString, System.Text.Encoding.UTF8, "application/json");
            return response;
        }
        #endregion
        #region Convert Hex to string
        /// Converts a hexadecimal string to a regular string.
        /// <param name="HexString">The hexadecimal string to convert.</param>
        /// <returns>The string representation of the hexadecimal data.</returns>
        public string ConvertHexToString(string HexString)
        {
            // Reads the input two hex digits at a time and appends one character per pair. For
            // example, "414243" gives "ABC". A final unpaired digit is dropped, so "4142F" gives
            // "AB".
            try
            {
                string Result = "";

                for (int i = 0; i < HexString.Length; i += 2)
                {

                    if (HexString.Length >= i + 2)
                    {
                        // Each pair is parsed in base 16 and becomes one character code from 0 to
                        // 255.
                        Result += Convert.ToChar(Convert.ToUInt32(HexString.Substring(i, 2), 16));
                    }

                }

                return Result;
            }
            catch (Exception ex)
            {
                // Any invalid pair, or a null input, throws, and the whole result becomes "".
                // Partial output is never returned.
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                return "";
            }
        }
        #endregion
        #region Validate IP Address
        /// Validates whether the provided IP address is in a valid format.
        /// <param name="ipaddr">The IP address to validate.</param>
        /// <returns>True if the IP address is in a valid format; otherwise, False.</returns>
        private bool IsValidIPAddress(string ipaddr)
        {
            // Accepts whatever IPAddress.Parse accepts, IPv4 or IPv6. Null or malformed text comes
            // back as false, with no exception reaching the caller.
            try
            {
                IPAddress.Parse(ipaddr);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region Sql values
        /// Doubles single quotes so the value can sit inside a quoted SQL literal.
        private static string SqlQuote(string value)
        {
            // For example, "a'b" becomes "a''b". Null is returned as null, and string
            // concatenation then inserts it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// Returns the value when it is a whole number, otherwise NULL for SQL.
        private static string SqlNumber(string value)
        {
            long number;
            // For example, "12" and "-5" come back unchanged, while "12a", "" or null become NULL.
            // A comparison with NULL matches no row, so lookups for such a lane find nothing.
            return long.TryParse(value, out number) ? value : "NULL";
        }
        #endregion
        #region Masterdata
        /// Retrieves master data based on the request parameters.

        /// <param name="masterData">The HTTP request message containing master data parameters.</param>
        /// <returns>An HTTP response message containing the requested master data.</returns>
        [HttpPost]
        [Route("api/mobileAppReqResAPI/MasterData")]
        public HttpResponseMessage MasterData(HttpRequestMessage masterData)
        {

            HttpResponseMessage response = new HttpResponseMessage();
            string action_text = "";
            string errorCode = "";
            string action = "";

            // Starts empty, so a request that matches no case still returns an empty Data array.
            DataTable dt = new DataTable();
            string sql = "";
            string requestData = string.Empty;

            if (masterData != null)
            {
                var jsonTask = masterData.Content.ReadAsStringAsync();
                requestData = jsonTask.Result.ToString();

            }
            // As in login, parsing sits outside the try, so a bad body leaves the method as an
            // exception.
            dynamic masterDataRequest = JObject.Parse(requestData);

            // The requestData value decides which list is returned. plazaCode filters only the
            // LANE, USER, EXEMPT and VEHICLE queries.
            string masterRequest = (string)masterDataRequest.requestData;
            string plazaCode = (string)masterDataRequest.plazaCode;

            try
            {
                // Goes over every top-level property, in JSON order, and runs the chosen query
                // once for each non-empty one, so the last property processed decides the reply.
                // For example, {"plazaCode":"","requestData":"LANE"} first sets 201, then the
                // second property runs the LANE query and replaces it with 200.
                foreach (var item in masterDataRequest)
                {
                    if (item.Value == null || string.IsNullOrWhiteSpace(item.Value.ToString()))
                    {
                        action_text = "Incorrect JSON request. Missing Value in " + item.Name;
                        errorCode = "201";
                        action = "FAILURE";
                    }
                    else
                    {
                        // A name that matches no case leaves dt and the status fields as earlier
                        // steps left them.
                        switch (masterRequest.ToUpper())
                        {
                            #region Fetch Lane Details
                            case "LANE":
                                // Lists non-cancelled lanes of the given plaza, ordered by lane
                                // number.
                                sql = "SELECT LANE_DESC,LANE_NO,LANE_TYPE FROM PT_LANES_VIRTUAL WHERE B_CANCEL = 0 AND PLAZA_CODE = " + SqlNumber(plazaCode) + " ORDER BY LANE_NO";
                                dt = DBCommon.FillDataTable(sql);
                                action_text = "LANE DESC AND LANE CODE DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;
                            #endregion

                            #region user
                            case "USER":
                                // Each stored password is decrypted with psDecrypt into a new
                                // password column. The encrypted USER_PASS column is then removed
                                // from the table that is sent.
                                sql = "SELECT USER_NAME,USER_ID,USER_PASS FROM MD_ETMS_USERS WHERE B_CANCEL = 0 AND PLAZA_CODE = " + SqlNumber(plazaCode) + " ORDER BY USER_NAME";
                                dt = DBCommon.FillDataTable(sql);
                                dt.Columns.Add("password");
                                foreach (DataRow dr in dt.Rows)
                                {
                                    string passwordENC = dr["USER_PASS"].ToString();
                                    dr["password"] = onjEnc.psDecrypt(passwordENC);
                                }
                                dt.Columns.Remove("USER_PASS");
                                action_text = "USER NAME AND USER CODE DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;

                            #endregion

                            #region macid
                            case "MACID":
                                // Returns every column of MAC_BINDING with no filter.
                                dt = DBCommon.FillDataTable("SELECT * FROM MAC_BINDING");
                                action_text = "MACID DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;
                            #endregion
                            #region Plaza
                            case "PLAZA":
                                // Returns only the current, non-cancelled plaza, whatever
                                // plazaCode was sent.
                                dt = DBCommon.FillDataTable("SELECT PLAZA_NAME,PLAZA_CODE FROM MD_PLAZA WHERE B_CANCEL = 0 AND current_plaza = 1");
                                action_text = "PLAZA NAME AND PLAZA CODE DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;
                            #endregion


                            #region Exempt
                            case "EXEMPT":

                                // Lists exempt sub-types under type 14 for the plaza, keeping only
                                // rows where P15 is 0.
                                sql = "SELECT SUBTXN_DESC,SUBTXN_CODE FROM PT_SUBTXN_TYPE WHERE P15 = 0 AND TXN_TYPE_CODE = 14 AND PLAZA_CODE = " + SqlNumber(plazaCode) + " ORDER BY SUBTXN_CODE";
                                dt = DBCommon.FillDataTable(sql);
                                action_text = "EXEMPT DESC AND EXEMPT CODE DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;
                            #endregion


                            #region tariff
                            case "TARIFF":
                                // Takes cash and exempt tariffs, types 11 and 14, from the highest
                                // TARIFF_VER in the whole table. Unlike the transaction lookups,
                                // it does not filter by plaza or activation date.
                                dt = DBCommon.FillDataTable("SELECT VEH_CLASS_CODE, TARIFF_CODE, TARIFF_FARE, SUBTXN_CODE, FROM_PLAZA, TO_PLAZA FROM PT_PAY_TARIFF WHERE B_CANCEL = 0 AND TXN_TYPE_CODE IN (11,14) AND TARIFF_VER = (SELECT MAX(TARIFF_VER)FROM PT_PAY_TARIFF) ORDER BY VEH_CLASS_CODE ");
                                action_text = "TARIFF DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;

                            #endregion
                            #region receipt
                            case "RECEIPT":
                                // Each receipt row gets VALID_HOURS from configuration as text,
                                // and SHOW_QR as true only when that setting equals "true" in any
                                // case. If SHOW_QR is not configured and rows exist, Equals is
                                // called on null and the reply is 202.
                                dt = DBCommon.FillDataTable("SELECT * FROM RFHHT_CASH_RECEIPT");

                                action_text = "RECEIPT DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                dt.Columns.Add("VALID_HOURS");
                                dt.Columns.Add("SHOW_QR", typeof(bool));
                                foreach (DataRow row in dt.Rows)
                                {
                                    row["VALID_HOURS"] = Convert.ToString(ConfigurationManager.AppSettings["VALID_HOURS"]);
                                    bool showQR = ConfigurationManager.AppSettings["SHOW_QR"].Equals("true", StringComparison.OrdinalIgnoreCase);
                                    row["SHOW_QR"] = showQR;
                                }

                                break;

                            #endregion
                            #region vehicle
                            case "VEHICLE":
                                // Joins each vehicle class with its cash single-journey fare (type
                                // 11, sub-type 1) for this plaza at both ends and the highest
                                // tariff version. Results are ordered by VEH_CLASS_ORDER, and the
                                // fare column is named fare.
                                dt = DBCommon.FillDataTable("SELECT pvc.VEH_CLASS_DESC,pvc.VEH_CLASS_CODE,ppt.TARIFF_FARE as \"fare\" " +
                                                            "FROM PT_VEH_CLASS pvc " +
                                                            "JOIN PT_PAY_TARIFF ppt ON pvc.VEH_CLASS_CODE = ppt.VEH_CLASS_CODE  " +
                                                            "WHERE pvc.B_CANCEL = 0 AND ppt.TXN_TYPE_CODE = 11 AND SUBTXN_CODE IN (1) AND ppt.FROM_PLAZA = " + SqlNumber(plazaCode) + " AND TO_PLAZA = " + SqlNumber(plazaCode) + " AND " +
                                                            " PPT.TARIFF_VER = (SELECT MAX(TARIFF_VER) FROM PT_PAY_TARIFF ) ORDER BY VEH_CLASS_ORDER ");
                                action_text = "VEHICLE DESC, VEHICLE CODE, TARIFF_CODE, TARIFF_FARE, SUBTXN_CODE DATA";
                                errorCode = "200";
                                action = "SUCCESS";

                                break;
                            #endregion
                            #region  Journey
                            case "JOURNEYS":
                                dt = DBCommon.FillDataTable("SELECT * FROM MD_PLAZA_JOURNEYS");

                                action_text = "JOURNEYS DATA";
                                errorCode = "200";
                                action = "SUCCESS";
                                break;
                            #endregion
                        }
                    }

                    // The PLAZA query ignores request values, so the loop stops after the first
                    // property instead of repeating it.
                    if (masterRequest.ToUpper() == "PLAZA")
                        break;
                }

            }
            catch (Exception ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                action_text = "UNABLE TO GET MASTER DATA " + masterRequest.ToUpper() + " : " + ex.Message.ToString();
                errorCode = "202";
                action = "FAILURE";

            }

            // The status goes into a one-row table so that Response_Code serialises as an array
            // holding one object with ResponseCode, Result and ResponseMessage.
            DataTable resultTable = new DataTable();
            resultTable.Columns.Add("ResponseCode", typeof(string));
            resultTable.Columns.Add("Result", typeof(string));
            resultTable.Columns.Add("ResponseMessage", typeof(string));

            resultTable.Rows.Add(errorCode, action, action_text);

            var resultJson = new { Response_Code = resultTable.Rows[0].Table, Data = dt };
            // Whole numbers are sent without their ".0"; strings and other numbers stay as they are.
            string responseString = Regex.Replace(JsonConvert.SerializeObject(resultJson), @"""(?:[^""\\]|\\.)*""|(?<=\d)\.0+(?=[,}\]])", m => m.Value.StartsWith("\"") ? m.Value : "");
            // The log records the anonymous object's ToString form, not the JSON that is sent.
            ClsMaintainLog.WriteApiLog("MasterData", requestData, resultJson.ToString());
            response.StatusCode = System.Net.HttpStatusCode.OK;
            response.Content = new StringContent(responseString, System.Text.Encoding.UTF8, "application/json");
            return response;
        }
        #endregion
        #region Tag transaction
        #region tag through vrn
        /// Handles Tag transaction requests.

        /// <param name="tagTxn">The HTTP request message containing Tag transaction details.</param>
        /// <returns>An HTTP response message indicating the result of the Tag transaction.</returns>
        [HttpPost]
        [Route("api/mobileAppReqResAPI/TagTxn")]
        public async Task<HttpResponseMessage> TagTxn(HttpRequestMessage tagTxn)
        {
            // isTagValid is set in both online tag paths and decides only whether the tag's bit
            // fields are decoded.
            HttpResponseMessage response = new HttpResponseMessage();
            bool isTagValid;
            string action_text = "";
            string errorCode = "";
            string action = "";
            string requestData = string.Empty;


            // Parsing sits outside the try, so an empty or malformed body leaves the method as an
            // exception instead of the JSON reply.
            if (tagTxn != null)
            {
                var jsonTask = tagTxn.Content.ReadAsStringAsync();
                requestData = jsonTask.Result.ToString();
            }
            dynamic requestTagTxn = JObject.Parse(requestData);

            string plazaCodeTag = (string)requestTagTxn.plazaCode;
            string laneNo = (string)requestTagTxn.laneNo;
            string user = (string)requestTagTxn.userId;
            // Passed unchanged as the last insert argument in both online tag paths.
            string currentTimeStamp = (string)requestTagTxn.TxnTimeStamp;
            // Input of up to 20 characters is treated as a registration number. Longer input is
            // treated as "<tagId>,<user memory hex>".
            string vrn = (string)requestTagTxn.tagId_OR_vrn;
            string Image = (string)requestTagTxn.ImageBase64;
            if (Image == "")
            {
                Image = null;
            }
            string tagId = "";
            string txnNo = "0";
            Int32 isLanePhysical = -1;
            string mode = "";
            string day = System.DateTime.Now.ToString("dd");
            string month = System.DateTime.Now.ToString("MMM");
            string year = System.DateTime.Now.ToString("yyyy");


            string txnDesc = DBCommon.GetSingleRecord("LANE_DESC", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1");
            // The API log calls with "test" labels write fixed markers that show which step of the
            // tag flow was reached.
            ClsMaintainLog.WriteApiLog("Tag", "test", "test1");
            try
            {
                string plazaCode = DBCommon.GetSingleRecord("plaza_code", "md_plaza", "where current_plaza = 1");
                if (plazaCodeTag != plazaCode)
                {
                    action_text = "Entered Plaza Code Not belong to this Plaza";
                    errorCode = "201";
                    action = "FAILURE";
                }
                else
                {

                    // The lane mode is chosen the same way as in CashAndExempt: 1 gives ONLINE, 0
                    // gives PARTIAL_ONLINE, and anything else gives code 202.
                    isLanePhysical = Convert.ToInt16(DBCommon.GetSingleRecord("IS_LANE_PHYSICAL", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo)));

                    if (isLanePhysical == 1)
                    {
                        mode = "ONLINE";
                        ClsMaintainLog.WriteApiLog("Tag", "test", "test2");
                    }
                    else
                    {
                        mode = isLanePhysical == 0 ? "PARTIAL_ONLINE" : "";

                    }

                    if (mode.ToUpper() == "ONLINE")
                    {
                        try
                        {
                            // An inactive or mismatched lane is reported with 202 here, while
                            // CashAndExempt uses 203.
                            if (laneNo != DBCommon.GetSingleRecord("LANE_NO", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1"))
                            {
                                action_text = "Entered Lane is Not Active";
                                errorCode = "202";
                                action = "FAILURE";
                            }
                            else
                            {
                                Int64 ii_shift_code = DBCommon.GenerateShiftCode(plazaCodeTag, laneNo);
                                string shiftCode = DBCommon.DbGetCurrentShiftCode(System.DateTime.Now);
                                // The current project code is sent with every online tag insert.
                                Int32 projectCode = Convert.ToInt32(DBCommon.GetSingleRecord("PROJECT_CODE", "MD_PROJECT", "where CURRENT_PROJECT=1"));
                                ETC_LANE_CODE = DBCommon.GetSingleRecord("ETC_LANE_CODE", "MD_CCH_LANES_VIRTUAL", "WHERE LANE_NO = " + SqlNumber(laneNo));
                                // Keeps the last three characters, so "L0012" becomes "012". A
                                // null value or one shorter than three characters throws and gives
                                // 501.
                                ETC_LANE_CODE = ETC_LANE_CODE.Substring(ETC_LANE_CODE.Length - 3);
                                ETC_PLAZA_CODE = DBCommon.GetSingleRecord("PLAZA_ETC_CODE", "MD_CCH_LANES_VIRTUAL", "WHERE LANE_NO = " + SqlNumber(laneNo));
                                // The lane's FROM_PLAZA and TO_PLAZA are later converted to
                                // integers as the last plaza arguments of the insert.
                                string ETC_FROM_PLAZA = DBCommon.GetSingleRecord("FROM_PLAZA", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1");
                                string ETC_TO_PLAZA = DBCommon.GetSingleRecord("TO_PLAZA", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1");

                                ClsMaintainLog.WriteApiLog("Tag", "test", "test3");
                                if (vrn.Length <= 20)
                                {
                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test4");

                                    string mapperUrl = System.Configuration.ConfigurationManager.AppSettings["Active_Mapper_Url"].ToString();
                                    // The reply is "SKIP" when the lookup could not be made, "NOT
                                    // FOUND" when no tag exists, or otherwise
                                    // "<tagId>_<class>_<issuer>" joined with underscores.
                                    string tagDetails = await apihelp.GetTAGID_ByRegNo_ChasiNo(mapperUrl, vrn);
                                    if (tagDetails == "SKIP")
                                    {
                                        action_text = " UNABLE TO FETCH TAG ID ";
                                        errorCode = "203";
                                        action = "FAILURE";
                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test5");
                                    }
                                    else if (tagDetails != "NOT FOUND")
                                    {
                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test6");
                                        // The parts are used as tag id, class number and issuer. A
                                        // reply with fewer than three parts throws and gives 501.
                                        string[] Tag_and_Veh_details = tagDetails.Split('_');
                                        tagId = Tag_and_Veh_details[0];
                                        int Veh_Class_type = Convert.ToInt32(Tag_and_Veh_details[1]);
                                        ISSUER_ID = Tag_and_Veh_details[2];

                                        // The duplicate check is on TXN_DETAIL_CCH by tag id, over
                                        // the same cchTxnBeforeMin window used for cash.
                                        TimeSpan timebefore = TimeSpan.FromMinutes(cchTxnBeforeMin);

                                        DateTime fromtime = DateTime.Now - timebefore;
                                        DateTime totime = DateTime.Now;
                                        string tag_id_txn = DBCommon.GetSingleRecord(" DISTINCT TAG_ID", "TXN_DETAIL_CCH",
                                                                                "WHERE TAG_ID = '" + SqlQuote(tagId) + "' AND TIME_STAMP BETWEEN TO_TIMESTAMP('" + fromtime.ToString("dd/MM/yyyy H:m:s") + "','DD/MM/YYYY HH24:MI:SS') AND TO_TIMESTAMP('" + totime.ToString("dd/MM/yyyy H:m:s") + "','DD/MM/YYYY HH24:MI:SS')");

                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test7");
                                        if (tag_id_txn == tagId)
                                        {
                                            action_text = " TAG TXN ALREADY DONE AGAINST THIS TAG ";
                                            errorCode = "205";
                                            action = "FAILURE";
                                        }
                                        else
                                        {
                                            ClsMaintainLog.WriteApiLog("Tag", "test", "test8");
                                            // Tag rows found by registration number use type 18,
                                            // sub-type 106, marker 9, status 17 and sub-status 1.
                                            TxnTypeCode = 18;
                                            subTxnTypeCode = 106;
                                            HHT_TAG = 9;
                                            txnStatus = 17; //for tag
                                            subTxnStatus = 1; // GOOD
                                            CCH_VEH_CLASS = Convert.ToInt32(Veh_Class_type);
                                            // Maps the tag-side class to the plaza class code. The
                                            // code is concatenated unquoted into the tariff
                                            // filters below.
                                            string VehicleClassCode = DBCommon.GetSingleRecord("VEH_CLASS_CODE", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE = " + Veh_Class_type.ToString());
                                            string VehicleClassDesc = DBCommon.GetSingleRecord("VEH_CLASS_DESC", "PT_VEH_CLASS", "WHERE VEH_CLASS_CODE =" + VehicleClassCode);

                                            int tariffVer = Convert.ToInt32(DBCommon.GetSingleRecord("MAX(TARIFF_VER)", "PT_PAY_TARIFF", "WHERE TARIFF_ACT_DT<=sysdate AND PLAZA_CODE=" + plazaCode + " AND B_CANCEL=0"));
                                            // The tariff code and fare come from the type 18 /
                                            // sub-type 106 rows for this class, plaza and active
                                            // version.
                                            string tariffCode = DBCommon.GetSingleRecord("TARIFF_CODE", "PT_PAY_TARIFF",
                                                                "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString());
                                            string txnAmtTarrif = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF",
                                                                "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString());
                                            // The second amount is the cash single-journey fare
                                            // (type 11, sub-type 1) for the same class and
                                            // version. So the tag fare goes where cash sends
                                            // txnAmtPaid, and this fare goes where cash sends
                                            // txnAmount.
                                            double txnAmount =
                                                Convert.ToDouble(DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF",
                                                                                          "where TXN_TYPE_CODE= 11 and SUBTXN_CODE=1 and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString()));

                                            // The tag id is expanded to one character per bit.
                                            // Fewer than 38 bits makes the next Substring throw
                                            // before validity is checked.
                                            string tagIdBinary = Convertor.HexStringtoBinaryString(tagId);

                                            string gs1IdBinary = tagIdBinary.Substring(14, 24);
                                            int gs1Id = Convertor.BinaryStringToDecimal(gs1IdBinary);
                                            // The tag counts as valid only when its first 8 bits
                                            // read 00110100 and bits 14 to 37, read as a 24-bit
                                            // number, equal 8907272.
                                            isTagValid = (((tagIdBinary.Substring(0, 8) != "00110100") || (gs1Id != 8907272)) ? false : true);

                                            ClsMaintainLog.WriteApiLog("Tag", "test", "test9");
                                            // Decoding runs only for a valid tag. An invalid tag
                                            // keeps the earlier field values and is still inserted
                                            // below. Decoding reads up to bit 95, so a valid tag
                                            // needs at least 24 hex digits.
                                            if (isTagValid)
                                            {
                                                TAG_GS1_ID = gs1Id.ToString();

                                                // Each slice is read as an unsigned binary number,
                                                // so "00101" gives 5. The fields are bits 38 to 42,
                                                // then 43 to 47, 48 to 73, 74 to 79 and 80 to 95.
                                                string cchVendID = tagIdBinary.Substring(38, 5);
                                                TAG_CCHID = Convertor.BinaryStringToDecimal(cchVendID);

                                                string tagVendId = tagIdBinary.Substring(43, 5);
                                                CCHVendor_ID = Convert.ToString(Convertor.BinaryStringToDecimal(tagVendId));

                                                string vehSerNo = tagIdBinary.Substring(48, 26);
                                                CCH_VehSerialNumber = Convert.ToString(Convertor.BinaryStringToDecimal(vehSerNo));

                                                string MVR_Data = tagIdBinary.Substring(74, 6);
                                                FUTURE_USE = Convert.ToString(Convertor.BinaryStringToDecimal(MVR_Data));

                                                string signatureData = tagIdBinary.Substring(80, 16);
                                                CHECK_SUM = Convert.ToString(Convertor.BinaryStringToDecimal(signatureData));

                                                // Bits 43 to 62, read as one 20-bit number, replace
                                                // the issuer value that came from the mapper reply.
                                                ISSUER_ID = Convert.ToString(Convertor.BinaryStringToDecimal(tagIdBinary.Substring(43, 20)));

                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test10");
                                            }


                                            // A failure in any lookup here is only logged. The
                                            // insert still runs with the values read so far, and
                                            // the rest stay "0".
                                            try
                                            {
                                                // The twelve-digit stamp gives the number a
                                                // resolution of one second for a given ETC plaza and
                                                // lane.
                                                this.CCH_TXN_NO = ETC_PLAZA_CODE + ETC_LANE_CODE + System.DateTime.Now.ToString("ddMMyyHHmmss");
                                                NUMBER_OF_AXLES = DBCommon.GetSingleRecord("NUMBER_OF_AXLES", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                INTER_AXLE_DISTANCE = DBCommon.GetSingleRecord("INTER_AXLE_DISTANCE", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                VEH_HEIGHT = DBCommon.GetSingleRecord("VEH_HEIGHT", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                DOUBLE_WHEEL = DBCommon.GetSingleRecord("DOUBLE_WHEEL", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                VEHICLE_LENGTH = DBCommon.GetSingleRecord("VEHICLE_LENGTH", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());

                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test11");
                                            }
                                            catch
                                            {
                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test12");
                                            }

                                            // The registration number goes in the vehicle-number
                                            // position. The tag id, project code and both ETC
                                            // plazas are also sent.
                                            txnNo = DBCommon.ProcessInsertTxnDetail(Convert.ToInt32(plazaCodeTag), Convert.ToInt32(laneNo), ii_shift_code, Convert.ToInt32(tariffCode), Convert.ToInt32(VehicleClassCode),
                                                                                      TxnTypeCode, subTxnTypeCode, Convert.ToDouble(txnAmtTarrif), vrn, txnAmount, txnStatus, user, subTxnStatus, "0", Convert.ToInt32(shiftCode), HHT_TAG, tagId,
                                                                                      TAG_GS1_ID, CCH_VehSerialNumber, projectCode, TAG_CCHID, CCHVendor_ID, CHECK_SUM, CCH_VEH_CLASS, FUTURE_USE,
                                                                                      CCH_TXN_NO, Tag_signature, l_UserMemory, NUMBER_OF_AXLES, INTER_AXLE_DISTANCE, VEH_HEIGHT,
                                                                                      DOUBLE_WHEEL, VEHICLE_LENGTH, ISSUER_ID, Convert.ToInt32(ETC_FROM_PLAZA), Convert.ToInt32(ETC_TO_PLAZA), currentTimeStamp);

                                            ClsMaintainLog.WriteApiLog("Tag", "test", "test13");


                                            // A zero or negative number means the insert failed,
                                            // and gives 501 with Result "FAIL".
                                            if (Convert.ToInt64(txnNo) <= 0)
                                            {
                                                action_text = " TAG TXN FAILED VRN NO:" + vrn;
                                                errorCode = "501";
                                                action = "FAIL";
                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test14");

                                            }
                                            else
                                            {
                                                // The image is saved as <txnNo>.jpg only after a
                                                // successful insert. A decode failure afterwards
                                                // still gives 501, even though the row exists.
                                                if (Image != null)
                                                {
                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test16");

                                                    byte[] image_data = Convert.FromBase64String(Image);
                                                    using (MemoryStream memory = new MemoryStream(image_data))
                                                    using (System.Drawing.Image imgFromMemoryStream = System.Drawing.Image.FromStream(memory))
                                                    {
                                                        string filePath = Path.Combine(DirectoryPath, year, month, day);
                                                        if (!Directory.Exists(filePath))
                                                        {
                                                            Directory.CreateDirectory(filePath);
                                                        }
                                                        string DirectoryTargetFile = Path.Combine(filePath, txnNo + ".jpg");
                                                        imgFromMemoryStream.Save(DirectoryTargetFile);
                                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test15");
                                                    }
                                                }
                                                action_text = " TAG TXN DONE USING VRN NO:" + vrn + ", TXN_NO: " + txnNo;
                                                errorCode = "200";
                                                action = "SUCCESS";
                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test17");
                                            }

                                        }

                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test18");

                                    }
                                    else
                                    {
                                        // "NOT FOUND" from the mapper gives 203 and writes no row.
                                        action_text = " NO VALID TAG ID FOUND AGAINST GIVEN VRN ";
                                        errorCode = "203";
                                        action = "FAILURE";
                                    }

                                }
                                else
                                {
                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test19");
                                    // Input without a comma has no second part, so that access
                                    // throws and gives 501.
                                    string[] tagIdAndUserMemory = vrn.Split(',');

                                    tagId = tagIdAndUserMemory[0];
                                    l_UserMemory = tagIdAndUserMemory[1];

                                    // The first 24 hex digits, 12 bytes, are turned into text and
                                    // stripped of anything that is not a letter or digit. For
                                    // example, "41423132" followed by padding gives "AB12". This
                                    // text is recorded as the vehicle number. Memory shorter than
                                    // 26 characters makes Substring throw.
                                    string inputPatternChassisNo = l_UserMemory.Substring(0, 24);

                                    inputPatternChassisNo = ConvertHexToString(inputPatternChassisNo);

                                    Regex nonAlphanumeric = new Regex("[^a-zA-Z0-9]");

                                    inputPatternChassisNo = nonAlphanumeric.Replace(inputPatternChassisNo, "");

                                    // Characters 24 and 25 are one hex byte holding the tag-side
                                    // class, so "0C" gives 12.
                                    string vehClassHex = l_UserMemory.Substring(24, 2);

                                    int vehClassNo = Convert.ToInt32(vehClassHex, 16);      //Converts the hexadecimal string representation to an integer.

                                    string mapperUrl = System.Configuration.ConfigurationManager.AppSettings["Active_Mapper_Url"].ToString();
                                    // The mapper must return the same tag id. Any other reply,
                                    // including an error text, gives 205.
                                    string resultValidTag = await apihelp.ValidateTagId(mapperUrl, tagId);
                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test20");
                                    if (tagId != resultValidTag)
                                    {
                                        action_text = " INVALID TAG ID : " + tagId;
                                        errorCode = "205";
                                        action = "FAILURE";
                                    }
                                    else
                                    {
                                        TimeSpan timebefore = TimeSpan.FromMinutes(cchTxnBeforeMin);
                                        DateTime fromtime = DateTime.Now - timebefore;
                                        DateTime totime = DateTime.Now;
                                        string tag_id_txn = DBCommon.GetSingleRecord(" DISTINCT TAG_ID", "TXN_DETAIL_CCH",
                                                                                "WHERE TAG_ID = '" + SqlQuote(tagId) + "' AND TIME_STAMP BETWEEN TO_TIMESTAMP('" + fromtime.ToString("dd/MM/yyyy H:m:s") + "','DD/MM/YYYY HH24:MI:SS') AND TO_TIMESTAMP('" + totime.ToString("dd/MM/yyyy H:m:s") + "','DD/MM/YYYY HH24:MI:SS')");
                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test21");

                                        if (tag_id_txn == tagId)
                                        {
                                            action_text = " TAG TXN ALREADY DONE AGAINST THIS TAG ";
                                            errorCode = "205";
                                            action = "FAILURE";
                                        }
                                        else
                                        {
                                            ClsMaintainLog.WriteApiLog("Tag", "test", "test22");
                                            // Finds the newest blacklist table by taking the
                                            // largest numeric suffix among tables named
                                            // MD_CCH_BLACKLISTEDTAGW<n> in the Oracle tab view.
                                            // Because to_number is applied, suffix 12 beats 3.
                                            string blacklistVersion = DBCommon.GetSingleRecord("max(to_number(REPLACE (tname, 'MD_CCH_BLACKLISTEDTAGW', '')))", "tab", "where tname like 'MD_CCH_BLACKLISTEDTAGW%'");
                                            string blacklistStatus = DBCommon.GetSingleRecord("STATUS", "MD_CCH_BLACKLISTEDTAGW" + blacklistVersion, "Where TAG_ID = '" + SqlQuote(tagId) + "'");
                                            // Only status "A" blocks the transaction. A tag
                                            // missing from that table passes.
                                            if (blacklistStatus != "A")
                                            {
                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test23");
                                                // This path uses the same codes as the registration
                                                // path, except that the marker is 8 instead of 9.
                                                TxnTypeCode = 18;
                                                subTxnTypeCode = 106;
                                                HHT_TAG = 8;
                                                txnStatus = 17; //for valid fastag
                                                subTxnStatus = 1; // GOOD
                                                CCH_VEH_CLASS = Convert.ToInt32(vehClassNo);

                                                string VehicleClassCode = DBCommon.GetSingleRecord("VEH_CLASS_CODE", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE = " + vehClassNo.ToString());
                                                string VehicleClassDesc = DBCommon.GetSingleRecord("VEH_CLASS_DESC", "PT_VEH_CLASS", "WHERE VEH_CLASS_CODE =" + VehicleClassCode);

                                                int tariffVer = Convert.ToInt32(DBCommon.GetSingleRecord("MAX(TARIFF_VER)", "PT_PAY_TARIFF", "WHERE TARIFF_ACT_DT<=sysdate AND PLAZA_CODE=" + plazaCode + " AND B_CANCEL=0"));

                                                string tariffCode = DBCommon.GetSingleRecord("TARIFF_CODE", "PT_PAY_TARIFF",
                                                                    "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString());
                                                string txnAmtTarrif = DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF",
                                                                    "where TXN_TYPE_CODE=" + TxnTypeCode.ToString() + " and SUBTXN_CODE=" + subTxnTypeCode.ToString() + " and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString());
                                                double txnAmount =
                                                    Convert.ToDouble(DBCommon.GetSingleRecord("TARIFF_FARE", "PT_PAY_TARIFF",
                                                                                              "where TXN_TYPE_CODE= 11 and SUBTXN_CODE= 1 and VEH_CLASS_CODE=" + VehicleClassCode + " and FROM_PLAZA=" + plazaCode + " and TO_PLAZA=" + plazaCode + " AND TARIFF_VER = " + tariffVer.ToString()));

                                                // The same bit-layout check and field decoding are
                                                // used as in the registration path. Here the tag id
                                                // comes from the device, not from the mapper.
                                                string tagIdBinary = Convertor.HexStringtoBinaryString(tagId);

                                                string gs1IdBinary = tagIdBinary.Substring(14, 24);
                                                int gs1Id = Convertor.BinaryStringToDecimal(gs1IdBinary);
                                                isTagValid = (((tagIdBinary.Substring(0, 8) != "00110100") || (gs1Id != 8907272)) ? false : true);

                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test24");

                                                if (isTagValid)
                                                {
                                                    TAG_GS1_ID = gs1Id.ToString();

                                                    string cchVendID = tagIdBinary.Substring(38, 5);
                                                    TAG_CCHID = Convertor.BinaryStringToDecimal(cchVendID);

                                                    string tagVendId = tagIdBinary.Substring(43, 5);
                                                    CCHVendor_ID = Convert.ToString(Convertor.BinaryStringToDecimal(tagVendId));

                                                    string vehSerNo = tagIdBinary.Substring(48, 26);
                                                    CCH_VehSerialNumber = Convert.ToString(Convertor.BinaryStringToDecimal(vehSerNo));

                                                    string MVR_Data = tagIdBinary.Substring(74, 6);
                                                    FUTURE_USE = Convert.ToString(Convertor.BinaryStringToDecimal(MVR_Data));

                                                    string signatureData = tagIdBinary.Substring(80, 16);
                                                    CHECK_SUM = Convert.ToString(Convertor.BinaryStringToDecimal(signatureData));
                                                    ISSUER_ID = Convert.ToString(Convertor.BinaryStringToDecimal(tagIdBinary.Substring(43, 20)));

                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test25");
                                                }

                                                // Unlike the registration path, these lookups have
                                                // no try of their own, so a failure here ends the
                                                // request with 501 before anything is inserted.
                                                this.CCH_TXN_NO = ETC_PLAZA_CODE + ETC_LANE_CODE + System.DateTime.Now.ToString("ddMMyyHHmmss");

                                                NUMBER_OF_AXLES = DBCommon.GetSingleRecord("NUMBER_OF_AXLES", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                INTER_AXLE_DISTANCE = DBCommon.GetSingleRecord("INTER_AXLE_DISTANCE", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                VEH_HEIGHT = DBCommon.GetSingleRecord("VEH_HEIGHT", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                DOUBLE_WHEEL = DBCommon.GetSingleRecord("DOUBLE_WHEEL", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());
                                                VEHICLE_LENGTH = DBCommon.GetSingleRecord("VEHICLE_LENGTH", "PT_CCH_VEHCLASS", "WHERE CCH_VEHCLASS_CODE =" + CCH_VEH_CLASS.ToString());

                                                // The stored user memory is capped at its first 100
                                                // characters.
                                                int userMemoryLength = tagIdAndUserMemory[1].Length;
                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test26");
                                                if (userMemoryLength <= 100)
                                                {
                                                    l_UserMemory = Convert.ToString(tagIdAndUserMemory[1]);

                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test27");
                                                }
                                                else
                                                {
                                                    l_UserMemory = Convert.ToString(tagIdAndUserMemory[1].Substring(0, 100));
                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test28");
                                                }

                                                // The signature is the 64 characters starting at
                                                // position 26 of the memory. Memory shorter than 90
                                                // characters is first padded with '0' to 90. For
                                                // example, 50 characters give memory characters 26
                                                // to 49 followed by 40 zeros.
                                                if (userMemoryLength >= 90)
                                                {
                                                    Tag_signature = tagIdAndUserMemory[1].Substring(26, 64);
                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test29");
                                                }
                                                else
                                                {
                                                    Tag_signature = Convert.ToString(tagIdAndUserMemory[1]).PadRight(90, '0').Substring(26, 64);
                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test30");
                                                }


                                                // The decoded text from the memory, not the raw
                                                // input, fills the vehicle-number position.
                                                txnNo = DBCommon.ProcessInsertTxnDetail(Convert.ToInt32(plazaCodeTag), Convert.ToInt32(laneNo), ii_shift_code, Convert.ToInt32(tariffCode), Convert.ToInt32(VehicleClassCode),
                                                                         TxnTypeCode, subTxnTypeCode, Convert.ToDouble(txnAmtTarrif), inputPatternChassisNo, txnAmount, txnStatus, user, subTxnStatus, "0", Convert.ToInt32(shiftCode), HHT_TAG, tagId,
                                                                         TAG_GS1_ID, CCH_VehSerialNumber, projectCode, TAG_CCHID, CCHVendor_ID, CHECK_SUM, CCH_VEH_CLASS, FUTURE_USE,
                                                                         CCH_TXN_NO, Tag_signature, l_UserMemory, NUMBER_OF_AXLES, INTER_AXLE_DISTANCE, VEH_HEIGHT,
                                                                         DOUBLE_WHEEL, VEHICLE_LENGTH, ISSUER_ID, Convert.ToInt32(ETC_FROM_PLAZA), Convert.ToInt32(ETC_TO_PLAZA), currentTimeStamp);

                                                ClsMaintainLog.WriteApiLog("Tag", "test", "test31");

                                                if (Convert.ToInt64(txnNo) <= 0)
                                                {
                                                    action_text = " TAG TXN FAILED ";
                                                    errorCode = "501";
                                                    action = "FAIL";
                                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test32");

                                                }
                                                else
                                                {
                                                    // Here the folder is created before the image is
                                                    // decoded, so bad image data can leave an empty day
                                                    // folder behind.
                                                    if (Image != null)
                                                    {
                                                        byte[] Image_bytes = Convert.FromBase64String(Image);
                                                        string filePath = Path.Combine(DirectoryPath, year, month, day);
                                                        if (!Directory.Exists(filePath))
                                                        {
                                                            Directory.CreateDirectory(filePath);
                                                        }
                                                        string DirectoryTargetFile = Path.Combine(filePath, txnNo + ".jpg");
                                                        using (MemoryStream memory = new MemoryStream(Image_bytes))
                                                        using (System.Drawing.Image imgFromMemoryStream = System.Drawing.Image.FromStream(memory))
                                                        {
                                                            imgFromMemoryStream.Save(DirectoryTargetFile);
                                                        }
                                                        ClsMaintainLog.WriteApiLog("Tag", "test", "test33");
                                                    }
                                                    action_text = " TAG TXN DONE USING FASTAG, TXN_NO: " + txnNo;
                                                    errorCode = "200";
                                                    action = "SUCCESS";

                                                }
                                            }
                                            else
                                            {
                                                // A blacklisted tag gives 204 and writes no row.
                                                action_text = " TAG IS BLACKLISTED ";
                                                errorCode = "204";
                                                action = "FAILURE";
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            ClsMaintainLog.WriteErrorLogAPI(nameof(TagTxn), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                            action_text = " TAG TXN FAILED IN ONLINE MODE FOR " + vrn + " : " + ex.Message.ToString();
                            errorCode = "501";
                            action = "FAILURE";
                        }
                    }
                    ////Partial Online////
                    else if (mode.ToUpper() == "PARTIAL_ONLINE")
                    {
                        ClsMaintainLog.WriteApiLog("Tag", "test", "test34");
                        try
                        {
                            // Lane activity is checked before the input is split, so both partial
                            // paths share the 202 reply.
                            if (laneNo != DBCommon.GetSingleRecord("LANE_NO", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1"))
                            {
                                action_text = "Entered Physical Lane is Not Active";
                                errorCode = "202";
                                action = "FAILURE";
                            }
                            else if (vrn.Length <= 20)
                            {
                                string ipAddressLanePartialOnline = DBCommon.GetSingleRecord("LANE_IP", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1");
                                string port_PartialOnline = System.Configuration.ConfigurationManager.AppSettings["lanePort"];
                                try
                                {
                                    if (!IsValidIPAddress(ipAddressLanePartialOnline))
                                    {
                                        action_text = " Lane Ip is Invalid";
                                        errorCode = "202";
                                        action = "FAILURE";
                                    }
                                    else
                                    {
                                        if (client == null)
                                        {
                                            client = new Client();
                                        }
                                        // The image is removed, and TxnType "Tag" and mode are
                                        // added. Add throws if the request already has either key,
                                        // and that reaches the general catch as 501.
                                        JObject jsonParse = JObject.Parse(requestData);
                                        jsonParse.Remove("ImageBase64");
                                        jsonParse.Add("TxnType", "Tag");
                                        jsonParse.Add("mode", "PARTIAL_ONLINE");
                                        string requestTagTxnPartialOnlineString = jsonParse.ToString();
                                        client.Connect(ipAddressLanePartialOnline, port_PartialOnline);
                                        // Uses the same encoding, three-minute polling, disconnect
                                        // and "OK,<txnNo>" reply handling as CashAndExempt.
                                        client.Send(System.Text.Encoding.GetEncoding(Constant.SimplifiedChineseCode).GetBytes(requestTagTxnPartialOnlineString));
                                        string partialOnlineResponse = null;
                                        ClsMaintainLog.WriteApiLog("Tag", "PARTIAL_ONLINE", requestTagTxnPartialOnlineString.ToString());
                                        int timeout = 180000; // 180 Seconds = 3 min
                                        Stopwatch watch = Stopwatch.StartNew();
                                        while (partialOnlineResponse == null)
                                        {
                                            if (watch.ElapsedMilliseconds > timeout)
                                            {
                                                break;
                                            }

                                            partialOnlineResponse = client.getResponseFromLane();
                                        }
                                        client.Disconnect();
                                        if (partialOnlineResponse == null)
                                        {
                                            action_text = " Lane Response TimeOut";
                                            errorCode = "203";
                                            action = "FAILURE";
                                        }
                                        else
                                        {
                                            string[] partialOnlineResponseSplit = partialOnlineResponse.Split(',');

                                            if (partialOnlineResponseSplit[0].ToUpper() != "OK")
                                            {
                                                action_text = " TAG TXN FAILED IN PHYSICAL LANE" + partialOnlineResponse;
                                                errorCode = "501";
                                                action = "FAIL";
                                            }
                                            else
                                            {
                                                action_text = " TAG TXN DONE IN PHYSICAL LANE" + ", TXN_NO: " + partialOnlineResponseSplit[1];
                                                errorCode = "200";
                                                action = "SUCCESS";
                                            }
                                        }
                                    }
                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test35");

                                }
                                catch (System.Net.Sockets.SocketException ex)
                                {
                                    ClsMaintainLog.WriteErrorLogAPI(nameof(TagTxn), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                                    action_text = " TAG TXN FAILED IN PARTIAL_ONLINE MODE FOR " + vrn + " : " + ex.Message.ToString();
                                    errorCode = "501";
                                    action = "FAILURE";
                                }
                            }
                            else
                            {
                                // Long input is forwarded only after the mapper confirms the tag
                                // id. The user memory is not checked here, and it travels in the
                                // forwarded JSON unchanged.
                                string[] tagIdAndUserMemory = vrn.Split(',');
                                tagId = tagIdAndUserMemory[0];
                                string mapperUrl = System.Configuration.ConfigurationManager.AppSettings["Active_Mapper_Url"].ToString();

                                // Any reply that differs from the tag id gives 205, and the lane
                                // is never contacted.
                                string resultValidTag = await apihelp.ValidateTagId(mapperUrl, tagId);
                                ClsMaintainLog.WriteApiLog("Tag", "test", "test36");
                                if (tagId != resultValidTag)
                                {
                                    action_text = " INVALID TAG ID : " + tagId;
                                    errorCode = "205";
                                    action = "FAILURE";

                                }
                                else
                                {
                                    string passIpAddress = DBCommon.GetSingleRecord("LANE_IP", "PT_LANES_VIRTUAL", "WHERE LANE_NO=" + SqlNumber(laneNo) + " AND ACTIVE_LANE=1");
                                    string passPort = System.Configuration.ConfigurationManager.AppSettings["lanePort"];

                                    ClsMaintainLog.WriteApiLog("Tag", "test", "test37");

                                    try
                                    {
                                        if (!IsValidIPAddress(passIpAddress))
                                        {
                                            action_text = " Lane Ip is Invalid";
                                            errorCode = "202";
                                            action = "FAILURE";
                                        }
                                        else
                                        {
                                            if (client == null)
                                            {
                                                client = new Client();
                                            }

                                            // The forwarded JSON is built the same way as for
                                            // short input. An "OK" reply without a comma throws on
                                            // the index and gives 501 through the general catch.
                                            JObject jsonParse = JObject.Parse(requestData);
                                            jsonParse.Remove("ImageBase64");
                                            jsonParse.Add("TxnType", "Tag");
                                            jsonParse.Add("mode", "PARTIAL_ONLINE");
                                            string jsonValueString = jsonParse.ToString();
                                            client.Connect(passIpAddress, passPort);
                                            client.Send(System.Text.Encoding.GetEncoding(Constant.SimplifiedChineseCode).GetBytes(jsonValueString));
                                            string partialOnlineResponse = null;
                                            ClsMaintainLog.WriteApiLog("Tag", "PARTIAL_ONLINE", jsonValueString.ToString());
                                            int timeout = 180000; // 180 Seconds = 3 min
                                            Stopwatch watch = Stopwatch.StartNew();
                                            while (partialOnlineResponse == null)
                                            {
                                                if (watch.ElapsedMilliseconds > timeout)
                                                {
                                                    break;
                                                }

                                                partialOnlineResponse = client.getResponseFromLane();
                                            }
                                            client.Disconnect();
                                            if (partialOnlineResponse == null)
                                            {
                                                action_text = " Lane Response TimeOut";
                                                errorCode = "203";
                                                action = "FAILURE";
                                            }
                                            else
                                            {
                                                string[] partialOnlineResponseSplit = partialOnlineResponse.Split(',');

                                                if (partialOnlineResponseSplit[0].ToUpper() != "OK")
                                                {
                                                    action_text = " TAG TXN FAILED IN PHYSICAL LANE" + partialOnlineResponse;
                                                    errorCode = "501";
                                                    action = "FAIL";
                                                }
                                                else
                                                {
                                                    action_text = " TAG TXN DONE IN PHYSICAL LANE" + ", TXN_NO: " + partialOnlineResponseSplit[1];
                                                    errorCode = "200";
                                                    action = "SUCCESS";
                                                }
                                            }
                                            ClsMaintainLog.WriteApiLog("Tag", "test", "test38");
                                        }

                                    }
                                    catch (System.Net.Sockets.SocketException ex)
                                    {
                                        ClsMaintainLog.WriteErrorLogAPI(nameof(TagTxn), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                                        action_text = " TAG TXN FAILED IN PARTIAL_ONLINE MODE FOR " + vrn + " : " + ex.Message.ToString();
                                        errorCode = "501";
                                        action = "FAILURE";
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches everything other than socket errors in partial mode,
                            // including failed lookups and malformed lane replies.
                            ClsMaintainLog.WriteErrorLogAPI(nameof(TagTxn), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                            action_text = " TAG TXN FAILED IN PARTIAL_ONLINE MODE FOR " + vrn + " : " + ex.Message.ToString();
                            errorCode = "501";
                            action = "FAILURE";
                        }

                    }
                    else
                    {
                        action_text = "Lane Mode Not Correct";
                        errorCode = "202";
                        action = "FAILURE";


                    }
                }

            }

            catch (Exception ex)
            {
                // Failures in the plaza or lane-mode lookups end here, as do unexpected errors
                // outside the mode branches.
                ClsMaintainLog.WriteErrorLogAPI(nameof(TagTxn), "IN EXCEPTION", "EXCEPTION:" + ex.ToString());
                action_text = " TAG TXN FAILED FOR " + vrn + " : " + ex.Message.ToString();
                errorCode = "501";
                action = "FAILURE";
            }

            // Always sent with HTTP 200. A client must read ResponseCode and Result, which can be
            // SUCCESS, FAILURE or FAIL, to learn the outcome.
            var responseAPIResult = new { ResponseCode = errorCode, Result = action, ResponseMessage = action_text };
            string responseAPIresultString = JsonConvert.SerializeObject(responseAPIResult);
            ClsMaintainLog.WriteApiLog("TagTxn", requestData, responseAPIResult.ToString());
            response.StatusCode = System.Net.HttpStatusCode.OK;
            response.Content = new StringContent(responseAPIresultString, System.Text.Encoding.UTF8, "application/json");
            return response;
        }
        #endregion
        #endregion

    }
}
