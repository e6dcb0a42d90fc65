namespace CSSZ.DAL
{
  /// <summary>State of a submission record kept by Connection: still waiting for its answer, or done.</summary>
  public enum SubmissionStatus
  {
    active,
    finished
  }
}
