/*
 * Plain data holders for a three-level tree: a request node holds its event nodes, an event node
 * holds its distinct command nodes, and each level carries its text, the tables it touches and a
 * TraceSqlStats summary. Events also keep a TraceDurationStats of their samples, and the options
 * type sets the limits for stored SQL samples.
 */
using System.Collections.Generic;

namespace AlriDor.Obecne
{
    /// <summary>
    /// The request / event / distinct-command hierarchy of a parsed trace log that
    /// TraceTreeRowBuilder flattens, with the SQL statistics each level carries.
    /// </summary>
    internal sealed class TracePostbackNode
    {
        public string Text { get; set; }
        public string Agenda { get; set; }
        public bool IsSynthetic { get; set; }
        /// <summary>
        /// IsCompleted exists on the request level only; events and commands carry their completion
        /// counts in their stats.
        /// </summary>
        public bool IsCompleted { get; set; }
        public double? DurationMs { get; set; }
        public double? NonSqlTimeMs { get; set; }
        public double SqlTimeShare { get; set; }
        public double NonSqlTimeShare { get; set; }
        public long DistinctCommandCount { get; set; }
        /// <summary>
        /// Stats has a setter and starts null, while the list properties are created with the node
        /// and have no setter, so code adds to them instead of replacing them.
        /// </summary>
        public TraceSqlStats Stats { get; set; }
        public List<string> Tables { get; } = new List<string>();
        public List<TraceEventNode> Events { get; } = new List<TraceEventNode>();
    }

    internal sealed class TraceEventNode
    {
        public string Text { get; set; }
        public string EventType { get; set; }
        public bool IsSynthetic { get; set; }
        public double? DurationMs { get; set; }
        public double? NonSqlTimeMs { get; set; }
        public double SqlTimeShare { get; set; }
        public double NonSqlTimeShare { get; set; }
        /// <summary>
        /// It is created together with the event, so DurationStats is never null, unlike Stats.
        /// </summary>
        public TraceDurationStats DurationStats { get; } = new TraceDurationStats();
        public TraceSqlStats Stats { get; set; }
        public List<string> Tables { get; } = new List<string>();
        public List<TraceDistinctCommandNode> DistinctCommands { get; } = new List<TraceDistinctCommandNode>();
    }

    internal sealed class TraceDistinctCommandNode
    {
        public string Text { get; set; }
        public string NormalizedSql { get; set; }
        public string CommandType { get; set; }
        public string CommandKind { get; set; }
        public string SampleSql { get; set; }
        public string WorstSampleSql { get; set; }
        public TraceSqlStats Stats { get; set; }
        public List<string> Tables { get; } = new List<string>();
    }

    /// <summary>Timing of the samples of one event; the incomplete ones never ended in the log.</summary>
    internal sealed class TraceDurationStats
    {
        public long Count { get; set; }
        public long CompletedCount { get; set; }
        public long IncompleteCount { get; set; }
        public double DurationMsAverage { get; set; }
        public double DurationMsMin { get; set; }
        public double DurationMsMax { get; set; }
    }

    internal sealed class TraceSqlStats
    {
        public long Count { get; set; }
        public long CompletedCount { get; set; }
        public long IncompleteCount { get; set; }
        public double TotalTimeMsSum { get; set; }
        public double TotalTimeMsAverage { get; set; }
        public double TotalTimeMsMin { get; set; }
        public double TotalTimeMsMax { get; set; }
        public long RowsCountSum { get; set; }
        public long RowsCountMax { get; set; }
        public long RecordsAffectedSum { get; set; }
    }

    /// <summary>How much of each SQL sample the analyzer keeps.</summary>
    internal sealed class TraceLogSqlTreeAnalyzerOptions
    {
        /// <summary>
        /// Only the SQL text length has a default, 20000; the parameter count and value length
        /// start at 0, and storing parameter values starts off.
        /// </summary>
        public int MaxSqlTextLengthInSamples { get; set; } = 20000;
        public int MaxParametersPerSample { get; set; }
        public bool StoreParameterValuesInSamples { get; set; }
        public int MaxParameterValueLengthInSamples { get; set; }
    }
}
