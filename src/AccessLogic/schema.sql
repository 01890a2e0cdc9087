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
    lastCommunication DATETIME NULL,
    releaseTime INT NOT NULL DEFAULT 5,
    defaultTimeZones CHAR(36) NULL,
    isParkingLotControler TINYINT(1) NOT NULL DEFAULT 0,
    mustProcessMoviments TINYINT(1) NOT NULL DEFAULT 1,
    isTimeZoneDevice TINYINT(1) NOT NULL DEFAULT 1,
    getFingerPrints TINYINT(1) NOT NULL DEFAULT 0,
    getFaces TINYINT(1) NOT NULL DEFAULT 0,
    getPalm TINYINT(1) NOT NULL DEFAULT 0,
    autenticationType VARCHAR(30) NOT NULL DEFAULT 'aRFIDCard',
    deleteMovimentsAfterImport TINYINT(1) NOT NULL DEFAULT 0,
    isIntegrated TINYINT(1) NOT NULL DEFAULT 0,
    needCardConversion TINYINT(1) NOT NULL DEFAULT 0,
    needSentTwoCards TINYINT(1) NOT NULL DEFAULT 0,
    numberToAddTwoCards INT NOT NULL DEFAULT 0,
    supremaMode INT NOT NULL DEFAULT 0,
    useGroups TINYINT(1) NOT NULL DEFAULT 0,
    isTimeDevice TINYINT(1) NOT NULL DEFAULT 0,
    isAccessDevice TINYINT(1) NOT NULL DEFAULT 1,
    ledPanelTextColor VARCHAR(20) NULL,
    ledPanelFont INT NOT NULL DEFAULT 0,
    ledPanelWidth INT NOT NULL DEFAULT 0,
    ledPanelHeight INT NOT NULL DEFAULT 0,
    templateStatic TEXT NULL,
    templateDynamic TEXT NULL,
    descriptionOfHtml VARCHAR(255) NULL,
    onlyOperationsNotCompleted TINYINT(1) NOT NULL DEFAULT 0,
    numberLinesPerPageTemplateDynamic INT NOT NULL DEFAULT 10,
    secondsLinesSwitchTemplateDynamic INT NOT NULL DEFAULT 10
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
    createdAt DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    updatedAt DATETIME NULL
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
    numberUsersCloud INT NOT NULL
);

