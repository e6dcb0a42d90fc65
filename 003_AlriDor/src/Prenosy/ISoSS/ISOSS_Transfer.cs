/*
 * Records ISoSS batch transfers in the database. Every export or result becomes one isoss_prenos
 * row, and under it one isoss_prenos_info row per employee or measure sharing that row's id; an
 * export's XML is also stored as an info_blob row first. Both SaveExport and SaveResult run inside
 * SqlPrikaz's transaction. On failure they roll back, delete any rows already written under the
 * new ids, commit, and rethrow with the message only. Reader methods query isoss_prenos by
 * external batch id and type, and summarise a list of pending changes into a coloured status
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Drawing;

namespace AlriDor.Prenosy.ISoSS
{
   public class ISoSS_Transfer
   {
      /// <summary>
      /// Codes stored in the zpusob and typ columns. The export and result codes are defined twice
      /// under separate names, one for isoss_prenos.typ and one for isoss_prenos_info.typ.
      /// </summary>
      private const string _METOD_BATCH = "D";
      private const string _METOD_WEBSERVICES = "WS";
      private const string _TYP_EXPORT = "E";
      private const string _TYP_RESULT = "V";
      private const string _TYP_REMOVE = "X";
      private const string _TYP_ISOSS_EXPORT = "E";
      private const string _TYP_ISOSS_RESULT = "V";
      /// <summary>
      /// The pouziti value written with each stored XML file. SaveExport's cleanup uses it to
      /// delete only that blob.
      /// </summary>
      private const short _POUZITI_BLOB_ISOSS_XML_SOUBOR = 62;
      private const string _FORMAT_SOUBORU = "xml";
      /// <summary>
      /// Priority thresholds for GetInfoAboutStateOfTransfer: 1 and 2 are single states, and values
      /// from 3 up to but not including 100 count as ready for export.
      /// </summary>
      private const int _ID_ISOSS_PRIORITA_CHYBNY_RESULT = 1;
      private const int _ID_ISOSS_PRIORITA_NO_RESULT = 2;
      private const int _ID_ISOSS_PRIORITA_NO_DATA = 100;

      /// <summary>
      /// Enum values not listed in the switches leave an empty code. The id column is left as the
      /// {0} text for SqlPrikaz.InsertWithSerial, whose return value is passed back as the new
      /// row's id. The date is formatted with DateTimeToString17 and then quoted, and a null
      /// aIdBlob goes through IntToDbString.
      /// </summary>
      public static int SaveToISoSSPrenos(Modul aModul, string aEDruh, int aIdExt, string aIdZprava, DateTime aDate, string aState,
          TransferMethod aMethod, TransferType aType, int? aIdBlob = null)
      {
         string method = "";
         switch (aMethod)
         {
            case TransferMethod.Batch:
               method = _METOD_BATCH;
               break;
            case TransferMethod.WebServices:
               method = _METOD_WEBSERVICES;
               break;
         }

         string type = "";
         switch (aType)
         {
            case TransferType.Export:
               type = _TYP_EXPORT;
               break;
            case TransferType.Result:
               type = _TYP_RESULT;
               break;
            case TransferType.Remove:
               type = _TYP_REMOVE;
               break;
         }

         string prikaz = @"INSERT INTO isoss_prenos (id, id_ext, modul, druh, id_zprava, datum_cas, status, zpusob, typ, id_blob) VALUES"
                          + "({0}, " + aIdExt.ToString() + ", " + aModul.ToDbValue() + ", " + aEDruh.StringToDbString() 
                          + ", " + aIdZprava.StringToDbString() + ", " 
                          + F_DateTime.DateTimeToString17(aDate).StringToDbString() + ", " + aState.StringToDbString() + ", " 
                          + method.StringToDbString() + ", " + type.StringToDbString() + ", " + aIdBlob.IntToDbString() + ")";
         
         return SqlPrikaz.InsertWithSerial(prikaz, "isoss_prenos", "id", true);
      }

      /// <summary>
      /// Writes one export info row per item, all under the parent id aId, which is why cleanup can
      /// delete them with a single "WHERE id =". The item's osCislo is cast to decimal, so a null
      /// value throws. The method returns 1 no matter how many rows were written.
      /// </summary>
      private static int _SaveToISoSSPrenosInfo(int aId, string aState, List<ExportData> aData)
      {
         foreach (var data in aData) 
         {
            _SaveToISoSSPrenosInfo(aId, data.a_Id, _TYP_ISOSS_EXPORT, data.e_Cislo, data.e_Klic,
                                data.e_Status, data.e_Tabulka, data.e_Sloupec, data.e_Podminka, (decimal)data.osCislo, 
                                    data.cisloPom, data.evidCislo, null, null);
         }

         return 1;      
      }

      /// <summary>
      /// Inserts a single isoss_prenos_info row. Strings and the nullable short are converted
      /// through the extension methods, while the int and decimal values are inlined with ToString.
      /// </summary>
      private static int _SaveToISoSSPrenosInfo(int aId, int aDbArchId, string aTyp, int aCislo, string aKlic, string aStatus, 
          string aTabulka, string aSloupec, string aPodminka, decimal aOsCislo, short? aCisloPom, string aZamIdExt, string aText, string aHlaseniTypMax) 
      {
         string prikaz = @"INSERT INTO isoss_prenos_info (id, id_dbarch, typ, cislo, klic, status, tabulka, sloupec, podminka, os_cislo, 
                                       cislo_pom, zam_id_ext, text, hlaseni_typmax) VALUES" 
                          + "(" + aId.ToString() + ", " + aDbArchId.ToString() + ", " + aTyp.StringToDbString() + ", " + aCislo.ToString() + " ," 
                          + aKlic.StringToDbString() + ", " + aStatus.StringToDbString() + ", " + aTabulka.StringToDbString() + ", " 
                          + aSloupec.StringToDbString() + ", " + aPodminka.StringToDbString() + ", " 
                          + aOsCislo.ToString() + ", " + aCisloPom.ShortToDbString() + ", " 
                          + aZamIdExt.StringToDbString() + ", " + aText.StringToDbString() + ", " + aHlaseniTypMax.StringToDbString() + ")";
                            
         return SqlPrikaz.ExecuteNonQuery(prikaz, true);
      }

      /// <summary>
      /// Dispatches on the concrete result type, and any other object writes nothing. Each
      /// employee's source table, column, condition and numbers come from
      /// ISoSS_Data.GetDataISoSSPrenosInfo, looked up with TransferType.Export because the rows
      /// being matched were written by the export.
      /// </summary>
      private static int _SaveToISoSSPrenosInfo(int aId, string aIdExt, object aData) 
      {
         int idDbArch;
         string tabulka, sloupec, podminka;
         decimal osCislo;
         short? cisloPom;

         if (aData is DavkaZamestnanecZalozeniVysledek)
         {
            foreach (var zam in ((DavkaZamestnanecZalozeniVysledek)aData).ZamestnanecZalozeniVysledek)
            {
               ISoSS_Data.GetDataISoSSPrenosInfo(TransferType.Export, aIdExt, zam.Cislo, null, out tabulka,
                  out sloupec, out podminka, out osCislo, out cisloPom, out idDbArch);
               _SaveToISoSSPrenosInfo(aId, idDbArch, _TYP_ISOSS_RESULT, zam.Cislo, null, null, tabulka,
                   sloupec, podminka, osCislo, cisloPom, zam.Id, zam.Text, zam.HlaseniTypMax);
            }
         }
         else if (aData is DavkaZamestnanecZmenaVysledek)
         {
            foreach (var zam in ((DavkaZamestnanecZmenaVysledek)aData).ZamestnanecZmenaVysledek)
            {
               // Change rows get a key built from the measure's kind, reason and effective date.
               // The date cast throws if OpatreniUcinnostDatum is null.
               string kod = ISoSS_Data.GetKey(zam.OpatreniDruh, zam.OpatreniDuvod, (DateTime)zam.OpatreniUcinnostDatum);
               ISoSS_Data.GetDataISoSSPrenosInfo(TransferType.Export, aIdExt, zam.Cislo, zam.Id, out tabulka,
               out sloupec, out podminka, out osCislo, out cisloPom, out idDbArch);
               _SaveToISoSSPrenosInfo(aId, idDbArch, _TYP_ISOSS_RESULT, zam.Cislo, kod, null, tabulka, sloupec,
                   podminka, osCislo, cisloPom, zam.Id, zam.Text, zam.HlaseniTypMax);
            }
         }

         return 1;
      }

      /// <summary>
      /// idInfoBlob starts null and is filled through the ref argument by SaveByteToInfoBlob. A
      /// null return means no id was assigned.
      /// </summary>
      private static int? _SaveXMLToInfoBlob(byte[] aXml)
      {
         int? idInfoBlob = null;
         decimal id = 0;

         SqlPrikaz.SaveByteToInfoBlob(ref idInfoBlob, id, null, _POUZITI_BLOB_ISOSS_XML_SOUBOR, null, null, aXml, true, null, null, _FORMAT_SOUBORU, true);

         return idInfoBlob;
      }

      

      /// <summary>
      /// Order matters: the blob is saved first so its id can go into the isoss_prenos row, and the
      /// info rows need that row's id. The export kind is taken from the first item, so an empty
      /// list throws inside the try and triggers the cleanup. info.DatumCas and the blob id must
      /// both be non-null for the casts. After the catch commits its deletions, the finally block
      /// commits again.
      /// </summary>
      public static int SaveExport(Modul aModul, ISoSS_XML aISoSSxml, List<ExportData> aExportData, byte[] aXml)
      {
         int result = -1;
         int? idInfoBlob = null;
         int? idPrenos = null;

         try
         {
            var info = aISoSSxml.InfoData;
            idInfoBlob = _SaveXMLToInfoBlob(aXml);
            string druhExportu = aExportData[0].e_Druh;
            idPrenos = SaveToISoSSPrenos(aModul, druhExportu, aISoSSxml.DavkaIdExterni, info.Id, (DateTime)info.DatumCas,
                        null, TransferMethod.Batch, TransferType.Export, (int)idInfoBlob);
            _SaveToISoSSPrenosInfo((int)idPrenos, null, aExportData);

            result = 1;
         }
         catch (Exception ex)
         {
            SqlPrikaz.Rollback();
            if (idInfoBlob != null)
               SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE pouziti = " + _POUZITI_BLOB_ISOSS_XML_SOUBOR + " AND id = " + idInfoBlob, true);
            if (idPrenos != null)
            {
               SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE id = " + idPrenos, true);
               SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = " + idPrenos, true);
            }

            SqlPrikaz.Commit();
            throw new Exception(ex.Message);
         }
         finally
         {
            SqlPrikaz.Commit();            
         }

         return result;
      }

      /// <summary>
      /// aResult must derive from DavkaZamestnanecVysledek or the cast throws before the try. Its
      /// DavkaIdExterni must be numeric for Convert.ToInt32, ReferenceID is stored as id_zprava,
      /// and DavkaStatus as status. No blob is written for results. On a failure inside the try,
      /// the cleanup is the same as in SaveExport.
      /// </summary>
      public static int SaveResult(Modul aModul, string aDruhExportu, object aResult)
      {
         int result = -1; 
         int? idPrenos = null;
         DavkaZamestnanecVysledek res = (DavkaZamestnanecVysledek)aResult;
         string davkaIdExterni = res.DavkaIdExterni;

         try
         {                                    
            idPrenos = SaveToISoSSPrenos(aModul, aDruhExportu, Convert.ToInt32(davkaIdExterni), res.ReferenceID,
                res.DatumCas, res.DavkaStatus, TransferMethod.Batch, TransferType.Result, null);
            _SaveToISoSSPrenosInfo((int)idPrenos, davkaIdExterni, aResult);
         }         
         catch (Exception ex)
         {
            SqlPrikaz.Rollback();
            if (idPrenos != null)
            {
               SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE id = " + idPrenos, true);
               SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = " + idPrenos, true);
            }

            SqlPrikaz.Commit();
            throw new Exception(ex.Message);
         }
         finally
         {
            SqlPrikaz.Commit();
         }

         return result;
      }

      /// <summary>
      /// GetMinPriority runs before the emptiness check; an empty list returns the "no changes
      /// found for transfer" text in black. Otherwise the first item with the lowest priority picks
      /// the message. For example, with priorities {5, 2, 7} the minimum is 2, so the blue "load
      /// the result of batch N" message uses that item's e_IdDavky, which must not be null.
      /// Priority 0 or 100 and above fall through to the default text.
      /// </summary>
      public static string GetInfoAboutStateOfTransfer(List<ChangeData> aData, ref System.Drawing.Color aStateColor)
      {
         string text = "V databázi nebyly nalezeny změny určené k přenosu.";
         short priorita = ISoSS_Data.GetMinPriority(aData);
         aStateColor = System.Drawing.Color.Black; 

         if (aData.Count() == 0)
            return text;

         var item = aData.FindAll(x => x.priorita == priorita).First();
         if (priorita == _ID_ISOSS_PRIORITA_CHYBNY_RESULT)
         {
            int davkaId = (int)item.e_IdDavky;
            aStateColor = System.Drawing.Color.Red;
            return "Chyba při přenosu dávky č. <b>" + davkaId + "</b>!";
         }
         else if (priorita == _ID_ISOSS_PRIORITA_NO_RESULT)
         {
            int davkaId = (int)item.e_IdDavky;
            aStateColor = System.Drawing.Color.Blue;
            return "Je potřeba provést načtení výsledku přenosu dávky č. <b>" + davkaId + "</b> v záložce <b>Potvrzení změn</b>!";
         }
         else if (priorita > _ID_ISOSS_PRIORITA_NO_RESULT && priorita < _ID_ISOSS_PRIORITA_NO_DATA)
         {
            aStateColor = System.Drawing.Color.Green;
            return "Data jsou připravena k exportu!";
         }

         return text;
      }

      /// <summary>
      /// TransferType.Remove has no mapping here and leaves an empty type. A non-numeric id returns
      /// null without querying. A parsed id is written back as text, so " 007" parses to 7 and is
      /// matched as "7".
      /// </summary>
      public static int? GetId(string aDavkaIdExterni, TransferType aType)
      {
         string type = "";
         switch (aType)
         {
            case TransferType.Export: 
               type = _TYP_EXPORT;
               break;
            case TransferType.Result:
               type = _TYP_RESULT;
               break;
         }

         int idExt;
         if (!Int32.TryParse(aDavkaIdExterni, out idExt))
            return default(int?);

         string prikaz = "SELECT id FROM isoss_prenos WHERE id_ext = " + idExt.ToString().StringToDbString() + " AND typ = " + type.StringToDbString();

         return SqlPrikaz.ExecuteScalarInt32(prikaz);
      }

      /// <summary>
      /// Picks one id among rows not of the remove type whose id_ext has no result row. A result
      /// row's own id_ext always has a result row, so only exports can match.
      /// </summary>
      public static int GetExportIdWithoutResponse()
      {
         string prikaz = @"SELECT id FROM isoss_prenos i WHERE typ <> '" + _TYP_REMOVE + @"' AND id_ext NOT IN 
(SELECT i2.id_ext FROM isoss_prenos i2 WHERE i.id_ext = i2.id_ext AND i2.typ = '" + _TYP_RESULT + @"')";

         return SqlPrikaz.ExecuteScalarInt32(prikaz, 0);
      }
   }
}
