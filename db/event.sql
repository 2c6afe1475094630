-- One event's database (named by the event id); loaded into each event's database.

-- Heats, and the schedule rows that share their id range: sessions, breaks, segments, rounds.
CREATE TABLE IF NOT EXISTS dbheat (
  uidheat BIGINT UNSIGNED NOT NULL PRIMARY KEY,
  uidbase BIGINT UNSIGNED NOT NULL DEFAULT 0,
  uidgroup INT UNSIGNED NOT NULL DEFAULT 0,
  wcurses BIGINT NOT NULL DEFAULT 0,
  wdefses BIGINT NOT NULL DEFAULT 0,
  wcurord BIGINT NOT NULL DEFAULT 0,
  wdeford INT NOT NULL DEFAULT 0,
  wsegment BIGINT NOT NULL DEFAULT 0,
  wheatno BIGINT NOT NULL DEFAULT 0,
  szDances VARCHAR(20) NOT NULL DEFAULT '',
  szNotes VARCHAR(255) NOT NULL DEFAULT '',
  szJudges VARCHAR(255) NOT NULL DEFAULT '',
  szPrizeVal VARCHAR(255) NOT NULL DEFAULT '',
  fRun BIGINT NOT NULL DEFAULT 0,
  fFlags INT UNSIGNED NOT NULL DEFAULT 0,
  fRotate BIGINT NOT NULL DEFAULT 0,
  iRound BIGINT NOT NULL DEFAULT 0,
  cRounds BIGINT NOT NULL DEFAULT 0,
  ltime BIGINT NOT NULL DEFAULT 0,
  llocktime BIGINT NOT NULL DEFAULT 0,
  stime BIGINT NOT NULL DEFAULT 0,
  etime BIGINT NOT NULL DEFAULT 0,
  wcsecadj BIGINT NOT NULL DEFAULT 0,
  wpkgdisc BIGINT NOT NULL DEFAULT 0,
  wfees BIGINT NOT NULL DEFAULT 0,
  wccouples BIGINT NOT NULL DEFAULT 0,
  wcflight BIGINT NOT NULL DEFAULT 0,
  wcRecall BIGINT NOT NULL DEFAULT 0,
  wIdChair INT NOT NULL DEFAULT 0,
  wIdScrut INT NOT NULL DEFAULT 0,
  IDSFID INT UNSIGNED NOT NULL DEFAULT 0   -- the linked WDSF competition (WDSF/Default)
);

-- Entries: one couple (or solo: lidfollow = lidlead) in one heat; uidgp is the heat's group.
CREATE TABLE IF NOT EXISTS dbentry (
  uidht BIGINT UNSIGNED NOT NULL DEFAULT 0,
  uidgp BIGINT UNSIGNED NOT NULL DEFAULT 0,
  lidlead BIGINT NOT NULL DEFAULT 0,
  lidfollow BIGINT NOT NULL DEFAULT 0,
  leown BIGINT NOT NULL DEFAULT 0,
  wcno BIGINT NOT NULL DEFAULT 0,
  fCheckin BIGINT NOT NULL DEFAULT 0,
  iPlace BIGINT NOT NULL DEFAULT 0,
  fDisq BIGINT NOT NULL DEFAULT 0,
  lrotation BIGINT NOT NULL DEFAULT 0,
  wpc INT NOT NULL DEFAULT 0,
  wfeedue INT NOT NULL DEFAULT 0,
  weventFee BIGINT NOT NULL DEFAULT 0,
  fexcept INT NOT NULL DEFAULT 0,
  fweb INT NOT NULL DEFAULT 0,
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
  adjMarks VARCHAR(1000) NOT NULL DEFAULT '',
  szNotes VARCHAR(255) NOT NULL DEFAULT '',
  szFormation VARCHAR(255) NOT NULL DEFAULT '',
  UNIQUE KEY uEntry (uidht, lidlead, lidfollow),
  UNIQUE KEY uGroup (uidgp, lidlead, lidfollow)
);

