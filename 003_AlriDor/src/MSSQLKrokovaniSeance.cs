using System;

namespace AlriDor
{
  /// <summary>
  /// Holds the state of one step-debug import session; Running says whether the steps can still be
  /// interrupted.
  /// </summary>
  public class MSSQLKrokovaniSeance
  {
    /// <summary>
    /// true = běží import - běží aktivní ladění kroků s možností přerušit , false přerušení nelze
    /// </summary>
    public bool Running { get; set; }

    public string AppName { get; set; }

    public DateTime StartTime { get; set; }
  }
}
