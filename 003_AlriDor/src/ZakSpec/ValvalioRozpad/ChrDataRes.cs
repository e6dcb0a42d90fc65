/*
 * Holds the results used for splitting hours. ChrDataRes and ChrPodkladDataRes wrap lists of
 * ChrDataItem. ChrDataZamRes2 keeps three row lists (header, data and approval) and decides from
 * the header and approval rows whether the split can be confirmed. Validace requires that no
 * unreported hours remain and that every day with attendance hours is approved. ValidaceMessage
 * gives the matching texts.
 */
namespace AlriDor.ZakSpec.ValvalioRozpad;

using System;
using System.Collections.Generic;
using System.Linq;

using AlriDor.Funkce;

public class ChrDataRes
{

    public ChrDataRes()
    {
        Data = new List<ChrDataItem>();
    }


    public List<ChrDataItem> Data { get; set; }

    public int Count { get { return Data.Count; } }

    public decimal SumaKRozdeleni { get; set; }
}
public class ChrPodkladDataRes
{

    public ChrPodkladDataRes()
    {
        Data = new List<ChrDataItem>();
    }


    public List<ChrDataItem> Data { get; set; }
}

public class ChrPodkladItem
{

    public string Tyden { get; set; }

    public DateTime Datum { get; set; }

    public decimal Hodiny { get; set; }

    public ChrPodkladItem()
    {
    }

    public ChrPodkladItem(string tyden, DateTime datum, decimal hodiny)
    {
        this.Tyden = tyden;
        this.Datum = datum;
        this.Hodiny = hodiny;
    }
}

public class ChrDataZamRes2
{

    public ChrDataZamRes2()
    {
        DataHlavicka = new List<ChrRozpadPokladItem2>();
        Data = new List<ChrRozpadPokladItem2>();
        DataSchvaleni = new List<ChrRozpadPokladItem2>();
    }

    public string Popisek { get; set; }

    public List<ChrRozpadPokladItem2> DataHlavicka { get; set; }

    public List<ChrRozpadPokladItem2> Data { get; set; }

    public List<ChrRozpadPokladItem2> DataSchvaleni { get; set; }

    /// <summary>
    /// Empty when both checks pass. When both fail, the two texts are joined with no separator
    /// between them.
    /// </summary>
    public string ValidaceMessage
    {
        get
        {
            string s = string.Empty;
            if (!_validaceHodin)
            {
                s = $"{WebControlHelperProxy.ZmenaTextu("[%Nelze potvrzovat, položka 'Nevykázané hodiny' není rovna%]")} 00:00.";
            }
            if (!_validaceStavuDoch)
            {
                s += $"{WebControlHelperProxy.ZmenaTextu("[%Stavy docházky neumožňují potvrzení rozpadu%]")}.";
            }
            return s;
        }
    }

    public bool Validace { get { return _validaceHodin && _validaceStavuDoch; } }

    /// <summary>
    /// Fails if any NevykazaneHodiny header row has a non-midnight time on any of the seven days.
    /// Only the time-of-day is compared, so 00:00 on any date counts as zero. With no such rows,
    /// the check passes.
    /// </summary>
    private bool _validaceHodin
    {
        get
        {
            var itsh = DataHlavicka.Where(aa => aa.TypZaznamu == ChrTypZaznamuProDen.NevykazaneHodiny).ToList();
            var itshNon0 = itsh.Where(aa => aa.D1.TimeOfDay != default
            || aa.D2.TimeOfDay != default
            || aa.D3.TimeOfDay != default
            || aa.D4.TimeOfDay != default
            || aa.D5.TimeOfDay != default
            || aa.D6.TimeOfDay != default
            || aa.D7.TimeOfDay != default);
            return itshNon0.Count() == 0;
        }
    }

    /// <summary>
    /// Uses the first StavSchvaleni approval row and the first HodinyZDochazky header row, and both
    /// are expected to exist. A day passes when its state equals Schvalene_text or its attendance
    /// time is 00:00. For example, 7:30 hours on day 3 with any other state fails the whole check.
    /// </summary>
    private bool _validaceStavuDoch
    {
        get
        {
            var itss = DataSchvaleni.Where(aa => aa.TypZaznamu == ChrTypZaznamuProDen.StavSchvaleni).FirstOrDefault();
            var itsh = DataHlavicka.Where(aa => aa.TypZaznamu == ChrTypZaznamuProDen.HodinyZDochazky).FirstOrDefault();
            if ((itss.D1Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D1.TimeOfDay == default) &&
                (itss.D2Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D2.TimeOfDay == default) &&
                (itss.D3Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D3.TimeOfDay == default) &&
                (itss.D4Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D4.TimeOfDay == default) &&
                (itss.D5Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D5.TimeOfDay == default) &&
                (itss.D6Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D6.TimeOfDay == default) &&
                (itss.D7Stav == ChrRozpadPokladItem2.Schvalene_text || itsh.D7.TimeOfDay == default))
            {
                return true;
            }

            return false;
        }
    }

}

/// <summary>
/// Carries a project string, which only this assembly can change after construction.
/// </summary>
public class ChrRozpad2Base
{
    public string Projekt { get; internal set; }
    public ChrRozpad2Base(string projekt)
    {
        Projekt = projekt;
    }
}

/// <summary>
/// Holds untyped Data and Stavy lists, both created empty. Count counts the items in Data.
/// </summary>
public class ChropSchvalovani
{
    public ChropSchvalovani()
    {
        Data = new List<object>();
        Stavy = new List<object>();
    }

    public List<object> Data { get; set; }

    public int Count { get { return Data.Count(); } }

    public List<object> Stavy { get; set; }
}
