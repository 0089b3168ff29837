// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Table;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// Collects objects to add to tables and saves them, one table entity an object.
    /// </summary>
    public class TableServiceContext
    {
        private readonly Storage.Table.CloudTableClient client;

        private readonly List<KeyValuePair<string, object>> pending = new List<KeyValuePair<string, object>>();

        internal TableServiceContext(Storage.Table.CloudTableClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Marks the object to be added to the table on the next save.
        /// </summary>
        public void AddObject(string entitySetName, object entity)
        {
            lock (pending)
            {
                pending.Add(new KeyValuePair<string, object>(entitySetName, entity));
            }
        }

        /// <summary>
        /// Inserts every pending object as an entity: its PartitionKey and RowKey properties are the
        /// keys, its other public properties the entity's properties.
        /// </summary>
        public void SaveChangesWithRetries()
        {
            Save(TakePending());
        }

        /// <summary>
        /// Saves the objects pending now in the background, then calls the callback, which may be null.
        /// </summary>
        public IAsyncResult BeginSaveChangesWithRetries(AsyncCallback callback, object state)
        {
            List<KeyValuePair<string, object>> batch = TakePending();
            Task task = Task.Factory.StartNew(s => Save(batch), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        private List<KeyValuePair<string, object>> TakePending()
        {
            lock (pending)
            {
                List<KeyValuePair<string, object>> batch = new List<KeyValuePair<string, object>>(pending);
                pending.Clear();
                return batch;
            }
        }

        private void Save(List<KeyValuePair<string, object>> batch)
        {
            foreach (KeyValuePair<string, object> item in batch)
            {
                Type type = item.Value.GetType();
                DynamicTableEntity entity = new DynamicTableEntity(
                    (string)type.GetProperty("PartitionKey").GetValue(item.Value, null),
                    (string)type.GetProperty("RowKey").GetValue(item.Value, null));
                entity.Properties = TableEntity.WriteUserObject(item.Value, null);
                // The keys are unique, so InsertOrReplace only inserts; it lets a retry of an insert
                // that reached the service but lost its answer (seen under Mono) succeed.
                StorageClientException.Call(() => client.GetTableReference(item.Key).Execute(TableOperation.InsertOrReplace(entity)));
            }
        }
    }
}
