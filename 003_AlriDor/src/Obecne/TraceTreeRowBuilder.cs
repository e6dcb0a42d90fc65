/*
 * Flattens a postback → event → distinct command hierarchy into one list of TraceTreeRow records
 * linked by Id and ParentId, in depth-first order. Build walks the tree once with a single shared
 * counter, so ids start at 1, are unique across the whole list, and each parent's row comes before
 * its children. Three row factories copy their node's own values, take Agenda (and, for commands,
 * EventType) from the ancestors, and share FillStats to copy the SQL aggregates.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Obecne
{
    internal static class TraceTreeRowBuilder
    {
        /// <summary>
        /// A null input gives an empty list. Ids are pre-incremented, so one postback with two
        /// events holding one command each yields ids 1, 2, 3, 4, 5 with parents null, 1, 2, 1, 4.
        /// </summary>
        public static List<TraceTreeRow> Build(IEnumerable<TracePostbackNode> postbacks)
        {
            var result = new List<TraceTreeRow>();
            var id = 0;

            if (postbacks == null)
            {
                return result;
            }

            foreach (var postback in postbacks)
            {
                // The postback id is captured before descending so every event row in the loop
                // below can name it as ParentId.
                var postbackId = ++id;

                result.Add(CreatePostbackRow(postbackId, postback));

                foreach (var eventNode in postback.Events)
                {
                    var eventId = ++id;

                    result.Add(CreateEventRow(eventId, postbackId, postback, eventNode));

                    foreach (var command in eventNode.DistinctCommands)
                    {
                        var commandId = ++id;

                        result.Add(CreateCommandRow(commandId, eventId, postback, eventNode, command));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A postback is one measurement, so its duration summary comes from its own DurationMs:
        /// count 1 with average, min and max equal to it, or all zero when absent. IsCompleted then
        /// sorts that single sample, so DurationMs 250 with IsCompleted false gives DurationCount
        /// 1, DurationIncompleteCount 1 and min, max and average 250.
        /// </summary>
        private static TraceTreeRow CreatePostbackRow(int id, TracePostbackNode postback)
        {
            var row = new TraceTreeRow
            {
                Id = id,
                ParentId = null,
                NodeType = TraceTreeNodeType.Postback,
                Text = postback.Text,
                Agenda = postback.Agenda,
                IsSynthetic = postback.IsSynthetic,
                IsCompleted = postback.IsCompleted,
                DurationMs = postback.DurationMs,
                NonSqlTimeMs = postback.NonSqlTimeMs,
                SqlTimeShare = postback.SqlTimeShare,
                NonSqlTimeShare = postback.NonSqlTimeShare,
                DurationCount = (postback.DurationMs.HasValue) ? 1 : 0,
                DurationCompletedCount = (postback.IsCompleted && postback.DurationMs.HasValue) ? 1 : 0,
                DurationIncompleteCount = (!postback.IsCompleted && postback.DurationMs.HasValue) ? 1 : 0,
                DurationMsAverage = (postback.DurationMs.HasValue) ? postback.DurationMs.Value : 0,
                DurationMsMin = (postback.DurationMs.HasValue) ? postback.DurationMs.Value : 0,
                DurationMsMax = (postback.DurationMs.HasValue) ? postback.DurationMs.Value : 0,
                DistinctCommandCount = postback.DistinctCommandCount
            };

            FillStats(row, postback.Stats);

            // string.Join throws on a null collection, so Tables must be non-null; an empty one
            // yields an empty string.
            row.Tables = string.Join(", ", postback.Tables);

            return row;
        }

        /// <summary>
        /// Unlike a postback row, an event row takes its duration summary from the aggregated
        /// DurationStats and counts as completed only when none of those durations is incomplete.
        /// </summary>
        private static TraceTreeRow CreateEventRow(
            int id,
            int parentId,
            TracePostbackNode postback,
            TraceEventNode eventNode)
        {
            var row = new TraceTreeRow
            {
                Id = id,
                ParentId = parentId,
                NodeType = TraceTreeNodeType.Event,
                Text = eventNode.Text,
                Agenda = postback.Agenda,
                EventType = eventNode.EventType,
                IsSynthetic = eventNode.IsSynthetic,
                IsCompleted = eventNode.DurationStats.IncompleteCount == 0,
                DurationMs = eventNode.DurationMs,
                NonSqlTimeMs = eventNode.NonSqlTimeMs,
                SqlTimeShare = eventNode.SqlTimeShare,
                NonSqlTimeShare = eventNode.NonSqlTimeShare,
                DurationCount = eventNode.DurationStats.Count,
                DurationCompletedCount = eventNode.DurationStats.CompletedCount,
                DurationIncompleteCount = eventNode.DurationStats.IncompleteCount,
                DurationMsAverage = eventNode.DurationStats.DurationMsAverage,
                DurationMsMin = eventNode.DurationStats.DurationMsMin,
                DurationMsMax = eventNode.DurationStats.DurationMsMax,
                DistinctCommandCount = eventNode.DistinctCommands.Count
            };

            FillStats(row, eventNode.Stats);

            row.Tables = string.Join(", ", eventNode.Tables);

            return row;
        }

        /// <summary>
        /// Command rows get no duration summary. They carry the command's SQL samples and
        /// classification, count as synthetic when either the postback or the event is synthetic,
        /// and reuse the postback's completion flag.
        /// </summary>
        private static TraceTreeRow CreateCommandRow(
            int id,
            int parentId,
            TracePostbackNode postback,
            TraceEventNode eventNode,
            TraceDistinctCommandNode command)
        {
            var row = new TraceTreeRow
            {
                Id = id,
                ParentId = parentId,
                NodeType = TraceTreeNodeType.DistinctCommand,
                Text = command.Text,
                Agenda = postback.Agenda,
                EventType = eventNode.EventType,
                NormalizedSql = command.NormalizedSql,
                CommandType = command.CommandType,
                CommandKind = command.CommandKind,
                IsSynthetic = postback.IsSynthetic || eventNode.IsSynthetic,
                IsCompleted = postback.IsCompleted
            };

            FillStats(row, command.Stats);

            row.Tables = string.Join(", ", command.Tables);
            row.SampleSql = command.SampleSql;
            row.WorstSampleSql = command.WorstSampleSql;

            return row;
        }

        /// <summary>
        /// A null row or stats object leaves everything as it is, so a node without stats keeps
        /// whatever values the row's statistic properties already hold.
        /// </summary>
        private static void FillStats(TraceTreeRow row, TraceSqlStats stats)
        {
            if (row == null || stats == null)
            {
                return;
            }

            row.Count = stats.Count;
            row.CompletedCount = stats.CompletedCount;
            row.IncompleteCount = stats.IncompleteCount;
            row.TotalTimeMsSum = stats.TotalTimeMsSum;
            row.TotalTimeMsAverage = stats.TotalTimeMsAverage;
            row.TotalTimeMsMin = stats.TotalTimeMsMin;
            row.TotalTimeMsMax = stats.TotalTimeMsMax;
            row.RowsCountSum = stats.RowsCountSum;
            row.RowsCountMax = stats.RowsCountMax;
            row.RecordsAffectedSum = stats.RecordsAffectedSum;
        }
    }
}
