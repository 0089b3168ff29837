// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// Client for the table service of one account.
    /// </summary>
    public class CloudTableClient
    {
        private readonly Storage.Table.CloudTableClient client;

        internal CloudTableClient(Storage.Table.CloudTableClient client)
        {
            this.client = client;
        }

        public bool CreateTableIfNotExist(string tableName)
        {
            return StorageClientException.Call(() => client.GetTableReference(tableName).CreateIfNotExists());
        }

        public TableServiceContext GetDataServiceContext()
        {
            return new TableServiceContext(client);
        }
    }
}
