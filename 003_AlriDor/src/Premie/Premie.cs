/*
 * Reads, derives and writes rows of the premie table. Each row holds a typ code, a monthly obdobi,
 * a (typ_org_j, org_j) pair, an optional OsCislo/CisloPom and a signed castka, and may be linked
 * to another row by id_zdroj. All Prostredky overloads end in the list-based one, whose Radek
 * results feed GetRadek and most write methods. CerpaniPremii derives per-CisloPom d_ figures,
 * which InsertPremieBulk turns into DeletePremie and InsertCerpani calls for one zdroj row.
 * ZapisDoMezd copies rows into odmeny and marks them uzavreno, after which IsEditable reports them
 * locked. Most writers report rejected input through a ref errorMessage and return 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using AlriDor.Ciselniky;
using AlriDor.Obecne;

namespace AlriDor.Premie
{
    /// <summary>
    /// All members are static apart from the nested Radek. The DataObject attribute, together with
    /// the DataObjectMethod attributes on the Prostredky, CerpaniPremii, CerpaniDetail,
    /// InsertProstredky and InsertCerpani overloads, lets design-time data source controls offer
    /// those methods.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class Premie
    {
        /// <summary>
        /// Holds one premie row together with joined display columns and the d_ figures that only
        /// CerpaniPremii fills. CompareTo gives the order Prostredky applies with list.Sort(), and
        /// GetRadek(int) uses Clone to build the merged view of a paired row.
        /// </summary>
        public class Radek : System.IComparable<Radek>, System.ICloneable
        {
            #region properties

            private int id;
            public int Id
            {
                get { return this.id; }
                set { this.id = value; }
            }

			/// <summary>
			/// Id of the row this one draws from or pairs with. Prostredky sums castka over the
			/// rows whose id_zdroj equals a row's id to get that row's Cerpano, and GetRadek(int)
			/// follows this link to find the other half of a pair.
			/// </summary>
			private int? id_zdroj;
			public int? IdZdroj
			{
				get { return this.id_zdroj; }
				set { this.id_zdroj = value; }
			}

			/// <summary>
			/// Read from id_pozadavku. IsEditable asks the workflow about this id, and it is
			/// cleared to null in memory when that lookup throws.
			/// </summary>
			private int? id_poz;
			public int? IdPozadavku
			{
				get { return this.id_poz; }
				set { this.id_poz = value; }
			}

			public string Stav { get; set; }

			private bool? allow_edit;
			/// <summary>
			/// Prostredky fills this from IsEditable. InsertPremieBulk reads it on an existing
			/// approved typ 100 row to decide whether that row may be replaced.
			/// </summary>
			public bool AllowEdit { get; set; }

			/// <summary>
			/// Not read from the database. GetRadek(int) fills it with the id of the minus half of
			/// a typ 1–4 pair, and UpdateProstredky and DeletePremie use it to update or delete
			/// that half together with the row itself.
			/// </summary>
			private int? id_parminus;

            public int? IdParMinus
            {
                get { return this.id_parminus; }
                set { this.id_parminus = value; }
            }

            /// <summary>
            /// The typ code drives behaviour across the class. Prostredky filters by it through
            /// whereInTyp, only typ 0, 2, 4, 6, 10, 12 and 14 get Cerpano and Zustatek, and
            /// ZapisDoMezd maps typ 100–104 and 115 to payroll codes.
            /// </summary>
            private short typ;
			public short Typ
			{
				get { return this.typ; }
				set { this.typ = value; }
			}

			private string typ_nazev;
			public string TypNazev
			{
				get { return this.typ_nazev; }
				set { this.typ_nazev = value; }
			}

			private short? kod;
			public short? Kod
			{
				get { return this.kod; }
				set { this.kod = value; }
			}

			/// <summary>
			/// The insert methods here normalise obdobi to the 1st of the month. Value comparisons
			/// such as x.Obdobi == obdobi in ZapisDoMezd and InsertPremieBulk only match because of
			/// that.
			/// </summary>
			private DateTime? obdobi;
			public DateTime? Obdobi
			{
				get { return this.obdobi; }
				set { this.obdobi = value; }
			}

			/// <summary>
			/// Null on rows that belong only to a (TypOj, Oj) pair, such as the typ 0 rows written
			/// by ZalozitRozpocty. CompareTo places rows without it before rows that have one.
			/// </summary>
			private decimal? os_cislo;
			public decimal? OsCislo
			{
				get { return this.os_cislo; }
				set { this.os_cislo = value; }
			}

			private string jmeno;
			public string Jmeno
			{
				get { return this.jmeno; }
				set { this.jmeno = value; }
			}

			private short? cislo_pom;
			public short? CisloPom
			{
				get { return this.cislo_pom; }
				set { this.cislo_pom = value; }
			}

			private short? typ_mzdy;
			public short? TypMzdy
			{
				get { return this.typ_mzdy; }
				set { this.typ_mzdy = value; }
			}

			private int? skup_str;
			public int? SkupStr
			{
				get { return this.skup_str; }
				set { this.skup_str = value; }
			}

			private string prac_str;
			public string PracStr
			{
				get { return this.prac_str; }
				set { this.prac_str = value; }
			}

			private string skup_str_nazev;
			public string SkupStrNazev
			{
				get { return this.skup_str_nazev; }
				set { this.skup_str_nazev = value; }
			}

			private string prac_str_nazev;
			public string PracStrNazev
			{
				get { return this.prac_str_nazev; }
				set { this.prac_str_nazev = value; }
			}

			/// <summary>
			/// Prostredky looks up OjNazev only when this is 4 or 5. CompareTo orders by it
			/// descending, while the sort in CerpaniPremii orders by it ascending.
			/// </summary>
			private short typ_oj;
			public short TypOj
			{
				get { return this.typ_oj; }
				set { this.typ_oj = value; }
			}

			private string oj;
			public string Oj
			{
				// Returns an empty string when the backing field is null, so CompareTo, the Oj
				// equality lambdas and the dictionary lookups keyed by Oj never receive null.
				// Clone still copies the raw field, including a null.
				get { return oj != null ? this.oj : ""; }
				set { this.oj = value; }
			}

			private string oj_nazev;
			public string OjNazev
			{
				get { return this.oj_nazev; }
				set { this.oj_nazev = value; }
			}

			private short? typ_oj_zdroj;
			public short? TypOjZdroj
			{
				get { return this.typ_oj_zdroj; }
				set { this.typ_oj_zdroj = value; }
			}

			private string oj_zdroj;
			public string OjZdroj
			{
				get { return this.oj_zdroj; }
				set { this.oj_zdroj = value; }
			}

			private string oj_zdroj_nazev;
			public string OjZdrojNazev
			{
				get { return this.oj_zdroj_nazev; }
				set { this.oj_zdroj_nazev = value; }
			}

			private string popis;
			public string Popis
			{
				get { return this.popis; }
				set { this.popis = value; }
			}

			/// <summary>
			/// Signed as stored in premie. InsertCerpani stores the negated input, so typ 100 and
			/// other rows written through it hold negative amounts, while InsertProstredky stores
			/// castka as given. Readers negate the sums back.
			/// </summary>
			private decimal castka;
			public decimal Castka
			{
				get { return this.castka; }
				set { this.castka = value; }
			}

			public decimal Zadrzet { get; set; }
			public decimal Zadrzeno { get; set; }
			public decimal VyplatitZad { get; set; }
			public DateTime? DatumUkoncPom { get; set; }

			/// <summary>
			/// Set only for typ 0, 2, 4, 6, 10, 12 and 14. It is the negated SUM of castka over the
			/// rows whose id_zdroj points here, so rows stored as −2500 and −1500 give 4000.
			/// </summary>
			private decimal cerpano;
			public decimal Cerpano
			{
				get { return this.cerpano; }
				set { this.cerpano = value; }
			}

			/// <summary>
			/// Castka − Cerpano for the same typ set, for example 10000 − 4000 = 6000. Podminka
			/// strings such as "Zustatek &gt; 0" filter on this value after any merge.
			/// </summary>
			private decimal zustatek;
			public decimal Zustatek
			{
				get { return this.zustatek; }
				set { this.zustatek = value; }
			}

			/// <summary>
			/// A whole percentage. Every calculation divides it by 100, so 50 halves an amount and
			/// 100 leaves it unchanged.
			/// </summary>
			private short procento;
			public short Procento
			{
				get { return this.procento; }
				set { this.procento = value; }
			}

			/// <summary>
			/// The Procento of the row named by id_zdroj, read from pr_zdr.procento in
			/// CerpaniPremii and used as a second factor in d_PremieProc.
			/// </summary>
			public short Procento_zdr { get; set; }
			public short Procento2 { get; set; }
			public short Procento2_zdr { get; set; }

			private DateTime datum;
			public DateTime Datum
			{
				get { return this.datum; }
				set { this.datum = value; }
			}

			public DateTime? Schvaleno { get; set; }
			public short? Uzavreno { get; set; }

			/// <summary>
			/// CerpaniPremii fills this from p.tarif, or from d_UprZaklad when TypMzdy is 1 or 6.
			/// When the month is covered by absences it is replaced by d_NahrDov.
			/// </summary>
			private decimal d_zaklad;
			public decimal d_Zaklad
			{
				get { return this.d_zaklad; }
				set { this.d_zaklad = value; }
			}

			/// <summary>
			/// Filled from p.prem_cast. It is the figure that the ratio d_UprZaklad / d_Zaklad
			/// scales into d_UprPremie.
			/// </summary>
			private decimal d_premie;
			public decimal d_Premie
			{
				get { return this.d_premie; }
				set { this.d_premie = value; }
			}
			/// <summary>
			/// Sum of pichacky castka with kod 169 for the same OsCislo, CisloPom and obdobi.
			/// </summary>
			private decimal d_zaklad_pres;
			public decimal d_ZakladPres
			{
				get { return this.d_zaklad_pres; }
				set { this.d_zaklad_pres = value; }
			}

			/// <summary>
			/// Sum of pichacky castka for the kod ranges listed in the upr_zaklad subquery.
			/// InsertPremieBulk writes it as a typ 200 row when it is not zero.
			/// </summary>
			private decimal d_upr_zaklad;
			public decimal d_UprZaklad
			{
				get { return this.d_upr_zaklad; }
				set { this.d_upr_zaklad = value; }
			}

			/// <summary>
			/// d_Premie scaled by d_UprZaklad / d_Zaklad, or 0 when d_Zaklad is 0. With tarif
			/// 20000, prem_cast 5000 and an adjusted base of 15000 it is 5000 × 0.75 = 3750.
			/// </summary>
			private decimal d_upr_premie;
			public decimal d_UprPremie
			{
				get { return this.d_upr_premie; }
				set { this.d_upr_premie = value; }
			}

			private decimal d_celkem;
			public decimal d_Celkem
			{
				get { return this.d_celkem; }
				set { this.d_celkem = value; }
			}

			/// <summary>
			/// d_UprPremie multiplied by both percentages. With 3750, Procento_zdr 80 and Procento
			/// 50 the result is 3750 × 0.8 × 0.5 = 1500.
			/// </summary>
			private decimal d_premie_proc;
			public decimal d_PremieProc
			{
				get { return this.d_premie_proc; }
				set { this.d_premie_proc = value; }
			}

			/// <summary>
			/// Negated sum of the typ 115 rows for the same CisloPom and obdobi, so it is positive
			/// when those rows were stored through InsertCerpani.
			/// </summary>
			public decimal d_RZP { get; set; }
			/// <summary>
			/// d_Sum_Prem is already the positive amount of the typ 100 rows. With 1200 drawn and
			/// 1500 computed, d_Rozdil is −300.
			/// </summary>
			public decimal d_Rozdil { get { return this.d_Sum_Prem - this.d_PremieProc; } }

			private decimal d_sum_prem;
			public decimal d_Sum_Prem
			{
				get { return this.d_sum_prem; }
				set { this.d_sum_prem = value; }
			}

			private decimal d_sum_mim;
			public decimal d_Sum_Mim
			{
				get { return this.d_sum_mim; }
				set { this.d_sum_mim = value; }
			}

			private decimal d_sum_bonus;
			public decimal d_Sum_Bonus
			{
				get { return this.d_sum_bonus; }
				set { this.d_sum_bonus = value; }
			}

			/// <summary>
			/// The backing field name differs from the property. It holds the negated sum of the
			/// typ 103 rows (sum_premie_p).
			/// </summary>
			private decimal d_sum_prem_p;
			public decimal d_Sum_OdmProj
			{
				get { return this.d_sum_prem_p; }
				set { this.d_sum_prem_p = value; }
			}

			public decimal d_Sum_PremZad { get; set; }

			private decimal d_priplatek;
			public decimal d_Priplatek
			{
				get { return this.d_priplatek; }
				set { this.d_priplatek = value; }
			}

			private decimal d_nahr_dov;
			public decimal d_NahrDov
			{
				get { return this.d_nahr_dov; }
				set { this.d_nahr_dov = value; }
			}

			private decimal d_nahr_nemoc;
			public decimal d_NahrNemoc
			{
				get { return this.d_nahr_nemoc; }
				set { this.d_nahr_nemoc = value; }
			}

			/// <summary>
			/// Adds eleven components. d_Zaklad, d_Premie, d_Celkem, d_UprPremie and d_PremieProc
			/// are not part of this total.
			/// </summary>
			public decimal d_SumRadek
			{
				get
				{
					return this.d_UprZaklad + this.d_ZakladPres + this.d_Sum_Prem + this.d_Sum_Mim + this.d_Sum_Bonus + this.d_Sum_OdmProj + this.d_Sum_PremZad + this.d_RZP + this.d_Priplatek + this.d_NahrDov + this.d_NahrNemoc;
				}
			}

			private System.Collections.Generic.List<int> ids_pracmist_schval;
			public System.Collections.Generic.List<int> IdsPacmistSchval
			{
				// Each read sorts the list in place, so AdresaPozadavku sees ascending ids.
				// Because the setter keeps the caller's reference, the caller's own list is
				// reordered too.
				get
				{
					if (ids_pracmist_schval != null)
						ids_pracmist_schval.Sort();
					return ids_pracmist_schval;
				}
				set { ids_pracmist_schval = value; }
			}

			/// <summary>
			/// Builds a string such as "[id=3][id=7][id=12]" from the sorted ids and cuts it to 200
			/// characters. The empty-bodied for loop then drops characters from the end until the
			/// string ends in "]", so a token cut in half, such as a trailing "[id=1", is removed
			/// whole. Returns an empty string when the list is null or empty.
			/// </summary>
			public string AdresaPozadavku
			{
				get
				{
					string rs = "";
					if (IdsPacmistSchval != null && IdsPacmistSchval.Count > 0)
					{
						rs = "[id=" + string.Join("][id=", IdsPacmistSchval) + "]";
						rs = rs.Length > 200 ? rs.Substring(0, 200) : rs;
						for (; rs.Length > 0 && rs.Substring(rs.Length - 1, 1) != "]"; rs = rs.Substring(0, rs.Length - 1)) ;
					}
					return rs;
				}
			}
			#endregion

			// constructors //

			public Radek()
			{
			}

			/// <summary>
			/// Sets only the listed backing fields. Every other member keeps its default, including
			/// Id 0, which callers treat as meaning no row.
			/// </summary>
			public Radek(short p_typ, DateTime? p_obdobi, short p_typ_oj, string p_oj, string p_oj_nazev, short p_procento, decimal p_castka, decimal p_cerpano, decimal p_zustatek, string p_popis, DateTime p_datum)
			{
				this.typ = p_typ;
				this.obdobi = p_obdobi;
				this.typ_oj = p_typ_oj;
				this.oj = p_oj;
				this.oj_nazev = p_oj_nazev;
				this.procento = p_procento;
				this.castka = p_castka;
				this.cerpano = p_cerpano;
				this.zustatek = p_zustatek;
				this.popis = p_popis;
				this.datum = p_datum;
			}

			#region IComparable Members

			/// <summary>
			/// Orders by TypOj descending, then Oj, then OsCislo with null first, then Typ. When
			/// neither row has an OsCislo the method returns 0 before comparing Typ, so List.Sort,
			/// which is unstable, may leave such rows in any order among themselves.
			/// </summary>
			public int CompareTo(Radek other)
			{
				if (other == null)
					return 1;

				if (this.typ_oj.CompareTo(other.typ_oj) != 0)
					return -this.typ_oj.CompareTo(other.typ_oj);

				if (Oj == null && other.Oj == null)
					return 0;
				else if (Oj == null)
					return -1;
				else if (other.Oj == null)
					return 1;
				else if (Oj.CompareTo(other.Oj) != 0)
					return Oj.CompareTo(other.Oj);

				if (OsCislo == null && other.OsCislo == null)
					return 0;
				else if (OsCislo == null)
					return -1;
				else if (other.OsCislo == null)
					return 1;
				else if (OsCislo.Value.CompareTo(other.OsCislo.Value) != 0)
					return OsCislo.Value.CompareTo(other.OsCislo.Value);

				return Typ.CompareTo(other.Typ);
			}

			#endregion

			#region ICloneable Members

			/// <summary>
			/// Copies only the members named in the initializer into a new Radek. IdsPacmistSchval
			/// is copied as a reference, so the clone and the original share one list.
			/// </summary>
			public virtual object Clone()
			{
				Radek rc = new Radek()
				{
					id = id,
					id_zdroj = id_zdroj,
					id_poz = id_poz,
					allow_edit = allow_edit,
					id_parminus = id_parminus,
					typ = typ,
					typ_nazev = typ_nazev,
					kod = kod,
					obdobi = obdobi,
					os_cislo = os_cislo,
					jmeno = jmeno,
					cislo_pom = cislo_pom,
					skup_str = skup_str,
					prac_str = prac_str,
					skup_str_nazev = skup_str_nazev,
					prac_str_nazev = prac_str_nazev,
					typ_oj = typ_oj,
					typ_mzdy = typ_mzdy,
					oj = oj,
					oj_nazev = oj_nazev,
					typ_oj_zdroj = typ_oj_zdroj,
					oj_zdroj = oj_zdroj,
					oj_zdroj_nazev = oj_zdroj_nazev,
					popis = popis,
					castka = castka,
					cerpano = cerpano,
					zustatek = zustatek,
					procento = procento,
					Procento_zdr = this.Procento_zdr,
					datum = datum,
					d_zaklad = d_zaklad,
					d_premie = d_premie,
					d_upr_zaklad = d_upr_zaklad,
					d_upr_premie = d_upr_premie,
					d_celkem = d_celkem,
					d_premie_proc = d_premie_proc,
					d_nahr_dov = d_nahr_dov,
					d_nahr_nemoc = d_nahr_nemoc,
					d_priplatek = d_priplatek,
					d_sum_prem = d_sum_prem,
					d_sum_mim = d_sum_mim,
					d_sum_bonus = d_sum_bonus,
					Zadrzet = Zadrzet,
					Zadrzeno = Zadrzeno,
					VyplatitZad = VyplatitZad,
					IdsPacmistSchval = IdsPacmistSchval
				};
				return rc;
			}

			#endregion

		}

		/// <summary>
		/// Static, so one list serves every caller in the process. CerpaniDetail fills it on its
		/// first call, using that call's Obdobi, and reuses it while it is not null.
		/// </summary>
		public static System.Collections.Generic.List<Radek> CerpaniCache = null;

		#region select methody

		/// <summary>
		/// Each Prostredky overload fills the arguments it omits with null or false and ends in the
		/// list-based overload. prava is passed through unchanged.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, DateTime? obdobi, string whereInTyp, short prava)
        {
            return Prostredky(id, id_zdroj, null, obdobi, null, null, whereInTyp, null, null, prava);
        }

        /// <summary>
        /// Adds podminka, which is applied as a dynamic LINQ filter only after the rows are read
        /// and merged.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, DateTime? obdobi, string whereInTyp, string podminka, short prava)
		{
			return Prostredky(id, id_zdroj, null, obdobi, null, null, whereInTyp, podminka, false, null, null, prava);
		}

		/// <summary>
		/// Adds sloucitZust, which folds typ 2 rows into the typ 0 row of the same (TypOj, Oj).
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, DateTime? obdobi, string whereInTyp, string podminka, bool sloucitZust, short prava)
		{
			return Prostredky(id, id_zdroj, null, obdobi, null, null, whereInTyp, podminka, sloucitZust, null, null, prava);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, string whereInTyp, short? p_typ_org_j, string p_org_j, short prava)
		{
			return Prostredky(id, id_zdroj, id_poz, obdobi, datum_od, datum_do, whereInTyp, null, p_typ_org_j, p_org_j, prava);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, string whereInTyp, string podminka, short? p_typ_org_j, string p_org_j, short prava)
		{
			return Prostredky(id, id_zdroj, id_poz, obdobi, datum_od, datum_do, whereInTyp, podminka, false, p_typ_org_j, p_org_j, prava);
		}

		/// <summary>
		/// Filters by OsCislo, and by CisloPom only when OsCislo is also given. CerpOdDo is passed
		/// as false, so the cerpano subquery gets no date bounds.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, string whereInTyp, string podminka, decimal? os_cislo, short? cislo_pom, short prava)
		{
			return Prostredky(id, id_zdroj, id_poz, obdobi, datum_od, datum_do, false, whereInTyp, podminka, false, os_cislo, cislo_pom, null, null, prava);
		}

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, string whereInTyp, string podminka, bool sloucitZust, short? p_typ_org_j, string p_org_j, short prava)
		{
			return Prostredky(id, id_zdroj, id_poz, obdobi, datum_od, datum_do, false, whereInTyp, podminka, sloucitZust, p_typ_org_j, p_org_j, prava);
		}

		/// <summary>
		/// When CerpOdDo is true, the datum_od and datum_do conditions are added inside the cerpano
		/// subquery as well as to the outer WHERE.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, bool CerpOdDo, string whereInTyp, string podminka, bool sloucitZust, short? p_typ_org_j, string p_org_j, short prava)
		{
			return Prostredky(id, id_zdroj, id_poz, obdobi, datum_od, datum_do, CerpOdDo, whereInTyp, podminka, sloucitZust, null, null, p_typ_org_j, p_org_j, prava);
		}

		/// <summary>
		/// Wraps a single id or id_zdroj in a one-element list so the list overload can use an IN
		/// clause. A null stays null and means no filter on that column.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, bool CerpOdDo, string whereInTyp, string podminka, bool sloucitZust, decimal? os_cislo, short? cislo_pom, short? p_typ_org_j, string p_org_j, short prava)
		{
			System.Collections.Generic.List<int> list_id, list_id_zdroj;

			if (id.HasValue)
			{
				list_id = new System.Collections.Generic.List<int>();
				list_id.Add(id.Value);
			}
			else
				list_id = null;
			if (id_zdroj.HasValue)
			{
				list_id_zdroj = new System.Collections.Generic.List<int>();
				list_id_zdroj.Add(id_zdroj.Value);
			}
			else
				list_id_zdroj = null;

			return Prostredky(list_id, list_id_zdroj, id_poz, obdobi, datum_od, datum_do, CerpOdDo, whereInTyp, podminka, sloucitZust, os_cislo, cislo_pom, p_typ_org_j, p_org_j, prava);
		}

		/// <summary>
		/// The main reader. It builds one SELECT over premie with joins to staff, CisloPom, stred,
		/// the id_zdroj row and the workflow, and appends a condition for every non-null argument.
		/// Each row is mapped into a Radek, with the lock filter applied when prava asks for it.
		/// The list is then sorted by Radek.CompareTo, merged when sloucitZust is set, and finally
		/// filtered by podminka.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> Prostredky(System.Collections.Generic.List<int> id, System.Collections.Generic.List<int> id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, bool CerpOdDo, string whereInTyp, string podminka, bool sloucitZust, decimal? os_cislo, short? cislo_pom, short? p_typ_org_j, string p_org_j, short prava)
		{
			System.Collections.Generic.List<Radek> list = new System.Collections.Generic.List<Radek>();

			// Moves any day to the 1st of its month, so the 17th and the 1st of the same month
			// select the same rows.
			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			// The cerpano column is a correlated SUM of castka over the rows whose id_zdroj is
			// this row's id, leaving out rows with uzavreno = 0. It is NULL when no row points
			// here, and the reader then uses its default of 0.
			string sql =
				"SELECT p.id, p.id_zdroj, p.id_pozadavku, p.typ ,p.obdobi, p.datum, p.os_cislo, p.cislo_pom, p.typ_org_j, p.org_j, p.procento, p.procento2, p.castka, " + AlriDor.Data.SqlPrikaz.TrimStart + "p.popis" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS popis, " + AlriDor.Data.SqlPrikaz.TrimStart + "z.jmeno" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS jmeno, " + AlriDor.Data.SqlPrikaz.TrimStart + "z.prijmeni" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS prijmeni, " +
				"( SELECT SUM(s.castka) FROM premie s WHERE s.id_zdroj = p.id" +
					(CerpOdDo && (datum_od != null || datum_do != null) ?
						(datum_od != null ? " AND ( p.obdobi >= " + AlriDor.Data.SqlPrikaz.ValueToString(datum_od) + " OR p.obdobi IS NULL )" : "") +
						(datum_do != null ? " AND ( p.obdobi <= " + AlriDor.Data.SqlPrikaz.ValueToString(datum_do) + " OR p.obdobi IS NULL )" : "")
					: "") + " AND (s.uzavreno <> 0 OR s.uzavreno IS NULL) ) " +
				"AS cerpano, pom.prac_str, s.nazev as str_nazev, s.skup_str, ss.skup_nazev , pz.typ_org_j AS typ_oj_zdroj, pz.org_j AS oj_zdroj " +
				", p.schvaleno, p.uzavreno, p.kod , wf_pr.stav, wf_pr.sys_stav " +
				"FROM premie p " +
				"LEFT OUTER JOIN pracovnici z ON p.os_cislo = z.os_cislo ";
			// An obdobi earlier than Globals.AktObdobi joins the pom_zal snapshot taken at that
			// obdobi. A later or null obdobi joins the live prac_pom table, so PracStr reflects
			// the current CisloPom data.
			sql += obdobi != null && obdobi < Globals.AktObdobi ? "LEFT OUTER JOIN pom_zal pom ON pom.os_cislo = p.os_cislo AND pom.cislo_pom = p.cislo_pom AND pom.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "LEFT OUTER JOIN prac_pom pom ON pom.os_cislo = p.os_cislo AND pom.cislo_pom = p.cislo_pom ";
			sql += "LEFT OUTER JOIN stred s ON s.str = pom.prac_str " +
				"LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str " +
				"LEFT OUTER JOIN premie pz ON pz.id = p.id_zdroj " +
				"LEFT OUTER JOIN workfl_proc wf_pr ON wf_pr.id_poz = p.id_pozadavku AND (wf_pr.archiv IS NULL OR wf_pr.archiv <> 'a') AND wf_pr.stav <> 'diskuse' " +
				"WHERE 1 = 1";
			sql += id == null ? "" : " AND" + AlriDor.Data.SqlPrikaz.WhereInClausule<int>("p.id IN ({0})", id, 100);
			sql += id_zdroj == null ? "" : " AND" + AlriDor.Data.SqlPrikaz.WhereInClausule<int>("p.id_zdroj IN ({0})", id_zdroj, 100);
			sql += id_poz == null ? "" : " AND p.id_pozadavku = " + AlriDor.Data.SqlPrikaz.ValueToString(id_poz);
			// SeznamCisel parses each comma-separated item as an int, so "0, 4" becomes "0,4" and
			// a non-numeric item throws FormatException before the query runs.
			sql += whereInTyp == null ? "" : " AND p.typ IN (" + SeznamCisel(whereInTyp) + ")";

			if (obdobi != null)
			{
				DateTime mesicOd = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);
				// The range runs from the 1st of the month to the 1st plus one month minus one
				// day. Rows with a NULL obdobi pass this filter and the datum_od and datum_do
				// filters below.
				sql += " AND ( ( p.obdobi >= " + AlriDor.Data.SqlPrikaz.ValueToString(mesicOd) + " AND p.obdobi <= " + AlriDor.Data.SqlPrikaz.ValueToString(mesicOd.AddMonths(1).AddDays(-1)) + " ) OR p.obdobi IS NULL )";
			}
			if (datum_od != null)
				sql += " AND ( p.obdobi >= " + AlriDor.Data.SqlPrikaz.ValueToString(datum_od) + " OR p.obdobi IS NULL )";
			if (datum_do != null)
				sql += " AND ( p.obdobi <= " + AlriDor.Data.SqlPrikaz.ValueToString(datum_do) + " OR p.obdobi IS NULL )";
			if (os_cislo != null)
			{
				sql += " AND p.os_cislo = " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo);
				// CisloPom is filtered only together with OsCislo. A CisloPom given on its own is
				// ignored.
				if (cislo_pom != null)
					sql += " AND p.cislo_pom = " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom);
			}
			if (p_typ_org_j != null)
				sql += " AND ( p.typ_org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(p_typ_org_j) + " )";
			if (p_org_j != null)
				sql += " AND ( p.org_j IN (" + AlriDor.Data.SqlPrikaz.ValueToString(p_org_j) + ") )";

			// The list is re-sorted by Radek.CompareTo after reading, so this ORDER BY only
			// decides the input order of that sort.
			sql += " ORDER BY obdobi, typ_org_j DESC, org_j, typ";

			// Maps a stred code to its RadekStred. It is used below to fill PracStr names for
			// TypOj 4 and SkupStr for TypOj 5.
			System.Collections.Generic.Dictionary<string, RadekStred> dict = OrgJednTyp.Stred();

			System.Data.IDataReader reader = null;
			try
			{
				reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql);

				// hash caches NazvyOrgJedn per TypOj, so each name table is loaded once per call.
				// hash_oj caches IsEditable results per IdPozadavku, so each workflow is asked
				// once.
				System.Collections.Hashtable hash = new System.Collections.Hashtable();
				System.Collections.Hashtable hash_oj = new System.Collections.Hashtable();

				// The lock restriction applies only when prava is non-zero, PristupPovolen(197) is
				// true and PristupPovolen(198) is false. Only then is OrgJednotkyPravoNaZamce
				// loaded.
				Boolean prava_na_org_jed_zamek = (prava != 0 && (AlriDor.Prava.PravaAkce.PristupPovolen(197) && !AlriDor.Prava.PravaAkce.PristupPovolen(198)));
				System.Collections.Generic.Dictionary<short, System.Collections.Generic.Dictionary<string, string>> oj_dict = new System.Collections.Generic.Dictionary<short, System.Collections.Generic.Dictionary<string, string>>();

				if (prava_na_org_jed_zamek)
					oj_dict = OrgJednTyp.OrgJednotkyPravoNaZamce(1, obdobi);

				while (reader.Read())
				{
					short _typ = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ", 0);

					short _typ_oj = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ_org_j", 0);
					string _oj = AlriDor.Data.GetNullOrData.GetString(reader, "org_j", "", true);

					bool zamek = true;
					if (prava_na_org_jed_zamek)
					{
						// Indexing by _typ_oj throws KeyNotFoundException when
						// OrgJednotkyPravoNaZamce returned no entry for that TypOj.
						zamek = oj_dict[_typ_oj].ContainsKey(_oj);
					}

					// A row is dropped only when the restriction is on, its (TypOj, Oj) is missing
					// from oj_dict and prava is exactly 1. With prava 2 the dictionary is loaded
					// but every row is kept.
					if (!prava_na_org_jed_zamek || zamek || prava != 1)
					{

						Radek row = new Radek();
						row.Id = AlriDor.Data.GetNullOrData.GetInt32(reader, "id", 0);
						row.IdZdroj = AlriDor.Data.GetNullOrData.GetInt32(reader, "id_zdroj");
						row.IdPozadavku = AlriDor.Data.GetNullOrData.GetInt32(reader, "id_pozadavku");
						row.Stav = AlriDor.Data.GetNullOrData.GetString(reader, "stav", null, true);
						row.Typ = _typ;
						row.TypNazev = TypPolozkyPremie.Ciselnik()[_typ];
						row.Kod = AlriDor.Data.GetNullOrData.GetInt16(reader, "kod");
						row.Datum = AlriDor.Data.GetNullOrData.GetDateTime(reader, "datum", new DateTime(2000, 1, 1));
						row.Schvaleno = AlriDor.Data.GetNullOrData.GetDateTime(reader, "schvaleno");
						row.Uzavreno = AlriDor.Data.GetNullOrData.GetInt16(reader, "uzavreno");
						row.Obdobi = AlriDor.Data.GetNullOrData.GetDateTime(reader, "obdobi");
						row.OsCislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
						row.CisloPom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom");
						// When prijmeni is NULL the ?. yields null, which concatenates as empty,
						// so Jmeno then starts with a space.
						row.Jmeno = AlriDor.Data.GetNullOrData.GetDbString(reader, "prijmeni")?.ToString() + " " + AlriDor.Data.GetNullOrData.GetString(reader, "jmeno");
						row.PracStr = AlriDor.Data.GetNullOrData.GetString(reader, "prac_str", null, true);
						row.PracStrNazev = AlriDor.Data.GetNullOrData.GetString(reader, "str_nazev", null, true);
						row.SkupStr = AlriDor.Data.GetNullOrData.GetInt16(reader, "skup_str");
						row.SkupStrNazev = AlriDor.Data.GetNullOrData.GetString(reader, "skup_nazev", null, true);

						// Must run after Uzavreno and IdPozadavku are set, because IsEditable
						// reads only those two. It may also reset IdPozadavku to null.
						row.AllowEdit = IsEditable(row, ref hash_oj);


						string name = "";
						if (_typ_oj == 4 || _typ_oj == 5)
						{
							// pro typy čerpání 4 a 5 se kontroluje org_j, pro ostatní typy se již nekontroluje
							if (hash[_typ_oj] == null)
								hash[_typ_oj] = OrgJednTyp.NazvyOrgJedn(_typ_oj);

							name = ((TDictionary<string, string>)hash[_typ_oj])[_oj, _oj];
						}

						row.TypOj = _typ_oj;
						row.Oj = _oj;
						row.OjNazev = name;
						row.TypOjZdroj = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ_oj_zdroj");

						// TypOjZdroj comes from the row named by id_zdroj, and its name table is
						// cached like the row's own. OjZdrojNazev stays null when that TypOj is 1.
						if (row.TypOjZdroj != null)
						{
							if (hash[row.TypOjZdroj] == null)
								hash[row.TypOjZdroj] = OrgJednTyp.NazvyOrgJedn(row.TypOjZdroj.Value);

							row.OjZdroj = AlriDor.Data.GetNullOrData.GetString(reader, "oj_zdroj", null, true);
							if (row.TypOjZdroj != null && row.TypOjZdroj.Value != 1)
								row.OjZdrojNazev = ((TDictionary<string, string>)hash[row.TypOjZdroj])[row.OjZdroj, row.OjZdroj];
						}

						switch (_typ_oj)
						{
							// For TypOj 4 the Oj is a stred code. When the CisloPom row gave no
							// prac_str, the Oj itself becomes PracStr, named from dict or by its
							// own code, and SkupStr comes from dict when the code is known.
							case 4:
								if (string.IsNullOrEmpty(row.PracStr))
								{
									row.PracStr = _oj;
									if (dict.ContainsKey(_oj))
										row.PracStrNazev = dict[_oj].nazev;
									else
										row.PracStrNazev = _oj;
								}

								if (row.SkupStr == null && dict.ContainsKey(_oj))
								{
									row.SkupStr = dict[_oj].skup_str;
									row.SkupStrNazev = dict[_oj].skup_nazev;
								}
								break;

							// For TypOj 5 the Oj is a SkupStr number. Convert.ToInt32 throws
							// FormatException on a non-numeric Oj, and dict.First throws
							// InvalidOperationException when no stred belongs to that group.
							case 5:
								if (row.SkupStr == null)
								{
									row.SkupStr = Convert.ToInt32(_oj);
									var skupina = dict.First(x => x.Value.skup_str == row.SkupStr);
									row.SkupStrNazev = skupina.Value.skup_nazev;
								}
								break;
						}

						row.Procento = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento", 0);
						row.Procento2 = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento2", 0);

						decimal castka = AlriDor.Data.GetNullOrData.GetDecimal(reader, "castka", 0);
						// Rows drawn through InsertCerpani are stored negative, so a SUM of −2500
						// and −1500 is −4000 and the negation gives 4000.
						decimal cerpano = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "cerpano", 0);

						row.Castka = castka;
						// Only these typ codes carry Cerpano and Zustatek. Every other row keeps
						// both at 0.
						if (_typ == 0 || _typ == 2 || _typ == 4 || _typ == 6 || _typ == 10 || _typ == 12 || _typ == 14)
						{
							row.Cerpano = cerpano;
							row.Zustatek = castka - cerpano;
						}
						row.Popis = AlriDor.Data.GetNullOrData.GetString(reader, "popis");

						list.Add(row);
					}
				}
			}
			finally
			{
				// Runs even when mapping throws, so the reader is closed and disposed on every
				// path.
				if (reader != null)
				{
					if (!reader.IsClosed)
						reader.Close();
					reader.Dispose();
				}
			}

			list.Sort();

			// Each typ 0 row absorbs the typ 2 rows of the same (TypOj, Oj), and those rows are
			// removed. For example, typ 0 with 10000/4000 and typ 2 with 3000/1000 become one row
			// of 13000/5000 with Zustatek 8000. The loop walks a FindAll copy, so removing rows
			// from list does not break it. If two typ 0 rows share a unit, the first one takes all
			// the typ 2 rows.
			if (sloucitZust)
			{
				foreach (Radek item in list.FindAll(x => { return x.Typ == 0; }))
				{
					System.Collections.Generic.List<Radek> list_radky = list.FindAll(x => { return (x.Typ == 2 && x.TypOj == item.TypOj && x.Oj == item.Oj); });
					item.Castka += list_radky.Sum(x => { return x.Castka; });
					item.Cerpano += list_radky.Sum(x => { return x.Cerpano; });
					item.Zustatek = item.Castka - item.Cerpano;
					list.RemoveAll(x => { return (x.Typ == 2 && x.TypOj == item.TypOj && x.Oj == item.Oj); }); //odebrání položky s jejím celkovým přenosem
				}
			}
			// podminka is a System.Linq.Dynamic.Core expression over Radek properties, such as
			// "Schvaleno != null" or "Zustatek > 0". It runs after the merge, so it sees merged
			// amounts.
			if (!string.IsNullOrEmpty(podminka) && list.Count > 0)
				list = list.AsQueryable().Where(podminka).AsEnumerable().ToList();

			return list;
		}

        /// <summary>
        /// A row with any Uzavreno value is not editable, and a row without IdPozadavku is
        /// editable. Otherwise the Mode that WorkflowMaster.Get_UN returns for Form1 decides:
        /// "insert" or "edit" means editable. The answer is cached per IdPozadavku in pozeditable.
        /// When the workflow lookup throws, the row's IdPozadavku is set to null and true is
        /// returned without caching, so the next row with the same id tries again.
        /// </summary>
        public static bool IsEditable(Radek item, ref System.Collections.Hashtable pozeditable)
        {
            bool editovatelne = true;
            if (!item.Uzavreno.HasValue)
            {
                if (item.IdPozadavku != null)
                {
                    if (!pozeditable.ContainsKey(item.IdPozadavku))
                    {
                        try
                        {
                            var wfm = new AlriDor.Pozadavky.WorkflowMaster(item.IdPozadavku.Value, "premie");
                            string mode = wfm.Get_UN("", "Form1", "Mode");
                            pozeditable[item.IdPozadavku] = (mode == "insert" || mode == "edit");
                        }
                        catch
                        {
                            item.IdPozadavku = null;
                            return true;
                        }
                    }

                    editovatelne = (bool)pozeditable[item.IdPozadavku];
                }
                else
                    editovatelne = true;
            }
            else
                editovatelne = false;
            return editovatelne;
        }

        /// <summary>
        /// Returns one Radek per CisloPom active in the month of obdobi, with tarif, prem_cast and
        /// the d_ sums from pichacky and premie. With includeData, only CisloPom rows that have a
        /// typ 100 row in that obdobi appear, one per such row, with its id, unit and percentages.
        /// pravaNaOsC applies row rights. Afterwards, rows whose month is covered by absences get
        /// their prem_cast figures zeroed.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> CerpaniPremii(decimal? p_os_cislo, short? p_cislo_pom, DateTime? obdobi, short? typ_org_j, string org_j, bool pravaNaOsC, bool includeData)
		{
			System.Collections.Generic.List<Radek> list = new System.Collections.Generic.List<Radek>();

			// Without an obdobi and without includeData there is nothing to compute, so an empty
			// list is returned.
			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);
			else
				if (includeData == false)
					return list;

			// od and _do bound the month. A CisloPom or staff record counts as active when it
			// starts on or before _do and ends on or after od, with NULL meaning open-ended, so
			// one that ends on the 10th is still included.
			DateTime od = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);
			DateTime _do = od.AddMonths(1).AddDays(-1);

			// An obdobi at or after Globals.AktObdobi reads the live pracovnici and prac_pom
			// tables, and an earlier one reads prac_zal and the pom_zal snapshot of that date.
			// TypOj 4 restricts the result by p.prac_str and TypOj 5 by s.skup_str. Any other
			// TypOj, or a missing org_j, returns all units.
			string sql =
				"SELECT z.os_cislo, p.cislo_pom, p.tarif AS zaklad, p.prem_cast AS premie, p.prac_str, s.skup_str, p.typ_mzdy, " + AlriDor.Data.SqlPrikaz.TrimStart + "s.nazev" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS prac_str_nazev, " + AlriDor.Data.SqlPrikaz.TrimStart + "ss.skup_nazev" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS skup_str_nazev, " + AlriDor.Data.SqlPrikaz.TrimStart + "z.jmeno" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS jmeno, " + AlriDor.Data.SqlPrikaz.TrimStart + "z.prijmeni" + AlriDor.Data.SqlPrikaz.TrimEnd + " AS prijmeni, ";
			if (includeData)
				sql += "pr.id, pr.id_zdroj, pr.typ_org_j, pr.org_j, pr.procento, pr.procento2, pr.castka, pr.obdobi, pr_zdr.procento AS procento_zdr, pr_zdr.procento2 AS procento2_zdr, ";
			// Each subquery sums castka for the same OsCislo and CisloPom in one period. With an
			// obdobi it compares against that month, and the pr.obdobi form is used only when
			// obdobi is null and includeData is set. The premie subqueries put typ 100, 101, 102,
			// 103, 104 and 115 into sum_premie, sum_odmena, sum_bonus, sum_premie_p,
			// sum_premie_zad and sum_rzp, which the reader negates.
			sql += "( SELECT SUM(pi_ce.castka) FROM pichacky pi_ce WHERE pi_ce.os_cislo = z.os_cislo AND pi_ce.cislo_pom = p.cislo_pom AND ( ( pi_ce.kod >= 100 AND pi_ce.kod <= 168 ) OR pi_ce.kod = 532 OR pi_ce.kod = 630 OR pi_ce.kod = 634 )"
					+ (!(obdobi == null && includeData) ? "AND pi_ce.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pi_ce.datum = pr.obdobi ") + ") AS upr_zaklad, "
				  + "( SELECT SUM(pi_zp.castka) FROM pichacky pi_zp WHERE pi_zp.os_cislo = z.os_cislo AND pi_zp.cislo_pom = p.cislo_pom AND pi_zp.kod = 169 "
						+ (!(obdobi == null && includeData) ? "AND pi_zp.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pi_zp.datum = pr.obdobi ") + ") AS zaklad_pres, "
				+ "( SELECT SUM(pr_z.castka) FROM premie pr_z WHERE z.os_cislo = pr_z.os_cislo AND p.cislo_pom = pr_z.cislo_pom AND pr_z.typ = 100 "
				+ (!(obdobi == null && includeData) ? "AND pr_z.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_z.obdobi = pr.obdobi ") + ") AS sum_premie, "
				  + "( SELECT SUM(pr_mo.castka) FROM premie pr_mo WHERE z.os_cislo = pr_mo.os_cislo AND p.cislo_pom = pr_mo.cislo_pom AND pr_mo.typ = 101 "
						+ (!(obdobi == null && includeData) ? "AND pr_mo.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_mo.obdobi = pr.obdobi ") + ") AS sum_odmena, "
				  + "( SELECT SUM(pr_b.castka) FROM premie pr_b WHERE z.os_cislo = pr_b.os_cislo AND p.cislo_pom = pr_b.cislo_pom AND pr_b.typ = 102 "
						+ (!(obdobi == null && includeData) ? "AND pr_b.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_b.obdobi = pr.obdobi ") + ") AS sum_bonus, "
				  + "( SELECT SUM(pr_pr.castka) FROM premie pr_pr WHERE z.os_cislo = pr_pr.os_cislo AND p.cislo_pom = pr_pr.cislo_pom AND pr_pr.typ = 103 "
						+ (!(obdobi == null && includeData) ? "AND pr_pr.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_pr.obdobi = pr.obdobi ") + ") AS sum_premie_p, "
				  + "( SELECT SUM(pr_zad.castka) FROM premie pr_zad WHERE z.os_cislo = pr_zad.os_cislo AND p.cislo_pom = pr_zad.cislo_pom AND pr_zad.typ = 104 "
						+ (!(obdobi == null && includeData) ? "AND pr_zad.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_zad.obdobi = pr.obdobi ") + ") AS sum_premie_zad, "
				  + "( SELECT SUM(pr_rzp.castka) FROM premie pr_rzp WHERE z.os_cislo = pr_rzp.os_cislo AND p.cislo_pom = pr_rzp.cislo_pom AND pr_rzp.typ = 115 "
						+ (!(obdobi == null && includeData) ? "AND pr_rzp.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pr_rzp.obdobi = pr.obdobi ") + ") AS sum_rzp, "
				  + "( SELECT SUM(pi_fn.castka) FROM pichacky pi_fn, ciselnik fnc WHERE pi_fn.kod = fnc.kod AND pi_fn.os_cislo = z.os_cislo AND pi_fn.cislo_pom = p.cislo_pom AND pi_fn.kod >= 500 AND pi_fn.kod <= 599 "
						+ (!(obdobi == null && includeData) ? "AND pi_fn.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pi_fn.datum = pr.obdobi ") + "AND fnc.cis_alg = 7 ) AS nahr_firm, "
				  + "( SELECT SUM(pi_prp.castka) FROM pichacky pi_prp WHERE pi_prp.os_cislo = z.os_cislo AND pi_prp.cislo_pom = p.cislo_pom AND ( ( pi_prp.kod >= 200 AND pi_prp.kod <= 299 ) OR ( pi_prp.kod >= 2800 AND pi_prp.kod <= 2900 ) ) "
						+ (!(obdobi == null && includeData) ? "AND pi_prp.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pi_prp.datum = pr.obdobi ") + ") AS priplatek, "
				  + "( SELECT SUM(pi_nn.castka) FROM pichacky pi_nn WHERE pi_nn.os_cislo = z.os_cislo AND pi_nn.cislo_pom = p.cislo_pom AND ( ( pi_nn.kod >= 861 AND pi_nn.kod <= 868 ) OR ( pi_nn.kod >= 871 AND pi_nn.kod <= 878 ) ) "
						+ (!(obdobi == null && includeData) ? "AND pi_nn.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "AND pi_nn.datum = pr.obdobi ") + ") AS nahr_nemoc "
				+ "FROM " + (obdobi != null && obdobi >= Globals.AktObdobi ? "pracovnici z " : "prac_zal z ") +
				(obdobi != null && obdobi < Globals.AktObdobi ? "INNER JOIN pom_zal p ON z.os_cislo = p.os_cislo AND p.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " " : "INNER JOIN prac_pom p ON z.os_cislo = p.os_cislo ") +
				(typ_org_j != null && org_j != null && typ_org_j == 4 ? "AND p.prac_str = " + AlriDor.Data.SqlPrikaz.ValueToString(org_j) + " " : "") +
				"AND ( p.datum_nastupu <= " + AlriDor.Data.SqlPrikaz.ValueToString(_do) + " OR p.datum_nastupu IS NULL ) AND ( p.datum_ukonc >= " + AlriDor.Data.SqlPrikaz.ValueToString(od) + " OR p.datum_ukonc IS NULL ) " +
				(p_cislo_pom == null ? "" : "AND p.cislo_pom = " + AlriDor.Data.SqlPrikaz.ValueToString(p_cislo_pom) + " ") +
				"INNER JOIN stred s ON p.prac_str = s.str " +
				(typ_org_j != null && org_j != null && typ_org_j == 5 ? "AND s.skup_str = " + AlriDor.Data.SqlPrikaz.ValueToString(org_j) + " " : "");

			// The INNER join keeps only CisloPom rows that already have a typ 100 row. pr_zdr
			// brings in the Procento of that row's id_zdroj.
			if (includeData)
				sql += "INNER JOIN premie pr ON z.os_cislo = pr.os_cislo AND p.cislo_pom = pr.cislo_pom AND pr.typ = 100 "
						+ (obdobi == null ? "" : "AND pr.obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + " ") +
						"LEFT OUTER JOIN premie pr_zdr ON pr_zdr.id = pr.id_zdroj ";

			// The WHERE keeps staff active within the month. For an archived obdobi the prac_zal
			// snapshot is also restricted to z.datum equal to obdobi.
			sql += "LEFT OUTER JOIN skup_stred ss ON s.skup_str = ss.skup_str " +
					"WHERE ( z.datum_nastupu <= " + AlriDor.Data.SqlPrikaz.ValueToString(_do) + " OR z.datum_nastupu IS NULL ) AND ( z.datum_vystupu >= " + AlriDor.Data.SqlPrikaz.ValueToString(od) + " OR z.datum_vystupu IS NULL ) " +
					(p_os_cislo == null ? "" : "AND z.os_cislo = " + AlriDor.Data.SqlPrikaz.ValueToString(p_os_cislo)) +
					((obdobi != null && obdobi >= Globals.AktObdobi) ? "" : "AND z.datum = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi));

			System.Data.IDataReader reader = null;
			try
			{	
				reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql);

                System.Collections.Hashtable hash = new System.Collections.Hashtable();

                while (reader.Read())
				{

					decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo", 0);
					short cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom", 0);
					// With pravaNaOsC false, every row is kept. Otherwise RadkovePrava.OsCislo
					// must allow the row, and in addition either OsCisloAktUser equals
					// OsCisloAktUserNeboZastupovany or the row's OsCislo differs from
					// OsCisloAktUser. So when those two globals differ, the current user's own row
					// is left out.
					if ((Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom)
							&& ((Globals.OsCisloAktUser == Globals.OsCisloAktUserNeboZastupovany)
									|| !((Globals.OsCisloAktUser == os_cislo))
								))
							|| !pravaNaOsC)
						{
						Radek row = new Radek();
						row.OsCislo = os_cislo;
						row.Jmeno = AlriDor.Data.GetNullOrData.GetString(reader, "prijmeni", "", true) + " " + AlriDor.Data.GetNullOrData.GetString(reader, "jmeno", "", true);
						row.CisloPom = cislo_pom;
						row.TypMzdy = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ_mzdy", 0);
						row.PracStr = AlriDor.Data.GetNullOrData.GetString(reader, "prac_str", null, true);
						row.PracStrNazev = AlriDor.Data.GetNullOrData.GetString(reader, "prac_str_nazev", null, true);
						row.SkupStr = AlriDor.Data.GetNullOrData.GetInt32(reader, "skup_str");
						row.SkupStrNazev = AlriDor.Data.GetNullOrData.GetString(reader, "skup_str_nazev", null, true);
						
						row.d_Zaklad = AlriDor.Data.GetNullOrData.GetDecimal(reader, "zaklad", 0);
						row.d_Premie = AlriDor.Data.GetNullOrData.GetDecimal(reader, "premie", 0);
						row.d_UprZaklad = AlriDor.Data.GetNullOrData.GetDecimal(reader, "upr_zaklad", 0);
						
						// For TypMzdy 1 and 6 the adjusted base replaces tarif, which makes
						// d_UprZaklad / d_Zaklad equal 1 and d_UprPremie equal d_Premie.
						if (row.TypMzdy == 1 || row.TypMzdy == 6)
						{
							row.d_Zaklad = row.d_UprZaklad;
						}

						row.d_ZakladPres = AlriDor.Data.GetNullOrData.GetDecimal(reader, "zaklad_pres", 0);
						// Sums taken from premie are stored negative and are negated to positive
						// here. The pichacky sums are used as they are.
						row.d_Sum_Prem = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_premie", 0);
						row.d_Sum_PremZad = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_premie_zad", 0);
						row.d_Sum_Mim = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_odmena", 0);
						row.d_Sum_Bonus = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_bonus", 0);
						row.d_Sum_OdmProj = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_premie_p", 0);
						row.d_RZP = -AlriDor.Data.GetNullOrData.GetDecimal(reader, "sum_rzp", 0);
						row.d_Priplatek = AlriDor.Data.GetNullOrData.GetDecimal(reader, "priplatek", 0);
						row.d_NahrDov = AlriDor.Data.GetNullOrData.GetDecimal(reader, "nahr_firm", 0);
						row.d_NahrNemoc = AlriDor.Data.GetNullOrData.GetDecimal(reader, "nahr_nemoc", 0);

						if (includeData)
						{
							row.Id = AlriDor.Data.GetNullOrData.GetInt32(reader, "id", 0);
							row.IdZdroj = AlriDor.Data.GetNullOrData.GetInt32(reader, "id_zdroj");
							row.TypOj = AlriDor.Data.GetNullOrData.GetInt16(reader, "typ_org_j", 0);
							row.Oj = AlriDor.Data.GetNullOrData.GetString(reader, "org_j", "", true);
							row.Obdobi = AlriDor.Data.GetNullOrData.GetDateTime(reader, "obdobi");

							if (hash[row.TypOj] == null)
								hash[row.TypOj] = OrgJednTyp.NazvyOrgJedn(row.TypOj);
							row.OjNazev = ((TDictionary<string, string>)hash[row.TypOj])[row.Oj, row.Oj];
							// Keeps the text before the first '-'. A name without '-' stays whole.
							row.OjNazev = row.OjNazev.Split('-')[0]; // bez popisku

							row.Procento = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento", 0);
							row.Procento2 = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento", 0);
							row.Procento_zdr = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento_zdr", 0);
							row.Procento2_zdr = AlriDor.Data.GetNullOrData.GetInt16(reader, "procento_zdr", 0);
							row.Castka = AlriDor.Data.GetNullOrData.GetDecimal(reader, "castka", 0);
						}
						// Without includeData, Procento and Procento_zdr stay 0, so d_PremieProc
						// is 0. Example: tarif 20000, prem_cast 5000, adjusted base 15000,
						// Procento_zdr 80 and Procento 50 give d_Celkem 25000, d_UprPremie 3750
						// and d_PremieProc 1500. A tarif of 0 gives d_UprPremie 0 instead of a
						// division by zero.
						row.d_Celkem = row.d_Zaklad + row.d_Premie;
						row.d_UprPremie = row.d_Zaklad == 0 ? 0 : row.d_Premie * (row.d_UprZaklad / row.d_Zaklad);
						row.d_PremieProc = row.d_UprPremie * ((decimal)row.Procento_zdr / 100) * ((decimal)row.Procento / 100);
						list.Add(row);
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					if (!reader.IsClosed)
						reader.Close();
					reader.Dispose();
				}
			}

			// Compares Obdobi only when both rows have one. The remaining keys order TypOj
			// ascending, then Oj, Jmeno and Typ. Jmeno is never null here because the reader
			// builds it by concatenation.
			list.Sort(delegate(Premie.Radek x, Premie.Radek y)
			{
				if (x.Obdobi == null || y.Obdobi == null)
				{
					if (x.TypOj.CompareTo(y.TypOj) != 0)
						return x.TypOj.CompareTo(y.TypOj);
					if (x.Oj.CompareTo(y.Oj) != 0)
						return x.Oj.CompareTo(y.Oj);
					if (x.Jmeno.CompareTo(y.Jmeno) != 0)
						return x.Jmeno.CompareTo(y.Jmeno);

					return x.Typ.CompareTo(y.Typ);
				}

				if (x.Obdobi.Value.CompareTo(y.Obdobi.Value) != 0)
					return x.Obdobi.Value.CompareTo(y.Obdobi.Value);
				if (x.TypOj.CompareTo(y.TypOj) != 0)
					return x.TypOj.CompareTo(y.TypOj);
				if (x.Oj.CompareTo(y.Oj) != 0)
					return x.Oj.CompareTo(y.Oj);
				if (x.Jmeno.CompareTo(y.Jmeno) != 0)
					return x.Jmeno.CompareTo(y.Jmeno);

				return x.Typ.CompareTo(y.Typ);
			});

			// Every row got OsCislo from GetDecimal with a default of 0, so the cast to decimal
			// does not meet a null.
			System.Collections.Generic.List<decimal> os_cisla_seznam = list.Select(x => (decimal)x.OsCislo).ToList();
			short id_abs;
			// Absence ids 852 and 510 are always requested. The rod_dov_4rok parameter adds one
			// more when it parses as a non-zero Int16.
			if (!Int16.TryParse(AlriDor.Funkce.Parametr_cti.Get("rod_dov_4rok"), out id_abs)) id_abs = 0;
			System.Collections.Generic.List<short> id_abs_list = new System.Collections.Generic.List<short>() { 852, 510 };
			if (id_abs != 0) id_abs_list.Add(id_abs);
			System.Collections.Generic.List<AlriDor.Pozadavky.str_absence> absence = AlriDor.Pozadavky.absence.GetAbsence(os_cisla_seznam, id_abs_list, null, null, false);

			// Min and Max over nullable dates return null for an empty list, so with no absences
			// dat_od_min is null and the whole adjustment block is skipped. The bounds are widened
			// by one month on each side for the calendar query.
			DateTime? dat_od_min = absence.Min(x => x.Dat_od);
			DateTime? dat_do_max = absence.Max(x => x.Dat_do);

			dat_od_min = dat_od_min.HasValue ? dat_od_min.Value.AddMonths(-1) : dat_od_min;
			dat_do_max = dat_do_max.HasValue ? dat_do_max.Value.AddMonths(1) : dat_do_max;

			System.Collections.Generic.List<decimal> os_cisla_absence = absence.Select(x => x.Os_cislo).Distinct().ToList();

			if (dat_od_min.HasValue)
			{
				// Loads the k_dovol calendar entries in that window for the OsCislo values that
				// have absences. The last argument is passed as 2000.
				System.Collections.Generic.List<AlriDor.Reminder.ZamKalendar.KSAppointment> kalendar_data = AlriDor.Reminder.ZamKalendar.GetUdalosti(dat_od_min.Value, dat_do_max.Value, new System.Collections.Generic.List<string>() { "k_dovol" }, new System.Collections.Generic.List<string>(), null, os_cisla_absence, 2000);

				// For each row, posun becomes true when PrvniDen(obdobi) through
				// PosledniDen(obdobi) lies inside one absence, or inside a chain of absences and
				// calendar entries where each piece starts the day after the previous one ends.
				// The absences are walked in Dat_od order, and aktODo and aktDoDo hold the current
				// chain's start and end.
				foreach (Premie.Radek radek in list)
				{
					bool posun = false;
					System.Collections.Generic.List<AlriDor.Pozadavky.str_absence> os_absence = absence.FindAll(x => x.Os_cislo == radek.OsCislo && x.Cislo_pom == radek.CisloPom);
					os_absence.Sort(delegate(AlriDor.Pozadavky.str_absence x, AlriDor.Pozadavky.str_absence y)
					{
						return x.Dat_od.Value.CompareTo(y.Dat_od.Value);
					});
					Telerik.Web.UI.Resource res = new Telerik.Web.UI.Resource();
					res.Type = "Zamestnanci";
					res.Key = radek.OsCislo;
					// This row's calendar entries are those whose Resources contain a Resource of
					// type "Zamestnanci" keyed by the row's OsCislo.
					System.Collections.Generic.List<AlriDor.Reminder.ZamKalendar.KSAppointment> os_kalendar = kalendar_data.FindAll(x => x.Resources.Contains(res));
					DateTime? aktODo = null; DateTime? aktDoDo = null;
					foreach (AlriDor.Pozadavky.str_absence abs in os_absence)
					{
						if (AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi.Value) >= abs.Dat_od.Value && AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value) <= abs.Dat_do.Value)
						{
							posun = true;
							break;
						}
						else if (aktODo == null)
						{
							aktODo = abs.Dat_od;
							aktDoDo = abs.Dat_do;
							// A calendar entry whose Start is the day after aktDoDo extends the
							// chain. End is treated as exclusive, so the new chain end is End
							// minus one day. Example: the chain ends on the 10th and an entry
							// starts on the 11th with End on the 21st, so the chain now ends on
							// the 20th.
							while (os_kalendar.FindIndex(x => x.Start == aktDoDo.Value.AddDays(1)) > -1)
							{
								Telerik.Web.UI.Appointment ap = os_kalendar.Find(x => x.Start == aktDoDo.Value.AddDays(1));
								aktDoDo = ap.End.AddDays(-1);

							}
							if (AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi.Value) >= aktODo.Value && AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value) <= aktDoDo.Value)
							{
								posun = true;
								break;
							}
							continue;
						}
						else
						{
							while (os_kalendar.FindIndex(x => x.Start == aktDoDo.Value.AddDays(1)) > -1)
							{
								Telerik.Web.UI.Appointment ap = os_kalendar.Find(x => x.Start == aktDoDo.Value.AddDays(1));
								aktDoDo = ap.End.AddDays(-1);
								if (AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi.Value) >= aktODo.Value && AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value) <= aktDoDo.Value)
								{
									posun = true;
									break;
								}
							}
						}
						// Example: the chain runs from the 20th of the previous month to the 20th,
						// and the next absence runs from the 21st into the next month. The joined
						// chain covers the whole month, so posun is set.
						if (abs.Dat_od.Value == aktDoDo.Value.AddDays(1)) // pokud končí absence den před další, tak zkontroluji spojeně obou absencí
						{
							aktDoDo = abs.Dat_do;
							if (AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi.Value) >= aktODo.Value && AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value) <= aktDoDo.Value)
							{
								posun = true;
								break;
							}
							continue;
						}
						else if (AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi.Value) >= aktODo.Value && AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value) <= aktDoDo.Value) // jinak pokud se spadá do období absence, tak dám posun
						{
							posun = true;
							break;
						}
						// The chain is broken here, so a new one starts from this absence.
						aktODo = abs.Dat_od;
						aktDoDo = abs.Dat_do;
					}
					if (posun == true)
					{
						// A month covered by absences replaces the base with d_NahrDov and sets
						// d_Premie to 0, which makes d_UprPremie and d_PremieProc 0 as well.
						radek.d_Zaklad = radek.d_NahrDov;
						radek.d_Premie = 0;
						radek.d_Celkem = radek.d_Zaklad + radek.d_Premie;
						radek.d_UprPremie = radek.d_Zaklad == 0 ? 0 : radek.d_Premie * (radek.d_UprZaklad / radek.d_Zaklad);
						radek.d_PremieProc = radek.d_UprPremie * ((decimal)radek.Procento / 100);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Returns the CerpaniCache rows for one OsCislo and CisloPom with castka made positive.
		/// Obdobi matters only on the first call, when the cache is filled with the typ 100–103
		/// rows of that month. The sign flip changes the cached Radek objects themselves, so later
		/// calls find them already positive.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static System.Collections.Generic.List<Radek> CerpaniDetail(decimal OsCislo, short CisloPom, DateTime Obdobi)
		{
			if (CerpaniCache == null)
				CerpaniCache = Prostredky(null, null, (DateTime?)Obdobi, "100,101,102,103", 0);

			System.Collections.Generic.List<Radek> lst = new System.Collections.Generic.List<Radek>();
			lst.AddRange(CerpaniCache.Where(x => x.OsCislo == OsCislo && x.CisloPom == CisloPom).ToList());

			foreach (Radek itm in lst)
			{
				if (itm.Castka < 0)
					itm.Castka = -itm.Castka;
			}

			return lst;
		}
		#endregion

		#region insert, update, delete

		/// <summary>
		/// Calls the single-zdroj overload for each typ 0 row of the month, read with prava 1,
		/// taking each Procento from procento[Oj]. A missing Oj key throws KeyNotFoundException.
		/// The loop stops at the first non-empty errorMessage, including one the caller already
		/// set.
		/// </summary>
		public static int InsertPremieBulk(DateTime? obdobi, short? typ_org_j, System.Collections.Generic.Dictionary<string, short> procento, ref string errorMessage, ref string message)
		{
			int count = 0;

			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			if (obdobi == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
				return 0;
			}

			foreach (Radek zdroj in Premie.Prostredky(null, null, obdobi, "0", 1))
			{
				count += InsertPremieBulk(zdroj.Id, obdobi, typ_org_j, procento[zdroj.Oj], null, false, ref errorMessage, ref message);
				if (!string.IsNullOrEmpty(errorMessage))
					break;
			}
			return count;
		}

        /// <summary>
        /// For one typ 0 zdroj row this recalculates a month. It deletes the generated rows of that
        /// unit and of each CisloPom, then writes typ 100 with its 401 balance, typ 115/403 in
        /// December, typ 6 for the unpaid part, typ 200–203 from the d_ sums, and 104/400 for
        /// earlier typ 6 rows named in zadrzne. Typ 6 rows left without a CisloPom in the list are
        /// released with typ 404. Rows are written one at a time, so an early return keeps earlier
        /// writes.
        /// </summary>
        public static int InsertPremieBulk(int id_zdroj, DateTime? obdobi, short? typ_org_j, short? procento, System.Collections.Generic.Dictionary<DateTime, short> zadrzne, bool kontrolaPrecerpani, ref string errorMessage, ref string message)
        {
            int count = 0;

            // Loaded before the obdobi check. GetRadek returns an empty Radek with Id 0 when the
            // id does not exist.
            Radek zdroj = GetRadek(id_zdroj, null);

            if (obdobi != null)
                obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

            if (obdobi == null)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
                return 0;
            }
            if (zdroj.Id == 0)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj neexistuje%]");
                return 0;
            }
            if (zdroj.Typ != 0)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj nemůže být zdrojem pro výpočet prémií%]");
                return 0;
            }

            // The same permission combination as in Prostredky. It is passed to CerpaniPremii as
            // pravaNaOsC, so row rights apply only when it is true.
            bool prava_na_org_jed_zamek = (AlriDor.Prava.PravaAkce.PristupPovolen(197) && !AlriDor.Prava.PravaAkce.PristupPovolen(198));

            System.Collections.Generic.List<Radek> lstRozpocet, lstCerpani, lstZustatek;

            // lstRozpocet holds the typ 0 and 4 rows of the month for all units, list holds the
            // CerpaniPremii rows of the zdroj unit, and lstCerpani holds that unit's typ 100 rows
            // that already have Schvaleno set.
            lstRozpocet = Prostredky(null, null, obdobi, "0,4", 0);
            System.Collections.Generic.List<Premie.Radek> list = Premie.CerpaniPremii(null, null, obdobi, zdroj.TypOj, zdroj.Oj, prava_na_org_jed_zamek, false);
            lstCerpani = Premie.Prostredky(null, null, null, obdobi, null, null, "100", "Schvaleno != null", false, zdroj.TypOj, zdroj.Oj, 0);

            // smazat již existující
            DeletePremie(null, 400, obdobi, zdroj.TypOj, zdroj.Oj, null, null);
            DeletePremie(null, 404, obdobi, zdroj.TypOj, zdroj.Oj, null, null);
            DeletePremie(null, 6, obdobi, zdroj.TypOj, zdroj.Oj, null, null);
            // The typ 400, 404 and 6 deletes above must run before this read. Typ 400 rows point
            // at earlier typ 6 rows through id_zdroj, so removing them first gives those rows back
            // the Zustatek they had before the previous run for this month.
            lstZustatek = Premie.Prostredky(null, null, null, null, null, obdobi.Value.AddMonths(-1), true, "6", "Zustatek > 0", false, zdroj.TypOj, zdroj.Oj, 0);

            foreach (Radek item in list)
            {
                // novyradek is the same object as item, so the changes below also change the rows
                // held in list.
                Radek novyradek = item;

                // Takes the Procento of the zdroj row, replaced by the procento argument when one
                // is given.
                novyradek.Procento = zdroj.Procento;

                if (procento != null)
                    novyradek.Procento = procento.Value;
				novyradek.d_Celkem = novyradek.d_Zaklad + novyradek.d_Premie;
                if (novyradek.d_Zaklad != 0)
                    novyradek.d_UprPremie = novyradek.d_Premie * (novyradek.d_UprZaklad / novyradek.d_Zaklad);
                // novaPremieCelkem1 applies the zdroj Procento, and d_PremieProc then applies the
                // row's Procento. With zdroj 80 and a procento argument of 50, 3750 becomes 3000
                // and then 1500, and the 1500 difference becomes a typ 6 row below.
                decimal novaPremieCelkem1 = novyradek.d_UprPremie * ((decimal)zdroj.Procento / 100);
				novyradek.d_PremieProc = novaPremieCelkem1 * ((decimal)novyradek.Procento / 100);

                // An existing approved typ 100 row that IsEditable reports as locked is kept. Its
                // typ 100 delete and the whole insert block below are skipped for this CisloPom,
                // while typ 200–203 rows are still replaced.
                var prodluz = lstCerpani.Find(x => x.OsCislo == item.OsCislo && x.CisloPom == item.CisloPom && x.Typ == 100);
                if (prodluz == null || prodluz.AllowEdit)
                {
                    // smazat již existující
                    DeletePremie(null, 100, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                }
                // These deletes use the OsCislo/CisloPom overload with no TypOj/Oj filter, so they
                // remove rows of these typ codes for the CisloPom in any unit.
                DeletePremie(null, 200, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 201, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 202, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 203, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 104, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 115, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 401, obdobi, novyradek.OsCislo, novyradek.CisloPom);
                DeletePremie(null, 403, obdobi, novyradek.OsCislo, novyradek.CisloPom);

                int result;

                if (prodluz == null || prodluz.AllowEdit)
                {
                    // nový požadavek
                    int poz_id = zdroj.IdPozadavku ?? 0;
                    // All CisloPom rows share one IdPozadavku. When the zdroj row has none,
                    // Pozadavekpremie.Insert is called with PosledniDen(obdobi) plus 15 days.
                    // Every typ 0 and 4 row of the unit is then linked to the new id, and
                    // zdroj.IdPozadavku is set so the next iteration reuses it.
                    if (poz_id == 0)
                    {
                        AlriDor.Pozadavky.Pozadavekpremie.Insert(ref poz_id, AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value).AddDays(15), obdobi.Value, 0);
                        zdroj.IdPozadavku = poz_id;

                        foreach (Radek add in lstRozpocet.FindAll(x => x.TypOj == zdroj.TypOj && x.Oj == zdroj.Oj))
                        {
                            UpdateProstredky(add.Id, poz_id, ref errorMessage);
                        }
                    }

                    // výpočet kumualtivní částky RZP
                    decimal aktualniRzp = 0;

                    // Runs only for December when the zdroj Procento2 is 120. For each month from
                    // January to obdobi it takes the Prac_postup row valid on that month's 1st,
                    // finds the typ 0 row of TypOj 5 for its SkupStr, and adds prem_cast / 100 ×
                    // (that row's Procento2 − 100). With 4000 at 120 this is 800 a month, or 9600
                    // over twelve months. A missing group row or a Procento2 of 0 returns 0 at
                    // once.
                    if (obdobi.Value.Month == 12 && zdroj.Procento2 == 120) // jen pro prosinec a 120%
                    {
                        if (novyradek.OsCislo != null && novyradek.CisloPom != null)
                        {
                            System.Data.DataTable dt = AlriDor.Funkce.Prac_postup.Get(novyradek.OsCislo.Value, novyradek.CisloPom.Value, null);
                            DateTime dtDate = new DateTime(obdobi.Value.Year, 1, 1); // leden
                            while (dtDate <= obdobi)// do aktuálního prosince
                            {
                                System.Data.DataRow[] rowFind = dt.Select("platnost_od <= " + AlriDor.Data.SqlPrikaz.ValueToString(dtDate) + " AND " + AlriDor.Data.SqlPrikaz.ValueToString(dtDate) + " <= platnost_do");
                                if (rowFind.Count() > 0)
                                {
                                    decimal prem_cast = AlriDor.Data.GetNullOrData.GetDecimal(rowFind[0]["prem_cast"], 0);
                                    string prac_str = AlriDor.Data.GetNullOrData.GetString(rowFind[0]["prac_str"], true);
                                    int skupstr = AlriDor.Ciselniky.CisStredisko.Get_skup_stred(prac_str);

                                    System.Collections.Generic.List<Premie.Radek> lst = lstRozpocet.FindAll(x => x.TypOj == 5 && x.Oj == skupstr.ToString() && x.Typ == 0);
                                    if (lst.Count > 0)
                                    {
                                        if (lst[0].Procento2 == 0)
                                        {
                                            errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Při výpočtu RZP bylo zjištěno, že zdroj pro skupinu st5edisek {0} není rozpočtu vyplněno procento RZP%] ", AlriDor.Ciselniky.CisSkupStred.CelyNazev(skupstr));
                                            return 0;
                                        }
                                        else
                                            aktualniRzp = aktualniRzp + ((prem_cast / 100) * (lst[0].Procento2 - 100));
                                    }
                                    else
                                    {
                                        errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Při výpočtu RZP nebyl nalezen zdroj pro skupinu středisek {0}%] ", AlriDor.Ciselniky.CisSkupStred.CelyNazev(skupstr));
                                        return 0;
                                    }
                                }
                                dtDate = dtDate.AddMonths(1);
                            }
                        }
                    }

                    decimal rozdil, rozdilNeg;

					// Let B be d_Zaklad + d_Premie × zdroj Procento × row Procento / 10000, and S
					// be d_UprZaklad + d_PremieProc + d_NahrDov + d_NahrNemoc. Both rozdil and
					// rozdilNeg reduce to d_PremieProc + B − S, floored at 0. Example: B 22000 and
					// S 19500 with d_PremieProc 1500 give 4000, while S 24500 gives −1000, which
					// is stored as 0.
					rozdil = novyradek.d_PremieProc - (novyradek.d_UprZaklad + novyradek.d_PremieProc + novyradek.d_NahrDov + novyradek.d_NahrNemoc - (novyradek.d_Zaklad + novyradek.d_Premie * ((decimal)zdroj.Procento / 100) * ((decimal)novyradek.Procento / 100)));
                    rozdil = rozdil < 0 ? 0 : rozdil;
					rozdilNeg = novyradek.d_PremieProc + (-(novyradek.d_UprZaklad + novyradek.d_PremieProc + novyradek.d_NahrDov + novyradek.d_NahrNemoc) + (novyradek.d_Zaklad + novyradek.d_Premie * ((decimal)zdroj.Procento / 100) * ((decimal)novyradek.Procento / 100)));
                    rozdilNeg = rozdilNeg < 0 ? 0 : rozdilNeg;

					// With kontrolaPrecerpani set, the typ 100 amount is always max(0,
					// d_PremieProc + B − S), because the equal-case value equals d_PremieProc
					// anyway. Without it, d_PremieProc is written. Each insert counts as 1 when
					// InsertCerpani returns a non-zero result.
					if (kontrolaPrecerpani && novyradek.d_UprZaklad + novyradek.d_PremieProc + novyradek.d_NahrDov + novyradek.d_NahrNemoc > novyradek.d_Zaklad + novyradek.d_Premie * ((decimal)zdroj.Procento / 100) * ((decimal)novyradek.Procento / 100))
						count += (result = InsertCerpani(100, zdroj.Id, zdroj.IdPozadavku, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, novyradek.Procento, rozdil, novyradek.OsCislo + " - premie", ref errorMessage)) != 0 ? 1 : 0;
					else if (kontrolaPrecerpani && novyradek.d_UprZaklad + novyradek.d_PremieProc + novyradek.d_NahrDov + novyradek.d_NahrNemoc < novyradek.d_Zaklad + novyradek.d_Premie * ((decimal)zdroj.Procento / 100) * ((decimal)novyradek.Procento / 100))
						count += (result = InsertCerpani(100, zdroj.Id, zdroj.IdPozadavku, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, novyradek.Procento, rozdilNeg, novyradek.OsCislo + " - premie", ref errorMessage)) != 0 ? 1 : 0;
					else
						count += (result = InsertCerpani(100, zdroj.Id, zdroj.IdPozadavku, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, novyradek.Procento, novyradek.d_PremieProc, novyradek.OsCislo + " - premie", ref errorMessage)) != 0 ? 1 : 0;

					// Runs whether or not kontrolaPrecerpani is set. With rozdil 0 and
					// d_PremieProc 1500, a typ 401 row is written with −1500, which InsertCerpani
					// stores as +1500.
					if (rozdil - novyradek.d_PremieProc < 0)
						count += (result = InsertCerpani(401, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, rozdil - novyradek.d_PremieProc, novyradek.OsCislo + " - dorovnání rozpočtu", ref errorMessage)) != 0 ? 1 : 0;

                    if (aktualniRzp != 0)
                    {
                        // The typ 115 insert is not counted. The matching typ 403 row carries the
                        // negated amount and is counted.
                        result = InsertCerpani(115, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, aktualniRzp, novyradek.OsCislo + " - RZP", ref errorMessage);
                        count += (result = InsertCerpani(403, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, -aktualniRzp, novyradek.OsCislo + " - dorovnání rozpočtu rzp", ref errorMessage)) != 0 ? 1 : 0;
                    }

                    // The part of novaPremieCelkem1 not paid out this month becomes a typ 6 row
                    // with percentage 100 − Procento, for example 3000 − 1500 = 1500 at 50. It is
                    // written through InsertProstredky without the use_prava check.
                    if (novaPremieCelkem1 - novyradek.d_PremieProc > 0)
                        result = InsertProstredky(6, null, obdobi, zdroj.TypOj, zdroj.Oj, novyradek.OsCislo, novyradek.CisloPom, (short)(100 - novyradek.Procento), novaPremieCelkem1 - novyradek.d_PremieProc, " - zadržené prémie", false, ref errorMessage);
				}

                if (novyradek.d_UprZaklad != 0)
                    count += (result = InsertCerpani(200, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, novyradek.d_UprZaklad, novyradek.OsCislo + " - upr. základ", ref errorMessage)) != 0 ? 1 : 0;
                // Typ 201 is written without an id_zdroj, which InsertCerpani allows for that typ.
                if (novyradek.d_Priplatek != 0)
                    count += (result = InsertCerpani(201, null, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, novyradek.d_Priplatek, novyradek.OsCislo + " - příplatek", ref errorMessage)) != 0 ? 1 : 0;
                if (novyradek.d_NahrDov != 0)
                {
                    count += (result = InsertCerpani(202, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, novyradek.d_NahrDov, novyradek.OsCislo + " - náhrada dovolená", ref errorMessage)) != 0 ? 1 : 0;
                    // When d_NahrDov plus d_UprZaklad exceed d_Celkem, the excess is balanced with
                    // a typ 401 row. For example, 8000 + 20000 against 25000 passes −3000, which
                    // is stored as 3000.
                    if (novyradek.d_NahrDov + novyradek.d_UprZaklad > novyradek.d_Celkem)
                        count += (result = InsertCerpani(401, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, -(novyradek.d_NahrDov + novyradek.d_UprZaklad - novyradek.d_Celkem), novyradek.OsCislo + " - dorovnání rozpočtu dovolená", ref errorMessage)) != 0 ? 1 : 0;
                }

                if (novyradek.d_NahrNemoc != 0)
                    count += (result = InsertCerpani(203, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, 0, novyradek.d_NahrNemoc, novyradek.OsCislo + " - náhrada nemoc", ref errorMessage)) != 0 ? 1 : 0;

                // prémie z minulého období
                if (zadrzne != null && zadrzne.Count > 0)
                {
                    foreach (DateTime obd in zadrzne.Keys)
                    {
                        // For each obdobi key in zadrzne, the typ 6 row of that month for this
                        // CisloPom is looked up in lstZustatek. Months without such a row are
                        // skipped.
                        Radek radek_zust = lstZustatek.Find(x =>
                        {
                            if (x.Obdobi == obd && x.OsCislo == novyradek.OsCislo && x.CisloPom == novyradek.CisloPom)
                                return true;
                            else
                                return false;
                        });

                        short procento_zadrz = zadrzne[obd];
                        if (radek_zust != null)
                        {
                            // Pays the given percentage of that Zustatek, so 1500 at 40 gives 600.
                            // It is written as typ 104 against the zdroj row and as typ 400
                            // against the typ 6 row, which lowers that row's Zustatek. Only the
                            // typ 104 insert is counted.
                            decimal castka_zadrz = radek_zust.Zustatek * ((decimal)procento_zadrz / 100);
                            count += (result = InsertCerpani(104, zdroj.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, procento_zadrz, castka_zadrz, novyradek.OsCislo + " - zadržené prémie", ref errorMessage)) != 0 ? 1 : 0;
                            InsertCerpani(400, radek_zust.Id, null, obdobi, novyradek.OsCislo, novyradek.CisloPom, zdroj.TypOj, zdroj.Oj, procento_zadrz, castka_zadrz, novyradek.OsCislo + " - zadržené prémie syst.", ref errorMessage);
                        }
                    }
                }
            }

            // zadržené prémie - vyplacení z minulého období
            lstZustatek = Premie.Prostredky(null, null, null, null, null, obdobi.Value.AddMonths(-1), true, "6", "Zustatek > 0", false, zdroj.TypOj, zdroj.Oj, 0);

            // lstZustatek was read again above, so the typ 400 rows written in the loop are
            // reflected. Typ 6 rows still above zero whose OsCislo/CisloPom is absent from list
            // are then released in full with typ 404, and message gets one line per OsCislo with
            // the released total.
            System.Collections.Generic.List<Radek> lstZustatekNenalezen = lstZustatek.FindAll(x => { return (list.FindAll(y => x.OsCislo == y.OsCislo && x.CisloPom == y.CisloPom).Count == 0); });

            foreach (decimal? os_cislo in lstZustatekNenalezen.Select(x => x.OsCislo).Distinct().ToList())
            {
                decimal castka = 0;
                foreach (Radek radek in lstZustatekNenalezen.FindAll(x => { return (x.OsCislo == os_cislo); }))
                {

                    InsertCerpani(404, radek.Id, null, obdobi, radek.OsCislo, radek.CisloPom, zdroj.TypOj, zdroj.Oj, 100, radek.Zustatek, radek.OsCislo + " - uvolnění zadržených při odchodu.", ref errorMessage);
                    castka = castka + radek.Zustatek;
                }
                message += AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zdržené prémie {0} Kč zaměstnance {1} byly uvolněny do rozpočtu. <br />%] ", castka, os_cislo);
            }

            return count;
        }

        /// <summary>
        /// Finds every row of the TypPolozkyPremie("8") typ set with Zustatek above 0 between
        /// datum_od and datum_do for one CisloPom. For each one it writes a typ 404 row in obdobi
        /// for the whole Zustatek, and it returns the total. Errors from InsertCerpani go into a
        /// local string and are not reported.
        /// </summary>
        public static decimal VynulovatZadrzne(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do, DateTime obdobi)
        {
            TypPolozkyPremie tpzad = new TypPolozkyPremie("8");
            System.Collections.Generic.List<Radek> lstZustatek = Premie.Prostredky(null, null, null, null, datum_od, datum_do, tpzad.WhereInString, "Zustatek > 0", os_cislo, cislo_pom, 0);
            decimal castka;
			castka = default;
            foreach (Radek radek in lstZustatek)
            {
                string chyba = "";
                InsertCerpani(404, radek.Id, default, obdobi, radek.OsCislo, radek.CisloPom, radek.TypOj, radek.Oj, 100, radek.Zustatek, radek.OsCislo.ToString() + " - vynulování zadržených prémií.", ref chyba);
                castka = castka + radek.Zustatek;
            }
            return castka;
        }

        /// <summary>
        /// use_prava defaults to true here, so the typ must be in TypPolozkyPremie.Ciselnik("0").
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertProstredky(short typ, int? id_zdroj, DateTime? obdobi, short? typ_org_j, string org_j, short? procento, decimal castka, string popis, ref string errorMessage)
		{
			return InsertProstredky(typ, id_zdroj, obdobi, typ_org_j, org_j, procento, castka, popis, true, ref errorMessage);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertProstredky(short typ, int? id_zdroj, DateTime? obdobi, short? typ_org_j, string org_j, short? procento, decimal castka, string popis, bool use_prava, ref string errorMessage)
        {
            return InsertProstredky(typ, id_zdroj, obdobi, typ_org_j, org_j, null, null, procento, castka, popis, use_prava, ref errorMessage);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static int InsertProstredky(short typ, int? id_zdroj, DateTime? obdobi, short? typ_org_j, string org_j, decimal? os_cislo, short? cislo_pom, short? procento, decimal castka, string popis, bool use_prava, ref string errorMessage)
        {
            return InsertProstredky(typ, id_zdroj, obdobi, typ_org_j, org_j, os_cislo, cislo_pom, procento, castka, popis, null, use_prava, ref errorMessage);
        }

        /// <summary>
        /// Validates the arguments and returns 0 with errorMessage set on the first failure. For
        /// typ 3 and 4 it first writes a typ 3 row on the zdroj row's unit and obdobi with −castka,
        /// then writes the requested row with id_zdroj pointing at it, forming the pair that
        /// GetRadek(int) later joins. Other typ codes write a single row. Returns the
        /// InsertWithSerial result for the requested row.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertProstredky(short typ, int? id_zdroj, DateTime? obdobi, short? typ_org_j, string org_j, decimal? os_cislo, short? cislo_pom, short? procento, decimal castka, string popis, short? kod, bool use_prava, ref string errorMessage)
		{
			Radek zdroj;
			Radek row;
			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			if (obdobi == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
				return 0;
			}
			// Membership in Ciselnik("0") is checked only when use_prava is set. The Ciselnik("5")
			// check below always applies, except that typ 6, 10, 12 and 14 pass regardless.
			if (!TypPolozkyPremie.Ciselnik("0").ContainsKey(typ) && use_prava)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze vložit záznam zadaného typu%]");
				return 0;
			}

			if (!TypPolozkyPremie.Ciselnik("5").ContainsKey(typ) && typ != 6 && typ != 10 && typ != 12 && typ != 14) // rozpočet nebo přesun má povoleno jen založení
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze vložit záznam zadaného typu%]");
				return 0;
			}
			if (typ == 0 && procento == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení rozpočtu je nutné uvést procento prémií%]");
				return 0;
			}
			if (typ == 3 || typ == 4)
			{
				if (id_zdroj == null)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení přesunu prostředků na jednotku je nutné uvést zdroj%]");
					return 0;
				}
			}
			zdroj = new Radek();

			if (typ == 3 || typ == 4)
			{
				zdroj = GetRadek(id_zdroj, null);

				if (zdroj.Id == 0)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj neexistuje%]");
					return 0;
				}
				// Only typ 0, 2 and 4 rows can be the zdroj of a typ 3 or 4 row.
				if (zdroj.Typ != 0 && zdroj.Typ != 2 && zdroj.Typ != 4)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj nemůže být zdrojem%]");
					return 0;
				}
			}
			if (typ_org_j == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Typ organizační jednotky musí být vyplněn%]");
				return 0;
			}
			if (string.IsNullOrEmpty(org_j))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Organizační jednotka musí být vyplněna%]");
				return 0;
			}
			if (!OrgJednTyp.Ciselnik().ContainsKey(typ_org_j.Value))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaný typ organizační jednotky neexistuje%]");
				return 0;
			}
			// An Oj missing from NazvyOrgJedn is rejected only for TypOj 4 and 5. Other TypOj
			// codes accept any non-empty Oj.
			if (!OrgJednTyp.NazvyOrgJedn(typ_org_j.Value).ContainsKey(org_j))
			{
				if (typ_org_j == 4 || typ_org_j == 5)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaná organizační jednotka neexistuje%]");
					return 0;
				}
			}

			row = new Radek();
			if (zdroj.Id != 0)
			{
				row.IdZdroj = zdroj.Id;
				row.Typ = 3;
				row.Obdobi = zdroj.Obdobi;
                row.TypOj = zdroj.TypOj;
                row.Oj = zdroj.Oj;
                row.OsCislo = zdroj.OsCislo;
                row.CisloPom = zdroj.CisloPom;
                row.Castka = -castka;
                row.Popis = popis;
                row.Kod = zdroj.Kod;

                // The counterpart row takes obdobi, unit, OsCislo, CisloPom and kod from the zdroj
                // row rather than from the arguments, and its castka is negated.
                string sql = "INSERT INTO premie( id, id_zdroj, typ, obdobi, typ_org_j, org_j, os_cislo, cislo_pom, castka, popis, datum, kod ) VALUES( {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(row.IdZdroj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Typ) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Obdobi) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.TypOj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Oj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.OsCislo) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.CisloPom) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Castka) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Popis) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Kod) + " )";
				row.Id = AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "premie", "id", true, null);
			}

			// When a counterpart was written, its id becomes the id_zdroj of this row. Otherwise
			// id_zdroj is written as null, since the id_zdroj argument only serves to find the
			// zdroj row.
			int res = AlriDor.Data.SqlPrikaz.InsertWithSerial("INSERT INTO premie( id, id_zdroj, typ, obdobi, typ_org_j, org_j, os_cislo, cislo_pom, procento, castka, popis, datum, kod ) VALUES( {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(row.Id != 0 ? row.Id : (int?)null) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(typ) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(typ_org_j) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(org_j) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(procento) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(castka) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(kod) + " )", "premie", "id", true, null);
			return res;
		}

		/// <summary>
		/// For each unit from OrgJednotkyPravoNaZamce, the castka of all Ciselnik("7") rows up to
		/// the previous month is summed and carried into obdobi. A typ 1 row with −sum goes into
		/// the last month that has rows, pointing at a typ 0, 2 or 4 row of that month when one
		/// exists, and a typ 2 row with +sum goes into obdobi, pointing at the typ 1 row. For
		/// example, 8000 gives −8000 and +8000. A typ 2 row already in obdobi is deleted first.
		/// </summary>
		public static int InsertZustatky(DateTime? obdobi, ref string errorMessage)
        {
            int count;

            if (obdobi != null)
                obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

            if (obdobi == null)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
                return 0;
            }

            count = 0;

            // A datum_do one day before obdobi makes this read every row up to the end of the
            // previous month. Rows with a NULL obdobi pass as well.
            System.Collections.Generic.List<Radek> lstAll = Premie.Prostredky(null, null, null, null, null, obdobi.Value.AddDays(-1), null, null, null, null, 0);
            System.Collections.Generic.List<Radek> listCB = lstAll.FindAll(x => { return TypPolozkyPremie.Ciselnik("7").ContainsKey(x.Typ); });
            System.Collections.Generic.List<Radek> listCBO = Premie.Prostredky(null, null, null, obdobi, null, null, "2", null, null, 0);
            var dicOrgJ = OrgJednTyp.OrgJednotkyPravoNaZamce(1, obdobi);
            foreach (short typ_org_j in dicOrgJ.Keys)
                foreach (KeyValuePair<string, string> itm in dicOrgJ[typ_org_j])
                {
                    Radek aktZustatek = listCBO.FindLast(delegate (Radek x)
                    {
                        return (x.TypOj == typ_org_j && x.Oj == itm.Key);
                    });
                    if (aktZustatek != null)
                    {
                        // Deleting by id also deletes the IdParMinus half found by GetRadek, so
                        // both halves of the earlier carry are removed. Both ids are also dropped
                        // from the lists so they do not count in the sum. Only the last typ 2 row
                        // per unit is handled in one run.
                        Premie.DeletePremie(aktZustatek.Id, null, null, null, null);
                        listCB.RemoveAll(delegate (Radek x)
                        {
                            return (x.Id == aktZustatek.Id || x.Id == aktZustatek.IdZdroj);
                        });
                        listCBO.RemoveAll(delegate (Radek x)
                        {
                            return (x.Id == aktZustatek.Id || x.Id == aktZustatek.IdZdroj);
                        });
                    }

                    // Max over nullable dates is null when the unit has no rows, and such units
                    // are skipped.
                    DateTime? lastObdobi = listCB.FindAll(delegate (Radek x)
                    {
                        return (x.TypOj == typ_org_j && x.Oj == itm.Key);
                    }).Max(y => y.Obdobi);
                    if (lastObdobi != null)
                    {
                        decimal rozd = listCB.FindAll(delegate (Radek x)
                        {
                            return (x.TypOj == typ_org_j && x.Oj == itm.Key);
                        }).Sum(x => x.Castka);
                        Premie.Radek predchZust;

                        predchZust = listCB.FindLast(x => (x.TypOj == typ_org_j && x.Oj == itm.Key) && x.Obdobi == lastObdobi && x.Typ == 0);
                        if (predchZust == null)
                            predchZust = listCB.FindLast(x => (x.TypOj == typ_org_j && x.Oj == itm.Key) && x.Obdobi == lastObdobi && x.Typ == 2);
                        if (predchZust == null)
                            predchZust = listCB.FindLast(x => (x.TypOj == typ_org_j && x.Oj == itm.Key) && x.Obdobi == lastObdobi && x.Typ == 4);

                        Premie.Radek row = new Premie.Radek();

                        if (predchZust != null)
                            row.IdZdroj = predchZust.Id;
                        row.Typ = 1;
                        row.Obdobi = lastObdobi;
                        row.TypOj = typ_org_j;
                        row.Oj = itm.Key;
                        row.Castka = -rozd;
                        row.Popis = "Převod zůstatku za " + lastObdobi.Value.Month.ToString() + "-" + lastObdobi.Value.Year.ToString();
                        string sql = "INSERT INTO premie( id, id_zdroj, typ, obdobi, typ_org_j, org_j, castka, popis, datum ) VALUES( {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(row.IdZdroj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Typ) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Obdobi) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.TypOj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Oj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Castka) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Popis) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " )";
                        row.Id = AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "premie", "id", true, null);

                        AlriDor.Data.SqlPrikaz.InsertWithSerial("INSERT INTO premie( id, id_zdroj, typ, obdobi, typ_org_j, org_j, castka, popis, datum ) VALUES( {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(row.Id != 0 ? row.Id : (int?)null) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(2) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(typ_org_j) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(itm.Key) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(rozd) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(row.Popis) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + " )", "premie", "id", true, null);
                        // Both rows are inserted even when the sum is 0, but only a non-zero sum
                        // is counted.
                        count += rozd != 0 ? 1 : 0;
                    }
                }
            return count;
        }

        /// <summary>
        /// Typ codes listed in the PremiePoz parameter are attached to one IdPozadavku per unit,
        /// which is created with the unit's typ 0 and 4 rows linked to it when none exists. Other
        /// typ 100–199 rows without IdPozadavku go through ZapisDoMezd. Each unit runs between
        /// CreateConnectionWithTrans and Commit. An exception calls Rollback and is rethrown, so
        /// units committed earlier stay written.
        /// </summary>
        public static int ZapisDoMezdBulk(DateTime? obdobi, ref string errorMessage)
		{
			int count = 0;

			string s = Parametry.ParametrCti("PremiePoz");
			// Each run of word characters is one token, and Convert.ToInt16 throws FormatException
			// for a token that is not a number.
			System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			var mc = re.Matches(s);

			System.Collections.Generic.List<short> typePolozek = new System.Collections.Generic.List<short>();
			foreach (System.Text.RegularExpressions.Match ma in mc)
			{
				typePolozek.Add(Convert.ToInt16(ma.Value));
			}
			System.Collections.Generic.List<Radek> cerpani, cerpani_md;
			var dictOJ = OrgJednTyp.OrgJednotkyPravoNaZamce(1, obdobi);

			cerpani = Premie.Prostredky(null, null, obdobi, "100,101,102,103,104,115", 0);
			cerpani_md = Premie.Prostredky(null, null, obdobi, "0,4", 0);

			var lstTypOJ = cerpani.Select(x => x.TypOj).ToList().Distinct().ToList();
			// Units are handled by TypOj from highest to lowest. dictOJ[typ_org_j] throws
			// KeyNotFoundException when a TypOj found in the rows has no entry.
			lstTypOJ.Sort((x, y) => y.CompareTo(x));
			foreach (short typ_org_j in lstTypOJ)
				foreach (KeyValuePair<string, string> oj in dictOJ[typ_org_j])
				{
					using (AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
					{
						try
						{
							// Reuses the IdPozadavku of any typ 0 or 4 row of the unit, or 0 when
							// none has one.
							int id_poz = cerpani_md.Find(x => x.TypOj == typ_org_j && x.Oj == oj.Key && x.IdPozadavku != null)?.IdPozadavku ?? 0;
							foreach (Premie.Radek item in cerpani.FindAll(x => { return x.TypOj == typ_org_j && x.Oj == oj.Key; }))
							{
								int res = 0;
								if (item.Typ >= 100 && item.Typ < 200 && item.IdPozadavku == null)
								{
									if (typePolozek.Contains(item.Typ))
									{
										if (id_poz == 0)
										{
											AlriDor.Pozadavky.Pozadavekpremie.Insert(ref id_poz, AlriDor.Extensions.DateTimeExtensions.PosledniDen(obdobi.Value).AddDays(15), obdobi.Value, 0);
											foreach (Premie.Radek radek_md in cerpani_md.FindAll(x => { return x.TypOj == typ_org_j && x.Oj == oj.Key; }))
											{
												Premie.UpdateProstredky(radek_md.Id, id_poz, ref errorMessage);
											}
										}
										Premie.PriradKPozadavku(item.Id, id_poz, ref errorMessage);
									}
									else
									{
										res = ZapisDoMezd(item);
									}
								}

								// Only ZapisDoMezd results are counted. Rows attached to a request
								// leave res at 0.
								count += res != 0 ? 1 : 0;
							}
							AlriDor.Data.SqlPrikaz.Commit();
						}
						catch
						{
							AlriDor.Data.SqlPrikaz.Rollback();
							throw;
						}
					}
				}
			return count;
		}

		/// <summary>
		/// Writes one odmeny row for typ 100–104 or 115, taking the code from the MzdPol
		/// parameters, where TryParse leaves 0 when a parameter does not parse. It passes −Castka,
		/// so the stored negative amount becomes positive. When OsCislo, CisloPom or Obdobi is
		/// null, Castka is 0 or the typ is another code, nothing is written and 0 is returned. Typ
		/// 115 uses the same code as typ 100.
		/// </summary>
		public static int ZapisDoMezd(Premie.Radek radek)
		{
			short mzd_pol_prem = 0;
			short mzd_pol_mim = 0;
			short mzd_pol_bonus = 0;
			short mzd_pol_odm = 0;
			short mzd_pol_zadr = 0;

			short.TryParse(Parametry.ParametrCti("MzdPolPrem"), out mzd_pol_prem);
			short.TryParse(Parametry.ParametrCti("MzdPolMim"), out mzd_pol_mim);
			short.TryParse(Parametry.ParametrCti("MzdPolBonus"), out mzd_pol_bonus);
			short.TryParse(Parametry.ParametrCti("MzdPolProj"), out mzd_pol_odm);
			short.TryParse(Parametry.ParametrCti("MzdPolZadr"), out mzd_pol_zadr);
			int count = 0;

			if (radek.OsCislo != null)
			{
				if (radek.CisloPom != null)
				{
					if (radek.Obdobi != null && radek.Castka != 0)
					{
						switch (radek.Typ)
						{
							case 100: // prémie
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_prem, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							case 101: // mimoř
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_mim, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							case 102: // bonus
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_bonus, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							case 103: // projekt
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_odm, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							case 104: // prémie zadržené z minulého období
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_zadr, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							case 115: // RZP
								count = InsertToOdmeny(radek.OsCislo.Value, radek.CisloPom.Value, radek.PracStr, mzd_pol_prem, -radek.Castka, radek.Obdobi.Value, radek.Id, Globals.OsCisloAktUserNeboZastupovany);
								break;
							default:
								break;
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Rewrites odmeny for a list of rows and one obdobi, throwing ChybaException for a month
		/// before Globals.AktObdobi. For each OsCislo and CisloPom it first deletes the odmeny rows
		/// for the Kod values found, then inserts each row whose Obdobi equals obdobi exactly. It
		/// uses Kod when that is set and otherwise the MzdPol code of the row's typ.
		/// </summary>
		public static int ZapisDoMezd(System.Collections.Generic.List<Premie.Radek> cerpani, DateTime obdobi)
		{
			int count = 0;
			if (obdobi < Globals.AktObdobi)
				throw new AlriDor.Exceptions.ChybaException("Odměny nebudou zapsány. Nelze zapsat odměny do uzavřeného období.");

			short mzd_pol_prem = 0;
			short mzd_pol_mim = 0;
			short mzd_pol_bonus = 0;
			short mzd_pol_odm = 0;
			short mzd_pol_zadr = 0;

			short.TryParse(Parametry.ParametrCti("MzdPolPrem"), out mzd_pol_prem);
			short.TryParse(Parametry.ParametrCti("MzdPolMim"), out mzd_pol_mim);
			short.TryParse(Parametry.ParametrCti("MzdPolBonus"), out mzd_pol_bonus);
			short.TryParse(Parametry.ParametrCti("MzdPolProj"), out mzd_pol_odm);
			short.TryParse(Parametry.ParametrCti("MzdPolZadr"), out mzd_pol_zadr);

			foreach (decimal? os_cislo in cerpani.Select(x => x.OsCislo).ToList().Distinct().ToList())
				if (os_cislo != null)
				foreach (short? cis_pom in cerpani.FindAll(x => x.OsCislo == os_cislo).Select(y => y.CisloPom).ToList().Distinct().ToList())
					{
						if (cis_pom != null)
						{
							System.Collections.Generic.List<Radek> lstCerpani = cerpani.FindAll(x => x.OsCislo == os_cislo && x.CisloPom == cis_pom && x.Obdobi == obdobi);
							System.Collections.Generic.List<Nullable<short>> lstMultiKod = lstCerpani.Select(x => x.Kod).ToList().Distinct().ToList();
							// When no row of the CisloPom has a Kod, the joined string is empty
							// and DeleteOdmeny adds no kod filter, so every 'pr' row of that
							// CisloPom and month is deleted.
							lstMultiKod.Remove(null);
							// smazat již existující
							Premie.DeleteOdmeny(os_cislo.Value, cis_pom.Value, String.Join(",", lstMultiKod), null, obdobi);
							foreach (Premie.Radek item in lstCerpani)
							{
								if (item.Kod != null)
									count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, item.Kod.Value, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
								else
								{
									switch (item.Typ)
									{
										case 100: // prémie
											// A code of 0 skips the row. continue moves on to the
											// next item of lstCerpani rather than just leaving the
											// switch.
											if (mzd_pol_prem == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_prem, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										case 101: // mimoř
											if (mzd_pol_mim == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_mim, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										case 102: // bonus
											if (mzd_pol_bonus == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_bonus, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										case 103: // projekt
											if (mzd_pol_odm == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_odm, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										case 104: // prémie zadržené z minulého období
											if (mzd_pol_zadr == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_zadr, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										case 115:
											if (mzd_pol_zadr == 0)
												continue;
											count += InsertToOdmeny(item.OsCislo.Value, item.CisloPom.Value, item.PracStr, mzd_pol_prem, -item.Castka, item.Obdobi.Value, item.Id, Globals.OsCisloAktUserNeboZastupovany);
											break;
										default:
											break;
									}
								}
							}
						}
					}
			return count;
		}

		/// <summary>
		/// Inserts an odmeny row dated PrvniDen(obdobi) with typ_vazby 'pr' and id_vazby linking
		/// back to the premie row. It then stamps that row with schvaleno, schvalil and uzavreno 2,
		/// after which IsEditable reports it as not editable. A null prac_str is written as an
		/// empty string. Returns the InsertWithSerial result for c_dokladu.
		/// </summary>
		public static int InsertToOdmeny(decimal os_cislo, short cislo_pom, string prac_str, short kod, decimal castka, DateTime obdobi, int id_vazby, decimal schvalil)
		{
			prac_str = prac_str == null ? "" : prac_str;
			int res = 0;
			res = AlriDor.Data.SqlPrikaz.InsertWithSerial("INSERT INTO odmeny( os_cislo, cislo_pom, prac_str, kod, c_dokladu, tarif, castka, datum, typ_vazby, id_vazby ) VALUES( " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(prac_str) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(kod) + ", {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(0) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(castka) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi)) + ", " + AlriDor.Data.SqlPrikaz.ValueToString("pr") + ", " + AlriDor.Data.SqlPrikaz.ValueToString(id_vazby) + " )", "odmeny", "c_dokladu", true, null);
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE premie SET schvaleno = " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now) + ", schvalil = " + AlriDor.Data.SqlPrikaz.ValueToString(schvalil) + ", uzavreno = " + AlriDor.Data.SqlPrikaz.ValueToString(2) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(id_vazby), true, null);
			return res;
		}

		/// <summary>
		/// Limits the delete to odmeny rows with typ_vazby 'pr' for one CisloPom and
		/// PrvniDen(obdobi). kody and prac_str narrow it further only when they are non-empty.
		/// </summary>
		public static int DeleteOdmeny(decimal os_cislo, short cislo_pom, string kody, string prac_str, DateTime obdobi)
		{
			return AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM odmeny WHERE os_cislo = " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo) + " AND cislo_pom = " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom) + " AND datum = " + AlriDor.Data.SqlPrikaz.ValueToString(AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi)) + (String.IsNullOrEmpty(kody) ? "" : " AND kod IN ( " + SeznamCisel(kody) + " )") + (String.IsNullOrEmpty(prac_str) ? "" : " AND prac_str IN ( " + SeznamRetezcu(prac_str) + " )") + " AND typ_vazby = 'pr'", true, null);
		}

		private static string SeznamCisel(string seznam)
		{
			// Splits on commas, drops empty items and reformats each one as an invariant int, so "
			// 3, 5,,7" gives "3,5,7". A non-numeric item throws FormatException.
			return string.Join(",", seznam.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim(), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)));
		}

		private static string SeznamRetezcu(string seznam)
		{
			// Trims spaces and then single quotes from each item before ValueToString quotes it,
			// so "'A', B" gives the two quoted values A and B.
			return string.Join(",", seznam.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => AlriDor.Data.SqlPrikaz.ValueToString(x.Trim().Trim('\''))));
		}

		/// <summary>
		/// The same delete built with parameters. A null kody or prac_str list leaves that filter
		/// out.
		/// </summary>
		public static int DeleteOdmeny(decimal os_cislo, short cislo_pom, System.Collections.Generic.List<short> kody, System.Collections.Generic.List<string> prac_str, DateTime obdobi)
		{
			var parametry = new AlriDor.Data.ParametryPrikazu() {
				new AlriDor.Data.VelmeZo("os_cislo",DbType.Decimal,os_cislo),
				new AlriDor.Data.VelmeZo("cislo_pom",DbType.Int16,cislo_pom),
				new AlriDor.Data.VelmeZo("datum",DbType.DateTime,AlriDor.Extensions.DateTimeExtensions.PrvniDen(obdobi)),
				new AlriDor.Data.VelmeZo("kody",DbType.Int16,kody),
				new AlriDor.Data.VelmeZo("prac_str",DbType.String,prac_str)
			};
			return AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM odmeny WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND datum = @datum" + (System.Object.Equals(kody,null) ? "" : " AND kod IN ( @kody )") + (System.Object.Equals(prac_str,null) ? "" : " AND prac_str IN ( @prac_str )") + " AND typ_vazby = 'pr'", ref parametry, true);
		}

		/// <summary>
		/// Existence is checked with GetRadek(int), then only the id_pozadavku of this id is
		/// changed.
		/// </summary>
		public static int UpdateProstredky(int id, int? poz_id, ref string errorMessage)
        {
            if (GetRadek(id).Id == 0)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Záznam který chcete upravit neexistuje%]");
                return 0;
            }

            string sql = "UPDATE premie SET ";

            sql += "id_pozadavku = " + AlriDor.Data.SqlPrikaz.ValueToString(poz_id) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(id);

            return AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }

        /// <summary>
        /// Sets kod on every listed id in one statement.
        /// </summary>
        public static int UpdateProstredky(System.Collections.Generic.List<int> id, short kod, ref string errorMessage)
        {
            string sql = "UPDATE premie SET ";

            sql += "kod = " + AlriDor.Data.SqlPrikaz.ValueToString(kod) + " WHERE id IN (" + string.Join(",", id) + ")";

            return AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }

        public static int UpdateProstredkyRZP(int id, int? procento2)
        {
            string sql = "UPDATE premie SET ";

            sql += "procento2 = " + AlriDor.Data.SqlPrikaz.ValueToString(procento2) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(id);

            return AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }

        /// <summary>
        /// Moves every row from one IdPozadavku to another, or detaches them when poz_id is null,
        /// as DeletePremie(int) does before removing the request.
        /// </summary>
        public static int UpdateProstredky(int original_poz_id, int? poz_id)
        {
            string sql = "UPDATE premie SET ";

            sql += "id_pozadavku = " + AlriDor.Data.SqlPrikaz.ValueToString(poz_id) + " WHERE id_pozadavku = " + AlriDor.Data.SqlPrikaz.ValueToString(original_poz_id);

            return AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }

        /// <summary>
        /// Checks that the row exists and that a typ 0 row has a procento. For typ 3 and 4 the new
        /// zdroj must be an existing typ 0, 2 or 4 row, and the minus half (IdParMinus from
        /// GetRadek) is moved onto that row's unit with −castka. Then procento, castka and popis of
        /// the row are rewritten. Returns the number of affected rows.
        /// </summary>
        public static int UpdateProstredky(int id, int? id_zdroj, short? procento, decimal castka, string popis, ref string errorMessage)
		{
			int count = 0;
			Radek old = GetRadek(id);
			if (old.Id == 0)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Záznam který chcete upravit neexistuje%]");
				return 0;
			}
			if (old.Typ == 0 && procento == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení rozpočtu je nutné uvést procento prémií%]");
				return 0;
			}
			Radek zdroj = new Radek();
			if (old.Typ == 3 || old.Typ == 4)
			{
				zdroj = GetRadek(id_zdroj, null);
				if (zdroj.Id == 0)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj neexistuje%]");
					return 0;
				}
				if (zdroj.Typ != 0 && zdroj.Typ != 2 && zdroj.Typ != 4)
				{
					errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj nemůže být zdrojem%]");
					return 0;
				}
			}

			if (zdroj.Id != 0)
			{
				string sql2 = "UPDATE premie SET id_zdroj = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.Id) + ", typ_org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.TypOj) + ", org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.Oj) + ", castka = " + AlriDor.Data.SqlPrikaz.ValueToString(-castka) + ", popis = " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(old.IdParMinus);
				count += AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql2, true, null);
			}
			string sql = "UPDATE premie SET ";
			sql += "procento = " + AlriDor.Data.SqlPrikaz.ValueToString(procento) + ", ";
			sql += "castka = " + AlriDor.Data.SqlPrikaz.ValueToString(castka) + ", popis = " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(old.Id);
			count += AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
			return count;
		}

        public static int PriradKPozadavku(int id, int id_poz, ref string errorMessage)
        {
            if (GetRadek(id).Id == 0)
            {
                errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Záznam který chcete přiřadit k požadavku neexistuje%]");
                return 0;
            }

            string sql = "UPDATE premie SET ";

            sql += "id_pozadavku = " + AlriDor.Data.SqlPrikaz.ValueToString(id_poz) + " ";
            sql += "WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(id);

            return AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
        }

        public static int UpdateCerpani(int id, int? id_zdroj, decimal? castka, string popis, ref string errorMessage)
        {
            return UpdateCerpani(id, id_zdroj, castka, popis, true, ref errorMessage);
        }

        /// <summary>
        /// A null castka is treated as 0. For typ 3, 4 and 100 or above, a valid zdroj of typ 0, 2
        /// or 4 is required outside the customer checked below, and the row is moved onto that
        /// zdroj's unit with −castka. For other typ codes, outside that customer, no zdroj is
        /// loaded, nothing is written and 0 is returned with no message.
        /// </summary>
        public static int UpdateCerpani(int id, int? id_zdroj, decimal? castka, string popis, bool saveDbArch, ref string errorMessage)
		{
			int count = 0;

            if(castka == null) { castka = 0; }

			Radek old = GetRadek(id);
			if (old.Id == 0)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Záznam který chcete upravit neexistuje%]");
				return 0;
			}

            if (id_zdroj == null || id_zdroj == 0)
            {
                // Only for the current customer LORVITO may a draw have no source; then only the
                // amount and description are rewritten.
                if (!AlriDor.Zakaznik.IsCurrent("LORVITO"))
                {
                    errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zdroj čerpání musí být vybrán%]");
                    return 0;
                }
            }

			Radek zdroj = new Radek();
            if (old.Typ == 3 || old.Typ == 4 || old.Typ >= 100)
			{
                if (!AlriDor.Zakaznik.IsCurrent("LORVITO"))
                {
                    zdroj = GetRadek(id_zdroj, null);
                    if (zdroj.Id == 0)
                    {
                        errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj neexistuje%]");
                        return 0;
                    }
                    if (zdroj.Typ != 0 && zdroj.Typ != 2 && zdroj.Typ != 4)
                    {
                        errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Vybraný zdroj nemůže být zdrojem%]");
                        return 0;
                    }
                }
			}

			// old.Id is the id after GetRadek(int) merging, which for a typ 3 or 4 pair is the
			// plus half's id.
			if (zdroj.Id != 0)
			{
				string sql2 = "UPDATE premie SET id_zdroj = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.Id) + ", typ_org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.TypOj) + ", org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(zdroj.Oj) + ", castka = " + AlriDor.Data.SqlPrikaz.ValueToString(-castka) + ", popis = " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(old.Id);
				count += AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql2, saveDbArch, null);
			}
            else if (AlriDor.Zakaznik.IsCurrent("LORVITO"))
            {
                string sql2 = "UPDATE premie SET castka = " +
                                AlriDor.Data.SqlPrikaz.ValueToString(-castka) +
                                ", popis = " + AlriDor.Data.SqlPrikaz.ValueToString(popis) +
                                " WHERE id = " +
                                AlriDor.Data.SqlPrikaz.ValueToString(old.Id);
                count += AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql2, saveDbArch, null);
            }

			return count;
		}

		public static int UpdatePopis(int id, string popis)
		{
			int count = 0;

			string sql2 = "UPDATE premie SET popis = " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + " WHERE id = " + AlriDor.Data.SqlPrikaz.ValueToString(id);
			count += AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql2, true, null);

			return count;
		}

		/// <summary>
		/// For each unit of the TypOj from OrgJednotkyPravoNaZamce, this sums d_Zaklad and d_Premie
		/// from CerpaniPremii without row rights or data, and stores the d_Zaklad sum plus the
		/// d_Premie sum × procento / 100 as the typ 0 row. For example, 200000 and 50000 at 80 give
		/// 240000. An existing typ 0 row of the unit is updated, otherwise one is inserted. A TypOj
		/// missing from the dictionary throws KeyNotFoundException.
		/// </summary>
		public static int ZalozitRozpocty(short? typ_org_j, short? procento, DateTime? obdobi, ref string errorMessage)
		{
			int count = 0;

			System.Collections.Generic.List<Radek> lstRozpocty;

			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			if (obdobi == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
				return 0;
			}
			if (typ_org_j == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Typ organizační jednotky musí být vyplněn%]");
				return 0;
			}
			if (!OrgJednTyp.Ciselnik().ContainsKey(typ_org_j.Value))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaný typ organizační jednotky neexistuje%]");
				return 0;
			}
			if (procento == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení rozpočtu je nutné uvést procento prémií%]");
				return 0;
			}

			lstRozpocty = Premie.Prostredky(null, null, obdobi, "0", 0);

			foreach (KeyValuePair<string, string> pair in OrgJednTyp.OrgJednotkyPravoNaZamce(1, obdobi)[typ_org_j.Value])
			{
				System.Collections.Generic.List<Premie.Radek> list = Premie.CerpaniPremii(null, null, obdobi, typ_org_j, pair.Key, false, false);
				decimal castka = list.Sum(x => x.d_Zaklad) + list.Sum(x => x.d_Premie) * ((decimal)procento / 100);
				string popis = "Rozpočet " + obdobi.Value.Month.ToString() + "-" + obdobi.Value.Year.ToString() + " Základ: " + list.Sum(x => x.d_Zaklad).ToString() + " Prémie: " + list.Sum(x => x.d_Premie).ToString();

				if (!lstRozpocty.Exists(x => x.TypOj == typ_org_j && x.Oj == pair.Key))
				{
					// Inserted without the use_prava check.
					int result = Premie.InsertProstredky(0, null, obdobi, typ_org_j, pair.Key, procento, castka, popis, false, ref errorMessage);
					count += result != 0 ? 1 : 0;
				}
				else
				{
					Radek res = lstRozpocty.First(x => x.TypOj == typ_org_j && x.Oj == pair.Key);
					// The count adds the affected rows returned by UpdateProstredky, whereas an
					// insert adds 1.
					count += Premie.UpdateProstredky(res.Id, null, procento, castka, popis, ref errorMessage);
				}
			}
			return count;
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertCerpani(short typ, int? id_zdroj, int? id_poz, DateTime? obdobi, decimal? os_cislo, short? cislo_pom, short? typ_org_j, string org_j, short? procento, decimal castka, string popis, ref string errorMessage)
		{
			return InsertCerpani(typ, id_zdroj, id_poz, obdobi, os_cislo, cislo_pom, typ_org_j, org_j, procento, castka, popis, null, ref errorMessage);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertCerpani(short typ, int? id_zdroj, int? id_poz, DateTime? obdobi, decimal? os_cislo, short? cislo_pom, short? typ_org_j, string org_j, short? procento, decimal castka, string popis, short? kod, ref string errorMessage)
		{
			return InsertCerpani(typ, id_zdroj, id_poz, obdobi, os_cislo, cislo_pom, typ_org_j, org_j, procento, castka, popis, kod, true, ref errorMessage);
		}

		/// <summary>
		/// Validates the arguments and inserts one row, storing −castka. Returns the
		/// InsertWithSerial result, or 0 with errorMessage set. id_zdroj may be null only for typ
		/// 400, 201, 202, 203, 402 and 404. The procento requirement and the Oj existence check
		/// apply only when Zakaznik.IsCurrent matches the customer named in those checks.
		/// </summary>
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static int InsertCerpani(short typ, int? id_zdroj, int? id_poz, DateTime? obdobi, decimal? os_cislo, short? cislo_pom, short? typ_org_j, string org_j, short? procento, decimal castka, string popis, short? kod, bool saveDbArch, ref string errorMessage)
		{
			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			if (!TypPolozkyPremie.Ciselnik().ContainsKey(typ))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaný typ čerpání neexistuje%]");
				return 0;
			}
			if (obdobi == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Musí být vybráno období vkládaného záznamu%]");
				return 0;
			}
			if (!TypPolozkyPremie.Ciselnik("1").ContainsKey(typ))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze vložit záznam zadaného typu%]");
				return 0;
			}
			if (procento == null && AlriDor.Zakaznik.IsCurrent("GALTATIA"))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení čerpání je nutné uvést procento prémií%]");
				return 0;
			}
			if (id_zdroj == null && typ != 400 && typ != 201 && typ != 202 && typ != 203 && typ != 402 && typ != 404)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Pro vložení čerpání je nutné uvést zdroj%]");
				return 0;
			}
			if (typ_org_j == null)
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Typ organizační jednotky musí být vyplněn%]");
				return 0;
			}
			if (string.IsNullOrEmpty(org_j))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Organizační jednotka musí být vyplněna%]");
				return 0;
			}
			if (!OrgJednTyp.Ciselnik().ContainsKey(typ_org_j.Value))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaný typ organizační jednotky neexistuje%]");
				return 0;
			}
			if (!OrgJednTyp.NazvyOrgJedn(typ_org_j.Value).ContainsKey(org_j) && AlriDor.Zakaznik.IsCurrent("GALTATIA"))
			{
				errorMessage = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zadaná organizační jednotka neexistuje%]");
				return 0;
			}

			return AlriDor.Data.SqlPrikaz.InsertWithSerial("INSERT INTO premie( id, id_zdroj, id_pozadavku, typ, obdobi, os_cislo, cislo_pom, typ_org_j, org_j, procento, castka, popis, datum, kod ) VALUES( {0}, " + AlriDor.Data.SqlPrikaz.ValueToString(id_zdroj) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(id_poz) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(typ) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(typ_org_j) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(org_j) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(procento) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(-castka) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(popis) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(DateTime.Now.Date) + ", " + AlriDor.Data.SqlPrikaz.ValueToString(kod) + " )", "premie", "id", saveDbArch, null);
		}

		public static int DeletePremie(int? id, short? typ, DateTime? obdobi, decimal? os_cislo, short? cislo_pom)
		{
			return DeletePremie(id, typ, obdobi, null, null, os_cislo, cislo_pom);
		}

		public static int DeletePremie(int? id, short? typ, DateTime? obdobi, short? typ_org_j, string org_j, decimal? os_cislo, short? cislo_pom)
		{
			return DeletePremie(id, null, typ, obdobi, typ_org_j, org_j, os_cislo, cislo_pom);
		}

		/// <summary>
		/// Builds a DELETE from the non-null filters. Unless obdobi, os_cislo, cislo_pom, id or
		/// id_zdroj is given, nothing is deleted and 0 is returned, so typ, typ_org_j and org_j
		/// alone never remove rows. With an id, the row's IdParMinus half found by GetRadek(int) is
		/// deleted too, and an unknown id gives "id IN ( 0 )".
		/// </summary>
		public static int DeletePremie(int? id, int? id_zdroj, short? typ, DateTime? obdobi, short? typ_org_j, string org_j, decimal? os_cislo, short? cislo_pom)
		{
			int count = 0;

			if (obdobi != null)
				obdobi = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);

			if (obdobi != null || os_cislo != null || cislo_pom != null || id != null || id_zdroj != null)
			{
				string ids = "";
				if (id != null)
				{
					Radek radek = GetRadek(id.Value);
					ids = radek.Id.ToString();
					ids += radek.IdParMinus == null ? "" : "," + radek.IdParMinus.ToString();
				}

				string sql = "DELETE FROM premie WHERE 1 = 1";
				if (id != null)
					sql += " AND id IN ( " + ids + " )";
				if (id_zdroj != null)
					sql += " AND id_zdroj = " + AlriDor.Data.SqlPrikaz.ValueToString(id_zdroj);
				if (typ != null)
					sql += " AND typ = " + AlriDor.Data.SqlPrikaz.ValueToString(typ);
				if (obdobi != null)
					sql += " AND obdobi = " + AlriDor.Data.SqlPrikaz.ValueToString(obdobi);
				if (typ_org_j != null)
					sql += " AND typ_org_j = " + AlriDor.Data.SqlPrikaz.ValueToString(typ_org_j);
				if (org_j != null)
					sql += " AND org_j IN (" + AlriDor.Data.SqlPrikaz.ValueToString(org_j) + ")";
				if (os_cislo != null)
					sql += " AND os_cislo = " + AlriDor.Data.SqlPrikaz.ValueToString(os_cislo);
				if (cislo_pom != null)
					sql += " AND cislo_pom = " + AlriDor.Data.SqlPrikaz.ValueToString(cislo_pom);

				count = AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, null);
			}
			return count;
		}

		public static int Delete(int id_pozadavku)
		{
			var parametry = new AlriDor.Data.ParametryPrikazu() {
				new AlriDor.Data.VelmeZo("id_pozadavku", DbType.Int32, id_pozadavku)
			};
			// Deletes every premie row linked to the request in one parameterised statement.
			return AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM premie WHERE id_pozadavku = @id_pozadavku", ref parametry, true);
		}

		/// <summary>
		/// Takes the typ 0 row of the request and deletes the listed typ codes for its unit and
		/// obdobi, deleting the rows that point at each typ 6 row first. It then deletes odmeny
		/// rows for each OsCislo/CisloPom, detaches the remaining rows and removes the request.
		/// First() throws InvalidOperationException when the request has no typ 0 row. The count
		/// includes deleted premie and odmeny rows.
		/// </summary>
		public static int DeletePremie(int id_pozadavku)
		{
			int count = 0;

			Radek rozpocet = Prostredky(null, null, id_pozadavku, null, null, null, "0", null, null, 0).First();
			System.Collections.Generic.List<Radek> lstCerpani = Prostredky(null, null, null, rozpocet.Obdobi, null, null, false, "6,100,101,102,103,104,115,200,201,202,203,400,401,403,404", null, false, rozpocet.TypOj, rozpocet.Oj, 0);

			foreach (Radek item in lstCerpani)
			{
				if (item.Typ == 6)
					count += DeletePremie(null, item.Id, null, null, null, null, null, null);
				count += DeletePremie(item.Id, null, null, null, null);
			}

			System.Collections.Generic.List<decimal?> os_cisla = lstCerpani.Select(x => x.OsCislo).Distinct().ToList();
			System.Collections.Generic.List<short?> kody = lstCerpani.Select(x => x.Kod).Distinct().ToList();
			// When no row has a Kod, the joined list is empty and DeleteOdmeny removes every 'pr'
			// row of that CisloPom and month.
			kody.Remove(null);

			foreach (decimal? os_cislo in os_cisla)
			{
				if (os_cislo != null)
				{
					foreach (short? cis_pom in lstCerpani.FindAll(x => x.OsCislo == os_cislo).Select(x => x.CisloPom).Distinct().ToList())
					{
						if (cis_pom != null)
							count += DeleteOdmeny(os_cislo.Value, cis_pom.Value, string.Join(",", kody), null, rozpocet.Obdobi.Value);
					}
				}
			}

			UpdateProstredky(id_pozadavku, null);
			AlriDor.Pozadavky.PozadavekSeznam.Delete(id_pozadavku, id_pozadavku, "premie");
			return count;
		}

		/// <summary>
		/// Merges the two halves of a typ 1–4 pair into one view. For typ 1 and 3 this row is the
		/// minus half, and the plus half is the first row whose id_zdroj is its id. For typ 2 and 4
		/// this row is the plus half, and its id_zdroj names the minus half. Example: minus row 10
		/// (typ 3, id_zdroj 5, unit A) and plus row 11 (typ 4, id_zdroj 10, unit B). Both
		/// GetRadek(10) and GetRadek(11) give Id 11, IdParMinus 10, IdZdroj 5, Typ 4, Oj B and
		/// OjZdroj A.
		/// </summary>
		public static Radek GetRadek(int id)
		{
			Radek radek = GetRadek(id, null);
			Radek radekPlus = new Radek();
			Radek radekMinus = new Radek();

			if (radek.Typ == 1 || radek.Typ == 3)
			{
				radekPlus = GetRadek(null, radek.Id);
				radekMinus = (Radek)radek.Clone();
			}
			if (radek.Typ == 2 || radek.Typ == 4)
			{
				radekMinus = GetRadek(radek.IdZdroj, null);
				radekPlus = (Radek)radek.Clone();
			}
			if (radek.Typ == 1 || radek.Typ == 3 || radek.Typ == 2 || radek.Typ == 4)
			{
				radek.Id = radekPlus.Id;
				radek.IdZdroj = radekMinus.IdZdroj;
				radek.IdParMinus = radekMinus.Id;
				radek.Typ = radekPlus.Typ;
				radek.Obdobi = radekPlus.Obdobi;
				radek.OsCislo = radekPlus.OsCislo;
				radek.CisloPom = radekPlus.CisloPom;
				radek.TypOj = radekPlus.TypOj;
				radek.Oj = radekPlus.Oj;
				radek.TypOjZdroj = radekMinus.TypOj;
				radek.OjZdroj = radekMinus.Oj;
				radek.Popis = radekPlus.Popis;
				radek.Castka = radekPlus.Castka;
			}
			return radek;
		}

		/// <summary>
		/// Reads through Prostredky with prava 0 and no typ filter and returns the first row after
		/// sorting, or an empty Radek with Id 0, which callers test for.
		/// </summary>
		public static Radek GetRadek(int? id, int? id_zdroj)
		{
			Radek row = new Radek();
			System.Collections.Generic.List<Radek> list = Prostredky(id, id_zdroj, null, null, 0);
			if (list.Count > 0)
				row = list[0];
			return row;
		}
		#endregion
	}
}
