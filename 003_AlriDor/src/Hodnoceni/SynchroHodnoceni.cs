/*
 * Rebuilds the list of assessed requirements (hz_hod_pol) for one assessment so that it matches
 * the workplace attributes and the assessment's template. SynchroKompetenci first builds an
 * in-memory target table from two sources: attribute values of the assessment's workplace, then
 * the template's standard items. It then compares the target table with the rows already stored.
 * It deletes stored rows whose text is no longer wanted, inserts missing ones, and aligns points
 * on single matches. Every step is written to the synchronisation log, and the method returns an
 * empty string on success or the error text after an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Web.Services;
using QRCoder;
using static AlriDor.Diagnostics.KSLogPro;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Diagnostics;
using Google.Authenticator;
using static QRCoder.PayloadGenerator;


namespace AlriDor.Hodnoceni
{
    public class SynchroHodnoceni
    {
        /// <summary>
        /// Requirements are matched only by their trimmed text, not by id or order. aSebehodnoceni
        /// equal to 1 makes each newly inserted item be written twice: once with sta_edt 2 and once
        /// with sta_edt 1. The result is "" unless an exception was caught.
        /// </summary>
        public static string SynchroKompetenci(Int32 aIdHodnoceni, Int16 aSebehodnoceni)
        {
            // Every row built or inserted here is tagged with source 5.
            Int16 aZdroj = 5; // zdroj = ATRIBUTY
            // Starts at 0 for the rows built in memory. It becomes 2 at the first insert and keeps
            // that value for all later inserts in the same call.
            Int16 aStaedt = 0;
            String seznamAtributuProvazani;
            String sqlStringKompetence;
            String returnHlaska = "";

            AlriDor.Diagnostics.KSLogProcess KSLogSynchronizace = new Diagnostics.KSLogProcess((KSLogPro.SeznamLogProcesu.HZSynchronizace.GetAttributeOfType<FileNameAttribute>().Value));
            KSLogSynchronizace.WriteLine("Synchronizace KOMPETENCE ZAČÁTEK. Datum a čas: " + DateTime.Now.ToString());

            try
            {
                sqlStringKompetence = "SELECT id,idp,pc,pozadavek,body_poz,body_obd,zdroj,sta_edt,os_cislo,flag1,poznamka,id_poznamky,vaha";
                sqlStringKompetence = sqlStringKompetence + " FROM hz_hod_pol";
                sqlStringKompetence = sqlStringKompetence + " WHERE idp = " + aIdHodnoceni;
                // Current stored items of the assessment; this table is both compared against and
                // extended as inserts happen.
                DataTable dtHodNaC_source = SqlPrikaz.ExecuteCommand(sqlStringKompetence);

                // najít seznam atributů, které mají být provázány
                DataTable dtHodNaC_target = dtHodNaC_source.Clone();
                List<Int16> listDdwOsobVlast = new List<Int16>();

                // Collects the numbers of attributes whose dddw starts with dddw_osobvlast; the
                // second query below appends attributes linked to them through propojeno_s.
                sqlStringKompetence = "SELECT cis_atributu FROM atributy where dddw like 'dddw_osobvlast%' order by cis_atributu";
                IDataReader drKompetence = null;
                drKompetence = SqlPrikaz.ExecuteReader(sqlStringKompetence);
                while (drKompetence.Read())
                {
                    listDdwOsobVlast.Add(GetNullOrData.GetInt16(drKompetence, "cis_atributu", 0));
                }

                // Builds the comma-separated list for the IN clause, e.g. numbers 12 and 15 give
                // "12, 15".
                seznamAtributuProvazani = string.Join(", ", listDdwOsobVlast.ToArray());
                sqlStringKompetence = "select cis_atributu from atributy where propojeno_s in (" + seznamAtributuProvazani + ")";
                drKompetence = SqlPrikaz.ExecuteReader(sqlStringKompetence);
                while (drKompetence.Read())
                {
                    listDdwOsobVlast.Add(GetNullOrData.GetInt16(drKompetence, "cis_atributu", 0));
                }


                DateTime? dPredel = DateTime.MinValue;
                Int32 idPM = 0;
                Int32 idSablona = 0;
                sqlStringKompetence = "SELECT a.datum, a.id_pracmista, b.id_sablona FROM hz_hod_hla a, hz_akce_plan b";
                sqlStringKompetence = sqlStringKompetence + " WHERE a.id = " + aIdHodnoceni + " and a.id_ha = b.id";
                IDataReader dataReader = null;
                dataReader = SqlPrikaz.ExecuteReader(sqlStringKompetence);

                // Only the first row is read; if the assessment or its plan is not found, the
                // workplace id and template id stay 0.
                if (dataReader.Read())
                {
                    dPredel = GetNullOrData.GetDateTime(dataReader, "datum", DateTime.MinValue);
                    idPM = GetNullOrData.GetInt32(dataReader, "id_pracmista", 0);
                    idSablona = GetNullOrData.GetInt32(dataReader, "id_sablona", 0);
                }

                List<Int32> idPMList = new List<Int32>();
                idPMList.Add(idPM);

                // Passes the single workplace id, the collected attribute numbers and today's
                // date, and uses the returned AtributyList below.
                PracovniMista.PracMistAtrib pmAtributList = new PracovniMista.PracMistAtrib(idPMList, listDdwOsobVlast, null, DateTime.Now.Date);

                // Running position number shared by attribute rows and template rows, so template
                // items continue after the attribute items, e.g. 3 attributes give pc 1..3 and the
                // template rows then start at 4.
                Int32 newPC = 1;
                // Only attributes with no IdProvazani become requirements; attributes pointing at
                // them through IdProvazani supply their points and weight.
                foreach (PracovniMista.StrPracmistoVlastnost vlastnostPM in pmAtributList.AtributyList.FindAll(x => x.IdProvazani == null))
                {
                    // Dependents are ordered by Cislo: the first gives the points and the second
                    // gives the weight, and any further ones are ignored. For example, dependents
                    // with Cislo 3 = "4" and Cislo 7 = "2" give body_poz 4 and vaha 2.
                    List<PracovniMista.StrPracmistoVlastnost> dependentVlastnostList = pmAtributList.AtributyList.FindAll(x => x.IdProvazani == vlastnostPM.Id).OrderBy(x => x.Cislo).ToList();
                    short dependentILoop = 0;
                    short dependentIValue = 0;
                    // Defaults: without dependents the item gets 0 points and weight 1.
                    // Convert.ToInt16 throws on a non-numeric value, which ends in the catch
                    // block.
                    short dependentIWeight = 1;
                    foreach (PracovniMista.StrPracmistoVlastnost dependentVlastnost in dependentVlastnostList)
                    {
                        dependentILoop++;
                        switch (dependentILoop)
                        {
                            case 1:
                                dependentIValue = Convert.ToInt16(dependentVlastnost.Hodnota);
                                break;
                            case 2:
                                {
                                    dependentIWeight = Convert.ToInt16(dependentVlastnost.Hodnota);
                                    break;
                                }
                        }
                    }

                    DataRow drNew;
                    drNew = dtHodNaC_target.NewRow();

                    drNew["id"] = 0;
                    drNew["idp"] = aIdHodnoceni;
                    drNew["pc"] = newPC++;
                    drNew["pozadavek"] = vlastnostPM.Hodnota.Trim();
                    drNew["body_poz"] = dependentIValue;
                    drNew["zdroj"] = aZdroj;
                    drNew["sta_edt"] = aStaedt;
                    drNew["os_cislo"] = 0;
                    drNew["vaha"] = dependentIWeight;

                    dtHodNaC_target.Rows.Add(drNew);
                }

                // teď případně standardní kompetence ze šablony
                sqlStringKompetence = "SELECT pc,pozadavek,body_poz,popis,poznamka,vaha FROM hz_sab_pol WHERE idp = " + idSablona;
                // Template items copy their points and weight as stored in hz_sab_pol; the
                // template id 0 from a missing header simply yields no rows.
                foreach (DataRow dr in SqlPrikaz.ExecuteCommand(sqlStringKompetence).Rows)
                {
                    DataRow drNew;
                    drNew = dtHodNaC_target.NewRow();

                    drNew["id"] = 0;
                    drNew["idp"] = aIdHodnoceni;
                    drNew["pc"] = newPC++;
                    String sPozadavkek = dr["pozadavek"].ToString();
                    String sPozadavekT = dr["pozadavek"].ToString().Trim();
                    drNew["pozadavek"] = sPozadavkek;
                    drNew["pozadavek"] = sPozadavekT;
                    drNew["pozadavek"] = dr["pozadavek"].ToString().Trim();
                    drNew["body_poz"] = dr["body_poz"];
                    drNew["zdroj"] = aZdroj;
                    drNew["sta_edt"] = aStaedt;
                    drNew["os_cislo"] = 0;

                    drNew["vaha"] = dr["vaha"];

                    dtHodNaC_target.Rows.Add(drNew);
                }

                // ted by se mělo aktualizovat dtHodNaC_source o nově nalezené záznamy přes insert

                // nejprve vyhoď všechny, které nejsou
                foreach (DataRow drNew in dtHodNaC_source.Rows)
                {
                    Int32? iId = GetNullOrData.GetInt32(drNew["id"]);
                    Int32? iIdP = GetNullOrData.GetInt32(drNew["idp"]);
                    String sPozadavek = GetNullOrData.GetString(drNew["pozadavek"]);


                    // DataTable.Select filter: single quotes inside the text are doubled so the
                    // string literal in the expression stays valid.
                    Int32 iFound = dtHodNaC_target.Select("pozadavek = '" + sPozadavek.Trim().Replace("'", "''") + "'").Count();
                    if (iFound < 1)
                    {
                        ParametryPrikazu prmtrs = new ParametryPrikazu()
                        {
                            new VelmeZo("id", DbType.Int32, iId)
                        };
                        sqlStringKompetence = "DELETE FROM hz_hod_pol WHERE id=@id";
                        Int32 rowAffected = SqlPrikaz.ExecuteNonQuery(sqlStringKompetence, true, prmtrs);
                        KSLogSynchronizace.WriteLine("Idp: " + iIdP.ToString() + " Id kompetence: " + sPozadavek + " Vymazáno: " + rowAffected.ToString());
                    }
                }

                // přidám chybějící a případně aktualizuji body, když je to stejné
                foreach (DataRow drNew in dtHodNaC_target.Rows)
                {
                    Int32? iId = GetNullOrData.GetInt32(drNew["id"]);
                    Int32? iIdP = GetNullOrData.GetInt32(drNew["idp"]);
                    Int32? iPc = GetNullOrData.GetInt32(drNew["pc"]);
                    String sPozadavek = GetNullOrData.GetString(drNew["pozadavek"]);
                    Int32? iBodyPoz = GetNullOrData.GetInt32(drNew["body_poz"]);
                    Int32? iVaha = GetNullOrData.GetInt32(drNew["vaha"]);


                    Decimal? dOsCislo = 0;
                    DataRow[] dr = dtHodNaC_source.Select("pozadavek = '" + sPozadavek.Trim().Replace("'", "''") + "'");
                    Int32 iFound = dr.Count();
                    if (iFound < 1)
                    {
                        aStaedt = 2;

                        sqlStringKompetence = "INSERT INTO hz_hod_pol (id,idp,pc,pozadavek,body_poz,zdroj,sta_edt,os_cislo,vaha)";
                        sqlStringKompetence = sqlStringKompetence + " VALUES({0}, @idp, @pc, @pozadavek, @body_poz, @zdroj, @sta_edt, @os_cislo, @vaha)";

                        ParametryPrikazu prms = new ParametryPrikazu()
                        {
                            new VelmeZo("idp", DbType.Int32, iIdP),
                            new VelmeZo("pozadavek", DbType.String, sPozadavek),
                            new VelmeZo("pc", DbType.String, iPc),
                            new VelmeZo("body_poz", DbType.Int32, iBodyPoz),
                            new VelmeZo("zdroj", DbType.Int32, aZdroj),
                            new VelmeZo("sta_edt", DbType.Int16, aStaedt),
                            new VelmeZo("os_cislo", DbType.Decimal, dOsCislo),
                            new VelmeZo("vaha", DbType.Int32, iVaha)
                        };

                        // The returned value is used as the new row's id in the in-memory copy.
                        Int32 iIdInserted = SqlPrikaz.InsertWithSerial(sqlStringKompetence, "hz_hod_pol", "id", true, prms);

                        // připraví a doplní do kopie
                        DataRow drTargetP;
                        drTargetP = dtHodNaC_source.NewRow();

                        drTargetP["id"] = iIdInserted;
                        drTargetP["idp"] = iIdP;
                        drTargetP["pozadavek"] = sPozadavek;
                        drTargetP["pc"] = iPc;
                        drTargetP["body_poz"] = iBodyPoz;
                        drTargetP["zdroj"] = aZdroj;
                        drTargetP["sta_edt"] = aStaedt;
                        drTargetP["os_cislo"] = dOsCislo;

                        drTargetP["vaha"] = iVaha;

                        // Adding the inserted row to the source table makes a later target item
                        // with the same text find it, so the same text is not inserted twice in
                        // one run.
                        dtHodNaC_source.Rows.Add(drTargetP);

                        // pokud je to KOMPETENCE typu 360, pak to samé provádím i u nadřízeného
                        if (aSebehodnoceni == 1)
                        {
                            // Index 5 is the sta_edt parameter, so the second row differs from the
                            // first only in sta_edt = 1. Because two rows with this text now exist
                            // in the source table, a later identical text counts 2 and falls into
                            // neither branch.
                            prms[5].HodnotaParametru = 1;
                            sqlStringKompetence = "INSERT INTO hz_hod_pol (id,idp,pc,pozadavek,body_poz,zdroj,sta_edt,os_cislo,vaha)";
                            sqlStringKompetence = sqlStringKompetence + " VALUES({0}, @idp, @pc, @pozadavek, @body_poz, @zdroj, @sta_edt, @os_cislo, @vaha)";

                            iIdInserted = SqlPrikaz.InsertWithSerial(sqlStringKompetence, "hz_hod_pol", "id", true, prms);
                            drTargetP = dtHodNaC_source.NewRow();

                            drTargetP["id"] = iIdInserted;
                            drTargetP["idp"] = iIdP;
                            drTargetP["pozadavek"] = sPozadavek;
                            drTargetP["pc"] = iPc;
                            drTargetP["body_poz"] = iBodyPoz;
                            drTargetP["zdroj"] = aZdroj;
                            drTargetP["sta_edt"] = aStaedt;
                            drTargetP["os_cislo"] = dOsCislo;
                            drTargetP["vaha"] = iVaha;

                            dtHodNaC_source.Rows.Add(drTargetP);
                        }
                    }
                    else if (iFound == 1)
                    {
                        // Exactly one stored row matches; its body_poz is set to the target value
                        // when they differ. The assignment changes the in-memory DataRow; no
                        // statement in this method sends it to the database.
                        foreach (DataRow drTarget in dr)
                        {
                            Int32? iBodyPOzAkt = GetNullOrData.GetInt32(drTarget["body_poz"]);
                            if (iBodyPOzAkt != iBodyPoz)
                            {
                                drTarget["body_poz"] = iBodyPoz;
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                String logovaciZprava = ex.Message;
                logovaciZprava = ex.InnerException?.Message;
                // The text is logged and returned to the caller. Deletes and inserts made before
                // the exception are not undone here.
                String HlaskaNaWeb = "Při exportu číselníku cílů došlo k výjimce: " + ex.Message + " Upřesnění: " + ex.InnerException?.Message;
                KSLogSynchronizace.WriteLine(HlaskaNaWeb);
                returnHlaska = HlaskaNaWeb;
            }
            finally
            {
                // Runs after success and after a caught exception, so every run's log has a
                // closing line.
                KSLogSynchronizace.WriteLine("Synchronizace KOMPETENCE KONEC. Datum a čas: " + DateTime.Now.ToString());
            }
            return returnHlaska;
        }
    }
}
