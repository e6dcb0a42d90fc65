/*
 * Plain data record for one log line: its number, its time as raw text and as an optional
 * TimeSpan, its path and its message.
 */
using System;

namespace AlriDor.Obecne
{
    internal sealed class TraceTreeParsedLogLine
    {
        public long LineNumber { get; set; }
        public string RawTime { get; set; }
        public TimeSpan? Time { get; set; }
        public string Path { get; set; }
        public string Message { get; set; }
    }
}
