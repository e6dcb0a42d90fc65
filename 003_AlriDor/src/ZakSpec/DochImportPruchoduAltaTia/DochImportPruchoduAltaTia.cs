/*
 * Copies door passages from v_pruchody into dch_casy as arrival or departure times. Run resets the
 * counters, raises the start event, calls _process and then raises the completed event with the
 * number of records written. _process first loads the arrival and departure codes from dch_kody.
 * It then picks a start time and reads the passages from that time on. For each passage it finds
 * the person's valid employment relation for that day and writes one record, whose code depends on
 * what that day already holds. Progress and per-passage failures are reported through
 * OnUlohaRunning and OnUlohaException and are not rethrown.
 */
namespace AlriDor.ZakSpec.DochImportPruchoduAltaTia;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

public class DochImportPruchoduAltaTia : ASUlohaAbstract
{
    protected int _pocet_zapsanych { get; set; }
    protected int _pocet_nactenych { get; set; }
    /// <summary>
    /// Fixed when the instance is constructed, so an instance that runs several times keeps the
    /// same earliest start time.
    /// </summary>
    protected DateTime _cas_od { get; set; }
    protected int _kod_prichod { get; set; }
    protected int _kod_odchod { get; set; }
    protected int _poc_hodin_zpet;
    /// <summary>
    /// Written into C_pole1 of every inserted record. The query that finds the newest imported time
    /// filters v_dch_casy on the same literal 'import', so the two values must match.
    /// </summary>
    private const string c_pole1 = "import";

    public DochImportPruchoduAltaTia(int poc_hodin_zpet)
    {
        _poc_hodin_zpet = poc_hodin_zpet;
        // For example, poc_hodin_zpet = 24 makes the earliest start time 24 hours before
        // construction.
        _cas_od = DateTime.Now.AddHours(_poc_hodin_zpet * -1);
    }

    private void _nacist_kody()
    {
        // Only the first row read is used. When no row matches, the field keeps its current value,
        // which is 0 on a new instance.
        string cmd = "select vyr_kod from dch_kody where ident=1 or ident2=1 or ident3=1";
        using (IDataReader rdr = SqlPrikaz.ExecuteReader(cmd))
        {
            if (rdr.Read())
            {
                _kod_prichod = GetNullOrData.GetInt32(rdr, 0, 0);
            }
        }
        cmd = "select vyr_kod from dch_kody where ident=3 or ident2=3 or ident3=3";
        using (IDataReader rdr = SqlPrikaz.ExecuteReader(cmd))
        {
            if (rdr.Read())
            {
                _kod_odchod = GetNullOrData.GetInt32(rdr, 0, 0);
            }
        }
        // A zero code is reported through OnUlohaException, and the method returns normally rather
        // than throwing.
        if (_kod_prichod == 0)
        {
            ASUlohaExceptionArgs ex = new();
            ex.Data = $"Nenalezen kód příchodu, nelze dále pokračovat";
            OnUlohaException(ex);
        }
        if (_kod_odchod == 0)
        {
            ASUlohaExceptionArgs ex = new();
            ex.Data = $"Nenalezen kód odchodu, nelze dále pokračovat";
            OnUlohaException(ex);
        }
    }

