-- The central database: the events, central accounts, officials, members, reports and the error log.
CREATE DATABASE IF NOT EXISTS _pelvito;
USE _pelvito;

CREATE TABLE IF NOT EXISTS gdbevent (
  szid CHAR(3) NOT NULL PRIMARY KEY,
  fflags BIGINT UNSIGNED NOT NULL DEFAULT 0,
  szTitle VARCHAR(255) NOT NULL DEFAULT '',
  wRateBase INT NOT NULL DEFAULT 0,
  flRateInc FLOAT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS errorlog (
  szError MEDIUMTEXT NOT NULL,
  dstamp TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
) ENGINE = MyISAM;
