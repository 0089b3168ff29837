/*
 * Tests the two ways a listener gets its settings: from an Azure role's configuration, entered
 * through the Role helper, and from an initializeData string that Util parses. The first test
 * writes through a QueueTraceListener and reads back with a QueueReader, both built inside the
 * role.
 */
using System;
using System.Collections.Specialized;
using CloudTrace.Reader;
using Xunit;

namespace CloudTrace.Tests
{
    public class ListenerSettingsTests
    {
        [Fact]
        public void ConnectionStringNameIsReadFromTheRole()
        {
            // The queue is emptied first, so the message read below is the one written here.
            Storage.EmptyQueue("RoleQueue");
            using (new Role("DataConnectionString", "UseDevelopmentStorage=true", "queueName", "RoleQueue", "usePlainText", "true"))
            {
                // connectionStringName names a role setting, not the connection string itself.
                QueueTraceListener listener = new QueueTraceListener("connectionStringName=DataConnectionString;queueName=RoleQueue;usePlainText=true");
                listener.WriteLine("hello");
                listener.Close();

                // The reader inside the role reads its queue and plain-text setting from the role.
                Assert.EndsWith(": hello" + Environment.NewLine, new QueueReader().GetPlainTextMessage());
            }
        }

        [Fact]
        public void InitializeDataIsSplitIntoSettings()
        {
            // Entries split on both ',' and ';'. "no value" has no '=' and is dropped, "k==" keeps
            // the '=' signs after its first one, and "QueueName" is found as "queueName", so three
            // settings remain.
            StringDictionary settings = Util.ParseInitData("useDevStorage=true,accessKey=k==;no value;QueueName=a");
            Assert.Equal(3, settings.Count);
            Assert.Equal("true", settings["useDevStorage"]);
            Assert.Equal("k==", settings["accessKey"]);
            Assert.Equal("a", settings["queueName"]);
            // A repeated key is expected to throw, not let the later value win.
            Assert.Throws<ArgumentException>(() => Util.ParseInitData("queueName=a;queueName=b"));
            Assert.Equal("AccountName=a;AccountKey=k;DefaultEndpointsProtocol=https", Util.ComposeDefaultEndpointConnectionString("a", "k", true));
        }
    }
}
