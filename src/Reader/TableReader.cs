namespace CloudTrace.Reader
{
    /// <summary>
    /// A Cloud Storage client that reads log messages from an assigned table.
    /// </summary>
    class TableReader : CloudTraceReader
    {
        /// <summary>
        /// Only resolves the storage account; no table is opened or read.
        /// </summary>
        protected override void InitializeService()
        {
            // Gets the storage account
            base.Initialize();
        }
    }
}
