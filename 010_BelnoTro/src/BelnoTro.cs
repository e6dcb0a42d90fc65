/*
 * Runs as a Windows service that periodically performs one configured job, chosen by the zaksluzba
 * app setting, and reports through the Application event log. Start and continue call _init, which
 * reads the interval setting and arms a timer whose first tick comes after a fixed delay. Each
 * tick stops the timer, runs Zpracovani, then re-arms it so the next run begins one interval after
 * this run started, or one second later if the run overran. Zpracovani catches its own exceptions
 * and logs them, so a failing job does not stop the schedule.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Configuration;

namespace BelnoTro
{
    public class BelnoTro : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        private System.Timers.Timer timer1 = new System.Timers.Timer();
        /// <summary>
        /// Delay in milliseconds before the first run after start or continue; the configured
        /// interval applies from the first tick on.
        /// </summary>
        private double start_delay = 60000;

        /// <summary>
        /// Job selector read from configuration by _init; Zpracovani compares it by exact,
        /// case-sensitive string match.
        /// </summary>
        private string _zaksluzba = "";
        
        public BelnoTro()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            _init();
        }
        
        protected override void OnStop()
        {
            timer1.Enabled = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            LogEvent("BelnoTro paused!", EventLogEntryType.Information);
        }

        protected override void OnContinue()
        {
            base.OnContinue();
            // Re-reads the settings, so changes to interval or zaksluzba take effect, and restarts
            // the countdown with start_delay.
            _init();
            LogEvent("BelnoTro continued!", EventLogEntryType.Information);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            LogEvent("BelnoTro ShutDown!", EventLogEntryType.Information);
        }

        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
            LogEvent("BelnoTro CustomCommand:" + command.ToString() + "!", EventLogEntryType.Information);
        }
        
        private void _init()
        {
            double interval = this.GetInterval();
            _zaksluzba = System.Configuration.ConfigurationManager.AppSettings["zaksluzba"];
            if (interval > 0)
            {
                // Removing before adding keeps a single subscription when _init runs again on
                // continue, so each tick runs the job once.
                timer1.Elapsed -= new ElapsedEventHandler(this.timer1_Elapsed);
                timer1.Elapsed += new ElapsedEventHandler(this.timer1_Elapsed);
                timer1.Interval = start_delay;
                timer1.Enabled = true;
                timer1.Start();
            }
            else
            {
                // An interval of zero, a negative one or a missing setting leaves the service
                // idle.
                timer1.Enabled = false;
            }
        }
        
        private void timer1_Elapsed(object sender, EventArgs e)
        {
            double interval = this.GetInterval();
            double skutecny_cas = 0;
            timer1.Interval = interval;
            // Disabling during processing keeps further ticks from firing while the job is still
            // running.
            timer1.Enabled = false;
            DateTime cas_zacatku_zpracovani = System.DateTime.Now;
            string priz = cas_zacatku_zpracovani.ToString("yyMMddmmss");
            try
            {
                Zpracovani();
                skutecny_cas = (System.DateTime.Now - cas_zacatku_zpracovani).TotalMilliseconds;
                // Example: with interval 300000 and a run of 120000 ms the next tick is 180000 ms
                // later; a run of 400000 ms gives 1000.
                if (interval > skutecny_cas)
                {
                    double zbyvajici_cas = interval - skutecny_cas;
                    timer1.Interval = zbyvajici_cas;
                    timer1.Enabled = true;
                }
                else
                {
                    timer1.Interval = 1000;
                    timer1.Enabled = true;
                }
            }
            finally
            {
                // Recomputes and re-arms in finally so the timer is enabled again even if anything
                // above throws.
                double ds;
                if (interval > skutecny_cas)
                {
                    ds = interval - skutecny_cas;
                }
                else
                {
                    ds = 1000;
                }
                timer1.Interval = ds;
                timer1.Enabled = true;
            }
        }
        
        /// <summary>
        /// Static so it can be passed as the logging callback to the job code; the event source is
        /// registered in the Application log the first time it is missing.
        /// </summary>
        public static void LogEvent(string Message, EventLogEntryType type)
        {
            string source = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            if (string.IsNullOrEmpty(source))
            {
                source = "BelnoTro";
            }
            string logName = "Application";
            if (!EventLog.SourceExists(source))
            {            
                EventLog.CreateEventSource(source, logName);                
            }

            EventLog eventLog = new EventLog();            
            eventLog.Source = source;
            eventLog.WriteEntry(Message, type);            
        }
        
        public void Zpracovani()
        {
            string errorMessage;
            try
            {
                // A null or unmatched value runs nothing.
                if (_zaksluzba == "cmsscore")
                {
                    ServiceUtils.ArchivZprac.Zprac(new Object(), new ServiceUtils.ExportArgs(new ServiceUtils.ArchivZprac.LogEventDelegate(LogEvent), _zaksluzba));
                }
                else if (_zaksluzba == "mivarixOKbase")
                {
                    ServiceUtils.ArchivZprac.Zprac_RalnoRia(new Object(), new ServiceUtils.ExportArgs(new ServiceUtils.ArchivZprac.LogEventDelegate(LogEvent), _zaksluzba));
                }
                else if (_zaksluzba == "WorfklService")
                {
                    new ServiceUtils.ServiceSource.Workflow.Workfl_service().EmailNotification();
                }
                else if (_zaksluzba == "Insolvence")
                {
                    new ServiceUtils.ServiceSource.Insolvence.InsolvenceV2().GetData();
                }
            }
            catch (Exception ex)
            {                
                errorMessage = ex.Message + " " + ex.StackTrace;
                // Appends each nested inner exception message, outermost first, after the outer
                // message and stack trace.
                for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                {
                    errorMessage += "\n[InnerException]: " + innerEx.Message;
                }
                LogEvent(errorMessage, EventLogEntryType.Error);                
            }
        }

        
        private double GetInterval()
        {
            double iinterval = 0;
            string sinterval = System.Configuration.ConfigurationManager.AppSettings["interval"];
            if (!string.IsNullOrEmpty(sinterval)){ iinterval = Convert.ToDouble(sinterval); }
            return iinterval;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "BelnoTro";
        }

    }
}
