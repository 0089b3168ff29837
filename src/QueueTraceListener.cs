using System.Diagnostics;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using System.Threading;

// This TraceListener trace writes to an Azure Queue as the data store for messages.
// It avoids use of the TraceListener's output mechanisms.

namespace CloudTrace
{
    public class QueueTraceListener : CloudTraceListener
    {
        private CloudQueue queue;

        public QueueTraceListener(string initializeData): base (initializeData)
        {}

        /// <summary>
        /// Opens the queue on the first message, so configuration errors surface at the first trace
        /// call rather than at construction.
        /// </summary>
        protected override void SaveMessage(LogMessage logMessage)
        {
            if (null == queue)
                InitializeService();

            CloudQueueMessage message;
            // Serialized bodies must be read back with LogMessage.Deserialize. Plain-text bodies
            // are the message's ToString() and carry no structure.
            if (!plainTextMessages)
            {
                logMessage.SetProperties();
                byte[] bytes = LogMessage.Serialize(logMessage);
                message = new CloudQueueMessage(bytes);
            }
            else
            {
                message = new CloudQueueMessage(logMessage.ToString());
            }
            if (async)
            {
                // Counted before the write starts. WriteCompleted lowers the count, and Flush waits
                // for it to reach zero.
                Interlocked.Increment(ref asyncCounter);
                queue.BeginAddMessage(message, WriteCompleted, null);
            }
            else
            {
                queue.AddMessage(message);
            }
        }


        protected override void InitializeService()
        {
            // Gets the storage account
            base.Initialize();

            // Get the queue and queue client
            CloudQueueClient queueClient = storageAccount.CreateCloudQueueClient();
            // The name comes from the config attribute, then initializeData, then the default. It
            // is lowercased because queue names must be lowercase, and it must match the reader's
            // queueName setting.
            queue = queueClient.GetQueueReference((Attributes[SupportedAttributes.queueName.ToString()] ??
                settings[SupportedAttributes.queueName.ToString()] ?? "QueueTraceListener")
                .ToLowerInvariant());
            queue.CreateIfNotExist();

        }
    } // class
} // namespace
