/*
 * Provides a writable, deletable data group of contact records, keyed by personal number, contact
 * number and contact kind; the personal number is excluded from updates. Per-item validation
 * checks the kind through KontaktSpecifikace. When the row's kind mentions e-mail, it also
 * requires the number to look like an address. Before reading, an optional EvidStavZam option
 * limits results to its personal numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlriDor.Data;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class Kontakty : DataWrite
	{

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Kontakty(APIType aAPIType) : base(aAPIType)
        {
            CanBeDelete = true;
            AllowedOptionsForGetData = new List<string>{"EvidStavZam"};
        }

		public override List<string> InitialValues => new List<string>();

		public override string ItemGroup => "Kontakty";

		public override List<string> KeyColumns => new List<string>{"os_cislo", "tel_cislo", "tel_kam"};

		public override List<string> NoUpdateColumns => new List<string>{"os_cislo"};

		public override List<string> SerialColumns => new List<string>();

		protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
		{

			if (aItem.DbColumn == "tel_kam")
			{
				KontaktSpecifikace vSpecifikace = new KontaktSpecifikace();
				vSpecifikace.CheckValidity(aItem);
			}
			else if(aItem.DbColumn == "tel_cislo")
			{
				// The kind comes from the same row and is lowercased, so "E-mail" and "EMAIL" both
				// trigger the address check.
				string vKamPuv = GetNullOrData.GetString(aRow.GetItemByDbColumn("tel_kam", true)?.DbValue, String.Empty, true)?.ToLower();
				if (vKamPuv.Contains("email") || vKamPuv.Contains("e-mail"))
				{
					if (!EmailIsValid(aItem.DbValue.ToString()))
					{
						throw new ItemException(aItem, $"Hodnota: {aItem.DbValue ?? "NULL"}. Není platný e-mail.", ErrCode.DataException);
					}
				}
			}
		}

		protected override void PreGetData()
		{
			Options.EvidStavZam vEvidStavZam = (Options.EvidStavZam)Options.GetOption("EvidStavZam", false);
            if (vEvidStavZam != null)
            {
                if (vEvidStavZam.PersonalNumbers.Count > 0)
                {
                    // An IN condition on os_cislo is added only for a non-empty list; an empty
                    // list leaves the query unfiltered.
                    Options.AddSQLCondition(SqlPrikaz.GetINclause("os_cislo", vEvidStavZam.PersonalNumbers.ConvertAll(x => (object)x), true));
                }
            }
		}

		private bool EmailIsValid(string aEmailAddress)
		{
			if(String.IsNullOrEmpty(aEmailAddress)) return false;

			Regex vRegex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);

			return vRegex.IsMatch(aEmailAddress);
		}
	}
}
