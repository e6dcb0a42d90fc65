/*
 * Models a single-phase workflow request that collects a new employee's personal and employment
 * details. PropertiesUNFillImplicit lists the form items whose visibility or mode a workflow can
 * configure. PropertiesAkce adds the odeslat_verejny_odkaz action, which emails the employee a
 * link to a public form. The WFProperty getters read tariff, supplement and new number values for
 * the current IdPoz from Pozadavekzmppv and workfl_hodnoty, and mostly turn missing values into 0,
 * -1 or false. The mail body override picks its texts from the request's process state, and
 * Validate adds per-field checks to the base validation.
 */
using System;
using System.Web;
using System.Data;
using AlriDor.Obecne;
using AlriDor.Exceptions;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Email;
using AlriDor.Funkce;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Each getter below queries its data for IdPoz on every access and caches nothing, so repeated
    /// reads in one workflow step hit storage again.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class Pozadaveknastupzam : PozadavekZpracovaniAbstract
	{


		public Pozadaveknastupzam()
		{
		}
		public Pozadaveknastupzam(int id_poz) : base(id_poz)
		{
		}


		/// <summary>
		/// When PravaAkce.PravaNaCitlivePozadavky is true, viewing this request is checked against
		/// right 370 instead of the base right. Otherwise the base value, which may be null, is
		/// returned unchanged.
		/// </summary>
		public override int? IdPravaProhlizeni
		{
			get
			{
				if(PravaAkce.PravaNaCitlivePozadavky)
				{
					return 370;
				}
				else
					return base.IdPravaProhlizeni;
			}
		}

		/// <summary>
		/// The request runs through exactly one phase.
		/// </summary>
		public override int pocFazi()
		{
			return 1;
		}

		/// <summary>
		/// The base rows are added first, then one row per form item: item name, the property it
		/// controls (Visible or Mode) and the allowed values joined by '/'. The table must already
		/// have polozka, vlastnost and hodnoty columns, because the string indexers fail on a
		/// missing column. Rows are appended in code order to the same table instance, which is
		/// also returned. Several items allow fewer modes than the usual
		/// Required/Optional/ReadOnly/Hidden.
		/// </summary>
		protected override DataTable PropertiesUNFillImplicit(DataTable table)
		{
			base.PropertiesUNFillImplicit(table);

			// This is the only item controlled by Visible with True/False; every later row uses
			// Mode.
			DataRow row = table.Rows.Add();
			row["polozka"] = "PracPomer";
			row["vlastnost"] = "Visible";
			row["hodnoty"] = "True/False";

			row = table.Rows.Add();
			row["polozka"] = "Příplatky";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Edit/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Dokumenty";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Veřejnost";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Edit/ReadOnly/Hidden";




			row = table.Rows.Add();
			row["polozka"] = "Rodné č";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			// This row offers Update/Insert instead of a visibility mode.
			row = table.Rows.Add();
			row["polozka"] = "Již v evidenci";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Update/Insert";

			row = table.Rows.Add();
			row["polozka"] = "Jméno";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Rodné přijm";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			// Optional/ReadOnly/Hidden with no Required, so the field cannot be made mandatory.
			// The same applies to ŘP, Postizeni, Invalid and Exekuce.
			row = table.Rows.Add();
			row["polozka"] = "Jiná přijm";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Titul";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Tel";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Email";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Účet";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Iban";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Vzděl";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Bydliště";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Bydl stat";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Bydl psc";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Bydl post";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Doručovací";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Dor stat";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Dor psc";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Dor post";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Místo nar";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Stát nar";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Stav";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Pocet deti";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Stát";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "OP";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Pas";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Č pobytu";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "ŘP";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Zdr poj";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Postizeni";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Invalid";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Exekuce";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Kmen stř";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Datum nást";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Prac místo";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			// Only ReadOnly/Hidden, so this value can be shown but never edited here. The same
			// holds for Divize, Skup str and Zák úvazek.
			row = table.Rows.Add();
			row["polozka"] = "Přímý nad";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Prac stř";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Divize";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Skup str";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Druh pom";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Místo výkonu";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Skup prac";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Typ mzdy";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Trida";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Stupen";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Tarif";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Přípl";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Prémie";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"]  = "Typ prémií";
			row["vlastnost"] = "Mode";
			row["hodnoty"]   = "Required/Optional/ReadOnly/Hidden";

            // These two rows exist only when Zakaznik.IsRozpoctovka is true. They are inserted
            // between Typ prémií and Zahájení p p, so the row positions after this point differ by
            // customer.
            if (Zakaznik.IsRozpoctovka)
            {
                row = table.Rows.Add();
                row["polozka"] = "Přípl Vedení";
                row["vlastnost"] = "Mode";
                row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

                row = table.Rows.Add();
                row["polozka"] = "Přípl Zvláštní";
                row["vlastnost"] = "Mode";
                row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";
            }

            row = table.Rows.Add();
			row["polozka"] = "Zahájení p p";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Skut nást";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Ukonč p p";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Prac kateg";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Kalendář";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Rozvrh";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			// Required/ReadOnly/Hidden with no Optional: if the field is editable, it is
			// mandatory.
			row = table.Rows.Add();
			row["polozka"] = "Skut úvazek";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Zák úvazek";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Délka úvazku";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Zk doba";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "CZ-ISCO";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			row = table.Rows.Add();
			row["polozka"] = "Důvod nást";
			row["vlastnost"] = "Mode";
			row["hodnoty"] = "Required/Optional/ReadOnly/Hidden";

			return table;
		}

		/// <summary>
		/// A new list is built on each read. The own action is added before the base actions, so it
		/// comes first in the result. Its name string is identical to the name of the public method
		/// below.
		/// </summary>
		public override List<Str_workfl_akce> PropertiesAkce
		{
			get
			{
				List<Str_workfl_akce> akce = new List<Str_workfl_akce>();

				akce.Add(new Str_workfl_akce("odeslat_verejny_odkaz", Workfl_akce_typy.exe, ZdrojVolaniAkce.KrokProcesu));

				akce.AddRange(base.PropertiesAkce);

				return akce;
			}
		}

		/// <summary>
		/// Sends the new employee an email built for the Nespecifikovano variant. If the request's
		/// email value is null or empty, a NoticeException is thrown and nothing is sent.
		/// </summary>
		public void odeslat_verejny_odkaz(object sender, Str_pozadavek poz)
		{
			var email = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "email");
			if (string.IsNullOrEmpty(email))
			{
				throw new NoticeException("[%Není vyplněn E-mail nového zaměstnance. Nemohla mu být odeslána zpráva s odkazem na formulář%]");
			}

			var pozadavek = "[%Osobní údaje nového zaměstnance%]";
			// The subject is passed by ref, so it must be built before the message that uses it as
			// its subject.
			var mMailBody = CreateMailBody(ref pozadavek, poz, VariantaMailu.Nespecifikovano); // Telo mailu
			var mMailMessage = new TMailMessage(new TMailAddress(email), pozadavek, "", VariantaMailu.Nespecifikovano);
			mMailMessage.SetBody(mMailBody);
			mMailMessage.Send();
		}

		public override int IdPracMista
		{
			get
			{
				// Returns -1 without querying when IdPoz is below 1, and also when no work place
				// is stored. For example, IdPoz 0 gives -1, and IdPoz 12 with no place gives -1.
				return (IdPoz < 1) ? -1 : (Pozadavekzmppv.getIdPracMist(IdPoz) ?? -1);
			}
		}

		#region Přípl + tarif
			[Obecne.WFProperty]
			public decimal PriplatekSum
			{
				get
				{
					// Adds up castka over the request's supplements; a null total becomes 0.
					return Pozadavekzmppv.getPriplatky(IdPoz).Sum(x => x.castka) ?? 0;
				}
			}

			[Obecne.WFProperty]
			public decimal PriplatekMax
			{
				get
				{
					// The ?. turns a null supplement list into 0, as does a null maximum.
					return Pozadavekzmppv.getPriplatky(IdPoz)?.Max(x => x.castka) ?? 0;
				}
			}

			[Obecne.WFProperty]
			public bool PriplatekBylNavysen
			{
				get
				{
					// Stays false when the request has no work place.
					var result = false;
					var idPracMist = Pozadavekzmppv.getIdPracMist(IdPoz);
					if (idPracMist != null)
					{
						var priplatky_hotove = Pozadavekzmppv.getPriplatky(IdPoz, idPracMist);
						var priplatky_povinne = new List<Pozadavekzmppv.priplatek>();
						// The list starts empty, so it holds only the place's mandatory
						// supplements afterwards.
						Pozadavekzmppv.addPovinnePriplatky(idPracMist, ref priplatky_povinne);
						// True when some mandatory supplement has an entry in the request with the
						// same kod and a strictly higher castka. For example, mandatory A at 1000
						// and request A at 1200 gives true, while request A at 1000 gives false.
						// Codes not on the mandatory list never count.
						result = priplatky_povinne.Exists((x) => priplatky_hotove.Exists((h) => h.kod == x.kod && h.castka > x.castka));
					}
					return result;
				}
			}

			[Obecne.WFProperty]
			public short TypMzdy
			{
				get
				{
					// -1 marks a missing wage type.
					var result = workfl_hodnoty.GetInt16N(IdPoz, "typ_mzdy") ?? -1;
					return result;
				}
			}

			[Obecne.WFProperty]
			public decimal Tarif
			{
				get
				{
					// A missing tariff reads as 0.
					var result = Pozadavekzmppv.getTarif(IdPoz);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public decimal VychoziTarif
			{
				get
				{
					// Without a work place there is no default tariff, so 0 is returned.
					var idPracMist = Pozadavekzmppv.getIdPracMist(IdPoz);
					if (idPracMist == null)
						return 0;
					var result = Pozadavekzmppv.getVychoziTarif((int)idPracMist);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public bool TarifBylNavysen
			{
				get
				{
					// Compares the raw nullable values rather than the 0-defaulting properties
					// above. A tariff with no default therefore gives false instead of tariff > 0.
					bool result = false;
					var idPracMist = Pozadavekzmppv.getIdPracMist(IdPoz);
					if (idPracMist != null)
					{
						var vychoziTarif = Pozadavekzmppv.getVychoziTarif((int)idPracMist);
						if (vychoziTarif != null)
						{
							var tarif = Pozadavekzmppv.getTarif(IdPoz);
							if(tarif != null)
							{
								// Strictly greater. For example, default 20000 with tariff 20000
								// gives false, and with tariff 21000 gives true.
								result = (decimal)tarif > (decimal)vychoziTarif;
							}
						}
					}
					return result;
				}
			}

			[Obecne.WFProperty]
			public decimal OsPriplatek
			{
				get
				{
					// A missing personal supplement reads as 0.
					var result = Pozadavekzmppv.getOsPriplatek(IdPoz);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public decimal VychoziOsPriplatek
			{
				get
				{
					// Returns 0 when the request has no work place.
					var idPracMist = Pozadavekzmppv.getIdPracMist(IdPoz);
					if (idPracMist == null)
						return 0;
					var result = Pozadavekzmppv.getVychoziOsPriplatek((int)idPracMist);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public bool OsPriplatekBylNavysen
			{
				get
				{
					// Same rule as TarifBylNavysen: false unless the place, its default and the
					// request's value all exist and the value is strictly greater than the
					// default.
					bool result = false;
					var idPracMist = Pozadavekzmppv.getIdPracMist(IdPoz);
					if (idPracMist != null)
					{
						var vychoziOsPriplatek = Pozadavekzmppv.getVychoziOsPriplatek((int)idPracMist);
						if (vychoziOsPriplatek != null)
						{
							var osPriplatek = Pozadavekzmppv.getOsPriplatek(IdPoz);
							if (osPriplatek != null)
							{
								result = (decimal)osPriplatek > (decimal)vychoziOsPriplatek;
							}
						}
					}
					return result;
				}
			}

			[Obecne.WFProperty]
			public decimal PriplVedeni
			{
				get
				{
					// A missing leadership supplement reads as 0.
					var result = Pozadavekzmppv.getPriplatekVedeni(IdPoz);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public decimal PriplZvlastni
			{
				get
				{
					// A missing special supplement reads as 0.
					var result = Pozadavekzmppv.getPriplatekZvlastni(IdPoz);
					return result ?? 0;
				}
			}

			[Obecne.WFProperty]
			public decimal? OsCisloNew
			{
				get
				{
					// Unlike the decimal getters, null is kept, so callers can tell a missing
					// number from 0. OsCisloPR returns this value.
					var result = Pozadavekzmppv.getOsCisloNew(IdPoz);
					return result;
				}
			}

			[Obecne.WFProperty]
			public short? CisloPomeruNew
			{
				get
				{
					// null is passed through as well; CisloPomPR returns this value.
					var result = Pozadavekzmppv.getCisloPomeruNew(IdPoz);
					return result;
				}
			}
		#endregion
		protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
		{
			// The surname and first name are joined by a space and trimmed. If the surname is
			// missing, the leading space disappears, and if both are missing the result is empty.
			string os_udaje_nz = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "prijmeni") + " " + workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "jmeno");
			os_udaje_nz = os_udaje_nz.Trim();

            // Index map used below: 0 and 1 form the subject, 2–4 describe an approval request,
            // 9–11 an approval, 12–13 a rejection and 14 a discussion. Slots 5–8 are not read.
            string[] popisy = {"[%KS Portál%]", "[%Žádost o příjem nového zaměstnance%] " + os_udaje_nz, "[%Žádost o schválení%]", "[%Žádám o schválení údajů nového zaměstnance%]", "[%Poznámka%]", "", "", "", "", "[%Schválení požadavku%]", "[%Vaše žádost o schválení údajů nového zaměstnance%]", "[%byla schválena%]", "[%Zamítnutí požadavku%]", "[%byla zamítnuta%]", "[%Diskuse%]" };
			for (int i = 0; i < popisy.Length; i++)
			{
				// ZmenaTextu turns each [%...%] marker text into its resource text.
				popisy[i] = ReadGlobalResource.ZmenaTextu(popisy[i]);
				subject = ReadGlobalResource.ZmenaTextu(subject);
			}

			// Every variant except Nespecifikovano gets the subject "popisy[0]: popisy[1]".
			// Nespecifikovano keeps the caller's subject after resource replacement.
			if (var != VariantaMailu.Nespecifikovano)
				subject = popisy[0] + ": " + popisy[1];

			var pozadavek = popisy[1];
			var mailBody = new TMailBody(pozadavek, poz.Hlavicka.os_cislo);
			// The Nespecifikovano variant, used by odeslat_verejny_odkaz, returns here with only
			// instructions and the form link. None of the state-based fields below are set for it.
			if (var == VariantaMailu.Nespecifikovano)
			{
				string url = "~/Public/NovyZamUdaje.aspx";
				string dmzVal = AppConfiguration.GetAppSetting<string>("portal_url_dmz", null) ?? "";
				string tsVal = Parametry.ParametrCti("ObveRiaVerejnyUrl");
				string varVal = Pozadavek.UrlBaseExterni();
				// Base URL sources are tried in this order: the DMZ app setting, then the
				// ObveRiaVerejnyUrl parameter, then the external base URL. A value of 6
				// characters or fewer is treated as unset. If none qualifies, the app-relative
				// path is kept as it is.
				if (dmzVal.Length > 6)
					url = dmzVal.TrimEnd(new[] { '/' }) + "/Public/NovyZamUdaje.aspx";
				else if (tsVal.Length > 6)
					url = tsVal.TrimEnd(new[] { '/' }) + "/Public/NovyZamUdaje.aspx";
				else if (varVal.Length > 6)
					url = varVal.TrimEnd(new[] { '/' }) + "/Public/NovyZamUdaje.aspx";
				// The request id and the URL-encoded database name are passed to
				// QueryStringCrypto.AddEncryptQuery, whose result becomes the link.
				var queryParams = new NameValueCollection();
				queryParams.Add("idpoz", poz.Hlavicka.id_poz.ToString());
				queryParams.Add("dbname", HttpUtility.UrlEncode(Globals.DBName));
				var qs = new QueryStringCrypto();
				url = qs.AddEncryptQuery(url, queryParams);
				mailBody.Pokyny = ReadGlobalResource.ZmenaTextu("[%Otevřete prosím odkaz uvedený níže a vyplňte ve formuláři své údaje potřebné pro vaši evidenci%]");
				mailBody.UrlOdkaz = url;
				return mailBody;
			}

			mailBody.Pozadavek = pozadavek;
			string detail2 = "";

			// "!" stays as the note unless the approval-request branch finds a non-empty reason.
			mailBody.Poznamka = "!";
			// The branch follows sys_stav: n is an approval request, o an approval, s a rejection.
			// The stav "diskuse" is checked only when sys_stav matches none of these.
			if (poz.ProcesStav.sys_stav == "n")
			{
				mailBody.Udalost = popisy[2];
				detail2 = popisy[3] + ".";
				mailBody.Detail = detail2;
				mailBody.PoznamkaT = popisy[4];
				// The reason comes from the workfl_body row of the request body, not from the
				// process row used below, and it replaces "!" only when it is non-empty after
				// trimming.
				string duvod_new = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
				if (!string.IsNullOrEmpty(duvod_new))
					mailBody.Poznamka = duvod_new;
			}
			else if (poz.ProcesStav.sys_stav == "o")
			{
				mailBody.Udalost = popisy[9];
				detail2 = popisy[11];
				mailBody.Detail = detail2;
			}
			else if (poz.ProcesStav.sys_stav == "s")
			{
				mailBody.Udalost = popisy[12];
				detail2 = popisy[10];
				// A rejection joins the shared request sentence with the rejection text, e.g.
				// popisy[10] + " " + popisy[13] + ".".
				detail2 = detail2 + " " + popisy[13] + ".";
				mailBody.Detail = detail2;
			}
			else if (poz.ProcesStav.stav == "diskuse")
			{
				mailBody.Udalost = popisy[14];
				string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
				// A null or empty reason becomes "", so Detail is never null here.
				if (string.IsNullOrEmpty(duvod))
					duvod = "";
				mailBody.Detail = duvod;
			}
			else
			{
				mailBody.Udalost = "";
			}

			// Runs for every variant except Nespecifikovano, including the discussion case that
			// already loaded the same value. ?.Trim keeps a null result as null.
			string duvod2 = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
			mailBody.Duvod = duvod2?.Trim();

			return mailBody;
		}
		public override string BuildPozadavekText(int id_poz)
		{
			// Unlike the mail body, this value is not trimmed before being returned: a missing
			// surname gives " Jan" with a leading space.
			var prijm = workfl_hodnoty.GetString(id_poz, "prijmeni") + " " + workfl_hodnoty.GetString(id_poz, "jmeno");
			// Only when both names are missing does the text consist of whitespace alone, which
			// falls back to the translated placeholder.
			if(!string.IsNullOrEmpty(prijm.Trim()))
				return prijm;

			return ReadGlobalResource.ZmenaTextu("[%Nový zaměstnanec%]");
		}

		public static bool pozadavekExistuje(int id_poz)
		{
			var pp = new ParametryPrikazu();
			pp.Add(new VelmeZo("id", DbType.Int32, id_poz));
			// True when workfl_hl has at least one row for id_poz; the id is passed as the @id
			// parameter.
			return SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM workfl_hl WHERE id_poz = @id", ref pp) > 0;
		}
		public void ZalozitZamce(object sender, Str_pozadavek poz)
		{
		}

		public override decimal? OsCisloPR()
		{
			// Reports the new personal number, which may be null.
			return OsCisloNew;
		}
		public override short? CisloPomPR()
		{
			// Reports the new relation number, which may be null.
			return CisloPomeruNew;
		}

		public override ValidacePozadavku Validate(string stav)
		{
			// Base checks run first, and the field checks then add to the same validation object.
			ValidacePozadavku validace = base.Validate(stav);

			_Validate(IdPoz, stav, ref validace);

			return validace;
		}

        /// <summary>
        /// This method is static, so it can validate a request by id without an instance. Each
        /// field returned by Pozadavekzmppv.getPole validates itself into validace, and an empty
        /// field list leaves validace as it came in.
        /// </summary>
        public static void _Validate(int id_poz, string stav, ref ValidacePozadavku validace)
        {
            List<Pozadavekzmppv.zmppv_pole> pole = Pozadavekzmppv.getPole(id_poz);
            foreach (Pozadavekzmppv.zmppv_pole p in pole)
            {
                p.Validate(ref validace);
            }
        }
    }
}
