-- Reference data that the code reads and no page writes, and the demo event.
INSERT IGNORE INTO _pelvito.gdbevent (szid, fflags, szTitle) VALUES ('dem', 0x01000000, 'Demo Dance Competition');
INSERT IGNORE INTO dem.dblogin (szuser, szpwd, priv) VALUES ('admin', 'admin', 0xFFFF);
