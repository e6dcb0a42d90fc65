/*
 * Mutable holder that pairs an event type, an optional start time and the log line where it starts
 * with its TraceEventNode.
 */
using System;

namespace AlriDor.Obecne
{
    internal sealed class TraceEventFrame
    {
        public string EventType { get; set; }

        public TimeSpan? StartTime { get; set; }

        public long StartLineNumber { get; set; }

        public TraceEventNode Node { get; set; }
    }
}
