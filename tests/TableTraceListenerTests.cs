/*
 * Tests TableTraceListener against Azurite's table "CloudTraceTests": a traced event becomes one
 * entity whose properties hold the event's fields, and async writes are all stored once the
 * listener is flushed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

namespace CloudTrace.Tests
{
    public class TableTraceListenerTests
    {
        /// <summary>
        /// Runs for each test instance and deletes the table, so every test starts without it and
        /// the listener is expected to create it.
        /// </summary>
        private readonly CloudTable table = Storage.NoTable("CloudTraceTests");

        [Fact]
        public void TraceEventIsAddedToTheTable()
        {
            // SourceLevels.All lets the Error event through. This listener is added in code, not
            // through App.config.
            TraceSource source = new TraceSource("Billing", SourceLevels.All);
            source.Listeners.Add(new TableTraceListener("useDevStorage=true;tableName=CloudTraceTests"));
            source.TraceEvent(TraceEventType.Error, 42, "card declined");
            // Closed before querying so the entity is stored.
            source.Close();

            DynamicTableEntity entity = table.ExecuteQuery(new TableQuery<DynamicTableEntity>()).Single();
            // Outside a role the partition key is expected to be Guid.Empty.
            Assert.Equal(Guid.Empty.ToString(), entity.PartitionKey);
            // 19 digits, an underscore, then a 36-character hyphenated lowercase hex GUID.
            Assert.Matches("^[0-9]{19}_[0-9a-f-]{36}$", entity.RowKey);
            Assert.Equal("card declined", entity.Properties["Message"].StringValue);
            Assert.Equal("Billing", entity.Properties["Source"].StringValue);
            Assert.Equal("Error", entity.Properties["TraceEventType"].StringValue);
            Assert.Equal(42, entity.Properties["EventId"].Int32Value);
        }

        [Fact]
        public void AsyncWritesAreAllStoredWhenFlushed()
        {
            TableTraceListener listener = new TableTraceListener("useDevStorage=true;tableName=CloudTraceTests;async=true");
            for (int i = 0; i < 10; i++)
            {
                listener.WriteLine("message " + i);
            }
            // Flush, not Close, is what must wait here for all 10 background saves.
            listener.Flush();

            Assert.Equal(10, table.ExecuteQuery(new TableQuery<DynamicTableEntity>()).Count());
        }
    }
}