-- Competitors (lidno: house numbers, or the member id of _pelvito.subscribers).
CREATE TABLE IF NOT EXISTS dbcomp (
  lidno BIGINT NOT NULL PRIMARY KEY,
  lcown BIGINT NOT NULL DEFAULT 0,
  wcompno INT NOT NULL DEFAULT 0,
  szfirst VARCHAR(100) NOT NULL DEFAULT '',
  szlast VARCHAR(100) NOT NULL DEFAULT '',
  szNick VARCHAR(100) NOT NULL DEFAULT '',
  szschool VARCHAR(100) NOT NULL DEFAULT '',
  szAddress VARCHAR(255) NOT NULL DEFAULT '',
  szCity VARCHAR(100) NOT NULL DEFAULT '',
  szState VARCHAR(50) NOT NULL DEFAULT '',
  szZip VARCHAR(20) NOT NULL DEFAULT '',
  szCountry VARCHAR(100) NOT NULL DEFAULT '',
  szPhone VARCHAR(50) NOT NULL DEFAULT '',
  szEmail VARCHAR(255) NOT NULL DEFAULT '',
  szNotes VARCHAR(255) NOT NULL DEFAULT '',
  chType CHAR(1) NOT NULL DEFAULT 'A',
  dbirthdate DATE NOT NULL DEFAULT '1900-01-01',
  wRegFee INT NOT NULL DEFAULT 0,
  ffees INT NOT NULL DEFAULT 0,
  fcheck INT NOT NULL DEFAULT 0,
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
  IDSFID VARCHAR(45) NOT NULL DEFAULT ''   -- the lead's WDSF couple id (WDSF/Default)
);

-- Accounts (the studio or person who pays).
CREATE TABLE IF NOT EXISTS dbacct (
  lacctid BIGINT NOT NULL PRIMARY KEY,
  szfirst VARCHAR(100) NOT NULL DEFAULT '',
  szlast VARCHAR(100) NOT NULL DEFAULT '',
  szaddress VARCHAR(255) NOT NULL DEFAULT '',
  szcity VARCHAR(100) NOT NULL DEFAULT '',
  szstate VARCHAR(50) NOT NULL DEFAULT '',
  szzip VARCHAR(20) NOT NULL DEFAULT '',
  szcountry VARCHAR(100) NOT NULL DEFAULT '',
  szphone VARCHAR(50) NOT NULL DEFAULT '',
  szemail VARCHAR(255) NOT NULL DEFAULT '',
  szstudioName VARCHAR(100) NOT NULL DEFAULT '',
  szNotes VARCHAR(1000) NOT NULL DEFAULT '',
  wdiscount BIGINT NOT NULL DEFAULT 0,
  fflags INT UNSIGNED NOT NULL DEFAULT 0,
  dReconcile DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00'
);

-- Ticket sales.
CREATE TABLE IF NOT EXISTS dbsale (
  saleid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  lsown BIGINT NOT NULL DEFAULT 0,
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
  szsectid VARCHAR(100) NOT NULL DEFAULT '',
  wsectno INT NOT NULL DEFAULT 0,
  szpackage VARCHAR(100) NOT NULL DEFAULT '',
  szsession VARCHAR(100) NOT NULL DEFAULT '',
  cseats INT NOT NULL DEFAULT 0,
  wsubtotal BIGINT NOT NULL DEFAULT 0,
  wpmtdue INT NOT NULL DEFAULT 0,
  szmemblist VARCHAR(1000) NOT NULL DEFAULT '',
  croom INT NOT NULL DEFAULT 0,
  fdbl BIGINT NOT NULL DEFAULT 0,
  iroom BIGINT NOT NULL DEFAULT 0,
  sznote VARCHAR(255) NOT NULL DEFAULT ''
);

