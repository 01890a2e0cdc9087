/*
 * Runs the device side of the program against FakeTerminal instances that listen on local ports.
 * Each test inserts Devices rows pointing at those ports, builds a DeviceManager or
 * AccessControlManager from a new AccessTrack, and waits until the terminal has received its first
 * SetDeviceTime| line. Commands are queued as CommandsDevices rows and run by CheckCommands or
 * CheckGrant, which send lines to the terminals and either mark the rows executed or store an
 * error message. Program.ExecuteRequest covers the pipe-separated direct requests. Assertions wait
 * on the lines each terminal receives and on the rows read back from the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AccessLogic;
using DataLayer;
using DeviceConnections;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// The site's terminals from the database and the device jobs, from the program's start.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// The device type id given to the C3 controller row in the InBio test.
        /// </summary>
        private const string C3Type = "304014cd-fdd7-4996-ad41-fdcd0e1455f0";
        private readonly DataLayerAccess _db = TestDb.DataLayer();

        public DeviceTests()
        {
            // xUnit makes a new instance per test, so every test starts with no devices, queued
            // commands or imported movements.
            TestDb.Clear("Devices", "CommandsDevices", "TimeZones", "TimeZonesSchedules", "DevicesTimeZones", "MovimentsFromDevice");
        }

        #region Helpers

        /// <summary>
        /// Adds a device at the given port. set, when given, is a raw SQL assignment list placed
        /// after SET, e.g. "enable = 0" or "releaseTime = 3".
        /// </summary>
        private string Device(string name, int port, string devicesType, string set = null)
        {
            string id = TestDb.AddDevice(name, port, devicesType);
            if (set != null)
            {
                _db.ExecuteNonQuery("UPDATE Devices SET " + set + " WHERE idDevices = @p0", id);
            }
            return id;
        }

        // A device command (kind 8, or 1 for CheckGrant), queued `order` seconds before the others so the commands run in order.
        private void Command(string idDevice, string idCommandsDevicesType, string command, string description, int order = 0, int kind = 8)
        {
            // createdAt is NOW() minus (100 - order) seconds: order 1 is 99 s old and order 13 is
            // 87 s old, so a lower order is older. Kind 1 rows are the ones the grant test runs
            // through CheckGrant.
            _db.ExecuteNonQuery(@"INSERT INTO CommandsDevices (idCommandsDevices, idDevices, idCommandsDevicesType, command, description, kind, createdAt)
                VALUES (UUID(), @p0, @p1, @p2, @p3, @p4, NOW() - INTERVAL @p5 SECOND)", idDevice, idCommandsDevicesType, command, description, kind, 100 - order);
        }

        private bool Executed(string description)
        {
            // Reads the executed flag of the row with that description, so descriptions within one
            // test must differ.
            return Convert.ToBoolean(_db.ExecuteScalar("SELECT executed FROM CommandsDevices WHERE description = @p0", description));
        }

        private static bool Got(FakeTerminal terminal, string line)
        {
            // A null from WaitFor means the line never arrived.
            return terminal.WaitFor(line) != null;
        }

        #endregion

        [Fact]
        public void StartConnectsTheEnabledDevicesAndCheckDevicesReconnectsADroppedLink()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            using (FakeTerminal disabledTerminal = new FakeTerminal())
            {
                // This creates three rows: one reachable device, one with enable = 0 and one on a
                // free port where nothing listens.
                string id = Device("Entrada", terminal.Port, "iCLock880");
                string idDisabled = Device("Desligado", disabledTerminal.Port, "iCLock880", "enable = 0");
                string idDown = Device("Avariado", TestDb.FreePort(), "iCLock880");

                DeviceManager manager = new DeviceManager(TestDb.NewAccessTrack());

                Assert.True(Got(terminal, "SetDeviceTime|"));
                Assert.True(manager.IsDeviceConnected(id));
                // A disabled device is not even put into DeviceList.
                Assert.False(manager.DeviceList.ContainsKey(idDisabled));
                Assert.False(manager.IsDeviceConnected(idDown));
                // The unreachable device never gets a lastCommunication.
                Assert.Empty(_db.GetDataTable("SELECT * FROM Devices WHERE idDevices = @p0 AND lastCommunication IS NOT NULL", idDown).Rows);

                // Its events are registered: a line of the terminal reaches the program.
                _db.ExecuteNonQuery("UPDATE Devices SET lastCommunication = NULL WHERE idDevices = @p0", id);
                // lastCommunication was just cleared, so only this line can set it again.
                terminal.Send("VERIFY|99|1|0|1|0");
                TestDb.Eventually(() => _db.ExecuteScalar("SELECT lastCommunication FROM Devices WHERE idDevices = @p0", id) != null, "the event of the terminal");

                terminal.DropLink();
                // Eventually polls because the manager notices the drop asynchronously;
                // CheckDevices then reconnects before returning, so the next assertion needs no
                // wait.
                TestDb.Eventually(() => !manager.IsDeviceConnected(id), "the dropped link");
                manager.CheckDevices();
                Assert.True(manager.IsDeviceConnected(id));
            }
        }

        [Fact]
        public void ReconnectDevicesReadsTheDeviceRowsAgainAndCloseAndCleanReleasesTheDevices()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            using (FakeTerminal moved = new FakeTerminal())
            {
                string id = Device("Entrada", terminal.Port, "iCLock880");
                AccessTrack acTrack = TestDb.NewAccessTrack();
                AccessControlManager manager = new AccessControlManager(acTrack);
                Assert.True(Got(terminal, "SetDeviceTime|"));

                // Only the database row changes; the manager keeps the old connection until
                // ReconnectDevices reads the rows again.
                _db.ExecuteNonQuery("UPDATE Devices SET port = @p1 WHERE idDevices = @p0", id, moved.Port);
                manager.ReconnectDevices();
                Assert.True(Got(moved, "SetDeviceTime|"));
                Assert.True(manager.GrantAccessDevice(id, 1));
                // UnlockDoor carries the release time and then the relay: the release time is 5
                // here, and 3 in the grant test, whose row sets releaseTime = 3.
                Assert.True(Got(moved, "UnlockDoor|5|1"));

                manager.CloseAndClean();
                // After CloseAndClean the connection stays in AllDevices but reports that it is
                // not connected.
                Assert.False(((DeviceConnection)acTrack.Devs.AllDevices[id]).Connected);
            }
        }

        [Fact]
        public void DeviceCommandsReachTheTerminalAndAreWrittenBackExecuted()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string id = Device("Entrada", terminal.Port, "iCLock880");
                // A time zone numbered 3 with one schedule row, Monday (dayOfWeek 1) from 08:00 to
                // 18:00, used by the SetSchedule command.
                string idTimeZone = Guid.NewGuid().ToString();
                _db.ExecuteNonQuery("INSERT INTO TimeZones (idTimeZones, number, name) VALUES (@p0, 3, 'Laboral')", idTimeZone);
                _db.ExecuteNonQuery("INSERT INTO TimeZonesSchedules (idTimeZonesSchedules, idTimeZones, dayOfWeek, startHour, stopHour) VALUES (UUID(), @p0, 1, '08:00', '18:00')", idTimeZone);
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
                Assert.True(Got(terminal, "SetDeviceTime|"));

                // Orders 1 to 13 make the commands run in the order written.
                Command(id, "6836ad22-94ad-4fc4-a224-44c427df0883", "", "Conectar", 1);
                Command(id, "43773ea1-84d6-4de0-a93e-d634213cfcc6", "", "Sincronizar hora", 2);
                Command(id, "65a0021e-39ce-48f9-848d-e876a34e51f1", "", "Ler configurações", 3);
                Command(id, "b93fb58c-a207-4c97-b970-2ba7dad41eb0", "", "Ler informação", 4);
                Command(id, "e038527a-4e99-4b5e-bca8-7651c9ac6149", "true;true;false;80;70;1;2;pt", "SetSystemInfo", 5);
                Command(id, "9ade2240-66c5-470b-8f2d-3683878151fd", "", "Apagar capturas", 6);
                Command(id, "b7c30de8-bbfc-473a-8aef-c72b5fdc827a", "", "Apagar administradores", 7);
                Command(id, "9b189498-a490-49b4-a3da-1c5a0de4e853", "08:00-12:00,13:00-17:00", "Repor acessos", 8);
                Command(id, "0f11008f-8e34-454e-94c5-f1e5d3041204", idTimeZone, "SetSchedule", 9);
                Command(id, "9ce0f001-2c14-4790-8dcf-e6831de47aa1", "", "ClearAllData", 10);
                Command(id, "19023c07-3c3b-4a30-b17f-63a8ed6d419e", "", "RestartTerminal", 11);
                Command(id, "c30c74d3-cec3-4357-90dd-500d439d353a", "", "Desconectar", 12);
                Command(id, "b7c30de8-bbfc-473a-8aef-c72b5fdc827a", "", "Apagar administradores desconectado", 13);

                // One CheckCommands call runs the whole queue in createdAt order.
                manager.CheckCommands();

                // A request to connect an already connected terminal is refused with an error
                // message.
                Assert.Equal("Terminal já se encontra conectado", _db.ExecuteScalar("SELECT errorMessage FROM CommandsDevices WHERE description = 'Conectar'"));
                // The SetSystemInfo text true;true;false;80;70;1;2;pt becomes 1|1|0|80|70|1|2|pt:
                // booleans turn into 1 and 0, and semicolons into pipes.
                Assert.True(Got(terminal, "SetConfigurations|1|1|0|80|70|1|2|pt"));
                Assert.True(Got(terminal, "ClearLog"));
                Assert.True(Got(terminal, "ClearAdministrators"));
                // The two periods sent are followed by an empty 00:00-00:00 period.
                Assert.True(Got(terminal, "SetAccessPeriodOfTime|08:00-12:00,13:00-17:00,00:00-00:00"));
                Assert.Contains("Monday=08:00-18:00", terminal.WaitFor("SetTZInfo|3|"));
                // SetSchedule also records the time zone as loaded on the device.
                Assert.Equal(1, _db.GetDataTable("SELECT * FROM DevicesTimeZones WHERE idDevices = @p0 AND idTimeZones = @p1", id, idTimeZone).Rows.Count);
                Assert.True(Got(terminal, "ClearAllData"));
                Assert.True(Got(terminal, "Restart"));
                // There are two SetDeviceTime lines: one from connecting and one from Sincronizar
                // hora.
                Assert.Equal(2, terminal.Received.Count(l => l.StartsWith("SetDeviceTime|")));
                // After Desconectar, the last command fails: it stays unexecuted, the only row
                // that does, with a not-connected message.
                Assert.Equal("Apagar administradores desconectado", _db.ExecuteScalar("SELECT GROUP_CONCAT(description) FROM CommandsDevices WHERE executed = 0"));
                Assert.Equal("O terminal não se encontra conectado", _db.ExecuteScalar("SELECT errorMessage FROM CommandsDevices WHERE description = 'Apagar administradores desconectado'"));
            }
        }

        [Fact]
        public void RestartCommandRestartsInBioSupremaAndVirdiTerminals()
        {
            using (FakeTerminal inBio = new FakeTerminal())
            using (FakeTerminal suprema = new FakeTerminal())
            using (FakeTerminal virdi = new FakeTerminal())
            {
                // The same command type restarts all three device types; the commands are queued
                // before the manager exists.
                Command(Device("InBio", inBio.Port, "C3"), "de90a658-eff5-4202-8e63-53bea3e7a8fb", "", "Restart InBio");
                Command(Device("Suprema", suprema.Port, "BIOSTATION"), "de90a658-eff5-4202-8e63-53bea3e7a8fb", "", "Restart Suprema");
                Command(Device("Virdi", virdi.Port, "VIRDI"), "de90a658-eff5-4202-8e63-53bea3e7a8fb", "", "Restart Virdi");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());

                manager.CheckCommands();

                Assert.True(Got(inBio, "Restart"));
                Assert.True(Got(suprema, "Restart"));
                Assert.True(Got(virdi, "Restart"));
                Assert.True(Executed("Restart InBio") && Executed("Restart Suprema") && Executed("Restart Virdi"));
            }
        }

        [Fact]
        public void InBioCommandsReachTheControllersAndTheSendInbioInformationPassWritesThemBack()
        {
            using (FakeTerminal c3 = new FakeTerminal())
            using (FakeTerminal inBio = new FakeTerminal())
            {
                // The C3 row also gets its type column set to C3Type.
                string idC3 = Device("C3", c3.Port, "C3", "type = '" + C3Type + "'");
                string idInBio = Device("InBio", inBio.Port, "inBioC3");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());

                Command(idC3, "1a4ab30f-d908-4d55-9923-8de1ed05e43e", "1|2|1|2|3|0|1", "Adicionar multicartão", 1);
                // The command text 1 becomes deleteInbioMultiCard|1| with a trailing pipe.
                Command(idC3, "1a76a818-5086-4d40-8ec5-f0917758f475", "1", "Apagar multicartão", 2);
                Command(idInBio, "0a4517cf-8f9e-493e-90ad-e46872986e08", "7", "Adicionar eventos", 3);
                Command(idInBio, "2e29a153-d60f-4904-a477-ed4ddee32390", "7", "Apagar eventos", 4);
                Command(idInBio, "b0a3e42d-8a76-4406-9765-10eda5a29059", "Door1Delay=5", "Parâmetros", 5);
                Command(idInBio, "19023c07-3c3b-4a30-b17f-63a8ed6d419f", "12|123456|Ana|ana|1234|0", "Dados InBio", 6);

                manager.CheckCommands();

                Assert.True(Got(c3, "setInbioMultiCard|1|2|1|2|3|0|1"));
                Assert.True(Got(c3, "deleteInbioMultiCard|1|"));
                // After the multicard commands, the C3 controller also receives
                // SendInbioInformation.
                Assert.True(Got(c3, "SendInbioInformation"));
                Assert.True(Got(inBio, "setInbioEvents|7"));
                Assert.True(Got(inBio, "deleteInbioEvents|7"));
                Assert.True(Got(inBio, "setInbioParameters|Door1Delay=5"));
                // From 12|123456|Ana|ana|1234|0 the line carries CardNo 123456, Pin 12, Name Ana
                // and Password 1234, tab-separated after InbioData|1|user|; the fields ana and 0
                // do not appear in it.
                Assert.True(Got(inBio, "InbioData|1|user|CardNo=123456\tPin=12\tName=Ana\tPassword=1234"));
                // No command is left unexecuted.
                Assert.Empty(_db.GetDataTable("SELECT * FROM CommandsDevices WHERE executed = 0").Rows);
            }
        }

        [Fact]
        public void SupremaCommandsConfigureTheTerminal()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string id = Device("Suprema", terminal.Port, "BIOSTATION");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
                Command(id, "de90a658-eff5-4202-8e63-53bea3e7a8f0", "Porta 1|5|1|2|0", "SupremaSetDoor", 1);
                Command(id, "de90a658-eff5-4202-8e63-53bea3e7a8f1", "Face|true|false|10", "SupremaAuthConfig", 2);
                Command(id, "de90a658-eff5-4202-8e63-53bea3e7a8f6", "3|true|false|true|false|false|2|true", "SupremaSystemConfig", 3);

                manager.CheckCommands();

                // SupremaSetDoor removes the door, then adds it again with the command text
                // unchanged.
                Assert.True(Got(terminal, "SupremaRemoveDoor"));
                Assert.True(Got(terminal, "SupremaAddDoor|Porta 1|5|1|2|0"));
                // true and false become 1 and 0; the other fields pass through unchanged.
                Assert.True(Got(terminal, "SupremaAuthConfig|Face|1|0|10"));
                Assert.True(Got(terminal, "SupremSystemConfig|3|1|0|1|0|0|2|1"));
                Assert.True(Executed("SupremaSetDoor") && Executed("SupremaAuthConfig") && Executed("SupremaSystemConfig"));
            }
        }

        [Fact]
        public void TheGrantQueueAndTheDirectGrantOpenTheRelay()
        {
            using (FakeTerminal terminal = new FakeTerminal())
            {
                string id = Device("Cancela", terminal.Port, "iCLock880", "releaseTime = 3");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
                // A kind 1 row with an empty type and the relay number, 2, as its command.
                Command(id, "", "2", "Abrir relé", 0, 1);

                manager.CheckGrant();
                // The release time 3 comes from the row, and relay 2 from the command.
                Assert.True(Got(terminal, "UnlockDoor|3|2"));
                Assert.True(Executed("Abrir relé"));

                // The direct request GrantAccessDevice|id|relay answers with the text True.
                Assert.Equal("True", Program.ExecuteRequest(manager, "GrantAccessDevice|" + id + "|1"));
                Assert.True(Got(terminal, "UnlockDoor|3|1"));
            }
        }

        [Fact]
        public void DirectRequestsReachTheTerminal()
        {
            using (FakeTerminal reader = new FakeTerminal())
            using (FakeTerminal camera = new FakeTerminal())
            using (FakeTerminal panel = new FakeTerminal())
            {
                string idReader = Device("Leitor", reader.Port, "Network");
                string idCamera = Device("Câmara", camera.Port, "LPR");
                string idPanel = Device("Painel", panel.Port, "Network", "ledPanelTextColor = 'Red', ledPanelFont = 2, ledPanelWidth = 64, ledPanelHeight = 16");
                AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
                Assert.True(Got(reader, "SetDeviceTime|") && Got(camera, "SetDeviceTime|") && Got(panel, "SetDeviceTime|"));

                // ExecuteRequest waits for the reader's answer, so it runs on a task while the
                // test plays the terminal's reply.
                Task<string> card = Task.Run(() => Program.ExecuteRequest(manager, "ReadCard|" + idReader));
                Assert.True(Got(reader, "ReadCardWithReturn"));
                reader.Send("CARD|777");
                // The number in the CARD reply is the request's result.
                Assert.Equal("777", card.Result);

                Task<string> enroll = Task.Run(() => Program.ExecuteRequest(manager, "StartEnroll|" + idReader));
                // StartEnroll sends -1 for both extra fields; the text of the ENROLL reply is
                // returned as is.
                Assert.True(Got(reader, "StartEnrollWithReturn|-1|-1"));
                reader.Send("ENROLL|AQID");
                Assert.Equal("AQID", enroll.Result);

                Task<string> picture = Task.Run(() => Program.ExecuteRequest(manager, "LprScreenShot|" + idCamera));
                Assert.True(Got(camera, "ScreenShot"));
                // The base64 text is decoded and written to a new file under ./screenshots/, and
                // that file's path is returned; the test compares the four bytes and then deletes
                // the file.
                camera.Send("PICTURE|/9j/2w==");
                string path = picture.Result;
                Assert.StartsWith("./screenshots/", path);
                Assert.Equal(new byte[] { 0xff, 0xd8, 0xff, 0xdb }, File.ReadAllBytes(path));
                File.Delete(path);

                // Without a colour and font in the request, the panel row supplies them: Red, font
                // 2, 64 by 16.
                Assert.Equal("True", Program.ExecuteRequest(manager, "SendTextToLedPanel|" + idPanel + "|0|Bem-vindo"));
                Assert.True(Got(panel, "SendStaticTextLedPanel|0|Bem-vindo|Red|2|64|16"));
                // The last argument takes the rest of the line: the text's own colour and font.
                Assert.Equal("True", Program.ExecuteRequest(manager, "SendTextToLedPanel|" + idPanel + "|0|Cheio|Green|1"));
                Assert.True(Got(panel, "SendStaticTextLedPanel|0|Cheio|Green|1|64|16"));

                // DeleteDeviceMovements sends ClearLog to every connected terminal.
                Assert.Equal("OK", Program.ExecuteRequest(manager, "DeleteDeviceMovements"));
                Assert.True(Got(reader, "ClearLog") && Got(camera, "ClearLog") && Got(panel, "ClearLog"));
            }
        }

        [Fact]
        public void RestartDevicesRestartsTheTerminalsAndQueuesARestartCommandForAnAdmsDevice()
        {
            // A free port for the ADMS device; no FakeTerminal listens there.
            int pushPort = TestDb.FreePort();
            string idAdms = Device("ADMS", pushPort, "iCLock880", "isAdms = 1");
            // Unregistering the events stops the push service of the ADMS device.
            new DeviceManager(TestDb.NewAccessTrack()).UnregisterEvents();
            // Nothing answers on the push port after UnregisterEvents, so the request throws.
            Assert.Throws<System.Net.WebException>(() => new System.Net.WebClient().DownloadString("http://127.0.0.1:" + pushPort + "/iclock/getrequest?SN=SN1"));
            AccessControlManager admsSite = new AccessControlManager(TestDb.NewAccessTrack());
            // For the ADMS device, RestartDevices queues one command of the same type id that the
            // commands test uses for RestartTerminal.
            admsSite.RestartDevices();
            Assert.Equal(1, _db.GetDataTable("SELECT * FROM CommandsDevices WHERE idDevices = @p0 AND idCommandsDevicesType = '19023c07-3c3b-4a30-b17f-63a8ed6d419e'", idAdms).Rows.Count);
            // Closes this site before the second half clears Devices.
            admsSite.CloseAndClean();

            TestDb.Clear("Devices");
            // The pass waits 30 s for the terminal to come back before reconnecting: it is left running, and the terminal
            // is left open so that no later test's terminal gets its port meanwhile.
            FakeTerminal terminal = new FakeTerminal();
            Device("Entrada", terminal.Port, "iCLock880");
            AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
            Assert.True(Got(terminal, "SetDeviceTime|"));
            Task.Run(() => manager.RestartDevices());
            // The terminal receives Restart while the pass is still running.
            Assert.True(Got(terminal, "Restart"));
        }

        [Fact]
        public void OffLineMovementsAreImportedOnceAndClearedOnTheDeviceThatAsksForIt()
        {
            using (FakeTerminal keeps = new FakeTerminal())
            using (FakeTerminal clears = new FakeTerminal())
            {
                string idKeeps = Device("Guarda", keeps.Port, "iCLock880");
                // Only this device has deleteMovimentsAfterImport = 1.
                string idClears = Device("Apaga", clears.Port, "iCLock880", "deleteMovimentsAfterImport = 1");
                DeviceManager manager = new DeviceManager(TestDb.NewAccessTrack());
                Assert.True(manager.IsDeviceConnected(idKeeps));
                keeps.Send("VERIFY|5|1|0|1|0");
                // The two lines differ only in their third field, 0 or 1, which the query below
                // reads back as dwInOUTMode.
                keeps.Send("VERIFY|6|1|1|1|0");
                clears.Send("VERIFY|7|1|0|1|0");

                Func<string, int> imported = idDevice => Convert.ToInt32(_db.ExecuteScalar("SELECT COUNT(*) FROM MovimentsFromDevice WHERE idDevices = @p0", idDevice));
                // Eventually repeats the import until it returns a result and the rows are
                // present.
                TestDb.Eventually(() => manager.GetMovimentsOffLineDevice(idKeeps) != null && imported(idKeeps) == 2, "the movements of the terminal");
                // A further import from the same terminal must not add rows: the count stays at 2.
                manager.GetMovimentsOffLineDevice(idKeeps);
                TestDb.Eventually(() => manager.GetMovimentsOffLineDevice(idClears) != null && imported(idClears) == 1, "the movement of the terminal that clears");

                Assert.Equal(2, imported(idKeeps));
                Assert.Equal("5", _db.ExecuteScalar("SELECT dwEnrollNumber FROM MovimentsFromDevice WHERE idDevices = @p0 AND dwInOUTMode = '0'", idKeeps));
                // The device that keeps its movements is never told to clear its log.
                Assert.DoesNotContain("ClearLog", keeps.Received);
                Assert.True(Got(clears, "ClearLog"));
            }
        }
    }
}
