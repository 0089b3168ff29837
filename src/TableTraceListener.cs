using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using System.Threading;
using System.Data.Services.Client;

namespace CloudTrace
{
    public class TableTraceListener : CloudTraceListener
    {
        private CloudTableClient tableClient;
        private string tableName;

        public TableTraceListener(string initializeData) : base(initializeData)
        {}

        protected override void SaveMessage(LogMessage logMessage)
        {
            if (null == tableClient) InitializeService();

            logMessage.SetProperties();
            // Each call adds its entity to a context of its own, so saves still running share no
            // state and saved entities are not kept.
            TableServiceContext context = tableClient.GetDataServiceContext();
            context.AddObject(tableName, logMessage);

            if (async)
            {
                // Counted before the save starts. WriteCompleted lowers the count, and Flush waits
                // for it to reach zero.
                Interlocked.Increment(ref asyncCounter);
                context.BeginSaveChangesWithRetries(WriteCompleted, null);
            }
            else
            {
                context.SaveChangesWithRetries();
            }
        }

        protected override void InitializeService()
        {
            // Gets the storage account
            base.Initialize();

            // The name comes from the config attribute, then initializeData, then the default.
            // Unlike the queue name, it is not lowercased.
            tableName = Attributes[SupportedAttributes.tableName.ToString()] ??
                settings[SupportedAttributes.tableName.ToString()] ?? "TableTraceListener";

            // Gets a client that can create services and create the target table if it doesn't exist.
            tableClient = storageAccount.CreateCloudTableClient();
            // The table must exist before the first save; this runs once, on the first message.
            tableClient.CreateTableIfNotExist(tableName);
        }
    } // class
} // namespace
