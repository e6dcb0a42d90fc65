/*
 * Runs one channel operation per call (send, poll or complete) and then raises the matching event,
 * so listeners learn when that call has returned. The public fields channel, submission and
 * submissionInfo must be set before any method runs.
 */
using System;
using System.Security.AccessControl;

namespace CSSZ.Helpers
{
    class Worker
    {
        public event EventHandler Sent;
        public event EventHandler Polled;
        public event EventHandler CloseRequested;

        public CSSZ.Settings.SubmissionInfo submissionInfo;


        protected virtual void OnSent(EventArgs e)
        {
            if (Sent != null)
                Sent(this, e);
        }
        protected virtual void OnPolled(EventArgs e)
        {
            if (Polled != null)
                Polled(this, e);
        }
        protected virtual void OnCloseRequested(EventArgs e)
        {
            if (CloseRequested != null)
                CloseRequested(this, e);
        }

        public CSSZ.Submissions.SubmissionBase submission;
        public CSSZ.Channels.ChannelBase channel;

        /// <summary>
        /// The object parameter gives the method the WaitCallback shape so it can be queued on a
        /// worker thread; if the channel call throws, Sent is not raised.
        /// </summary>
        public void SendSubmission(object stateInfo)
        {
            channel.SendSubmission(submission);

            OnSent(new EventArgs());
        }

        public void PollResponse(object stateInfo)
        {
            channel.PollForResponse(submissionInfo);

            OnPolled(new EventArgs());
        }

        public void CloseTransaction(object stateInfo)
        {
            channel.CompleteTransaction(submissionInfo);
            OnCloseRequested(new EventArgs());

        }
    }
}