-- Ticket stock: seat sections per session, packages, and settings rows (wsectno < 0).
CREATE TABLE IF NOT EXISTS dbtix (
  szsectid VARCHAR(100) NOT NULL DEFAULT '',
  wsectno INT NOT NULL DEFAULT 0,
  szsession VARCHAR(100) NOT NULL DEFAULT '',
  szpackage VARCHAR(100) NOT NULL DEFAULT '',
  cseat INT UNSIGNED NOT NULL DEFAULT 0,
  cavail INT UNSIGNED NOT NULL DEFAULT 0,
  fpass BIGINT NOT NULL DEFAULT 0,
  croom INT NOT NULL DEFAULT 0,
  fdbl INT NOT NULL DEFAULT 0,
  wcost INT NOT NULL DEFAULT 0,
  wsort INT NOT NULL DEFAULT 0,
  szreq VARCHAR(255) NOT NULL DEFAULT '',
  -- true booleans for the Package grids' check-box columns
  bdbl BIT(1) AS (fdbl<>0) VIRTUAL,
  bspecial BIT(1) AS ((fpass&4)<>0) VIRTUAL,
  bam BIT(1) AS ((fpass&2)<>0) VIRTUAL,
  bpro BIT(1) AS ((fpass&8)<>0) VIRTUAL,
  UNIQUE KEY uTix (szsectid, wsectno, szsession, szpackage)
);

-- Payments received (lpown: account) and the check register (lpown 1, 2, 3).
CREATE TABLE IF NOT EXISTS dbpayment (
  wpaymentId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  lpown BIGINT NOT NULL DEFAULT 0,
  wamount BIGINT NOT NULL DEFAULT 0,
  damount DECIMAL(10,2) NOT NULL DEFAULT 0,
  szdesc VARCHAR(255) NOT NULL DEFAULT '',
  szCategory VARCHAR(100) NOT NULL DEFAULT '',
  drecieved DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00'
);

-- The event's officials (wid: _pelvito.gdbofficial; wjid: judge number, 10 up, 0 for others).
CREATE TABLE IF NOT EXISTS dbofficial (
  wid BIGINT NOT NULL DEFAULT 0,
  wjid INT NOT NULL DEFAULT 0,
  szfirst VARCHAR(100) NOT NULL DEFAULT '',
  szlast VARCHAR(100) NOT NULL DEFAULT '',
  szRole VARCHAR(100) NOT NULL DEFAULT '',
  IDSFID INT UNSIGNED NOT NULL DEFAULT 0,   -- the official's WDSF MIN (WDSF/Default)
  IDSFCOUNTRY VARCHAR(45) NOT NULL DEFAULT ''
);

-- Event logins (priv: loginPriv bits).
CREATE TABLE IF NOT EXISTS dblogin (
  szuser VARCHAR(100) NOT NULL PRIMARY KEY,
  szpwd VARCHAR(100) NOT NULL DEFAULT '',
  priv INT NOT NULL DEFAULT 0
);

-- Judge pads: what each pad shows now and next.
CREATE TABLE IF NOT EXISTS jpadlist (
  szPadId VARCHAR(20) NOT NULL PRIMARY KEY,
  iFloor TINYINT UNSIGNED NOT NULL DEFAULT 0,
  iCurJudge INT NOT NULL DEFAULT 0,
  szCurJudge VARCHAR(100) NOT NULL DEFAULT '',
  szCurHeatId VARCHAR(20) NOT NULL DEFAULT '',
  iCurDance INT NOT NULL DEFAULT 0,
  szCurDances VARCHAR(20) NOT NULL DEFAULT '',
  szCurHeatLbl VARCHAR(255) NOT NULL DEFAULT '',
  iDefJudge INT NOT NULL DEFAULT 0,
  szDefJudge VARCHAR(100) NOT NULL DEFAULT '',
  iNextJudge INT NOT NULL DEFAULT 0,
  szNextJudge VARCHAR(100) NOT NULL DEFAULT '',
  szNextHeatId VARCHAR(20) NOT NULL DEFAULT '',
  iNextDance BIGINT NOT NULL DEFAULT 0,
  szNextDances VARCHAR(20) NOT NULL DEFAULT '',
  szNextHeatLbl VARCHAR(255) NOT NULL DEFAULT ''
);

