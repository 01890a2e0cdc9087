/*
 * Drives whole parking and gate scenarios end to end. Each test seeds devices and related rows in
 * the test database and points them at fake terminals or a fake HTTP device on the loopback
 * address. It then constructs an AccessControlManager from a fresh AccessTrack, which connects to
 * those fakes. Finally it sends device lines and checks the database and what the fakes received.
 * The constructor empties every table these scenarios touch, so each test starts from the same
 * state. Effects that must appear are awaited with TestDb.Eventually, while fixed sleeps are used
 * where a test checks that something did not change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataLayer;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Parking lots (sensors and LED panels), licence-plate cameras and the PC Box TV.
    /// </summary>
    public class ParkingTests
    {
        private readonly DataLayerAccess _db = TestDb.DataLayer();

        public ParkingTests()
        {
            TestDb.Clear("Devices", "Doors", "ParkingLots", "ParkingLotSensors", "Panels", "ParkingLotsPanels", "Gates", "Employees", "Visitors",
                "TimeZones", "TimeZonesSchedules", "EmployeesSchedules", "VisitorsSchedules", "Holidays", "Parameters", "Moviments", "MovimentsLogs",
                "VisitorsMoviments", "VisitorsMovimentsLogs", "FactoryRegisterVehicles");
        }

        private int Ocupation(string idParkingLots)
        {
            // Reads the stored occupancy of one lot; Convert.ToInt32 accepts whichever numeric
            // type the driver returns.
            return Convert.ToInt32(_db.ExecuteScalar("SELECT actualOcupation FROM ParkingLots WHERE idParkingLots = @p0", idParkingLots));
        }

        [Fact]
        public void KimaldiInputsMoveTheOcupationAndThePanelShowsTheFreePlaces()
        {
            using (FakeTerminal kimaldi = new FakeTerminal())
            using (FakeTerminal panel = new FakeTerminal())
            {
                // The device row carries the fake terminal's port, so the manager's link lands on
                // that fake.
                string idKimaldi = TestDb.AddDevice("Parking", kimaldi.Port, "ControlCardKimaldi");
                _db.ExecuteNonQuery("UPDATE Devices SET isParkingLotControler = 1 WHERE idDevices = @p0", idKimaldi);
                string idLot = Guid.NewGuid().ToString();
                string idPanel = Guid.NewGuid().ToString();
                _db.ExecuteNonQuery("INSERT INTO ParkingLots (idParkingLots, name, maxCapacity, actualOcupation) VALUES (@p0, 'P1', 10, 0)", idLot);
                // Lot P1 holds up to 10 cars; input 1 counts its entries and input 2 its exits.
                _db.ExecuteNonQuery("INSERT INTO ParkingLotSensors (idParkingLotSensors, idDevices, idParkingLots, digitalInput, movDirection) VALUES (UUID(), @p0, @p1, 1, 'Entry'), (UUID(), @p0, @p1, 2, 'Exit')",
                    idKimaldi, idLot);
                // Input 3 is the entry of a second lot, input 4 a sensor of a lot that does not exist.
                string idLot2 = Guid.NewGuid().ToString();
                // P2 has capacity 1, which is used later to show that a full lot ignores a further
                // entry.
                _db.ExecuteNonQuery("INSERT INTO ParkingLots (idParkingLots, name, maxCapacity, actualOcupation) VALUES (@p0, 'P2', 1, 0)", idLot2);
                _db.ExecuteNonQuery("INSERT INTO ParkingLotSensors (idParkingLotSensors, idDevices, idParkingLots, digitalInput, movDirection) VALUES (UUID(), @p0, @p1, 3, 'Entry'), (UUID(), @p0, 'no-lot', 4, 'Entry')",
                    idKimaldi, idLot2);
                // The panel is a separate fake terminal. Two display rows tie it to P1: LIVRES for
                // the OK state and CHEIO for the FULL state.
                _db.ExecuteNonQuery("INSERT INTO Panels (idPanels, ip, port) VALUES (@p0, '127.0.0.1', @p1)", idPanel, panel.Port);
                _db.ExecuteNonQuery(@"INSERT INTO ParkingLotsPanels (idParkingLotsPanels, idParkingLots, idDevices, idPanels, infoDisplay, relayNumber, state)
                    VALUES (UUID(), @p0, @p1, @p2, 'LIVRES', 1, 'OK'), (UUID(), @p0, @p1, @p2, 'CHEIO', 1, 'FULL')", idLot, idKimaldi, idPanel);

                new AccessControlManager(TestDb.NewAccessTrack());
                // With P1 empty, the expected line is the OK text followed by the free places, 10
                // − 0 = 10. The FULL text is never sent.
                Assert.NotNull(panel.WaitFor("SendTextTodisplay|LIVRES 10|Green|1"));
                Assert.DoesNotContain(panel.Received, l => l.Contains("CHEIO"));

                kimaldi.Send("INPUT|1|1");
                TestDb.Eventually(() => Ocupation(idLot) == 1, "an entry");
                // Input 1 returns to 0, and the pause gives the manager time to handle the release
                // before the exit pulse arrives.
                kimaldi.Send("INPUT|1|0");
                Thread.Sleep(300);
                kimaldi.Send("INPUT|2|1");
                // One entry and then one exit bring the count from 1 back to 0.
                TestDb.Eventually(() => Ocupation(idLot) == 0, "an exit");
                // An exit from the empty parking lot is not counted.
                kimaldi.Send("INPUT|2|1");
                Thread.Sleep(300);
                // The repeated exit pulse at zero occupancy leaves the count at 0 instead of going
                // to −1.
                Assert.Equal(0, Ocupation(idLot));

                kimaldi.Send("INPUT|2|0");
                Thread.Sleep(300);
                kimaldi.Send("INPUT|1|1");
                TestDb.Eventually(() => Ocupation(idLot) == 1, "an entry");
                kimaldi.Send("INPUT|1|0");
                Thread.Sleep(300);
                // The sensor of no lot changes no lot; the next entry is the second lot's.
                kimaldi.Send("INPUT|4|1");
                Thread.Sleep(300);
                // Input 4 points at the 'no-lot' id, which has no ParkingLots row. Only P2's count
                // moves on input 3, and P1 stays at the 1 it reached before.
                kimaldi.Send("INPUT|3|1");
                TestDb.Eventually(() => Ocupation(idLot2) == 1, "the second lot's entry");
                Assert.Equal(1, Ocupation(idLot));
                // The second lot holds one car: a further entry is not counted.
                kimaldi.Send("INPUT|3|0");
                Thread.Sleep(300);
                kimaldi.Send("INPUT|3|1");
                Thread.Sleep(300);
                // P2 is already at its capacity of 1, so a fresh entry pulse after the release
                // leaves it at 1.
                Assert.Equal(1, Ocupation(idLot2));
            }
        }

        [Fact]
        public void AVisitorIsLetIntoTheParkingLotOnlyWhileItIsNotFull()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("Parking", terminal.Port, "iCLock880");
                _db.ExecuteNonQuery("UPDATE Devices SET isParkingLotControler = 1 WHERE idDevices = @p0", idDevice);
                string idLot = Guid.NewGuid().ToString();
                // The lot starts full, at 1 of 1.
                _db.ExecuteNonQuery("INSERT INTO ParkingLots (idParkingLots, name, maxCapacity, actualOcupation) VALUES (@p0, 'P1', 1, 1)", idLot);
                _db.ExecuteNonQuery("INSERT INTO ParkingLotSensors (idParkingLotSensors, idDevices, idParkingLots, digitalInput, movDirection) VALUES (UUID(), @p0, @p1, 1, 'Entry')", idDevice, idLot);
                // Visitor 7 may use the device all day, so only the lot's state decides the
                // outcome.
                AccessRows.AddSchedule("VisitorsSchedules", AccessRows.AddVisitor(7), idDevice, AccessRows.AddTimeZone("00:00", "23:59"));
                new AccessControlManager(TestDb.NewAccessTrack());

                terminal.Send("VERIFY|7|1|0|1|0");
                // Waiting just over a second puts the second VERIFY in a later second than the
                // first, which is the window used by the duplicate-log checks in MovimentTests.
                Thread.Sleep(1100);
                // Emptying the lot between the two requests means only the second one can open the
                // door.
                _db.ExecuteNonQuery("UPDATE ParkingLots SET actualOcupation = 0");
                terminal.Send("VERIFY|7|1|0|1|0");
                Assert.NotNull(terminal.WaitFor("UnlockDoor|"));
                Thread.Sleep(300);
                // Exactly one UnlockDoor line shows that the first request, sent while the lot was
                // full, opened nothing.
                Assert.Equal(1, terminal.Received.Count(l => l.StartsWith("UnlockDoor|")));
            }
        }

        [Fact]
        public void PlateWithAccessOpensTheGateRelayAndOthersDoNot()
        {
            using (FakeTerminal camera = new FakeTerminal())
            using (FakeTerminal gate = new FakeTerminal())
            {
                // The event's device is found again by its ip: the camera comes first by name.
                string idCamera = TestDb.AddDevice("A camera", camera.Port, "LPR");
                string idGate = TestDb.AddDevice("Gate", gate.Port, "READER");
                // The Gates row ties decisions made on the camera to the gate device, whose fake
                // terminal should receive the UnlockDoor lines.
                _db.ExecuteNonQuery("INSERT INTO Gates (idGates, idDevices, idDeviceOpen, relayOpen) VALUES (UUID(), @p0, @p1, 'aac4f646-cdd6-443a-90b1-f71b2478bdf0')", idCamera, idGate);
                string allDay = AccessRows.AddTimeZone("00:00", "23:59");
                string idEmployee = AccessRows.AddEmployee(5);
                string idVisitor = AccessRows.AddVisitor(6);
                // Employee 7 has a plate but no schedule, so a read of that plate is denied yet
                // still recorded as a movement.
                string idNoSchedule = AccessRows.AddEmployee(7);
                AccessRows.AddSchedule("EmployeesSchedules", idEmployee, idCamera, allDay);
                AccessRows.AddSchedule("VisitorsSchedules", idVisitor, idCamera, allDay);
                // Employee 5 gets AA-11-BB, and every other employee, here only number 7, gets
                // CC-22-DD.
                _db.ExecuteNonQuery("UPDATE Employees SET plate = CASE number WHEN 5 THEN 'AA-11-BB' ELSE 'CC-22-DD' END");
                _db.ExecuteNonQuery("UPDATE Visitors SET plate = 'VV-33-EE'");
                new AccessControlManager(TestDb.NewAccessTrack());

                // These three reads open nothing: the NO PLATE text, an unknown plate and employee
                // 7's plate. Waiting for employee 7's movement row shows the third read was
                // handled before the next send.
                camera.Send("PLATE|NO PLATE|1.jpg");
                camera.Send("PLATE|ZZ-99-ZZ|2.jpg");
                camera.Send("PLATE|CC-22-DD|3.jpg");
                TestDb.Eventually(() => Convert.ToInt32(_db.ExecuteScalar("SELECT COUNT(*) FROM Moviments WHERE idEmployees = @p0", idNoSchedule)) == 1, "the denied movement");
                camera.Send("PLATE|AA-11-BB|4.jpg");
                // Employee 5 has an all-day schedule on the camera, so the gate receives an
                // unlock.
                Assert.NotNull(gate.WaitFor("UnlockDoor|5|1"));
                camera.Send("PLATE|VV-33-EE|5.jpg");
                // The visitor's plate also has an all-day schedule, which brings the count of
                // unlocks to two.
                TestDb.Eventually(() => gate.Received.Count(l => l.StartsWith("UnlockDoor|5|1")) == 2, "the visitor's opening");

                // The opening is stamped into lastOpen of the camera's Gates row.
                Assert.NotNull(_db.ExecuteScalar("SELECT lastOpen FROM Gates WHERE idDevices = @p0", idCamera));
                Assert.Equal(2, gate.Received.Count(l => l.StartsWith("UnlockDoor")));
                // A short 100 ms wait is enough here because WaitFor searches every line received
                // so far.
                Assert.Null(camera.WaitFor("UnlockDoor", 100));
            }
        }

        [Fact]
        public void PcBoxTvTimerPostsTheDynamicTemplatePageByPage()
        {
            using (FakeHttpDevice tv = new FakeHttpDevice())
            {
                string idTv = TestDb.AddDevice("TV", tv.Port, "PCBOX_TV");
                // The static template wraps the dynamic lines, and each line fills in a plate and
                // a state. Each page holds two lines, and pages switch every second.
                _db.ExecuteNonQuery(@"UPDATE Devices SET templateStatic = '<ul>$dynamic$</ul>', templateDynamic = '<li>$plate$ $state$</li>', descriptionOfHtml = 'Cargas',
                    numberLinesPerPageTemplateDynamic = 2, secondsLinesSwitchTemplateDynamic = 1 WHERE idDevices = @p0", idTv);
                // The third vehicle is unloading (state 5), arrived less than an hour ago: it is shown too.
                for (int i = 1; i <= 3; i++)
                {
                    // Vehicle i arrived 10 − i minutes ago, so AA-00-01 arrived 9 minutes ago,
                    // AA-00-02 8 and AA-00-03 7. The first two have state 0 and the third has
                    // state 5.
                    _db.ExecuteNonQuery("INSERT INTO FactoryRegisterVehicles (idFactoryRegisterVehicles, plate, state, arriveTime, loadTime, finishTime) VALUES (UUID(), @p0, @p2, NOW() - INTERVAL @p1 MINUTE, NOW(), NOW())",
                        "AA-00-0" + i, 10 - i, i == 3 ? 5 : 0);
                }
                new AccessControlManager(TestDb.NewAccessTrack());

                // First post after 5 s, then every second.
                TestDb.Eventually(() => tv.Requests.Count(r => r.StartsWith("/updatehtmltemplate")) >= 2, "two pages", 9);
                // The pages rotate in arrival order: page one holds vehicles 1 and 2, and page two
                // starts with vehicle 3 and wraps back to vehicle 1 to fill its two lines. States
                // 0 and 5 appear as EM ESPERA and DESCARGA. FakeHttpDevice records the
                // form-decoded body.
                List<string> pages = tv.Requests.Where(r => r.StartsWith("/updatehtmltemplate")).ToList();
                Assert.Equal("/updatehtmltemplate text=<ul><li>AA-00-01 EM ESPERA</li><li>AA-00-02 EM ESPERA</li></ul>&description=Cargas", pages[0]);
                Assert.Equal("/updatehtmltemplate text=<ul><li>AA-00-03 DESCARGA</li><li>AA-00-01 EM ESPERA</li></ul>&description=Cargas", pages[1]);
            }
        }
    }
}
