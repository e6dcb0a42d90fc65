/*
 * Holds serializable data objects for the ISoSS transfer. ZamestnanecData carries one employee's
 * service attributes, and ZamestnanecZalozeniData and ZamestnanecZmenaData extend it for creation
 * and change records. Some members are computed on each read rather than stored: the employee id
 * can come from a database query, the office id from the current customer, and the birth date from
 * the personal number. ExportData and its empty subclass ChangeData are flat rows in a_, e_ and v_
 * field groups plus names and a priority. ISoSS_Transfer copies several of these fields into
 * isoss_prenos_info and reads the priority to report transfer state.
 */
using System;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.Prenosy.ISoSS
{
   [Serializable]
   public class ZamestnanecData
   {
      public decimal ZamestnanecIdExterni { get; set; }
      /// <summary>
      /// While the backing field is empty, each read queries pracovnici for evid_cislo by
      /// ZamestnanecIdExterni. The getter does not store the answer, so repeated reads repeat the
      /// query.
      /// </summary>
      public virtual string ZamestnanecId => !string.IsNullOrEmpty(_ZamestnanecId) ? _ZamestnanecId : _GetZamestnanecId(ZamestnanecIdExterni);
      public string TitulPred {get; set;}
      public string TitulZa { get; set; }
      /// <summary>
      /// Computed on every read; it is empty unless the current customer is ZENLELIX.
      /// </summary>
      public string UradSluzebniId => GetUradSluzebniId();
      public string OznaceniSluzebni { get; set; }
      public string SystemizaceMistoId { get; set; }
      public string CinnostPopis { get; set; }      
      public string Typ { get; set; }
      public DateTime? TrvaniDoDatum { get; set; }
      public string PusobisteSluzebniStat { get; set; }
      public string PusobisteSluzebniRegion { get; set; }
      public string PusobisteSluzebniObec { get; set; }
      public string ZkouskaUredniId { get; set; }
      public string DuvodUkonceni { get; set; }
      /// <summary>
      /// Blank, null or whitespace-only values are ignored, so the previous value stays. Other
      /// values are left-padded with zeros to two characters: "5" becomes "05", while "12" and
      /// "123" stay as they are.
      /// </summary>
      public string Stupen
      {
         get
         {
            return _Stupen;
         }
         set
         {
            if (!string.IsNullOrWhiteSpace(value))
            {
               _Stupen = value.PadLeft(2, '0');
            }
         }
      }
      public decimal? UvazekZkraceni { get; set; }
      public string Email { get; set; }
      public bool NepouzivatPriznak { get; set; }
      public string NotifikaceEmail { get; set; }
      public string OznaceniPredstavenyKod { get; set; }
      public string VzdelaniStupen { get; set; }
      public string VzdelaniObor { get; set; }
      public string OznaceniZastupce { get; set; }
      public decimal? OdbytneVraceneCastka { get; set; }
      
      private string _ZamestnanecId = string.Empty;
      private string _MistoSluzebniNazev = string.Empty;
      private string _Trida = string.Empty;
      private string _Stupen = string.Empty;

      /// <summary>
      /// The decimal is inlined into the SQL text through its ToString form rather than passed as a
      /// parameter.
      /// </summary>
      private string _GetZamestnanecId(decimal aOsCislo)
      {
         string prikaz = "SELECT evid_cislo FROM pracovnici WHERE os_cislo = " + aOsCislo.ToString();
         return SqlPrikaz.ExecuteScalarString(prikaz, "", true);
      }
      
      private string GetUradSluzebniId()
      {
         string uradSluzebniId = "";
         if (Zakaznik.IsCurrent("ZENLELIX"))
            uradSluzebniId = "11001051";

         return uradSluzebniId;
      }
   }

   
   [Serializable]
   public class ZamestnanecZalozeniData : ZamestnanecData
   {
      public int Cislo { get; set; }
      public string RodneCislo { get; set; }

      /// <summary>
      /// Derived from RodneCislo through F_RodneCislo.DatumNarozeni on every read, so it changes
      /// whenever RodneCislo is set.
      /// </summary>
      public DateTime NarozeniDatum => F_RodneCislo.DatumNarozeni(RodneCislo);

      public string Jmeno { get; set; }
      public string Prijmeni { get; set; }
      private string _CisloPopisne = "";
      public DateTime VznikDatum { get; set; }
      public string ObcanstviStatni { get; set; }
      public string CisloOP { get; set; }
     public string CisloPasu { get; set; }

     /// <summary>
     /// Property names that a creation record must fill. They include the computed NarozeniDatum
     /// and UradSluzebniId, which depend on RodneCislo and on the current customer rather than on a
     /// setter.
     /// </summary>
     private string[] _RequiredItems = new string[] { "Jmeno", "Prijmeni", "NarozeniDatum", "UradSluzebniId",
            "OznaceniSluzebni", "VznikDatum", "Typ", "ObcanstviStatni" };

     /// <summary>
     /// Returns the field's own array instance, so a caller that writes into it changes the list
     /// for this object.
     /// </summary>
     public string[] GetRequiredItems()
      {
         return _RequiredItems;
      }

     
   }

   [Serializable]
   public class ZamestnanecZmenaData : ZamestnanecData
   {
      public int Id { get; set; }
      public int OpatreniCislo { get; set; }
      public string OpatreniDruh { get; set; }
      public string OpatreniDuvod { get; set; }
      public DateTime OpatreniUcinnostDatum { get; set; }
      public string OpatreniTyp { get; set; }
      public int IdZmeny { get; set; }
   }

   [Serializable]
   public class ExportData
   {
      public ExportData()
      { }

      /// <summary>
      /// Copies each property one by one except v_Text, which starts null in the copy. All copied
      /// members are strings, value types or nullable values.
      /// </summary>
      public ExportData(ExportData aData)
      {
         a_Id = aData.a_Id;
         a_Druh = aData.a_Druh;
         a_Tabulka = aData.a_Tabulka;
         a_Sloupec = aData.a_Sloupec;
         a_Podminka = aData.a_Podminka;
         a_OldHodnota = aData.a_OldHodnota;
         a_NewHodnota = aData.a_NewHodnota;
         a_DatumZmeny = aData.a_DatumZmeny;
         a_VObdobi = aData.a_VObdobi;
         a_ZdrojZmeny = aData.a_ZdrojZmeny;
         osCislo = aData.osCislo;
         cisloPom = aData.cisloPom;
         jmeno = aData.jmeno;
         prijmeni = aData.prijmeni;
         e_IdDavky = aData.e_IdDavky;
         e_Cislo = aData.e_Cislo;
         e_Klic = aData.e_Klic;
         e_Druh = aData.e_Druh;
         e_Tabulka = aData.e_Tabulka;
         e_Sloupec = aData.e_Sloupec;
         e_Podminka = aData.e_Podminka;
         e_OldHodnota = aData.e_OldHodnota;
         e_NewHodnota = aData.e_NewHodnota;
         e_PlatiOd = aData.e_PlatiOd;
         e_IdZprava = aData.e_IdZprava;
         e_Status = aData.e_Status;
         v_Status = aData.v_Status;
         v_Vysledek = aData.v_Vysledek;
         priorita = aData.priorita;
         evidCislo = aData.evidCislo;
      }

      public int a_Id { get; set; }
      public string a_Druh { get; set; }
      public string a_Tabulka { get; set; }
      public string a_Sloupec { get; set; }
      public string a_Podminka { get; set; }
      public string a_OldHodnota { get; set; }
      public string a_NewHodnota { get; set; }
      public DateTime a_DatumZmeny { get; set; }
      public DateTime a_VObdobi { get; set; }
      public string a_ZdrojZmeny { get; set; }
      /// <summary>
      /// Nullable here, but ISoSS_Transfer casts it to decimal when writing export info rows, so it
      /// must be set on every item passed to SaveExport.
      /// </summary>
      public decimal? osCislo { get; set; }
      public short? cisloPom { get; set; }
      public string jmeno { get; set; }
      public string prijmeni { get; set; }
      public int? e_IdDavky {get; set;}
      public int e_Cislo {get; set;}
      public string e_Klic {get; set;}
      public string e_Druh {get; set;}
      public string e_Tabulka {get; set;}
      public string e_Sloupec {get; set;}
      public string e_Podminka {get; set;}
      public string e_OldHodnota {get; set;}
      public string e_NewHodnota {get; set;}
      public DateTime e_PlatiOd {get; set;}
      public string e_IdZprava {get; set;}
      public string e_Status {get; set;}
      public string v_Status {get; set;}
      public string v_Vysledek {get; set;}
      public string v_Text {get; set;}
      /// <summary>
      /// Read by GetInfoAboutStateOfTransfer. The lowest value in a list decides the message: 1 and
      /// 2 give specific states, 3 to 99 mean ready, and anything else gives the default text.
      /// </summary>
      public short priorita {get; set;}
      public string evidCislo {get; set;}
   }

   /// <summary>
   /// Adds no members. It is the element type that GetInfoAboutStateOfTransfer takes.
   /// </summary>
   [Serializable]
   public class ChangeData : ExportData
   {
      public ChangeData()
      {
      }
   }
}