-- Dances being marked on the pads: the judges who have started and not yet finished.
CREATE TABLE IF NOT EXISTS evtstatus (
  szHeatId VARCHAR(20) NOT NULL,
  iDance INT NOT NULL,
  szJudgesStart VARCHAR(255) NOT NULL DEFAULT '',
  szJudgesFinish VARCHAR(255) NOT NULL DEFAULT '',
  chDance CHAR(1) NOT NULL DEFAULT '',
  wHeat INT NOT NULL DEFAULT 0,
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (szHeatId, iDance)
);

-- Marks as sent by the pads, with their checksums.
CREATE TABLE IF NOT EXISTS logging (
  wheatno INT NOT NULL DEFAULT 0,
  jid INT NOT NULL DEFAULT 0,
  chdance VARCHAR(10) NOT NULL DEFAULT '',
  szheatid VARCHAR(20) NOT NULL DEFAULT '',
  szmarks VARCHAR(1000) NOT NULL DEFAULT '',
  szChkSum VARCHAR(64) NOT NULL DEFAULT '',
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Past results of a national event's qualifiers (Elegibilty).
CREATE TABLE IF NOT EXISTS dbhist (
  uidh BIGINT UNSIGNED NOT NULL DEFAULT 0,
  lidl BIGINT NOT NULL DEFAULT 0,
  lidf BIGINT NOT NULL DEFAULT 0,
  sznotes VARCHAR(255) NOT NULL DEFAULT '',
  UNIQUE KEY uHist (uidh, lidl, lidf)
);

-- Points per placing for the top-competitor report (Reports): one row per dance count.
CREATE TABLE IF NOT EXISTS dbtoptbl (
  xkey INT NOT NULL PRIMARY KEY,
  p1 BIGINT NOT NULL DEFAULT 0,
  p2 BIGINT NOT NULL DEFAULT 0,
  p3 BIGINT NOT NULL DEFAULT 0,
  p4 BIGINT NOT NULL DEFAULT 0,
  p5 BIGINT NOT NULL DEFAULT 0,
  p6 BIGINT NOT NULL DEFAULT 0,
  p7 BIGINT NOT NULL DEFAULT 0,
  p8 BIGINT NOT NULL DEFAULT 0,
  NC BIGINT NOT NULL DEFAULT 0,
  PE BIGINT NOT NULL DEFAULT 0,
  PR BIGINT NOT NULL DEFAULT 0
);

-- Statements waiting to be posted to the results server (live events).
CREATE TABLE IF NOT EXISTS changelog (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  szQuery MEDIUMTEXT NOT NULL
) ENGINE = MyISAM;

-- Category labels of the heat id bytes: division, age, skill, style.
CREATE TABLE IF NOT EXISTS mpbid_div (
  bid INT NOT NULL PRIMARY KEY,
  szlabel VARCHAR(60) NOT NULL DEFAULT '',
  szShort VARCHAR(20) NOT NULL DEFAULT '',
  fHidden INT NOT NULL DEFAULT 0,
  fMembReq BIGINT UNSIGNED NOT NULL DEFAULT 0,
  uisort INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mpbid_age (
  bid INT NOT NULL PRIMARY KEY,
  szlabel VARCHAR(60) NOT NULL DEFAULT '',
  szShort VARCHAR(20) NOT NULL DEFAULT '',
  wmin INT NOT NULL DEFAULT 0,
  wmax INT NOT NULL DEFAULT 999,
  uisort INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mpbid_skl (
  bid INT NOT NULL PRIMARY KEY,
  szlabel VARCHAR(60) NOT NULL DEFAULT '',
  uisort INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS mpbid_sty (
  bid INT NOT NULL PRIMARY KEY,
  szlabel VARCHAR(60) NOT NULL DEFAULT ''
);
