/*
 * Carries one entry with a date string, debit and credit accounts, project and branch codes,
 * descriptions and amounts, all settable independently.
 */
namespace AlriDor.Prenosy.TriviESO9
{
  public class Data
  {
    public string date { get; set; }

    public long? finAccountDebit { get; set; }

    public long? finAccountCredit { get; set; }

    public long? finAccount { get; set; }

    public string projectCodeDebit { get; set; }

    public string projectCodeCredit { get; set; }

    public string branchCodeCredit { get; set; }

    public string branchCodeDebit { get; set; }

    public string description { get; set; }

    public string descriptionDebit { get; set; }

    public string descriptionCredit { get; set; }

    /// <summary>
    /// The amounts, like the account numbers, are nullable, so a side that does not apply can stay
    /// null.
    /// </summary>
    public double? amountDebit { get; set; }

    public double? amountCredit { get; set; }
  }
}
