/*
 * xUnit tests that run the access control flow end to end. Each test first writes devices, doors,
 * people and schedules through TestDb, AccessRows and the helpers below, and registers a
 * FakeTerminal or FakeHttpDevice as a device on its own port. Only then does it build an
 * AccessControlManager from a new AccessTrack. It then sends terminal lines such as VERIFY, CARD,
 * KEY, BUTTON and TAG, or posts ATTLOG lines to a push port, and checks the lines the terminal
 * gets back (UnlockDoor, WriteToLCD) and the rows written to Moviments, VisitorsMoviments and
 * related tables. Most checks wait through TestDb.Eventually, which takes a condition and a name
 * for the wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AccessLogic;
using DataLayer;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// The terminals' events, from the program's start: access decided, relay opened or not, movement written.
    /// </summary>
    public class AccessFlowTests
    {
        /// <summary>
        /// The movimentType value counted as a granted movement, both in Moviments and in
        /// VisitorsMoviments; denials are matched by their movimentMotive text instead.
        /// </summary>
        private const string Granted = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
        /// <summary>
        /// Used by the helpers and assertions for setup inserts and counts; it is initialised again
        /// for each test, since xUnit builds a new instance per test.
        /// </summary>
        private readonly DataLayerAccess _db = TestDb.DataLayer();
        private readonly string _allDay;

        /// <summary>
        /// Runs before every test: clearing every table the tests touch, Parameters included, keeps
        /// rows and settings such as timeBetweenMovs or AntiPassbackEmployees from leaking into the
        /// next test; the all-day time zone is then made afresh and its id kept for the schedules.
        /// </summary>
        public AccessFlowTests()
        {
            TestDb.Clear("Devices", "Doors", "Gates", "DevicesInbioConfigurations", "DevicesTickets", "DevicesAlerts", "DevicesRestrictTimezones",
                "Employees", "EmployeesTags", "EmployeesRfidCards", "Visitors", "VisitorCardRequisition", "VisitorsPrintTickets", "VisitorsPrintTicketsLastNumber",
                "TimeZones", "TimeZonesSchedules", "EmployeesSchedules", "VisitorsSchedules", "Groups", "GroupsEmployees", "GroupsVisitors", "Holidays",
                "Parameters", "Moviments", "MovimentsLogs", "VisitorsMoviments", "VisitorsMovimentsLogs", "AccessZones", "AccessZonesDevices");
            _allDay = AccessRows.AddTimeZone("00:00", "23:59");
        }

        #region Helpers

        private int Count(string sql, params object[] values)
        {
            return Convert.ToInt32(_db.ExecuteScalar(sql, values));
        }

        /// <summary>
        /// A prefix match over every line the terminal has received so far, so "UnlockDoor|" counts
        /// all openings whatever follows it.
        /// </summary>
        private static int Lines(FakeTerminal terminal, string prefix)
        {
            return terminal.Received.Count(l => l.StartsWith(prefix));
        }

        // An employee (number) with a schedule on the devices, all day.
        private string Employee(int number, params string[] idDevices)
        {
            string id = AccessRows.AddEmployee(number);
            // Each device gets its own EmployeesSchedules row with the all-day zone; with no
            // devices the employee is created without any schedule.
            foreach (string idDevice in idDevices)
            {
                AccessRows.AddSchedule("EmployeesSchedules", id, idDevice, _allDay);
            }
            return id;
        }

        /// <summary>
        /// doorType, doorMovimentType (AccessRows.Entry or Exit) and relayNumber come straight from
        /// the arguments, and the key is made by the database with UUID().
        /// </summary>
        private void Door(string idDevice, int doorType, string direction, int relay)
        {
            _db.ExecuteNonQuery("INSERT INTO Doors (idDoors, idDevices, doorType, doorMovimentType, relayNumber) VALUES (UUID(), @p0, @p1, @p2, @p3)", idDevice, doorType, direction, relay);
        }

        #endregion

        /// <summary>
        /// One iCLock880 device and four users: ana (5) with a schedule, 6 disabled but scheduled,
        /// visitor 7 with a schedule, and -1 with no row at all; timeBetweenMovs is 5.
        /// </summary>
        [Fact]
        public void VerifyOnAZKTecoTerminalGrantsDeniesAndHandlesVisitorsUnknownAndRepeatedMoves()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("zk", terminal.Port, "iCLock880");
                string ana = Employee(5, idDevice);
                // Number 6 has a schedule but enable false, so its denial comes from the disabled
                // flag and not from a missing schedule.
                AccessRows.AddSchedule("EmployeesSchedules", AccessRows.AddEmployee(6, enable: false), idDevice, _allDay);
                AccessRows.AddSchedule("VisitorsSchedules", AccessRows.AddVisitor(7), idDevice, _allDay);
                AccessRows.SetParameter("timeBetweenMovs", "5");
                // Built after all rows exist and kept in no variable; from here on the test only
                // watches the terminal and the tables.
                new AccessControlManager(TestDb.NewAccessTrack());

                // The field after VERIFY is the user number, 5 here for ana; the other fields are
                // the same in every VERIFY line of this file.
                terminal.Send("VERIFY|5|1|0|1|0");
                Assert.NotNull(terminal.WaitFor("UnlockDoor|"));
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND movimentType = @p1", ana, Granted) == 1, "granted movement");

                terminal.Send("VERIFY|6|1|0|1|0");
                // Matched on the exact motive text, so the expected string must stay identical to
                // what the code writes.
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE movimentMotive = 'Acesso Negado: utilizador inativo ou sem acesso'") == 1, "denied movement");

                terminal.Send("VERIFY|7|1|0|1|0");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM VisitorsMoviments WHERE movimentType = @p0", Granted) == 1, "visitor movement");
                // Two, because ana's opening already counted one; the visitor's grant opens the
                // relay as well.
                TestDb.Eventually(() => Lines(terminal, "UnlockDoor|") == 2, "visitor's relay");

                // User -1 has no row anywhere, so the only sign it was handled is a WriteToLCD
                // line beyond the ones counted now.
                int lcdLines = Lines(terminal, "WriteToLCD|");
                terminal.Send("VERIFY|-1|1|0|1|0");
                TestDb.Eventually(() => Lines(terminal, "WriteToLCD|") > lcdLines, "unknown user processed");

                // Worked numbers: after ana's second reading, Moviments plus VisitorsMoviments
                // must total 3 (ana's first grant, the denial of 6 and visitor 7). Meanwhile
                // MovimentsLogs holds 2 rows for ana and the terminal shows 3 openings. So with
                // timeBetweenMovs at 5 the repeat opens and is logged but adds no movement, and -1
                // added none either.
                Thread.Sleep(1100);
                terminal.Send("VERIFY|5|1|0|1|0");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM MovimentsLogs WHERE idEmployees = @p0", ana) == 2, "second reading");
                TestDb.Eventually(() => Lines(terminal, "UnlockDoor|") == 3, "second opening");
                Assert.Equal(3, Count("SELECT COUNT(*) FROM Moviments") + Count("SELECT COUNT(*) FROM VisitorsMoviments"));
            }
        }

        /// <summary>
        /// Three device kinds in one run: Anviz and Virdi are expected to open a relay, while
        /// Suprema is only expected to write a movement.
        /// </summary>
        [Fact]
        public void VerifyFromAnvizA500AndTheVirdiServerOpensTheRelayAndTheSupremaServerWritesTheMove()
        {
            using (FakeTerminal anviz = new FakeTerminal())
            using (FakeTerminal virdi = new FakeTerminal())
            using (FakeTerminal suprema = new FakeTerminal())
            {
                string idAnviz = TestDb.AddDevice("b-anviz", anviz.Port, "ANVIZ_M2");
                string idVirdi = TestDb.AddDevice("c-virdi", virdi.Port, "VIRDI");
                string idSuprema = TestDb.AddDevice("a-suprema", suprema.Port, "HorusFMini");
                // The Virdi device gets machineNumber 77 and the Suprema one the AdmsSuprema track
                // type; the rest of each row is as AddDevice leaves it.
                _db.ExecuteNonQuery("UPDATE Devices SET machineNumber = 77 WHERE idDevices = @p0", idVirdi);
                _db.ExecuteNonQuery("UPDATE Devices SET timeTrackDevicesType = 'AdmsSuprema' WHERE idDevices = @p0", idSuprema);
                string ana = Employee(5, idAnviz, idVirdi, idSuprema);
                new AccessControlManager(TestDb.NewAccessTrack());

                anviz.Send("VERIFY|5|1|0|1|0");
                Assert.NotNull(anviz.WaitFor("UnlockDoor|"));
                // Keeps the next reading of user 5, on another device, more than a second after
                // the one before.
                Thread.Sleep(1100);
                virdi.Send("VERIFY|5|1|0|1|0");
                Assert.NotNull(virdi.WaitFor("UnlockDoor|"));
                Thread.Sleep(1100);
                suprema.Send("VERIFY|5|1|0|1|0");
                // The Suprema movement has a movimentType other than Granted and is only checked
                // to exist, so a count above one also passes.
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND idDevices = @p1 AND movimentType = '47dbbf47-5a16-4c7b-85eb-f85f88e83cce'", ana, idSuprema) > 0, "Suprema entry");
                // Exactly one granted movement each for Anviz and Virdi.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Moviments WHERE movimentType = @p0 AND idDevices IN (@p1, @p2)", Granted, idAnviz, idVirdi));
            }
        }

        [Fact]
        public void VerifyOnAC3ThatKeepsTheDecisionWritesTheDoorsDeviceClassification()
        {
            using (FakeTerminal c3 = new FakeTerminal())
            {
                string idC3 = TestDb.AddDevice("c3", c3.Port, "C3");
                // Even with mustProcessMoviments set to 0, one movement for ana is still expected.
                _db.ExecuteNonQuery("UPDATE Devices SET type = '304014cd-fdd7-4996-ad41-fdcd0e1455f0', mustProcessMoviments = 0 WHERE idDevices = @p0", idC3);
                // Door 1 is an access device that is not a time door.
                _db.ExecuteNonQuery("INSERT INTO DevicesInbioConfigurations (idDevicesInbioConfigurations, idDevices, doorNumber, isTimeDoor, isAccessDevice) VALUES (UUID(), @p0, 1, 0, 1)", idC3);
                // Door type -1, entry, relay 1; no UnlockDoor line is awaited in this test.
                Door(idC3, -1, AccessRows.Entry, 1);
                string ana = Employee(5, idC3);
                new AccessControlManager(TestDb.NewAccessTrack());

                c3.Send("VERIFY|5|1|0|1|0");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0", ana) == 1, "the movement");
                // Reads the isAccessDevice column of ana's single movement, which must be 1,
                // matching the door 1 configuration row above.
                Assert.Equal(1, Count("SELECT isAccessDevice FROM Moviments WHERE idEmployees = @p0", ana));
            }
        }

        /// <summary>
        /// Runs once for each device type string, and both must give the same lines and rows.
        /// </summary>
        [Theory]
        [InlineData("ControlCardKimaldi")]
        [InlineData("KIMALDI")]
        public void KimaldiCardOfAnEmployeeOpensTheDoorAndABarcodeTicketEntersOnce(string devicesType)
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("kimaldi", terminal.Port, devicesType);
                // Entry door on relay 2, exit door on relay 3; the openings below are matched on
                // UnlockDoor|5|2, which ends in the entry door's relay.
                Door(idDevice, 1, AccessRows.Entry, 2);
                Door(idDevice, 2, AccessRows.Exit, 3);
                string ana = Employee(5, idDevice);
                _db.ExecuteNonQuery("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number, active) VALUES (UUID(), @p0, '123456', 1)", ana);
                string ticketVisitor = AccessRows.AddVisitor(8);
                // A ticket for visitor 8 on this device, printed now with no alreadyEnter set;
                // visitor 8 is given no schedule here.
                _db.ExecuteNonQuery("INSERT INTO VisitorsPrintTickets (idVisitorsPrintTickets, ticketNumber, idDevices, idVisitors, datePrint) VALUES (UUID(), '5600000000017', @p0, @p1, NOW())", idDevice, ticketVisitor);
                AccessTrack acTrack = TestDb.NewAccessTrack();
                // Set on the AccessTrack's DataLayer before the manager is built from that
                // AccessTrack.
                acTrack.DataLayer.VerifyQualeno = true;
                new AccessControlManager(acTrack);

                // An unknown card is denied: the LCD goes back to its message, nothing opens.
                terminal.Send("CARD|999999|2");
                Assert.NotNull(terminal.WaitFor("WriteToLCD|0|0|"));
                // Nothing opened for the unknown card; the LCD line above is all it produces.
                Assert.Equal(0, Lines(terminal, "UnlockDoor|"));

                terminal.Send("CARD|123456|1");
                // Card 123456 belongs to ana, and the awaited opening ends in 2, the entry door's
                // relay.
                Assert.NotNull(terminal.WaitFor("UnlockDoor|5|2"));
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND movimentType = @p1", ana, Granted) == 1, "employee movement");

                terminal.Send("CARD|5600000000017|1");
                // The ticket barcode opens the same entry relay, giving two UnlockDoor|5|2 lines,
                // and its VisitorsPrintTickets row is expected to get alreadyEnter = 1.
                TestDb.Eventually(() => Lines(terminal, "UnlockDoor|5|2") == 2, "ticket opening");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM VisitorsPrintTickets WHERE alreadyEnter = 1") == 1, "ticket entered");
                terminal.Send("CARD|5600000000017|1");
                // The second use of the same ticket is written as a denied repeated entry for
                // visitor 8. Openings stay at 2: the card's and the ticket's first use.
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM VisitorsMoviments WHERE idVisitors = @p0 AND movimentMotive = 'Acesso Negado: entrada repetida'", ticketVisitor) == 1, "dual entry");
                Assert.Equal(2, Lines(terminal, "UnlockDoor|"));
            }
        }

        /// <summary>
        /// Keyboard entry of a number and then a password, done twice: the round with 1234 is
        /// expected to open, the round with 9999 to be refused.
        /// </summary>
        [Theory]
        [InlineData("KimaldiKeyboard")]
        [InlineData("KIMALDI_KEYBOARD_T9")]
        public void KimaldiKeyboardNumberAndPasswordGrantAndAWrongPasswordIsDenied(string devicesType)
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("keyboard", terminal.Port, devicesType);
                _db.ExecuteNonQuery("UPDATE Devices SET autenticationType = 'MATRICULA' WHERE idDevices = @p0", idDevice);
                Door(idDevice, 1, AccessRows.Entry, 1);
                string ana = Employee(5, idDevice);
                new AccessControlManager(TestDb.NewAccessTrack());

                string[] passwords = { "1234", "9999" };
                // Each round sends the same LCD prompts again, so round r waits for the r-th copy
                // of each line rather than for the first.
                for (int round = 1; round <= 2; round++)
                {
                    terminal.Send("KEY|5");
                    TestDb.Eventually(() => Lines(terminal, "WriteToLCD|1|0|5") == round, "number");
                    terminal.Send("KEY|ENTER");
                    TestDb.Eventually(() => Lines(terminal, "WriteToLCD|0|0|Introduza Password") == round, "password asked");
                    for (int i = 1; i <= 4; i++)
                    {
                        // passwords[round - 1][i - 1] is the i-th digit, 1 to 4, of that round's
                        // password.
                        terminal.Send("KEY|" + passwords[round - 1][i - 1]);
                        string stars = "WriteToLCD|1|0|" + new string('*', i);
                        // An exact match instead of Lines, since the one-star prefix would also
                        // count the lines with two, three or four stars.
                        TestDb.Eventually(() => terminal.Received.Count(l => l == stars) == round, "key " + i);
                    }
                    terminal.Send("KEY|ENTER");
                    TestDb.Eventually(() => Lines(terminal, "WriteToLCD|0|0|Introduza Numero") == round, "default message");
                }
                // Only one opening on relay 1 and one granted movement across both rounds, which
                // is how the refusal of 9999 shows.
                Assert.Equal(1, Lines(terminal, "UnlockDoor|5|1"));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND movimentType = @p1", ana, Granted));
            }
        }

        /// <summary>
        /// Buttons 1 and 100 each print a visitor ticket, and 1000 raises the emergency alert. All
        /// three go to one ControlCardKimaldi device whose DevicesTickets row names a printer for
        /// each of three buttons.
        /// </summary>
        [Fact]
        public void KimaldiButtonsPrintAVisitorTicketAndTheEmergencyKeyWritesAnAlert()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("printer", terminal.Port, "ControlCardKimaldi");
                _db.ExecuteNonQuery("INSERT INTO DevicesTickets (idDevicesTickets, idDevices, printerDriver, printerNameButton1, printerNameButton2, printerNameButton3, templateLocation) VALUES (UUID(), @p0, 'drv', 'p1', 'p2', 'p3', 't')", idDevice);
                new AccessControlManager(TestDb.NewAccessTrack());

                terminal.Send("BUTTON|1");
                // The ticket's visitor is expected to be a new Visitors row whose name equals the
                // ticket number.
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM VisitorsPrintTickets t JOIN Visitors v ON v.idVisitors = t.idVisitors WHERE t.idDevices = @p0 AND v.name = t.ticketNumber", idDevice) == 1, "first ticket");
                terminal.Send("BUTTON|100");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM VisitorsPrintTickets") == 2, "second ticket");
                terminal.Send("BUTTON|1000");
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM DevicesAlerts WHERE idDevices = @p0 AND message LIKE 'Foi ativada a chave de emergência no terminal printer%'", idDevice) == 1, "alert");
                // Two visitors, one per printed ticket, and none from the alert.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Visitors"));
                // Both ticket numbers are fixed and compared in ticketNumber order.
                Assert.Equal(new[] { "5600000000007", "5600000000014" }, _db.GetDataTable("SELECT ticketNumber FROM VisitorsPrintTickets ORDER BY ticketNumber").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray());
            }
        }

        /// <summary>
        /// The ADMS device is registered on a free port that serves as the push target. A
        /// FakeHttpDevice takes the relay device's part and records the request paths it receives.
        /// </summary>
        [Fact]
        public void AdmsPushOfAnEmployeeQrCodeOrAVisitorCardOpensTheConfiguredRelay()
        {
            using (FakeHttpDevice relayDevice = new FakeHttpDevice())
            {
                int pushPort = TestDb.FreePort();
                string idAdms = TestDb.AddDevice("adms", pushPort, "iCLock880");
                string idRelay = TestDb.AddDevice("relays", relayDevice.Port, "iCLock880");
                // serialNumber SN1 is the SN that Push sends, and the push server looks the device
                // up by it.
                _db.ExecuteNonQuery("UPDATE Devices SET isAdms = 1, serialNumber = 'SN1', type = '304014cd-fdd7-4996-ad41-fdcd0e1455f0' WHERE idDevices = @p0", idAdms);
                _db.ExecuteNonQuery("UPDATE Devices SET enable = 0, releaseTime = 1 WHERE idDevices = @p0", idRelay);
                // Door 1 of the ADMS device opens relay 1 of the relay device on entry and relay 2
                // on exit, both on idRelay.
                _db.ExecuteNonQuery("INSERT INTO DevicesInbioConfigurations (idDevicesInbioConfigurations, idDevices, doorNumber, idDevicesEntry, relayDevicesEntry, idDevicesExit, relayDevicesExit) VALUES (UUID(), @p0, 1, @p1, 1, @p1, 2)",
                    idAdms, idRelay);
                string ana = Employee(5, idAdms);
                string visitor = AccessRows.AddVisitor(7);
                AccessRows.AddSchedule("VisitorsSchedules", visitor, idAdms, _allDay);
                // Card 999 is requested for the visitor, and the second push sends it as the PIN.
                _db.ExecuteNonQuery("INSERT INTO VisitorCardRequisition (idVisitorCardRequisition, idVisitors, cardNumber, date) VALUES (UUID(), @p0, '999', NOW())", visitor);
                new AccessControlManager(TestDb.NewAccessTrack());

                // ATTLOG fields are tab-separated: PIN, time, status and more. PIN 5 is ana's
                // number, and status 0 is expected to pick entry relay 1. The time uses the format
                // the push server parses, yyyy-MM-dd HH:mm:ss; any other format would make it drop
                // the line.
                Push(pushPort, "5\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t0\t15\t0");
                TestDb.Eventually(() => relayDevice.Requests.Exists(r => r.StartsWith("/relays.cgi?relay=1")), "employee's relay");
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND movimentType = @p1", ana, Granted));

                // Card 999 with status 1 is expected to take exit relay 2 and write a granted
                // visitor movement.
                Push(pushPort, "999\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t1\t15\t0");
                TestDb.Eventually(() => relayDevice.Requests.Exists(r => r.StartsWith("/relays.cgi?relay=2")), "visitor's relay");
                Assert.Equal(1, Count("SELECT COUNT(*) FROM VisitorsMoviments WHERE idVisitors = @p0 AND movimentType = @p1", visitor, Granted));

                // The relay device goes off before the relay is closed a second later: the failed close is logged.
                log4net.Appender.MemoryAppender log = new log4net.Appender.MemoryAppender();
                // A MemoryAppender on the log4net root logger collects every logged event until it
                // is removed.
                log4net.Repository.Hierarchy.Logger root = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;
                root.AddAppender(log);
                relayDevice.Dispose();
                TestDb.Eventually(() => log.GetEvents().Any(e => e.RenderedMessage.Contains("Close device failed")), "the failed close");
                root.RemoveAppender(log);
            }
        }

        /// <summary>
        /// POSTs the ATTLOG lines to /iclock/cdata as terminal SN1 with Stamp 1. UploadString
        /// throws on an error status, which fails the test at once.
        /// </summary>
        private static void Push(int port, string attlog)
        {
            using (WebClient client = new WebClient())
            {
                client.UploadString("http://127.0.0.1:" + port + "/iclock/cdata?SN=SN1&table=ATTLOG&Stamp=1", attlog);
            }
        }

        /// <summary>
        /// A UHF reader that also opens its own gate, plus an entry door on relay 1; tag E200A1
        /// belongs to ana.
        /// </summary>
        [Fact]
        public void UhfTagOfAnEmployeeOpensTheGateRelayAndWritesTheGateLastOpening()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("uhf", terminal.Port, "UHFREADER200");
                // Gate gate1 sits on this device and is opened by it too; its lastOpen must be set
                // once the tag is granted.
                _db.ExecuteNonQuery("INSERT INTO Gates (idGates, idDevices, idDeviceOpen, relayOpen) VALUES ('gate1', @p0, @p0, '7bb77d99-ad72-4984-829f-302519267a11')", idDevice);
                Door(idDevice, -1, AccessRows.Entry, 1);
                string ana = Employee(5, idDevice);
                _db.ExecuteNonQuery("INSERT INTO EmployeesTags (idEmployeesTags, idEmployees, number) VALUES (UUID(), @p0, 'E200A1')", ana);
                new AccessControlManager(TestDb.NewAccessTrack());

                terminal.Send("TAG|E200A1");
                Assert.NotNull(terminal.WaitFor("UnlockDoor|5|2"));
                TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Gates WHERE lastOpen IS NOT NULL") == 1, "gate last opening");
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND movimentType = @p1", ana, Granted));
            }
        }

        /// <summary>
        /// With AntiPassbackEmployees on, a second entry by ana is denied until ResetAntiPassBack
        /// is sent to the command port.
        /// </summary>
        [Fact]
        public void ResetAntiPassBackOnTheCommandPortAllowsASecondEntry()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("zk", terminal.Port, "iCLock880");
                string ana = Employee(5, idDevice);
                AccessRows.SetParameter("AntiPassbackEmployees", "1");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
                int port = TestDb.FreePort();
                // The command port listens on its own free port and is stopped in finally, even
                // when an assertion fails.
                TcpListener commandPort = Program.StartCommandPort(manager, port);
                try
                {
                    terminal.Send("VERIFY|5|1|0|1|0");
                    Assert.NotNull(terminal.WaitFor("UnlockDoor|"));
                    Thread.Sleep(1100);
                    terminal.Send("VERIFY|5|1|0|1|0");
                    TestDb.Eventually(() => Count("SELECT COUNT(*) FROM Moviments WHERE movimentMotive = 'Acesso Negado: entrada repetida'") == 1, "second entry denied");

                    // The reset must answer True, and after it ana has exactly one movement with
                    // the given idMovimentsDirection.
                    Assert.Equal("True", ProgramTests.Ask(port, "ResetAntiPassBack"));
                    Assert.Equal(1, Count("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0 AND idMovimentsDirection = 'd4a7affe-5bb3-421f-a164-9165291a737f'", ana));
                    Thread.Sleep(1100);
                    terminal.Send("VERIFY|5|1|0|1|0");
                    // Two openings in all, the first entry and the one after the reset; the denied
                    // entry added none.
                    TestDb.Eventually(() => Lines(terminal, "UnlockDoor|") == 2, "entry after the reset");
                }
                finally
                {
                    commandPort.Stop();
                }
            }
        }
    }
}
