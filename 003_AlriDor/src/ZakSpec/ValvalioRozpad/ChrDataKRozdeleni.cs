/*
 * Holds a person key (OsCislo, CisloPom) and a period. Retrieve builds date/hours pairs in memory
 * without querying the database.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.ZakSpec.ValvalioRozpad;

public class ChrDataKRozdeleni
{
    public decimal OsCislo { get; set; }

    public short CisloPom { get; set; }

    public DateTime Obdobi { get; set; }

    public ChrDataKRozdeleni(decimal os_cislo, short cislo_pom, DateTime obdobi)
    {
        OsCislo = os_cislo;
        CisloPom = cislo_pom;
        Obdobi = obdobi;
    }

    /// <summary>
    /// In each tuple, Item1 is a day and Item2 is the hours for that day.
    /// </summary>
    public List<Tuple<DateTime, decimal>> Retrieve()
    {
        List<Tuple<DateTime, decimal>> lst = new();
        var it = Tuple.Create(new DateTime(2024, 8, 8), 8.5m);
        lst.Add(it);
        it = Tuple.Create(new DateTime(2024, 8, 9), 6.5m);
        lst.Add(it);
        return lst;
    }
}
