/*
 * Loads the attributes of several work positions at once and fills in values inherited from
 * superior positions. The constructor reads the rows through _nacti, then for each row that has a
 * superior and either no value or pripojit = 1, it adds copies of the values that _zPredka gathers
 * up the chain. _zPredka caches each superior's rows in _predci and stops on a position it has
 * already visited. After that the rows are filtered by value and codebook texts are filled in. The
 * query methods only search the resulting AtributyList in memory. The attribute-number and date
 * filters held in fields apply to superiors too, but the system-type filter applies only to the
 * top-level load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.PracovniMista
{
  /// <summary>
  /// Atributy (vlastnosti) vice pracovnich mist najednou. Jako PracMisto pro jedno misto: radky bez
  /// hodnoty nebo s priznakem pripojit se doplni z nadrizenych mist (id_predka), kody z ciselniku
  /// se prevedou na text.
  /// </summary>
  public class PracMistAtrib
  {
    /// <summary>
    /// Validity day applied by _nacti to both the positions' own rows and their superiors' rows,
    /// and used by NactiTextyZCiselniku.
    /// </summary>
    private readonly DateTime? _platDatum;
    /// <summary>
    /// Cache of superior id to all its loaded rows, so each superior is queried at most once per
    /// instance even when many positions share it.
    /// </summary>
    private readonly Dictionary<int, List<StrPracmistoVlastnost>> _predci = new Dictionary<int, List<StrPracmistoVlastnost>>();
    private readonly List<short> _cislaAtributu;

    /// <summary>Vsechny nactene atributy, po mistech a cislech atributu.</summary>
    public List<StrPracmistoVlastnost> AtributyList { get; private set; }

    /// <summary>Mista, ktera maji nektery z nactenych atributu.</summary>
    public IEnumerable<int> PracovniMista => AtributyList.Select(x => x.IdPracmist).Distinct();

    /// <param name="idsPracMist">mista; null = vsechna mista</param>
    /// <param name="cislaAtributu">cisla atributu; null = vsechny atributy</param>
    /// <param name="hodnoty">jen atributy s temito hodnotami; null = vsechny</param>
    /// <param name="dPlatDatum">platnost atributu ke dni; null = vsechna obdobi</param>
    /// <param name="systemovyTyp">jen mista tohoto systemoveho typu (prac_mist.systemovy_typ)</param>
    /// <param name="nacistTexty">prevest hodnoty z ciselniku na text (HodnotaText)</param>
    public PracMistAtrib(List<int> idsPracMist, List<short> cislaAtributu, List<string> hodnoty = null, DateTime? dPlatDatum = null,
      int? systemovyTyp = null, bool nacistTexty = true)
    {
      _platDatum = dPlatDatum;
      _cislaAtributu = cislaAtributu;
      AtributyList = new List<StrPracmistoVlastnost>();
      // An empty list means no positions: no query runs and AtributyList stays empty, unlike null,
      // which loads all positions.
      if (idsPracMist != null && idsPracMist.Count == 0)
      {
        return;
      }
      foreach (StrPracmistoVlastnost atr in _nacti(idsPracMist, systemovyTyp))
      {
        AtributyList.Add(atr);
        // Jako v PracMisto: prazdna hodnota se nahradi hodnotami predka, pripojit = 1 je k vlastni
        // hodnote prida.
        if (atr.IdPredka != null && (atr.Hodnota == null || atr.Pripojit == 1))
        {
          // The visited set starts with the position itself, so a chain of superiors that leads
          // back to it stops there.
          foreach (StrPracmistoVlastnost zdedeny in _zPredka(atr.IdPredka.Value, atr.Cislo, new HashSet<int> { atr.IdPracmist }))
          {
            // Each copy takes the position's identity, dates and IdOriginal but keeps the
            // superior's value, Id and other attribute data.
            StrPracmistoVlastnost kopie = (StrPracmistoVlastnost)zdedeny.Clone();
            kopie.IdPracmist = atr.IdPracmist;
            kopie.IdPredka = atr.IdPredka;
            kopie.CisPracmist = atr.CisPracmist;
            kopie.NazPracmist = atr.NazPracmist;
            kopie.DatumOd = atr.DatumOd;
            kopie.DatumDo = atr.DatumDo;
            kopie.SystemovyTyp = atr.SystemovyTyp;
            kopie.IdOriginal = atr.IdOriginal;
            AtributyList.Add(kopie);
          }
          // The empty own row is dropped after its copies are added. With pripojit = 1 and an own
          // value, both stay: own "A" and a superior's "B" give two rows.
          if (atr.Hodnota == null)
          {
            AtributyList.Remove(atr);
          }
        }
      }
      if (hodnoty != null)
      {
        // The value filter runs after inheritance, so inherited values are matched too.
        AtributyList = AtributyList.FindAll(x => hodnoty.Contains(x.Hodnota));
      }
      if (nacistTexty)
      {
        NactiTextyZCiselniku();
      }
    }

    private List<StrPracmistoVlastnost> _zPredka(int idPredka, short cislo, HashSet<int> prosla)
    {
      List<StrPracmistoVlastnost> vysl = new List<StrPracmistoVlastnost>();
      // A superior already visited yields nothing, which ends cycles and keeps a shared superior
      // from contributing twice in one chain.
      if (!prosla.Add(idPredka))
      {
        return vysl;
      }
      List<StrPracmistoVlastnost> atrPredka;
      if (!_predci.TryGetValue(idPredka, out atrPredka))
      {
        // Loaded without the system-type filter, so a superior of another type still supplies
        // values; the attribute and date filters still apply.
        atrPredka = _nacti(new List<int> { idPredka }, null);
        _predci[idPredka] = atrPredka;
      }
      // Every row of the attribute counts, so an attribute repeated at the superior gives several
      // values.
      foreach (StrPracmistoVlastnost atr in atrPredka.Where(x => x.Cislo == cislo))
      {
        if (atr.Hodnota != null)
        {
          vysl.Add(atr);
        }
        // Same rule as in the constructor: climb further when this row is empty or asks to add to
        // its own value.
        if (atr.IdPredka != null && (atr.Hodnota == null || atr.Pripojit == 1))
        {
          vysl.AddRange(_zPredka(atr.IdPredka.Value, cislo, prosla));
        }
      }
      return vysl;
    }

    private List<StrPracmistoVlastnost> _nacti(List<int> idsPracMist, int? systemovyTyp)
    {
      ParametryPrikazu parametry = new ParametryPrikazu();
      string sql = "SELECT pa.id, pa.id_pracmist, pa.cis_atributu, pa.hodnota, pa.platnost_od, pa.platnost_do, pa.pripojit, pa.id_provazani," +
        " a.naz_atributu, a.cis_skup_atr, a.dat_typ_atr, a.opakovani, a.dddw, a.dddw_argument, a.propojeno_s, a.filtr," +
        " m.id_predka, m.cis_pracmist, m.naz_pracmist, m.datum_od, m.datum_do, m.systemovy_typ" +
        " FROM prac_mist_atrib pa, atributy a, prac_mist m" +
        " WHERE a.cis_atributu = pa.cis_atributu AND m.id_pracmist = pa.id_pracmist";
      if (idsPracMist != null)
      {
        sql += " AND pa.id_pracmist IN (@ids)";
        parametry.Add(new VelmeZo("ids", DbType.Int32, idsPracMist.Distinct().ToArray()));
      }
      if (_cislaAtributu != null && _cislaAtributu.Count > 0)
      {
        sql += " AND pa.cis_atributu IN (@atributy)";
        parametry.Add(new VelmeZo("atributy", DbType.Int16, _cislaAtributu.Distinct().ToArray()));
      }
      if (_platDatum != null)
      {
        // A null validity bound counts as open on that side.
        sql += " AND (pa.platnost_od <= @datum OR pa.platnost_od IS NULL) AND (pa.platnost_do >= @datum OR pa.platnost_do IS NULL)";
        parametry.Add(new VelmeZo("datum", DbType.DateTime, _platDatum.Value.Date));
      }
      if (systemovyTyp != null)
      {
        sql += " AND m.systemovy_typ = @systyp";
        parametry.Add(new VelmeZo("systyp", DbType.Int16, (short)systemovyTyp.Value));
      }
      sql += " ORDER BY pa.id_pracmist, pa.cis_atributu, pa.id";

      List<StrPracmistoVlastnost> vysl = new List<StrPracmistoVlastnost>();
      using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, parametry))
      {
        while (dr.Read())
        {
          StrPracmistoVlastnost atr = new StrPracmistoVlastnost();
          atr.Id = (int)GetNullOrData.GetInt32(dr, "id");
          // For a row read directly, IdOriginal equals Id; inherited copies receive the IdOriginal
          // of the row they fill in.
          atr.IdOriginal = atr.Id;
          atr.IdPracmist = (int)GetNullOrData.GetInt32(dr, "id_pracmist");
          atr.Cislo = (short)GetNullOrData.GetInt16(dr, "cis_atributu");
          atr.Hodnota = GetNullOrData.GetString(dr, "hodnota");
          // Starts as the raw value; it changes only if NactiTextyZCiselniku finds a text for it.
          atr.HodnotaText = atr.Hodnota;
          atr.PlatnostOd = GetNullOrData.GetDateTime(dr, "platnost_od");
          atr.PlatnostDo = GetNullOrData.GetDateTime(dr, "platnost_do");
          atr.Pripojit = GetNullOrData.GetInt16(dr, "pripojit");
          atr.IdProvazani = GetNullOrData.GetInt32(dr, "id_provazani");
          atr.Nazev = Convert.ToString(Slovnik.GetDbPreklad(dr["naz_atributu"]));
          atr.Skupina = GetNullOrData.GetInt16(dr, "cis_skup_atr", 0);
          atr.DatovyTyp = GetNullOrData.GetInt16(dr, "dat_typ_atr", 0);
          atr.Opakovani = GetNullOrData.GetInt16(dr, "opakovani", 0);
          atr.Ciselnik = GetNullOrData.GetString(dr, "dddw");
          atr.Dddw_argument = GetNullOrData.GetInt32(dr, "dddw_argument");
          atr.PropojenoS = GetNullOrData.GetInt16(dr, "propojeno_s");
          atr.Filtr = GetNullOrData.GetString(dr, "filtr");
          atr.IdPredka = GetNullOrData.GetInt32(dr, "id_predka");
          atr.CisPracmist = GetNullOrData.GetString(dr, "cis_pracmist", "").Trim();
          atr.NazPracmist = GetNullOrData.GetString(dr, "naz_pracmist", "").Trim();
          atr.DatumOd = GetNullOrData.GetDateTime(dr, "datum_od");
          atr.DatumDo = GetNullOrData.GetDateTime(dr, "datum_do");
          atr.SystemovyTyp = GetNullOrData.GetInt16(dr, "systemovy_typ", 0);
          atr.Naplnen = true;
          vysl.Add(atr);
        }
        dr.Close();
      }
      return vysl;
    }

    /// <summary>
    /// Naplni HodnotaText z ciselniku atributu (ke dni platnosti, jinak k dnesku). S formatem se
    /// text sestavi jako v StrPracmistoVlastnost.GetCiselnikDictionary.
    /// </summary>
    public PracMistAtrib NactiTextyZCiselniku(string aHodnotaTextFormatString = null)
    {
      // Codebooks are cached per attribute number only when a format string is given; otherwise
      // each row looks its own text up.
      Dictionary<short, Dictionary<string, string>> ciselniky = new Dictionary<short, Dictionary<string, string>>();
      foreach (StrPracmistoVlastnost atr in AtributyList)
      {
        // Rows with no codebook or no value keep the raw value as their text.
        if (string.IsNullOrEmpty(atr.Ciselnik) || atr.Hodnota == null)
        {
          continue;
        }
        if (aHodnotaTextFormatString == null)
        {
          atr.NactiTextZCiselniku(_platDatum);
          continue;
        }
        Dictionary<string, string> texty;
        if (!ciselniky.TryGetValue(atr.Cislo, out texty))
        {
          texty = atr.GetCiselnikDictionary(aHodnotaTextFormatString);
          ciselniky[atr.Cislo] = texty;
        }
        string text;
        // A value not found in the codebook keeps its previous text.
        if (texty.TryGetValue(atr.Hodnota, out text))
        {
          atr.HodnotaText = text;
        }
      }
      // Returns the same instance so the call can be chained after the constructor.
      return this;
    }

    /// <summary>Hodnota prvniho radku atributu mista, null kdyz atribut nema.</summary>
    public string HodnotaAtributu(int idPracMist, short cisloAtr)
    {
      short pocet;
      return HodnotaAtributu(idPracMist, cisloAtr, out pocet);
    }

    /// <summary>Hodnota prvniho radku atributu mista; soucast = pocet radku atributu u mista.</summary>
    public string HodnotaAtributu(int idPracMist, short cisloAtr, out short soucast)
    {
      // First row means the first in list order: rows come ordered by position, attribute and id,
      // with inherited copies placed after the row they fill in.
      List<StrPracmistoVlastnost> radky = AtributyList.FindAll(x => x.IdPracmist == idPracMist && x.Cislo == cisloAtr);
      // Number of the position's rows of that attribute, including inherited copies.
      soucast = (short)radky.Count;
      return radky.Count > 0 ? radky[0].Hodnota : null;
    }

    /// <summary>
    /// Radky atributu mista; s keDni jen radky platne k tomu dni, s jenVlastni bez radku zdedenych
    /// z nadrizenych mist.
    /// </summary>
    public List<StrPracmistoVlastnost> Atributy(int idPracMist, short cisloAtr, DateTime? keDni = null, bool jenVlastni = false)
    {
      // A null bound on a row counts as open; without keDni every row of the attribute is
      // returned.
      return AtributyList.FindAll(x => x.IdPracmist == idPracMist && x.Cislo == cisloAtr
        && (keDni == null || ((x.PlatnostOd == null || x.PlatnostOd <= keDni) && (x.PlatnostDo == null || x.PlatnostDo >= keDni)))
        && (!jenVlastni || !x.JeZdedenZPredka));
    }

    public string CisloPracovnihoMista(int idPracMist)
    {
      StrPracmistoVlastnost atr = AtributyList.Find(x => x.IdPracmist == idPracMist);
      // Takes the number from any loaded row of the position, and asks PracMisto.CisloPM only when
      // the position has no loaded row.
      return atr != null ? atr.CisPracmist : PracMisto.CisloPM(idPracMist);
    }
  }
}
