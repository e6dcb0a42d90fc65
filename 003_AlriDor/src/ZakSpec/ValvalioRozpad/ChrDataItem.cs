/*
 * Represents one row of chr_rozpad, which is an ordered entry for a person (OsCislo, CisloPom) and
 * a date, with four dimension strings and a number of hours. DbInsert writes the row with an order
 * number given by the caller. DbDelete removes every row for the person and date. Retrieve reads
 * rows for a date range ordered by poradi and can label each row with a status text. Tyden and
 * NazevDne turn Datum into display strings.
 */
using Itenso.TimePeriod;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
namespace AlriDor.ZakSpec.ValvalioRozpad;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

public class ChrDataItem
{
    public ChrDataItem()
    {

    }

    public ChrDataItem(decimal os_cislo, short cislo_pom)
    {
        OsCislo = os_cislo;
        CisloPom = cislo_pom;
    }

    public ChrDataItem(decimal os_cislo, short cislo_pom, DateTime datum)
        : this(os_cislo, cislo_pom)
    {
        Datum = datum;
    }

    /// <summary>
    /// Copies the dimensions and hours from it under a new person, relation and date. StavText,
    /// KRozdeleni, IdPozadavku and Editable are not copied.
    /// </summary>
    public ChrDataItem(decimal os_cislo, short cislo_pom, DateTime datum, ChrDataItem it)
        : this(os_cislo, cislo_pom, datum)
    {
        this.Dim1 = it.Dim1;
        this.Dim2 = it.Dim2;
        this.Dim3 = it.Dim3;
        this.Dim4 = it.Dim4;
        this.Hodiny = it.Hodiny;
    }

    /// <summary>
    /// poradi is sent as a 16-bit parameter. KRozdeleni, IdPozadavku, StavText and Editable are not
    /// stored.
    /// </summary>
    public void DbInsert(int poradi)
    {
        var cmd = @"insert into chr_rozpad (os_cislo, cislo_pom, datum, poradi, dim1, dim2, dim3, dim4, hodiny) 
 values (@os_cislo, @cislo_pom, @datum, @poradi, @dim1, @dim2, @dim3, @dim4, 
 @hodiny)";
        var par = new Data.ParametryPrikazu()
        {
            new Data.VelmeZoOsCislo(OsCislo),
            new Data.VelmeZoCisloPom(CisloPom),
            new Data.VelmeZoDatum(Datum),
            new Data.VelmeZoInt16("poradi", poradi),
            new Data.VelmeZoString("dim1", Dim1),
            new Data.VelmeZoString("dim2", Dim2),
            new Data.VelmeZoString("dim3", Dim3),
            new Data.VelmeZoString("dim4", Dim4),
            new Data.VelmeZo("hodiny",DbType.Decimal,Hodiny)
        };
        Data.SqlPrikaz.ExecuteNonQuery(cmd, true, par);
    }

    public List<ChrDataItem> Retrieve(List<Tuple<int, TimeRange, string, bool>> alst)
    {
        // Requires Datum to be set, because Datum.Value throws InvalidOperationException when it
        // is null.
        return Retrieve(Datum.Value, Datum.Value, alst);
    }

    /// <summary>
    /// The date range includes both ends. Each returned item gets its dimensions, hours and date,
    /// and leaves OsCislo and CisloPom at their defaults.
    /// </summary>
    public List<ChrDataItem> Retrieve(DateTime dat_od, DateTime dat_do, List<Tuple<int, TimeRange, string, bool>> alst)
    {
        List<ChrDataItem> lst = new();
        var cmd = @"select dim1, dim2, dim3, dim4, hodiny, datum, poradi 
 from chr_rozpad
 where os_cislo=@os_cislo and cislo_pom=@cislo_pom 
 and datum between @dat_od and @dat_do  
 order by poradi";
        Data.ParametryPrikazu par = new()
        {
            new Data.VelmeZoOsCislo(OsCislo),
            new Data.VelmeZoCisloPom(CisloPom),
            new Data.VelmeZoDatum("dat_od", dat_od),
            new Data.VelmeZoDatum("dat_do", dat_do)
        };
        using (IDataReader rdr = Data.SqlPrikaz.ExecuteReader(cmd, par))
        {
            while (rdr.Read())
            {
                ChrDataItem it = new()
                {
                    Dim1 = Data.GetNullOrData.GetString(rdr, 0, "").Trim(),
                    Dim2 = Data.GetNullOrData.GetString(rdr, 1, "").Trim(),
                    Dim3 = Data.GetNullOrData.GetString(rdr, 2, "").Trim(),
                    Dim4 = Data.GetNullOrData.GetString(rdr, 3, "").Trim(),
                    Hodiny = Data.GetNullOrData.GetDecimal(rdr, 4, 0),
                    Datum = Data.GetNullOrData.GetDateTime(rdr, 5)
                };
                // The label is Item3 of the first tuple whose TimeRange (Item2) contains the row's
                // date. With ranges 1–7 Aug "A" and 8–14 Aug "B", a row dated 9 Aug gets "B". A
                // date outside every range, or a null date, gets null.
                if (alst != null)
                    it.StavText = alst.FirstOrDefault(aa => aa.Item2.Start <= it.Datum && aa.Item2.End >= it.Datum)?.Item3;
                lst.Add(it);
            }
        }
        return lst;
    }

    /// <summary>
    /// Deletes every row for the date whatever its poradi, so a day's rows can be rewritten by
    /// deleting them and then inserting each one with its own order number.
    /// </summary>
    public void DbDelete()
    {
        var cmd = @"delete from chr_rozpad where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";
        var par = new Data.ParametryPrikazu()
        {
            new Data.VelmeZoOsCislo(OsCislo),
            new Data.VelmeZoCisloPom(CisloPom),
            new Data.VelmeZoDatum(Datum)
        };
        Data.SqlPrikaz.ExecuteNonQuery(cmd, true, par);
    }

    public decimal OsCislo { get; internal set; }

    public short CisloPom { get; internal set; }

    /// <summary>
    /// Builds three parts joined by '|': the week start as yyyyMMdd, the week range as "start -
    /// end" in the current culture's short date format, and StavText. It is empty when Datum is
    /// null.
    /// </summary>
    public string Tyden
    {
        get
        {
            if (Datum.HasValue)
            {
                var wd = Pozadavekrozphod.GetWeek(Datum.Value);
                return wd.Start.ToString("yyyyMMdd") + "|" + wd.Start.ToString("d") + " - " + wd.End.ToString("d") + "|" + StavText;
            }
            else
                return "";
        }
    }

    public DateTime? Datum { get; set; }

    /// <summary>
    /// Gives the weekday name in the current culture, or an empty string when there is no date.
    /// </summary>
    public string NazevDne
    {
        get
        {
            if (Datum.HasValue)
                return Datum.Value.ToString("dddd");
            else
                return string.Empty;
        }
    }

    public string Dim1 { get; set; }

    public string Dim2 { get; set; }

    public string Dim3 { get; set; }

    public string Dim4 { get; set; }

    public decimal Hodiny { get; set; }

    public decimal KRozdeleni { get; set; }

    public int? IdPozadavku { get; set; }

    public string StavText { get; set; }

    public bool Editable { get; set; }
}
