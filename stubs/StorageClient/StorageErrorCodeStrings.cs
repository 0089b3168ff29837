// Replacement for the Azure SDK 1.x class of the same name, which no registry serves.
namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// Error codes the storage service returns.
    /// </summary>
    public static class StorageErrorCodeStrings
    {
        public const string MessageNotFound = "MessageNotFound";
        public const string PopReceiptMismatch = "PopReceiptMismatch";
        public const string QueueDisabled = "QueueDisabled";
        public const string QueueNotFound = "QueueNotFound";
    }
}
