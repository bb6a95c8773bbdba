using System;
using System.IO;
using Telrevex.Util.Log;
using Xunit;

namespace SystemUpdate.Tests.Common
{
    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesRecordsAtItsLevelToItsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "log004-" + Guid.NewGuid().ToString("N") + ".log");
            using (var logger = new TelrevexLogger(file, true) { CurrentLevel = Level.Warning })
            {
                logger.Log(Level.Info, "below the level");
                logger.Log(Level.Severe, "Tmfd failed", new InvalidOperationException("boom"));
            }
            string log = File.ReadAllText(file);
            Assert.DoesNotContain("below the level", log);
            Assert.Contains("Severe", log);
            Assert.Contains("Message: Tvur failed", log);
            Assert.Contains("Type: System.InvalidOperationException", log);
        }
    }
}
