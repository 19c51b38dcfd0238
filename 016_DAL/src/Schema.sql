-- The program's database (SQLite). Tables and columns are named as the code names them.
-- Applied at each start; every statement keeps what is already there.

CREATE TABLE IF NOT EXISTS tblDevices
(
    Id INTEGER PRIMARY KEY,
    Ip TEXT NOT NULL DEFAULT '127.0.0.1',
    Port INTEGER NOT NULL DEFAULT 0
);
