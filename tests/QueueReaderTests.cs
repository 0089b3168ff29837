/*
 * Tests QueueReader against the shared Azurite queue "CloudTraceTests": reading single messages
 * and batches with and without deleting them, reading a missing queue as empty, and failing inside
 * a role that gives no connection string.
 */
using System;
using System.Linq;
using CloudTrace.Reader;
using Xunit;

namespace CloudTrace.Tests
{
    public class QueueReaderTests
    {
        [Fact]
        public void ReadsSinglesAndBatches()
        {
            Storage.EmptyQueue("CloudTraceTests");
            QueueTraceListener listener = new QueueTraceListener("useDevStorage=true;queueName=CloudTraceTests");
            foreach (string text in new[] { "a", "b", "c", "d", "e" })
            {
                listener.WriteLine(text);
            }

            QueueReader reader = new QueueReader();
            // -1 stands until the reader has read from the queue.
            Assert.Equal(-1, reader.MessageCount);
            // false reads without deleting, so the count stays 5, yet "a" stays hidden from the
            // reads below.
            Assert.Equal("a", reader.GetLogMessage(false).Message);
            Assert.Equal(5, reader.MessageCount);
            Assert.Equal("b", reader.GetLogMessage().Message);
            Assert.Equal(4, reader.MessageCount);
            reader.MaxBatchSize = 2;
            // Batches come back newest first.
            Assert.Equal(new[] { "d", "c" }, reader.GetLogMessages().Select(m => m.Message));
            // The 2 left are "a", read but not deleted, and "e".
            Assert.Equal(2, reader.MessageCount);
            // Only "e" is still visible; its plain text ends with ": " and the message.
            Assert.EndsWith(": e", reader.GetPlainTextMessages(false).Single());
            Assert.Null(reader.GetPlainTextMessage());
        }

        [Fact]
        public void MissingQueueReadsAsEmpty()
        {
            QueueReader reader = new QueueReader();
            Assert.Null(reader.GetLogMessage());
            // The queue is deleted after the reader's first read, so the later reads meet a
            // missing queue and are expected to return null or empty rather than throw.
            Storage.EmptyQueue("CloudTraceTests").Delete();

            Assert.Null(reader.GetLogMessage());
            Assert.Empty(reader.GetPlainTextMessages());
        }

        [Fact]
        public void MissingConnectionStringThrows()
        {
            using (new Role("queueName", "RoleQueue"))
            {
                // The role gives a queue name but no connection string setting.
                Assert.Throws<ApplicationException>(() => new QueueReader().GetLogMessage());
            }
        }
    }
}
