/*
 * Gives the data layer static helpers over an Oracle database for login checks, shift lookup,
 * shift-code building, generic SELECT helpers, raw statement execution and two stored-function
 * calls. Each method opens its own connection from the Connection_String app setting, so callers
 * need no setup and no connection is held between calls. getCurrentShiftCode and
 * DbGetCurrentShiftCode both read the MD_SHIFT rows with SHIFT_STATUS='O' and B_CANCEL=0 through
 * Get_MultipleRecord, then pick the first row whose start and end times contain a clock time. Only
 * getCurrentShiftCode writes the shared static txn_date. Every failure is logged through
 * ClsMaintainLog.WriteErrorLogAPI with the method name and the SQL or inputs, then rethrown
 * unchanged.
 */
using System;
using System.Configuration;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace DAL
{
    public class DBCommon
    {
        /// <summary>
        /// Read once when the type is first used. If the setting is missing, the indexer returns
        /// null and ToString throws inside the static initializer, so the first touch of DBCommon
        /// fails with a TypeInitializationException. Only FillDataTable reads this field; the other
        /// methods read the setting again on every call.
        /// </summary>
        public static string connectionString = ConfigurationManager.AppSettings["Connection_String"].ToString();
        /// <summary>
        /// Shared by every caller and thread. It is written only by getCurrentShiftCode, in
        /// dd-MMM-yyyy form, so it holds the date chosen by the most recent call and keeps that
        /// value when no shift matches.
        /// </summary>
        public static String txn_date;
        public DBCommon()
        {
            // Reassigns the same setting. All members are static, so nothing needs an instance.
            connectionString = ConfigurationManager.AppSettings["Connection_String"].ToString();
        }

        /// <summary>
        /// The credentials are checked by the database function F_CHK_USER_PASS, called through a
        /// SELECT on DUAL. Its single value is returned as text. A null from ExecuteScalar, meaning
        /// no row, gives null. A database NULL arrives as DBNull, whose ToString is an empty
        /// string.
        /// </summary>
        public static string CheckUserLogin(string p_username, string p_password)
        {
            string strSQL = "";
            try
            {
                using (OracleConnection conn = new OracleConnection(ConfigurationManager.AppSettings["Connection_String"].ToString()))
                {
                    conn.Open();

                    strSQL = "SELECT F_CHK_USER_PASS(:p_username, :p_password) FROM DUAL";

                    using (OracleCommand cmd = new OracleCommand(strSQL, conn))
                    {
                        // ODP.NET binds by position unless BindByName is set. Setting it makes
                        // :p_username and :p_password match by name.
                        cmd.BindByName = true;
                        // A null argument is sent as DBNull, so the function receives SQL NULL
                        // rather than an unset parameter.
                        cmd.Parameters.Add("p_username", OracleDbType.Varchar2).Value = (object)p_username ?? DBNull.Value;
                        cmd.Parameters.Add("p_password", OracleDbType.Varchar2).Value = (object)p_password ?? DBNull.Value;

                        object result = cmd.ExecuteScalar();

                        return result != null ? result.ToString() : null;
                    }
                }
            }
            catch (Exception Exc)
            {
                // strSQL holds the placeholders, not the bound values, so the logged text does not
                // include the user name or password.
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), strSQL
                    , "EXCEPTION:" + Exc.ToString());

                throw;
            }

        }

        /// <summary>
        /// Returns SHIFT_CODE of the first matching row for the time of day in timeOfShift; the
        /// date part is ignored. Returns an empty string when no row matches or the table is empty.
        /// Rows are checked in the order the query returns them.
        /// </summary>
        public static string DbGetCurrentShiftCode(DateTime timeOfShift)
        {

            string newShiftCode = string.Empty;
            try
            {
                DataSet ds1 = new DataSet();
                // The reads below index ItemArray by position in this list (0 code, 2 start, 3
                // end). Reordering the fields changes which values are compared.
                string fields = "SHIFT_CODE,SHIFT_DESC,SHIFT_START_TIME,SHIFT_END_TIME, DATA_REPLICATE";
                ds1 = Get_MultipleRecord(fields, "MD_SHIFT", "WHERE SHIFT_STATUS='O' and B_CANCEL=0");

                // Get_MultipleRecord fills one table named after MD_SHIFT, so Tables[0] is that
                // result.
                int shiftCount = ds1.Tables[0].Rows.Count;

                for (int counter = 0; counter < shiftCount; counter++)
                {
                    string shiftcode = ds1.Tables[0].Rows[counter].ItemArray[0].ToString();
                    string shiftdesc = ds1.Tables[0].Rows[counter].ItemArray[1].ToString();
                    string shiftstarttime = ds1.Tables[0].Rows[counter].ItemArray[2].ToString();
                    string shiftendtime = ds1.Tables[0].Rows[counter].ItemArray[3].ToString();
                    string datareplicate = ds1.Tables[0].Rows[counter].ItemArray[4].ToString();

                    // FIRST CONDITION OF SHIFT
                    if (Convert.ToDateTime(shiftstarttime).TimeOfDay <= Convert.ToDateTime(shiftendtime).TimeOfDay)
                    {
                        bool bln_cond = false;
                        // Convert.ToDateTime parses the stored text with the current culture, and
                        // only TimeOfDay is compared.
                        if (Convert.ToDateTime(shiftstarttime).TimeOfDay <= timeOfShift.TimeOfDay && timeOfShift.TimeOfDay <= Convert.ToDateTime(shiftendtime).TimeOfDay)
                            bln_cond = true;
                        else
                            bln_cond = false;

                        if (!bln_cond)
                        {
                            continue;
                        }
                        else
                        {
                            newShiftCode = shiftcode;
                            break;
                        }
                    }
                    else if (Convert.ToDateTime(shiftstarttime).TimeOfDay >= Convert.ToDateTime(shiftendtime).TimeOfDay)
                    {
                        bool bln_cond1 = false;
                        // Because end is before start, "time <= start and time <= end" reduces to
                        // time <= end, the part after midnight. Example: start 22:00, end 06:00,
                        // time 03:00 matches here.
                        if (Convert.ToDateTime(shiftstarttime).TimeOfDay >= timeOfShift.TimeOfDay && timeOfShift.TimeOfDay <= Convert.ToDateTime(shiftendtime).TimeOfDay)
                        {
                            bln_cond1 = true;
                            if (bln_cond1)
                            {
                                newShiftCode = shiftcode;
                                break;
                            }
                        }
                        else if (Convert.ToDateTime(shiftstarttime).TimeOfDay <= timeOfShift.TimeOfDay && timeOfShift.TimeOfDay >= Convert.ToDateTime(shiftendtime).TimeOfDay)
                        {
                            bln_cond1 = true;
                            if (bln_cond1)
                            {
                                newShiftCode = shiftcode;
                                break;
                            }
                        }
                        else
                        {
                            bln_cond1 = false;
                        }

                    }

                }
                // Still string.Empty if no row matched.
                return newShiftCode;
            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION " + timeOfShift.ToString()
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs sQuery verbatim as command text with the static connectionString. A query with no
        /// rows gives a table that has columns but no rows. Building a valid statement is left to
        /// the caller.
        /// </summary>
        public static DataTable FillDataTable(string sQuery)
        {
            try
            {
                DataTable dt = new DataTable();
                using (OracleConnection oracon = new OracleConnection(connectionString))
                {
                    oracon.Open();
                    using (OracleCommand cmd = new OracleCommand(sQuery, oracon))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (OracleDataAdapter sda = new OracleDataAdapter(cmd))
                        {                            
                            sda.Fill(dt);
                        }
                    }
                }
                return dt;
            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), sQuery
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// Builds a number from PlazaCode, then the local time as yyyyMMddHHmm, then a two-digit
        /// lane. Example: PlazaCode "12" and lane "3" give "12" plus twelve time digits plus "03",
        /// 16 digits in all. Int64 holds 19 digits, so plaza codes of up to four digits always fit.
        /// Some five-digit codes overflow and throw OverflowException; non-digit input throws
        /// FormatException. Calls in the same minute for the same plaza and lane return the same
        /// value.
        /// </summary>
        public static Int64 GenerateShiftCode(string PlazaCode, string LaneNumber)
        {

            try
            {
                DateTime tdtDateValue = DateTime.Now;
                string year = tdtDateValue.Year.ToString();
                string month = tdtDateValue.Month.ToString();
                // Month, day, hour and minute are each left-padded to two digits so every call
                // gives exactly twelve time digits and the positions stay fixed.
                if (month.Length < 2)
                    month = "0" + month;
                string day = tdtDateValue.Day.ToString();
                if (day.Length < 2)
                    day = "0" + day;
                string hour = tdtDateValue.Hour.ToString();
                if (hour.Length < 2)
                    hour = "0" + hour;
                string minute = tdtDateValue.Minute.ToString();
                if (minute.Length < 2)
                    minute = "0" + minute;
                string yyyymmddhhmi = year + month + day + hour + minute;
                string laneNo = LaneNumber.ToString();
                // Only one-digit lanes are padded. A lane of three or more digits lengthens the
                // number and is neither cut nor checked.
                if (laneNo.Length < 2)
                    laneNo = "0" + laneNo;
                return Convert.ToInt64(PlazaCode.ToString() + yyyymmddhhmi + laneNo);
            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(),
                    "PLAZA CODE" + PlazaCode + "LANE NO" + LaneNumber 
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }
        }

        /// <summary>
        /// Builds "SELECT FieldName FROM TableName WhereClause" by string joining. WhereClause must
        /// carry its own WHERE keyword, as the callers' "WHERE ..." shows, and an empty clause
        /// selects every row. The connection is never opened here: DataAdapter.Fill opens a closed
        /// connection itself and closes it again when done.
        /// </summary>
        public static DataSet Get_MultipleRecord(string FieldName, string TableName, string WhereClause)
        {
            String ls_sql = "";





            string connection = ConfigurationManager.AppSettings["Connection_String"].ToString();

            DataSet dst = new DataSet();
            OracleConnection cnn = new OracleConnection(connection);
            OracleCommand cmd = null;
            OracleDataAdapter da = null;


            try
            {
                ls_sql = "SELECT " + FieldName + " FROM " + TableName + " " + WhereClause;

                cmd = new OracleCommand(ls_sql, cnn);
                da = new OracleDataAdapter(cmd);
                // The result table is named after TableName, and it is the only table in the
                // returned set.
                da.Fill(dst, TableName);
                cmd.Dispose();
                da.Dispose();

                return dst;
            }
            catch (Exception Exc)
            {
                cnn.Dispose();
                cmd.Dispose();
                da.Dispose();

                // The logged text is the full statement, with the field list, table and where
                // clause joined in.
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), ls_sql
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }


        }


        /// <summary>
        /// Same selection as DbGetCurrentShiftCode, but against DateTime.Now. Returns [SHIFT_CODE,
        /// SHIFT_DESC] of the first matching row and, as a side effect, sets txn_date for that
        /// shift.
        /// </summary>
        public static String[] getCurrentShiftCode()
        {


            // Both elements stay null when no row covers the current time, and txn_date is then
            // left unchanged.
            String[] str_shift = new String[2];
            try
            {
                DataSet ds1 = new DataSet();
                String fields = "SHIFT_CODE,SHIFT_DESC,SHIFT_START_TIME,SHIFT_END_TIME, DATA_REPLICATE";

                ds1 = Get_MultipleRecord(fields, "MD_SHIFT", "WHERE SHIFT_STATUS='O' and B_CANCEL=0");

                Int32 int_shift_count = ds1.Tables[0].Rows.Count;

                for (int i = 0; i < int_shift_count; i++)
                {
                    String str_code = ds1.Tables[0].Rows[i].ItemArray[0].ToString();
                    String str_shift_desc = ds1.Tables[0].Rows[i].ItemArray[1].ToString();
                    String str_shift_start_tm = ds1.Tables[0].Rows[i].ItemArray[2].ToString();
                    String str_shift_end_tm = ds1.Tables[0].Rows[i].ItemArray[3].ToString();
                    String str_replicate = ds1.Tables[0].Rows[i].ItemArray[4].ToString();

                    // FIRST CONDITION OF SHIFT
                    if (Convert.ToDateTime(str_shift_start_tm).TimeOfDay <= Convert.ToDateTime(str_shift_end_tm).TimeOfDay)
                    {
                        bool bln_cond = false;
                        if (Convert.ToDateTime(str_shift_start_tm).TimeOfDay <= DateTime.Now.TimeOfDay && DateTime.Now.TimeOfDay <= Convert.ToDateTime(str_shift_end_tm).TimeOfDay)
                            bln_cond = true;
                        else
                            bln_cond = false;

                        if (bln_cond == false)
                        {
                            continue;
                        }

                        str_shift[0] = str_code;
                        str_shift[1] = str_shift_desc;

                        // Same-day shift with code "3": DATA_REPLICATE "1" dates the transaction
                        // one day back, "2" one day ahead, and any other value uses today. Every
                        // other code always uses today.
                        if (str_code == "3")
                        {
                            if (str_replicate == "1")
                            {
                                // The dd-MMM-yyyy month abbreviation comes from the current
                                // culture.
                                txn_date = Convert.ToString(DateTime.Now.AddDays(-1).ToString("dd-MMM-yyyy"));
                                break;
                            }
                            else if (str_replicate == "2")
                            {
                                txn_date = Convert.ToString(DateTime.Now.AddDays(1).ToString("dd-MMM-yyyy"));
                                break;
                            }
                            else
                            {
                                txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                                break;
                            }
                        }
                        else
                        {
                            txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                            break;
                        }
                    }
                    // 2ND CONDITION OF SHIFT
                    else if (Convert.ToDateTime(str_shift_start_tm).TimeOfDay >= Convert.ToDateTime(str_shift_end_tm).TimeOfDay)
                    {
                        bool bln_cond1 = false;
                        // Overnight shift (start after end). As in DbGetCurrentShiftCode, this
                        // test reduces to now <= end, the part after midnight. The shift code is
                        // not checked in this branch, so every code uses DATA_REPLICATE here.
                        if (Convert.ToDateTime(str_shift_start_tm).TimeOfDay >= DateTime.Now.TimeOfDay && DateTime.Now.TimeOfDay <= Convert.ToDateTime(str_shift_end_tm).TimeOfDay)
                            bln_cond1 = true;
                        else
                            bln_cond1 = false;

                        if (bln_cond1 == false)
                        {
                            // Reached only when the morning test failed. It reduces to now >=
                            // start, the part before midnight.
                            if (Convert.ToDateTime(str_shift_start_tm).TimeOfDay <= DateTime.Now.TimeOfDay && DateTime.Now.TimeOfDay >= Convert.ToDateTime(str_shift_end_tm).TimeOfDay)
                                bln_cond1 = true;
                            else
                                bln_cond1 = false;

                            if (bln_cond1 == false)
                            {
                                continue;
                            }

                            str_shift[0] = str_code;
                            str_shift[1] = str_shift_desc;

                            // Evening part: "1" gives today and "2" gives tomorrow. Example with
                            // 22:00–06:00 and "1": at 23:30 on day D, txn_date is D.
                            if (str_replicate == "1")
                            {
                                txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                                break;
                            }
                            else if (str_replicate == "2")
                            {
                               txn_date = Convert.ToString(DateTime.Now.AddDays(1).ToString("dd-MMM-yyyy"));
                               break;
                            }
                            else
                            {
                                txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                                break;
                            }

                        }

                        // Morning part: "1" gives yesterday and "2" gives today. Continuing the
                        // example, at 02:00 on D+1 with "1", txn_date is D, so both halves of one
                        // shift get the same date. With "2", both halves get D+1.
                        str_shift[0] = str_code;
                        str_shift[1] = str_shift_desc;

                        if (str_replicate == "1")
                        {
                            txn_date = Convert.ToString(DateTime.Now.AddDays(-1).ToString("dd-MMM-yyyy"));
                            break;
                        }
                        else if (str_replicate == "2")
                        {
                            txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                            break;
                        }
                        else
                        {
                            txn_date = Convert.ToString(DateTime.Now.ToString("dd-MMM-yyyy"));
                            break;
                        }

                    }

                }
                return str_shift;
            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "IN EXCEPTION"
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }

        }
        /// <summary>
        /// Returns the first column as text, or null when there are no rows or the value is a
        /// database NULL. The connection is opened before the try block, so a failure to open
        /// propagates without being logged. The finally block closes the connection on every other
        /// path.
        /// </summary>
        public static String GetSingleRecord(String FieldName, String TableName, String WhereClause)
        {
            String p_field = "";
            String strSQL = "";
            OracleConnection myConnection = new OracleConnection(ConfigurationManager.AppSettings["Connection_String"].ToString());
            if (myConnection.State == ConnectionState.Closed)
            {
                myConnection.Open();
            }
            strSQL = "SELECT " + FieldName + " FROM " + TableName + " " + WhereClause;
            OracleCommand myCommand = new OracleCommand(strSQL, myConnection);
            try
            {
                OracleDataReader dr = myCommand.ExecuteReader();
                // No rows gives null.
                if (dr.HasRows == false)
                    p_field = null;
                else
                {
                    // Each row overwrites p_field, so with several rows the result is the value
                    // from the last row read.
                    while (dr.Read())
                    {
                        if (dr.IsDBNull(0) == false)
                            p_field = Convert.ToString(dr.GetValue(0));
                        else
                            p_field = null;
                    }
                }
                if (!dr.IsClosed)
                {
                    dr.Close();
                }
                myCommand.Dispose();
                return p_field;

            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), strSQL
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }
            finally
            {
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Calls the stored function f_txndetail_insert_MobileApi and returns its return value as
        /// text. Several inputs are fixed: sub-class, incident, cancel flag and penalties are 0,
        /// payment code is "0", remark is "Mobile App Txn" and price mode is "P". vehClassCode
        /// fills p_veh_class_code, p_veh_avc_class and P_TAG_VEHCLASS, while the TAG_VEHCLASS
        /// argument goes to P_CCH_VEH_CLASS. TAGID fills both p_TAG_ID and P_EPC_ID. The finally
        /// block closes the connection.
        /// </summary>
        public static String ProcessInsertTxnDetail(Int32 plazaCode, Int32 laneNo, Int64 p_currentshift
            , Int32 TARIFF_CD, Int32 vehClassCode, Int32 g_trntype, Int32 sb_txn_tp, double TARIFF_AMT
            , String g_strRegnNo, double EXEMPT_AMT, Int32 current_txn_status, String userID, Int32 subTxnsts
            , String receipt_no, Int32 MdShiftCode, Int32 HHT_TAG, String TAGID, String TAG_GS1_ID
            , String CCH_VehSerialNumber, Int32 projectCode, Int32 TAG_CCHID, String CCHVendor_ID, String CHECK_SUM
            , Int32 TAG_VEHCLASS, String FUTURE_USE, String CCH_TXN_NO
            , String TAG_SIGNATURE, String USER_MEMORY, String NUMBER_OF_AXLES, String INTER_AXLE_DISTANCE, String VEH_HEIGHT
            , String DOUBLE_WHEEL, String VEH_LENGTH, String ISSUER_ID, Int32 source, Int32 destination
            , string TimeStamp)
        {
            OracleConnection myConnection = new OracleConnection(ConfigurationManager.AppSettings["Connection_String"].ToString());
            OracleCommand myCommand = new OracleCommand();
            String strParameter = string.Empty;
            try
            {
                if (myConnection.State == ConnectionState.Closed)
                {
                    myConnection.Open();
                }
                myCommand.Connection = myConnection;
                // Four seconds. A call that runs longer fails with a timeout and goes to the
                // catch.
                myCommand.CommandTimeout = 4;
                myCommand.CommandText = "f_txndetail_insert_MobileApi";
                // Parameters are matched to the function's arguments by name, so the order of the
                // Add calls below does not matter.
                myCommand.BindByName = true;
                myCommand.CommandType = CommandType.StoredProcedure;

                // Receives the function's result, which is read back after execution.
                myCommand.Parameters.Add("p_out", OracleDbType.Int64).Direction = ParameterDirection.ReturnValue;
                myCommand.Parameters.Add("p_plaza_code", OracleDbType.Int64).Value = plazaCode;
                myCommand.Parameters.Add("p_lane_no", OracleDbType.Int64).Value = laneNo;
                myCommand.Parameters.Add("p_shift_code", OracleDbType.Int64).Value = p_currentshift;
                myCommand.Parameters.Add("p_tariff_code", OracleDbType.Int64).Value = TARIFF_CD;
                myCommand.Parameters.Add("p_veh_class_code", OracleDbType.Int64).Value = vehClassCode;
                myCommand.Parameters.Add("p_subveh_class_code", OracleDbType.Int64).Value = 0;
                myCommand.Parameters.Add("p_txn_type_code", OracleDbType.Int64).Value = g_trntype;
                myCommand.Parameters.Add("p_subtxn_code", OracleDbType.Int64).Value = sb_txn_tp;
                myCommand.Parameters.Add("p_incident_id", OracleDbType.Int64).Value = 0;
                // Convert.ToInt32 rounds to the nearest even number at halves, so 12.5 becomes 12
                // and 13.5 becomes 14. EXEMPT_AMT is rounded the same way to Int64.
                myCommand.Parameters.Add("p_tariff_amt", OracleDbType.Int64).Value = Convert.ToInt32(TARIFF_AMT);
                myCommand.Parameters.Add("p_veh_reg_no", OracleDbType.Varchar2).Value = g_strRegnNo;
                myCommand.Parameters.Add("p_veh_avc_class", OracleDbType.Int64).Value = vehClassCode;
                myCommand.Parameters.Add("p_trn_remark", OracleDbType.Varchar2).Value = "Mobile App Txn";
                myCommand.Parameters.Add("p_exempt_fare", OracleDbType.Int64).Value = Convert.ToInt64(EXEMPT_AMT);
                myCommand.Parameters.Add("p_txn_status", OracleDbType.Int64).Value = current_txn_status;
                myCommand.Parameters.Add("p_b_cancel", OracleDbType.Int64).Value = 0;
                myCommand.Parameters.Add("p_uid_eby", OracleDbType.Varchar2).Value = userID;
                myCommand.Parameters.Add("p_uid_cby", OracleDbType.Varchar2).Value = userID;
                myCommand.Parameters.Add("p_subtxn_status", OracleDbType.Int64).Value = subTxnsts;
                myCommand.Parameters.Add("p_uid_resp", OracleDbType.Varchar2).Value = userID;
                // receipt_no must not be null here, or ToString throws before the call runs.
                myCommand.Parameters.Add("p_receipt_no", OracleDbType.Varchar2).Value = receipt_no.ToString();
                myCommand.Parameters.Add("p_md_shift_code", OracleDbType.Int64).Value = MdShiftCode;
                myCommand.Parameters.Add("p_payment_code", OracleDbType.Varchar2).Value = "0";
                myCommand.Parameters.Add("p_hht_tag", OracleDbType.Int64).Value = HHT_TAG;
                myCommand.Parameters.Add("p_penalty", OracleDbType.Int64).Value = 0;
                myCommand.Parameters.Add("p_penalty_id", OracleDbType.Int64).Value = 0;
                // A blank or whitespace TimeStamp sends "0". Otherwise the text is parsed as a
                // long and written back, so "0012" is sent as "12", and non-numeric text throws
                // FormatException before the function runs.
                myCommand.Parameters.Add("p_txn_timestamp", OracleDbType.Varchar2).Value = string.IsNullOrWhiteSpace(TimeStamp) ? "0" : long.Parse(TimeStamp).ToString();
                myCommand.Parameters.Add("p_TAG_ID", OracleDbType.Varchar2).Value = TAGID;
                myCommand.Parameters.Add("P_TAG_VEHCLASS", OracleDbType.Int64).Value = vehClassCode;
                myCommand.Parameters.Add("P_TAG_GS1_ID", OracleDbType.Varchar2).Value = TAG_GS1_ID;
                myCommand.Parameters.Add("P_VEH_SERIALNO", OracleDbType.Varchar2).Value = CCH_VehSerialNumber;
                myCommand.Parameters.Add("P_EPC_ID", OracleDbType.Varchar2).Value = TAGID;
                myCommand.Parameters.Add("P_PROJECT_CODE", OracleDbType.Varchar2).Value = projectCode.ToString();
                myCommand.Parameters.Add("P_CCH_ID", OracleDbType.Varchar2).Value = TAG_CCHID.ToString();
                myCommand.Parameters.Add("P_VENDOR_ID", OracleDbType.Varchar2).Value = CCHVendor_ID;
                myCommand.Parameters.Add("P_CHECK_SUM", OracleDbType.Varchar2).Value = CHECK_SUM;
                myCommand.Parameters.Add("P_CCH_VEH_CLASS", OracleDbType.Varchar2).Value = TAG_VEHCLASS;
                myCommand.Parameters.Add("P_FUTURE_USE", OracleDbType.Varchar2).Value = FUTURE_USE;
                myCommand.Parameters.Add("p_CCH_TXN_NO", OracleDbType.Varchar2).Value = CCH_TXN_NO;
                myCommand.Parameters.Add("p_TAG_SIGNATURE", OracleDbType.Varchar2).Value = TAG_SIGNATURE;
                myCommand.Parameters.Add("p_USER_MEMORY", OracleDbType.Varchar2).Value = USER_MEMORY;
                myCommand.Parameters.Add("p_NUMBER_OF_AXLES", OracleDbType.Varchar2).Value = NUMBER_OF_AXLES;
                myCommand.Parameters.Add("p_INTER_AXLE_DISTANCE", OracleDbType.Varchar2).Value = INTER_AXLE_DISTANCE;
                myCommand.Parameters.Add("p_VEH_HEIGHT", OracleDbType.Varchar2).Value = VEH_HEIGHT;
                myCommand.Parameters.Add("p_DOUBLE_WHEEL", OracleDbType.Varchar2).Value = DOUBLE_WHEEL;
                myCommand.Parameters.Add("p_VEH_LENGTH", OracleDbType.Varchar2).Value = VEH_LENGTH;
                myCommand.Parameters.Add("p_ISSUER_ID", OracleDbType.Varchar2).Value = ISSUER_ID;
                myCommand.Parameters.Add("p_PRICE_MODE", OracleDbType.Varchar2).Value = "P";
                myCommand.Parameters.Add("P_SOURCE", OracleDbType.Int64).Value = source;
                myCommand.Parameters.Add("P_DESTINATION", OracleDbType.Int64).Value = destination;
                myCommand.ExecuteNonQuery();
                // The returned status is the text form of p_out, as set by the function.
                String strStatus = myCommand.Parameters["p_out"].Value.ToString();

                foreach (OracleParameter pm in myCommand.Parameters)
                {
                    strParameter += string.Format("{0}={1}, ", pm.ParameterName, pm.Value);
                }

                return strStatus;
            }
            catch (Exception Ex)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), "Function : f_txndetail_insert_MobileApi - " + strParameter
                    , "EXCEPTION:"
                    );
                throw;
            }
            finally
            {
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }

        }


        /// <summary>
        /// Runs one complete SQL statement as given and returns ExecuteNonQuery's count of affected
        /// rows, which is -1 for statements that affect no rows, such as DDL. The connection is
        /// opened lazily and closed in finally.
        /// </summary>
        public static Int32 sava_data(String str)
        {

            OracleConnection myConnection = new OracleConnection(ConfigurationManager.AppSettings["Connection_String"].ToString());

            try
            {
                DbCommand myCommand = new OracleCommand(str, myConnection);

                if (myConnection.State == ConnectionState.Closed)
                {
                    myConnection.Open();
                }

                myCommand.CommandText = str;
                return myCommand.ExecuteNonQuery();
            }
            catch (Exception Exc)
            {
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(), str
                    , "EXCEPTION:" + Exc.ToString());
                throw;
            }
            finally
            {
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Calls F_SHIFT_DETAIL_MOBILE_APP and returns its numeric result as a double. BindByName
        /// is not set, so ODP.NET binds by position. The order of the Add calls, with the return
        /// value first, must therefore follow the function's argument list. txn_date is sent as the
        /// current DateTime, not the static txn_date field.
        /// </summary>
        public static double shift_detail(String log_in_user, Int32 case_no, double p_currentshift, Int32 laneNo, Int32 shiftCode)
        {



            OracleConnection myConnection = new OracleConnection(ConfigurationManager.AppSettings["Connection_String"].ToString());
            OracleCommand myCommand = new OracleCommand();

            try
            {
                myConnection.Open();
                myCommand.Connection = myConnection;
                myCommand.CommandText = "F_SHIFT_DETAIL_MOBILE_APP";
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("transaction_status", OracleDbType.Int32).Direction = ParameterDirection.ReturnValue;
                myCommand.Parameters.Add("lanename", OracleDbType.Int32).Value = laneNo;
                myCommand.Parameters.Add("log_in_user", OracleDbType.Varchar2).Value = log_in_user;
                myCommand.Parameters.Add("case_no", OracleDbType.Int32).Value = case_no;
                myCommand.Parameters.Add("p_currentshift", OracleDbType.Int64).Value = p_currentshift;
                myCommand.Parameters.Add("txn_date", OracleDbType.Date).Value = DateTime.Now;
                // shiftCode is an Int32 but is bound as Varchar2.
                myCommand.Parameters.Add("mdshiftCode", OracleDbType.Varchar2).Value = shiftCode;
                myCommand.ExecuteNonQuery();

                double value = ((Oracle.ManagedDataAccess.Types.OracleDecimal)myCommand.Parameters["transaction_status"].Value).ToDouble();

                return value;
            }
            catch (Exception Exc)
            {
                // Disposing the connection here leaves it closed, so the finally check below then
                // does nothing on the failure path.
                myCommand.Dispose();
                myConnection.Dispose();
                ClsMaintainLog.WriteErrorLogAPI(MethodBase.GetCurrentMethod().Name.ToString(),
                    "Function: F_SHIFT_DETAIL - " + log_in_user + "," + case_no.ToString() + "," + p_currentshift.ToString() + "," + laneNo.ToString() + "," + shiftCode.ToString()
                    , "EXCEPTION:" + Exc.ToString());
                throw;

            }
            finally
            {
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }
    }
}