CREATE TABLE Employees (
    idEmployees CHAR(36) NOT NULL PRIMARY KEY,
    plate VARCHAR(20) NULL,
    password VARCHAR(50) NULL,
    deviceNumber INT NULL,
    hasAccess TINYINT(1) NOT NULL DEFAULT 1,
    idState CHAR(36) NULL,
    identityTicketDate VARCHAR(255) NULL,
    number INT NOT NULL,
    name VARCHAR(150) NOT NULL,
    enable TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE Visitors (
    idVisitors CHAR(36) NOT NULL PRIMARY KEY,
    plate VARCHAR(20) NULL,
    password VARCHAR(50) NULL,
    allowAcess TINYINT(1) NOT NULL DEFAULT 1,
    allowMasterAssociation TINYINT(1) NOT NULL DEFAULT 0,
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

CREATE TABLE AccessZones (
    idAccessZones CHAR(36) NOT NULL PRIMARY KEY,
    name VARCHAR(100) NULL,
    code VARCHAR(50) NULL,
    enable TINYINT(1) NOT NULL DEFAULT 1,
    maxCapacity INT NOT NULL DEFAULT 0,
    idTimeZones CHAR(36) NULL,
    idDevicesRelayControl CHAR(36) NULL,
    relayNumber INT NOT NULL DEFAULT 0,
    inverse TINYINT(1) NOT NULL DEFAULT 0,
    idDevicesRelayControl2 CHAR(36) NULL,
    relayNumber2 INT NOT NULL DEFAULT 0,
    inverse2 TINYINT(1) NOT NULL DEFAULT 0,
    ignoreAutomaticClose TINYINT(1) NOT NULL DEFAULT 0,
    lastOpenCloseStatus INT NOT NULL DEFAULT 0
);

CREATE TABLE AccessZonesDevices (
    idAccessZones CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    PRIMARY KEY (idAccessZones, idDevices)
);

CREATE TABLE AccessZonesCapacityLog (
    idAccessZonesCapacityLog CHAR(36) NOT NULL PRIMARY KEY,
    idAccessZones CHAR(36) NOT NULL,
    isOpen INT NOT NULL,
    registerCapacity INT NOT NULL,
    maxCapacity INT NOT NULL,
    registerDate DATETIME NOT NULL
);

CREATE TABLE DevicesInbioAuthorizations (
    idDevicesInbioAuthorizations CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    strData TEXT NOT NULL
);

CREATE TABLE CountPeople (
    idCountPeople CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    entryValue INT NOT NULL,
    exitValue INT NOT NULL,
    type INT NOT NULL DEFAULT 0,
    registerDate DATETIME(3) NOT NULL
);

CREATE TABLE DevicesLedPanelMessages (
    idDevicesLedPanelMessages CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idLedPanelMessagesType CHAR(36) NOT NULL,
    type INT NOT NULL DEFAULT 1,
    window INT NOT NULL DEFAULT 1,
    ledPanelTextColor VARCHAR(20) NULL,
    ledPanelFont INT NOT NULL DEFAULT 0,
    ledPanelWidth INT NOT NULL DEFAULT 0,
    ledPanelHeight INT NOT NULL DEFAULT 0
);

CREATE TABLE DevicesOpenTimeZones (
    idDevicesOpenTimeZones CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    relay INT NOT NULL DEFAULT 1
);

CREATE TABLE ParkingLots (
    idParkingLots CHAR(36) NOT NULL PRIMARY KEY,
    name VARCHAR(100) NULL,
    maxCapacity INT NOT NULL DEFAULT 0,
    actualOcupation INT NOT NULL DEFAULT 0
);

CREATE TABLE ParkingLotSensors (
    idParkingLotSensors CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idParkingLots CHAR(36) NOT NULL,
    digitalInput INT NOT NULL,
    movDirection VARCHAR(20) NOT NULL
);

CREATE TABLE SpacesDevices (
    idSpaces CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    PRIMARY KEY (idSpaces, idDevices)
);

CREATE TABLE Reserves (
    idReserves CHAR(36) NOT NULL PRIMARY KEY,
    idSpaces CHAR(36) NOT NULL,
    idVisitors CHAR(36) NOT NULL,
    reserveDate DATE NOT NULL,
    idTimeZones CHAR(36) NULL
);

CREATE TABLE Moviments (
    idMoviments CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    day INT NOT NULL,
    month INT NOT NULL,
    year INT NOT NULL,
    date DATETIME NOT NULL,
    movimentType CHAR(36) NOT NULL,
    idDevices CHAR(36) NULL,
    observations VARCHAR(255) NULL,
    isManual TINYINT(1) NOT NULL DEFAULT 0,
    movimentMotive VARCHAR(255) NULL,
    idDoors CHAR(36) NULL,
    idMovimentsDirection CHAR(36) NULL,
    doorID INT NOT NULL DEFAULT -1,
    isTimeDoor TINYINT(1) NOT NULL DEFAULT 0,
    isAccessDevice TINYINT(1) NOT NULL DEFAULT 1,
    isAccessMoviment TINYINT(1) NOT NULL DEFAULT 1,
    eventType INT NOT NULL DEFAULT -1,
    workCode VARCHAR(20) NULL,
    createdAt DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
);

CREATE TABLE MovimentsLogs (
    idMovimentsLogs CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    date DATETIME NOT NULL,
    day INT NOT NULL,
    month INT NOT NULL,
    year INT NOT NULL,
    verifyMethod INT NOT NULL,
    idDevices CHAR(36) NULL,
    idDoors CHAR(36) NULL,
    idMovimentsDirection CHAR(36) NULL
);

CREATE TABLE VisitorsMoviments (
    idVisitorsMoviments CHAR(36) NOT NULL PRIMARY KEY,
    idVisitors CHAR(36) NOT NULL,
    day INT NOT NULL,
    month INT NOT NULL,
    year INT NOT NULL,
    date DATETIME NOT NULL,
    movimentType CHAR(36) NOT NULL,
    idDevices CHAR(36) NULL,
    observations VARCHAR(255) NULL,
    isManual TINYINT(1) NOT NULL DEFAULT 0,
    movimentMotive VARCHAR(255) NULL,
    idDoors CHAR(36) NULL,
    idMovimentsDirection CHAR(36) NULL,
    cardNumber VARCHAR(50) NULL,
    doorID INT NOT NULL DEFAULT -1,
    plate VARCHAR(20) NULL,
    createdAt DATETIME(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
);

CREATE TABLE VisitorsMovimentsLogs (
    idVisitorsMovimentsLogs CHAR(36) NOT NULL PRIMARY KEY,
    idVisitors CHAR(36) NOT NULL,
    date DATETIME NOT NULL,
    day INT NOT NULL,
    month INT NOT NULL,
    year INT NOT NULL,
    verifyMethod INT NOT NULL,
    idDevices CHAR(36) NULL,
    idDoors CHAR(36) NULL,
    idMovimentsDirection CHAR(36) NULL,
    cardNumber VARCHAR(50) NULL
);

CREATE TABLE Holidays (
    idHolidays CHAR(36) NOT NULL PRIMARY KEY,
    date DATE NOT NULL,
    description VARCHAR(150) NULL
);

CREATE TABLE EmployeesVacations (
    idEmployeesVacations CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    startDate DATE NOT NULL,
    endDate DATE NOT NULL
);

CREATE TABLE EmployeesAbsences (
    idEmployeesAbsences CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    startDate DATETIME NOT NULL,
    endDate DATETIME NOT NULL
);

CREATE TABLE TimeZones (
    idTimeZones CHAR(36) NOT NULL PRIMARY KEY,
    number INT NOT NULL,
    name VARCHAR(100) NULL
);

CREATE TABLE TimeZonesSchedules (
    idTimeZonesSchedules CHAR(36) NOT NULL PRIMARY KEY,
    idTimeZones CHAR(36) NOT NULL,
    dayOfWeek INT NOT NULL, -- 0 Sunday .. 6 Saturday, 7 holidays
    startHour TIME NOT NULL,
    stopHour TIME NOT NULL
);

CREATE TABLE EmployeesToDelete (
    number INT NOT NULL
);

CREATE TABLE EmployeesToReactivate (
    number INT NOT NULL
);

CREATE TABLE UsersToProcess (
    idUsersToProcess CHAR(36) NOT NULL PRIMARY KEY,
    card VARCHAR(50) NOT NULL,
    code VARCHAR(50) NOT NULL DEFAULT '0',
    activeOrDisable INT NOT NULL,
    deleted TINYINT(1) NOT NULL DEFAULT 0,
    message VARCHAR(255) NULL,
    createdAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE EmployeesRfidCards (
    idEmployeesRfidCards CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    number VARCHAR(50) NOT NULL,
    originalNumber VARCHAR(50) NOT NULL DEFAULT '-1',
    numberIntegration VARCHAR(50) NULL,
    customID INT NOT NULL DEFAULT 0,
    active TINYINT(1) NOT NULL DEFAULT 1,
    idAccessCardType CHAR(36) NULL
);

CREATE TABLE EmployeesTags (
    idEmployeesTags CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    number VARCHAR(100) NOT NULL
);

CREATE TABLE EmployeesDependencies (
    idEmployeesDependencies CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    indexNumber VARCHAR(10) NOT NULL,
    number VARCHAR(50) NOT NULL
);

CREATE TABLE EmployeesAptitudeExams (
    idEmployeesAptitudeExams CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    exameDate DATETIME NOT NULL,
    expirationDate DATETIME NOT NULL
);

CREATE TABLE FingerPrints (
    idFingerPrints CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NULL,
    idVisitors CHAR(36) NULL,
    idFingerPrintType CHAR(36) NOT NULL,
    fingerIndex INT NOT NULL,
    tmpData TEXT NOT NULL,
    tmpLength INT NOT NULL
);

CREATE TABLE Faces (
    idFaces CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    faceIndex INT NOT NULL,
    tmpData MEDIUMTEXT NOT NULL,
    tmpLength INT NOT NULL
);

CREATE TABLE Groups (
    idGroups CHAR(36) NOT NULL PRIMARY KEY,
    number VARCHAR(20) NOT NULL,
    name VARCHAR(100) NULL
);

CREATE TABLE GroupsEmployees (
    idGroups CHAR(36) NOT NULL,
    idEmployees CHAR(36) NOT NULL,
    devicePrivilege INT NOT NULL DEFAULT 0,
    doorsInBio INT NOT NULL DEFAULT 0
);

CREATE TABLE GroupsVisitors (
    idGroups CHAR(36) NOT NULL,
    idVisitors CHAR(36) NOT NULL
);

CREATE TABLE EmployeesSchedules (
    idEmployeesSchedules CHAR(36) NOT NULL PRIMARY KEY,
    idEmployees CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    startDate DATETIME NOT NULL,
    endDate DATETIME NOT NULL,
    doorsInBio INT NOT NULL DEFAULT 0,
    devicePrivilege INT NOT NULL DEFAULT 0
);

CREATE TABLE GroupsSchedules (
    idGroupsSchedules CHAR(36) NOT NULL PRIMARY KEY,
    idGroups CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    startDate DATETIME NOT NULL,
    endDate DATETIME NOT NULL,
    doorsInBio INT NOT NULL DEFAULT 0
);

CREATE TABLE VisitorsSchedules (
    idVisitorsSchedules CHAR(36) NOT NULL PRIMARY KEY,
    idVisitors CHAR(36) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    startDate DATETIME NOT NULL,
    endDate DATETIME NOT NULL,
    doorsInBio INT NOT NULL DEFAULT 0
);

CREATE TABLE VisitorCardRequisition (
    idVisitorCardRequisition CHAR(36) NOT NULL PRIMARY KEY,
    idVisitors CHAR(36) NOT NULL,
    cardNumber VARCHAR(50) NOT NULL,
    date DATETIME NOT NULL,
    expirationDate DATETIME NULL,
    idAccessCardType CHAR(36) NULL,
    returned TINYINT(1) NOT NULL DEFAULT 0,
    credit DOUBLE NOT NULL DEFAULT 0,
    debit DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE VisitorsAcounts (
    idVisitorsAcounts CHAR(36) NOT NULL PRIMARY KEY,
    idVisitors CHAR(36) NOT NULL,
    credit DOUBLE NOT NULL DEFAULT 0,
    debit DOUBLE NOT NULL DEFAULT 0,
    description VARCHAR(255) NULL,
    date DATETIME NOT NULL,
    closed TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE VisitorsAssociations (
    idVisitors CHAR(36) NOT NULL,
    idVisitorsUnder CHAR(36) NOT NULL
);

CREATE TABLE VisitorsPrintTickets (
    idVisitorsPrintTickets CHAR(36) NOT NULL PRIMARY KEY,
    ticketNumber VARCHAR(20) NOT NULL,
    idDevices CHAR(36) NOT NULL,
    idVisitors CHAR(36) NOT NULL,
    datePrint DATETIME NOT NULL,
    alreadyEnter TINYINT(1) NOT NULL DEFAULT 0,
    alreadyExit TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE VisitorsPrintTicketsLastNumber (
    ticketNumber VARCHAR(20) NOT NULL
);

CREATE TABLE EmployeesDevices (
    idDevices CHAR(36) NOT NULL,
    idEmployees CHAR(36) NOT NULL,
    number INT NOT NULL,
    doorsInBio INT NOT NULL DEFAULT 0,
    privilege INT NOT NULL DEFAULT 0,
    hasPassword TINYINT(1) NOT NULL DEFAULT 0,
    hasCard TINYINT(1) NOT NULL DEFAULT 0,
    hasFingerPrint TINYINT(1) NOT NULL DEFAULT 0,
    hasFace TINYINT(1) NOT NULL DEFAULT 0,
    hasPalm TINYINT(1) NOT NULL DEFAULT 0,
    hasAccess TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE VisitorsDevices (
    idDevices CHAR(36) NOT NULL,
    idVisitors CHAR(36) NOT NULL,
    number INT NOT NULL,
    doorsInBio INT NOT NULL DEFAULT 0,
    privilege INT NOT NULL DEFAULT 0,
    hasPassword TINYINT(1) NOT NULL DEFAULT 0,
    hasCard TINYINT(1) NOT NULL DEFAULT 0,
    hasFingerPrint TINYINT(1) NOT NULL DEFAULT 0,
    hasFace TINYINT(1) NOT NULL DEFAULT 0,
    hasPalm TINYINT(1) NOT NULL DEFAULT 0,
    hasAccess TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE TaskManagement (
    idTaskManagement CHAR(36) NOT NULL PRIMARY KEY,
    code VARCHAR(50) NOT NULL,
    name VARCHAR(100) NOT NULL,
    card VARCHAR(50) NULL
);

CREATE TABLE DevicesTimeZones (
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    PRIMARY KEY (idDevices, idTimeZones)
);

CREATE TABLE DevicesRestrictTimezones (
    idDevicesRestrictTimezones CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idTimeZones CHAR(36) NOT NULL,
    createdAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE DevicesSchedules (
    idDevicesSchedules CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    startHour TIME NOT NULL,
    stopHour TIME NOT NULL
);

CREATE TABLE Doors (
    idDoors CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    doorType INT NOT NULL,
    name VARCHAR(100) NULL,
    doorTypeName VARCHAR(100) NULL,
    doorMovimentType CHAR(36) NULL,
    relayNumber INT NOT NULL DEFAULT 1,
    relayDenyNumber INT NOT NULL DEFAULT 0
);

CREATE TABLE Gates (
    idGates CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    idDeviceOpen CHAR(36) NULL,
    relayOpen VARCHAR(36) NULL,
    idDeviceClose CHAR(36) NULL,
    relayClose VARCHAR(36) NULL,
    openTime INT NOT NULL DEFAULT 0,
    openHolidays TINYINT(1) NOT NULL DEFAULT 0,
    lastOpen DATETIME NULL,
    lastClose DATETIME NULL,
    openMonday TINYINT(1) NOT NULL DEFAULT 0,
    openTuesday TINYINT(1) NOT NULL DEFAULT 0,
    openWednesday TINYINT(1) NOT NULL DEFAULT 0,
    openThursday TINYINT(1) NOT NULL DEFAULT 0,
    openFriday TINYINT(1) NOT NULL DEFAULT 0,
    openSaturday TINYINT(1) NOT NULL DEFAULT 0,
    openSunday TINYINT(1) NOT NULL DEFAULT 0,
    openGateTimeMonday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeMonday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeTuesday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeTuesday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeWednesday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeWednesday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeThursday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeThursday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeFriday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeFriday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeSaturday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeSaturday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    openGateTimeSunday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00',
    closeGateTimeSunday DATETIME NOT NULL DEFAULT '2000-01-01 00:00:00'
);

CREATE TABLE DevicesInbioConfigurations (
    idDevicesInbioConfigurations CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    doorNumber INT NOT NULL,
    doorName VARCHAR(100) NULL,
    isTimeDoor TINYINT(1) NOT NULL DEFAULT 0,
    isAccessDevice TINYINT(1) NOT NULL DEFAULT 1,
    idDevicesEntry CHAR(36) NULL,
    relayDevicesEntry INT NOT NULL DEFAULT 0,
    idDevicesExit CHAR(36) NULL,
    relayDevicesExit INT NOT NULL DEFAULT 0
);

CREATE TABLE DevicesInbioTriggerEvents (
    idDevicesInbioTriggerEvents CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    date DATETIME NOT NULL,
    doorId INT NOT NULL,
    eventType INT NOT NULL,
    inOutState INT NOT NULL,
    verifyMode INT NOT NULL
);

CREATE TABLE DevicesAlerts (
    idDevicesAlerts CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    message TEXT NOT NULL,
    date DATETIME NOT NULL
);

CREATE TABLE DevicesTickets (
    idDevicesTickets CHAR(36) NOT NULL PRIMARY KEY,
    idDevices CHAR(36) NOT NULL,
    printerDriver VARCHAR(100) NULL,
    printerNameButton1 VARCHAR(100) NULL,
    printerNameButton2 VARCHAR(100) NULL,
    printerNameButton3 VARCHAR(100) NULL,
    templateLocation VARCHAR(255) NULL
);

CREATE TABLE FactoryRegisterVehicles (
    idFactoryRegisterVehicles CHAR(36) NOT NULL PRIMARY KEY,
    plate VARCHAR(20) NOT NULL,
    correctedPlate VARCHAR(20) NOT NULL DEFAULT '',
    operationType VARCHAR(50) NULL,
    weight VARCHAR(20) NULL,
    operator VARCHAR(100) NULL,
    place VARCHAR(100) NULL,
    Desc_Entidade VARCHAR(150) NULL,
    Codigo_Serie VARCHAR(20) NULL,
    Numero_Doc VARCHAR(20) NULL,
    state INT NOT NULL,
    arriveTime DATETIME NOT NULL,
    loadTime DATETIME NOT NULL,
    finishTime DATETIME NOT NULL
);
