// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// One queue in the queue service.
    /// </summary>
    public class CloudQueue
    {
        private readonly Storage.Queue.CloudQueue queue;

        internal CloudQueue(Storage.Queue.CloudQueue queue)
        {
            this.queue = queue;
        }

        public bool CreateIfNotExist()
        {
            return StorageClientException.Call(() => queue.CreateIfNotExists());
        }

        public void AddMessage(CloudQueueMessage message)
        {
            StorageClientException.Call(() => queue.AddMessage(message.Message));
        }

        /// <summary>
        /// Adds the message in the background, then calls the callback, which may be null.
        /// </summary>
        public IAsyncResult BeginAddMessage(CloudQueueMessage message, AsyncCallback callback, object state)
        {
            return queue.BeginAddMessage(message.Message, callback, state);
        }

        /// <summary>
        /// Gets the next message, or null when the queue is empty.
        /// </summary>
        public CloudQueueMessage GetMessage()
        {
            Storage.Queue.CloudQueueMessage message = StorageClientException.Call(() => queue.GetMessage());
            return message != null ? new CloudQueueMessage(message) : null;
        }

        public IEnumerable<CloudQueueMessage> GetMessages(int messageCount)
        {
            return StorageClientException.Call(() => queue.GetMessages(messageCount).Select(m => new CloudQueueMessage(m)).ToList());
        }

        public void DeleteMessage(CloudQueueMessage message)
        {
            Storage.OperationContext context = new Storage.OperationContext();
            try
            {
                StorageClientException.Call(() => queue.DeleteMessage(message.Message, null, context));
            }
            catch (StorageClientException e) when (e.ExtendedErrorInformation?.ErrorCode == StorageErrorCodeStrings.MessageNotFound &&
                context.RequestResults.First().HttpStatusCode == 0)
            {
                // Under Mono a request to a local service now and then fails with "Error writing
                // headers" after the service has run it. The retry then finds no message, because
                // that first try deleted it.
            }
        }

        public int RetrieveApproximateMessageCount()
        {
            StorageClientException.Call(() => queue.FetchAttributes());
            return queue.ApproximateMessageCount.Value;
        }
    }
}