    private void _process()
    {
        try
        {
            _nacist_kody();
        }
        catch (Exception ex)
        {
            ASUlohaExceptionArgs args = new();
            args.Data = $"Při zjišťování kódů příchodu a odchodu došlo k chybě, nelze dále pokračovat";
            args.Exception = ex;
            OnUlohaException(args);
            return;
        }
        DateTime cas_od = default;
        // The newest time already imported, stored as a string. An empty result means nothing has
        // been imported yet, and cas_od then stays at DateTime.MinValue.
        string cas_max_str = SqlPrikaz.ExecuteScalar<string>("select max(cas) from v_dch_casy where c_pole1='import'", string.Empty).SafeTrim();
        if (!string.IsNullOrEmpty(cas_max_str))
            cas_od = F_DateTime.String15ToDateTime(cas_max_str);
        // Takes the later of the two times. If the last import was at 08:00 today and the bound is
        // 10:00 yesterday, reading starts at 08:00. If the last import was three days ago, reading
        // starts at the bound.
        if (cas_od < _cas_od)
            cas_od = _cas_od;
        List<Tuple<OSC_POMER, DateTime>> alst = new();
        ParametryPrikazu par = new()
        {
            new VelmeZo("start_cas", DbType.DateTime, cas_od)
        };
        string cmd = @"select os_cislo, pruchod 
   from v_pruchody
   where pruchod >= @start_cas
   order by pruchod";
        using (IDataReader rdr = SqlPrikaz.ExecuteReader(cmd, par))
        {
            while (rdr.Read())
            {
                decimal os_cislo = GetNullOrData.GetDecimal(rdr, 0, 0);
                DateTime cas = (DateTime)GetNullOrData.GetDateTime(rdr, 1);
                // Drops the seconds, so a passage at 07:59:42 is handled as 07:59:00.
                cas = new DateTime(cas.Year, cas.Month, cas.Day, cas.Hour, cas.Minute, 0);
                short cp = -1;
                // A passage is written only when the person has a relation valid on that date.
                // Otherwise it is just reported as a progress message.
                if (Prac_pom.Platny_Pomer_Den(os_cislo, cas.Date, out cp))
                {
                    OSC_POMER os_cp = new()
                    {
                        Os_cislo = os_cislo,
                        Cislo_pom = cp
                    };
                    alst.Add(Tuple.Create(os_cp, cas));
                }
                else
                {
                    ASUlohaArgs args = new();
                    args.EventName = "Process running";
                    args.Message = $"Pro os. číslo:{os_cislo} nenalezen platný poměr";
                    args.Time = DateTime.Now;
                    OnUlohaRunning(args);
                }
            }
        }
        // Keeps each person's passages in time order, because the arrival/departure choice below
        // depends on the records that earlier passages wrote.
        alst = alst.OrderBy(aa => aa.Item2).ToList();
        ASUlohaArgs exrec = new();
        exrec.EventName = "Process running";
        exrec.Message = $"Načtený buffer průchodů pro zpracování: {alst.Count}";
        exrec.Time = DateTime.Now;
        OnUlohaRunning(exrec);
        foreach (var it in alst)
        {
            try
            {
                par = new ParametryPrikazu()
                {
                new VelmeZoOsCislo(it.Item1.Os_cislo),
                new VelmeZoCisloPom(it.Item1.Cislo_pom),
                new VelmeZo("pocatek", DbType.String, F_DateTime.DateTimeToString17(it.Item2.Date)),
                new VelmeZo("konec", DbType.String, F_DateTime.DateTimeToString17(it.Item2))
                };
                // Finds the person's records from midnight up to the passage time, both ends
                // included and compared as strings. Records with operace 'w' are left out.
                cmd = @"select id from dch_casy 
  where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @pocatek and @konec 
  and (operace<>'w' or operace is null) order by cas";
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(cmd, par))
                {
                    List<int> dlst = new();
                    while (rdr.Read())
                    {
                        dlst.Add(GetNullOrData.GetInt32(rdr, 0, 0));
                    }
                    // If the day has no earlier record, the passage becomes an arrival. If it has
                    // any, the passage becomes a departure and every record except the oldest is
                    // deleted. Example: records at 06:00 and 12:00 and a passage at 14:00 leave
                    // 06:00 in place, delete 12:00 and insert a departure at 14:00.
                    int kod = _kod_prichod;
                    if (dlst.Count > 0)
                    {
                        kod = _kod_odchod;
                        for (int i = 1; i < dlst.Count; i++)
                        {
                            Dch_Casy.DbDelete(dlst[i]);
                        }
                    }
                    Dch_Casy.Str_Dch_Casy dch = new()
                    {
                        Os_cislo = it.Item1.Os_cislo,
                        Cislo_pom = it.Item1.Cislo_pom.Value,
                        Cas = it.Item2,
                        Operace = "r",
                        C_pole1 = c_pole1,
                        Kod = kod
                    };
                    // An arrival is stored one second after the minute, for example 07:59:01.
                    if (dch.Kod == _kod_prichod)
                        dch.Cas = dch.Cas.AddSeconds(1);
                    Dch_Casy.DbInsert(dch, true, true);
                    _pocet_zapsanych++;
                    var args = new ASUlohaArgs();
                    args.EventName = "Process running";
                    args.Message = $"Zapsán průchod: os. číslo/čp:{dch.Os_cislo}/{dch.Cislo_pom} čas:{dch.Cas}";
                    args.Time = DateTime.Now;
                    OnUlohaRunning(args);
                }
            }
            catch (Exception ex)
            {
                ASUlohaExceptionArgs args = new();
                args.Data = $"Při zpracování průchodu os. číslo/poměr:{it.Item1.Os_cislo}/{it.Item1.Cislo_pom}, čas:{it.Item2} došlo k chybě";
                args.Exception = ex;
                OnUlohaException(args);
            }
        }

    }

    public override void Run()
    {
        // Reset so that each run reports only its own count.
        _pocet_zapsanych = 0;
        _pocet_nactenych = 0;
        ASUlohaArgs args = new();
        args.EventName = "Start ";
        args.Message = "Začátek zpracování";
        args.Time = DateTime.Now;
        OnUlohaStarted(args);
        _process();
        args = new ASUlohaArgs();
        args.EventName = "Konec ";
        args.Message = $"Konec zpracování, počet zapsaných: {_pocet_zapsanych}";
        args.Time = DateTime.Now;
        OnUlohaCompleted(args);
    }
}
