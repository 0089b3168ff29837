using System;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using System.Threading;
using System.Data.Services.Client;

namespace CloudTrace
{
    public class TableTraceListener : CloudTraceListener
    {
        private TableServiceContext table;
        private string tableName;

        public TableTraceListener(string initializeData) : base(initializeData)
        {}

        protected override void SaveMessage(LogMessage logMessage)
        {
            if (null == table) InitializeService();

            logMessage.SetProperties();
            // Each call adds one entity to the shared context and then saves every pending change
            // in it.
            table.AddObject(tableName, logMessage);

            if (async)
            {
                AsyncCallback back = new AsyncCallback(WriteCompleted);
                // Counted after the save starts. WriteCompleted lowers the count, and Flush waits
                // for it to reach zero.
                table.BeginSaveChangesWithRetries(back, null);
                Interlocked.Increment(ref asyncCounter);
            }
            else
            {
                table.SaveChangesWithRetries();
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
            CloudTableClient tableClient = storageAccount.CreateCloudTableClient();
            // The table must exist before the first save; this runs once, on the first message.
            tableClient.CreateTableIfNotExist(tableName);

            table = tableClient.GetDataServiceContext();
        }
    } // class
} // namespace
