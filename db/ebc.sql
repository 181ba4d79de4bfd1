-- Config database: two active billing databases, searched in ORDER_COL order, and the location
-- codes mapped to them. HOST points at this machine.
INSERT INTO BC_DATABASE_CONFIG VALUES (1, 'RANGPUR', 'localhost', 1521, 'rangpur', 'ebc', 'ebc', 1, 1);
INSERT INTO BC_DATABASE_CONFIG VALUES (2, 'BOGURA', 'localhost', 1521, 'bogura', 'ebc', 'ebc', 1, 2);
INSERT INTO BC_DB_LOCATION VALUES ('I1', 1);
INSERT INTO BC_DB_LOCATION VALUES ('I2', 1);
INSERT INTO BC_DB_LOCATION VALUES ('Q1', 2);
