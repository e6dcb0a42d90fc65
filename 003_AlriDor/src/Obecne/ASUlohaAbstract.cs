/*
 * Base of a task that the application server runs: a derived class implements Run and reports
 * through the On methods, each of which raises its event with the task itself as sender. The
 * argument types carry an event name, message, time and text data, and the exception variant adds
 * the exception.
 */
using System;

namespace AlriDor.Obecne
{
    /// <summary>
    /// A task that the application server runs (Run) and follows through its events: start, progress,
    /// end and errors.
    /// </summary>
    public abstract class ASUlohaAbstract
    {
        public delegate void ASUlohaEventHandler(object sender, ASUlohaArgs args);
        public delegate void ASUlohaExceptionEventHandler(object sender, ASUlohaExceptionArgs args);

        public event ASUlohaEventHandler UlohaStartedEvent;
        public event ASUlohaEventHandler UlohaRunningEvent;
        public event ASUlohaEventHandler UlohaCompletedEvent;
        public event ASUlohaExceptionEventHandler UlohaExceptionEvent;

        public abstract void Run();

        protected internal virtual void OnUlohaStarted(ASUlohaArgs args)
        {
            UlohaStartedEvent?.Invoke(this, args);
        }

        protected internal virtual void OnUlohaRunning(ASUlohaArgs args)
        {
            UlohaRunningEvent?.Invoke(this, args);
        }

        protected internal virtual void OnUlohaCompleted(ASUlohaArgs args)
        {
            UlohaCompletedEvent?.Invoke(this, args);
        }

        /// <summary>
        /// This one is only internal, unlike the other three, so only code in this assembly can
        /// raise or override the exception event; with no handler attached, each On method does
        /// nothing.
        /// </summary>
        internal virtual void OnUlohaException(ASUlohaExceptionArgs args)
        {
            UlohaExceptionEvent?.Invoke(this, args);
        }
    }

    public class ASUlohaArgs : EventArgs
    {
        public string EventName { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public string Data { get; set; }
    }

    public class ASUlohaExceptionArgs : ASUlohaArgs
    {
        public Exception Exception { get; set; }
    }
}
