/*
 * Mutable record of one SQL command's timings, results and parameters as read from the log. The
 * constructor starts Parameters and Tables as empty lists, so callers can add to them straight
 * away without null checks.
 */
using System.Collections.Generic;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Jeden výskyt SQL příkazu v logu. Není to distinct/agregovaná hodnota.
    /// Tady zůstávají instance hodnot parametrů per konkrétní SQL výskyt.
    /// </summary>
    internal sealed class TraceTreeSqlCommandOccurrence
    {
        public TraceTreeSqlCommandOccurrence()
        {
            Parameters = new List<TraceTreeSqlParameterSample>();
            Tables = new List<string>();
        }

        public long Order { get; set; }
        public long StartLineNumber { get; set; }

        public bool IsCompleted { get; set; }

        public string Agenda { get; set; }
        public string EventType { get; set; }
        public string RequestId { get; set; }
        public string CommandKind { get; set; }
        public string CommandText { get; set; }
        public string NormalizedSql { get; set; }
        public string CommandType { get; set; }
        public List<string> Tables { get; set; }
        public List<TraceTreeSqlParameterSample> Parameters { get; set; }

        /// <summary>
        /// Each timestamp is nullable and stays null unless it is set.
        /// </summary>
        public System.TimeSpan? StartTime { get; set; }
        public System.TimeSpan? CallBackTime { get; set; }
        public System.TimeSpan? DataLoadedTime { get; set; }
        public System.TimeSpan? SecondStartTime { get; set; }
        public System.TimeSpan? SecondCallBackTime { get; set; }

        public long? RowsCount { get; set; }
        public long? RecordsAffected { get; set; }

        /// <summary>
        /// These millisecond durations are stored separately from the timestamps above; any of them
        /// can be null when it is not set.
        /// </summary>
        public double? CallBackMs { get; set; }
        public double? DataLoadedMs { get; set; }
        public double? SecondCallBackMs { get; set; }
        public double? TotalTimeMs { get; set; }
    }
}
