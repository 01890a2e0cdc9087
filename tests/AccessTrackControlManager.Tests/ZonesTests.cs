/*
 * Integration tests for access zone capacity, relay switching, LED panel messages, open time
 * zones, reserves and gate schedules. Devices and database rows are set up before an
 * AccessControlManager is built. Several tests only construct the manager and then raise events
 * from a FakeTerminal with Send, expecting the manager to react. Results are read from the
 * commands the fakes receive, through WaitFor and Received, and from rows in AccessZones,
 * CountPeople, Gates and the link tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AccessLogic;
using DataLayer;
using DeviceConnections;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Access zones (people counters, capacity, LED panels), devices opened by time zone, reserves and the InBio and UHF schedules.
    /// </summary>
    public class ZonesTests
    {
        /// <summary>
        /// A SQL SET fragment that opens a gate on all seven days; SetGateHours places it ahead of
        /// the per-day times.
        /// </summary>
        private const string AllDays = "openMonday = 1, openTuesday = 1, openWednesday = 1, openThursday = 1, openFriday = 1, openSaturday = 1, openSunday = 1";
        private readonly DataLayerAccess _db = TestDb.DataLayer();

        public ZonesTests()
        {
            // Every table these tests write is emptied before each test, so counts and
            // GROUP_CONCAT results only see rows from the current test.
            TestDb.Clear("Devices", "AccessZones", "AccessZonesDevices", "AccessZonesCapacityLog", "CountPeople", "DevicesLedPanelMessages",
                "DevicesInbioAuthorizations", "DevicesOpenTimeZones", "TimeZones", "TimeZonesSchedules", "Holidays", "Employees", "Moviments",
                "Visitors", "VisitorsDevices", "SpacesDevices", "Reserves", "Gates", "DevicesInbioConfigurations", "DevicesInbioTriggerEvents");
        }

        #region Helpers

        private object Scalar(string sql, params object[] values)
        {
            return _db.ExecuteScalar(sql, values);
        }

        /// <summary>
        /// Creates a zone with the given capacity that switches relay 1 of idRelayDevice, and links
        /// each listed device. An empty idRelayDevice is passed when the zone has no relay.
        /// </summary>
        private string AddZone(int maxCapacity, string idRelayDevice, params string[] idDevices)
        {
            string idZone = Guid.NewGuid().ToString();
            _db.ExecuteNonQuery("INSERT INTO AccessZones (idAccessZones, maxCapacity, idDevicesRelayControl, relayNumber) VALUES (@p0, @p1, @p2, 1)", idZone, maxCapacity, idRelayDevice);
            foreach (string idDevice in idDevices)
            {
                _db.ExecuteNonQuery("INSERT INTO AccessZonesDevices (idAccessZones, idDevices) VALUES (@p0, @p1)", idZone, idDevice);
            }
            return idZone;
        }

        // A gate of the device: opened by idDeviceOpen on relay 1, closed by idDeviceClose on relay 2, every day from open to close (HH:mm:ss).
        private void AddGate(string idDevice, string idDeviceOpen, string idDeviceClose, string open, string close)
        {
            _db.ExecuteNonQuery("INSERT INTO Gates (idGates, idDevices, idDeviceOpen, relayOpen, idDeviceClose, relayClose) VALUES (UUID(), @p0, @p1, 'aac4f646-cdd6-443a-90b1-f71b2478bdf0', @p2, '7bb77d99-ad72-4984-829f-302519267a11')",
                idDevice, idDeviceOpen, idDeviceClose);
            SetGateHours(idDevice, open, close);
        }

        private void SetGateHours(string idDevice, string open, string close)
        {
            string hours = "";
            foreach (string day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" })
            {
                // For each day, the open and close columns become today's date joined with the
                // HH:mm:ss strings. For example, "00:00:00" and "23:59:59" give an open window
                // that covers all of today. The same @p1 and @p2 are reused for all fourteen
                // columns.
                hours += ", openGateTime" + day + " = CONCAT(CURDATE(), ' ', @p1), closeGateTime" + day + " = CONCAT(CURDATE(), ' ', @p2)";
            }
            // The match is on idDevices, so every gate row of that device gets the new hours.
            _db.ExecuteNonQuery("UPDATE Gates SET " + AllDays + hours + " WHERE idDevices = @p0", idDevice, open, close);
        }

        #endregion

        [Fact]
        public void CountAtCapacitySwitchesTheZoneRelayAndLedPanelAndKeepsTheDahuaHourlyCount()
        {
            using (FakeTerminal counter = new FakeTerminal())
            using (FakeTerminal relay = new FakeTerminal())
            using (FakeTerminal led = new FakeTerminal())
            {
                // The event's device is found again by its ip: the counter comes first by name.
                string idCounter = TestDb.AddDevice("A counter", counter.Port, "LPR2");
                string idRelay = TestDb.AddDevice("Relay", relay.Port, "READER");
                string idLed = TestDb.AddDevice("Led panel", led.Port, "READER");
                _db.ExecuteNonQuery("UPDATE Devices SET type = '784a4bb1-4c4b-43e6-8207-e575c8643e58' WHERE idDevices = @p0", idCounter);
                _db.ExecuteNonQuery("UPDATE Devices SET type = '784a4bb1-4c4b-43e6-8207-e575c8643e55' WHERE idDevices = @p0", idLed);
                // The zone holds two people, switches relay 1 of the relay device, and contains
                // both the counter and the LED panel.
                string idZone = AddZone(2, idRelay, idCounter, idLed);
                // The LED panel has two messages: Red is expected when the zone is full and Green
                // when it is back under capacity.
                _db.ExecuteNonQuery(@"INSERT INTO DevicesLedPanelMessages (idDevicesLedPanelMessages, idDevices, idLedPanelMessagesType, type, window, ledPanelTextColor, ledPanelFont)
                    VALUES (UUID(), @p0, '7f855104-4ece-41d7-9b75-7aef8981f4f0', 1, 1, 'Red', 2), (UUID(), @p0, '7f855104-4ece-41d7-9b75-7aef8981f4f1', 1, 1, 'Green', 2)", idLed);
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());

                // 3 in, 1 out: 2 inside, the zone is full.
                counter.Send("COUNT|3|1|0");
                // "0002" is the number inside, 3 in minus 1 out, padded to four digits.
                Assert.NotNull(led.WaitFor("SendTextLedPanel|0|0002|Red|2"));
                // Relay 1 of the zone's relay device is switched when the zone fills.
                Assert.NotNull(relay.WaitFor("UnlockDoor|5|1"));
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT lastOpenCloseStatus FROM AccessZones WHERE idAccessZones = @p0", idZone)));

                // 5 in, 4 out: 1 inside, switched back.
                counter.Send("COUNT|5|4|0");
                Assert.NotNull(led.WaitFor("SendTextLedPanel|0|0001|Green|2"));
                // The same UnlockDoor command on relay 1 is sent a second time to switch the relay
                // back.
                TestDb.Eventually(() => relay.Received.Count(l => l.StartsWith("UnlockDoor|5|1")) == 2, "the relay switched back");
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT lastOpenCloseStatus FROM AccessZones WHERE idAccessZones = @p0", idZone)));
                // One capacity log row is written for each change: full at 2 people, and then open
                // again at 1.
                Assert.Equal("1/2,0/1", Scalar("SELECT GROUP_CONCAT(CONCAT(isOpen, '/', registerCapacity) ORDER BY isOpen DESC) FROM AccessZonesCapacityLog"));
                // The counts are kept, and one hourly count (type 1) of this hour, brought up to date.
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM CountPeople WHERE idDevices = @p0 AND type = 0", idCounter)));
                // No count exists before this hour, so the hourly row equals the latest totals, 5
                // in and 4 out.
                Assert.Equal("5/4", Scalar("SELECT GROUP_CONCAT(CONCAT(entryValue, '/', exitValue)) FROM CountPeople WHERE type = 1"));

                manager.ClearCountPeople();
                // The clear is sent to the counter device.
                Assert.NotNull(counter.WaitFor("ClearCountPeople"));
            }
        }

        [Fact]
        public void DahuaHourlyCountIsTheCountSinceTheLastCountOfThePreviousHour()
        {
            using (FakeTerminal counter = new FakeTerminal())
            {
                string idCounter = TestDb.AddDevice("Counter", counter.Port, "LPR2");
                _db.ExecuteNonQuery("UPDATE Devices SET type = '784a4bb1-4c4b-43e6-8207-e575c8643e58' WHERE idDevices = @p0", idCounter);
                // The start of the previous hour. The two counts below fall inside that hour, at
                // minutes 10 and 50.
                DateTime lastHour = DateTime.Today.AddHours(DateTime.Now.Hour - 1);
                // The count at minute 50 (40 in, 30 out) is the last one of that hour, and it is
                // the one the new count is measured from.
                _db.ExecuteNonQuery("INSERT INTO CountPeople (idCountPeople, idDevices, entryValue, exitValue, type, registerDate) VALUES (UUID(), @p0, 10, 2, 0, @p1), (UUID(), @p0, 40, 30, 0, @p2)",
                    idCounter, lastHour.AddMinutes(10), lastHour.AddMinutes(50));
                new AccessControlManager(TestDb.NewAccessTrack());

                counter.Send("COUNT|45|31|0");
                TestDb.Eventually(() => Scalar("SELECT CONCAT(entryValue, '/', exitValue) FROM CountPeople WHERE type = 1") != null, "the hourly count");
                // 45 − 40 = 5 in and 31 − 30 = 1 out.
                Assert.Equal("5/1", Scalar("SELECT CONCAT(entryValue, '/', exitValue) FROM CountPeople WHERE type = 1"));
            }
        }

        [Fact]
        public void TimerTakesInBioAuthorizationsOfThoseOutsideAFullZoneAndGivesThemBack()
        {
            using (FakeTerminal inbio = new FakeTerminal())
            using (FakeTerminal emptyInbio = new FakeTerminal())
            {
                string idInbio = TestDb.AddDevice("InBio", inbio.Port, "Inbio");
                // The zone has capacity 1 and no relay.
                AddZone(1, "", idInbio);
                // A full zone checked first in the pass, whose C3 has an empty userauthorize table.
                string idEmpty = TestDb.AddDevice("C3", emptyInbio.Port, "C3");
                _db.ExecuteNonQuery("INSERT INTO AccessZones (idAccessZones, maxCapacity) VALUES ('00000000-0000-0000-0000-000000000000', 1)");
                _db.ExecuteNonQuery("INSERT INTO AccessZonesDevices (idAccessZones, idDevices) VALUES ('00000000-0000-0000-0000-000000000000', @p0)", idEmpty);
                string idInside = AccessRows.AddEmployee(78);
                AccessRows.AddEmployee(8);
                // Employee 78 has an entry movement on each zone's device, so both zones count one
                // person inside and are full.
                _db.ExecuteNonQuery(@"INSERT INTO Moviments (idMoviments, idEmployees, day, month, year, date, movimentType, idDevices, idMovimentsDirection)
                    VALUES (UUID(), @p0, 1, 1, 2024, NOW(), '36fed3ea-aede-4fa4-b826-b2e647d372b4', @p1, @p2), (UUID(), @p0, 1, 1, 2024, NOW(), '36fed3ea-aede-4fa4-b826-b2e647d372b4', @p3, @p2)",
                    idInside, idInbio, AccessRows.Entry, idEmpty);
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                DeviceConnection device = (DeviceConnection)acTrack.Devs.AllDevices[idInbio];
                // Both employees start with time zone 1 and door 15; these values are what the
                // later restore sends back.
                device.SetUserAuthorize("78", "1", 15);
                device.SetUserAuthorize("8", "1", 15);

                // Full (employee 78 inside, a number that holds 8): employee 8 loses the authorization, kept to give back.
                manager.CheckAccessZoneCapacity();
                // Command 2 with Pin=8 removes employee 8's authorization. The 100 ms wait for
                // Pin=78 checks that the employee inside keeps theirs.
                Assert.NotNull(inbio.WaitFor("InbioData|2|userauthorize|Pin=8"));
                Assert.Null(inbio.WaitFor("InbioData|2|userauthorize|Pin=78", 100));
                // One row is saved so that the authorization can be given back.
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DevicesInbioAuthorizations WHERE idDevices = @p0", idInbio)));

                // Employee 78 goes out: the authorization comes back.
                _db.ExecuteNonQuery("DELETE FROM Moviments");
                manager.CheckAccessZoneCapacity();
                // Command 1 restores the saved time zone and door, tab-separated, and the saved
                // row is then deleted.
                Assert.NotNull(inbio.WaitFor("InbioData|1|userauthorize|Pin=8\tAuthorizeTimezoneId=1\tAuthorizeDoorId=15"));
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DevicesInbioAuthorizations")));
            }
        }

        [Fact]
        public void OpenTimeZoneHoldsTheRelayOpenInsideAndClosesItOutside()
        {
            using (FakeHttpDevice swing = new FakeHttpDevice())
            {
                string idSwing = TestDb.AddDevice("Swing", swing.Port, "READER");
                // With this device type the manager reaches the device over HTTP, as the requests
                // recorded by FakeHttpDevice show.
                _db.ExecuteNonQuery("UPDATE Devices SET timeTrackDevicesType = 'SPU' WHERE idDevices = @p0", idSwing);
                // The time zone runs from 00:00 to 23:59. Deleting TimeZonesSchedules later leaves
                // it with no block for today.
                string allDay = AccessRows.AddTimeZone("00:00", "23:59");
                _db.ExecuteNonQuery("INSERT INTO DevicesOpenTimeZones (idDevicesOpenTimeZones, idDevices, idTimeZones, relay) VALUES (UUID(), @p0, @p1, 1)", idSwing, allDay);
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());

                // Inside, relay closed: switched open.
                swing.Answer = "<p>Status: 0,0</p>";
                manager.CheckDevicesOpenTimeZones();
                // Exactly one relay request is made, switching relay 1 open.
                Assert.Equal(1, swing.Requests.Count(r => r.StartsWith("/relays.cgi?relay=1")));

                // Inside, relay open: left as it is.
                swing.Answer = "<p>Status: 1,0</p>";
                manager.CheckDevicesOpenTimeZones();
                Assert.Equal(1, swing.Requests.Count(r => r.StartsWith("/relays.cgi?relay=1")));

                // Outside (no block today), relay open: switched closed.
                _db.ExecuteNonQuery("DELETE FROM TimeZonesSchedules");
                // The fake still answers with relay 1 open, so this pass sends the second request
                // to close it.
                manager.CheckDevicesOpenTimeZones();
                Assert.Equal(2, swing.Requests.Count(r => r.StartsWith("/relays.cgi?relay=1")));
            }
        }

        [Fact]
        public void ReservesOfTheDayAreSentAndVisitorsWithoutReserveDeleted()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string idDevice = TestDb.AddDevice("Room", terminal.Port, "READER");
                string idSpace = Guid.NewGuid().ToString();
                // Linking the space to the device makes reserves on that space reach this
                // terminal.
                _db.ExecuteNonQuery("INSERT INTO SpacesDevices (idSpaces, idDevices) VALUES (@p0, @p1)", idSpace, idDevice);
                string idReserved = AccessRows.AddVisitor(31);
                string idTomorrow = AccessRows.AddVisitor(32);
                _db.ExecuteNonQuery("INSERT INTO Reserves (idReserves, idSpaces, idVisitors, reserveDate) VALUES (UUID(), @p0, @p1, CURDATE()), (UUID(), @p0, @p2, CURDATE() + INTERVAL 1 DAY)",
                    idSpace, idReserved, idTomorrow);
                // Visitor 32 is on the device from a reserve of another day.
                _db.ExecuteNonQuery("INSERT INTO VisitorsDevices (idDevices, idVisitors, number) VALUES (@p0, @p1, 32)", idDevice, idTomorrow);
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());

                manager.ProcessReserves();

                // Visitor 31 has a reserve today and is sent to the terminal.
                Assert.NotNull(terminal.WaitFor("SetUserInfo|31|"));
                // Visitor 32's reserve is for tomorrow, so it is deleted from the device and not
                // sent.
                Assert.NotNull(terminal.WaitFor("DeleteEnrollData|32|12"));
                Assert.Null(terminal.WaitFor("SetUserInfo|32|", 100));
                // Only 31 stays linked to the device.
                Assert.Equal("31", Scalar("SELECT GROUP_CONCAT(number) FROM VisitorsDevices WHERE idDevices = @p0", idDevice).ToString());
            }
        }

        [Fact]
        public void InbioTriggerOpensTheZoneDoorsAndTheReaderScheduleOpensTheGate()
        {
            using (FakeTerminal pro = new FakeTerminal())
            using (FakeTerminal inbio = new FakeTerminal())
            {
                string idPro = TestDb.AddDevice("InBio Pro", pro.Port, "Inbio260Pro");
                string idInbio = TestDb.AddDevice("InBio", inbio.Port, "inBio");
                // The zone has capacity 0 and contains both devices, so a trigger on one of them
                // acts on the other.
                AddZone(0, "", idPro, idInbio);
                // The second device has doors 1 and 2 configured, and both are expected to unlock.
                _db.ExecuteNonQuery("INSERT INTO DevicesInbioConfigurations (idDevicesInbioConfigurations, idDevices, doorNumber) VALUES (UUID(), @p0, 1), (UUID(), @p0, 2)", idInbio);
                // The InBio Pro's gate starts the reader schedule; the InBio's gate is open all day.
                AddGate(idPro, idPro, idPro, "00:00:00", "00:00:00");
                AddGate(idInbio, idInbio, idInbio, "00:00:00", "23:59:59");
                new AccessControlManager(TestDb.NewAccessTrack());

                pro.Send("TRIGGER|1|202|0|4|1");
                Assert.NotNull(inbio.WaitFor("UnlockDoor|254|2"));
                Assert.NotNull(inbio.WaitFor("UnlockDoor|254|1"));
                // A second trigger, ending in 0, is kept as an event row with eventType 0 for the
                // device that sent it.
                pro.Send("TRIGGER|1|0|0|4|0");
                TestDb.Eventually(() => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DevicesInbioTriggerEvents WHERE idDevices = @p0 AND eventType = 0", idPro)) == 1, "the event kept");

                // The reader schedule's timer (first run after 5 s).
                Assert.NotNull(inbio.WaitFor("UnlockDoor|35|1", 8000));
                Assert.NotNull(Scalar("SELECT lastOpen FROM Gates WHERE idDevices = @p0", idInbio));
                // The first gate's open and close times are both 00:00:00, so its window is empty
                // and nothing is unlocked on that device.
                Assert.Null(pro.WaitFor("UnlockDoor", 100));
            }
        }

        [Fact]
        public void UhfReaderScheduleOpensTheGateInItsHoursAndClosesItAfter()
        {
            using (FakeTerminal reader = new FakeTerminal())
            using (FakeTerminal gate = new FakeTerminal())
            {
                string idReader = TestDb.AddDevice("UHF", reader.Port, "UHFREADER200");
                string idGate = TestDb.AddDevice("Gate", gate.Port, "READER");
                // The gate belongs to the reader, but it is opened and closed on the separate gate
                // device, with hours that cover all of today.
                AddGate(idReader, idGate, idGate, "00:00:00", "23:59:59");
                new AccessControlManager(TestDb.NewAccessTrack());

                // The SCHEDULE event from the reader starts the check of its gate's hours.
                reader.Send("SCHEDULE");
                // Relay 1 is used to open.
                Assert.NotNull(gate.WaitFor("UnlockDoor|5|1"));
                TestDb.Eventually(() => Scalar("SELECT lastOpen FROM Gates WHERE idDevices = @p0", idReader) != null, "the gate's last opening");

                // The hours are over: closed on the close relay.
                SetGateHours(idReader, "00:00:00", "00:00:01");
                reader.Send("SCHEDULE");
                // Relay 2 is used to close.
                Assert.NotNull(gate.WaitFor("UnlockDoor|5|2"));
                TestDb.Eventually(() => Scalar("SELECT lastClose FROM Gates WHERE idDevices = @p0", idReader) != null, "the gate's last closing");
                // Only the first pass opened the gate; the second pass sent no further open
                // command.
                Assert.Equal(1, gate.Received.Count(l => l.StartsWith("UnlockDoor|5|1")));
            }
        }
    }
}
