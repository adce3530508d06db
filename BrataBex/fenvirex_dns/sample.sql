-- A small sample: the zone example.com and its reverse zone 0.0.127.in-addr.arpa
INSERT INTO soa (id, origin, ns, mbox, serial, refresh, retry, expire, minimum, ttl)
  VALUES (1, 'example.com', 'ns1.example.com', 'hostmaster.example.com', 2024010101, 3600, 600, 604800, 300, 3600);
INSERT INTO soa (id, origin, ns, mbox, serial, refresh, retry, expire, minimum, ttl)
  VALUES (2, '0.0.127.in-addr.arpa', 'ns1.example.com', 'hostmaster.example.com', 2024010101, 3600, 600, 604800, 300, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (1, 1, '', 'NS', 'ns1.example.com', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (2, 1, 'ns1', 'A', '127.0.0.10', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (3, 1, '', 'A', '127.0.0.11', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (4, 1, 'www', 'A', '127.0.0.12', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (5, 1, '', 'MX', 'mail.example.com', 10, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (6, 1, 'mail', 'A', '127.0.0.13', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (7, 1, 'ftp', 'CNAME', 'www.example.com', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (8, 1, '', 'TXT', 'v=spf1 mx -all', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (9, 1, '*', 'A', '127.0.0.14', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (10, 2, '', 'NS', 'ns1.example.com', 0, 3600);
INSERT INTO rr (id, zone, name, type, data, priority, ttl) VALUES (11, 2, '12', 'PTR', 'www.example.com', 0, 3600);
