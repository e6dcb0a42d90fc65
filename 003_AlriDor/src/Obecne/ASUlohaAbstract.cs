using System;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Údaje události úlohy aplikačního serveru.
    /// </summary>
    public class ASUlohaArgs : EventArgs
    {
        public string EventName { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Událost chyby úlohy.
    /// </summary>
    public class ASUlohaExceptionArgs : ASUlohaArgs
    {
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Úloha, kterou spouští aplikační server (Run) a jejíž průběh sleduje přes události.
    /// </summary>
    public abstract class ASUlohaAbstract
    {
        public event ASUlohaStarted UlohaStartedEvent;
        public event ASUlohaRunning UlohaRunningEvent;
        public event ASUlohaCompleted UlohaCompletedEvent;
        public event ASUlohaException UlohaExceptionEvent;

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

        internal virtual void OnUlohaException(ASUlohaExceptionArgs args)
        {
            UlohaExceptionEvent?.Invoke(this, args);
        }
    }
}
