// Replacement for the Azure SDK 1.x class of the same name, which no registry serves. It hands
// on to the NuGet package WindowsAzure.Storage, which talks to the storage service.
using System;
using Microsoft.WindowsAzure.Storage;

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// A storage call failed; the service's error code is in ExtendedErrorInformation.
    /// </summary>
    public class StorageClientException : Exception
    {
        private StorageClientException(StorageException e)
            : base(e.Message, e)
        {
            ExtendedErrorInformation = e.RequestInformation.ExtendedErrorInformation;
        }

        public StorageExtendedErrorInformation ExtendedErrorInformation { get; private set; }

        /// <summary>
        /// Runs a storage call, turning its StorageException into a StorageClientException.
        /// </summary>
        internal static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (StorageException e)
            {
                throw new StorageClientException(e);
            }
        }

        internal static void Call(Action call)
        {
            Call(() =>
            {
                call();
                return true;
            });
        }
    }
}
