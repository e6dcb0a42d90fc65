/*
 * Loads all notes for one OsCislo, CisloPom and Obdobi from pt_s_poznamky into a list ordered by
 * datum_cas. It joins pracovnici to fill in the names of the resitel and of whoever invalidated
 * the note. The three-argument constructor reads at once, while the parameterless one gives an
 * empty list. Get filters the list in place and returns the same instance, so its filters add up
 * on later calls. PoznamkyResultPT wraps such a list with a display label and a ReadOnly flag.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.ZakSpec;
using Newtonsoft.Json;
using System;

using System.Collections.Generic;

using System.Text;
using System.Web;

using System.Data;
namespace AlriDor.ZakSpec.OdmenyJalritor;


public class PoznamkyResultPT
{
    public PoznamkyResultPT()
    {
        Poznamky = new PoznamkyPT();
    }
    public string OsCislPrijmeniJmeno { get; internal set; }
    public PoznamkyPT Poznamky { get; set; }


    public bool ReadOnly { get; set; }
    public void SetOsCisloPrijmeniJmeno(decimal os_cislo)
    {
        // The label is the number followed by the name returned by Pracovnik.PrijmeniJmeno.
        OsCislPrijmeniJmeno = os_cislo.ToString() + " " + Pracovnik.PrijmeniJmeno(os_cislo);
    }
}



[Serializable()]
public class PoznamkyPT : List<PoznamkaPT>
{
    public decimal OsCislo { get; set; }
    public short CisloPom { get; set; }
    public DateTime Obdobi { get; set; }



    public PoznamkyPT(decimal os_cislo, short cislo_pom, DateTime obdobi) : this()
    {
        OsCislo = os_cislo;
        CisloPom = cislo_pom;
        Obdobi = obdobi;
        _load();
    }

    public PoznamkyPT()
    {
    }

    void _load()
    {
        // Clearing first keeps a repeated load from duplicating rows.
        this.Clear();

        // The inner join on resitel means a note whose resitel has no pracovnici row is not
        // loaded. The left join keeps notes that have no zn_resitel.
        string sql = @"SELECT P.id,P.poznamka,P.datum_cas,P.resitel,P.uzivatel,P.zneplatneno,P.zn_datum_cas,P.zn_resitel,P.zn_uzivatel,P.mpt, R.prijmeni, R.jmeno, R2.prijmeni, R2.jmeno, P.potvrzeno, P.id_poz, P.faze, P.trvala  FROM pt_s_poznamky P inner join pracovnici R on P.resitel=R.os_cislo left outer join pracovnici R2 on R2.os_cislo=P.zn_resitel where P.os_cislo=@os_cislo " +
             @" and P.cislo_pom=@cislo_pom " +
             @" and P.datum=" + SqlPrikaz.DateTimeToString(Obdobi) + @" order by P.datum_cas ";
        var @params = new ParametryPrikazu
        {
                    new VelmeZoOsCislo(OsCislo),
                    new VelmeZoCisloPom(CisloPom),
                    new VelmeZoDatum(Obdobi)
         };
        using (IDataReader r = SqlPrikaz.ExecuteReader(sql, @params))
        {
            while (r.Read())
            {
                var poz = new PoznamkaPT(OsCislo, CisloPom, Obdobi);
                poz.Id = GetNullOrData.GetInt32(r, 0, 0); // id
                poz.Poznamka = GetNullOrData.GetString(r, 1, string.Empty).SafeTrim();
                poz.DatumCas = GetNullOrData.GetDateTimeFromString17(r, 2, default(DateTime));
                poz.Resitel = GetNullOrData.GetDecimal(r, 3, 0m);
                poz.Uzivatel = GetNullOrData.GetString(r, 4, string.Empty).SafeTrim();
                poz.Zneplatneno = GetNullOrData.GetInt32(r, 5, 0) == 1;
                poz.ZnDatumCas = GetNullOrData.GetDateTimeFromString17(r, 6);
                poz.ZnResitel = GetNullOrData.GetDecimal(r, 7);
                poz.ZnUzivatel = GetNullOrData.GetString(r, 8).SafeTrim();
                // The value "a" marks an MPT note, the same value DbInsert writes.
                poz.MPT = GetNullOrData.GetString(r, 9).SafeTrim() == "a";
                // Surname and first name are joined by a space, so missing names give a single
                // space.
                poz.ResitelJmeno = GetNullOrData.GetString(r, 10, "").Trim() + " " + GetNullOrData.GetString(r, 11, "").Trim();
                poz.ZnResitelJmeno = GetNullOrData.GetString(r, 12, "").Trim() + " " + GetNullOrData.GetString(r, 13, "").Trim();
                poz.Potvrzeno = GetNullOrData.GetInt16(r, 14, (short)0) == 1;
                poz.IdPoz = GetNullOrData.GetInt32(r, 15, 0);
                poz.Faze = GetNullOrData.GetInt32(r, 16, 0);
                // Column 17 is trvala, and only the value 1 sets Trvala.
                int deleted = GetNullOrData.GetInt32(r, 17, 0);
                poz.Trvala = deleted == 1;
                this.Add(poz);
            }
        }
    }


    /// <summary>
    /// RemoveAll changes this list itself. For example, Get(true, true, false) leaves confirmed,
    /// non-invalidated notes, MPT notes included.
    /// </summary>
    public List<PoznamkaPT> Get(bool jen_potvrzene, bool jenPlatne, bool bezPtacka)
    {
        if (jen_potvrzene)
            this.RemoveAll(aa => !aa.Potvrzeno);

        if (jenPlatne)
            this.RemoveAll(aa => aa.Zneplatneno);

        if (bezPtacka)
            this.RemoveAll(aa => aa.MPT);

        return this;
    }

}
