/*
 * Represents one trace event both as an Azure table row and as bytes for a storage queue. The two
 * populating constructors stamp a UTC timestamp, the instance id, a partition key taken from the
 * deployment id, and a row key that sorts newest first. Process, thread and call-stack details
 * arrive in a non-serialized TraceEventCache, filtered by TraceOptions. ToString reads that cache
 * directly, while SetProperties copies the selected parts into public properties so they survive
 * Serialize. Deserialize rebuilds the object from XML, leaving the cache and options at their
 * defaults.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace CloudTrace
{
    /// <summary>
    /// Defines the one log message.
    /// </summary>
    [Serializable]
    [System.Data.Services.Common.DataServiceKey("PartitionKey", "RowKey")]
    [System.CLSCompliant(false)]
    public class LogMessage
    {
        [NonSerialized]
        private int indentLevel;

        /// <summary>
        /// Selects which cache details ToString prints and SetProperties copies. None also hides
        /// the Category, DeploymentId and InstanceId lines in ToString. It is not serialized, so a
        /// deserialized message has None.
        /// </summary>
        [NonSerialized]
        private TraceOptions traceOutputOptions;

        /// <summary>
        /// Holds the process, thread and call-stack details. It is null when the message/category
        /// constructor is used, and null again after Deserialize.
        /// </summary>
        [NonSerialized]
        private TraceEventCache eventCache;

        /// <summary>
        /// Backing value for the TraceEventType string property. Unlike the cache fields it is not
        /// marked NonSerialized, so Serialize writes it.
        /// </summary>
        private TraceEventType traceEventType;

        [NonSerialized]
        private static readonly string instanceId;

        [NonSerialized]
        private static readonly string deploymentId;

        /// <summary>
        /// Runs once per AppDomain before first use, so every message in the process shares one
        /// instance id and one partition key.
        /// </summary>
        static LogMessage()
        {
            // Determine our unique instance id and deployment id only one time (to save memory)
            if (RoleEnvironment.IsAvailable)
            {
                // Inside a role, the deployment id becomes the partition key, grouping all rows of
                // one deployment.
                LogMessage.instanceId = RoleEnvironment.CurrentRoleInstance.Id;
                LogMessage.deploymentId = RoleEnvironment.DeploymentId;
            }
            else
            {
                // Without a role environment, the app domain's friendly name becomes the instance
                // id and Guid.Empty's text becomes the partition key, so all such messages share
                // one partition.
                LogMessage.instanceId = System.AppDomain.CurrentDomain.FriendlyName;
                LogMessage.deploymentId = Guid.Empty.ToString();
            }
        }

        /// <summary>
        /// Initializes a new instance of the LogMessage class.
        /// </summary>
        public LogMessage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the LogMessage class.
        /// </summary>
        public LogMessage(string message, string category)
        {
            Message = message;
            Category = category;
            // A named event type, so that Serialize accepts the message.
            traceEventType = System.Diagnostics.TraceEventType.Information;
            this.Timestamp = DateTime.UtcNow;
            this.InstanceId = instanceId;
            this.PartitionKey = deploymentId;
            // MaxValue.Ticks minus the timestamp ticks shrinks as time moves on, so newer rows
            // sort first. d19 pads to the 19 digits of MaxValue.Ticks so that string order matches
            // numeric order. For example, two messages 10 ticks apart give numbers differing by
            // 10, with the later one lower. The Guid suffix keeps keys unique when timestamps
            // collide.
            this.RowKey = (DateTime.MaxValue.Ticks - this.Timestamp.Ticks).ToString("d19") + "_" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Initializes a new instance of the LogMessage class.
        /// </summary>
        public LogMessage(string source, TraceEventType eventType, int id, TraceEventCache eventCache, TraceOptions options, string message)
        {
            Message = message;
            Source = source;
            traceEventType = eventType;
            EventId = id;
            this.eventCache = eventCache;
            traceOutputOptions = options;
            // When a cache is given, its UTC time is used, so Timestamp and the row key agree with
            // the DateTime line ToString prints.
            this.Timestamp = eventCache != null ? eventCache.DateTime : DateTime.UtcNow;
            this.InstanceId = instanceId;
            this.PartitionKey = deploymentId;
            this.RowKey = (DateTime.MaxValue.Ticks - this.Timestamp.Ticks).ToString("d19") + "_" + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Timestamp when the message was created
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Log content
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Role Instance Id who logged the message
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// Category
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Source
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Event type: Error, Critical, Info, ..
        /// </summary>
        public string TraceEventType
        {
            get
            {
                // Returns null when the field holds a value with no name, such as the default 0
                // left by the parameterless constructor.
                return Enum.GetName(typeof(TraceEventType), this.traceEventType);
            }

            set
            {
                // Null or empty leaves the current value unchanged. Other text goes to Enum.Parse,
                // which is case-sensitive and throws ArgumentException for an unknown name.
                if (!string.IsNullOrEmpty(value))
                {
                    this.traceEventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), value);
                }
            }
        }

        /// <summary>
        /// Event id
        /// </summary>
        public int EventId { get; set; }

        /// <summary>
        /// Process id
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Logical operation stack
        /// </summary>
        public string LogicalOperationStack { get; set; }

        /// <summary>
        /// Active Thread id
        /// </summary>
        public string ThreadId { get; set; }

        /// <summary>
        /// Callstack
        /// </summary>
        public string Callstack { get; set; }

        /// <summary>
        /// Id of the deployment the log message belongs to
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Unique id.
        /// </summary>
        public string RowKey { get; set; }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // The header 'Source Type: Id : ' precedes the message only when Source is set, for
            // example 'App Error: 5 : disk full'.
            if (!string.IsNullOrEmpty(this.Source))
            {
                builder.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "{0} {1}: {2} : ",
                    this.Source,
                    this.TraceEventType,
                    this.EventId.ToString(CultureInfo.InvariantCulture));
            }

            builder.AppendLine(this.Message);

            // These lines print only when some trace option is set. DeploymentId comes from the
            // static field, not from PartitionKey, so a reassigned PartitionKey is not shown.
            if (this.traceOutputOptions != TraceOptions.None)
            {
                if (!string.IsNullOrEmpty(this.Category))
                    builder.AppendLine("Category=" + this.Category);
                if (!string.IsNullOrEmpty(deploymentId))
                    builder.AppendLine("DeploymentId=" + deploymentId);
                if (!string.IsNullOrEmpty(this.InstanceId))
                    builder.AppendLine("InstanceId=" + this.InstanceId);
            }

            // Each cache detail needs both a cache and its matching option flag.
            if (this.eventCache != null)
            {
                this.indentLevel++;
                if (this.IsEnabled(TraceOptions.ProcessId))
                {
                    builder.AppendLine("ProcessId=" + this.eventCache.ProcessId);
                }

                if (this.IsEnabled(TraceOptions.LogicalOperationStack))
                {
                    builder.Append("LogicalOperationStack=");
                    Stack operationStack = this.eventCache.LogicalOperationStack;
                    bool first = true;

                    // Stack enumeration runs from the top, so the innermost operation is listed
                    // first, with entries joined by commas. An empty stack leaves just
                    // 'LogicalOperationStack=' and a newline.
                    foreach (object obj in operationStack)
                    {
                        if (!first)
                        {
                            builder.Append(", ");
                        }
                        else
                        {
                            first = false;
                        }

                        builder.Append(obj.ToString());
                    }

                    builder.AppendLine(string.Empty);
                }

                if (this.IsEnabled(TraceOptions.ThreadId))
                {
                    builder.AppendLine("ThreadId=" + this.eventCache.ThreadId);
                }

                if (this.IsEnabled(TraceOptions.DateTime))
                {
                    // The 'o' round-trip format keeps the full precision and kind of the cache
                    // time.
                    builder.AppendLine("DateTime=" + this.eventCache.DateTime.ToString("o", CultureInfo.InvariantCulture));
                }

                if (this.IsEnabled(TraceOptions.Timestamp))
                {
                    // This is the cache's raw tick count, not a date.
                    builder.AppendLine("Timestamp=" + this.eventCache.Timestamp);
                }

                if (this.IsEnabled(TraceOptions.Callstack))
                {
                    builder.AppendLine("Callstack=" + this.eventCache.Callstack);
                }

                this.indentLevel--;
            }

            return builder.ToString();
        }

        /// <summary>
        /// True if any bit of opts is set in the stored options. For example, with ProcessId |
        /// ThreadId stored, ProcessId gives true and Callstack gives false.
        /// </summary>
        private bool IsEnabled(TraceOptions opts)
        {
            return (opts & this.traceOutputOptions) != 0;
        }

        /// <summary>
        /// Copies the selected cache details into public properties, because the cache itself is
        /// not serialized; without this call before Serialize those details are lost. DateTime and
        /// Timestamp options are not copied, since the constructor already took Timestamp from the
        /// cache. Without a cache nothing changes.
        /// </summary>
        public void SetProperties()
        {
            if (this.eventCache != null)
            {
                if (this.IsEnabled(TraceOptions.ProcessId))
                {
                    this.ProcessId = this.eventCache.ProcessId;
                }

                if (this.IsEnabled(TraceOptions.LogicalOperationStack))
                {
                    StringBuilder sb = new StringBuilder();
                    Stack operationStack = this.eventCache.LogicalOperationStack;
                    bool first = true;

                    // Builds the same top-first, comma-joined form that ToString prints.
                    foreach (object obj in operationStack)
                    {
                        if (!first)
                        {
                            sb.Append(", ");
                        }
                        else
                        {
                            first = false;
                        }

                        sb.Append(obj.ToString());
                    }

                    this.LogicalOperationStack = sb.ToString();
                }

                if (this.IsEnabled(TraceOptions.ThreadId))
                {
                    this.ThreadId = this.eventCache.ThreadId;
                }

                if (this.IsEnabled(TraceOptions.Callstack))
                {
                    this.Callstack = this.eventCache.Callstack;
                }
            }
        }

        /// <summary>
        /// Serialize the LogMessage to binary data for saving to Azure Storage Queues
        /// </summary>
        /// <param name="message">LogMessage to serialize</param>
        /// <returns>LogMessage as binary data</returns>
        public static byte[] Serialize(LogMessage message)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // For a [Serializable] type, DataContractSerializer writes instance fields as XML,
                // skipping those marked NonSerialized, so the cache and options are not written.
                DataContractSerializer serializer = new DataContractSerializer(typeof(LogMessage));

                serializer.WriteObject(ms, message);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Deserializes a LogMessage
        /// </summary>
        /// <param name="buffer">LogMessage (as binary data)</param>
        /// <returns>LogMessage object</returns>
        public static LogMessage Deserialize(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(LogMessage));
                // ReadObject does not run constructors, so non-serialized fields come back as
                // defaults: no cache and options None. Malformed data throws
                // SerializationException.
                return (LogMessage)serializer.ReadObject(ms);
            }
        }
    }
}
