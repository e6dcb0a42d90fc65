/*
 * Measures elapsed wall-clock time with DateTime.Now. Start records the start time and clears the
 * end time, and Stop records the end time and stores the difference in TimeDiff. Each raises its
 * event afterwards.
 */
using System;

namespace AlriDor.Obecne
{
    public class TimeMonitor
    {
        private DateTime? _StartTime;
        private DateTime? _EndTime;
        private TimeSpan? _TimeDiff;
        private bool _Run;

        public TimeMonitor()
        {
            StartTime = null;
            EndTime = null;
            _Run = false;
        }

        public DateTime? StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }
        public DateTime? EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }
        public TimeSpan? TimeDiff
        {
            get { return _TimeDiff; }
            set { _TimeDiff = value; }
        }
        public bool Run
        {
            get { return _Run; }
        }
        public String Message { get; set; }

        public delegate void StartHandler();
        public event StartHandler OnStart;
        public delegate void StopHandler();
        public event StopHandler OnStop;

        public void Start()
        {
            Start("");
        }
        /// <summary>
        /// Calling Start again restarts the measurement, but the previous TimeDiff stays until the
        /// next Stop.
        /// </summary>
        public void Start(String aMessage)
        {
            Message = aMessage;
            StartTime = DateTime.Now;
            EndTime = null;
            _Run = true;
            Started();
        }

        public void Stop()
        {
            EndTime = DateTime.Now;
            // If Stop runs without a prior Start, StartTime is null and the lifted subtraction
            // makes TimeDiff null.
            TimeDiff = EndTime - StartTime;
            _Run = false;
            Stopped();
        }

        private void Started()
        {
            // Handlers run synchronously after Run and the times have already been updated.
            if (OnStart != null) OnStart();
        }
        private void Stopped()
        {
            if (OnStop != null) OnStop();
        }
    }
}
