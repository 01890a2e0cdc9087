-- AccessTrack database (MariaDB): the tables and columns the service reads and writes.

CREATE TABLE Devices (
    idDevices CHAR(36) NOT NULL PRIMARY KEY,
    name VARCHAR(100) NOT NULL,
    ip VARCHAR(50) NOT NULL DEFAULT '127.0.0.1',
    port INT NOT NULL DEFAULT 4370,
    type CHAR(36) NULL,
    devicesType VARCHAR(50) NOT NULL DEFAULT 'READER',
    timeTrackDevicesType VARCHAR(50) NULL,
    serialNumber VARCHAR(50) NULL,
    machineNumber INT NOT NULL DEFAULT 1,
    enable TINYINT(1) NOT NULL DEFAULT 1,
    isAdms TINYINT(1) NOT NULL DEFAULT 0,
    deviceTimeZone VARCHAR(100) NULL,
    communicationLogin VARCHAR(100) NULL,
    communicationPassword VARCHAR(100) NULL,
    lastCommunication DATETIME NULL
);

CREATE TABLE CommandsDevices (
    idCommandsDevices CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idCommandsDevicesType CHAR(36) NOT NULL,
    command TEXT NULL,
    idState CHAR(36) NULL,
    description VARCHAR(255) NULL,
    kind INT NOT NULL DEFAULT 8,
    executed TINYINT(1) NOT NULL DEFAULT 0,
    errorMessage TEXT NULL,
    logDetail TEXT NULL,
    createdAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    updatedAt DATETIME NULL,
    executedAt DATETIME NULL
);

CREATE TABLE Parameters (
    name VARCHAR(100) NOT NULL PRIMARY KEY,
    value VARCHAR(255) NULL
);

CREATE TABLE SystemAudit (
    idSystemAudit INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    idAuditType CHAR(36) NOT NULL,
    description TEXT NULL,
    idUser CHAR(36) NULL,
    detail TEXT NULL,
    createdAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE PushServerLicence (
    idPushServerLicence INT NOT NULL PRIMARY KEY,
    numberUsers INT NOT NULL,
    numberUsersCloud INT NOT NULL,
    updatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Employees (
    idEmployees CHAR(36) NOT NULL PRIMARY KEY,
    number INT NOT NULL,
    name VARCHAR(150) NOT NULL,
    enable TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE Visitors (
    idVisitors CHAR(36) NOT NULL PRIMARY KEY,
    visitorNumber INT NOT NULL,
    name VARCHAR(150) NOT NULL,
    active TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE MovimentsFromDevice (
    idMovimentsFromDevice INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    dwEnrollNumber VARCHAR(50) NOT NULL,
    dwVerifyMode VARCHAR(20) NULL,
    dwInOUTMode VARCHAR(20) NULL,
    dwWorkCode VARCHAR(20) NULL,
    dwDate DATETIME NOT NULL,
    doorID VARCHAR(20) NULL,
    tnaEvent VARCHAR(20) NULL,
    eventType VARCHAR(20) NULL,
    imported TINYINT(1) NOT NULL DEFAULT 0,
    createdAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE Panels (
    idPanels CHAR(36) NOT NULL PRIMARY KEY,
    ip VARCHAR(50) NOT NULL,
    port INT NOT NULL
);

CREATE TABLE ParkingLotsPanels (
    idParkingLotsPanels CHAR(36) NOT NULL PRIMARY KEY,
    idParkingLots CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    idPanels CHAR(36) NOT NULL,
    infoDisplay VARCHAR(100) NULL,
    relayNumber INT NOT NULL DEFAULT 1,
    state VARCHAR(10) NULL
);
