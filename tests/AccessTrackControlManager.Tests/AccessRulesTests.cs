/*
 * Exercises the access decisions of Employees.HasEmployeeAccess and Visitors.HasVisitorAccess
 * against the test database. AccessRows inserts employees, visitors, time zones with one schedule
 * row per day, user schedules and parameters, and reads back the motive of the latest written
 * move. Each test builds its rows and calls the decision through the Employee or Visitor helper,
 * with a Doors object whose direction is Entry or Exit. It then asserts both the result and the
 * denial motive stored in Moviments or VisitorsMoviments. The constructor empties every table
 * involved first, so no rows carry over from one test to the next.
 */
using System;
using AccessLogic.AccessDevices;
using AccessLogic.AccessEntities;
using DataLayer;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    /// <summary>
    /// Rows of the access cases: employees, visitors, time zones and schedules.
    /// </summary>
    internal static class AccessRows
    {
        /// <summary>
        /// Door movement types: the helpers put one of these into Doors.DoorMovimentType to make an
        /// attempt an entry or an exit.
        /// </summary>
        public const string Entry = "f7d54d48-65c3-4f13-8bb9-90cc9e27f57b";
        public const string Exit = "0f123128-449c-4c6a-b401-43aa66ba91ae";

        /// <summary>
        /// Adds an employee that is enabled and has access by default; state and password are the
        /// same for every row. Returns the new GUID so that schedules, cards and groups can refer
        /// to it.
        /// </summary>
        public static string AddEmployee(int number, bool enable = true, bool hasAccess = true, string name = "Ana")
        {
            string id = Guid.NewGuid().ToString();
            // Placeholders follow argument order, not column order: @p4 is name and @p2 is enable,
            // so the VALUES list reads id, number, name, enable, hasAccess.
            TestDb.DataLayer().ExecuteNonQuery("INSERT INTO Employees (idEmployees, number, name, enable, hasAccess, idState, password) VALUES (@p0, @p1, @p4, @p2, @p3, '4a4ba34f-3395-4544-843c-db227dd9c1fb', '1234')",
                id, number, enable, hasAccess, name);
            return id;
        }

        public static string AddVisitor(int number, bool active = true, string name = "Rui")
        {
            string id = Guid.NewGuid().ToString();
            // Same pattern: @p3 is name and @p2 is active; allowAcess is always 1, so these
            // helpers never make a visitor without it.
            TestDb.DataLayer().ExecuteNonQuery("INSERT INTO Visitors (idVisitors, visitorNumber, name, active, allowAcess) VALUES (@p0, @p1, @p3, @p2, 1)", id, number, active, name);
            return id;
        }

        /// <summary>
        /// A time zone open from start to stop every day of the week (and on holidays when withHolidays); returns its id.
        /// </summary>
        public static string AddTimeZone(string start, string stop, bool withHolidays = false)
        {
            string id = Guid.NewGuid().ToString();
            DataLayerAccess dataLayer = TestDb.DataLayer();
            // Every time zone made here has number 2 and name 'tz'; only its id tells two of them
            // apart.
            dataLayer.ExecuteNonQuery("INSERT INTO TimeZones (idTimeZones, number, name) VALUES (@p0, 2, 'tz')", id);
            // Seven rows with dayOfWeek 0 to 6, or eight with holidays, where the eighth has
            // dayOfWeek 7; every row has the same start and stop.
            for (int day = 0; day < (withHolidays ? 8 : 7); day++)
            {
                dataLayer.ExecuteNonQuery("INSERT INTO TimeZonesSchedules (idTimeZonesSchedules, idTimeZones, dayOfWeek, startHour, stopHour) VALUES (UUID(), @p0, @p1, @p2, @p3)",
                    id, day, start, stop);
            }
            return id;
        }

        /// <summary>
        /// The schedule of an employee or visitor (table EmployeesSchedules or VisitorsSchedules) on the device, in force now.
        /// </summary>
        public static void AddSchedule(string table, string idUser, string idDevice, string idTimeZones)
        {
            // The key and owner columns come from the table name: EmployeesSchedules gives
            // idEmployeesSchedules and idEmployees, and any other name gives idVisitors, as
            // VisitorsSchedules needs. The schedule is valid from one year before the database's
            // NOW() to one year after it.
            TestDb.DataLayer().ExecuteNonQuery("INSERT INTO " + table + " (id" + table + ", id" + (table == "EmployeesSchedules" ? "Employees" : "Visitors")
                + ", idDevices, idTimeZones, startDate, endDate) VALUES (UUID(), @p0, @p1, @p2, NOW() - INTERVAL 1 YEAR, NOW() + INTERVAL 1 YEAR)",
                idUser, idDevice, idTimeZones);
        }

        public static void SetParameter(string name, string value)
        {
            // REPLACE removes any row that clashes on a unique key before inserting, so a later
            // call for a keyed name replaces the value instead of adding a second row.
            TestDb.DataLayer().ExecuteNonQuery("REPLACE INTO Parameters (name, value) VALUES (@p0, @p1)", name, value);
        }

        public static string LastMotive(string table)
        {
            // Takes the latest row by createdAt in the given move table (Moviments or
            // VisitorsMoviments); the assertions rely on the attempt just made being that row.
            return TestDb.DataLayer().ExecuteScalar("SELECT movimentMotive FROM " + table + " ORDER BY createdAt DESC LIMIT 1").ToString();
        }
    }

    public class AccessRulesTests
    {
        private const string Device = "dev-rules";
        private readonly DataLayerAccess _dataLayer = TestDb.DataLayer();
        /// <summary>
        /// Midnight of the run's day; every attempt time is built from it, e.g.
        /// _today.AddHours(7).AddMinutes(55) is 07:55.
        /// </summary>
        private readonly DateTime _today = DateTime.Today;

        public AccessRulesTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test and each
            // test starts from empty tables, Parameters included, so a parameter exists only if
            // that test sets it.
            TestDb.Clear("Employees", "Visitors", "EmployeesRfidCards", "VisitorCardRequisition", "TimeZones", "TimeZonesSchedules", "EmployeesSchedules",
                "VisitorsSchedules", "Groups", "GroupsEmployees", "GroupsSchedules", "Holidays", "EmployeesVacations", "EmployeesAbsences", "Parameters",
                "Moviments", "MovimentsLogs", "VisitorsMoviments", "VisitorsMovimentsLogs", "DevicesRestrictTimezones");
        }

        /// <summary>
        /// Asks whether an employee is allowed at one device and moment. allowOnDays fills three
        /// consecutive flags at once and tolerance fills two; the holiday test shows allowOnDays
        /// letting holiday and vacation days through, and the schedule test shows tolerance
        /// widening entry before the start and exit after the stop.
        /// </summary>
        private bool Employee(int number, DateTime date, string direction, bool allowOnDays = false, int tolerance = 0)
        {
            Doors door = new Doors(_dataLayer);
            // The direction comes from the door; the anti-passback test also makes a call with a
            // Doors that has no direction set.
            door.DoorMovimentType = direction;
            return new Employees(_dataLayer).HasEmployeeAccess(number, Device, date, 1, door, allowOnDays, allowOnDays, allowOnDays, false,
                tolerance, tolerance, true, true, -1, -1, -1, -1, "-1", false, false);
        }

        private bool Visitor(int number, DateTime date, string direction, bool antiPassback = false)
        {
            Doors door = new Doors(_dataLayer);
            door.DoorMovimentType = direction;
            // HasVisitorAccess returns a number, and any value of 0 or more counts as granted
            // here. antiPassback goes in as an argument, not through Parameters.
            return new Visitors(_dataLayer).HasVisitorAccess(number, Device, date, 1, door, false, false, false, 0, 0, true, "", antiPassback, -1, false, "", false, false) >= 0;
        }

        [Fact]
        public void EmployeeMustExistBeActiveWithAccessAndWithAnActiveCard()
        {
            // The zone runs from 00:00 to 23:59 every day, so the schedule never causes a denial
            // here and only the user and card rules decide.
            string idTimeZone = AccessRows.AddTimeZone("00:00", "23:59");
            string inactive = AccessRows.AddEmployee(1, enable: false);
            string withoutAccess = AccessRows.AddEmployee(2, hasAccess: false);
            string withCard = AccessRows.AddEmployee(3);
            foreach (string id in new[] { inactive, withoutAccess, withCard })
            {
                AccessRows.AddSchedule("EmployeesSchedules", id, Device, idTimeZone);
            }
            DateTime noon = _today.AddHours(12);

            Assert.False(Employee(1, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: utilizador inativo ou sem acesso", AccessRows.LastMotive("Moviments"));
            Assert.False(Employee(2, noon.AddMinutes(1), AccessRows.Entry));
            // Number 99 has no row, yet the denial is still written to Moviments, under the fixed
            // idEmployees asserted next.
            Assert.False(Employee(99, noon, AccessRows.Entry));
            Assert.Equal("2f890c23-f934-4b95-ad6d-8a7cbda52b22", _dataLayer.ExecuteScalar("SELECT idEmployees FROM Moviments ORDER BY createdAt DESC LIMIT 1"));

            // An inactive card alone causes a denial with its own motive, even though the employee
            // is enabled and has access.
            _dataLayer.ExecuteNonQuery("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number, active) VALUES (UUID(), @p0, '555', 0)", withCard);
            Assert.False(Employee(3, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: cartão inativo", AccessRows.LastMotive("Moviments"));
            // With a second, active card, the same employee is admitted.
            _dataLayer.ExecuteNonQuery("INSERT INTO EmployeesRfidCards (idEmployeesRfidCards, idEmployees, number, active) VALUES (UUID(), @p0, '556', 1)", withCard);
            Assert.True(Employee(3, noon.AddMinutes(1), AccessRows.Entry));
            // A granted entry is written with a fixed movimentType value.
            Assert.Equal("36fed3ea-aede-4fa4-b826-b2e647d372b4", _dataLayer.ExecuteScalar("SELECT movimentType FROM Moviments ORDER BY createdAt DESC LIMIT 1"));
            // Both attempts by employee 3, the denied one and the granted one, leave a
            // MovimentsLogs row.
            Assert.Equal(2, Convert.ToInt32(_dataLayer.ExecuteScalar("SELECT COUNT(*) FROM MovimentsLogs WHERE idEmployees = @p0", withCard)));
        }

        [Fact]
        public void ScheduleOfTheEmployeeOrItsGroupWithEntryAndExitTolerances()
        {
            // The window is 08:00 to 09:00. With tolerance 10: entry at 07:55 is five minutes
            // early and admitted, entry at 07:45 is fifteen minutes early and denied, exit at
            // 09:05 is admitted, entry at 09:06 is denied and exit at 07:55 is denied. The
            // tolerances therefore widen only entry before the start and exit after the stop.
            string idTimeZone = AccessRows.AddTimeZone("08:00", "09:00");
            AccessRows.AddSchedule("EmployeesSchedules", AccessRows.AddEmployee(1), Device, idTimeZone);
            // Employee 2 has no schedule of its own, only one through group g1; employee 3 has
            // neither and serves as the control.
            string inGroup = AccessRows.AddEmployee(2);
            AccessRows.AddEmployee(3);
            _dataLayer.ExecuteNonQuery("INSERT INTO Groups (idGroups, number, name) VALUES ('g1', '01', 'G')");
            _dataLayer.ExecuteNonQuery("INSERT INTO GroupsEmployees (idGroups, idEmployees) VALUES ('g1', @p0)", inGroup);
            // The group schedule is valid from one day before NOW() to one day after it.
            _dataLayer.ExecuteNonQuery("INSERT INTO GroupsSchedules (idGroupsSchedules, idGroups, idDevices, idTimeZones, startDate, endDate) VALUES (UUID(), 'g1', @p0, @p1, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY)",
                Device, idTimeZone);

            Assert.True(Employee(1, _today.AddHours(7).AddMinutes(55), AccessRows.Entry, tolerance: 10));
            Assert.False(Employee(1, _today.AddHours(7).AddMinutes(45), AccessRows.Entry, tolerance: 10));
            Assert.Equal("Acesso Negado: fora do horário", AccessRows.LastMotive("Moviments"));
            Assert.True(Employee(1, _today.AddHours(9).AddMinutes(5), AccessRows.Exit, tolerance: 10));
            Assert.False(Employee(1, _today.AddHours(9).AddMinutes(6), AccessRows.Entry, tolerance: 10));
            Assert.False(Employee(1, _today.AddHours(7).AddMinutes(55), AccessRows.Exit, tolerance: 10));

            Assert.True(Employee(2, _today.AddHours(8).AddMinutes(30), AccessRows.Entry));
            Assert.False(Employee(3, _today.AddHours(8).AddMinutes(30), AccessRows.Entry));

            // A time zone the device is restricted to replaces the users' own.
            _dataLayer.ExecuteNonQuery("INSERT INTO DevicesRestrictTimezones (idDevicesRestrictTimezones, idDevices, idTimeZones) VALUES (UUID(), @p0, @p1)",
                Device, AccessRows.AddTimeZone("10:00", "11:00"));
            // Employee 2's group window of 08:00 to 09:00 no longer admits.
            Assert.False(Employee(2, _today.AddHours(8).AddMinutes(31), AccessRows.Entry));
            Assert.True(Employee(2, _today.AddHours(10).AddMinutes(30), AccessRows.Entry));
            // Employee 3 has no schedule, and the restricted window does not give it one.
            Assert.False(Employee(3, _today.AddHours(10).AddMinutes(30), AccessRows.Entry));
        }

        [Fact]
        public void HolidaysVacationsAndAbsencesDenyUnlessTheParametersAllowThem()
        {
            string onHoliday = AccessRows.AddEmployee(1);
            // Employee 1's time zone has the holiday row, so its 10:00 to 11:00 window also
            // applies on holidays.
            AccessRows.AddSchedule("EmployeesSchedules", onHoliday, Device, AccessRows.AddTimeZone("10:00", "11:00", withHolidays: true));
            string onVacation = AccessRows.AddEmployee(2);
            string absent = AccessRows.AddEmployee(3);
            // Employees 2 and 3 share an all-day zone, so only the vacation and the absence
            // decide.
            string allDay = AccessRows.AddTimeZone("00:00", "23:59");
            AccessRows.AddSchedule("EmployeesSchedules", onVacation, Device, allDay);
            AccessRows.AddSchedule("EmployeesSchedules", absent, Device, allDay);
            DateTime date = _today.AddHours(10).AddMinutes(30);
            // The holiday is tomorrow, so today is an ordinary day for employee 1.
            _dataLayer.ExecuteNonQuery("INSERT INTO Holidays (idHolidays, date, description) VALUES (UUID(), @p0, 'Feriado')", _today.AddDays(1));
            // The vacation starts and ends today, covering just this day.
            _dataLayer.ExecuteNonQuery("INSERT INTO EmployeesVacations (idEmployeesVacations, idEmployees, startDate, endDate) VALUES (UUID(), @p0, @p1, @p1)", onVacation, _today);
            // The absence runs from 09:30 to 11:30 today, around the 10:30 attempt.
            _dataLayer.ExecuteNonQuery("INSERT INTO EmployeesAbsences (idEmployeesAbsences, idEmployees, startDate, endDate) VALUES (UUID(), @p0, @p1, @p2)", absent, date.AddHours(-1), date.AddHours(1));

            Assert.True(Employee(1, date, AccessRows.Entry));
            Assert.False(Employee(1, date.AddDays(1), AccessRows.Entry));
            Assert.Equal("Acesso Negado: feriado", AccessRows.LastMotive("Moviments"));
            // With allowOnDays the holiday is let through, but the holiday window still applies,
            // so 12:30 tomorrow falls outside 10:00 to 11:00 and is denied on the next line.
            Assert.True(Employee(1, date.AddDays(1).AddMinutes(1), AccessRows.Entry, allowOnDays: true));
            Assert.False(Employee(1, date.AddDays(1).AddHours(2), AccessRows.Entry, allowOnDays: true));

            Assert.False(Employee(2, date, AccessRows.Entry));
            Assert.Equal("Acesso Negado: em férias", AccessRows.LastMotive("Moviments"));
            Assert.True(Employee(2, date.AddMinutes(1), AccessRows.Entry, allowOnDays: true));
            // Yesterday at 10:30 falls outside the vacation and is admitted without any flag.
            Assert.True(Employee(2, date.AddDays(-1), AccessRows.Entry));

            Assert.False(Employee(3, date, AccessRows.Entry));
            Assert.Equal("Acesso Negado: ausência", AccessRows.LastMotive("Moviments"));
            // 12:30 is an hour after the absence ends, so it is admitted.
            Assert.True(Employee(3, date.AddHours(2), AccessRows.Entry));
        }

        [Fact]
        public void AntiPassbackDeniesASecondMoveInTheSameDirectionAndNearMovesAreNotWrittenTwice()
        {
            string idEmployee = AccessRows.AddEmployee(1);
            AccessRows.AddSchedule("EmployeesSchedules", idEmployee, Device, AccessRows.AddTimeZone("00:00", "23:59"));
            DateTime noon = _today.AddHours(12);
            // The parameter turns anti-passback on for employees; the attempts below are one
            // minute apart.
            AccessRows.SetParameter("AntiPassbackEmployees", "1");

            Assert.True(Employee(1, noon, AccessRows.Entry));
            // A second entry with no exit in between is denied.
            Assert.False(Employee(1, noon.AddMinutes(1), AccessRows.Entry));
            Assert.Equal("Acesso Negado: entrada repetida", AccessRows.LastMotive("Moviments"));
            Assert.True(Employee(1, noon.AddMinutes(2), AccessRows.Exit));
            Assert.False(Employee(1, noon.AddMinutes(3), AccessRows.Exit));
            Assert.Equal("Acesso Negado: saída repetida", AccessRows.LastMotive("Moviments"));
            // Without a door direction, the terminal's state says it: 0 entry.
            Assert.True(new Employees(_dataLayer).HasEmployeeAccess(1, Device, noon.AddMinutes(4), 1, new Doors(_dataLayer), false, false, false, false,
                0, 0, true, true, -1, 0, -1, 0, "-1", false, false));
            // The entry at +4 counts as the last move, so another entry at +5 is denied.
            Assert.False(Employee(1, noon.AddMinutes(5), AccessRows.Entry));

            AccessRows.SetParameter("timeBetweenMovs", "5");
            Assert.True(Employee(1, noon.AddMinutes(8), AccessRows.Exit));
            // Seven attempts from +0 to +8 all reach MovimentsLogs, but Moviments holds only six;
            // the exit at +8 comes three minutes after the previous move, within timeBetweenMovs.
            Assert.Equal(6, Convert.ToInt32(_dataLayer.ExecuteScalar("SELECT COUNT(*) FROM Moviments")));
            Assert.Equal(7, Convert.ToInt32(_dataLayer.ExecuteScalar("SELECT COUNT(*) FROM MovimentsLogs")));
        }

        [Fact]
        public void VisitorMustBeActiveWithAValidCardInScheduleAndPassAntiPassback()
        {
            string idTimeZone = AccessRows.AddTimeZone("08:00", "18:00");
            string inactive = AccessRows.AddVisitor(1, active: false);
            string expired = AccessRows.AddVisitor(2);
            string visitor = AccessRows.AddVisitor(3);
            // Visitor 4 gets no schedule at all.
            AccessRows.AddVisitor(4);
            foreach (string id in new[] { inactive, expired, visitor })
            {
                AccessRows.AddSchedule("VisitorsSchedules", id, Device, idTimeZone);
            }
            // Visitor 2's card expired yesterday.
            _dataLayer.ExecuteNonQuery("INSERT INTO VisitorCardRequisition (idVisitorCardRequisition, idVisitors, cardNumber, date, expirationDate) VALUES (UUID(), @p0, '77', NOW(), NOW() - INTERVAL 1 DAY)", expired);
            DateTime noon = _today.AddHours(12);

            Assert.False(Visitor(1, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: utilizador inativo ou sem acesso", AccessRows.LastMotive("VisitorsMoviments"));
            Assert.False(Visitor(2, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: cartão expirado", AccessRows.LastMotive("VisitorsMoviments"));
            Assert.False(Visitor(4, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: visitante fora do horário", AccessRows.LastMotive("VisitorsMoviments"));
            // 19:00 is after visitor 3's window of 08:00 to 18:00.
            Assert.False(Visitor(3, _today.AddHours(19), AccessRows.Entry));
            // No visitor numbered 99 exists.
            Assert.False(Visitor(99, noon, AccessRows.Entry));
            Assert.Equal("Acesso Negado: visitante não identificado", AccessRows.LastMotive("VisitorsMoviments"));

            // With antiPassback, the entry is admitted, a repeat entry a minute later is denied,
            // and an exit after that is admitted again.
            Assert.True(Visitor(3, noon, AccessRows.Entry, antiPassback: true));
            Assert.False(Visitor(3, noon.AddMinutes(1), AccessRows.Entry, antiPassback: true));
            Assert.Equal("Acesso Negado: entrada repetida", AccessRows.LastMotive("VisitorsMoviments"));
            Assert.True(Visitor(3, noon.AddMinutes(2), AccessRows.Exit, antiPassback: true));
        }
    }
}
