using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.PriveNor;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Funkce;
using AlriDor;
using AlriDor.PriveNor.DataGroups;

namespace AlriDor.PriveNor.DataGroups
{
   /// <summary>
   /// Datová skupina pro jazykové znalosti.
   /// </summary>
   public class JazykoveZnalosti : DataWrite
   {
      /// <summary>
      /// The insert key comes from the serial id_jaz_znal, so KeyColumns is empty.
      /// </summary>
      public JazykoveZnalosti (APIType aAPIType)
         : base(aAPIType)
      {
      }

      #region Vlastnosti
      public override List<string> InitialValues { get { return new List<string>(); } }

      public override string ItemGroup { get { return "JazykoveZnalosti"; } }

      public override List<string> KeyColumns { get { return new List<string>(); } }

      /// <summary>
      /// The employee on an existing skill record cannot be changed.
      /// </summary>
      public override List<string> NoUpdateColumns { get { return new List<string>() { "os_cislo" }; } }
      #endregion

      public override List<string> SerialColumns { get { return new List<string>() { "id_jaz_znal" }; } }

      /// <summary>
      /// Metoda je povinná, ale vždy vyvolává výjimku. Metoda je definována v základním abstraktním objektu. Pokud je nastavena vlastnost 'CanBeInsert', volá se v metodě 'BatchInsert'. Aplikují se Initial Values a pak se volá metoda 'AddingInitialValue'.
      /// </summary>
      public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
      {
         throw new NotImplementedException();
      }

      protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
      {
         if (aItem.DbColumn == "jazyk")
         {
            Jazyky jazky = new Jazyky();
            jazky.CheckValidity(aItem);
         }
         else if (aItem.DbColumn == "stupen")
         {
            StupenJazykZnal stupenJazyka = new StupenJazykZnal();
            stupenJazyka.CheckValidity(aItem);
         }
         else if (aItem.DbColumn == "druh_zkousky")
         {
            // The exam type must be one of these four values, written exactly this way.
            SeznamHodnot seznamDruhuZkousky = new SeznamHodnot(new List<string>() { "kurz", "maturita", "státnice", "jiné" });
            seznamDruhuZkousky.CheckValidity(aItem);
         }
      }
   }
}
