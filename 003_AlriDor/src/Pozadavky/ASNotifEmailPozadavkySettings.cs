/*
 * Builds the warning text for a request that has a target state and a deadline: it reads the
 * localized template, fills in the deadline and the state, and returns the result. For one
 * customer code combined with type "sluzc" it returns a fixed localized text instead. It returns
 * an empty string when Stav is empty or LimitCas has no value.
 */
using System;

namespace AlriDor.Pozadavky
{
	public class ASNotifEmailPozadavkySettings
	{
		const string _text_format = "[%Pokud do data a času: %1 nedojde k posunu v řešení, požadavek bude automaticky nastaven na stav: %2 %]";
		public DateTime? LimitCas { get; set; }
		public string Stav { get; set; }
		public string Typ { get; set; }
		public int IdPoz { get; set; }
		public string CreateMessage()
		{
			string retval = String.Empty;
			if (!String.IsNullOrEmpty(this.Stav))
			{
				if (this.LimitCas.HasValue)
				{
					if ( Zakaznik.IsCurrent("DALRANIA") && this.Typ == "sluzc" )
                    {
						retval = Obecne.ReadGlobalResource.ZmenaTextu("[%Upozorňujeme, že v případě nevyúčtování služební cesty nejpozději do 40-ti kalendářních dnů od konce služební cesty, dojde k automatickému uzavření služební cesty bez náhrady viz.norma C-09-014 Pracovní cesty a poskytování cestovních náhrad.%]");
                    }
					else
                    {
						retval = Obecne.ReadGlobalResource.ZmenaTextu(_text_format);
						// The %1 and %2 markers survive the resource lookup and are only then
						// turned into {0} and {1}, so String.Format can fill them. The deadline is
						// written as day.month.year hour:minute in 24-hour time.
						retval = retval.Replace("%1", "{0}").Replace("%2", "{1}");
						retval = String.Format(retval, this.LimitCas.Value.ToString("dd.MM.yyyy HH:mm"), this.Stav);
					}
				}
			}
			return retval;
		}
	}
}
