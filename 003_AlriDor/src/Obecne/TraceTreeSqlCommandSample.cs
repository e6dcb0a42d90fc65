/*
 * Turns one SQL command occurrence into a sample for the trace tree output. FromOccurrence copies
 * the occurrence's fields one by one and shortens the command text with Truncate. It copies
 * parameters only when options allow, keeping the names and, if enabled, shortened values. Limits
 * come from TraceLogSqlTreeAnalyzerOptions. Without options, the SQL text is capped at a fixed
 * length and no parameters are kept.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Obecne
{
    public sealed class TraceTreeSqlCommandSample
    {
        public long Order { get; set; }

        public long StartLineNumber { get; set; }

        public bool IsCompleted { get; set; }

        public string Agenda { get; set; }

        public string EventType { get; set; }

        public string RequestId { get; set; }

        public string CommandKind { get; set; }

        public string CommandType { get; set; }

        public double? TotalTimeMs { get; set; }

        public double? CallBackMs { get; set; }

        public double? DataLoadedMs { get; set; }

        public double? SecondCallBackMs { get; set; }

        public long? RowsCount { get; set; }

        public long? RecordsAffected { get; set; }

        public string SqlText { get; set; }

        public string NormalizedSql { get; set; }

        /// <summary>
        /// The private setter and the constructor's initialization give every constructed sample
        /// its own empty list, which callers can add to but not replace.
        /// </summary>
        public List<TraceTreeSqlParameterSample> Parameters { get; private set; }

        public TraceTreeSqlCommandSample()
        {
            Parameters = new List<TraceTreeSqlParameterSample>();
        }

        /// <summary>
        /// Returns null for a null occurrence. A null options object means a 20000-character SQL
        /// cap and an empty parameter list.
        /// </summary>
        internal static TraceTreeSqlCommandSample FromOccurrence(TraceTreeSqlCommandOccurrence occurrence, TraceLogSqlTreeAnalyzerOptions options)
        {
            if (occurrence == null)
            {
                return null;
            }

            TraceTreeSqlCommandSample result = new TraceTreeSqlCommandSample();
            result.Order = occurrence.Order;
            result.StartLineNumber = occurrence.StartLineNumber;
            result.IsCompleted = occurrence.IsCompleted;
            result.Agenda = occurrence.Agenda;
            result.EventType = occurrence.EventType;
            result.RequestId = occurrence.RequestId;
            result.CommandKind = occurrence.CommandKind;
            result.CommandType = occurrence.CommandType;
            result.TotalTimeMs = occurrence.TotalTimeMs;
            result.CallBackMs = occurrence.CallBackMs;
            result.DataLoadedMs = occurrence.DataLoadedMs;
            result.SecondCallBackMs = occurrence.SecondCallBackMs;
            result.RowsCount = occurrence.RowsCount;
            result.RecordsAffected = occurrence.RecordsAffected;
            // For example, with MaxSqlTextLengthInSamples at 100, a 150-character command becomes
            // its first 100 characters plus "...", 103 in all. A limit of zero or less keeps the
            // full text.
            result.SqlText = Truncate(occurrence.CommandText, options == null ? 20000 : options.MaxSqlTextLengthInSamples);
            result.NormalizedSql = occurrence.NormalizedSql;

            if (occurrence.Parameters != null && options != null && options.MaxParametersPerSample > 0)
            {
                // Caps the copy at the shorter of the limit and the source list: a limit of 5 over
                // 3 parameters copies 3, and a limit of 2 over 3 copies the first 2.
                int max = Math.Min(options.MaxParametersPerSample, occurrence.Parameters.Count);
                for (int i = 0; i < max; i++)
                {
                    TraceTreeSqlParameterSample sourceParameter = occurrence.Parameters[i];
                    // Builds a new parameter object instead of reusing the source one. When
                    // StoreParameterValuesInSamples is false, only the name is kept and Value
                    // stays null.
                    result.Parameters.Add(new TraceTreeSqlParameterSample()
                    {
                          Name = sourceParameter.Name
                        , Value = options.StoreParameterValuesInSamples ? Truncate(sourceParameter.Value, options.MaxParameterValueLengthInSamples) : null
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Null or empty text, and any text when maxLength is zero or negative, pass through
        /// unchanged. The appended "..." makes a shortened result three characters longer than
        /// maxLength.
        /// </summary>
        private static string Truncate(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) || maxLength <= 0 || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength) + "...";
        }
    }

    /// <summary>
    /// Name and value pair used both for an occurrence's parameters and for the copies kept in a
    /// sample.
    /// </summary>
    public sealed class TraceTreeSqlParameterSample
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
