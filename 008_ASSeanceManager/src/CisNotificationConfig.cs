/*
 * Loads and describes the configuration of one notification or job type, identified by CisKod.
 * SetVyznamSpecifik resets the ten CisVyznam labels and then fills in those that apply to the type
 * code, plus a display name for some types. SetZprNotif reads every zpr_notif row of this type,
 * newest id first, into JednotliveNotifikace. For each row it runs a second query on
 * zpr_notif_adr, filtered by the row's id, to collect the recipients. Recipients that point to an
 * employee or a workplace also get a display name from further lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ASClasses;
using AlriDor.AS.WCF;
using AlriDor.Data;

namespace ASSeanceManager
{
   public class CisNotificationConfig
   {
      /// <summary>
      /// Key for the switch in SetVyznamSpecifik and the typ filter in SetZprNotif; codes of 1000
      /// and above share the labels of code 99.
      /// </summary>
      public short CisKod { get; set; }
      public string CisNazev { get; set; }
      public string CisAplikace { get; set; }
      public string CisDruhOdezvy { get; set; }
      public DateTime CisDatumOd { get; set; }
      public DateTime CisDatumDo { get; set; }
      public int CisPrioritaMs { get; set; }
      public decimal? Perioda { get; set; }
      public string TypPeriody { get; set; }
      public DateTime? PrvniSpusteni { get; set; }
      public string CisSpecifikum01 { get; set; }
      public string CisSpecifikum02 { get; set; }
      public string CisSpecifikum03 { get; set; }
      public string CisSpecifikum04 { get; set; }
      public string CisSpecifikum05 { get; set; }
      public string CisSpecifikum06 { get; set; }
      public string CisSpecifikum07 { get; set; }
      public string CisSpecifikum08 { get; set; }
      public string CisSpecifikum09 { get; set; }
      public string CisSpecifikum10 { get; set; }
      /// <summary>
      /// The ten CisVyznam values are overwritten by every call to SetVyznamSpecifik, so values set
      /// from outside do not survive that call.
      /// </summary>
      public string CisVyznam01 { get; set; }
      public string CisVyznam02 { get; set; }
      public string CisVyznam03 { get; set; }
      public string CisVyznam04 { get; set; }
      public string CisVyznam05 { get; set; }
      public string CisVyznam06 { get; set; }
      public string CisVyznam07 { get; set; }
      public string CisVyznam08 { get; set; }
      public string CisVyznam09 { get; set; }
      public string CisVyznam10 { get; set; }
      public string Skupina { get; set; }
      public short CilMazani { get; set; }
      
      /// <summary>
      /// Null until SetZprNotif runs; each call replaces it with a new list built from the
      /// database.
      /// </summary>
      public List<ZprNotif> JednotliveNotifikace;

      public void SetVyznamSpecifik()
      {
         // A local copy is used so that mapping high codes to 99 does not change CisKod itself.
         int cis = CisKod;
         // All labels are cleared first because each case sets only some slots, and labels from an
         // earlier call or an earlier code must not remain; CisNazev is not cleared, so cases that
         // set no name keep the current one.
         CisVyznam01 = null;
         CisVyznam02 = null;
         CisVyznam03 = null;
         CisVyznam04 = null;
         CisVyznam05 = null;
         CisVyznam06 = null;
         CisVyznam07 = null;
         CisVyznam08 = null;
         CisVyznam09 = null;
         CisVyznam10 = null;
         
         // Example: CisKod 1005 becomes cis 99, so slots 01 and 02 get the case 99 labels, while
         // CisNazev is left as it was.
         if (CisKod >= 1000) cis = 99;

         switch (cis)
         {
            // Only slots 04 and 05 get labels here; the other eight stay null from the reset
            // above.
            case 1:
               CisNazev = "Výplatní lístky";
               CisVyznam04 = "Default Credentials";
               CisVyznam05 = "Maximálně 1 denně";
               break;
            case 2:
               CisNazev = "Hodnocení zaměstnanců";
               break;
            case 3:
               CisNazev = "Vyhodnocení školící akce";
               CisVyznam01 = "Kolik dní zasílat";
               break;
            case 4:
               CisNazev = "Ukončení pracovních poměrů";
               break;
            case 5:
               CisNazev = "Přenos uchazečů z LMC";
               CisVyznam01 = "Url";
               CisVyznam02 = "Login uživatele";
               CisVyznam03 = "Heslo uživatele";
               CisVyznam04 = "Defaultní čas od";
               CisVyznam05 = "Opakovat od";
               CisVyznam06 = "Opakovat do";
               break;
            case 6:
               CisNazev = "Sestava uchazečů z portálu";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 7:
               CisNazev = "Přenos nákladových transakcí do AX";
               CisVyznam01 = "Den v měsíci";
               break;
            case 8:
               CisNazev = "Přenos plat. příkazu mzdových transakcí do AX";
               CisVyznam01 = "Den v měsíci";
               break;
            case 9:
               CisNazev = "Přenos evidenčních údajů zaměstnanců do AX";
               CisVyznam01 = "Hodina ve dni";
               break;
            case 10:
               CisNazev = "Test e-mailu";
               break;
            case 11:
               CisNazev = "Noví uchazeči přes web - detail";
               break;
            case 12:
               CisNazev = "Noví uchazeči přes web - sestava";
               break;
            case 13:
               CisNazev = "Přenos do ATTIS";
               CisVyznam01 = "Cílové umístění";
               break;
            case 14:
               CisNazev = "Přenos do SAP";
               CisVyznam01 = "Koncový bod služby";
               CisVyznam02 = "Uživatel služby";
               CisVyznam03 = "Heslo uživatele";
               break;
            case 18:
               CisNazev = "Výstup zaměstnanců";
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 19:
               CisNazev = "Ukončení zkušební doby";
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            // Cases 34 and 35 set labels only, so CisNazev keeps whatever value the object already
            // had.
            case 34: // všechny lékařské prohlídky
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam05 = "Upozornit pouze v daný den";
               CisVyznam06 = "Vyloučit mimoevidenční stav";
               break;
            case 35: // prohlídky BOZP
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam05 = "Upozornit pouze v daný den";
               CisVyznam06 = "Vyloučit mimoevidenční stav";
               break;
            case 36: // všechny lékařské prohlídky podřízených
               CisNazev = "Končí platnost lékařských prohlídek podřízeným";
               CisVyznam01 = "Vyloučit mimoevidenční stav";
               CisVyznam02 = "Kolik dnů předem informovat";
               CisVyznam05 = "Upozornit pouze v daný den";
               break;
            case 62:
               CisNazev = "Export do SAP SuccessFactors";
               break;
            case 64:
               CisNazev = "Přenos do AX";
               CisVyznam02 = "Uživatelské jméno";
               CisVyznam03 = "Heslo";
               CisVyznam04 = "Konfigurační soubor s cestou";
               CisVyznam05 = "Umístění logů";
               CisVyznam06 = "Autorizace";
               CisVyznam07 = "ID podniků";
               CisVyznam09 = "Předmět e-mailu";
               CisVyznam10 = "E-maily příjemců";
               break;
            case 65: // podřízení-zkušební doby skončí
               CisNazev = "Ukončení zkušební doby podřízeného";
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               break;
            case 66: // nástup nového podřízeného zaměstnance
               CisNazev = "Nástup nového podřízeného zaměstnance";
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               break;
            case 67: // končí smlouvy na dobu určitou
               CisNazev = "Ukončení doby určité";
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 69: // výpis z insolvenčního rejstříku
               CisNazev = "Výpis z insolvenčního rejstříku";
               CisVyznam04 = "Konfigurační soubor s cestou";
               break;
            case 70:
               CisNazev = "Aktualizace kurzů";
               CisVyznam05 = "Umístění logů";
               break;
            case 71:
               CisNazev = "Import docházky";
               CisVyznam01 = "Cesta k TXT souboru";
               CisVyznam02 = "Umístění logů";
               break;
            case 72:
               CisNazev = "Přenos 2 z KS";
               CisVyznam02 = "Uživatelské jméno";
               CisVyznam03 = "Heslo";
               CisVyznam04 = "Konfigurační soubor s cestou";
               CisVyznam05 = "Umístění logů";
               CisVyznam06 = "Token";
               CisVyznam07 = "ID podniků";
               CisVyznam09 = "Předmět e-mailu";
               CisVyznam10 = "E-maily příjemců";
               break;
            case 73:
               CisNazev = "Webová služba CyviLor";
               break;
            case 74: //upozornění rodičům - končí adaptační doba žáku
               // The current customer decides whether the image label goes to slot 02 or slot 01;
               // slot 03 is labelled in both branches.
               if (AlriDor.Zakaznik.IsCurrent("JALVEVIA"))
               {
                  CisVyznam02 = "Podpis e-mailu (JPG,PNG soubor)";
               }
               else
               {
                  CisVyznam01 = "Tělo e-mailu (JPG,PNG soubor)";
               }


               CisVyznam03 = "Typ e-mailu příjemce";
               break;
            case 75:
               CisVyznam01 = "Nevyžadovat heslo";
               CisVyznam02 = "Odesílat i zam. po výstupu";
               CisVyznam03 = "ID podniků";
               CisVyznam04 = "Odesílat od data";
               break;
            case 77:
               CisVyznam01 = "E-mail příjemce";
               break;
            case 78:
               CisVyznam01 = "Nevyžadovat heslo";
               CisVyznam02 = "Odesílat i zam. po výstupu";
               CisVyznam03 = "Druhy dokumentů";
               CisVyznam04 = "Odesílat od data";
               CisVyznam05 = "Text podpisu e-mailu";
               break;
            case 80: //bozp na stáži/v dočasném pracovním poměru/úhradou
               CisVyznam01 = "Kolik dnů předem informovat";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 82: //přenos docházky z Bizerba
               CisVyznam01 = "Adresář pro vstupní soubory";
               CisVyznam02 = "Adresář pro zprac. soubory";
               break;
            case 84:
               CisVyznam01 = "Adresář pro XML data";
               CisVyznam02 = "Adresář pro výstupní XML";
               CisVyznam03 = "Adresář pro zálohu XML";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 85:
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 86:
               CisVyznam01 = "Číslo portu";
               CisVyznam02 = "Kód příchodu";
               CisVyznam03 = "Kód odchodu";
               CisVyznam04 = "Max. délka fronty pož.";
               CisVyznam05 = "Akceptované hodnoty USERGPF4 (oddělovač čárka)";
               CisVyznam06 = "Varianta docházky";
               break;
            case 87:
               CisVyznam01 = "Adresář pro vstupní soubory";
               CisVyznam02 = "Adresář pro výstupní soubory";
               CisVyznam03 = "Adresář pro zálohu souborů";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 88: //docházka - načítání prvotních dat
               CisVyznam01 = "Adresář pro vstupní soubory";
               CisVyznam02 = "Adresář pro zprac. soubory";
               CisVyznam03 = "Docház. kód - přímý čas";
               CisVyznam04 = "Docház. kód - nepřímý čas";
               CisVyznam05 = "Docház. kód - odchod";
               break;
            case 89:
               CisVyznam01 = "Exportovat střediska";
               CisVyznam02 = "Exportovat zaměstnance";
               CisVyznam03 = "Jen zam. s poznámkou GIRITON";
               CisVyznam04 = "Přenos změn od data";
               break;
            case 90:
               CisVyznam01 = "Kontrolovat změny od data";
               CisVyznam02 = "Typ PDF tiskárny (6 - Microsoft Print to PDF, 9 - KS to PDF (metoda EMF))";
               CisVyznam03 = "Nekontrolovat změnu textu vlastnosti prac. místa";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 91:
               CisVyznam01 = "Druhy dokumentů";
               CisVyznam07 = "Odesílat od data";
               break;
            case 92: //přenos výkresů
               CisVyznam01 = "Adresář pro vstupní soubory";
               CisVyznam02 = "Adresář pro výstupní soubory";
               CisVyznam03 = "Adresář pro zálohu souborů";
               CisVyznam04 = "SFTP server";
               CisVyznam05 = "SFTP port";
               CisVyznam06 = "SFTP jméno uživatele";
               CisVyznam07 = "SFTP heslo uživatele";
               CisVyznam08 = "SFTP podadresář";
               CisVyznam09 = "E-maily příjemců upozornění";
               break;
            case 94: //Vyhledání zaměstnanců ve výpovědi a generace e-mailu s dotazy ohledně opakování zkoušky
               CisVyznam01 = "Generovat pro nástupy od data";
               break;
            case 95: //Aktualizace držitelů PO, PZ, PS
               CisVyznam07 = "Odesílat od data";
               break;
            case 96: // anketa
               CisVyznam01 = "ID ankety";
               CisVyznam02 = "Kolik dnů předem upozorňovat";
               break;
            case 97:
               CisVyznam01 = "Konfigurační soubor s cestou";
               break;
            case 99:
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               break;
            case 101: //Platy-Mimoevidenční stav
               CisVyznam01 = "Nevyžadovat heslo";
               CisVyznam02 = "Odesílat i zam. po výstupu";
               CisVyznam03 = "Druhy dokumentů";
               CisVyznam04 = "Odesílat od data";
               CisVyznam05 = "Text podpisu e-mailu";
               break;
            case 102: // Import výpisů z banky GPG
               CisVyznam01 = "E-maily příjemců";
               CisVyznam02 = "SFTP-adresa (host:port)";
               CisVyznam03 = "SFTP-login";
               CisVyznam04 = "SFTP-heslo";
               CisVyznam05 = "SFTP-podsložka";
               CisVyznam06 = "Složka pro importní soubory";
               CisVyznam07 = "Složka pro výstupní soubory";
               CisVyznam08 = "Složka pro zálohu souborů";
               CisVyznam09 = "Soubor s privátním PGP klíčem (*.asc)";
               CisVyznam10 = "Heslo k PGP klíči";
               break;
            case 103: // Export výplat na účty zaměstnanců GPG
               CisVyznam01 = "E-maily příjemců";
               CisVyznam02 = "SFTP-adresa (host:port)";
               CisVyznam03 = "SFTP-login";
               CisVyznam04 = "SFTP-heslo";
               CisVyznam05 = "SFTP-podsložka";
               CisVyznam06 = "PGP-cesta k veřejnému klíči";
               CisVyznam07 = "Dočasná složka";
               break;
            case 104: //Přenos docházky
               CisVyznam02 = "Import docházky ANET";
               CisVyznam03 = "Import docházky COMINFO";
               CisVyznam04 = "Průchody - hodin zpětně pro načtení průchodů";
               CisVyznam05 = "Floating - zápis půldenní absence";
               CisVyznam06 = "Floating - hodin zpětně pro načtení schválených půldenních absencí";
               break;
            case 105: //ukočení PP schállených v minulosti, končí v budoucnu
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam03 = "E-maily příjemců";
               break;
            case 106: // lékařské prohlídky pro prac. právní kategorii
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam05 = "Upozornit pouze v daný den";
               CisVyznam06 = "Vyloučit mimoevidenční stav";
               break;
            case 108:
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               break;
            case 109:
               CisVyznam01 = "Adresář pro výstupní soubory";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 110:
               CisVyznam01 = "Kolik dnů předem upozorňovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam08 = "E-maily příjemců upozornění";
               break;
            case 114:
               CisVyznam01 = "Hodiny zpět pro načtení průchodů";
               break;
            case 115:
               CisVyznam02 = "Endpoint";
               CisVyznam03 = "Uživatel";
               CisVyznam04 = "Heslo";
               CisVyznam05 = "Požadované kódy RON";
               CisVyznam06 = "Číslo úrovně schválení docházky";
               CisVyznam07 = "SubdivisionType";
               CisVyznam08 = "Subdivision";
               break;
            case 116:
               CisVyznam02 = "Endpoint";
               CisVyznam03 = "Uživatel";
               CisVyznam04 = "Heslo";
               CisVyznam05 = "Požadované kódy RON";
               CisVyznam06 = "Číslo úrovně schválení docházky";
               CisVyznam07 = "SubdivisionType";
               CisVyznam08 = "Subdivision";
               break;
            case 117:
               CisVyznam01 = "Debug mode";
               CisVyznam02 = "Endpoint";
               CisVyznam03 = "Uživatel";
               CisVyznam04 = "Heslo";
               break;
            case 118:
               CisVyznam01 = "Kolik dnů předem informovat";
               CisVyznam02 = "Upozornit pouze v daný den";
               CisVyznam03 = "Vyloučit mimoevidenční stav";
               break;
            case 119:
               CisVyznam01 = "URL TSA serveru";
               CisVyznam02 = "Uživatelské jméno pro přístup k TSA serveru";
               CisVyznam03 = "Heslo pro přístup k TSA serveru";
               break;
            case 120: //google sheets
               CisVyznam02 = "Base URL";
               CisVyznam03 = "Endpoint";
               CisVyznam04 = "Token";
               CisVyznam05 = "Type";
               CisVyznam06 = "Identifikace čísla karty";
               break;
            case 123:
               CisVyznam01 = "Adresář pro vstupní soubory";
               CisVyznam02 = "Adresář pro zprac. soubory";
               CisVyznam05 = "Validovat XML";
               break;
            // Codes not listed, such as 15 or 100, end with all ten labels null and CisNazev
            // unchanged.
            default:
               break;
         }
      }

      /// <summary>
      /// Builds the default queries for this type and delegates to the overload; the notification
      /// columns are listed in a fixed order because the overload reads spustit at ordinal 1 and
      /// telo at ordinal 10.
      /// </summary>
      public void SetZprNotif()
      {
         // Rows come newest id first, so JednotliveNotifikace keeps that order.
         var sqlN =
            $" SELECT id, spustit,  perioda, perioda_typ, svatky, datum_od, datum_do, cas_od, cas_do, predmet, telo, storno, aktivni, os_cislo, grupa " +
            $" FROM zpr_notif WHERE typ = {CisKod} ORDER by id DESC";
         // No WHERE clause here, so the overload appends WHERE not_id=... for each notification.
         var sqlA = "SELECT typ, oj_typ, oj, vztah, cil, adresa FROM zpr_notif_adr ";
         SetZprNotif(sqlN, sqlA);
      }

      /// <summary>
      /// Accepts custom queries: sqlN must return the named columns, with spustit at ordinal 1 and
      /// the blob id at ordinal 10. If sqlA already contains WHERE, the per-notification filter is
      /// added with AND instead.
      /// </summary>
      public void SetZprNotif(string sqlN, string sqlA)
      {
         // The old list is emptied before a new one is assigned, so code still holding the
         // previous reference sees it as empty.
         JednotliveNotifikace?.Clear();
         JednotliveNotifikace = new List<ZprNotif>();
         // Set only for type 1 when a blob is parsed; while non-null it replaces the address of
         // every recipient.
         string altEmails = null;

         // The recipient query and the name lookups run inside this loop, once per notification
         // row.
         using (var reader = SqlPrikaz.ExecuteReader(sqlN))
         {
            while (reader.Read())
            {
               // Copied for each row so that the not_id filter of one notification is not added on
               // top of the filter of the previous one.
               string sql = sqlA;

               // Missing numeric values fall back to -1; Spustit is read by ordinal 1, not by
               // name.
               ZprNotif zn = new ZprNotif
               {
                  Id = GetNullOrData.GetInt32(reader, "id", -1),
                  Spustit = GetNullOrData.GetDateTimeFromString17(reader, 1, DateTime.MinValue),
                  Perioda = GetNullOrData.GetInt16(reader, "perioda", -1),
                  TypPeriody = GetNullOrData.GetInt16(reader, "perioda_typ", -1),
                  Svatky = GetNullOrData.GetInt16(reader, "svatky", -1)
               };
               // Any exception while reading datum_od leaves Start at DateTime.MinValue, so the
               // notification has no lower date bound.
               try
               {
                  zn.Start = GetNullOrData.GetDateTime(reader, "datum_od");
               }
               catch
               {
                  zn.Start = DateTime.MinValue;
               }

               // In the same way, a failed read of datum_do gives DateTime.MaxValue, an open upper
               // bound.
               try
               {
                  zn.Stop = GetNullOrData.GetDateTime(reader, "datum_do");
               }
               catch
               {
                  zn.Stop = DateTime.MaxValue;
               }

               zn.ProvadetOd = GetNullOrData.GetString(reader, "cas_od");
               zn.ProvadetDo = GetNullOrData.GetString(reader, "cas_do");
               zn.Predmet = GetNullOrData.GetString(reader, "predmet");

               // The telo column holds a blob id rather than text; the blob is loaded only for ids
               // greater than zero.
               var blobid = GetNullOrData.GetInt32(reader, 10, -1);
               if (blobid > 0)
               {
                  string poc = SqlPrikaz.ExecuteScalarBlobString(blobid);
                  // For type 1 the blob text is parsed into parts: part 0 becomes the body, part 1
                  // replaces the subject read above, and part 3 becomes the address used for all
                  // of this row's recipients.
                  if (CisKod == 1)
                  {
                     // Tisknu výplatní lístky SAPu
                     // Pokud se nepodaří dekódovat, jsou to data v Base64
                     try
                     {
                        string[] enc = AlriDor.Zpravy.Notif_vypllistek.ParseNotif(poc);
                        zn.Telo = enc[0];
                        zn.Predmet = enc[1];
                        altEmails = enc[3];
                        // The unparsed blob text is kept next to the parsed body.
                        zn.VlTeloPuvodni = poc;
                     }
                     catch (Exception)
                     {
                        // If parsing throws, the raw blob text becomes the body and no address
                        // override applies.
                        zn.Telo = poc;
                        //vime ze telo je v base64, byla to tabulka puvodne na tohle vyuzita..
                        altEmails = null;
                     }
                  }
                  else
                  {
                     // For every other type the three original-value fields are cleared.
                     zn.VlTeloPuvodni = null;
                     zn.VlHesloPuvodni = null;
                     zn.VlEmailPuvodni = null;
                  }
               }

               // Only a stored value of exactly 1 counts as true; any other value gives false.
               zn.JeStorno = GetNullOrData.GetInt16(reader, "storno") == 1;
               zn.JeAktivni = GetNullOrData.GetInt16(reader, "aktivni") == 1;
               zn.NotifOsCislo = GetNullOrData.GetDecimal(reader, "os_cislo");
               // Missing grupa gives -1, like the other numeric defaults.
               zn.Grupa = GetNullOrData.GetInt16(reader, "grupa", -1);
               // Created even when no address rows exist, so callers get an empty list, never
               // null.
               zn.AdresatiNotifikace = new List<ZprNotifAdr>();

               // Example: with the default sqlA and Id 42 the query becomes "... FROM
               // zpr_notif_adr  WHERE not_id=42".
               if (sql.ToUpper().Contains("WHERE"))
               {
                  sql += $" AND not_id={zn.Id}";
               }
               else
               {
                  sql += $" WHERE not_id={zn.Id}";
               }

               using (var rd = SqlPrikaz.ExecuteReader(sql))
               {
                  while (rd.Read())
                  {
                     // A missing oj_typ defaults to 1, so such a row is treated as a workplace
                     // below. For type 1 with a parsed address, the same address replaces the
                     // adresa column for every recipient of this notification.
                     var adrsat = new ZprNotifAdr
                     {
                        Typ = GetNullOrData.GetInt16(rd, "typ", -1),
                        OjTyp = GetNullOrData.GetInt16(rd, "oj_typ", 1),
                        Oj = GetNullOrData.GetString(rd, "oj"),
                        Vztah = GetNullOrData.GetInt16(rd, "vztah", 0),
                        Cil = GetNullOrData.GetInt16(rd, "cil", 0),
                        Adresa = CisKod == 1 && altEmails != null
                           ? altEmails
                           : GetNullOrData.GetString(rd, "adresa")
                     };

                     //doplnění jména zaměstnance
                     if (adrsat.OjTyp == 0 && !string.IsNullOrWhiteSpace(adrsat.Oj) &&
                         decimal.TryParse(adrsat.Oj, NumberStyles.Number, CultureInfo.InvariantCulture, out var osCislo))
                     {
                        // Runs only for OjTyp 0 when Oj parses as an invariant-culture number,
                        // e.g. "1234". The number is written back with the invariant culture, so a
                        // culture that uses a decimal comma cannot change the query text.
                        using (var rd2 = SqlPrikaz.ExecuteReader(
                           "SELECT titul, jmeno, prijmeni, titul_za FROM pracovnici WHERE os_cislo = " +
                           osCislo.ToString(CultureInfo.InvariantCulture)))
                        {
                           // Only the first matching employee is used, because of the break; if no
                           // row matches, Fullname is not assigned here.
                           while (rd2.Read())
                           {
                              // Missing name parts come back as empty strings, so the
                              // concatenation below never meets null.
                              var titul = GetNullOrData.GetString(rd2, 0, "", true);
                              var jmeno = GetNullOrData.GetString(rd2, 1, "", true);
                              var prijmeni = GetNullOrData.GetString(rd2, 2, "", true);
                              var titul_za = GetNullOrData.GetString(rd2, 3, "", true);
                              // A non-empty part gets a trailing space. Example: "Ing.", "A", "B",
                              // "Ph.D." give "Ing. A B Ph.D."; with an empty titul_za the result
                              // ends with a space.
                              if (titul != "") titul = titul + " ";
                              if (jmeno != "") jmeno = jmeno + " ";
                              if (prijmeni != "") prijmeni = prijmeni + " ";
                              adrsat.Fullname = titul + jmeno + prijmeni + titul_za;
                              break;
                           }
                        }
                     }

                     //doplnění názvu pracovního místa
                     if (adrsat.OjTyp == 1)
                     {
                        // For workplace recipients (OjTyp 1) the name is looked up by
                        // cis_pracmist. Single quotes in Oj are doubled to keep the string literal
                        // intact, and a null Oj gives an empty literal.
                        string s = SqlPrikaz.ExecuteScalarString(
                           "SELECT naz_pracmist FROM prac_mist WHERE cis_pracmist = '" + adrsat.Oj?.Replace("'", "''") +
                           "'", true);
                        // A lookup that returns null leaves Fullname as an empty string rather
                        // than null.
                        adrsat.Fullname = s ?? "";
                     }

                     // Recipients keep the order in which the address query returns them.
                     zn.AdresatiNotifikace.Add(adrsat);
                  }
               }

               // A notification is added only after all its recipients are loaded; an exception in
               // any lookup stops the whole load and leaves the list partly filled.
               JednotliveNotifikace.Add(zn);
            }
         }
      }



   }
}
