using System;
using Microsoft.WindowsAzure.StorageClient;
using Microsoft.WindowsAzure.ServiceRuntime;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;


namespace CloudTrace.Reader
{
    /// <summary>
    /// Provides a simple wrapper for retrieving log messages from an Azure queue.
    /// </summary>
    public class QueueReader : CloudTraceReader
    {
        private CloudQueue queue;
        /// <summary>
        /// The queue service returns at most 32 messages per call, so 32 is the largest batch
        /// GetMessages accepts.
        /// </summary>
        private int maxMessages = 32;

        /// <summary>
        /// Retrieves a single plain-text message from the queue, deleting the message after it is retrieved.
        /// </summary>
        /// <returns>Log message or null if there are no messages in the queue.</returns>
        public string GetPlainTextMessage()
        {
            return GetPlainTextMessage(true);
        }

        /// <summary>
        /// Retrieve a message from queue, deleting it after it is retrieved if the delete flag is
        /// true.
        /// </summary>
        /// <param name="delete">Indicates if the message should be deleted after retrieval.</param>
        /// <returns>Log message or null</returns>
        public string GetPlainTextMessage(bool delete)
        {
            // Retrieve the message and convert it into a single string before returning it.
            CloudQueueMessage message = GetMessageFromQueue(delete);
            if (null != message)
            {
                if (usePlaintext)
                {
                    // Plain-text entries use the queue's insertion time; serialized entries use
                    // the timestamp stored inside the LogMessage.
                    return message.InsertionTime + ": " + message.AsString;
                }
                else
                {
                    // Assumes the writer serialized the message, so the reader's usePlainText
                    // setting must match the listener's.
                    LogMessage msg = LogMessage.Deserialize(message.AsBytes);
                    return msg.Timestamp + ": " + msg.Message;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Retrieves an array of simple plain-text messages from the queue, deleting the messages after they are
        /// retrieved successfully. Messages are retrieved "MaxBatchSize" at a time.
        /// </summary>
        /// <returns>Array of messages in the plain-text format of "Timestamp: message"</returns>
        public string[] GetPlainTextMessages()
        {
            return GetPlainTextMessages(true);
        }

        /// <summary>
        /// Retrieves an array of simple plain-text messages from the queue, deleting the messages after they are
        /// retrieved successfully if "delete" is true. Messages are retrieved "MaxBatchSize" at a time.
        /// </summary>
        /// <returns>Array of messages in the plain-text format of "Timestamp: message"</returns>
        public string[] GetPlainTextMessages(bool delete)
        {
            List<String> results = new List<String>();
            // Retrieve the messages and build a plain-text array
            CloudQueueMessage[] messages = GetMessagesFromQueue(maxMessages, delete);
            // A null batch occurs only when a listed storage error was swallowed, and it yields an
            // empty array.
            foreach (CloudQueueMessage message in messages ?? new CloudQueueMessage[0])
            {
                if (usePlaintext)
                {
                    // Prepending reverses the batch, so the last message fetched comes first in
                    // the array.
                    results.Insert(0, message.InsertionTime + ": " + message.AsString);
                }
                else
                {
                    LogMessage msg = LogMessage.Deserialize(message.AsBytes);
                    results.Insert(0, msg.Timestamp + ": " + msg.Message);
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Retrieves a single message from the queue and deletes it.
        /// </summary>
        /// <returns>Log message or Null if there are no message in the queue.</returns>
        public LogMessage GetLogMessage()
        {
            return GetLogMessage(true);
        }

        /// <summary>
        /// Retrieves a single message from the queue and deletes it if the delete flag is true.
        /// </summary>
        /// <param name="delete">Indicates if the message should be deleted after retrieval.</param>
        /// <returns>Log message or null</returns>
        public LogMessage GetLogMessage(bool delete)
        {
            CloudQueueMessage message = GetMessageFromQueue(delete);
            // In plain-text mode the whole body becomes the message text, with an empty category;
            // the insertion time is not carried over.
            return null != message ?
                usePlaintext ? new LogMessage(message.AsString, string.Empty) : LogMessage.Deserialize(message.AsBytes) :
                null;
        }

        /// <summary>
        /// Retrieves an array of messages from the queue and deletes the messages.
        /// </summary>
        /// <returns>Array of log messages.</returns>
        public LogMessage[] GetLogMessages()
        {
            return GetLogMessages(true);
        }

        /// <summary>
        /// Retrieves an array of messages from the queue and deletes te messages if the delete flag is
        /// true.
        /// </summary>
        /// <param name="delete">Indicates if the messages should be deleted after retrieval.</param>
        /// <returns>Array of log messages or null</returns>
        public LogMessage[] GetLogMessages(bool delete)
        {
            List<LogMessage> results = new List<LogMessage>();
            CloudQueueMessage[] messages = GetMessagesFromQueue(maxMessages, delete);
            // Messages are returned in reverse order of retrieval.
            foreach (CloudQueueMessage message in messages ?? new CloudQueueMessage[0])
            {
                results.Insert(0,
                    usePlaintext ? new LogMessage(message.AsString, string.Empty) : LogMessage.Deserialize(message.AsBytes));
            }
            return results.ToArray();
        }


        private CloudQueueMessage GetMessageFromQueue(bool delete)
        {
            // Lazy initialize the queue - this allows the subclass to set the queue
            if (null == queue)
                InitializeService();

            CloudQueueMessage message = null;
            try
            {
                message = queue.GetMessage();
                // If the fetch succeeds but the delete fails with one of the ignored codes, the
                // message is still returned and may become visible again after its visibility
                // timeout.
                if (message != null && delete) queue.DeleteMessage(message);
            }
            catch (StorageClientException sce)
            {
                // Only these codes count as "no message", and the result stays null. Any other
                // storage error propagates.
                switch (sce.ExtendedErrorInformation.ErrorCode)
                {
                    case StorageErrorCodeStrings.MessageNotFound:
                    case StorageErrorCodeStrings.PopReceiptMismatch:
                    case StorageErrorCodeStrings.QueueDisabled:
                    case StorageErrorCodeStrings.QueueNotFound:
                        // Ignore these exceptions
                        break;
                    default:
                        throw;
                }
            }
            return message;
        }

        private CloudQueueMessage[] GetMessagesFromQueue(int maxMessages, bool delete)
        {
            // Lazy initialize the queue - this allows the subclass to set the queue
            if (null == queue)
                InitializeService();

            CloudQueueMessage[] messages = null;
            try
            {
                // An empty queue gives an empty array, not null.
                messages = queue.GetMessages(maxMessages).ToArray();
                if (delete && null != messages)
                {
                    foreach (CloudQueueMessage message in messages)
                    {
                        // Each delete finishes before the batch is returned, and its errors are
                        // handled below.
                        queue.DeleteMessage(message);
                    }
                }
            }
            catch (StorageClientException sce)
            {
                // If the error arose after the fetch, the fetched array is still returned.
                switch (sce.ExtendedErrorInformation.ErrorCode)
                {
                    case StorageErrorCodeStrings.MessageNotFound:
                    case StorageErrorCodeStrings.PopReceiptMismatch:
                    case StorageErrorCodeStrings.QueueDisabled:
                    case StorageErrorCodeStrings.QueueNotFound:
                        // Ignore these exceptions
                        break;
                    default:
                        throw;
                }
            }
            return messages;
        }


        /// <summary>
        /// Maximum number of messages to read from the queue when calling get message multiple times.
        /// </summary>
        public int MaxBatchSize
        {
            get { return maxMessages; }
            // The default is 32. The service accepts 1 to 32.
            set { maxMessages = value; }
        }

        /// <summary>
        /// Current queue message count.
        /// </summary>
        public int MessageCount
        {
            get
            {
                // Returns -1 until the first read has opened the queue. After that it returns the
                // service's approximate count, which can lag behind recent adds and deletes.
                return null != queue ? queue.RetrieveApproximateMessageCount() : -1;
            }
        }


        /// <summary>
        /// Runs on the first read rather than in the constructor.
        /// </summary>
        protected override void InitializeService()
        {
            // Gets the storage account
            base.Initialize();

            // Get the queue and queue client
            CloudQueueClient queueClient = storageAccount.CreateCloudQueueClient();

            // The ?: operator binds more loosely than ??, so the "QueueTraceListener" default
            // applies only outside a role. Inside a role, queueName must be defined or the lookup
            // throws. Names are lowercased because queue names must be lowercase:
            // "QueueTraceListener" becomes "queuetracelistener".
            queue = queueClient.GetQueueReference(
                (RoleEnvironment.IsAvailable ?
                RoleEnvironment.GetConfigurationSettingValue(SupportedAttributes.queueName.ToString()) :
                ConfigurationManager.AppSettings[SupportedAttributes.queueName.ToString()] ?? "QueueTraceListener")
                .ToLowerInvariant());
            // Creating the queue on the first read means a new account yields an empty queue
            // rather than QueueNotFound.
            queue.CreateIfNotExist();

            // Check settings for plaintext or serialized
            usePlaintext = bool.Parse(RoleEnvironment.IsAvailable ?
                RoleEnvironment.GetConfigurationSettingValue(SupportedAttributes.usePlainText.ToString()) :
                ConfigurationManager.AppSettings[SupportedAttributes.usePlainText.ToString()] ?? false.ToString());
        }
    }
}
