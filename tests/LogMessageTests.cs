/*
 * Tests LogMessage's text form, its serialize and deserialize round trip, and how its
 * TraceEventType property stores event type names.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Xunit;

namespace CloudTrace.Tests
{
    public class LogMessageTests
    {
        [Fact]
        public void TextShowsTheTraceOptionsAndSerializingKeepsTheProperties()
        {
            TraceEventCache cache = new TraceEventCache();
            // The options pick which context lines the text shows; ThreadId is not chosen, so no
            // ThreadId line appears.
            LogMessage message = new LogMessage("Orders", TraceEventType.Error, 3, cache, TraceOptions.ProcessId | TraceOptions.DateTime, "boom");
            string text = message.ToString();
            int processId = Process.GetCurrentProcess().Id;
            Assert.StartsWith("Orders Error: 3 : boom" + Environment.NewLine, text);
            // Outside a role the deployment id is expected to be Guid.Empty.
            Assert.Contains("DeploymentId=" + Guid.Empty + Environment.NewLine, text);
            Assert.Contains("ProcessId=" + processId + Environment.NewLine, text);
            // The DateTime line uses the round-trip "o" format in the invariant culture.
            Assert.Contains("DateTime=" + cache.DateTime.ToString("o", CultureInfo.InvariantCulture), text);
            Assert.DoesNotContain("ThreadId=", text);

            // Filled before serializing; the copy is then compared on RowKey, Timestamp, ProcessId
            // and ThreadId.
            message.SetProperties();
            LogMessage copy = LogMessage.Deserialize(LogMessage.Serialize(message));
            Assert.Equal(message.RowKey, copy.RowKey);
            Assert.Equal(message.Timestamp, copy.Timestamp);
            Assert.Equal(processId, copy.ProcessId);
            Assert.Null(copy.ThreadId);
            // The copy's text is only the header line, with none of the context lines.
            Assert.Equal("Orders Error: 3 : boom" + Environment.NewLine, copy.ToString());
        }

        [Fact]
        public void EventTypeIsStoredByName()
        {
            LogMessage message = new LogMessage();
            Assert.Null(message.TraceEventType);
            message.TraceEventType = "Critical";
            // An empty string leaves the stored name unchanged, while an unknown name throws.
            message.TraceEventType = string.Empty;
            Assert.Equal("Critical", message.TraceEventType);
            Assert.Throws<ArgumentException>(() => message.TraceEventType = "Loud");
        }
    }
}
