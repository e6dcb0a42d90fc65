using CSSZ.Settings;
using CSSZ.Submissions;

namespace CSSZ.Channels
{
  /// <summary>
  /// A way of delivering submissions to the office, as Worker drives it: send, poll for the
  /// answer, close the transaction.
  /// </summary>
  internal abstract class ChannelBase
  {
    public abstract void SendSubmission(SubmissionBase submission);
    public abstract void PollForResponse(SubmissionInfo submissionInfo);
    public abstract void CompleteTransaction(SubmissionInfo submissionInfo);
  }
}
