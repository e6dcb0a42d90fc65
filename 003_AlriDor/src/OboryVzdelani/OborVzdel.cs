/*
 * Wraps a remote REST API about fields of education and turns its answers into lists of typed
 * objects and into three-column code tables. Every call goes through CreateRestClient, which
 * builds a client for one endpoint name under APIUrl. The callers then read the deserialized
 * response.Data. DataProCiselnik fills one DataTable from GetTable for a selection step: years,
 * school types, towns, schools, then fields. Roky, TypySkol, Mesta, Skoly and Obory wrap those
 * steps and serialize the table to a string. Each step takes the values chosen in the earlier
 * steps as its parameters. For the field step, PouzijBaso chooses between the BASO list and the
 * novy-stav-vyberu endpoint.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using AlriDor.Funkce;
using AlriDor.Extensions;
using System.Net.Http;

namespace AlriDor.OboryVzdelani
{
    public class OborVzdel
    {
        #region Konstanty

        /// <summary>
        /// A new Uri is built on every access. Its path ends with a slash, so CreateRestClient can
        /// append an endpoint name directly, giving the base address followed by, for example,
        /// seznam-obci.
        /// </summary>
        public static Uri APIUrl => new Uri("https://www.obory-vzdelani.cz/api/");

        #endregion

        #region Parsování odpovědi na REST Request

        /// <summary>
        /// GET, seznam-obci. Vrací seznam obcí.
        /// </summary>
        public static List<Obec> SeznamObci()
        {
            // The same pattern is used by every parameterless getter here: one client per endpoint
            // and an empty request sent with RestSharp's default GET. Only response.Data, as
            // RestSharp deserialized it from the body, is passed on to the caller.
            var restClient = CreateRestClient("seznam-obci");
            var request = new RestRequest();
            var response = restClient.Execute<List<Obec>>(request);

            return response.Data;
        }

        /// <summary>
        /// GET, mapa-typStudia-oboryBASO. Zobrazuje seznam oborů BASO, které lze použít v daném typu školy.
        /// </summary>
        public static List<int> MapaTypStudiaOboryBASO(string typ_studia)
        {
            var restClient = CreateRestClient("mapa-typStudia-oboryBASO");
            var request = new RestRequest();
            // The map is read as raw text and sliced by hand rather than deserialized into a
            // model.
            var response = restClient.Execute<string>(request);

            // The first occurrence of typ_studia anywhere in the text is located, then the next
            // '[' after it and the next ']' after that one. For text containing "K":[1,5,9], the
            // slice taken below is "[1,5,9]".
            int index = response.Data.IndexOf(typ_studia);
            int i1 = response.Data.IndexOf("[", index + 1);
            int i2 = response.Data.IndexOf("]", i1 + 1);

            string s = response.Data.Substring(i1, i2 - i1 + 1);
            // The bracketed slice is parsed as a JSON array of integers. These are the ids of the
            // BASO fields allowed for that type of study.
            var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(s);
            return list;
        }

        /// <summary>
        /// GET, novy-stav-vyberu. Zobrazuje aktuální stav výběru. <br />
        /// vstup: stav výběru - info o zvolených polích (hodnoty dosud nezvolených polí jsou prázdné)
        /// </summary>
        public static List<NovyStavVyberu> NovyStavVyberu(string misto, int rok, string typ, int? obec, string skola, string obor, string pole, string hodnota)
        {
            var restClient = CreateRestClient("novy-stav-vyberu");
            var request = new RestRequest();

            // A parameter is sent only when it has a value, so empty strings and a null obec are
            // left out of the query. rok is always sent. For example, misto "A", rok 2010 and pole
            // "typ" produce only those three parameters.
            if (!string.IsNullOrEmpty(misto)) request.AddParameter("misto", misto);
            request.AddParameter("rok", rok);
            if (!string.IsNullOrEmpty(typ)) request.AddParameter("typ", typ);
            if (obec != null) request.AddParameter("obec", obec);
            if (!string.IsNullOrEmpty(skola)) request.AddParameter("skola", skola);
            if (!string.IsNullOrEmpty(obor)) request.AddParameter("obor", obor);
            if (!string.IsNullOrEmpty(pole)) request.AddParameter("pole", pole);
            if (!string.IsNullOrEmpty(hodnota)) request.AddParameter("hodnota", hodnota);

            var response = restClient.Execute<List<NovyStavVyberu>>(request);

            return response.Data;
        }

        /// <summary>
        /// Vrací detailní informace k vybranému oboru vzdělání.
        /// </summary>
        public static OborVzdelaniInfo OborVzdelaniInfo(string kod)
        {
            var restClient = CreateRestClient("obor-vzdelani-info");
            var request = new RestRequest();

            // kod is added even when it is null or empty.
            request.AddParameter("kod", kod);
            var response = restClient.Execute<OborVzdelaniInfo>(request);
            return response.Data;
        }

        /// <summary>
        /// GET, inicializacni-data. Vrací data k naplnění všech selectů na výběru oboru: rozsah roků (od .. do), seznam míst studia, seznam typů studia a seznam povolených kombinací typů studia.
        /// </summary>
        public static InicializacniData InicializacniData()
        {
            var restClient = CreateRestClient("inicializacni-data");
            var request = new RestRequest();

            var response = restClient.Execute<InicializacniData>(request);
            return response.Data;
        }

        /// <summary>
        /// GET, seznam-mist-studia. Vrací seznam míst studia.
        /// </summary>
        public static List<MistoStudia> SeznamMistStudia()
        {
            var restClient = CreateRestClient("seznam-mist-studia");
            var request = new RestRequest();
            var response = restClient.Execute<List<MistoStudia>>(request);

            return response.Data;
        }

        /// <summary>
        /// GET, seznam-typu-studia. Vrací seznam typů studia.
        /// </summary>
        public static List<TypStudia> SeznamTypuStudia()
        {
            var restClient = CreateRestClient("seznam-typu-studia");
            var request = new RestRequest();
            var response = restClient.Execute<List<TypStudia>>(request);

            return response.Data;
        }

        /// <summary>
        /// GET, seznam-kombinaci-typu-studia. Vrací seznam povolených kombinací typů studia.
        /// </summary>
        public static List<KombinaceTypuStudia> SeznamKombinaciTypuStudia()
        {
            var restClient = CreateRestClient("seznam-kombinaci-typu-studia");
            var request = new RestRequest();
            var response = restClient.Execute<List<KombinaceTypuStudia>>(request);

            return response.Data;
        }

        /// <summary>
        /// GET, seznam-oboruBASO. Vrací seznam oborů BASO.
        /// </summary>
        public static List<OborBASO> SeznamOboruBASO()
        {
            var restClient = CreateRestClient("seznam-oboruBASO");
            var request = new RestRequest();
            var response = restClient.Execute<List<OborBASO>>(request);

            return response.Data;
        }

        /// <summary>
        /// GET, seznam-oboruBASO. Vrací seznam oborů BASO pro typ.
        /// </summary>
        public static List<OborBASO> SeznamOboruBASOProTyp(string typ_vzdelani)
        {
            // Two requests are made: the full BASO list and the allowed ids for typ_vzdelani. The
            // full list is then filtered in place.
            var z = SeznamOboruBASO();
            var obory_povolene_pro_vzdelani = MapaTypStudiaOboryBASO(typ_vzdelani);
            // Removing at index i shifts the next item into position i, and i-- makes the loop
            // look at it again. With [a,b,c] where b is disallowed, b is removed at i=1, c moves
            // to index 1, and the loop revisits index 1.
            for (int i = 0; i < z.Count; i++)
            {
                var item = z[i];
                // The string id is converted with Convert.ToInt32, which throws a FormatException
                // for a non-numeric id.
                if (!obory_povolene_pro_vzdelani.Contains(Convert.ToInt32(item.id)))
                {
                    z.RemoveAt(i);
                    i--;
                }
            }
            return z;
        }

        #endregion

        #region CreateRestClient

        /// <summary>
        /// Vytvoří RestClient pro metodu 
        /// </summary>
        /// <param name="funkce_k_volani"></param>
        /// <returns></returns>
        public static RestClient CreateRestClient(string funkce_k_volani)
        {
            // This sets a process-wide static, so it affects every connection made by
            // ServicePointManager in the process. The inline note requires it to be set before the
            // client is used, and here it is set again before each client is created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // nastavení protokolu pro https:// - tato definice musí být před použitím!!
            // The endpoint name is concatenated to the base string, so it must not start with a
            // slash.
            return new RestClient(APIUrl?.ToString() + funkce_k_volani);
        }

        #endregion

        #region Speciální ciselníky

        /// <summary>
        /// Získání prázdné tabulky pro speciální číselníky.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetTable()
        {
            // All three columns are strings. cislo and nazev are filled by every branch of
            // DataProCiselnik, while vysl_kod is filled only by the field ("obor") branch.
            DataTable at = new DataTable()
            { Columns = { { "cislo", typeof(string) }, { "nazev", typeof(string) }, { "vysl_kod", typeof(string) } }};
            return at;
        }

        /// <summary>
        /// Vrací roky pro obory vzdělání jako STRING:
        /// 1. Načtení informací o rozsahu roků.
        /// </summary>
        public static string Roky()
        {
            // The dictionary is empty because the "roky" branch reads no parameters.
            return F_Json.Serialize(DataProCiselnik("roky", new Dictionary<string, object>()));
        }

        /// <summary>
        /// Vrací typy škol pro obory vzdělání jako STRING.
        /// 2. Zobrazeny jsou typy škol, popř. obdoby typů škol.
        /// </summary>
        public static string TypySkol(string misto_studia, int rok)
        {
            // The key names must match exactly what DataProCiselnik reads; a missing key throws
            // KeyNotFoundException there.
            Dictionary<string, object> d = new Dictionary<string, object> { { "rok", rok }, { "misto_studia", misto_studia } };
            return F_Json.Serialize(DataProCiselnik("typy_skol", d));
        }

        /// <summary>
        /// Vrací města jako STRING.
        /// 3. Zobrazeny jsou města.
        /// </summary>
        public static string Mesta(string misto_studia, int rok, string typ)
        {
            Dictionary<string, object> d = new Dictionary<string, object> { { "rok", rok }, { "misto_studia", misto_studia },  { "typ", typ } };
            return F_Json.Serialize(DataProCiselnik("mesto", d));
        }

        /// <summary>
        /// Vrací školy ze zadaných parametrů jako STRING.
        /// 4. Zobrazeny jsou školy.
        /// </summary>
        public static string Skoly(string misto_studia, int rok, string typ, string obec)
        {
            // obec is passed as a string, but the "skola" branch converts it with Convert.ToInt32,
            // so it must hold a numeric town id.
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("rok", rok);
            d.Add("misto_studia", misto_studia);
            d.Add("typ", typ);
            d.Add("obec", obec);

            return F_Json.Serialize(DataProCiselnik("skola", d));
        }

        /// <summary>
        /// Vrací obory jako STRING.
        /// 5. Zobrazeny jsou výsledné obory.
        /// </summary>
        public static string Obory(string misto_studia, int rok, string typ, string obec, string skola)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("rok", rok);
            d.Add("misto_studia", misto_studia);
            d.Add("typ", typ);
            d.Add("obec", obec);
            d.Add("skola", skola);

            return F_Json.Serialize(DataProCiselnik("obor", d));
        }

        /// <summary>
        /// Chooses a branch by the exact, case-sensitive value of co. Any other value returns the
        /// empty table from GetTable. Each branch issues its own requests, so every call reaches
        /// the API again.
        /// </summary>
        public static DataTable DataProCiselnik(string co, Dictionary<string, object> par)
        {
            DataTable t = OborVzdel.GetTable();

            if (co == "roky")
            {
                var aInic = InicializacniData();
                // The bounds are inclusive, with the year used for both the code and the name.
                // rokOd 2000 and rokDo 2002 give three rows: 2000, 2001 and 2002.
                for (int i = aInic.rokOd; i <= aInic.rokDo; i++)
                {
                    var row = t.Rows.Add();
                    row["cislo"] = i.ToString();
                    row["nazev"] = i.ToString();
                }
            }
            else if (co == "typy_skol")
            {
                int li_rok = Convert.ToInt32(par["rok"]);
                string misto_studia = par["misto_studia"].ToString();

                var inicial = InicializacniData();

                var typ = SeznamTypuStudia();
                // A combination is kept when li_rok falls within its bounds and its place id
                // equals misto_studia. A null rokOd or rokDo means that side of the range is open,
                // so rokOd null with rokDo 2005 matches every year up to 2005.
                var kombStudia = inicial.seznamKombinaciTypuStudia.FindAll(delegate(KombinaceTypuStudia aa)
                {
                    if ((aa.rokOd == null || aa.rokOd <= li_rok) && (aa.rokDo == null || aa.rokDo >= li_rok))
                        if (aa.mistoStudiaId == misto_studia)
                        {
                            return true;
                        }
                    return false;
                });
                foreach (KombinaceTypuStudia ba in kombStudia)
                {
                    foreach (var as_it in ba.seznamIdTypuStudia)
                    {
                        // Each type id in a matching combination is looked up by id in the initial
                        // data to get its name. Ids not found are skipped. An id that appears in
                        // several matching combinations yields one row per occurrence.
                        int i = inicial.seznamTypuStudia.FindIndex(delegate(TypStudia aa) { return aa.id == as_it; });
                        if (i > -1)
                        {
                            var row = t.Rows.Add();
                            row["cislo"] = as_it;
                            row["nazev"] = inicial.seznamTypuStudia[i].nazev;
                        }
                    }
                }
            }
            else if (co == "mesto")
            {
                int li_rok = Convert.ToInt32(par["rok"]);
                string misto_studia = par["misto_studia"].ToString();
                string typ = par["typ"].ToString();

                // The selected type is sent as the pole/hodnota pair, while the typ parameter is
                // left empty and so is not added to the query. The towns are then collected from
                // every returned state.
                var z = OborVzdel.NovyStavVyberu(misto_studia, li_rok, "", null, "", "", "typ", typ);

                foreach (var dd in z)
                {
                    foreach (var Obec in dd.seznamObci)
                    {
                        var row = t.Rows.Add();
                        row["cislo"] = Obec.id;
                        row["nazev"] = Obec.nazev;
                    }
                }
            }
            else if (co == "skola")
            {
                int li_rok = Convert.ToInt32(par["rok"]);
                string misto_studia = par["misto_studia"].ToString();
                string typ = par["typ"].ToString();
                string Obec = par["obec"].ToString();

                // Convert.ToInt32 throws for a non-numeric obec. The town id is sent both as obec
                // and as the hodnota of pole "obec".
                var z = OborVzdel.NovyStavVyberu(misto_studia, li_rok, typ, Convert.ToInt32(Obec), "", "", "obec", Obec);

                foreach (var dd in z)
                {
                    foreach (var Skola in dd.seznamSkol)
                    {
                        var row = t.Rows.Add();
                        row["cislo"] = Skola.id;
                        row["nazev"] = Skola.nazev;
                    }
                }
            }
            else if (co == "obor")
            {
                int li_rok = Convert.ToInt32(par["rok"]);
                string misto_studia = par["misto_studia"].ToString();
                string typ = par["typ"].ToString();
                string Obec = par["obec"].ToString();
                string Skola = par["skola"].ToString();

                // For BASO cases the field list comes from SeznamOboruBASOProTyp, and the result
                // code is composed here rather than taken from the API.
                if (PouzijBaso(misto_studia, li_rok, typ))
                {
                    foreach (var Obor in OborVzdel.SeznamOboruBASOProTyp(typ))
                    {
                        var row = t.Rows.Add();
                        row["cislo"] = Obor.id;
                        row["nazev"] = Obor.nazev;
                        // The code is assembled from the year, the BASO id and the type. For
                        // li_rok 2000, id "123" and typ "K", it becomes
                        // "2000.00000.123K00.00000.0000".
                        row["vysl_kod"] = $"{li_rok}.00000.{Obor.id}{typ}00.00000.0000";
                    }
                }
                else
                {
                    // For other cases the fields of the chosen school come from the API, each
                    // already carrying its vyslednyKod.
                    var z = OborVzdel.NovyStavVyberu(misto_studia, li_rok, typ, Convert.ToInt32(Obec), Skola, "", "skola", Skola);
                    foreach (var dd in z)
                    {
                        foreach (var Obor in dd.seznamOboru)
                        {

                            var row = t.Rows.Add();
                            row["cislo"] = Obor.id;
                            row["nazev"] = Obor.nazev;
                            row["vysl_kod"] = Obor.vyslednyKod;
                        }
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Returns true when misto is "Z" or the year is before 1991. It also returns true for
        /// years 1991 to 2005 when as_typ.Left(2) is not "VS", and false otherwise. For example,
        /// misto "A", 2000, typ "K" gives true; the same with 2006 gives false; and 2000 with a typ
        /// starting "VS" gives false.
        /// </summary>
        public static bool PouzijBaso(string misto, int ai_rok, string as_typ)
        {
            if (misto == "Z" || ai_rok < 1991)
            {
                return true; // BASO pro všechny obory
            }
            else if (ai_rok >= 1991 && ai_rok < 2006 && as_typ.Left(2) != "VS")
            {
                return true; // Pro střední školy je nutné použít Baso - do roku 2006
            }

            return false;
        }
    }

    #endregion

    #region NovyStavVyberu

    /// <summary>
    /// Matches one element of the novy-stav-vyberu response, mapped by property name.
    /// DataProCiselnik reads only seznamObci, seznamSkol and seznamOboru from it.
    /// </summary>
    public class NovyStavVyberu
    {
        public string vybraneMistoStudia { get; set; }
        public int vybranyRok { get; set; }
        public string vybranyTypStudia { get; set; }
        public List<TypStudia> seznamTypuStudia { get; set; }
        public List<Obec> seznamObci { get; set; }
        public string vybranaSkola { get; set; }
        public List<Skola> seznamSkol { get; set; }
        public string vybranyObor { get; set; }
        public List<VyslednyObor> seznamOboru { get; set; }
        public int rezimVyberu { get; set; }
    }
    public class TypStudia
    {
        public string id { get; set; }
        public string nazev { get; set; }
        public int poradi { get; set; }
    }
    public class Obec
    {
        /// <summary>
        /// Unlike the other id properties, this one is an int. SeznamObci and the town rows use it
        /// as the numeric obec value later sent back to the API.
        /// </summary>
        public int id { get; set; }
        public string nazev { get; set; }
    }
    public class Skola
    {
        public string id { get; set; }
        public string nazev { get; set; }
    }
    public class VyslednyObor
    {
        public string id { get; set; }
        public string nazev { get; set; }
        public string vyslednyKod { get; set; }
    }
    #endregion

    #region OborBASO
    public class OborBASO
    {
        public string id { get; set; }
        public string nazev { get; set; }
    }
    #endregion

    #region OborVzdelaniInfo za podmínky rezim_vyberu = 'vyplneni_vyslednych_udaju'

    /// <summary>
    /// Holds the answer of obor-vzdelani-info. The selection parts nest the same small types used
    /// by the other endpoints.
    /// </summary>
    public class OborVzdelaniInfo
    {
        public MistoStudia misto { get; set; }
        public int rok { get; set; }
        public TypStudia typ { get; set; }
        public Obec obec { get; set; }
        public Skola skola { get; set; }
        public Obor obor { get; set; }
        public string vyslednyKod { get; set; }
        public string rezimVyberu { get; set; }
        public bool kodJePlatny { get; set; }
    }

    public class MistoStudia
    {
        public string id { get; set; }
        public string nazev { get; set; }
    }

    public class Obor
    {
        public string id { get; set; }
        public string nazev { get; set; }
    }

    /// <summary>
    /// rokOd and rokDo form the inclusive year range used by the "roky" branch. The two lists are
    /// used together by the "typy_skol" branch.
    /// </summary>
    public class InicializacniData
    {
        public int rokOd { get; set; }
        public int rokDo { get; set; }
        public List<MistoStudia> seznamMistStudia { get; set; }
        public List<TypStudia> seznamTypuStudia { get; set; }
        public List<KombinaceTypuStudia> seznamKombinaciTypuStudia { get; set; }
    }

    /// <summary>
    /// A null rokOd or rokDo is treated by the "typy_skol" filter as an open bound.
    /// seznamIdTypuStudia holds ids looked up in seznamTypuStudia.
    /// </summary>
    public class KombinaceTypuStudia
    {
        public string mistoStudiaId { get; set; }
        public int? rokOd { get; set; }
        public int? rokDo { get; set; }
        public List<string> seznamIdTypuStudia { get; set; }
    }

    #endregion
}
