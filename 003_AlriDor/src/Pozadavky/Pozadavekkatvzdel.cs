/*
 * Handles workflow requests of type "katvzdel", in which an employee asks for an activity whose
 * catalogue number is stored as a workflow value under one fixed key. CreatePozadavek writes the
 * header, body and that value, runs the first process step and commits all of it as one unit.
 * Retrieve reads the request back into a one-row DataTable. PovolenoZadat decides whether a new
 * request for the same number may be entered. The action list exposes zapsat and smazat, which add
 * or remove the matching pozadav_funk row, and Delete also removes that row before the generic
 * delete runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Ciselniky;

namespace AlriDor.Pozadavky
{
    public class Pozadavekkatvzdel : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Key of the catalogue number in workfl_hodnoty; creation, reading, text building, mail,
        /// zapsat and both duplicate checks all use it, so changing it hides the values of existing
        /// requests.
        /// </summary>
        private static string _key_sko_cisl_cislo = "sko_cisl_cislo";

        public Pozadavekkatvzdel()
        {
        }

        public Pozadavekkatvzdel(int id_poz) :base(id_poz)
        {
           
        }
        #region akce
        /// <summary>
        /// Gets the employment relation valid today and inserts the header, which returns the new
        /// id and fills stav by ref. It then inserts the body and saves the number. The body's
        /// deadline is 14 days after today, so a request created on the 1st is due on the 15th. Any
        /// exception rolls back and is rethrown, so no partial request stays behind.
        /// </summary>
        public static void CreatePozadavek(Decimal os_cislo, string cislo_aktivity)
        {
            try
            {  
                short cislo_pom;
                Decimal os_cis = os_cislo;
                Prac_pom.Platny_Pomer_Den(os_cis, DateTime.Now.Date, out cislo_pom);               
                string stav = string.Empty;
                int? next_od = null;
                // stav is filled here and handed to KrokProcesu below as the starting state of the
                // first step.
                int id_poz_insert = Workfl_hl_insert("katvzdel", os_cislo, cislo_pom, "workfl_body", ref stav, ref next_od);
                Str_workfl_body struk_body = new Str_workfl_body();
                struk_body.id_poz = id_poz_insert;
                struk_body.vyridit_do = DateTime.Now.Date.AddDays(14);
                struk_body.datum = DateTime.Now.Date;
                struk_body.verze = 1;
                struk_body.obdobi = Globals.AktObdobi;
                struk_body.zapsal = Globals.OsCislo;
                workfl_body.Insert(struk_body);
                workfl_hodnoty.Save(id_poz_insert, _key_sko_cisl_cislo, cislo_aktivity);
                // Runs before Commit, so a failure in the process step also ends in the catch and
                // rolls back the inserted header, body and value.
                WorkflowProces.KrokProcesu(id_poz_insert, stav, 0);
                AlriDor.Data.SqlPrikaz.Commit();
                   
            }
            catch
            {
                AlriDor.Data.SqlPrikaz.Rollback();
                throw ;
            }
        }

        /// <summary>
        /// Defines the columns first so the table has its shape even when nothing matches. Only the
        /// first reader row is copied, so the result has zero or one row. Body and process rows
        /// marked archived, and process rows in state 'diskuse', are excluded by the query.
        /// </summary>
        public static DataTable Retrieve(int id_pozadavku) 
        {
            WorkflowStavy WorkStav = new WorkflowStavy(id_pozadavku);
            // definice tabulky
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(Decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("text_osve", typeof(string));
            // The values below are read by ordinal: 0 id_poz, 1 os_cislo, 5 obdobi, 6 body datum,
            // 7 duvod, 8 stav, 9 process datum, 10 zapsal, 11 vyridit_do, 12 faze, 13 cislo_pom.
            // Reordering the select list shifts every mapping.
            string cmdtext = @"
select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, obdobi,  workfl_body.datum, workfl_body.duvod, 
 workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,
vyridit_do, faze, workfl_hl.cislo_pom
 from workfl_hl, workfl_body, workfl_proc 
 where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz 
 and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and (workfl_proc.stav<>'diskuse') 
 and workfl_hl.id_poz=" + SqlPrikaz.ValueToString( id_pozadavku) ;
            IDataReader dr = null;
            try
            {
                 dr = SqlPrikaz.ExecuteReader(cmdtext);
                    if (dr.Read())
                    {
                        Decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, (Decimal)0);
                        DateTime obdobi = GetNullOrData.GetDateTime(dr, 5, new DateTime());
                        DataRow row = dt.Rows.Add();
                        row["id_poz"] =GetNullOrData.GetDbInt32(dr, 0); 
                        row["os_cislo"] = os_cislo;
                        row["typ"] = GetNullOrData.GetDbString(dr, 2); 
                        row["agenda"] = GetNullOrData.GetDbString(dr, 3);
                        row["verze"] = GetNullOrData.GetDbInt32(dr, 4); 
                        row["obdobi"] = obdobi;
                        row["datum"] = GetNullOrData.GetDbDateTime(dr, 6); 
                        row["duvod"] =GetNullOrData.GetDbString(dr, 7);
                        row["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 11);
                        row["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 9);
                        // The person shown as having handled the request is the one who recorded
                        // the process row (column 10), converted to a name.
                        row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(dr, 10).Value);
                    // A NULL relation number is stored as -1 rather than DBNull.
                    short cislo_pom = GetNullOrData.GetInt16(dr, 13, -1);
                    row["cislo_pom"] = cislo_pom;

                    string cislo = workfl_hodnoty.GetString(id_pozadavku, _key_sko_cisl_cislo);
                    
                    string textOsve = CisSkoCisl.TextOsve(cislo);
                    // Both columns are filled only when the number and its catalogue text are
                    // non-empty; otherwise both stay DBNull together.
                    if (!string.IsNullOrEmpty(cislo) && !string.IsNullOrEmpty(textOsve))
                    { 
                        row["cislo"] = cislo;
                        row["text_osve"] = textOsve;
                    }
                 

                    Int32 faze = GetNullOrData.GetInt32(dr, 12, 0);
                    row["faze"] = faze;
                    // The state text depends on the raw state and the phase; a NULL phase counts
                    // as 0 here and in the faze column.
                    row["stav"] = WorkStav.GetStavText(GetNullOrData.GetString(dr, 8), faze);



                }
            }
            finally
            {
                // Runs on success and on exception, so the reader is always closed and disposed
                // once it has been opened.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }
            return dt;
        }

        #endregion


        #region public

        /// <summary>
        /// Returns false for a null or empty number. Otherwise it returns true only if neither
        /// check finds a match for this employee and the trimmed number.
        /// </summary>
        public static bool PovolenoZadat(string cislo, decimal os_cislo) 
        {
            if ( string.IsNullOrEmpty(cislo))
            {
                return false;
            }
            cislo = cislo.Trim();
            // First check: a katvzdel request with the same number whose live process row has
            // sys_stav 'r' or 'n' blocks a new one. Finished requests in other states do not
            // block.
            string cmdtext = @" select count(*)  from workfl_hl, workfl_proc, workfl_hodnoty H where workfl_hl.os_cislo = @os_cislo 
 and workfl_hl.typ='katvzdel' 
 and H.id_poz=workfl_hl.id_poz 
 and H.klic=@klic and H.hodnota=@cislo_skol 
 and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and (workfl_proc.stav<>'diskuse') 
 and workfl_proc.sys_stav in('r', 'n')"; // rozpracovaný nebo neřešený
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("klic", DbType.String, _key_sko_cisl_cislo),
                new VelmeZo("cislo_skol", DbType.String, cislo),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };
            int existuje = SqlPrikaz.ExecuteScalar<int>(cmdtext, 0, ref parametry);
            if (existuje > 0)
                return false;
            // a ještě ne v seznamu katalogů vzdělávání
            cmdtext = @"select count(*)  from pozadav_funk  where (datum_od<=@datum or datum_od is null) and (datum_do>=@datum or datum_do is null) 
 and os_cislo=@os_cislo  and c_skol=@skol";
            parametry = new ParametryPrikazu()
            {
                new VelmeZo("datum", DbType.Date, DateTime.Now.Date),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("skol", DbType.String, cislo)
            };
            existuje = SqlPrikaz.ExecuteScalar<int>(cmdtext, 0, ref parametry);
            return (existuje == 0);
        }
        /// <summary>
        /// This request type reports no phases.
        /// </summary>
        public override int pocFazi()
        {
            return 0;
        }

        /// <summary>
        /// Resolves the stored number to its catalogue text by joining on sko_cisl.cislo, then
        /// trims the result.
        /// </summary>
        public override String BuildPozadavekText(int id_poz)
        {
            
            string cmd = "SELECT C.text_osve " +
                  "  FROM sko_cisl C, workfl_hodnoty H " +
                  " where  H.klic = @klic and H.id_poz = @id_poz " +
                  " and H.hodnota = C.cislo ";
            ParametryPrikazu parametry = new ParametryPrikazu()
               {
                   new VelmeZo("klic", DbType.String, _key_sko_cisl_cislo),
                   new VelmeZo("id_poz", DbType.Int32, id_poz)
               };
            return SqlPrikaz.ExecuteScalar<string>(cmd, ref parametry).SafeTrim();
        }

        /// <summary>
        /// Translates the resource placeholders and builds the subject from entries 0 and 1. Event
        /// and detail depend on sys_stav: 'n' uses the "new" texts, 'o' the approval texts (4 and
        /// 6), and 's' the rejection texts (5 and 7). A state containing "diskuse" is handled next,
        /// and any other state leaves the event empty.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            subject = "";
            string[] roz_text = new string[12] 
                                              {"[%KS Portál%]",
                                              "[%Žádost o schválení vzdělávací aktivity%]",
                                              "[%Žádám o schválení%]",
                                              "[%Nový%]",
                                              "[%Schválení požadavku%]",
                                              "[%Zamítnutí požadavku%]",
                                              "[%byla schválena%]",
                                              "[%byla zamítnuta%]",
                                              "[%_Diskuse%]",
                                              "[%Žádost o aktivitu z katalogu vzdělávání%]",
                                              null,
                                              null
                                              };

            for (int i = 0; i < roz_text.Length; i++)
            {
                roz_text[i] = Obecne.ReadGlobalResource.ZmenaTextu(roz_text[i]);
            }
            subject = roz_text[0] + "-" + roz_text[1];
            TMailBody mailBody = new TMailBody(roz_text[1], poz.Hlavicka.os_cislo);
            string predmet = poz.TeloPozadavku.obdobi.ToString("MM/yyyy");
            string cislo = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, _key_sko_cisl_cislo);
             string osve_text = CisSkoCisl.TextOsve(cislo);
            
          // Request line is number and text joined by a hyphen, e.g. number "12" with text
          // "Course" gives "12-Course".
          string  predmet1 = cislo + "-" + osve_text;
          mailBody.Pozadavek = predmet1;
            if (poz.ProcesStav.sys_stav == "n")
            {
                mailBody.Udalost = roz_text[3];
                mailBody.Detail = roz_text[9] + ": " +predmet1+ " " + roz_text[2];
            }
            else if (poz.ProcesStav.sys_stav == "o")
            {
                mailBody.Udalost = roz_text[4];
                mailBody.Detail = roz_text[9] + ": " +predmet1+ " " + roz_text[6] + ".";
            }
            else if (poz.ProcesStav.sys_stav == "s")
            {
                mailBody.Udalost = roz_text[5];
                mailBody.Detail = roz_text[9] + ": " +predmet1 + " " + roz_text[7] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                mailBody.Udalost = roz_text[10];
                string text = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(text))
                    text = "";
                mailBody.Detail = roz_text[9] + " " + roz_text[8] + ": " + text;
            }
            else
                mailBody.Udalost = "";
            // Evaluated apart from the chain above. Discussion mails get "!" as the note, and all
            // others get the reason from the live body row, or an empty string.
            if (poz.ProcesStav.stav.Contains("diskuse"))
            {
                mailBody.Poznamka = "!";
            }
            else
            {
                string text = SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)","");
                if (string.IsNullOrEmpty(text))
                    text = "";
                mailBody.Poznamka = text;
            }
            return mailBody;
        }

        #endregion

        /// <summary>
        /// Inserts a druh 1 row linked to the request by id_zadosti, with insertion date and
        /// datum_od both today and no datum_do. Such a row is open-ended, so it blocks
        /// PovolenoZadat's second check for this employee and number.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz) 
        {
            string cislo = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, _key_sko_cisl_cislo);
            string cmdtext = @"insert into pozadav_funk (c_skol, os_cislo, datum_vlozeni,druh, id_zadosti, datum_od)
 values(@c_skol, @os_cislo, @datum,@druh, @id_zadosti, @datum_od)";
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("c_skol", DbType.String, cislo),
                new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo),
                new VelmeZo("datum", DbType.Date, DateTime.Now.Date),
                new VelmeZo("druh", DbType.Int32,(int)1),
                new VelmeZo("id_zadosti", DbType.Int32,poz.Hlavicka.id_poz),
                new VelmeZo("datum_od", DbType.Date, DateTime.Now.Date)
            };
            SqlPrikaz.ExecuteNonQuery(cmdtext, true, parametry);
            
        }
        /// <summary>
        /// Removes what zapsat inserted for this request and employee.
        /// </summary>
        public void smazat(object sender, Str_pozadavek poz)
        {
            _smazat_pozadav_funk(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo);            
        }
        #region Delete

        /// <summary>
        /// The header is loaded first to get the employee number, and pozadav_funk is cleaned
        /// before base.Delete. Deleting the base records first would leave no header to read.
        /// </summary>
        public override  void Delete(long poz_id)
        {
             //smaž stávající funkci
            workfl_hl hl = new workfl_hl();
            Str_workfl_hl hlStr = hl.NaplnStrukturu((int)poz_id);
            _smazat_pozadav_funk((int)poz_id, hlStr.os_cislo);
            base.Delete(poz_id); // na konec

        }
        #endregion
        #region properties
        /// <summary>
        /// Returns the two type-specific exe actions first, followed by every action of the base
        /// class.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                List<Str_workfl_akce> res = new List<Str_workfl_akce>()
                { new Str_workfl_akce()
        
                      { Typ = Workfl_akce_typy.exe,
                          Akce = "zapsat"
                      },
                  new Str_workfl_akce()
                      {
                          Typ = Workfl_akce_typy.exe,
                          Akce = "smazat"
                      }
                  
                       
                };
                res.AddRange(base.PropertiesAkce);
                return res;
            }
        } 
        #endregion
        #region private

        /// <summary>
        /// Deletes only druh 1 rows tied to this request id and employee. Rows of other kinds or of
        /// other requests are left as they are.
        /// </summary>
        private void _smazat_pozadav_funk(int id_poz, decimal os_cislo)
        {
            
            string cmdtext = @"delete from pozadav_funk where id_zadosti=@id_poz and druh=1 and os_cislo=@os_cislo";
            ParametryPrikazu parametry = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo) 
                
            };
            SqlPrikaz.ExecuteNonQuery(cmdtext, true, parametry);
        }
        #endregion
    }
}
