/*
 * Tests the program's command port and one pass of its periodic tasks, starting from empty Devices
 * and CommandsDevices tables. Ask opens a new TCP connection for each line, writes the line and
 * reads one reply line, so each call is exactly one request and one answer.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Sockets;
using AccessLogic;
using AccessLogic.AccessEntities;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    public class ProgramTests
    {
        public ProgramTests()
        {
            TestDb.Clear("CommandsDevices", "Devices");
        }

        internal static string Ask(int port, string line)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(line + "\n");
                writer.Flush();
                // ReadLine returns null if the server closes the connection without sending a
                // line.
                return new StreamReader(stream).ReadLine();
            }
        }

        [Fact]
        public void CommandPortAnswersMethodsAndErrorLinesOnASiteWithNoDevices()
        {
            AccessControlManager manager = new AccessControlManager(TestDb.NewAccessTrack());
            int port = TestDb.FreePort();
            // The returned listener is stopped in finally, so the port is released even when an
            // assertion fails.
            TcpListener listener = Program.StartCommandPort(manager, port);
            try
            {
                // A known method answers OK even with no devices. An unknown name and the rejected
                // requests answer lines starting with ERROR. A well-formed grant for a device that
                // is not listed answers False.
                Assert.Equal("OK", Ask(port, "ReconnectDevices"));
                Assert.StartsWith("ERROR", Ask(port, "NoSuchMethod"));
                Assert.StartsWith("ERROR", Ask(port, "UpdatePushServerLicence|1000|0"));
                Assert.StartsWith("ERROR", Ask(port, "GrantAccessDevice|x|notANumber"));
                Assert.Equal("False", Ask(port, "GrantAccessDevice|unknown-device|1"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TimerPassTakesQueuedCommandsForADeviceNotInTheList()
        {
            AccessTrack acTrack = TestDb.NewAccessTrack();
            AccessControlManager manager = new AccessControlManager(acTrack);
            // Conectar: executed with the message of ConnectDevice; Apagar administradores: not executed, retried later.
            acTrack.Param.AllAuxTab.CreateCommand("missing-device", "6836ad22-94ad-4fc4-a224-44c427df0883", "", "", "Conectar");
            acTrack.Param.AllAuxTab.CreateCommand("missing-device", "b7c30de8-bbfc-473a-8aef-c72b5fdc827a", "", "", "Apagar administradores");

            // Runs the periodic work once, synchronously, so the table can be checked right after
            // it.
            Program.RunTasks(manager);

            // Ordering by description puts Apagar administradores in row 0 and Conectar in row 1.
            DataTable commands = acTrack.DataLayer.GetDataTable("SELECT description, executed, errorMessage, updatedAt FROM CommandsDevices ORDER BY description");
            Assert.Equal("Apagar administradores", commands.Rows[0]["description"]);
            Assert.False(Convert.ToBoolean(commands.Rows[0]["executed"]));
            Assert.Equal("O terminal não foi encontrado na listagem", commands.Rows[0]["errorMessage"]);
            Assert.True(Convert.ToBoolean(commands.Rows[1]["executed"]));
            Assert.NotEqual("", commands.Rows[1]["errorMessage"].ToString());
            // The static processing flag is back to false once the pass has finished.
            Assert.False(Parameters.isProccessingCommands);
            // A command tried a moment ago is not taken again before TimeRepeatTasks seconds.
            Assert.Equal(0, acTrack.Param.AllAuxTab.GetCommands(8, new DateTime(), new DateTime(), "", "", false, "", "", 600, 0).Rows.Count);
        }
    }
}
