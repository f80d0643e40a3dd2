-- The plaza's database, in PostgreSQL's dialect: the tables and columns that DBCommon's and the
-- controller's SQL name, Oracle's DUAL, TAB and one-argument to_number, and the three stored
-- functions that DBCommon calls.

CREATE TABLE MD_PLAZA (PLAZA_CODE integer, PLAZA_NAME varchar(100), CURRENT_PLAZA integer, B_CANCEL integer);

CREATE TABLE PT_LANES_VIRTUAL (LANE_NO integer, LANE_DESC varchar(100), LANE_TYPE varchar(20), IS_LANE_PHYSICAL integer,
    ACTIVE_LANE integer, LANE_IP varchar(40), FROM_PLAZA integer, TO_PLAZA integer, PLAZA_CODE integer, B_CANCEL integer);

CREATE TABLE MD_CCH_LANES_VIRTUAL (LANE_NO integer, ETC_LANE_CODE varchar(20), PLAZA_ETC_CODE varchar(20));

CREATE TABLE PT_PAY_TARIFF (TARIFF_CODE integer, TARIFF_VER integer, TARIFF_ACT_DT timestamp, TARIFF_FARE numeric,
    TXN_TYPE_CODE integer, SUBTXN_CODE integer, VEH_CLASS_CODE integer, FROM_PLAZA integer, TO_PLAZA integer,
    PLAZA_CODE integer, B_CANCEL integer);

CREATE TABLE PT_SUBTXN_TYPE (TXN_TYPE_CODE integer, SUBTXN_CODE integer, SUBTXN_DESC varchar(100), P15 integer, PLAZA_CODE integer);

CREATE TABLE PT_VEH_CLASS (VEH_CLASS_CODE integer, VEH_CLASS_DESC varchar(100), VEH_CLASS_ORDER integer, B_CANCEL integer);

CREATE TABLE PT_CCH_VEHCLASS (CCH_VEHCLASS_CODE integer, VEH_CLASS_CODE integer, NUMBER_OF_AXLES varchar(10),
    INTER_AXLE_DISTANCE varchar(10), VEH_HEIGHT varchar(10), DOUBLE_WHEEL varchar(10), VEHICLE_LENGTH varchar(10));

CREATE TABLE MD_SHIFT (SHIFT_CODE integer, SHIFT_DESC varchar(50), SHIFT_START_TIME time, SHIFT_END_TIME time,
    DATA_REPLICATE integer, SHIFT_STATUS char(1), B_CANCEL integer);

CREATE TABLE MD_SHIFT_DETAIL (PLAZA_CODE integer, SHIFT_CODE integer, LANE_NO integer, ACTUAL_START_TIME timestamp,
    TC_ID varchar(50), TOT_TXN_NO integer, B_CANCEL integer, DATA_REPLICATE integer, UID_EBY varchar(50),
    UID_CBY varchar(50), TIME_STAMP timestamp, TXN_DATE date, END_OF_SHIFT integer, CTP_REPLICATE integer);

CREATE TABLE TXN_SHIFT_DETAIL (SHIFT_CODE bigint, LANE_NO integer, USER_ID varchar(50), LOG_IN_TIME timestamp,
    LOG_OUT_TIME timestamp, SESSION_STATUS char(1), TXN_NO_1 bigint, TXN_NO_2 bigint, TOT_TXN_NO integer);

CREATE TABLE MD_ETMS_USERS (USER_ID varchar(50), USER_NAME varchar(100), USER_PASS varchar(200), ROLE_ID integer,
    PLAZA_CODE integer, B_CANCEL integer, USER_STAT integer, USER_ACTIVE_DT timestamp, USER_EXP_DT timestamp);

CREATE TABLE MD_PROJECT (PROJECT_CODE integer, CURRENT_PROJECT integer);

CREATE TABLE MD_CCH_BLACKLISTEDTAGW1 (TAG_ID varchar(40), STATUS char(1));

CREATE TABLE MAC_BINDING (MAC_ID varchar(20), LANE_NO integer, DEVICE_NAME varchar(50));

CREATE TABLE RFHHT_CASH_RECEIPT (RECEIPT_HEADER varchar(200), RECEIPT_FOOTER varchar(200));

CREATE TABLE MD_PLAZA_JOURNEYS (JOURNEY_CODE integer, JOURNEY_DESC varchar(50));

CREATE SEQUENCE TXN_DETAIL_SEQ;

