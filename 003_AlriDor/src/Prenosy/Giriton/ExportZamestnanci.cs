/*
 * Synchronises employees from the payroll database to Giriton. Export first reads the qualifying
 * employments from the database, then pages through every person Giriton reports as employed in
 * the DatOd–DatDo range. It compares the two lists by personal number and posts each person that
 * is new or differs. For a person already in Giriton the database record is sent, but the Giriton
 * id, photo consent and tags are first copied onto it, so those values, which payroll does not
 * keep, survive the update. Options in Params narrow the selection and set the zero-padded number
 * format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;
using RestSharp;
using AlriDor.Extensions;
using System.Reflection;

namespace AlriDor.Prenosy.Giriton
{
    /// <summary>
    /// Třída pro export pracovníků do Giriton CLOUD systému
    /// </summary>
    public class ExportZamestnanci: ExportItemBase
    {
        public ExportZamestnanci(DateTime datOd, DateTime datDo, GiritonExporEventArgs e) : base(datOd, datDo, e)
        {
            
        }
        /// <summary>
        /// Vlastnosti tozhoto objektu, které jsou pro nás neevidovány (personal tracking nemáme)
        /// </summary>
        public static List<String> PersonVlastnostiUNasNeevidovane
        {
            get
            {
                return new List<String>() { "id", "consentToBeingPhotographed", "tags", "tagsToAdd", "tagsToAdd", "tagsToAdd" };
            }
        }

        
        /// <summary>
        /// Načti pracovníky z Giriton systému
        /// </summary>
        /// <param name="offset">od kterého začít</param>
        /// <param name="limit">kolik řádku načíst</param>
        public PersonList GetHrUsersEmployedBetween(int offset, int limit)
        {
            PersonList result = new PersonList();
            
            
           System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
           // The employment range and paging window travel in the query string, with dates as
           // yyyy-MM-dd; for example, offset 500 and limit 500 ask for the second page of 500.
           var response = this.CreateRestClient(string.Format("hr/usersEmployedBetween?employedFrom={0}&employedTo={1}&offset={2}&limit={3}",
                DatOd.ToString("yyyy-MM-dd"),
                DatDo.ToString("yyyy-MM-dd"),
                offset.ToString(),
                limit.ToString()
                )).Execute<PersonList>(new RestRequest());

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new GiritonAPIZamestnanecException(response);
            }
            // The returned list is parsed from the raw response content with JavaScriptSerializer.
            return (PersonList)serializer.Deserialize(response.Content, typeof(PersonList));
        }

        /// <summary>
        /// Načti pracovníky přímo z DB
        /// </summary>
        public PersonList LoadPersonListFromDb()
        {
            PersonList list = new PersonList();
            list.entries = new List<PersonResponse>();

            List<object> osCisla = new List<object>();

            if (!String.IsNullOrEmpty(Params.ExportZam_JenOsCisla))
            {
                // Splits the comma list and drops empty items, so '12,,15' gives 12 and 15. Any
                // item that is not a decimal number, such as 'abc', aborts the load with
                // ArgumentException before the query runs.
                osCisla = System.Linq.Enumerable.ToList(System.Array.ConvertAll(Params.ExportZam_JenOsCisla.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries), p=>(Object)p));
                decimal cislo;
                if (osCisla.Exists(p => !decimal.TryParse(p.ToString(), out cislo)))
                {
                    throw new ArgumentException("Neplatné osobní číslo v seznamu: " + Params.ExportZam_JenOsCisla);
                }
            }

            // Selects each employment that started on or before DatDo and had not ended before
            // DatDo; pocet_pp counts how many such employments the same person holds on that date.
            string cmd =  @"select A.os_cislo, A.prijmeni, A.jmeno, A.rodne_cislo, B.datum_nastupu, B.datum_ukonc, B.druh_pom_j, B.typ_mzdy, B.tarif, P.naz_pracmist, B.prac_str,
  A.ulice_trv, A.misto_trv, A.psc_trv, A.stat_adr, S.nazev, B.cislo_pom, 
  (select count(*) from prac_pom PP where  PP.datum_nastupu<=@datum_do and (PP.datum_ukonc>=@datum_do OR PP.datum_ukonc is null) and PP.os_cislo=B.os_cislo) as pocet_pp, 
  B.druh_pom 
from pracovnici A 
inner join prac_pom B on A.os_cislo = B.os_cislo 
left outer join prac_mist P on B.id_pracmist = P.id_pracmist 
left outer join stred S on B.prac_str=S.str 
where B.datum_nastupu <= @datum_do 
 and(B.datum_ukonc >= @datum_do or B.datum_ukonc is null) ";


            // Restricts the selection to people who have a note under the 'DOCHÁZKA' header whose
            // text is exactly 'GIRITON'.
            if (Params.ExportZam_JenSPoznGiriton)
            {
                cmd = cmd + @" and A.os_cislo IN (select H.os_cislo from poznam_id H, poznam_txt T 
 where H.id_pozn = T.id_pozn 
 and H.hlavicka = 'DOCHÁZKA'  AND T.poznamka = 'GIRITON') ";
            }

            if (osCisla.Count > 0)
            {
                // The validated numbers become an IN clause on A.os_cislo; when the list is empty,
                // no filter is added and every matching employee is read.
                cmd = cmd + " and " + SqlPrikaz.GetINclause("A.os_cislo",osCisla, true);
            }
            cmd = cmd + " order by A.os_cislo";

          

            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("datum_od", System.Data.DbType.Date, DatOd));
            par.Add(new VelmeZo("datum_do", System.Data.DbType.Date, DatDo));

            using (var reader = SqlPrikaz.ExecuteReader(cmd, par))
            {
                while (reader.Read())
                {
                    // Column ordinals follow the select list; a null os_cislo reads as 0 and a
                    // null cislo_pom as -1.
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    Int16 cislo_pom = GetNullOrData.GetInt16(reader, 16, -1);
                    Int32 pocetPP = GetNullOrData.GetInt32(reader, 17, 0);
                    String druhPom = GetNullOrData.GetString(reader, 18, "").Trim();

                    //pokud jde o HPP nebo jediná PP
                    if ((pocetPP<=1) || druhPom =="1")
                    {
                        // A person with one active employment is always exported. With several,
                        // only rows whose druh_pom is '1' pass, so a person holding two
                        // employments of other kinds produces no entry at all.
                        PersonResponse resp = new PersonResponse()
                        {
                            number = _getNumber(os_cislo),
                            lastName = GetNullOrData.GetString(reader, 1, "").Trim(),
                            firstName = GetNullOrData.GetString(reader, 2, "").Trim(),
                            dateOfBirth = F_RodneCislo.DatumNarozeni(GetNullOrData.GetString(reader, 3, "")).ToString(_dateFormat),
                            employmentStartDate = GetNullOrData.GetDateTime(reader, 4)?.ToString(_dateFormat),
                            employmentEndDate = GetNullOrData.GetDateTime(reader, 5)?.ToString(_dateFormat)
                        };
                        string druh_pom = GetNullOrData.GetString(reader, 6, "").Trim();
                        if (!String.IsNullOrEmpty(druh_pom))
                        {
                            resp.employmentContract = Ciselniky.CisDruhPom.GetNazevPom(druh_pom).SafeTrim();
                        }

                        int? typMzdy = GetNullOrData.GetInt32(reader, 7);
                        Price hodinMzda = new Price();
                        decimal? tarif = GetNullOrData.GetDecimal(reader, 8);

                        // Hourly pay is filled only for wage types 1, 2 and 6 with a positive
                        // tariff, using the global currency code. Otherwise an empty Price with
                        // sum 0 and no currency is still attached.
                        if (typMzdy.GetValueOrDefault() == 1 || typMzdy.GetValueOrDefault() == 2 || typMzdy.GetValueOrDefault() == 6)
                        {
                            if (tarif > 0)
                            {
                                hodinMzda.currency = Globals.KodMeny;
                                hodinMzda.sum = tarif.Value;
                            }
                        }
                        resp.hourSalary = hodinMzda;


                        resp.jobPosition = GetNullOrData.GetString(reader, 9).SafeTrim();

                        ///tato verze zatím pouze jeden střediskový znak pro celé období

                        String prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, DateTime.Now.Date);
                        // The department is looked up for today's date rather than for DatOd or
                        // DatDo. It is the only department sent and is stamped with the current
                        // time.
                        DepartmentResponse dep = new DepartmentResponse();
                        dep.entryTimestamp = DateTime.Now.ToString("yyyy-MM-ddThh:mm:ss+00:00");
                        dep.name = prac_str;
                        dep.nameComplete = dep.name;

                        resp.departments = new List<DepartmentResponse>();
                        resp.departments.Add(dep);

                        Address addr = new Address();
                        addr.street = GetNullOrData.GetString(reader, 11).SafeTrim();
                        addr.city = GetNullOrData.GetString(reader, 12).SafeTrim();
                        addr.postalCode = GetNullOrData.GetString(reader, 13).SafeTrim();
                        addr.country = GetNullOrData.GetString(reader, 14).SafeTrim();
                        resp.address = addr;

                        resp.email = Funkce.Pracovnik.GetEmailDoPrace(os_cislo).SafeTrim(); 
                        // An empty e-mail or phone number becomes null, so it is serialized as
                        // null rather than as an empty string.
                        if (resp.email=="")
                        {
                            resp.email = null;
                        }

                        resp.phoneNumber = Funkce.Pracovnik.GetTelefonDoPrace(os_cislo).SafeTrim();

                        if (resp.phoneNumber=="")
                        {
                            resp.phoneNumber =null;
                        }

                        list.entries.Add(resp);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Přidej pracovníka do Giriton systému
        /// </summary>
        /// <param name="pers">pracovník</param>
        public void PostHrUserEmployedOn(PersonRequest pers)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // POSTs the JSON-serialized request to hr/userEmployedOn; any status other than 200
            // throws GiritonAPIZamestnanecException carrying the response.
            string json = serializer.Serialize(pers);
            var client = this.CreateRestClient("hr/userEmployedOn");
            var request = this.CreateRequest(json);


            var response = client.Execute(request);
            var content = response.Content;

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new GiritonAPIZamestnanecException(response);
            }
            
        }



        /// <summary>
        /// Načti pracovníka z Giriton systému
        /// </summary>
        /// <param name="id">identifikátor pracovníka v Giriton systému</param>
        public PersonResponse GetHrPersonId(string id)
        {
            PersonResponse response = new PersonResponse();

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The request is built by CreateRequest, so it is a POST whose body is the serialized
            // empty string, with the id appended to the path.
            string json = serializer.Serialize("");
          
            var client = this.CreateRestClient("hr/person/" + id );
            var request = this.CreateRequest(json);

            var resp = client.Execute(request);
            if (resp.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string cont = resp.Content;
                // Only a 200 response is parsed; every other status throws.
                return (PersonResponse)serializer.Deserialize(cont, typeof(PersonResponse));
            }
            throw new GiritonAPIZamestnanecException(resp);
        }

        public override void Export()
        {
            // Reads all Giriton people page by page. The offset grows by the count actually
            // returned and the loop ends on the first empty page, so 1200 people give pages of
            // 500, 500 and 200, then an empty page at offset 1200.
            int limit = 500;
            int i = 0;

            PersonList list = new PersonList();
            PersonList pracovnici = LoadPersonListFromDb();

            while (true)
            {
                PersonList gir_list = GetHrUsersEmployedBetween(i, limit);
                if (gir_list.entries.Count <= 0)
                {
                    break;
                }
                list.entries.AddRange(gir_list.entries);
                i = i + gir_list.entries.Count;
            }


            // Posting follows the database order; the first failed post throws and leaves the
            // remaining people unsent.
            _najdriRozdily(ref pracovnici, ref list).entries.
                        ForEach(p => PostHrUserEmployedOn((PersonRequest)p));
        }

        private PersonList _najdriRozdily(ref PersonList db_list, ref PersonList gir_list)
        {
            PersonList list = new PersonList();


            for (int i = 0; i < db_list.entries.Count; i++)
            {
                PersonResponse resp = db_list.entries[i];

                // Matching uses os_cislo, which PersonResponse parses from number, so both sides
                // are compared as numbers; if Giriton holds the same number twice, FindIndex takes
                // the first.
                Int32 wh = gir_list.entries.FindIndex(aa => aa.os_cislo == resp.os_cislo);

                if (wh < 0)
                {

                    // A person unknown to Giriton is sent as read from the database, without an
                    // id.
                    list.entries.Add(resp);

                }
                else
                {

                    PersonResponse resp_cil = gir_list.entries[wh];
                    // The database record goes in as resp_cil and the Giriton record as
                    // resp_zdroj, so the database record receives the Giriton values and is
                    // queued.
                    _najdiRozdily(ref resp, ref resp_cil, ref list);

                }
            }

            return list;
        }
        private  void _najdiRozdily(ref PersonResponse resp_cil, ref PersonResponse resp_zdroj, ref PersonList zmeny)
        {
            // PersonResponseCompEditZmeny decides equality; any non-zero result counts as a
            // change.
            if (new PersonResponseCompEditZmeny().Compare(resp_cil, resp_zdroj) != 0)
            {
                copyVlastnostiUnasNeevidovane(resp_cil, resp_zdroj);
                zmeny.entries.Add(resp_cil);
            }
        }

        private  void copyVlastnostiUnasNeevidovane(PersonResponse resp_cil, PersonResponse resp_zdroj)
        {
            // The number is re-formatted from the Giriton record's os_cislo with the current
            // padding width; a null os_cislo becomes 0.
            resp_cil.number = _getNumber(resp_zdroj.os_cislo ?? 0);
            foreach (string prop in PersonVlastnostiUNasNeevidovane)
            {
                PropertyInfo prp = typeof(PersonResponse).GetProperty(prop);
                if (prp != null)
                {
                    // Values are copied by reference, so the outgoing record shares the Giriton
                    // record's tags list.
                    object value = prp.GetValue(resp_zdroj);
                    prp.SetValue(resp_cil, value);
                }
            }
        }


       
        #region Pomocné privátní metody 
        private static String _dateFormat
        {
            get { return "dd.MM.yyyy"; }
        }

        /// <summary>
        /// With width 0 the number is printed as is. Otherwise it is prefixed with width zeros and
        /// cut to Right(width), so width 6 and 123 give '000123'.
        /// </summary>
        private String _getNumber(decimal os_cislo)
        {
            if (Params.ExportZam_PocetCislicVcetnePredrazNul == 0)
            {
                return os_cislo.ToString();
            }

            string nuly = new string('0', Params.ExportZam_PocetCislicVcetnePredrazNul);
                

            return  (nuly +os_cislo.ToString()).Right( Params.ExportZam_PocetCislicVcetnePredrazNul);

        }
        #endregion
    }
}
