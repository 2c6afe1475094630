-- Reference data that the code reads and no page writes, and the demo event.
INSERT IGNORE INTO _pelvito.gdbevent (szid, fflags, szTitle) VALUES ('dem', 0x01000000, 'Demo Dance Competition');
INSERT IGNORE INTO dem.dblogin (szuser, szpwd, priv) VALUES ('admin', 'admin', 0xFFFF);

-- Category labels of the heat id bytes (uidheat = div<<24 | age<<16 | skill<<8 | style), by the bits
-- of fheat and iStyles in globals.cs. A blank age label is shown as "Open (All Ages)"; wmax > 500 means no upper limit.
-- Divisions: pro 0x20, am 0x40, pro-am 0x80 (0xA0/0xB0 students), gent 0x10, lady 0x08, team 0x02,
-- and the other division bytes the code names (teams 0x22/0x42/0x43, reps 0x47/0x4A/0x52, WDSF 0x44).
INSERT IGNORE INTO dem.mpbid_div (bid, szlabel, szShort, uisort) VALUES
  (0x20, 'Professional', 'Pro', 1),
  (0x22, 'Professional Team', 'Pro Tm', 2),
  (0x40, 'Amateur', 'Am', 3),
  (0x41, 'Amateur B', 'Am B', 4),
  (0x42, 'Amateur Team', 'Am Tm', 5),
  (0x43, 'Amateur Team B', 'Am Tm B', 6),
  (0x44, 'WDSF Amateur', 'WDSF', 7),
  (0x45, 'WDSF Amateur B', 'WDSF B', 8),
  (0x46, 'WDSF Team', 'WDSF Tm', 9),
  (0x47, 'Representative', 'Rep', 10),
  (0x48, 'Amateur Lady', 'Am L', 11),
  (0x4A, 'Representative Lady', 'Rep L', 12),
  (0x50, 'Amateur Gentleman', 'Am G', 13),
  (0x52, 'Representative Gentleman', 'Rep G', 14),
  (0x80, 'Pro-Am', 'PA', 15),
  (0x81, 'Pro-Am B', 'PA B', 16),
  (0x82, 'Pro-Am Team', 'PA Tm', 17),
  (0x84, 'DanceSport Series', 'DSS', 18),
  (0x85, 'DanceSport Series B', 'DSS B', 19),
  (0x86, 'Pro-Am Global', 'PA', 20),
  (0x88, 'Pro-Am Lady', 'PA L', 21),
  (0x90, 'Pro-Am Gentleman', 'PA G', 22),
  (0xA0, 'Student', 'Stu', 23),
  (0xB0, 'Student-Student', 'SS', 24),
  (0xB1, 'Student-Student B', 'SS B', 25),
  (0xB2, 'Pro-Am Student-Student', 'PASS', 26);

-- Ages: youth 0x20, adult 0x40, not amateur (pro, pro-am) 0x80.
INSERT IGNORE INTO dem.mpbid_age (bid, szlabel, szShort, wmin, wmax, uisort) VALUES
  (0x00, '', '', 0, 999, 1),
  (0x20, 'Youth', 'Y', 0, 18, 2),
  (0x40, 'Adult', 'Ad', 19, 999, 3),
  (0x80, 'Open', 'O', 0, 999, 4),
  (0xA0, 'Youth', 'Y', 0, 18, 5),
  (0xC0, 'Adult', 'Ad', 19, 999, 6),
  (0xD1, 'Adult A', 'A', 18, 35, 7),
  (0xD2, 'Adult B', 'B', 36, 50, 8),
  (0xD3, 'Adult C', 'C', 51, 65, 9),
  (0xD4, 'Adult D', 'D', 66, 999, 10);

-- Skills: newcomer 0x20, bronze 0x28, silver 0x30, gold 0x38, scholarship 0x40, open 0x80.
INSERT IGNORE INTO dem.mpbid_skl (bid, szlabel, uisort) VALUES
  (0x20, 'Newcomer', 1),
  (0x28, 'Bronze', 2),
  (0x30, 'Silver', 3),
  (0x38, 'Gold', 4),
  (0x40, 'Scholarship', 5),
  (0x60, 'Newcomer Scholarship', 6),
  (0x68, 'Bronze Scholarship', 7),
  (0x70, 'Silver Scholarship', 8),
  (0x78, 'Gold Scholarship', 9),
  (0x80, 'Open', 10),
  (0xC0, 'Open Scholarship', 11);

-- Styles: 16.. standard, 32.. latin, 48.. smooth, 64.. rhythm, 80 ten dance, 81 nine dance, 96.. night club,
-- 112.. country, 128 and up solo.
INSERT IGNORE INTO dem.mpbid_sty (bid, szlabel)
  WITH RECURSIVE n (b) AS (SELECT 16 UNION ALL SELECT b + 1 FROM n WHERE b < 255)
  SELECT b, CASE b >> 4 WHEN 1 THEN 'Standard' WHEN 2 THEN 'Latin' WHEN 3 THEN 'Smooth' WHEN 4 THEN 'Rhythm'
    WHEN 5 THEN IF(b = 80, 'Ten Dance', 'Nine Dance') WHEN 6 THEN 'Night Club' WHEN 7 THEN 'Country' ELSE 'Solo' END
  FROM n WHERE b NOT BETWEEN 82 AND 95;

-- The demo event's own data, which a real event gets from the central system: one session (uidheat 1: ltime its
-- start, stime/etime/wcsecadj the single, multi and solo timings, crounds couples per heat, iround couples per floor,
-- wpkgdisc floors), the heats it offers in it (Amateur Adult Bronze Standard: single dances, style low nibble 2 and
-- up, and one multi-dance, low nibble 0; frun 0 until a couple is entered) and three officials on the central roster.
INSERT IGNORE INTO dem.dbheat (uidheat, wcurses, wdefses, szNotes, ltime, stime, etime, wcsecadj, crounds, iround, wpkgdisc) VALUES
  (1, 1, 1, 'Saturday Afternoon', 46800, 90, 90, 120, 6, 7, 1);
INSERT IGNORE INTO dem.dbheat (uidheat, wcurses, wdefses, wcurord, wdeford, wheatno, szDances, wfees) VALUES
  (0x40402812, 1, 1, 0x10001, 0x10001, 101, 'W', 25),
  (0x40402813, 1, 1, 0x10002, 0x10002, 102, 'T', 25),
  (0x40402814, 1, 1, 0x10003, 0x10003, 103, 'F', 25),
  (0x40402810, 1, 1, 0x10004, 0x10004, 104, 'WTF', 60);
INSERT IGNORE INTO _pelvito.gdbofficial (wid, szfirst, szlast, szFrom) VALUES
  (1, 'Anna', 'Adler', 'Boston'),
  (2, 'Bruno', 'Berg', 'Chicago'),
  (3, 'Clara', 'Cole', 'Denver');
