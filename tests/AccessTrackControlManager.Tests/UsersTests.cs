/*
 * Integration tests that drive AccessControlManager and DeviceManager against a test database and
 * FakeTerminal instances listening on local ports. Every test adds its devices with
 * TestDb.AddDevice before it builds the AccessTrack. It then reaches each terminal's
 * DeviceConnection through acTrack.Devs.AllDevices. Next it queues database rows or commands
 * through AllAuxTab.CreateCommand and runs one manager method. Finally it checks the users that
 * GetAllUserInfo reports on the fake terminals, together with the rows left in CommandsDevices,
 * EmployeesDevices, VisitorsDevices and the queue tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AccessLogic;
using DataLayer;
using DeviceConnections;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Employees and visitors on the terminals: send, delete, queues, resync, import, schedules, daily jobs.
    /// </summary>
    public class UsersTests
    {
        private const string SendUser = "add7ddcc-15c5-44a1-a766-b4a42aefc29a";
        private const string DeleteUser = "81cc691b-22a2-4b42-8e55-370511a927bb";
        private const string ImportUsers = "f080e568-b1bc-48ad-a13e-3d2baeed800f";
        private const string ResyncUsers = "bcf25e2a-967d-471a-90cf-af284fcea024";
        private const string Biokey = "e102b72f-02dc-4c99-8a80-b21f29e6879f";
        private const string Suprema = "9db46876-3e0e-4546-9180-c02a9e4c9180";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own DataLayerAccess
        /// and a fresh run of the constructor's table clear.
        /// </summary>
        private readonly DataLayerAccess _db = TestDb.DataLayer();

        public UsersTests()
        {
            // Every table these tests write is emptied first. Without this, rows left by an
            // earlier test would change totals such as SUM(executed) on CommandsDevices or the
            // COUNT(*) checks on the link tables.
            TestDb.Clear("CommandsDevices", "Devices", "Employees", "Visitors", "EmployeesRfidCards", "FingerPrints", "Faces", "EmployeesSchedules",
                "VisitorsSchedules", "VisitorCardRequisition", "VisitorsAcounts", "TaskManagement", "EmployeesDevices", "VisitorsDevices", "TimeZones",
                "EmployeesToDelete", "EmployeesToReactivate", "UsersToProcess", "AccessZones", "AccessZonesDevices", "PushServerLicence", "VisitorsPrintTickets", "DevicesRestrictTimezones",
                "GroupsVisitors", "GroupsSchedules");
        }

        #region Helpers

        private string Add(string sql, params object[] values)
        {
            string id = Guid.NewGuid().ToString();
            _db.ExecuteNonQuery(sql, new object[] { id }.Concat(values).ToArray());
            return id;
        }

        private static DeviceConnection Terminal(AccessTrack acTrack, string idDevice)
        {
            // AllDevices is indexed by device id. The cast to DeviceConnection exposes
            // SetUserInfo, GetAllUserInfo and the other calls the tests make directly on a
            // terminal.
            return (DeviceConnection)acTrack.Devs.AllDevices[idDevice];
        }

        private static Dictionary<int, DataRow> UsersIn(DeviceConnection terminal)
        {
            // Keys each user row by dwEnrollNumber as an int, so assertions can read users[5].
            // ToDictionary throws if the terminal ever reports the same number twice.
            return terminal.GetAllUserInfo(true, true, false).Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["dwEnrollNumber"]));
        }

        private object Scalar(string sql, params object[] values)
        {
            return _db.ExecuteScalar(sql, values);
        }

        #endregion

        [Fact]
        public void SendUserCommandPutsEmployeeVisitorAndTaskInTheTerminal()
        {
            using (FakeTerminal fake = new FakeTerminal())
            using (FakeTerminal persona = new FakeTerminal())
            {
                // The two terminals have different model strings; the second one is the terminal
                // that the schedule rule in the comment further down is about.
                string idDevice = TestDb.AddDevice("T1", fake.Port, "iCLock880");
                string idPersona = TestDb.AddDevice("T2", persona.Port, "DigitalPersona");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                string idTz = Add("INSERT INTO TimeZones (idTimeZones, number) VALUES (@p0, 3)");
                string idAna = AccessRows.AddEmployee(5);
                Add("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number) VALUES (@p0, @p1, '123456')", idAna);
                // Two templates are added, one for each fingerprint type constant. The check on
                // fingers later expects only the finger 6 template on this terminal, so the second
                // template is not sent there.
                Add("INSERT INTO FingerPrints (idFingerPrints, idEmployees, idFingerPrintType, fingerIndex, tmpData, tmpLength) VALUES (@p0, @p1, @p2, 6, 'AQID', 4)", idAna, Biokey);
                Add("INSERT INTO FingerPrints (idFingerPrints, idEmployees, idFingerPrintType, fingerIndex, tmpData, tmpLength) VALUES (@p0, @p1, @p2, 7, 'BAUG', 4)", idAna, Suprema);
                Add("INSERT INTO Faces (idFaces, idEmployees, faceIndex, tmpData, tmpLength) VALUES (@p0, @p1, 50, 'RkFDRQ==', 8)", idAna);
                AccessRows.AddSchedule("EmployeesSchedules", idAna, idDevice, idTz);
                string idRui = AccessRows.AddVisitor(7);
                Add("INSERT INTO VisitorCardRequisition (idVisitorCardRequisition, idVisitors, cardNumber, date) VALUES (@p0, @p1, '777', NOW())", idRui);
                AccessRows.AddSchedule("VisitorsSchedules", idRui, idDevice, idTz);
                Add("INSERT INTO TaskManagement (idTaskManagement, code, name, card) VALUES (@p0, '9', 'Limpeza', '999')");
                // The command parameters are pipe-separated, and the first field is the user
                // number (5, 7, 9, 8 and 6 are the keys read back later). The 15 in the employee's
                // command is the value later read back as doorsInBio in EmployeesDevices.
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, SendUser, "5|true|true|true|true|true|0|15|false", "", "Enviar funcionário");
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, SendUser, "7|false|true|true|false|true|99|0|false", "", "Enviar visitante");
                // Number 9 matches the TaskManagement code '9', and the check expects users[9] as
                // "Limpeza|999". The same send command therefore also resolves task codes to a
                // name and card.
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, SendUser, "9|false|false|false|false|false|98|0|false", "", "Enviar tarefa");
                // Visitor 8 has the schedule of its first group here; its second group has one on another terminal only.
                string idLia = AccessRows.AddVisitor(8, name: "Lia");
                // Lia is in group g1, whose schedule s1 is on this terminal and runs from two
                // years ago. Group g2's schedule s2 is on the second terminal, runs from one year
                // ago, and must not be used here.
                _db.ExecuteNonQuery(@"INSERT INTO GroupsVisitors (idGroups, idVisitors) VALUES ('g1', @p0), ('g2', @p0);
                    INSERT INTO GroupsSchedules (idGroupsSchedules, idGroups, idDevices, idTimeZones, startDate, endDate)
                    VALUES ('s1', 'g1', @p1, @p2, NOW() - INTERVAL 2 YEAR, NOW() + INTERVAL 2 YEAR), ('s2', 'g2', @p3, @p2, NOW() - INTERVAL 1 YEAR, NOW() + INTERVAL 1 YEAR)",
                    idLia, idDevice, idTz, idPersona);
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, SendUser, "8|false|true|true|false|true|99|0|false", "", "Enviar visitante do grupo");
                // On a DigitalPersona terminal an employee with no schedule in force gets the one that starts later, past ones aside.
                string idEva = AccessRows.AddEmployee(6, name: "Eva");
                _db.ExecuteNonQuery(@"INSERT INTO EmployeesSchedules (idEmployeesSchedules, idEmployees, idDevices, idTimeZones, startDate, endDate)
                    VALUES (UUID(), @p0, @p1, @p2, NOW() - INTERVAL 2 YEAR, NOW() - INTERVAL 1 YEAR), (UUID(), @p0, @p1, @p2, NOW() + INTERVAL 1 MONTH, NOW() + INTERVAL 1 YEAR)",
                    idEva, idPersona, idTz);
                acTrack.Param.AllAuxTab.CreateCommand(idPersona, SendUser, "6|true|true|true|true|true|0|15|false", "", "Enviar funcionário DigitalPersona");

                // One CheckCommands call runs all five queued commands across both terminals.
                manager.CheckCommands();

                Dictionary<int, DataRow> users = UsersIn(Terminal(acTrack, idDevice));
                // The employee's window is expected to be the one AccessRows.AddSchedule writes,
                // one year before and one year after today, in yyyyMMdd form.
                Assert.Equal("Ana|1234|123456|" + DateTime.Today.AddYears(-1).ToString("yyyyMMdd") + "|" + DateTime.Today.AddYears(1).ToString("yyyyMMdd"),
                    string.Join("|", users[5]["name"], users[5]["password"], users[5]["card"], users[5]["startDate"], users[5]["endDate"]));
                DataTable fingers = (DataTable)users[5]["fingers"];
                Assert.Equal("6 AQID", string.Join(",", fingers.Rows.Cast<DataRow>().Select(r => r["fingerIndex"] + " " + r["tmpData"])));
                Assert.Equal("RkFDRQ==", ((DataTable)users[5]["faces"]).Rows[0]["tmpData"]);
                Assert.Equal("Rui|777", users[7]["name"] + "|" + users[7]["card"]);
                Assert.Equal("Limpeza|999", users[9]["name"] + "|" + users[9]["card"]);
                // Two years back is the start of group g1's schedule s1, not g2's one-year window,
                // because s2 belongs to the other terminal.
                Assert.Equal(DateTime.Today.AddYears(-2).ToString("yyyyMMdd"), users[8]["startDate"]);
                // A start one month ahead is the later of Eva's two schedules; the schedule that
                // ended a year ago is passed over.
                Assert.Equal(DateTime.Today.AddMonths(1).ToString("yyyyMMdd"), UsersIn(Terminal(acTrack, idPersona))[6]["startDate"]);
                // Each executed command is marked with executed = 1, so the five commands sum to
                // 5.
                Assert.Equal(5L, Convert.ToInt64(Scalar("SELECT SUM(executed) FROM CommandsDevices")));
                Assert.Equal(15, Convert.ToInt32(Scalar("SELECT doorsInBio FROM EmployeesDevices WHERE idEmployees = @p0 AND idDevices = @p1", idAna, idDevice)));
                // Sending the visitor also records one VisitorsDevices link for Rui.
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM VisitorsDevices WHERE idVisitors = @p0", idRui)));
            }
        }

        [Fact]
        public void DeleteCommandAndQueuesTakeUsersOffTheTerminalsAndSendReactivatedOnesAgain()
        {
            using (FakeTerminal fake = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("T1", fake.Port, "iCLock880");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                DeviceConnection terminal = Terminal(acTrack, idDevice);
                string idAna = AccessRows.AddEmployee(5);
                AccessRows.AddEmployee(6, name: "Rui");
                AccessRows.AddEmployee(7, name: "Eva");
                string idVisitor = AccessRows.AddVisitor(8, name: "Luis");
                // Users 5, 6 and 8 start on the terminal; 7 does not. User 7 can only appear there
                // through the reactivation queue.
                foreach (int number in new[] { 5, 6, 8 })
                {
                    terminal.SetUserInfo(number, "x", "", 0, true, "", true, "", "", "");
                }
                // The link rows give the delete commands something to remove from EmployeesDevices
                // and VisitorsDevices, and the final check expects them gone.
                acTrack.Devs.AddUserToDevice(idDevice, idAna, 0, 0, 1, 0, 0, 0, 0, 1, 5);
                acTrack.Devs.AddVisitorToDevice(idVisitor, idDevice, 0, 0, 0, 0, 0, 0, 0, 1, 8);
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, DeleteUser, "5", "", "Apagar utilizador");
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, DeleteUser, "8", "", "Apagar utilizador");
                // Both queues hold bare numbers, which DeleteUsersFromDevices handles after the
                // commands have run.
                _db.ExecuteNonQuery("INSERT INTO EmployeesToDelete (number) VALUES (6)");
                _db.ExecuteNonQuery("INSERT INTO EmployeesToReactivate (number) VALUES (7)");

                // The order matters. CheckCommands handles the two delete commands (users 5 and
                // 8), and DeleteUsersFromDevices then removes 6 and sends 7 again.
                manager.CheckCommands();
                manager.DeleteUsersFromDevices();

                // Only 7 is left: 5 and 8 were removed by the commands, 6 by the delete queue, and
                // 7 was put back from the reactivate queue with its database name.
                Assert.Equal(new[] { 7 }, UsersIn(terminal).Keys.ToArray());
                Assert.Equal("Eva", UsersIn(terminal)[7]["name"]);
                // Both delete commands count as executed.
                Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT SUM(executed) FROM CommandsDevices")));
                // The four counts add up to zero, which shows that the links and both queues were
                // emptied.
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT (SELECT COUNT(*) FROM EmployeesDevices WHERE idEmployees = @p0) + (SELECT COUNT(*) FROM VisitorsDevices)" +
                    " + (SELECT COUNT(*) FROM EmployeesToDelete) + (SELECT COUNT(*) FROM EmployeesToReactivate)", idAna)));
            }
        }

        [Fact]
        public void ProcessUsersActivatesOrDisablesEachCardInItsZoneAndWritesTheOutcome()
        {
            using (FakeTerminal inZone = new FakeTerminal())
            using (FakeTerminal other = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("Zona", inZone.Port, "iCLock880");
                string idOther = TestDb.AddDevice("Fora", other.Port, "iCLock880");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                // Zone Z1 gets one terminal. The zone coded VAZIA gets none, which is the case the
                // noDevices row tests.
                string idZone = Add("INSERT INTO AccessZones (idAccessZones, code) VALUES (@p0, 'Z1')");
                Add("INSERT INTO AccessZones (idAccessZones, code) VALUES (@p0, 'VAZIA')");
                _db.ExecuteNonQuery("INSERT INTO AccessZonesDevices (idAccessZones, idDevices) VALUES (@p0, @p1)", idZone, idDevice);
                Add("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number) VALUES (@p0, @p1, '100')", AccessRows.AddEmployee(5));
                Add("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number) VALUES (@p0, @p1, '600')", AccessRows.AddEmployee(6, name: "Rui"));
                Add("INSERT INTO VisitorCardRequisition (idVisitorCardRequisition, idVisitors, cardNumber, date) VALUES (@p0, @p1, '700', NOW())", AccessRows.AddVisitor(7, name: "Eva"));
                // Eva is only on the zone terminal. Rui is on both terminals, which lets the check
                // show that the "0" code reaches beyond the zone.
                Terminal(acTrack, idDevice).SetUserInfo(7, "Eva", "", 0, true, "700", true, "", "", "");
                Terminal(acTrack, idOther).SetUserInfo(6, "Rui", "", 0, true, "600", true, "", "", "");
                Terminal(acTrack, idDevice).SetUserInfo(6, "Rui", "", 0, true, "600", true, "", "", "");
                // As traced by the checks below, activeOrDisable 0 sends the card's user to the
                // zone's terminals and 1 takes them off. Card 100 leaves employee 5 on the zone
                // terminal, and card 700 removes visitor 7.
                string sql = "INSERT INTO UsersToProcess (idUsersToProcess, card, code, activeOrDisable) VALUES (@p0, @p1, @p2, @p3)";
                string activate = Add(sql, "100", "Z1", 0);
                string disable = Add(sql, "700", "Z1", 1);
                // With code "0", Rui is removed from the terminal outside Z1 as well, so both
                // terminals end up without user 6.
                string everywhere = Add(sql, "600", "0", 1);
                // The last three rows fail on the card, on the zone code and on the zone with no
                // terminals. Each one still gets its own message written.
                string noUser = Add(sql, "999", "Z1", 0);
                string noZone = Add(sql, "100", "Z9", 0);
                string noDevices = Add(sql, "100", "VAZIA", 0);

                manager.ProcessUsers();

                Assert.Equal(new[] { 5 }, UsersIn(Terminal(acTrack, idDevice)).Keys.ToArray());
                Assert.Empty(UsersIn(Terminal(acTrack, idOther)));
                // The query only matches rows marked deleted = 1, so a row that was not closed out
                // would give a null message.
                Func<string, string> message = id => (string)Scalar("SELECT message FROM UsersToProcess WHERE idUsersToProcess = @p0 AND deleted = 1", id);
                Assert.Equal("Processado como funcionário!", message(activate));
                Assert.Equal("Processado como visitante!", message(disable));
                Assert.Equal("Processado como funcionário!", message(everywhere));
                Assert.Equal("Não foi encontrado utilizador com o respetivo cartão!", message(noUser));
                Assert.Equal("Não foi encontrada a zona de acesso com o respetivo código!", message(noZone));
                Assert.Equal("A zona de acesso não tem terminais associados!", message(noDevices));
                // Nothing is still pending in UsersToProcess after one pass.
                Assert.Equal(0, acTrack.Employees.GetUsersToProcess().Rows.Count);
            }
        }

        [Fact]
        public void ResyncCommandKeepsOnTheTerminalOnlyTheUsersWithScheduleThere()
        {
            using (FakeTerminal fake = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("T1", fake.Port, "iCLock880");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                DeviceConnection terminal = Terminal(acTrack, idDevice);
                string idTz = Add("INSERT INTO TimeZones (idTimeZones, number) VALUES (@p0, 2)");
                // Employee 5 is created with false and has a schedule on this terminal, yet the
                // resync removes it.
                string disabled = AccessRows.AddEmployee(5, false);
                string noSchedule = AccessRows.AddEmployee(6, name: "Rui");
                string kept = AccessRows.AddEmployee(7, name: "Eva");
                AccessRows.AddSchedule("EmployeesSchedules", disabled, idDevice, idTz);
                AccessRows.AddSchedule("EmployeesSchedules", kept, idDevice, idTz);
                // Luis has a schedule but is neither on the terminal nor linked to it; the resync
                // is expected to add him.
                AccessRows.AddSchedule("EmployeesSchedules", AccessRows.AddEmployee(8, name: "Luis"), idDevice, idTz);
                string visitor = AccessRows.AddVisitor(9, name: "Rita");
                string[] onTerminal = { disabled, noSchedule, kept };
                // Each of the three employees is placed on the terminal and linked to it with the
                // same number, 5 + i, giving 5, 6 and 7.
                for (int i = 0; i < onTerminal.Length; i++)
                {
                    terminal.SetUserInfo(5 + i, "x", "", 0, true, "", true, "", "", "");
                    acTrack.Devs.AddUserToDevice(idDevice, onTerminal[i], 0, 0, 0, 0, 0, 0, 0, 1, 5 + i);
                }
                // The visitor is on the terminal and linked, but has no schedule there, so the
                // resync removes it and its link.
                terminal.SetUserInfo(9, "Rita", "", 0, true, "", true, "", "", "");
                acTrack.Devs.AddVisitorToDevice(visitor, idDevice, 0, 0, 0, 0, 0, 0, 0, 1, 9);
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, ResyncUsers, "", "", "Resync");

                manager.CheckCommands();

                // 5 is gone because it was created with false, 6 because it has no schedule, and 9
                // because it is a visitor; 7 is kept and 8 is added.
                Assert.Equal(new[] { 7, 8 }, UsersIn(terminal).Keys.OrderBy(n => n).ToArray());
                Assert.Equal("Luis", UsersIn(terminal)[8]["name"]);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT executed FROM CommandsDevices")));
                // Two links remain, for 7 and 8.
                Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM EmployeesDevices")));
                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM VisitorsDevices")));

                // With the employees' data processed, those without an identity card date are taken off too.
                manager.ProcessUsersOnDevices(true);
                Assert.Empty(UsersIn(terminal));
            }
        }

        [Fact]
        public void ImportCommandMakesTerminalUsersEmployeesOrVisitorsUpToTheLicence()
        {
            using (FakeTerminal fake = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("T1", fake.Port, "iCLock880");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                DeviceConnection terminal = Terminal(acTrack, idDevice);
                // These flags make the import read fingerprint templates and faces as well, which
                // the checks on AQID and RkFDRQ== depend on.
                _db.ExecuteNonQuery("UPDATE Devices SET getFingerPrints = 1, getFaces = 1 WHERE idDevices = @p0", idDevice);
                // Luis already exists as employee 8 and Eva as visitor 7. The terminal holds 5, 6,
                // 7 and 8, so only 5 and 6 are unknown.
                string idLuis = AccessRows.AddEmployee(8, name: "Luis");
                string idEva = AccessRows.AddVisitor(7, name: "Eva");
                terminal.SetUserInfo(5, "Ana", "1234", 0, true, "555", true, "", "", "");
                terminal.SetEnrollData(5, 6, 1, "AQID", -1);
                terminal.SetFace(1, 5, 50, "RkFDRQ==", 8);
                terminal.SetUserInfo(6, "Rui", "", 0, true, "", true, "", "", "");
                terminal.SetUserInfo(7, "Eva", "77", 0, true, "777", true, "", "", "");
                terminal.SetUserInfo(8, "Luis", "4321", 0, true, "", true, "", "", "");
                // The first argument is 2. Luis already exists and Ana is created, which makes two
                // employees, and Rui (6) is left out: the Employees check expects "5 8".
                manager.UpdatePushServerLicence(2, 0);
                acTrack.Param.AllAuxTab.CreateCommand(idDevice, ImportUsers, "0|true|true", "", "Importar");

                manager.CheckCommands();

                Assert.Equal("5 8", string.Join(" ", acTrack.DataLayer.GetDataTable("SELECT number FROM Employees ORDER BY number").Rows.Cast<DataRow>().Select(r => r["number"])));
                string idAna = acTrack.Employees.GetIdEmployee(5, true);
                Assert.Equal("555", acTrack.Cards.GetEmployeeRFID_Card(idAna, true).Rows[0]["number"]);
                Assert.Equal("AQID", acTrack.FingerPrints.GetEmployeeFingerPrint(idAna).Rows[0]["tmpData"]);
                Assert.Equal("RkFDRQ==", acTrack.Faces.GetEmployeeFace(idAna).Rows[0]["tmpData"]);
                // An existing employee takes the password stored on the terminal.
                Assert.Equal("4321", acTrack.Employees.GetEmployee(idLuis, false).Rows[0]["password"]);
                // The existing visitor takes the card number from the terminal.
                Assert.Equal("777", acTrack.Visitors.VisitorAlreadyHasCard(idEva));
                // One link each for employees 5 and 8 on this device.
                Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM EmployeesDevices WHERE idDevices = @p0", idDevice)));
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM VisitorsDevices WHERE idVisitors = @p0", idEva)));
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT executed FROM CommandsDevices")));
            }
        }

        [Fact]
        public void ScheduleJobsSendTheTimeZoneNumbersToTheTerminals()
        {
            using (FakeTerminal zk = new FakeTerminal())
            using (FakeTerminal zk2 = new FakeTerminal())
            using (FakeTerminal inbio = new FakeTerminal())
            {
                string idZk = TestDb.AddDevice("ZK", zk.Port, "iCLock880");
                string idZk2 = TestDb.AddDevice("ZK2", zk2.Port, "iCLock880");
                string idInbio = TestDb.AddDevice("C3", inbio.Port, "inBioC3");
                _db.ExecuteNonQuery("UPDATE Devices SET type = '57da021f-b2a9-4104-93c2-f4a38d73524b' WHERE idDevices = @p0", idInbio);
                AccessTrack acTrack = TestDb.NewAccessTrack();
                DeviceManager deviceManager = new DeviceManager(acTrack);
                string idTz = Add("INSERT INTO TimeZones (idTimeZones, number) VALUES (@p0, 3)");
                string idAna = AccessRows.AddEmployee(5);
                string idEva = AccessRows.AddVisitor(7, name: "Eva");
                AccessRows.AddSchedule("EmployeesSchedules", idAna, idInbio, idTz);
                // The terminal walked first is restricted to time zone 9; the one after it keeps the employee's own number.
                string idFirst = acTrack.Devs.AllDevices.Keys.Cast<string>().First(k => k == idZk || k == idZk2);
                // The enumeration order of AllDevices decides which terminal is walked first, so
                // the roles of the restricted terminal and the other terminal are set after
                // reading that order.
                string idOther = idFirst == idZk ? idZk2 : idZk;
                FakeTerminal first = idFirst == idZk ? zk : zk2, other = idFirst == idZk ? zk2 : zk;
                // The inner Add creates time zone number 9, and its id is bound as @p2 of the
                // restriction row on the first terminal.
                Add("INSERT INTO DevicesRestrictTimezones (idDevicesRestrictTimezones, idDevices, idTimeZones) VALUES (@p0, @p1, @p2)",
                    idFirst, Add("INSERT INTO TimeZones (idTimeZones, number) VALUES (@p0, 9)"));
                // Ana is placed only on the other terminal, yet both terminals receive SetUserTZ.
                Terminal(acTrack, idOther).SetUserInfo(5, "Ana", "", 0, true, "", true, "", "", "");

                // SetUserSchedule sends SetUserTZ to both terminals. The restricted one gets 9,
                // and the other gets 3, the number of idTz.
                deviceManager.SetUserSchedule(idTz, idAna);
                Assert.Equal("SetUserTZ|5|9", first.WaitFor("SetUserTZ"));
                Assert.Equal("SetUserTZ|5|3", other.WaitFor("SetUserTZ"));
                Assert.True(deviceManager.ChangeDeviceTimezone(idOther, idTz));
                // The earlier WaitFor already saw one "SetUserTZ|5|3", so a count of 2 shows that
                // ChangeDeviceTimezone sent it again.
                TestDb.Eventually(() => other.Received.Count(l => l == "SetUserTZ|5|3") == 2, "the second SetUserTZ|5|3");

                // Ana's schedules in force now on the third device are passed in as they are to
                // ScheduleToInBio.
                DataTable schedules = acTrack.Schedules.GetTimeZonesEmployeesSchedulesFromEmployeeAndDeviceAndDate(idAna, DateTime.Now, idInbio);
                deviceManager.ScheduleToInBio(Terminal(acTrack, idInbio), idAna, 5, 15, idTz, schedules);
                deviceManager.ScheduleToInBioVisitor(Terminal(acTrack, idInbio), idEva, 7, 2, idTz);
                deviceManager.importerInBioSchedule();
                // The fields are user number, time zone number 3 and the door value passed in: 15
                // for Ana and 2 for Eva.
                Assert.Equal("SetUserAuthorize|5|3|15", inbio.WaitFor("SetUserAuthorize|5"));
                Assert.Equal("SetUserAuthorize|7|3|2", inbio.WaitFor("SetUserAuthorize|7"));
            }
        }

        [Fact]
        public void DailyTicketsCleanAndPosSyncKeepTheirTables()
        {
            AccessTrack acTrack = TestDb.NewAccessTrack();
            AccessControlManager manager = new AccessControlManager(acTrack);
            string sql = "INSERT INTO VisitorsPrintTickets (idVisitorsPrintTickets, ticketNumber, idDevices, idVisitors, datePrint) VALUES (@p0, @p1, 'd', 'v', @p2)";
            // The ticket from yesterday is removed and today's is kept; the check reads back the
            // id of today's ticket.
            Add(sql, "560000000017", DateTime.Now.AddDays(-1));
            string today = Add(sql, "560000000024", DateTime.Now);
            DataLayerAccess pos = TestDb.DataLayer();
            // A second DataLayerAccess points at PosConnSQLServer, so the Users table that is read
            // here lives in that database.
            pos.ConnectionString = acTrack.DataLayer.PosConnSQLServer;
            pos.ExecuteNonQuery("DELETE FROM Users");
            // The stale name for number 5 is expected to be replaced by Ana after the sync.
            pos.ExecuteNonQuery("INSERT INTO Users (number, name) VALUES (5, 'Old name')");
            Add("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number) VALUES (@p0, @p1, '123')", AccessRows.AddEmployee(5));
            // Employee 6 is created with false and is still synced, with an empty card and enable
            // False.
            AccessRows.AddEmployee(6, false, name: "Rui");

            manager.CleanDailyVisitorsTickets();
            manager.SyncPOSUsers();

            Assert.Equal(today, Scalar("SELECT idVisitorsPrintTickets FROM VisitorsPrintTickets"));
            // Each row is written as "number name card enable". The double space in Rui's row is
            // his empty card.
            Assert.Equal("5 Ana 123 True|6 Rui  False", string.Join("|", pos.GetDataTable("SELECT number, name, card, enable FROM Users ORDER BY number").Rows
                .Cast<DataRow>().Select(r => r["number"] + " " + r["name"] + " " + r["card"] + " " + r["enable"])));
        }
    }
}