CREATE TABLE TXN_DETAIL (TXN_NO bigint, TIME_STAMP timestamp, PLAZA_CODE bigint, LANE_NO bigint, SHIFT_CODE bigint,
    TARIFF_CODE bigint, VEH_CLASS_CODE bigint, SUBVEH_CLASS_CODE bigint, TXN_TYPE_CODE bigint, SUBTXN_CODE bigint,
    INCIDENT_ID bigint, TARIFF_AMT bigint, VEH_REG_NO varchar(100), VEH_AVC_CLASS bigint, TRN_REMARK varchar(100),
    EXEMPT_FARE bigint, TXN_STATUS bigint, B_CANCEL bigint, UID_EBY varchar(50), UID_CBY varchar(50),
    SUBTXN_STATUS bigint, UID_RESP varchar(50), RECEIPT_NO varchar(50), MD_SHIFT_CODE bigint, PAYMENT_CODE varchar(10),
    HHT_TAG bigint, PENALTY bigint, PENALTY_ID bigint, TXN_TIMESTAMP varchar(30), TAG_ID varchar(40));

CREATE TABLE TXN_DETAIL_CCH (TXN_NO bigint, TAG_ID varchar(40), TIME_STAMP timestamp, TAG_VEHCLASS bigint,
    TAG_GS1_ID varchar(20), VEH_SERIALNO varchar(20), EPC_ID varchar(40), PROJECT_CODE varchar(10), CCH_ID varchar(10),
    VENDOR_ID varchar(10), CHECK_SUM varchar(10), CCH_VEH_CLASS varchar(10), FUTURE_USE varchar(10),
    CCH_TXN_NO varchar(40), TAG_SIGNATURE varchar(100), USER_MEMORY varchar(100), NUMBER_OF_AXLES varchar(10),
    INTER_AXLE_DISTANCE varchar(10), VEH_HEIGHT varchar(10), DOUBLE_WHEEL varchar(10), VEH_LENGTH varchar(10),
    ISSUER_ID varchar(20), PRICE_MODE varchar(5), SOURCE bigint, DESTINATION bigint);

-- Oracle's one-row DUAL, its TAB of this schema's own tables (TNAME in upper case), and to_number with one argument.
CREATE VIEW DUAL AS SELECT 'X'::varchar AS DUMMY;

CREATE VIEW TAB AS SELECT upper(table_name) AS TNAME FROM information_schema.tables WHERE table_schema = current_schema();

CREATE FUNCTION to_number(text) RETURNS numeric AS $$ SELECT $1::numeric $$ LANGUAGE sql IMMUTABLE;

-- Checks a log-in: the user id when the user exists with that (already encrypted) password and
-- may log in, that is with role 105, a USER_STAT other than 0, 1, 2, 3 and 6 (the seed's users
-- have 4), USER_ACTIVE_DT reached and USER_EXP_DT not passed. Otherwise the code that
-- CheckUserLogin spells out.
CREATE FUNCTION F_CHK_USER_PASS(p_username varchar, p_password varchar) RETURNS varchar AS $$
DECLARE
    u MD_ETMS_USERS%ROWTYPE;
BEGIN
    SELECT * INTO STRICT u FROM MD_ETMS_USERS WHERE USER_ID = p_username AND USER_PASS = p_password;
    IF u.USER_STAT IN (0, 1) THEN RETURN '1';
    ELSIF u.USER_STAT = 2 THEN RETURN '2';
    ELSIF u.USER_STAT = 3 THEN RETURN '3';
    ELSIF u.USER_STAT = 6 THEN RETURN '4';
    ELSIF u.ROLE_ID <> 105 THEN RETURN '5';
    ELSIF u.USER_ACTIVE_DT > LOCALTIMESTAMP THEN RETURN '6';
    ELSIF u.USER_EXP_DT < LOCALTIMESTAMP THEN RETURN '7';
    END IF;
    RETURN u.USER_ID;
EXCEPTION
    WHEN NO_DATA_FOUND THEN RETURN '8';
    WHEN TOO_MANY_ROWS THEN RETURN '9';
END $$ LANGUAGE plpgsql;

