using System.IO;
using AccessTrackControlManager;
using Xunit;

namespace AccessTrackControlManager.Tests
{
    public class LogFileTests
    {
        [Fact]
        public void AddToFileAppendsEachLineAndSkipsWhenNoPathIsSet()
        {
            string path = Path.Combine(Path.GetTempPath(), "accesstrack-logfile-test.log");
            File.Delete(path);

            LogFile.PathWriteLog = path;
            LogFile.AddToFile("first");
            LogFile.AddToFile("second");
            LogFile.PathWriteLog = "";
            LogFile.AddToFile("third");

            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(path));
        }
    }
}
