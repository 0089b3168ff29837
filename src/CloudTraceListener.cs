using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using System.Threading;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace CloudTrace
{
    /// <summary>
    /// Supported Attributes in App.Config's Trace configuration for Cloud Trace Listeners.
    /// </summary>
    public enum SupportedAttributes
    {
        /// <summary>
        /// Member names double as configuration keys through ToString(), so renaming a member
        /// changes the attribute and initializeData key it reads.
        /// </summary>
        connectionStringName,
        queueName,
        tableName,
        account,
        accessKey,
        useDevStorage,
        usePlainText,
        async
    }

    /// <summary>
    /// Subclasses the <see cref="TraceListener"/> and makes it Cloud aware
    /// </summary>
    public abstract class CloudTraceListener : TraceListener
    {
        /// <summary>
        /// Contains initialization data, typically from a configuration file
        /// </summary>
        protected StringDictionary settings;

        /// <summary>
        /// Client access to Azure storage
        /// </summary>
        protected CloudStorageAccount storageAccount;

        /// <summary>
        /// Number of asynchronous service calls that have not completed yet.
        /// </summary>
        protected int asyncCounter;

        /// <summary>
        /// Indicates if Initialize has been called.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Indicates if all service calls are asynchronous.
        /// </summary> 
        protected bool async;

        /// <summary>
        /// Specifies if log messages are written in plain text.
        /// </summary>
        protected bool plainTextMessages;

        /// <summary>
        /// Defines the supported attributes that may be set by configuration. This currently
        /// is not used or recognized by the TraceListener base class.
        /// </summary>
        /// <returns>Returns a list of supported Attributes names.</returns>
        protected override string[] GetSupportedAttributes()
        {
            // The configuration system checks the listener element's attributes against these
            // names; an attribute not listed here is rejected when the listener is created.
            return Enum.GetNames(typeof(SupportedAttributes));
        }

        /// <summary>
        /// Called by Open() to initialize the transport mechanism, typically a queue or
        /// table in Cloud storage.
        /// </summary>
        protected abstract void InitializeService();

        /// <summary>
        /// Saves a log message to Cloud storage.
        /// </summary>
        /// <param name="logMessage">Log message to be saved</param>
        protected abstract void SaveMessage(LogMessage logMessage);


        /// <summary>
        /// initializeData is parsed once, here. It must not be null, because Util.ParseInitData
        /// splits it directly.
        /// </summary>
        protected CloudTraceListener(string initializeData)
        {
            settings = Util.ParseInitData(initializeData);
        }

        /// <summary>
        /// Runs once per instance, on the first save through InitializeService. Each setting reads
        /// the config attribute first, then the initializeData value, then a default.
        /// </summary>
        protected virtual void Initialize()
        {
            if (!initialized)
            {
                // useDevStorage wins over every account setting. bool.Parse accepts only "true" or
                // "false" in any case and throws FormatException for anything else.
                if (bool.Parse(Attributes[SupportedAttributes.useDevStorage.ToString()] ?? settings[SupportedAttributes.useDevStorage.ToString()] ?? false.ToString()))
                {
                    storageAccount = CloudStorageAccount.DevelopmentStorageAccount;
                }
                else
                {
                    // When the connection string name is set, account and accessKey are ignored.
                    string connectionStringSettingName = Attributes[SupportedAttributes.connectionStringName.ToString()] ?? settings[SupportedAttributes.connectionStringName.ToString()];
                    if (string.IsNullOrEmpty(connectionStringSettingName))
                    {
                        string accountName = Attributes[SupportedAttributes.account.ToString()] ?? settings[SupportedAttributes.account.ToString()];
                        string accountKey = Attributes[SupportedAttributes.accessKey.ToString()] ?? settings[SupportedAttributes.accessKey.ToString()];
                        // Always asks for https. For example, account "a" and key "k" give
                        // "AccountName=a;AccountKey=k;DefaultEndpointsProtocol=https".
                        string connectionString = Util.ComposeDefaultEndpointConnectionString(accountName, accountKey, true);
                        storageAccount = CloudStorageAccount.Parse(connectionString);
                    }
                    else
                    {
                        // The RoleEnvironment lookup works only inside a running role; outside one
                        // this call throws.
                        storageAccount = CloudStorageAccount.Parse(RoleEnvironment.GetConfigurationSettingValue(connectionStringSettingName));
                    }
                }
                async = bool.Parse(Attributes[SupportedAttributes.async.ToString()] ?? settings[SupportedAttributes.async.ToString()] ?? false.ToString());
                plainTextMessages = bool.Parse(Attributes[SupportedAttributes.usePlainText.ToString()] ?? settings[SupportedAttributes.usePlainText.ToString()] ?? false.ToString());
                // Set last, so a parse failure above leaves the listener uninitialized and the
                // next save tries again.
                initialized = true;
            }
        }

        /// <summary>
        /// Callback passed to every Begin* write. Each call balances the Interlocked.Increment made
        /// before that write was started.
        /// </summary>
        public void WriteCompleted(IAsyncResult asyncResult)
        {
            Interlocked.Decrement(ref asyncCounter);
        }

        public override void Flush()
        {
            if (async)
            {
                // There is no timeout. Flush returns only when every started write has reported
                // through WriteCompleted, checking every 50 ms.
                while (asyncCounter > 0)
                {
                    Thread.Sleep(50);
                }
            }
            base.Flush();
        }

        public override void Close()
        {
            // Pending background writes are drained before the base class closes.
            Flush();
            base.Close();
        }

        public override void Write(string message)
        {
            // Every Write becomes a complete message of its own; partial lines are not buffered
            // and joined.
            WriteLine(message);
        }

        public override void Write(object o)
        {
            WriteLine(Convert.ToString(o));
        }

        public override void Write(object o, string category)
        {
            WriteLine(Convert.ToString(o), category);
        }

        public override void Write(string message, string category)
        {
            WriteLine(message, category);
        }

        public override void WriteLine(string message)
        {
            WriteLine(message, null);
        }

        public override void WriteLine(object o)
        {
            WriteLine(Convert.ToString(o), null);
        }

        public override void WriteLine(object o, string category)
        {
            WriteLine(Convert.ToString(o), category);
        }

        public override void WriteLine(string message, string category)
        {
            // Null or empty text is dropped without storing anything. TraceData, by contrast,
            // stores an empty message.
            if (string.IsNullOrEmpty(message))
                return;

            LogMessage logMessage = new LogMessage(message, category);
            SaveMessage(logMessage);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // The single object goes in the data1 slot of ShouldTrace; the array overload passes
            // dataArray instead.
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                string message = string.Empty;
                if (data != null)
                {
                    // A null payload still produces a message, with empty text.
                    message = data.ToString();
                }
                LogMessage logMessage = new LogMessage(source, eventType, id, eventCache, this.TraceOutputOptions, message);
                SaveMessage(logMessage);
            }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                StringBuilder builder = new StringBuilder();
                if (data != null)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Elements are joined with ", ", and a null element leaves an empty slot:
                        // {1, null, 3} gives "1, , 3".
                        if (i != 0)
                        {
                            builder.Append(", ");
                        }
                        if (data[i] != null)
                        {
                            builder.Append(data[i].ToString());
                        }
                    }
                }
                LogMessage logMessage = new LogMessage(source, eventType, id, eventCache, this.TraceOutputOptions, builder.ToString());
                SaveMessage(logMessage);
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            // The base class forwards to the string overload below with an empty message, so
            // filtering and saving happen there.
            base.TraceEvent(eventCache, source, eventType, id);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                LogMessage logMessage = new LogMessage(source, eventType, id, eventCache, this.TraceOutputOptions, message);
                SaveMessage(logMessage);
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                // Formatted with the invariant culture. With null args the format string is stored
                // verbatim; with args, an invalid format string throws FormatException.
                LogMessage logMessage = new LogMessage(source, eventType, id, eventCache, TraceOutputOptions, args != null ? string.Format(CultureInfo.InvariantCulture, format, args) : format);
                SaveMessage(logMessage);
            }
        }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
        {
            base.TraceTransfer(eventCache, source, id, message, relatedActivityId);
        }
    }
}
