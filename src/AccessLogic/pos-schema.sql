-- Point-of-sale database (MariaDB, named by PosConnSQLServer): the users that POS.SyncUsers keeps in step with AccessTrack.

CREATE TABLE Users (
    number INT NOT NULL PRIMARY KEY,
    name VARCHAR(150) NOT NULL,
    card VARCHAR(50) NULL,
    enable TINYINT(1) NOT NULL DEFAULT 1
);
