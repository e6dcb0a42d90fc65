using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using AlriDor.Data;
using System.ComponentModel;
using System.Web.DataAccess;
using System.Web.UI.WebControls;
using System.Linq;
using AlriDor.Systemizace;

using AlriDor.Pozadavky;
using AlriDor.OrgStru;
using AlriDor.Prava;


namespace AlriDor.Obecne
{
	/// <summary>
	/// Marked as a data object so data source controls can offer StromStredisek as their Select
	/// method.
	/// </summary>
	[DataObject]
	public class StrukturaOrganizace
	{
		/// <summary>
		/// Builds one root node for the whole company. Under it come groups holding at least one
		/// centre the user may see, then ungrouped visible centres directly under the root. Each
		/// node's "strediska" holds a comma list of the centre codes it covers.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public NVTree StromStredisek()
		{
			var Prava = Globals.RadkovePrava;
			NVTree tree = new NVTree();
			// The root carries an empty centre list, not a list of every centre.
			NVNode nodeCely = new NVNode(new NVNodeData() { { "title", "[%Celý podnik%]" }, { "strediska", "" } });
			//vrátí skupiny středisek do kterých patří minimálně jedno aktivní středisko uživatele
			using (IDataReader reader = SqlPrikaz.ExecuteReader("select skup_str, skup_nazev from skup_stred"))
			{
				while (reader.Read())
				{
					// Rows with a null group number are skipped, since GetInt32 throws on a
					// database null.
					if (!reader.IsDBNull(0))
					{
						int skup_stred = reader.GetInt32(0);
						string skup_nazev = GetNullOrData.GetString(reader, 1, String.Empty).Trim();
						string skup_nazevLbl = skup_stred.ToString();
						if(skup_nazev != null)
						{
							skup_nazevLbl+= " - " + skup_nazev;
						}
						NVNode nodeSkup = new NVNode();
						nodeSkup.Data.Add("title", "[%Skupina%]: " + skup_nazevLbl);
						string strSkup = String.Empty;
						// Only centres valid today are read; a null start or end date counts as
						// open on that side.
						using (IDataReader reader2 = SqlPrikaz.ExecuteReader("select str, nazev from stred where (plati_od is null or plati_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ") and (plati_do is null or plati_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ") and skup_str = " + skup_stred + " order by str"))
						{
							while (reader2.Read())
							{
								if (!reader2.IsDBNull(0))
								{
									string str = reader2.GetString(0).Trim();
									// Centres the user has no row right to are left out of both
									// the group node and its code list.
									if (Prava.Stredisko(str))
									{
										// Builds the list with no leading comma; for example,
										// visible centres 100, 105 and 210 give "100,105,210".
										if(string.IsNullOrEmpty(strSkup))
										{
											strSkup = str;
										}
										else
										{
											strSkup = strSkup + "," +  str;
										}
										string str_nazev = reader2.GetString(1).Trim();
										string strLbl = str;
										if(str_nazev != null)
										{
											strLbl += " - " + str_nazev;
										}
										NVNode node = new NVNode();
										node.Data.Add("title", strLbl);
										node.Data.Add("strediska", str);
										nodeSkup.Children.Add(node);
									}
								}
							}
						}
						// A group with no visible centre is dropped, so the tree never shows an
						// empty group.
						if (nodeSkup.Children.Count > 0)
						{
							nodeSkup.Data.Add("strediska", strSkup);
							nodeCely.Children.Add(nodeSkup);
						}
					}
				}
			}

			//vrátí skupiny středisek do kterých nepatří žádné středisko aktuálního uživatele
			using (IDataReader reader = SqlPrikaz.ExecuteReader("select str, nazev from stred where (plati_od is null or plati_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ") and (plati_do is null or plati_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ") and skup_str is null order by str"))
			{
				// Centres with no group are attached straight to the root, after all the groups.
				while (reader.Read())
				{
					if (!reader.IsDBNull(0))
					{
						string str = reader.GetString(0).Trim();
						if (Prava.Stredisko(str))
						{
							string str_nazev = reader.GetString(1).Trim();
							string strLbl = str;
							if(str_nazev != null)
							{
								strLbl+= " - " + str_nazev;
							}
							NVNode node = new NVNode();
							node.Data.Add("title", strLbl);
							node.Data.Add("strediska", str);
							nodeCely.Children.Add(node);
						}
					}
				}
			}
			tree.Nodes.Add(nodeCely);
			return tree;
		}
		/// <summary>
		/// Uses all the defaults and discards the list of positions.
		/// </summary>
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Funkce.OSC_POMER os_cislo)
		{
			List<int> PM;
			return NajdiPrimeNadrizene(os_cislo, out PM);
		}
		/// <summary> najde přímého nadřízeného
		///		zastupy=true -> pokud aktuálně schvalující má zástupy, přeskočí ho a najde někoho z jeho zástupů.
		///		        pokud nemá zástupy, vypíše jeho nadřízeného
		///		preskoc_neobs = přeskočit neobsazené místo
		///		preskoc_jen_bez_zastupu = 
		///			true: přeskočí neobsazené místo jen pokud nemá zástupky
		///			false: přeskočí neobsazené místo
		/// </summary>
		[Author("AB", "9.11.2009")]
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Funkce.OSC_POMER os_cislo,
			out List<int> PM, Boolean zastupy = true, Boolean preskoc_neobs = true, Boolean preskoc_jen_bez_zastupu = true, DateTime? ke_dni = null)
		{
			List<Funkce.OSC_POMER> zastupci;
			// Discards the list of deputies.
			return NajdiPrimeNadrizene(os_cislo, out PM, out zastupci, zastupy, preskoc_neobs, preskoc_jen_bez_zastupu, ke_dni);
		}
		/// <summary> najde přímého nadřízeného
		///		zastupy=true -> pokud aktuálně schvalující má zástupy, přeskočí ho a najde někoho z jeho zástupů.
		///		        pokud nemá zástupy, vypíše jeho nadřízeného
		///		preskoc_neobs = přeskočit neobsazené místo
		///		preskoc_jen_bez_zastupu = 
		///			true: přeskočí neobsazené místo jen pokud nemá zástupky
		///			false: přeskočí neobsazené místo
		/// </summary>
		/// <param name="PM">naplněno jen v pokud načtení z oc - pro místo se ukládá z hlavičky oc</param>
		/// <param name="zastupci">naplněno jen v pokud načtení z oc </param>
		[Author("AB", "9.11.2009")]
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Funkce.OSC_POMER os_cislo,
			 out List<int> PM, out List<Funkce.OSC_POMER> zastupci, Boolean zastupy = true, Boolean preskoc_neobs = true, Boolean preskoc_jen_bez_zastupu = true, DateTime? ke_dni = null)
		{
			Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace", "NajdiPrimeNadrizene(decimal os_cislo, out List<int> PM, bool zastupy = true) start");
			// With no date given, today is used with the time of day dropped.
			DateTime datum= (ke_dni == null ? DateTime.Now.Date : ke_dni.GetValueOrDefault());// zatím dotaz pouze na okamžik dotazu
			zastupci = new List<Funkce.OSC_POMER>();
			List<Funkce.OSC_POMER> lst = new List<Funkce.OSC_POMER>();
			PM = new List<int>();
			// The first matching source wins: Active Directory, then Alvebex, then ORGSTRU, then
			// the RENVENOR customer, then the application's own structures. PM and zastupci are
			// filled only by the last branch. The other branches return them empty.
			if ((Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ACTIVEDIRECTORY) || (Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ACTIVEDIRECTORY_PRIMY))
			{ // AD, read from AD

				// -1 means no superior was found, and the list stays empty.
				decimal nadrizeny= Globals.ADPripojeni.ZjistiNadrizeneho(os_cislo.Os_cislo);
				if (nadrizeny != -1m)
				{
					if (zastupy)
					{
						// zastupy z noveho code
						decimal zastup = Globals.ADPripojeni.KymJeZastupovan(nadrizeny);
						// When the superior has a deputy, the deputy is returned in place of the
						// superior, not beside them.
						if (zastup != -1m)
						{
							lst.Add(new Funkce.OSC_POMER() { Os_cislo = zastup });
							zastupci.Add(new Funkce.OSC_POMER() { Os_cislo = zastup });
						}
						else
							lst.Add(new Funkce.OSC_POMER() { Os_cislo = nadrizeny });
					} else
						lst.Add(new Funkce.OSC_POMER() { Os_cislo = nadrizeny });
				}
			}
			else if (Globals.RadkovePrava.TypPrav== Prava.RadpravaTyp.ALVEBEX)
			{
				SystemizaceAlvebex sys= new SystemizaceAlvebex();
				foreach (var item in sys.GetNadrizene(os_cislo, zastupy))
				{
					lst.Add(item);
				}
			}
			else if (Globals.RadkovePrava.TypPrav== Prava.RadpravaTyp.ORGSTRU)
			{
				OrgStruktura orgs1 = new OrgStruktura();
				orgs1.InitFromTyp("rprava", datum);
				decimal[] NadrizeniZam = orgs1.PrimiNadrizeniZamestnanci(os_cislo);

				foreach(decimal osc in NadrizeniZam)
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = osc });
			}
			else if (Zakaznik.IsCurrent("RENVENOR"))
			{
				decimal nadrizeny= SystemizaceRenvenor.GetNadrizeny(os_cislo.Os_cislo);
				// Only a positive number is taken as a superior.
				if (nadrizeny > 0) lst.Add(new Funkce.OSC_POMER() { Os_cislo = nadrizeny });
			}
			else
			{ //PC aplikace s rozhodovacimi strukturami
				// The application structures need the employment number. It is filled with the one
				// valid on the date, written back into the caller's object. This throws when the
				// employee has no valid employment.
				if (!os_cislo.Cislo_pom.HasValue)
					os_cislo.Cislo_pom = Funkce.Prac_pom.Platny_Pomer(os_cislo.Os_cislo, datum);// spadne pokud není žádný pp
				// A null position id makes the overload look up positions from the employee.
				lst.AddRange(NajdiPrimeNadrizene(null,os_cislo, datum, out PM, out zastupci, zastupy, preskoc_neobs, preskoc_jen_bez_zastupu));
			}
			Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace", "NajdiPrimeNadrizene(decimal os_cislo, out List<int> PM, bool zastupy = true) end, pocet=" + lst.Count.ToString());
			return lst;
		}

		/// <summary> najde přímého nadřízeného, préiciná proonsu zmeny v tabulce misto daného zamestnance</summary>
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Nullable<int> id_mista, Funkce.OSC_POMER os_cislo, DateTime datum, out List<int> PM, out List<Funkce.OSC_POMER> zastupci, Boolean zastupy = true, Boolean preskoc_neobs = true, Boolean preskoc_jen_bez_zastupu = true)
		{
			// For each superior position, adds its holders and, when zastupy is set, its deputies.
			// If the position is empty and skipping is allowed, the superiors of that position are
			// used as well.
			List<Funkce.OSC_POMER> ret = new List<Funkce.OSC_POMER>();
			ArrayList pMista = new ArrayList();
			PM = new List<int>();
			zastupci = new List<Funkce.OSC_POMER>();
			// A positive position id takes precedence over the employee.
			if (id_mista != null && id_mista > 0)
				NajdiNadrizenaMista.Get(id_mista.Value, datum, ref pMista);
			else
				NajdiNadrizenaMista.Get(os_cislo.Os_cislo, os_cislo.Cislo_pom.Value, datum, ref pMista);
			foreach (object mistoItem in pMista)
			{
				int id_Pracmista = Convert.ToInt32(mistoItem);
				PM.Add(id_Pracmista);
				List<StrPracPom> pomery = Funkce.Prac_pom.GetPomeryPodleMista(id_Pracmista, datum);
				foreach (StrPracPom pom in pomery)
				{
					ret.Add(new Funkce.OSC_POMER() { Os_cislo = pom.OsCislo, Cislo_pom = pom.CisloPom,IdPracmista=id_Pracmista });
				}
				//zástupy
				Pozadavky.Prtl_zastup zastup = new Pozadavky.Prtl_zastup();
				// zastupci is replaced for every position, so on return it holds only the last
				// list fetched.
				zastupci = zastup.RetrieveZastupceZaMistoList(id_Pracmista);
				if (zastupy)
					zastupci.ForEach(z => ret.Add(new Funkce.OSC_POMER() { Os_cislo = z.Os_cislo, Cislo_pom = z.Cislo_pom,IdPracmista=id_Pracmista }));

				if (preskoc_neobs && pomery.Count == 0)//pokud nenašel žádného nadřízeného a požaduje preskočit neobsazená místa
				{
					// This reduces to skipping when preskoc_jen_bez_zastupu is off, or when the
					// empty position has no deputies.
					if (!preskoc_jen_bez_zastupu || (preskoc_jen_bez_zastupu && zastupci.Count == 0)) //pokud nemá zástupy nebo má zákaz přeskakování neobsazených míst v tomto ohledu
					{
						ArrayList nadrizene = new ArrayList();
						// Climbs only one level; an empty position found here is not climbed
						// further.
						NajdiNadrizenaMista.Get(id_Pracmista, datum, ref nadrizene); //najdi nadřízené k neobsazenému místu
						bool obsKopie = false;
						foreach (object kopieItem in nadrizene) //vypiš všechny nadřízené k neobsazenému místu 
						{
							int id_pracmistaKopie = Convert.ToInt32(kopieItem);
							// Higher positions are recorded even when nobody holds them.
							PM.Add(id_pracmistaKopie); //jen pracovní místa, ke kterým se vyvolanému zaměstnnaci vypsaly nadřízené 
							pomery = Funkce.Prac_pom.GetPomeryPodleMista(id_pracmistaKopie, datum);
							foreach (StrPracPom pom in pomery)
							{
								ret.Add(new Funkce.OSC_POMER() { Os_cislo = pom.OsCislo, Cislo_pom = pom.CisloPom,IdPracmista=id_pracmistaKopie });
								obsKopie = true;
							}
							if (zastupy)
							{
								zastupci = zastup.RetrieveZastupceZaMistoList(id_pracmistaKopie);
								zastupci.ForEach(z => ret.Add(new Funkce.OSC_POMER() { Os_cislo = z.Os_cislo, Cislo_pom = z.Cislo_pom, IdPracmista = id_pracmistaKopie}));
							}
						}
						// The empty position leaves PM only if the higher level gave at least one
						// holder. Deputies alone do not count.
						if (obsKopie) //pokud se najde kopie, pak se zruší prvni neobsazené místo. Samo se nenašlo nadřízeného
							PM.Remove(id_Pracmista);
					}
				}
			}
			return ret;
		}
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Funkce.OSC_POMER os_cislo, Nullable<int> id_os)
		{
			List<int> PM;
			// Looks up as of today.
			return NajdiPrimeNadrizene(os_cislo, id_os, DateTime.Now.Date, out PM);
		}
		[Author("AB", "9.11.2009")]
		public List<Funkce.OSC_POMER> NajdiPrimeNadrizene(Funkce.OSC_POMER os_cislo, Nullable<int> id_os
			, DateTime ke_dni, out List<int> PM, Boolean zastupy = true, Boolean preskoc_neobs = true, Boolean preskoc_jen_bez_zastupu = true)
		{
			// -1 is treated like null, meaning no explicit structure id.
			if (id_os == -1)
				id_os = null;
			if (id_os == null)
				return NajdiPrimeNadrizene(os_cislo, out PM, zastupy, preskoc_neobs, preskoc_jen_bez_zastupu, ke_dni);
			//se vstupname indikací org struktury hledat nadřízené funkcí IDOS
			List<Funkce.OSC_POMER> lst = new List<Funkce.OSC_POMER>();
			PM = new List<int>();
			OrgStruktura orgs = new OrgStruktura();
			// If the structure cannot be initialised, an empty list is returned without error.
			if (orgs.Init(Convert.ToInt32(id_os)))
			{
				foreach (decimal zam in orgs.PrimiNadrizeniZamestnanci(os_cislo))
				{
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = zam });
				}
			}
			return lst;
		}
		///<summary> ověří zda je daný zamstananec zařazen pod žádnou organizační jednotkou</summary>
		public Boolean PrimyNadrizenyExists(Funkce.OSC_POMER os_cislo)
		{
			// True when anyone, holder or deputy, is found with the default options.
			return NajdiPrimeNadrizene(os_cislo).Count > 0;
		}
		///<summary>ověří zda je daný zamstananec zařazen pod žádnou organizační jednotkou </summary>
		public Boolean PrimyNadrizenyExists(Funkce.OSC_POMER os_cislo, Nullable<int> id_os)
		{
			return NajdiPrimeNadrizene(os_cislo, id_os).Count > 0;
		}
		/// <summary>
		/// podle os cisla a org.jednotky vrati pole podrizenych
		/// jenPrime = true - vrati jen primo podrizene - jen jeden level pod zam
		/// jenPrime = false - vrati vsechny pod rizene az do nejnizsi urovne zam
		/// </summary>
		/// <param name="os_cislo"> osobni cislo a poradi pomeru cislo</param>
		/// <param name="id_os">id granica orgstruktury</param>
		/// <param name="jenPrime">jen primo podrizene - jen jeden level pod zam; vsechny pod rizene az do nejnizsi urovne zam</param>
		public List<Funkce.OSC_POMER> Podrizeni(Funkce.OSC_POMER os_cislo, Nullable<int> id_os, Boolean jenPrime)
		{
			// -1 is treated like null, which falls back to the configured source as of today.
			if (id_os == -1)
				id_os = null;
			if (id_os == null)
				return Podrizeni(os_cislo, jenPrime, DateTime.Now.Date);
			//se vstupname indikací org struktury hledat podrizene funkcí IDOS
			List<Funkce.OSC_POMER> lst = new List<Funkce.OSC_POMER>();
			OrgStruktura orgs = new OrgStruktura();
			if (orgs.Init(Convert.ToInt32(id_os)))
			{
				decimal[] Podrizeni = null;
				// jenPrime selects one level down; otherwise the whole subtree is returned.
				if (jenPrime)
					Podrizeni = orgs.PrimiPodrizeniZamestnanci(os_cislo.Os_cislo);
				else
					Podrizeni = orgs.PodrizeniZamestnanci(os_cislo.Os_cislo);

				foreach (decimal zam in Podrizeni)
				{
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = zam });
				}
			}
			return lst;

		}

		/// <summary>
		/// jen pro získání přímo podřízených pro přičazení požadavků - u pevných struktur i pole ALL_od,ALL_do
		///  vrací zaměstnance, kteří spadají  přímo pod pracovní místo
		/// </summary>
		/// <param name="jenPrime">true- vrati jen primo podrizene - jen jeden level pod zam jen pro PC aplikaci s jednodusskou registrem podrizenych
		///                         false - vrati vsechny pod rizene az do nejnizsi urovne zam
		///                         pro AD,ORG, RENVENOR je vrácen přímo nadřízený </param>
		public List<Funkce.OSC_POMER> Podrizeni(Funkce.OSC_POMER os_cislo, Boolean jenPrime, DateTime? ke_dni = null)
		{
			AlriDor.Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace", "Podrizeni(decimal os_cislo, out List<int> PM, bool zastupy = true) start");
			DateTime datum = (ke_dni == null ? DateTime.Now.Date : ke_dni.GetValueOrDefault());// zatím dotaz pouze na okamžik dotazu
			List<Funkce.OSC_POMER> lst = new List<Funkce.OSC_POMER>();

			// The source order matches the lookup of superiors.
			if ((Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ACTIVEDIRECTORY) || (Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ACTIVEDIRECTORY_PRIMY))
			{
				lst = _podrizAD(os_cislo.Os_cislo, jenPrime);
				AlriDor.Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace",
					String.Format("Podrizeni(OSC_POMER os_cislo, out List<int> PM, bool jenPrime, DateTime? ke_dni = null) AD přidáno={0}", os_cislo)
				);
			}
			else if (Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ALVEBEX)
			{ // webservices
				SystemizaceAlvebex sys = new SystemizaceAlvebex();

				// Results from the Alvebex source already carry employment numbers, and they are
				// added unchanged.
				var alvebexPodrizeni = sys.GetPodrizene(os_cislo, datum, jenPrime, false);
				lst.AddRange(alvebexPodrizeni);
				AlriDor.Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace",
					String.Format("Podrizeni(OSC_POMER os_cislo, out List<int> PM, bool jenPrime, DateTime? ke_dni = null) AD počet doplněných={0}",
					alvebexPodrizeni.Count)
				);
			}
			else if (Globals.RadkovePrava.TypPrav == Prava.RadpravaTyp.ORGSTRU)
			{ // stuktura ORG tabulek
				OrgStruktura orgs = new OrgStruktura();
				orgs.InitFromTyp("rprava", datum);
				decimal[] Podrizeni = null;
				if (jenPrime)
					Podrizeni = orgs.PrimiPodrizeniZamestnanci(os_cislo.Os_cislo);
				else
					Podrizeni = orgs.PodrizeniZamestnanci(os_cislo.Os_cislo);

				foreach (decimal zam in Podrizeni)
				{
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = zam });
				}
			}
			else if (Zakaznik.IsCurrent("RENVENOR"))
			{
				var items = SystemizaceRenvenor.GetPodrizene(os_cislo.Os_cislo, jenPrime);
				foreach (var item in items)
				{
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = item});
				}
			}
			else
			{ // vypočtené přímo z aplikace 
				List<StrPracPom> Podrizeni = new List<StrPracPom>();
				List<string> skupiny = new List<string>();
				// The application's own structures return employment numbers as well as personal
				// numbers. The ORGSTRU, AD and RENVENOR branches return personal numbers only.
				NajdiPodrizeneZam.get(os_cislo.Os_cislo, datum, ref Podrizeni, true, ref skupiny, false, jenPrime, 0);
				foreach (StrPracPom zam in Podrizeni)
				{
					lst.Add(new Funkce.OSC_POMER() { Os_cislo = zam.OsCislo, Cislo_pom = zam.CisloPom });
					AlriDor.Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace",
						String.Format("Podrizeni(OSC_POMER os_cislo, out List<int> PM, bool jenPrime, DateTime? ke_dni = null) AD doplněno={0}, čp={1}", zam.OsCislo, zam.CisloPom)
					);
				}
			}
			AlriDor.Diagnostics.BraneVio.WriteLine("AlriDor.StrukturaOrganizace", "Podrizeni(OSC_POMER os_cislo, out List<int> PM, bool jenPrime, DateTime? ke_dni = null) end, pocet=" + lst.Count.ToString());
			return lst;
		}


		private List<Funkce.OSC_POMER> _podrizAD(decimal os_cislo, Boolean jenPrime)
		{
			List<Funkce.OSC_POMER> lst = new List<Funkce.OSC_POMER>();

			if (!jenPrime)
			{
				List<Funkce.OSC_POMER> podrizenpodriz = new List<Funkce.OSC_POMER>();
				foreach (Funkce.OSC_POMER zam in lst)
				{
					List<Funkce.OSC_POMER> pomlst = _podrizAD(os_cislo, jenPrime);
					if (pomlst.Count > 0)
					{
						podrizenpodriz.AddRange(pomlst);
					}
				}
				if (podrizenpodriz.Count > 0)
					lst.AddRange(podrizenpodriz);
			}
			return lst;
		}
	}
}
