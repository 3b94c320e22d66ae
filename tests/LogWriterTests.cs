/*
 * Checks that WriteLog given a segment writes under logs, the segment and today's date, relative
 * to the current folder, which is first set to a fresh temp folder.
 */
using System;
using System.IO;
using System.Linq;
using dropCopy;
using Xunit;

namespace tests
{
    public class LogWriterTests
    {
        [Fact]
        public void LogsForASegmentGoToThatSegmentsFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dropCopyTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            LogWriter.WriteLog("for the segment", "NSEFO");
            LogWriter.WriteLog("for no segment", string.Empty);

            string logs = Path.Combine(folder, "logs", "NSEFO", DateTime.Now.ToString("dd-MM-yyyy"));
            // Single requires exactly one file there, so the segment-less line must not add
            // another.
            Assert.Contains("for the segment", File.ReadAllText(Directory.GetFiles(logs).Single()));
        }
    }
}
