// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
using System;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// One queue message, with a text or binary body.
    /// </summary>
    public class CloudQueueMessage
    {
        internal readonly Storage.Queue.CloudQueueMessage Message;

        public CloudQueueMessage(byte[] content)
            : this(new Storage.Queue.CloudQueueMessage(content))
        {
        }

        public CloudQueueMessage(string content)
            : this(new Storage.Queue.CloudQueueMessage(content))
        {
        }

        internal CloudQueueMessage(Storage.Queue.CloudQueueMessage message)
        {
            Message = message;
        }

        public byte[] AsBytes
        {
            get { return Message.AsBytes; }
        }

        public string AsString
        {
            get { return Message.AsString; }
        }

        /// <summary>
        /// UTC time the service put the message in the queue; null until it is added.
        /// </summary>
        public DateTime? InsertionTime
        {
            get { return Message.InsertionTime.HasValue ? Message.InsertionTime.Value.UtcDateTime : (DateTime?)null; }
        }
    }
}
