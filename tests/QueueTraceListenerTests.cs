using System.Diagnostics;
using CloudTrace.Reader;
using Xunit;

namespace CloudTrace.Tests
{
    public class QueueTraceListenerTests
    {
        [Fact]
        public void TraceEventIsReadBackWithQueueReader()
        {
            TraceSource source = new TraceSource("Orders");
            source.TraceEvent(TraceEventType.Warning, 7, "disk {0} full", "C");
            source.Close();

            LogMessage message = new QueueReader().GetLogMessage();
            Assert.Equal("disk C full", message.Message);
            Assert.Equal("Orders", message.Source);
            Assert.Equal("Warning", message.TraceEventType);
            Assert.Equal(7, message.EventId);
            Assert.Equal(Process.GetCurrentProcess().Id, message.ProcessId);
            Assert.NotEmpty(message.ThreadId);
        }
    }
}
