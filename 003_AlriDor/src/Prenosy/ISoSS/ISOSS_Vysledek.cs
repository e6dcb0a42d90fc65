/*
 * Wraps deserialized ISoSS result documents in flat read-only objects. DavkaZamestnanecVysledek
 * holds the batch-level fields. Its two subclasses fill them from a creation or change result type
 * and build a per-row list: one entry per created employee, or one entry per measure across all
 * changed employees. Each row can carry message items joined into one HTML-marked string.
 * ISoSS_Transfer.SaveResult reads these lists to write isoss_prenos_info rows.
 */
using System;
using System.Collections.Generic;
using AlriDor.Data;

namespace AlriDor.Prenosy.ISoSS
{
   /// <summary>
   /// Fields are protected so that only the subclasses' SetData fills them. DatumCas unwraps the
   /// nullable, so reading it before a date was set throws InvalidOperationException.
   /// </summary>
   public class DavkaZamestnanecVysledek
   {
      protected string _Id = string.Empty;
      public string Id => _Id;
      protected string _ReferenceID = string.Empty;
      public string ReferenceID => _ReferenceID;
      protected string _DavkaIdExterni = string.Empty;
      public string DavkaIdExterni => _DavkaIdExterni;
      protected string _DavkaStatus = string.Empty;
      public string DavkaStatus => _DavkaStatus;
      protected HlaseniType _Hlaseni;
      public HlaseniType Hlaseni => _Hlaseni;
      protected DateTime? _DatumCas;
      public DateTime DatumCas => (DateTime)_DatumCas;
   }

   public class DavkaZamestnanecZalozeniVysledek : DavkaZamestnanecVysledek
   {
      private List<ZamestnanecZalozeniVysledek> _ZamestnanecZalozeniVysledek;

      /// <summary>
      /// A null aData leaves every string empty and the row list null.
      /// </summary>
      public DavkaZamestnanecZalozeniVysledek(ZamestnanecZalozeniVysledekType aData)
      {
         SetData(aData);
      }

      public List<ZamestnanecZalozeniVysledek> ZamestnanecZalozeniVysledek => _ZamestnanecZalozeniVysledek;

      private void SetData(ZamestnanecZalozeniVysledekType aData)
      {
         if (aData != null)
         {
            _Id = aData.SouborInfo.Id.Value;
            _DavkaIdExterni = aData.SouborData.DavkaIdExterni.Value;
            _DavkaStatus = aData.SouborData.DavkaStatus.Value;
            _ReferenceID = aData.SouborInfo.ReferenceId.Value;
            _Hlaseni = aData.SouborData.Hlaseni;
            _DatumCas = (DateTime?)aData.SouborInfo.DatumCas.Value;
            _ZamestnanecZalozeniVysledek = GetDataZam(aData);
         }
      }

      /// <summary>
      /// Returns an empty list when SouborData is null. Otherwise it wraps each employee element in
      /// its own ZamestnanecZalozeniVysledek, keeping document order.
      /// </summary>
      private List<ZamestnanecZalozeniVysledek> GetDataZam(ZamestnanecZalozeniVysledekType aData)
      {
         var result = new List<ZamestnanecZalozeniVysledek>();

         if (aData.SouborData == null)
            return result;

         foreach (ZamestnanecZalozeniVysledekType1 item in aData.SouborData.ZamestnanecZalozeniVysledek)
         {
            var data = new ZamestnanecZalozeniVysledek(item);
            result.Add(data);
         }

         return result;
      }
   }

   public class DavkaZamestnanecZmenaVysledek : DavkaZamestnanecVysledek
   {
      private List<ZamestnanecZmenaVysledek> _ZamestnanecZmenaVysledek;

      public DavkaZamestnanecZmenaVysledek(ZamestnanecZmenaVysledekType aData)
      {
         SetData(aData);
      }

      public List<ZamestnanecZmenaVysledek> ZamestnanecZmenaVysledek => _ZamestnanecZmenaVysledek;

      private void SetData(ZamestnanecZmenaVysledekType aData)
      {
         if (aData != null)
         {
            _Id = aData.SouborInfo.Id.Value;
            _DavkaIdExterni = aData.SouborData.DavkaIdExterni.Value;
            _DavkaStatus = aData.SouborData.DavkaStatus.Value;
            _ReferenceID = aData.SouborInfo.ReferenceId.Value;
            _Hlaseni = aData.SouborData.Hlaseni;
            _ZamestnanecZmenaVysledek = GetDataZam(aData);
            _DatumCas = (DateTime?)aData.SouborInfo.DatumCas.Value;
         }
      }

      /// <summary>
      /// Flattens measures across employees: two employees with three measures and one measure give
      /// four entries, in document order.
      /// </summary>
      private List<ZamestnanecZmenaVysledek> GetDataZam(ZamestnanecZmenaVysledekType aData)
      {
         var result = new List<ZamestnanecZmenaVysledek>();

         if (aData.SouborData == null)
            return result;

         foreach (ZamestnanecZmenaVysledekType1 item in aData.SouborData.ZamestnanecZmenaVysledek)
         {
            List<ZamestnanecZmenaVysledek> opatreni = GetDataZamOpatreni(item);
            result.AddRange(opatreni);
         }

         return result;
      }