-- Writes one transaction: a TXN_DETAIL row and, for a tag (p_TAG_ID other than '0'), its
-- TXN_DETAIL_CCH row. TIME_STAMP is now to the second, as Oracle's sysdate. Returns the TXN_NO.
CREATE FUNCTION f_txndetail_insert_MobileApi(p_plaza_code bigint, p_lane_no bigint, p_shift_code bigint,
    p_tariff_code bigint, p_veh_class_code bigint, p_subveh_class_code bigint, p_txn_type_code bigint,
    p_subtxn_code bigint, p_incident_id bigint, p_tariff_amt bigint, p_veh_reg_no varchar, p_veh_avc_class bigint,
    p_trn_remark varchar, p_exempt_fare bigint, p_txn_status bigint, p_b_cancel bigint, p_uid_eby varchar,
    p_uid_cby varchar, p_subtxn_status bigint, p_uid_resp varchar, p_receipt_no varchar, p_md_shift_code bigint,
    p_payment_code varchar, p_hht_tag bigint, p_penalty bigint, p_penalty_id bigint, p_txn_timestamp varchar,
    p_TAG_ID varchar, P_TAG_VEHCLASS bigint, P_TAG_GS1_ID varchar, P_VEH_SERIALNO varchar, P_EPC_ID varchar,
    P_PROJECT_CODE varchar, P_CCH_ID varchar, P_VENDOR_ID varchar, P_CHECK_SUM varchar, P_CCH_VEH_CLASS varchar,
    P_FUTURE_USE varchar, p_CCH_TXN_NO varchar, p_TAG_SIGNATURE varchar, p_USER_MEMORY varchar,
    p_NUMBER_OF_AXLES varchar, p_INTER_AXLE_DISTANCE varchar, p_VEH_HEIGHT varchar, p_DOUBLE_WHEEL varchar,
    p_VEH_LENGTH varchar, p_ISSUER_ID varchar, p_PRICE_MODE varchar, P_SOURCE bigint, P_DESTINATION bigint)
RETURNS bigint AS $$
DECLARE
    v_txn_no bigint := nextval('TXN_DETAIL_SEQ');
    v_now timestamp := date_trunc('second', LOCALTIMESTAMP);
BEGIN
    INSERT INTO TXN_DETAIL VALUES (v_txn_no, v_now, p_plaza_code, p_lane_no, p_shift_code, p_tariff_code,
        p_veh_class_code, p_subveh_class_code, p_txn_type_code, p_subtxn_code, p_incident_id, p_tariff_amt,
        p_veh_reg_no, p_veh_avc_class, p_trn_remark, p_exempt_fare, p_txn_status, p_b_cancel, p_uid_eby, p_uid_cby,
        p_subtxn_status, p_uid_resp, p_receipt_no, p_md_shift_code, p_payment_code, p_hht_tag, p_penalty,
        p_penalty_id, p_txn_timestamp, p_TAG_ID);
    IF p_TAG_ID <> '0' THEN
        INSERT INTO TXN_DETAIL_CCH VALUES (v_txn_no, p_TAG_ID, v_now, P_TAG_VEHCLASS, P_TAG_GS1_ID, P_VEH_SERIALNO,
            P_EPC_ID, P_PROJECT_CODE, P_CCH_ID, P_VENDOR_ID, P_CHECK_SUM, P_CCH_VEH_CLASS, P_FUTURE_USE, p_CCH_TXN_NO,
            p_TAG_SIGNATURE, p_USER_MEMORY, p_NUMBER_OF_AXLES, p_INTER_AXLE_DISTANCE, p_VEH_HEIGHT, p_DOUBLE_WHEEL,
            p_VEH_LENGTH, p_ISSUER_ID, p_PRICE_MODE, P_SOURCE, P_DESTINATION);
    END IF;
    RETURN v_txn_no;
END $$ LANGUAGE plpgsql;

-- Shift log-in and log-out of a lane. case_no 1, the log-in, opens the user's TXN_SHIFT_DETAIL
-- row that the log-out closes, and returns 1; no other case is handled here (returns 0).
CREATE FUNCTION F_SHIFT_DETAIL_MOBILE_APP(lanename integer, log_in_user varchar, case_no integer,
    p_currentshift bigint, txn_date timestamp, mdshiftCode varchar) RETURNS integer AS $$
BEGIN
    IF case_no = 1 THEN
        INSERT INTO TXN_SHIFT_DETAIL (SHIFT_CODE, LANE_NO, USER_ID, LOG_IN_TIME, SESSION_STATUS)
        VALUES (p_currentshift, lanename, log_in_user, LOCALTIMESTAMP, 'O');
        RETURN 1;
    END IF;
    RETURN 0;
END $$ LANGUAGE plpgsql;
