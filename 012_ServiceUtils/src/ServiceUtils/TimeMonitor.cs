/*
 * Measures wall-clock time between Start and Stop and raises a parameterless event at each. Start
 * records the start time, clears EndTime and sets Run. Stop records the end time, stores the
 * difference in TimeDiff and clears Run. Each event fires only after its state change.
 */
using System;

namespace ServiceUtils
{

    public class TimeMonitor
    {
        private DateTime? _StartTime;
        private DateTime? _EndTime;
        private TimeSpan? _TimeDiff;
        private bool _Run;
        private string _Message;

        public event StartHandler OnStart;
        public event StopHandler OnStop;

        public TimeMonitor()
        {
            this.StartTime = null;
            this.EndTime = null;
            _Run = false;
        }

        public DateTime? StartTime
        {
            get
            {
                return _StartTime;
            }
            set 
            {
                _StartTime = value;
            }
        }
        public DateTime? EndTime
        {
            get
            {
                return _EndTime;
            }
            set
            {
                _EndTime = value;
            }
        }
        /// <summary>
        /// Keeps the previous run's value through a new Start until Stop overwrites it.
        /// </summary>
        public TimeSpan? TimeDiff
        {
            get
            {
                return _TimeDiff;
            }
            set
            {
                _TimeDiff = value;
            }
        }
        public bool Run
        {
            get
            {
                return _Run;
            }
        }
        public string Message
        {
            get;
            set;
        }        

        public void Start()
        {
            Start("");
        }

        public void Start(string aMessage)
        {
            Message = aMessage;
            this.StartTime = DateTime.Now;
            this.EndTime = null;
            _Run = true;
            Started();
        }

        public void Stop()
        {
            this.EndTime = DateTime.Now;
            // If Stop runs without a prior Start, StartTime is null and the lifted subtraction
            // leaves TimeDiff null. With a start of 10:00:00 and an end of 10:00:05, TimeDiff is 5
            // seconds.
            this.TimeDiff = this.EndTime - this.StartTime;
            _Run = false;
            Stopped();
        }

        private void Started()
        {
            if (this.OnStart != null)
                OnStart();            
        }

        private void Stopped()
        {
            if (OnStop != null)
                OnStop();
        }
    }
}
