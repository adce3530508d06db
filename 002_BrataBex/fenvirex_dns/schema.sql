-- The service's database (SQL Server, or the SQL Server stand-in in stubs/TdsServer).
-- An Access data file for the service (Type 2) holds the same soa and rr tables.
-- soa: one row a zone; rr: its records (type A, NS, CNAME, MX, TXT, PTR; aux the MX preference; view 0 for all clients,
-- else the view of the subnets table); dns_sync: the serial of each zone that each service host has loaded.
CREATE TABLE soa (
  id INTEGER PRIMARY KEY,
  origin VARCHAR(255) NOT NULL,
  ns VARCHAR(255) NOT NULL,
  mbox VARCHAR(255) NOT NULL,
  serial INTEGER NOT NULL DEFAULT 1,
  refresh INTEGER NOT NULL DEFAULT 28800,
  retry INTEGER NOT NULL DEFAULT 7200,
  expire INTEGER NOT NULL DEFAULT 604800,
  minimum INTEGER NOT NULL DEFAULT 86400,
  ttl INTEGER NOT NULL DEFAULT 86400,
  zone_valid VARCHAR(32) NULL,
  valid_from DATETIME NULL,
  valid_until DATETIME NULL,
  loaded INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE rr (
  id INTEGER PRIMARY KEY,
  zone INTEGER NOT NULL,
  name VARCHAR(255) NOT NULL DEFAULT '',
  type VARCHAR(8) NOT NULL,
  data VARCHAR(255) NOT NULL,
  aux INTEGER NOT NULL DEFAULT 0,
  ttl INTEGER NOT NULL DEFAULT 86400,
  view INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE dns_sync (
  host VARCHAR(64) NOT NULL,
  zone INTEGER NOT NULL,
  serial INTEGER NULL
);
-- name servers probed by the service (Probe 1): a record whose data is a server that refuses TCP is left out
CREATE TABLE servers (
  address VARCHAR(64) NOT NULL,
  port INTEGER NOT NULL,
  weight INTEGER NOT NULL DEFAULT 1
);
-- subnet views: a client in subnet/masklen gets the records of that view
CREATE TABLE subnets (
  subnet VARCHAR(64) NOT NULL,
  masklen INTEGER NOT NULL,
  view INTEGER NOT NULL
);
-- what the admin's export reads
CREATE VIEW c_master AS
SELECT rr.id AS d_i, soa.origin AS szone, soa.ns AS sns1, soa.mbox AS email, soa.serial AS [count],
  soa.refresh AS srefresh, soa.retry AS sretry, soa.expire AS sexp, soa.minimum AS sminimum,
  CASE rr.name WHEN '' THEN '@' ELSE rr.name END AS fqdn, rr.type AS stype, rr.data AS ip
FROM soa INNER JOIN rr ON rr.zone = soa.id;
