/*
 * Serializable data holders. SubmissionInfo is handed to the channels when polling and completing.
 * AckInfo carries a response's identifiers, status and error fields, plus the envelope signature
 * date, time and validity filled in by DecodeCSSZMessage.
 */
using System;

namespace CSSZ.Settings
{
  [Serializable]
  public class SubmissionInfo
  {
    public string XMLRoolElement;
    public string XMLNamespace;
    public string ClassName;
    public string eType;
    public string ID;
    public string internalID;
    public string VS;
    public int[] vslengths;
  }

  [Serializable]
  public class AckInfo
  {
    public string ID;
    public string Class;
    public string VS;
    public string internalID;
    public string status;
    public string function;
    public string qualifier;
    public string errCode;
    public string errTxt;
    public string sigDate;
    public string sigTime;
    public bool sigValid;
  }
}
