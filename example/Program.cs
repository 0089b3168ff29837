using System;
using System.Diagnostics;
using CloudTrace.Reader;

namespace CloudTrace.Example
{
    /// <summary>
    /// Traces each argument through the listeners that App.config registers, then reads the queue back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            TraceSource source = new TraceSource("Example");
            foreach (string arg in args)
            {
                // TraceEvent rather than TraceInformation, which Mono's TraceSource drops.
                source.TraceEvent(TraceEventType.Information, 0, arg);
            }
            // Waits for the table listener's background writes.
            source.Close();

            QueueReader reader = new QueueReader();
            string line;
            while ((line = reader.GetPlainTextMessage()) != null)
            {
                Console.WriteLine(line);
            }
        }
    }
}
