/*
 * Defines an attribute, usable on any element, that records a name and a date string, with a
 * version string that defaults to "1.00".
 */
using System;

namespace AlriDor
{
  [Author("AB", "2009-04-02")]
  [AttributeUsage(AttributeTargets.All)]
	class AuthorAttribute: Attribute
	{
    #region Promìnné

    private string _jmeno;
    private string _datum;
    private string _verze;

		#endregion

		public AuthorAttribute(string jmeno, string datum)
		{
			this._jmeno = jmeno;
			this._datum = datum;
			this._verze = "1.00";
		}

    #region Vlastnosti

    public string Jmeno { get { return this._jmeno; } }

    public string Datum { get { return this._datum; } }

		public string Verze
		{
			get { return this._verze; }
			// This is the only mutable value; the name and date can only be set through the
			// constructor.
			set { this._verze = value; }
		}
	  #endregion
  }
}
