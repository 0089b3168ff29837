// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// Client for the queue service of one account.
    /// </summary>
    public class CloudQueueClient
    {
        private readonly Storage.Queue.CloudQueueClient client;

        internal CloudQueueClient(Storage.Queue.CloudQueueClient client)
        {
            this.client = client;
        }

        public CloudQueue GetQueueReference(string queueName)
        {
            return new CloudQueue(client.GetQueueReference(queueName));
        }
    }
}
