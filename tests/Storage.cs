using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;

// The tests share Azurite's queue "CloudTraceTests" (the reader's queueName) and the process's
// environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudTrace.Tests
{
    /// <summary>
    /// Opens the tests' queue and table in Azurite directly, without the library.
    /// </summary>
    internal static class Storage
    {
        public static CloudQueue EmptyQueue(string name)
        {
            CloudQueue queue = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudQueueClient().GetQueueReference(name.ToLowerInvariant());
            queue.CreateIfNotExists();
            queue.Clear();
            return queue;
        }

        public static CloudTable NoTable(string name)
        {
            CloudTable table = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudTableClient().GetTableReference(name);
            table.DeleteIfExists();
            return table;
        }
    }
}
