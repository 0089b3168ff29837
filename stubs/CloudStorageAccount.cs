// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.StorageClient;

namespace Microsoft.WindowsAzure
{
    /// <summary>
    /// A storage account: its name, key and service endpoints.
    /// </summary>
    public class CloudStorageAccount
    {
        private readonly Storage.CloudStorageAccount account;

        private CloudStorageAccount(Storage.CloudStorageAccount account)
        {
            this.account = account;
        }

        /// <summary>
        /// The local storage emulator's account (Azurite here).
        /// </summary>
        public static CloudStorageAccount DevelopmentStorageAccount
        {
            get { return new CloudStorageAccount(Storage.CloudStorageAccount.DevelopmentStorageAccount); }
        }

        /// <summary>
        /// Reads an account from a connection string such as "UseDevelopmentStorage=true".
        /// </summary>
        public static CloudStorageAccount Parse(string connectionString)
        {
            return new CloudStorageAccount(Storage.CloudStorageAccount.Parse(connectionString));
        }

        /// <summary>
        /// Reads an account from the connection string in the role configuration setting of that name.
        /// </summary>
        public static CloudStorageAccount FromConfigurationSetting(string settingName)
        {
            return Parse(RoleEnvironment.GetConfigurationSettingValue(settingName));
        }

        public CloudQueueClient CreateCloudQueueClient()
        {
            return new CloudQueueClient(account.CreateCloudQueueClient());
        }

        public CloudTableClient CreateCloudTableClient()
        {
            return new CloudTableClient(account.CreateCloudTableClient());
        }
    }
}
