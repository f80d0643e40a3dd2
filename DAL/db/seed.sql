-- One plaza's data, the least that lets every job run.

INSERT INTO MD_PLAZA VALUES (5401, 'DEMO TOLL PLAZA', 1, 0);

-- Lane 1 ONLINE, lane 2 PARTIAL_ONLINE (a physical lane, reached at LANE_IP), lane 3 not active.
INSERT INTO PT_LANES_VIRTUAL VALUES
    (1, 'HHT LANE 1', 'MTC', 1, 1, NULL, 5401, 5401, 5401, 0),
    (2, 'PHYSICAL LANE 2', 'ETC', 0, 1, '127.0.0.1', 5401, 5401, 5401, 0),
    (3, 'HHT LANE 3', 'MTC', 1, 0, NULL, 5401, 5401, 5401, 0);

INSERT INTO MD_CCH_LANES_VIRTUAL VALUES (1, '540101', '540101'), (2, '540102', '540101'), (3, '540103', '540101');

-- Shifts cover all 24 hours; the night shift runs across midnight.
INSERT INTO MD_SHIFT VALUES
    (1, 'MORNING', '06:00:00', '14:00:00', 0, 'O', 0),
    (2, 'EVENING', '14:00:00', '22:00:00', 0, 'O', 0),
    (3, 'NIGHT', '22:00:00', '06:00:00', 1, 'O', 0);

INSERT INTO PT_VEH_CLASS VALUES (1, 'CAR/JEEP/VAN', 1, 0), (2, 'LCV', 2, 0), (3, 'BUS/TRUCK', 3, 0);

INSERT INTO PT_CCH_VEHCLASS VALUES
    (4, 1, '2', '0', '1', '0', '4'),
    (5, 2, '2', '0', '2', '1', '6'),
    (6, 3, '2', '0', '3', '1', '10'),
    (7, 3, '3', '4', '4', '1', '12');

INSERT INTO PT_SUBTXN_TYPE VALUES (14, 1, 'VIP', 0, 5401), (14, 2, 'MILITARY', 0, 5401), (14, 3, 'AMBULANCE', 0, 5401);

-- Tariff version 1, in force: cash single (11/1) and return (11/2), each exempt type (14) and tag (18/106).
INSERT INTO PT_PAY_TARIFF VALUES
    (101, 1, '2020-01-01', 100, 11, 1, 1, 5401, 5401, 5401, 0),
    (102, 1, '2020-01-01', 150, 11, 2, 1, 5401, 5401, 5401, 0),
    (111, 1, '2020-01-01', 100, 14, 1, 1, 5401, 5401, 5401, 0),
    (112, 1, '2020-01-01', 100, 14, 2, 1, 5401, 5401, 5401, 0),
    (113, 1, '2020-01-01', 100, 14, 3, 1, 5401, 5401, 5401, 0),
    (106, 1, '2020-01-01', 100, 18, 106, 1, 5401, 5401, 5401, 0),
    (201, 1, '2020-01-01', 160, 11, 1, 2, 5401, 5401, 5401, 0),
    (202, 1, '2020-01-01', 240, 11, 2, 2, 5401, 5401, 5401, 0),
    (211, 1, '2020-01-01', 160, 14, 1, 2, 5401, 5401, 5401, 0),
    (212, 1, '2020-01-01', 160, 14, 2, 2, 5401, 5401, 5401, 0),
    (213, 1, '2020-01-01', 160, 14, 3, 2, 5401, 5401, 5401, 0),
    (206, 1, '2020-01-01', 160, 18, 106, 2, 5401, 5401, 5401, 0),
    (301, 1, '2020-01-01', 330, 11, 1, 3, 5401, 5401, 5401, 0),
    (302, 1, '2020-01-01', 495, 11, 2, 3, 5401, 5401, 5401, 0),
    (311, 1, '2020-01-01', 330, 14, 1, 3, 5401, 5401, 5401, 0),
    (312, 1, '2020-01-01', 330, 14, 2, 3, 5401, 5401, 5401, 0),
    (313, 1, '2020-01-01', 330, 14, 3, 3, 5401, 5401, 5401, 0),
    (306, 1, '2020-01-01', 330, 18, 106, 3, 5401, 5401, 5401, 0);

INSERT INTO MD_PROJECT VALUES (1, 1);

-- USER_PASS is DAL.Security.psEncrypt of the password: tc01@123, tc02@123, sup@123.
INSERT INTO MD_ETMS_USERS VALUES
    ('TC01', 'TOLL COLLECTOR ONE', 'pd1WOZTy6K3+fNfafCH1QQ==', 105, 5401, 0, 4, '2020-01-01', '2099-12-31'),
    ('TC02', 'TOLL COLLECTOR TWO', 'FhfZAKzaoMxUxHPHzicDPw==', 105, 5401, 0, 4, '2020-01-01', '2099-12-31'),
    ('SUP01', 'SUPERVISOR', 'O0VUzaTSmcK/e9ilS/KNtg==', 101, 5401, 0, 4, '2020-01-01', '2099-12-31');

INSERT INTO MD_CCH_BLACKLISTEDTAGW1 VALUES ('34021FA82023022A94804444', 'A');

INSERT INTO MAC_BINDING VALUES ('00:1A:2B:3C:4D:5E', 1, 'HHT-01'), ('00:1A:2B:3C:4D:5F', 3, 'HHT-02');

INSERT INTO RFHHT_CASH_RECEIPT VALUES ('DEMO TOLL PLAZA', 'HAPPY JOURNEY');

INSERT INTO MD_PLAZA_JOURNEYS VALUES (1, 'SINGLE'), (2, 'RETURN');
