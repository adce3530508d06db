-- The zones in the database (SQL Server, or the SQL Server stand-in in stubs/TdsServer).
-- soa: one row a zone, with the columns that the admin's INSERT names and the validity that IsValidEntry checks;
-- rr: its records.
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
  valid_until DATETIME NULL
);
CREATE TABLE rr (
  id INTEGER PRIMARY KEY,
  zone INTEGER NOT NULL,
  name VARCHAR(255) NOT NULL DEFAULT '',
  type VARCHAR(8) NOT NULL,
  data VARCHAR(255) NOT NULL,
  priority INTEGER NOT NULL DEFAULT 0,
  ttl INTEGER NOT NULL DEFAULT 86400
);
-- what the admin's export reads
CREATE VIEW c_master AS
SELECT rr.id AS d_i, soa.origin AS szone, soa.ns AS sns1, soa.mbox AS email, soa.serial AS [count],
  soa.refresh AS srefresh, soa.retry AS sretry, soa.expire AS sexp, soa.minimum AS sminimum,
  CASE rr.name WHEN '' THEN '@' ELSE rr.name END AS fqdn, rr.type AS stype, rr.data AS ip
FROM soa INNER JOIN rr ON rr.zone = soa.id;
