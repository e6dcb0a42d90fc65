/*
 * Static helpers used around PT templates and requests: rounding by the main currency, reading
 * tariff and guarantee data of an employment relation, summing punch-clock amounts, marking which
 * items differ between unconfirmed and confirmed rows, and building bracketed filter expressions.
 * HledejNastaveniSablonyIVPredkovi climbs the workplace hierarchy recursively until it finds a
 * workplace with template settings. CreateFormData first checks a batch of request ids against the
 * template and period, then inserts one manual pt_s_porizovani record per request. The class keeps
 * no state of its own; it reads Globals.KodMeny and Globals.User and reaches the database through
 * SqlPrikaz and the Prac_pom and Prac_postup helpers.
 */
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class Funkce
    {
        /// <summary>
        /// Zaokrouhlí polozku podle nastaveni hlavniho meny - do EUR ma byt 4 desetinna mista jinak standardně 2 místa
        /// </summary>
        /// <param name="number">hodnota ktera se zaokrouhluje</param>
        /// <returns>zaokrouhlená hodnota</returns>
        public static decimal RoundPolozku(decimal number)
        {
            // AwayFromZero rounds halves outward, so 2.345 gives 2.35 at two places, where the
            // default banker's rounding would give 2.34; under EUR, 1.23455 keeps four places and
            // becomes 1.2346.
            if (Globals.KodMeny == "EUR")
            {
                return Math.Round(number, 4, MidpointRounding.AwayFromZero);
            }
            else
            {
                return Math.Round(number, 2, MidpointRounding.AwayFromZero);
            }
        }

        public static void TarifOsohIdPM(decimal os_cislo, short cislo_pom, DateTime obdobi,
                                        ref decimal aTarif, ref decimal? aOsoh, ref int? aid_pracmist)
        {
            aTarif = 0;
            aOsoh = null;
            aid_pracmist = null;
            object[] hod= { null, null, null, null };
            // The requested columns come back in hod in the order asked for, so index 0 is tarif,
            // 1 typ_mzdy, 2 prem_cast and 3 id_pracmist.
            Prac_pom.GetPolozky(os_cislo, cislo_pom, new string[] { "tarif", "typ_mzdy", "prem_cast", "id_pracmist" }, obdobi, out hod);
            
            aTarif = hod[0].SafeDecimal(0);
            // aOsoh is filled from prem_cast with 0 as the fallback.
            aOsoh = hod[2].SafeDecimal(0);
            aid_pracmist = hod[3].SafeInt32();

            int typ_mzdy = hod[1].SafeInt32(0);
            // For mesicni and casovka wage types the tariff is multiplied by hours from
            // PracdnySvatky, counted from obdobi to the last day of its month: Prhod when set,
            // else Svhod, else 0. For example, tarif 200 with Prhod 160 gives 32000, and with
            // neither set the tariff becomes 0.
            if (typ_mzdy == (int)TypMzdyEnum.mesicni || typ_mzdy == (int)TypMzdyEnum.casovka)
            {
              
                PracdnySvatky str = new PracdnySvatky(os_cislo, cislo_pom, obdobi, obdobi.PosledniDen(), false);
                var ps = str.Get();

                aTarif *= (ps.Prhod ?? (ps.Svhod ?? 0));
            }
            

        }

        public static void Garance(decimal os_cislo, short cislo_pom, DateTime obdobi, out decimal? castka_gar,
            out DateTime? platnost_gar_do)
        {
            castka_gar = null;
            platnost_gar_do = null;

            var post = Prac_postup.Get(os_cislo, cislo_pom, obdobi);
            decimal? ggc = null;
            Prac_postup.GaranceCastka(post, out ggc);

            // Both outputs stay null when the relation has no guarantee amount for obdobi.
            // Otherwise the validity end date is looked up for garance_castka, using the amount's
            // string form as the value to match.
            if (ggc != null)
            {
                castka_gar = ggc;
                platnost_gar_do = Prac_postup.PlatnostHodnotyDo(os_cislo, cislo_pom, obdobi, "garance_castka", ggc.Value.ToString());
            }
        }

        /// <summary>
        /// The table needs potvrzeno and id_poz columns plus a column for each item NameId, and
        /// every unconfirmed row needs a confirmed row with the same id_poz, otherwise an exception
        /// is thrown. Values are compared as strings, and the differing NameIds are joined with
        /// commas into the new zmeny column. For example, with items A and B, unconfirmed A=10,B=5
        /// and confirmed A=10,B=7 give "B".
        /// </summary>
        internal static void ZjistiZmeny(DataTable table, PolozkyPTCollection polozky)
        {
            table.Columns.Add("zmeny", typeof(string));

            foreach (var radek in table.Select("potvrzeno=0"))
            {
                var zmeny = new List<string>();
                var rows2 = table.Select("id_poz=" + radek["id_poz"].ToString() + " and potvrzeno=1");

                if(rows2.Count()==0)
                    throw new Exception("Nenalezen potvrzený záznam v odměnách i když existuje potvrzený: id_požadavku:"+ radek["id_poz"].ToString());

                foreach (var polozka in polozky)
                {
                    if (radek[polozka.NameId].SafeString() != rows2[0][polozka.NameId].SafeString())
                        zmeny.Add(polozka.NameId);
                }

                if (zmeny.Count > 0)
                    radek["zmeny"]= string.Join(",",zmeny);

                // The compared confirmed row is removed, leaving the unconfirmed version in its
                // place; when several confirmed rows share an id_poz, only the first is compared
                // and removed.
                table.Rows.Remove(rows2[0]);
            }
        }

        internal static void HodnotyProUrceniEditovatelnosti(List<int> list_id_mist,decimal OS_CISLO_PRO_POZADAVKY,short CISLO_POM_PRO_POZADAVKY, 
            ref List<string> alist_id_mist, ref string stred_vyraz, ref string oc_vyraz, ref string poc_vyraz)
        {
            // With no list given, the allowed workplaces come from Prtl_zastup. alist_id_mist must
            // already be a list, since each workplace id is appended to it as [id=n]. The ref
            // outputs are set only when the relation has a workplace.
            if (list_id_mist == null)
            {
                var prtl_zastup = new Prtl_zastup();
                list_id_mist = prtl_zastup.RetrievePovoleniPMList(OS_CISLO_PRO_POZADAVKY);
            }

            

            object[] res2;
            Prac_pom.GetPolozky(OS_CISLO_PRO_POZADAVKY, CISLO_POM_PRO_POZADAVKY, new string[] { "id_pracmist", "prac_str" }, out res2);
            if (res2 != null)
            {
                BraneVio.WriteLine("PozadavekSeznam.DataBind(res:" + String.Join(",", res2) + ")");

                if (res2.Length > 0 && res2[0] != DBNull.Value)
                {
                    var id_pracmist = Convert.ToInt32(res2[0]);
                    // The relation's own workplace is added once, only if it is not already in the
                    // list.
                    if (!list_id_mist.Contains(id_pracmist))
                        list_id_mist.Add(id_pracmist);

                    foreach (var pm in list_id_mist)
                        alist_id_mist.Add(string.Format("[id={0}]", pm));

                    var pstr = Convert.ToString(res2[1]).SafeTrim();
                    // The expressions wrap the trimmed prac_str and the personal number in
                    // brackets; os_cislo 123 gives [oc=123].
                    stred_vyraz = "[pstr=" + pstr + "]";
                    oc_vyraz = string.Format("[oc={0}]", OS_CISLO_PRO_POZADAVKY);
                    poc_vyraz = "[poc=";
                }

            }
        }


        /// <summary>
        /// sečte částky položek z píchaček s kódy ze seznamu k danému datu
        /// </summary>
        public static decimal? SumaPolozekZPichacek(decimal os_cislo, short cislo_pom, List<int> kody, DateTime obdobi)
        {
            // Sums castka over this relation's punch rows whose kod is in kody, on the single day
            // obdobi. The result is nullable, matching SQL SUM returning NULL when no rows match.
            string sql = "select sum(castka) from pichacky where os_cislo=@os_cislo and cislo_pom=@cislo_pom " +
                " and kod in(@kod) and datum=@datum";

            var par = new ParametryPrikazu() {
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                        new VelmeZo("kod", DbType.Int32, kody),
                        new VelmeZo("datum", DbType.Date, obdobi),
                    };

            return SqlPrikaz.ExecuteScalar<decimal?>(sql, ref par);
        }

        /// <summary>
        /// Hledání nejbližšího nadřazeného pracoviště, které má šablonu s příslušnými požadavky
        /// </summary>
        internal static int? HledejNastaveniSablonyIVPredkovi(int id_pracmista, string sablona, DateTime obdobi)
        {
            string polozkyD = "select count(*) from pt_nast_sablon where sablona=@sablona and id_pracmist = @id_pracmist";

            var parD = new ParametryPrikazu() {
                        new VelmeZo("sablona", DbType.String, sablona),
                        new VelmeZo("id_pracmist", DbType.Int32, id_pracmista),
                    };

            // Trace: if workplace 5 has no pt_nast_sablon row for the template, and its parent is
            // 3, which has one, the result is 3. A missing parent reads as the 0 fallback and ends
            // the search with null.
            if (SqlPrikaz.ExecuteScalar<int>(polozkyD, 0, ref parD) == 0)
            {
                // The parent row counts when its validity range overlaps the month of obdobi
                // anywhere, with null bounds treated as open.
                string p = "select id_predka from prac_mist where id_pracmist=@id_pracmist and "+
                    "(datum_od<=@datum_do or datum_od is null) and (datum_do>=@datum_od or datum_do is null) ";

                var par = new ParametryPrikazu() {
                        new VelmeZo("id_pracmist", DbType.Int32, id_pracmista),
                        new VelmeZo("datum_od", DbType.Date, obdobi.Date.PrvniDen()),
                        new VelmeZo("datum_do", DbType.Date, obdobi.PosledniDen()),
                    };

                int idPredka = SqlPrikaz.ExecuteScalar<int>(p, 0, ref par);
                if (idPredka > 0)
                    return HledejNastaveniSablonyIVPredkovi(idPredka, sablona, obdobi);
            }
            else
            {
                return id_pracmista;
            }

            return null;
        }


        public static void CreateFormData(List<int> id_poz, string asablona, string polozka, int rok, int mes, string hodnota, string duvod, bool prepis_vsech = false)
        {
            SablonaPT sablonaOdemny = SablonaPT.Create(asablona);
            // First throws when polozka is not an item of the template.
            PolozkaPT polozkaKeZmene = sablonaOdemny.Polozky.Where(aa => aa.NameId == polozka).First();

            //poku se meni parametr z PT kteryho mam pravo -> zatrhnu ho jako potvrzeny
            var je_jalritor = Zakaznik.IsCurrent("JALRITOR");

            var arr = new List<Tuple<int, decimal, short, short, DateTime>>();
            // Every id is checked before anything is written, so a single id with no os_cislo or
            // cislo_pom, no period, or a period other than the first day of rok/mes aborts the
            // whole batch with nothing inserted.
            foreach (int id_pozadavku in id_poz)
            {
                DateTime? obdobi;
                decimal? os_cislo;
                short? cislo_pom;
                short faze;
                // asablona is passed by ref and may change for each id; z.sablona later takes the
                // value left after the last id, while sablonaOdemny was built from the value
                // passed in.
                SablonaPT.GetDatumSablonyProIdPoz(id_pozadavku, ref asablona, out obdobi, out os_cislo, out cislo_pom, out faze);

                if (!os_cislo.HasValue || !cislo_pom.HasValue)
                    throw new Exception(string.Format("Pro id požadavku {0}, nebylo mezi šablonami nalezeno os. číslo a číslo poměru", id_pozadavku));

                if (!obdobi.HasValue)
                    throw new Exception(string.Format("Pro id požadavku {0}, nezjištěno období", id_pozadavku));

                if (obdobi.Value != new DateTime(rok, mes, 1))
                    throw new Exception(string.Format("Pro id požadavku {0} bylo zjištěno období{1}, ale z UI přišlo {2}", id_pozadavku,
                        obdobi.Value, new DateTime(rok, mes, 1)));

                arr.Add(Tuple.Create(id_pozadavku, os_cislo.Value, cislo_pom.Value, faze, obdobi.Value));
            }


            foreach (var ii in arr)
            {

                str_pt_s_porizovani z = new str_pt_s_porizovani();

                // The value text goes into one field, chosen by the item's content kind: castka
                // for CASTKA and PROCENTO, text for TEXT, hodiny for HODINY. Any other kind leaves
                // all three unset.
                if (polozkaKeZmene.ObsahHodnoty == ObsahHodnotyPTEnum.CASTKA || polozkaKeZmene.ObsahHodnoty == ObsahHodnotyPTEnum.PROCENTO)
                    z.castka = F_String.StrDecNum(hodnota);
                else if (polozkaKeZmene.ObsahHodnoty == ObsahHodnotyPTEnum.TEXT)
                    z.text = hodnota;
                else if (polozkaKeZmene.ObsahHodnoty == ObsahHodnotyPTEnum.HODINY)
                    z.hodiny = F_String.StrDecNum(hodnota);

                z.polozka = polozka;
                z.sablona = asablona;
                z.sablona_db_name = sablonaOdemny.NameIdDb;

                z.os_cislo = ii.Item2;
                z.cislo_pom = ii.Item3;

                // datum_cas is taken separately for each record, at the moment it is built.
                z.datum_cas = DateTime.Now;
                z.duvod = duvod;
                z.user = Globals.User;
                z.datum = ii.Item5;
                z.id_poz = ii.Item1;
                z.faze = ii.Item4;

                // When overwriting all, the row is marked "a"; for the JALRITOR customer it is also
                // saved as already confirmed.
                if (prepis_vsech)
                {
                    z.mpt = "a";

                    if (je_jalritor)
                    {
                        z.potvrzeno = 1;
                    }
                    else
                    {
                        z.potvrzeno = 0;
                    }
                }
                else
                {
                    z.potvrzeno = 0;
                    z.mpt = null;
                }


                // Approval preparation runs for every record except JALRITOR overwrites, which are
                // saved as already confirmed; it runs before the insert, for the same id_poz and
                // datum.
                if (!prepis_vsech || (prepis_vsech && !je_jalritor))
                    SablonaPT.Create(z.sablona).ZaznamProSchvalovaniPrepare(z.id_poz, z.datum);

                pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.rucne, z);
            }
        }

    }
}
