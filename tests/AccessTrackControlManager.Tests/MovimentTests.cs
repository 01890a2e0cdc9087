/*
 * Exercises the employee and visitor movement queries against the test database. Each test starts
 * from emptied employee, visitor, movement and movement-log tables. It seeds rows through the
 * EmployeeMoviments and VisitorMoviments entry points. It then checks who counts as inside a set
 * of devices, which movement is the last one before a given time, and how log rows are judged
 * duplicates within one second.
 */
using System;
using System.Data;
using System.Linq;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    public class MovimentTests
    {
        private const string Granted = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
        private const string Denied = "1915450a-6903-4e24-9bfc-ef107adb1c11";
        private readonly DataLayerAccess _dataLayer = TestDb.DataLayer();
        /// <summary>
        /// All moves are placed minutes from noon today, so offsets such as −1 or +5 stay on the
        /// same calendar date.
        /// </summary>
        private readonly DateTime _noon = DateTime.Today.AddHours(12);

        public MovimentTests()
        {
            TestDb.Clear("Employees", "Visitors", "Moviments", "MovimentsLogs", "VisitorsMoviments", "VisitorsMovimentsLogs");
        }

        private void AddEmployeeMove(string idEmployee, int minutes, string type, string direction, string idDevice = "d1")
        {
            // Day, month and year are taken from the same date as the timestamp so the split
            // fields and the full time agree.
            DateTime date = _noon.AddMinutes(minutes);
            new EmployeeMoviments(_dataLayer, idEmployee, date.Day, date.Month, date.Year, date, type, idDevice, "", false, "m", new Doors(_dataLayer), direction, -1, false, true, -1, "-1").AddMoveDB();
        }

        [Fact]
        public void LastMovimentsIgnoreDeniedMovesAndGiveWhoIsInsideTheDevicesZone()
        {
            string ana = AccessRows.AddEmployee(1);
            string rui = AccessRows.AddEmployee(2);
            string eva = AccessRows.AddEmployee(3);
            // Ana enters, then gets a denied exit; Rui enters and leaves with two granted moves;
            // Eva enters at d2, then has a move of another type and direction at d1.
            AddEmployeeMove(ana, 0, Granted, AccessRows.Entry);
            AddEmployeeMove(ana, 1, Denied, AccessRows.Exit);
            AddEmployeeMove(rui, 0, Granted, AccessRows.Entry);
            AddEmployeeMove(rui, 2, Granted, AccessRows.Exit);
            AddEmployeeMove(eva, 0, Granted, AccessRows.Entry, "d2");
            AddEmployeeMove(eva, 3, "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", "9e2bd17b-a423-48be-b412-8d1b898cd3df", "d1");

            // The device list is passed as a ready-quoted SQL list. The expected numbers 1 and 3
            // mean that Ana still counts as inside despite her denied exit, Rui is out after his
            // granted exit, and Eva counts through her last move at d1.
            DataTable inside = new EmployeeMoviments(_dataLayer).GetEmployeesLastMoviment("'d1', 'd3'");
            Assert.Equal(new[] { 1, 3 }, inside.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["number"])).OrderBy(n => n).ToArray());

            // Searching back from noon+5 returns Ana's entry at noon rather than her denied exit
            // at noon+1. From noon−1 nothing is found, since all her moves are later.
            DataTable last = new EmployeeMoviments(_dataLayer).GetLastMovimentFromDateTime(1, ana, _noon.AddMinutes(5));
            Assert.Equal(AccessRows.Entry, last.Rows[0]["idMovimentsDirection"]);
            Assert.Equal(0, new EmployeeMoviments(_dataLayer).GetLastMovimentFromDateTime(1, ana, _noon.AddMinutes(-1)).Rows.Count);
            // Unlike the previous query, the per-date query returns the denied move as its first
            // row.
            DataTable ofDate = new EmployeeMoviments(_dataLayer).GetLastEmployeeMovimentsOfDate(ana, 1, _noon);
            Assert.Equal(Denied, ofDate.Rows[0]["movimentType"]);

            string visitor = AccessRows.AddVisitor(7);
            DateTime date = _noon;
            // A visitor's granted entry at d1 makes visitor number 7 the first row of that
            // device's inside list.
            new VisitorMoviments(_dataLayer, visitor, date.Day, date.Month, date.Year, date, Granted, "d1", "", false, "m", new Doors(_dataLayer), AccessRows.Entry, "77", -1).AddMoveDB(false);
            Assert.Equal(7, Convert.ToInt32(new VisitorMoviments(_dataLayer).GetVisitorsLastMoviment("'d1'").Rows[0]["number"]));
        }

        [Fact]
        public void DuplicatedLogIsTheSameUserNumberAtTheSameSecond()
        {
            string ana = AccessRows.AddEmployee(1);
            string visitor = AccessRows.AddVisitor(7);
            // The log is stamped 300 ms past noon, so the checks below show that a duplicate means
            // the same whole second.
            DateTime date = _noon.AddMilliseconds(300);
            new EmployeeMoviments(_dataLayer).AddMovimentsLogs(ana, date, date.Day, date.Month, date.Year, 1, "d1", null, AccessRows.Entry);
            new VisitorMoviments(_dataLayer).AddMovimentsVisitorLogs(visitor, date, date.Day, date.Month, date.Year, 1, "d1", null, AccessRows.Entry, "77");

            // At 700 ms past noon the check matches the same second, but at noon+1 s it does not.
            Assert.True(new EmployeeMoviments(_dataLayer).IsDuplicatedMovimentLog(1, _noon.AddMilliseconds(700)));
            Assert.False(new EmployeeMoviments(_dataLayer).IsDuplicatedMovimentLog(1, _noon.AddSeconds(1)));
            // Number 7 exists only as a visitor, so the employee check misses it even in the same
            // second. The visitor check matches at noon but not one second earlier.
            Assert.False(new EmployeeMoviments(_dataLayer).IsDuplicatedMovimentLog(7, _noon));
            Assert.True(new VisitorMoviments(_dataLayer).IsDuplicatedMovementLog(7, _noon));
            Assert.False(new VisitorMoviments(_dataLayer).IsDuplicatedMovementLog(7, _noon.AddSeconds(-1)));
        }
    }
}
