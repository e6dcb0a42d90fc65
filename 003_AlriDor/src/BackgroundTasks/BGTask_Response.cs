/*
 * Result of starting or querying a background task: the task row id, its status and message, and
 * the id of the started process.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;

namespace AlriDor.BackgroundTasks
{
    public class BGTask_Response
    {
        public int? TaskId { get; set; }
        public BGTaskStatus Status { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }
        public int ProcessId { get; set; }

    }
}
