/*
 * Shared helpers that every test class uses to reach the test database and the loopback network: a
 * DataLayerAccess factory, table clearing, device rows, a polling wait and a free-port finder. The
 * static constructor runs once before any helper is used. It sends log4net output to the console
 * and raises the root level to Error, so tests log only errors.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AccessLogic;
using DataLayer;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// The test database (accesstrack_test, made from schema.sql by scripts/test.sh).
    /// </summary>
    public static class TestDb
    {
        static TestDb()
        {
            log4net.Config.BasicConfigurator.Configure();
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Error;
        }

        public static DataLayerAccess DataLayer()
        {
            return new DataLayerAccess("1");
        }

        public static void Clear(params string[] tables)
        {
            DataLayerAccess dataLayer = DataLayer();
            foreach (string table in tables)
            {
                // Rows are deleted rather than tables dropped, so the schema stays. Table names
                // are joined into the SQL text, so only fixed names from the tests are passed.
                dataLayer.ExecuteNonQuery("DELETE FROM " + table);
            }
        }

        public static AccessTrack NewAccessTrack()
        {
            return new AccessTrack(DataLayer());
        }

        /// <summary>
        /// Adds an enabled device on 127.0.0.1 and returns its id.
        /// </summary>
        public static string AddDevice(string name, int port, string devicesType)
        {
            string idDevice = System.Guid.NewGuid().ToString();
            // Only name, address, port and type are set; every other column takes its database
            // default.
            DataLayer().ExecuteNonQuery("INSERT INTO Devices (idDevices, name, ip, port, devicesType) VALUES (@p0, @p1, '127.0.0.1', @p2, @p3)",
                idDevice, name, port, devicesType);
            return idDevice;
        }

        /// <summary>
        /// Waits for a device event's effect: fails when condition is still false after the given seconds.
        /// </summary>
        public static void Eventually(Func<bool> condition, string what, int seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is tried before any timeout check, so a condition that is already true
            // returns at once, even when seconds is 0.
            while (!condition())
            {
                // Polling every 50 ms gives the default 5 seconds about 100 tries before the
                // failure message names what.
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped right away so the
            // caller can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