      /// <summary>
      /// Each measure becomes one row that repeats the employee's id, the maximum message type and
      /// the execution flag. Typ and HlaseniTypMax get the same value.
      /// </summary>
      private List<ZamestnanecZmenaVysledek> GetDataZamOpatreni(ZamestnanecZmenaVysledekType1 aData)
      {
         var result = new List<ZamestnanecZmenaVysledek>();

         foreach (OpatreniVysledekType item in aData.Opatreni)
         {
            var data = new ZamestnanecZmenaVysledek();
            data.Id = aData.ZamestnanecId.Value;
            data.Cislo = Convert.ToInt32(item.Cislo.Value);
            data.OpatreniDruh = item.Klic.Druh.Value;
            data.OpatreniDuvod = item.Klic.Duvod.Value;
            data.OpatreniUcinnostDatum = (DateTime?)item.Klic.UcinnostDatum.Value;
            data.Typ = aData.Hlaseni.TypMaximum.Value;
            data.HlaseniTypMax = data.Typ;
            data.ProvedeniPriznak = aData.ProvedeniPriznak.Value;
            
            // Message text is gathered only for measures that were not carried out and that have
            // their own message block. Otherwise Text stays null.
            if (!data.ProvedeniPriznak && item.Hlaseni != null)
               data.Text = data.GetHlaseni(item.Hlaseni.Polozka);

            result.Add(data);
         }

         return result;
      }
   }

   /// <summary>
   /// Cislo stays -1 and the strings stay empty when constructed with null data.
   /// </summary>
   public class ZamestnanecZalozeniVysledek
   {
      private int _Cislo = -1;
      public int Cislo => _Cislo;

      private string _IdExterni = string.Empty;
      public string IdExterni => _IdExterni;

      private string _Id = string.Empty;
      public string Id => _Id;

      private string _Jmeno = string.Empty;
      public string Jmeno => _Jmeno;

      private string _Prijmeni = string.Empty;
      public string Prijmeni => _Prijmeni;

      private string _Typ = string.Empty;
      public string Typ => _Typ;

      private string _Text = string.Empty;
      public string Text => _Text;

      private string _HlaseniTypMax = string.Empty;
      public string HlaseniTypMax => _HlaseniTypMax;

      public ZamestnanecZalozeniVysledek(ZamestnanecZalozeniVysledekType1 aData)
      {
         SetData(aData);
      }

      private void SetData(ZamestnanecZalozeniVysledekType1 aData)
      {
         if (aData != null)
         {
            _Cislo = Convert.ToInt32(aData.Cislo.Value);
            _Id = aData.ZamestnanecId.Value;
            _IdExterni = aData.ZamestnanecIdExterni.Value;
            _Jmeno = aData.Jmeno.Value;
            _Prijmeni = aData.Prijmeni.Value;
            _Typ = aData.Hlaseni.TypMaximum.Value;
            _Text = GetHlaseni(aData.Hlaseni.Polozka);
            _HlaseniTypMax = GetHlaseniTypMax(aData.Hlaseni);
         }
      }

      /// <summary>
      /// Joins message items with " | ", each as "Typ = …; Id = …; Text = &lt;b&gt;…&lt;/b&gt;".
      /// Two items give "Typ = A; Id = 1; Text = &lt;b&gt;x&lt;/b&gt; | Typ = B; Id = 2; Text =
      /// &lt;b&gt;y&lt;/b&gt;", and an empty array gives "". The &lt;b&gt; tags match the
      /// HTML-marked messages built in ISoSS_Transfer.
      /// </summary>
      private string GetHlaseni(HlaseniPolozkaType[] aHlaseni)
      {
         string result = "";

         foreach (HlaseniPolozkaType item in aHlaseni)
         {
            if (result.Length > 0)
               result += " | ";

            result += "Typ = " + item.Typ.Value;
            result += "; Id = " + item.Id.Value;
            result += "; Text = <b>" + item.Text.Value + "</b>";
         }

         return result;
      }

      private string GetHlaseniTypMax(HlaseniType aHlaseni)
      {
         return aHlaseni.TypMaximum.Value;
      }
   }

   /// <summary>
   /// Has no constructor logic; DavkaZamestnanecZmenaVysledek fills every property after creating
   /// it.
   /// </summary>
   public class ZamestnanecZmenaVysledek
   {
      public ZamestnanecZmenaVysledek() { }

      public int Cislo { get; set; }
      public string OpatreniDruh { get; set; }
      public string OpatreniDuvod { get; set; }
      public DateTime? OpatreniUcinnostDatum { get; set; }
      public string Id { get; set; }
      public string Typ { get; set; }
      public string Text { get; set; }
      public string HlaseniTypMax { get; set; }
      public bool ProvedeniPriznak { get; set; }

      /// <summary>
      /// Same formatting as ZamestnanecZalozeniVysledek.GetHlaseni, made public so the batch class
      /// can call it while building rows.
      /// </summary>
      public string GetHlaseni(HlaseniPolozkaType[] aHlaseni)
      {
         string result = "";

         foreach (HlaseniPolozkaType item in aHlaseni)
         {
            if (result.Length > 0)
               result += " | ";

            result += "Typ = " + item.Typ.Value;
            result += "; Id = " + item.Id.Value;
            result += "; Text = <b>" + item.Text.Value + "</b>";
         }

         return result;
      }

      private string GetHlaseniTypMax(HlaseniType aHlaseni)
      {
         return aHlaseni.TypMaximum.Value;
      }
   }

   /// <summary>
   /// Pairs an ErrCode value with its text.
   /// </summary>
   public class ErrRecord
   {
     public ErrCode errCode { get; set; }

     public string errText { get; set; }
   }
}
