/*
 * Holds one row of a trace tree as a flat, mutable record: an integer Id and a nullable ParentId,
 * descriptive text, SQL details, nullable per-row timings, and aggregate counts, sums, averages,
 * minimums and maximums with sample SQL. Nothing here computes, links or validates these values.
 * Whoever fills the row sets every figure and keeps them consistent.
 */
namespace AlriDor.Obecne
{
    public sealed class TraceTreeRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no parent value; nothing here checks that it matches
        /// another row's Id.
        /// </summary>
        public int? ParentId { get; set; }
        public TraceTreeNodeType NodeType { get; set; }
        public string Text { get; set; }
        public string Agenda { get; set; }
        public string EventType { get; set; }
        public string NormalizedSql { get; set; }
        public string CommandType { get; set; }
        public string CommandKind { get; set; }
        public string Tables { get; set; }
        public bool IsSynthetic { get; set; }
        public bool IsCompleted { get; set; }
        /// <summary>
        /// DurationMs and NonSqlTimeMs are nullable, but the aggregate fields around them are not,
        /// so an aggregate that was never set reads as 0 rather than as missing.
        /// </summary>
        public double? DurationMs { get; set; }
        public double? NonSqlTimeMs { get; set; }
        public double SqlTimeShare { get; set; }
        public double NonSqlTimeShare { get; set; }
        public long DurationCount { get; set; }
        public long DurationCompletedCount { get; set; }
        public long DurationIncompleteCount { get; set; }
        public double DurationMsAverage { get; set; }
        public double DurationMsMin { get; set; }
        public double DurationMsMax { get; set; }
        /// <summary>
        /// Count is neither derived from nor checked against CompletedCount and IncompleteCount
        /// here, and the same holds for the Duration counters above.
        /// </summary>
        public long Count { get; set; }
        public long CompletedCount { get; set; }
        public long IncompleteCount { get; set; }
        public long DistinctCommandCount { get; set; }
        public double TotalTimeMsSum { get; set; }
        public double TotalTimeMsAverage { get; set; }
        public double TotalTimeMsMin { get; set; }
        public double TotalTimeMsMax { get; set; }
        public long RowsCountSum { get; set; }
        public long RowsCountMax { get; set; }
        public long RecordsAffectedSum { get; set; }
        public string SampleSql { get; set; }
        public string WorstSampleSql { get; set; }
    }
}
