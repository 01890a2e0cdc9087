/*
 * Checks the users limit against the push server licence: with no licence row, two employees
 * already reach the limit; a stored number of 3 leaves room, and 2 reaches the limit again.
 */
using AccessLogic;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    public class AccessTrackTests
    {
        [Fact]
        public void UsersLimitIsReachedWithoutLicenceAndAllowsBelowTheStoredNumber()
        {
            TestDb.Clear("PushServerLicence", "Employees");
            AccessTrack acTrack = TestDb.NewAccessTrack();
            AccessControlManager manager = new AccessControlManager(acTrack);
            acTrack.DataLayer.ExecuteNonQuery("INSERT INTO Employees (idEmployees, number, name) VALUES (UUID(), 1, 'Ana'), (UUID(), 2, 'Rui')");

            Assert.True(acTrack.HasReachedUsersLimit(0));

            manager.UpdatePushServerLicence(3, 0);
            Assert.False(acTrack.HasReachedUsersLimit(0));

            manager.UpdatePushServerLicence(2, 0);
            Assert.True(acTrack.HasReachedUsersLimit(0));
        }
    }
}
