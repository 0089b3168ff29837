/*
 * Tests QueueTraceListener by writing to the shared queue and reading back with QueueReader. It
 * covers a TraceSource set up in App.config, dropping empty text, joining TraceData items, async
 * writes that are complete after Close, and a bad boolean attribute that fails one write without
 * spoiling the next. The constructor empties the queue before each test.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CloudTrace.Reader;
using Xunit;

namespace CloudTrace.Tests
{
    public class QueueTraceListenerTests
    {
        public QueueTraceListenerTests()
        {
            // xUnit builds a new instance for each test, so every test starts with an empty queue.
            Storage.EmptyQueue("CloudTraceTests");
        }

        [Fact]
        public void TraceEventIsReadBackWithQueueReader()
        {
            // The source and its listener are registered in App.config.
            TraceSource source = new TraceSource("Orders");
            // "{0}" is filled with "C", giving "disk C full".
            source.TraceEvent(TraceEventType.Warning, 7, "disk {0} full", "C");
            // Closed before reading so the write is stored in the queue.
            source.Close();

            LogMessage message = new QueueReader().GetLogMessage();
            Assert.Equal("disk C full", message.Message);
            Assert.Equal("Orders", message.Source);
            Assert.Equal("Warning", message.TraceEventType);
            Assert.Equal(7, message.EventId);
            Assert.Equal(Process.GetCurrentProcess().Id, message.ProcessId);
            // ThreadId is a string and is expected to be filled in.
            Assert.NotEmpty(message.ThreadId);
        }

        [Fact]
        public void EmptyTextIsDroppedAndDataIsJoined()
        {
            QueueTraceListener listener = new QueueTraceListener("useDevStorage=true;queueName=CloudTraceTests");
            // An empty line is expected to queue nothing, so the only message comes from
            // TraceData.
            listener.WriteLine(string.Empty);
            // The items 1, null and 3 are joined with ", ", and the null becomes empty text: "1, ,
            // 3".
            listener.TraceData(new TraceEventCache(), "Orders", TraceEventType.Information, 1, 1, null, 3);
            listener.Close();

            Assert.Equal(new[] { "1, , 3" }, new QueueReader().GetLogMessages().Select(m => m.Message));
        }

        [Fact]
        public void AsyncWritesAreAllStoredWhenClosed()
        {
            // With async=true writes run in the background, so Close has to wait for all 20.
            QueueTraceListener listener = new QueueTraceListener("useDevStorage=true;queueName=CloudTraceTests;async=true");
            for (int i = 0; i < 20; i++)
            {
                listener.WriteLine("message " + i);
            }
            listener.Close();

            Assert.Equal(20, new QueueReader().GetLogMessages(false).Length);
        }

        [Fact]
        public void BadBooleanThrowsAndNextSaveTriesAgain()
        {
            // The attribute is read before initializeData.
            QueueTraceListener listener = new QueueTraceListener("useDevStorage=true;queueName=CloudTraceTests");
            // "yes" is not a valid boolean, so this write throws and "lost" is never queued.
            listener.Attributes["useDevStorage"] = "yes";
            Assert.Throws<FormatException>(() => listener.WriteLine("lost"));

            listener.Attributes["useDevStorage"] = "true";
            // With a valid value the next write succeeds, so the settings are read again after a
            // failure.
            listener.WriteLine("kept");

            // The queue was emptied in the constructor, so "kept" coming first shows "lost" never
            // reached it.
            Assert.Equal("kept", new QueueReader().GetLogMessage().Message);
        }
    }
}
