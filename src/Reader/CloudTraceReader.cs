using System;
using System.Configuration;
using System.Security.Permissions;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace CloudTrace.Reader
{
    /// <summary>
    /// Provide base functions for all Cloud storage readers.
    /// </summary>
    public abstract class CloudTraceReader
    {
        /// <summary>
        /// Constant indicating the name of the storage connection string. Assumes a one-to-one match between a service and queue.
        /// (Or a single service and table).
        /// </summary>
        public const string StorageConnectionStringName = "DataConnectionString";

        /// <summary>
        /// Becomes true only after the account has opened, so a failed Initialize can be retried.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// The connection to the class instantiated on.
        /// </summary>
        protected CloudStorageAccount storageAccount;

        /// <summary>
        /// Name of the Cloud Storage configuration setting. Defaults to DataConnectionString.
        /// </summary>
        protected string storageAccountSetting;

        /// <summary>
        /// Read and use messages stored in PlainText format.
        /// </summary>
        protected bool usePlaintext = false;


        /// <summary>
        /// The Service specific initialization routine.
        /// </summary>
        protected abstract void InitializeService();


        /// <summary>
        /// A secured constructor that restricts direct client instantiation. CloudTraceReader is meant
        /// to be used as a base class.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand)]
        protected CloudTraceReader()
            : this(StorageConnectionStringName)
        {
        }

        /// <summary>
        /// A secured constructor allowing for clients to specify the name of the configuration setting
        /// parameter. 
        /// </summary>
        /// <param name="storageAccountSetting">Name of the storage account setting in the service configuration file</param>
        [SecurityPermission(SecurityAction.Demand)]
        protected CloudTraceReader(string storageAccountSetting)
        {
            // Names either a role configuration setting or an entry in the connectionStrings
            // section, depending on where the code runs.
            this.storageAccountSetting = storageAccountSetting;
        }

        /// <summary>
        /// A default initialize method for CloudTraceReaders. Opens the connection to Cloud Storage.
        /// </summary>
        /// <exception cref="ApplicationException">Raised when the configuration setting fails or the associated storage cannot be opened.</exception>
        protected virtual void Initialize()
        {
            if (!initialized)
            {
                try
                {
                    // Inside a role the account comes from the service configuration; elsewhere it
                    // comes from the application's connectionStrings section.
                    if (RoleEnvironment.IsAvailable)
                    {
                        storageAccount = CloudStorageAccount.FromConfigurationSetting(storageAccountSetting);
                    }
                    else
                    {
                        // A missing entry makes the indexer return null. The failure then surfaces
                        // as an exception that is caught below.
                        storageAccount = CloudStorageAccount.Parse(ConfigurationManager.ConnectionStrings[storageAccountSetting].ConnectionString);
                    }
                }
                catch (Exception e)
                {
                    // Every failure is rethrown as ApplicationException carrying the original
                    // message text only; the original exception is not attached.
                    throw new ApplicationException(GetType().FullName + ".ctor: Not able to read storage account setting or open the storage - " + e.Message);
                }
                // Initialization is complete - now subclass can specify table or queue
                initialized = true;
            }
        }
    }
}
