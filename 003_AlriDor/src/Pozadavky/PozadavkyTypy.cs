/*
 * Maps workflow request type codes such as "dovol" or "zmosudaju" to display labels, enum values,
 * numeric ids and icon classes, and decides which types the current customer and user may create.
 * TypyProZakaznika is the one availability check. It combines customer code tests,
 * Globals.RAActive switches and modules with right checks, and it skips the right checks when
 * ignorujPrava is set or the process is not a web app. GetTypy calls it for each known type and
 * builds a two-column DataTable of codes and full labels from SysStringToText. It sorts that table
 * by label and can prepend an "all" row and a blank row. GetTypyNabidkaZalozeni reuses the list
 * without podpis, and _pravoNaVytvoreniPozadavku layers the sensitive-request rule over plain
 * right checks.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Security;
using AlriDor.Data;
using AlriDor.Prava;
using System.ComponentModel;
using AlriDor.Obecne;
using AlriDor.Extensions;

namespace AlriDor.Pozadavky
{
  /// <summary>
  /// Stateless helper. Every member is static and reads customer, rights and global state through
  /// Zakaznik, PravaAkce and Globals on each call, so the same code can give different results for
  /// different users.
  /// </summary>
  public static class PozadavkyTypy
  {
    /// <summary>
    /// Turns a type code into a label marker and passes it through ReadGlobalResource.ZmenaTextu.
    /// The zkraceny flag picks the short form where one exists. Exact codes are compared before the
    /// prefix branch, so "dokument" gets its fixed label while "dokument3" goes to GetPopisekPrava.
    /// A null text throws at Trim, and any unmatched code yields the "chybný text" marker.
    /// </summary>
    public static string SysStringToText(string text, bool zkraceny = true)
    {
      // Surrounding whitespace is removed first, so "dovol " with a trailing space still matches
      // the "dovol" branch.
      text = text.Trim();

      // For many codes both forms are identical, so zkraceny only matters where the two strings
      // differ. For example, "sluzc" gives "[%Služ. cesta%]" when short and "[%Služební cesta%]"
      // when full.
      if (text == "dovol")
      {
        text = zkraceny ? "[%Dovolená%]" : "[%Dovolená%]";
      }
      else if (text == "prevdov")
      {
        text = zkraceny ? "[%Převod dovolené%]" : "[%Převod dovolené%]";
      }
      else if (text == "sluzc")
      {
        text = zkraceny ? "[%Služ. cesta%]" : "[%Služební cesta%]";
      }
      else if (text == "dochazka")
      {
        text = zkraceny ? "[%Docházka%]" : "[%Docházka%]";
      }
      else if (text == "nahrv")
      {
        text = zkraceny ? "[%Náhr. volno%]" : "[%Náhradní volno%]";
      }
      else if (text == "skol")
      {
        text = zkraceny ? "[%Přihlášení na školení%]" : "[%Přihlášení na školení%]";
      }
      else if (text == "zmosudaju")
      {
        text = zkraceny ? "[%Zm. os. údajů%]" : "[%Změna osobních údajů%]";
      }
      else if (text == "odmeny")
      {
        text = zkraceny ? "[%Odměny%]" : "[%Odměny%]";
      }
      else if (text == "benefit")
      {
        text = zkraceny ? "[%Benefit%]" : "[%Benefit%]";
      }
      else if (text == "absence")
      {
        text = zkraceny ? "[%Nepřítomnost na pracovišti%]" : "[%Nepřítomnost na pracovišti%]";
      }
      else if (text == "overovani")
      {
        text = zkraceny ? "[%Ověřování%]" : "[%Ověřování%]";
      }
      else if (text == "konflikt")
      {
        text = zkraceny ? "[%Konflikt%]" : "[%Hlášení konfliktů%]";
      }
      else if (text == "stabs")
      {
        text = zkraceny ? "[%Storno nepřítomnosti%]" : "[%Storno nepřítomnosti%]";
      }
      else if (text == "plandovol")
      {
        text = zkraceny ? "[%Plán dovolené%]" : "[%Plán dovolené%]";
      }
      else if (text == "relev")
      {
        text = zkraceny ? "[%Prohl. Compliance%]" : "[%Prohlášení Compliance%]";
      }
      else if (text == "nastupzam")
      {
        text = zkraceny ? "[%Nový zaměstnanec%]" : "[%Nový zaměstnanec%]";
      }
      else if (text == "zmppv")
      {
        text = zkraceny ? "[%Změna v p.p.v.%]" : "[%Změna v pracovněprávním vztahu%]";
      }
      else if (text == "dobanaproj")
      {
        text = zkraceny ? "[%Doba na proj.%]" : "[%Doba na projektech%]";
      }
      else if (text == "premie")
      {
        text = zkraceny ? "[%Prémie%]" : "[%Prémie%]";
      }
      else if (text == "premiegum")
      {
        // premiegum and premiefo share the short label with premie, so only the full labels tell
        // the three apart.
        text = zkraceny ? "[%Prémie%]" : "[%Prémie G%]";
      }
      else if (text == "premiefo")
      {
        text = zkraceny ? "[%Prémie%]" : "[%Prémie FO%]";
      }
      else if (text == "vydaje")
      {
        text = zkraceny ? "[%Běžné výdaje%]" : "[%Běžné výdaje%]";
      }
      else if (text == "dokument")
      {
        // This label is fixed whatever zkraceny says; pracmisto, zmuctu and odmenysl below behave
        // the same way.
        text = "[%Dokument%]";
      }
      else if (text == "pracmisto")
      {
        text = "[%Pracovní místo%]";
      }
      else if (text == "zmuctu")
      {
        text = "[%Změna účtu%]";
      }
      else if (text == "danprohl")
      {
        text = zkraceny ? "[%Prohlášení k dani%]" : "[%Prohlášení k dani%]";
      }
      else if (text == "zroczuct")
      {
        text = zkraceny ? "[%Žádost o roční zúčtování%]" : "[%Žádost o roční zúčtování%]";
      }
      else if (text == "odmenysl")
      {
        text = "[%Odměny sloupcově%]";
      }
      else if (text == "katvzdel")
      {
        text = zkraceny ? "[%Vzděl. aktivita%]" : "[%Vzdělávací aktivita%]";
      }
      else if (text == "podpis")
      {
        text = zkraceny ? "[%Podpis%]" : "[%Podpis dokumentu%]";
      }
      else if (text == "vozidlo")
      {
        text = zkraceny ? "[%Vozidlo%]" : "[%Přidání vozidla%]";
      }
      else if (text == "preprava")
      {
        text = zkraceny ? "[%Přeprava%]" : "[%Přeprava%]";
      }
      else if (text == "annual")
      {
        text = zkraceny ? "[%Výroční prohlášení%]" : "[%Výroční prohlášení%]";
      }
      else if (text == "budget")
      {
        text = zkraceny ? "[%Převod z budgetu%]" : "[%Převod z budgetu%]";
      }
      else if (text == "zalozskol")
      {
        text = zkraceny ? "[%Školení%]" : "[%Školení%]";
      }
      else if (text == "odmenysl1")
      {
        // These codes take their labels from the request classes, so an instance is created only
        // to call GetPopisek with the same zkraceny flag.
        var pozadavekOdmenySl1 = new Pozadavekodmenysl1();
        text = pozadavekOdmenySl1.GetPopisek(zkraceny);
      }
      else if (text == "odmenysl2")
      {
        var pozadavekOdmenySl2 = new Pozadavekodmenysl2();
        text = pozadavekOdmenySl2.GetPopisek(zkraceny);
      }
      else if (text == "odmenysl3")
      {
        var pozadavekOdmenySl3 = new Pozadavekodmenysl3();
        text = pozadavekOdmenySl3.GetPopisek(zkraceny);
      }
      else if (text == "odmenysl4")
      {
        var pozadavekOdmenySl4 = new Pozadavekodmenysl4();
        text = pozadavekOdmenySl4.GetPopisek(zkraceny);
      }
      else if (text == "odmenysl5")
      {
        var pozadavekOdmenySl5 = new Pozadavekodmenysl4();
        text = pozadavekOdmenySl5.GetPopisek(zkraceny);
      }
      else if (text == "predpisy")
      {
        text = zkraceny ? "[%Prohlášení-předpisy a normy%]" : "[%Prohlášení-předpisy a normy%]";
      }
      else if (text == "odmenypt")
      {
        // The label for this code depends on the current customer code: one customer gets its own
        // marker and every other customer the generic one.
        if (Zakaznik.IsCurrent("JALRITOR"))
        {
          text = zkraceny ? "[%Odměny Ptáček%]" : "[%Odměny Ptáček%]";
        }
        else
        {
          text = zkraceny ? "[%Odměňování%]" : "[%Odměňování%]";
        }
      }
      else if (text == "pujcvuz")
      {
        text = zkraceny ? "[%Zapůjčení vozidla%]" : "[%Zapůjčení služebního vozidla%]";
      }
      else if (text == "rozphod")
      {
        text = zkraceny ? "[%Rozpis hodin%]" : "[%Rozpis hodin na projekty%]";
      }
      else if (text == "zadostdnp")
      {
        text = zkraceny ? "[%Žádost o DNP%]" : "[%Žádost o dávku nemocenského pojištění%]";
      }
      else if (text == "zavazek")
      {
        // zavazek, pomucky, lekprohl, onboard, offboard and dlouzapvoz also delegate to GetPopisek
        // on a new request instance, so their wording lives in those classes.
        var pozadavekZavazek = new Pozadavekzavazek();
        text = pozadavekZavazek.GetPopisek(zkraceny);
      }
      else if (text == "pomucky")
      {
        var pozadavekPomucky = new Pozadavekpomucky();
        text = pozadavekPomucky.GetPopisek(zkraceny);
      }
      else if (text == "lekprohl")
      {
        var pozadavekLekProhl = new Pozadaveklekprohl();
        text = pozadavekLekProhl.GetPopisek(zkraceny);
      }
      else if (text == "onboard")
      {
        var pozadavekOnboard = new Pozadavekonboard();
        text = pozadavekOnboard.GetPopisek(zkraceny);
      }
      else if (text == "offboard")
      {
        var pozadavekOffboard = new Pozadavekoffboard();
        text = pozadavekOffboard.GetPopisek(zkraceny);
      }
      else if (text == "dlouzapvoz")
      {
        var pozadavekDlouzapvoz = new Pozadavekdlouzapvoz();
        text = pozadavekDlouzapvoz.GetPopisek(zkraceny);
      }
      else if ((text.Left(8) == "dokument" && text.Length > 8) || (text.Left(7) == "zavazek" && text.Length > 7) || (text.Left(7) == "pomucky" && text.Length > 7))
      {
        // Only suffixed variants reach this branch, because the bare "dokument", "zavazek" and
        // "pomucky" matched earlier and the length tests exclude the bare words. GetPopisekPrava
        // returns a tuple and only its first item is used as the label. For example, "zavazek2" is
        // resolved here.
        var popisekPrava = PozadavekZpracovaniAbstract.GetPopisekPrava(text, zkraceny);
        text = popisekPrava.Item1;
      }
      else
      {
        // Unknown codes, including an empty string after trimming, end here rather than throwing,
        // so callers always get some text back.
        text = zkraceny ? "[%chybný text%]" : "[%chybný text%]";
      }

      // Every branch, including the GetPopisek ones, passes through ZmenaTextu exactly once here
      // before returning.
      return ReadGlobalResource.ZmenaTextu(text);
    }

    /// <summary>
    /// The enum member's name is used as the code, so enum names must match the strings
    /// SysStringToText knows. The short label is returned because zkraceny keeps its default. For
    /// example, nespecifikovano has no branch there and yields the "chybný text" marker.
    /// </summary>
    public static string EnumToText(PozadavekTyp typ)
    {
      return SysStringToText(typ.ToString());
    }

    /// <summary>
    /// Parses by member name, case-sensitive as Enum.TryParse is by default. Unknown or null input
    /// returns nespecifikovano. A numeric string such as "5" also parses and gives the enum value
    /// 5, whether or not a member has that value.
    /// </summary>
    public static PozadavekTyp SysStringToEnum(string typ)
    {
      PozadavekTyp ret;

      if (Enum.TryParse(typ, out ret))
      {
        return ret;
      }

      return PozadavekTyp.nespecifikovano;
    }

    /// <summary>
    /// The result depends only on the class name, so a class whose trimmed name is not an enum
    /// member maps to nespecifikovano.
    /// </summary>
    public static PozadavekTyp TypeToEnum(Type type)
    {
      var arrayString = type.ToString().Split('.');

      // The type name is reduced to its last segment, and its first 9 characters are dropped. For
      // example, "AlriDor.Pozadavky.Pozadavekdovol" becomes "Pozadavekdovol", then "dovol". A
      // class name shorter than 9 characters makes Substring throw.
      return SysStringToEnum(arrayString[arrayString.Length - 1].Substring(9));
    }

    /// <summary>
    /// Returns the numeric id for a code. Comparison is exact, untrimmed and case-sensitive, so
    /// "Dovol" or "dovol " skip the fixed ids and go to the database lookup at the end.
    /// </summary>
    public static int SysStringToId(string typ)
    {
      if (typ == "odmeny")
      {
        return 1;
      }

      if (typ == "dovol")
      {
        return 2;
      }

      if (typ == "dochazka")
      {
        return 3;
      }

      if (typ == "nahrv")
      {
        return 4;
      }

      if (typ == "sluzc")
      {
        return 5;
      }

      if (typ == "zmosudaju")
      {
        return 6;
      }

      if (typ == "skol")
      {
        return 7;
      }

      if (typ == "benefit")
      {
        return 8;
      }

      if (typ == "overovani")
      {
        return 9;
      }

      if (typ == "konflikt")
      {
        return 10;
      }

      if (typ == "plandovol")
      {
        return 10;
      }

      if (typ == "absence")
      {
        return 11;
      }

      if (typ == "stabs")
      {
        return 12;
      }

      if (typ == "relev")
      {
        return 13;
      }

      if (typ == "nastupzam")
      {
        return 14;
      }

      if (typ == "zmppv")
      {
        return 15;
      }

      if (typ == "dobanaproj")
      {
        return 16;
      }

      if (typ == "premie")
      {
        return 18;
      }

      if (typ == "premiegum")
      {
        return 19;
      }

      if (typ == "vydaje")
      {
        return 20;
      }

      if (typ == "dokument")
      {
        return 21;
      }

      if (typ == "pracmisto")
      {
        return 22;
      }

      if (typ == "zmuctu")
      {
        return 23;
      }

      if (typ == "danprohl")
      {
        return 24;
      }

      if (typ == "zroczuct")
      {
        return 25;
      }

      if (typ == "odmenysl")
      {
        return 26;
      }

      if (typ == "premiefo")
      {
        return 27;
      }

      if (typ == "katvzdel")
      {
        return 28;
      }

      if (typ == "podpis")
      {
        return 29;
      }

      if (typ == "vozidlo")
      {
        return 30;
      }

      if (typ == "preprava")
      {
        return 31;
      }

      if (typ == "prevdov")
      {
        return 32;
      }

      if (typ == "annual")
      {
        return 33;
      }

      if (typ == "budget")
      {
        return 34;
      }

      if (typ == "zalozskol")
      {
        return 35;
      }

      if (typ == "odmenysl1")
      {
        return 36;
      }

      if (typ == "odmenysl2")
      {
        return 37;
      }

      if (typ == "odmenysl3")
      {
        return 38;
      }

      if (typ == "odmenysl4")
      {
        return 39;
      }

      if (typ == "odmenysl5")
      {
        return 40;
      }

      if (typ == "predpisy")
      {
        return 41;
      }

      if (typ == "odmenypt")
      {
        return 42;
      }

      if (typ == "pujcvuz")
      {
        return 43;
      }

      if (typ == "rozphod")
      {
        return 44;
      }

      if (typ == "zadostdnp")
      {
        return 45;
      }

      // Suffixed codes have fixed ids as well. For example, "dokument3" gives 48 and "zavazek1"
      // gives 56, while the bare "zavazek" and "pomucky" have their own ids 61 and 62.
      if (typ == "dokument1")
      {
        return 46;
      }

      if (typ == "dokument2")
      {
        return 47;
      }

      if (typ == "dokument3")
      {
        return 48;
      }

      if (typ == "dokument4")
      {
        return 49;
      }

      if (typ == "dokument5")
      {
        return 50;
      }

      if (typ == "dokument6")
      {
        return 51;
      }

      if (typ == "dokument7")
      {
        return 52;
      }

      if (typ == "dokument8")
      {
        return 53;
      }

      if (typ == "dokument9")
      {
        return 54;
      }

      if (typ == "dokument10")
      {
        return 55;
      }

      if (typ == "zavazek1")
      {
        return 56;
      }

      if (typ == "zavazek2")
      {
        return 57;
      }

      if (typ == "zavazek3")
      {
        return 58;
      }

      if (typ == "zavazek4")
      {
        return 59;
      }

      if (typ == "zavazek5")
      {
        return 60;
      }

      if (typ == "zavazek")
      {
        return 61;
      }

      if (typ == "pomucky")
      {
        return 62;
      }

      if (typ == "pomucky1")
      {
        return 63;
      }

      if (typ == "pomucky2")
      {
        return 64;
      }

      if (typ == "pomucky3")
      {
        return 65;
      }

      if (typ == "pomucky4")
      {
        return 66;
      }

      if (typ == "pomucky5")
      {
        return 67;
      }

      if (typ == "lekprohl")
      {
        return 68;
      }

      if (typ == "onboard")
      {
        return 69;
      }

      if (typ == "offboard")
      {
        return 70;
      }

      if (typ == "dlouzapvoz")
      {
        return 71;
      }

      // Codes without a fixed id are looked up in workfl_master, excluding the row with id 0. The
      // code travels as the named parameter @typ, so its text is not spliced into the SQL string.
      var strsql = "Select id from workfl_master where typ=@typ and id<>0";
      ParametryPrikazu param = new ParametryPrikazu() { new VelmeZoString("typ", typ) };

      return SqlPrikaz.ExecuteScalar<int>(strsql, 0, ref param);
    }

    [DataObjectMethod(DataObjectMethodType.Select, false)]
    public static DataTable GetTypy(bool vcetne_vse, bool vcetne_dochazka, bool emptyRow)
    {
      return GetTypy(vcetne_vse, vcetne_dochazka, emptyRow, false);
    }

    [DataObjectMethod(DataObjectMethodType.Select, false)]
    public static DataTable GetTypy(bool vcetne_vse, bool vcetne_dochazka, bool emptyRow, bool ignorujPrava)
    {
      // Outside a web app, as reported by Globals.IsWebApp, rights are ignored here and in
      // TypyProZakaznika, so only customer, switch and module tests decide.
      if (!Globals.IsWebApp())
      {
        ignorujPrava = true;
      }

      // Both columns hold strings. typ holds the code the other methods here accept, and typ_text
      // holds the full label (zkraceny false).
      DataTable ret = new DataTable();
      ret.Columns.Add("typ", typeof(string));
      ret.Columns.Add("typ_text", typeof(string));
      DataRow dataRow = null;

      if (TypyProZakaznika("dovol", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "dovol";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("sluzc", ignorujPrava))
      {
        // For one customer code, TypyProZakaznika always allows sluzc, but the list then shows it
        // only when at least one of the three flags is true.
        if (!Zakaznik.IsCurrent("ALVEBEX") || vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "sluzc";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (vcetne_dochazka && TypyProZakaznika("dochazka", ignorujPrava))
      {
        // dochazka already requires vcetne_dochazka. When the "vse" row is requested as well,
        // PozadavekSeznam.VyloucitTypDochazka can still drop it.
        if (!vcetne_vse || !PozadavekSeznam.VyloucitTypDochazka)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "dochazka";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("nahrv", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "nahrv";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("skol", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "skol";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("zmosudaju", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zmosudaju";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      // odmeny is gated here only by right 171 or ignorujPrava, not by TypyProZakaznika, so that
      // method's customer tests for odmeny do not affect this list.
      if (ignorujPrava || PravaAkce.PristupPovolen(171))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmeny";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("benefit", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "benefit";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("absence", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "absence";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("overovani", ignorujPrava))
      {
        // overovani needs both the customer check and right 172. With ignorujPrava the right is
        // not checked.
        if (ignorujPrava || PravaAkce.PristupPovolen(172))
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "overovani";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("konflikt", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "konflikt";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      // relev is listed only when it is available and vcetne_dochazka is true; both operands are
      // evaluated either way.
      if (TypyProZakaznika("relev", ignorujPrava) & vcetne_dochazka)
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "relev";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("stabs", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "stabs";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("plandovol", ignorujPrava))
      {
        // This is the flag gate shared by premiefo, katvzdel, predpisy and odmenypt below: with
        // all three flags false the type is skipped.
        if (vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "plandovol";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("zmppv", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zmppv";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("nastupzam", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "nastupzam";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("dobanaproj", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "dobanaproj";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("premie", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "premie";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("premiegum", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "premiegum";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("premiefo", ignorujPrava))
      {
        if (vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "premiefo";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("vydaje", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "vydaje";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("dokument", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "dokument";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("pracmisto", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "pracmisto";
        // The label is built directly rather than through SysStringToText, and it equals the full
        // label that method returns for this code; zmuctu below does the same.
        dataRow["typ_text"] = ReadGlobalResource.ZmenaTextu("[%Pracovní místo%]");
      }

      if (TypyProZakaznika("zmuctu", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zmuctu";
        dataRow["typ_text"] = ReadGlobalResource.ZmenaTextu("[%Změna účtu%]");
      }

      if (TypyProZakaznika("danprohl", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "danprohl";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("zroczuct", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zroczuct";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("katvzdel", ignorujPrava))
      {
        if (vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "katvzdel";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("podpis", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "podpis";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("vozidlo", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "vozidlo";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("preprava", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "preprava";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("prevdov", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "prevdov";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("annual", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "annual";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("budget", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "budget";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("zalozskol", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zalozskol";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl1", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl1";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl2", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl2";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl3", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl3";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl4", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl4";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("odmenysl5", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "odmenysl5";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("predpisy", ignorujPrava))
      {
        if (vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "predpisy";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("odmenypt", ignorujPrava))
      {
        if (vcetne_vse || vcetne_dochazka || emptyRow)
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = "odmenypt";
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      if (TypyProZakaznika("pujcvuz", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "pujcvuz";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      // rozphod never reaches the table, because TypyProZakaznika returns false for it in every
      // case.
      if (TypyProZakaznika("rozphod", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "rozphod";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("zadostdnp", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zadostdnp";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("zavazek", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "zavazek";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("pomucky", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "pomucky";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("lekprohl", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "lekprohl";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("onboard", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "onboard";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("offboard", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "offboard";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      if (TypyProZakaznika("dlouzapvoz", ignorujPrava))
      {
        dataRow = ret.Rows.Add();
        dataRow["typ"] = "dlouzapvoz";
        dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
      }

      // Numbered codes are built from the loop counter, so i = 3 gives "dokument3". A variant is
      // listed only when TypyProZakaznika finds its class and its number is switched on.
      for (int i = 1; i <= 10; i++)
      {
        if (TypyProZakaznika(string.Concat("dokument", i), ignorujPrava))
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = string.Concat("dokument", i);
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      // zavazek1 to zavazek5 and pomucky1 to pomucky5 share one loop. Their order here does not
      // matter because the table is sorted next.
      for (int i = 1; i <= 5; i++)
      {
        if (TypyProZakaznika(string.Concat("zavazek", i), ignorujPrava))
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = string.Concat("zavazek", i);
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }

        if (TypyProZakaznika(string.Concat("pomucky", i), ignorujPrava))
        {
          dataRow = ret.Rows.Add();
          dataRow["typ"] = string.Concat("pomucky", i);
          dataRow["typ_text"] = SysStringToText(dataRow["typ"].ToString(), false);
        }
      }

      // Rows are sorted by label with the default string ordering. CopyToDataTable throws on an
      // empty sequence, hence the row count guard; an empty table is returned as built, with its
      // two columns.
      if (ret.Rows.Count > 0)
      {
        var serazene = from r in ret.AsEnumerable() orderby r.Field<string>("typ_text") select r;
        ret = serazene.CopyToDataTable();
      }

      // The row is inserted after sorting so it stays on top. If emptyRow is also set, the blank
      // row goes to index 0 afterwards, and the order becomes blank, "vse", then the sorted types.
      if (vcetne_vse)
      {
        DataRow row = ret.NewRow();
        row["typ"] = "vse";
        row["typ_text"] = ReadGlobalResource.ZmenaTextu("[%Vše%]");
        ret.Rows.InsertAt(row, 0);
      }

      if (emptyRow)
      {
        // The blank row has an empty code, which GetIcon maps to an empty icon string.
        DataRow row = ret.NewRow();
        row["typ"] = "";
        row["typ_text"] = "";
        ret.Rows.InsertAt(row, 0);
      }

      return ret;
    }

    /// <summary>The types available to the current customer and user, without the optional ones.</summary>
    public static DataTable GetTypy()
    {
      return GetTypy(false, false, false);
    }

    [DataObjectMethod(DataObjectMethodType.Select, false)]
    public static DataTable GetTypyNabidkaZalozeni()
    {
      var ret = GetTypy(false, false, false);

      if (ret.Rows.Count > 0)
      {
        // smazat podpis
        var rows = ret.AsEnumerable().Where(t => t["typ"].GetString() != "podpis");
        // CopyToDataTable throws when no rows remain, for example when podpis was the only
        // available type. Clone then returns an empty table with the same two columns.
        if (rows.Any())
        {
          ret = rows.CopyToDataTable();
        }
        else
        {
          ret = ret.Clone();
        }
      }

      return ret;
    }

    [Author("XY", "10.3.2010")]
    public static bool TypyProZakaznika(string typ)
    {
      return TypyProZakaznika(typ, false);
    }

    [Author("XY", "10.3.2010")]
    public static bool TypyProZakaznika(string typ, bool ignorujPrava)
    {
      // The code goes through InputChecker.Text with a limit of 10 before any comparison. The
      // longest codes here, such as "dokument10", "dobanaproj" and "dlouzapvoz", are exactly 10
      // characters.
      typ = InputChecker.Text(typ, 10, "typ");

      if (!Globals.IsWebApp())
      {
        ignorujPrava = true;
      }

      if (typ == "dovol")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(361))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "sluzc")
      {
        // For one customer code sluzc is available before rights are considered, so ignorujPrava
        // makes no difference there.
        if (Zakaznik.IsCurrent("ALVEBEX"))
        {
          return true;
        }
        if (ignorujPrava || PravaAkce.PristupPovolen(182))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "dochazka")
      {
        // dochazka has no right check; every customer except the two codes tested gets it.
        if (Zakaznik.IsCurrent("KRAJ_DRANEDOR"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("ALVEBEX"))
        {
          return false;
        }

        return true;
      }

      if (typ == "nahrv")
      {
        // Customer exclusions are tested before rights, so ignorujPrava cannot re-enable the type
        // for those customers. skol, odmeny and benefit below follow the same order.
        if (Zakaznik.IsCurrent("KRAJ_DRANEDOR"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("OBTEVIO_POJISTOVNA"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("BELROTRO"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("DALMEVIK"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("SELROZO"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("PELLEBEX"))
        {
          return false;
        }

        if (ignorujPrava || PravaAkce.PristupPovolen(184))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "skol")
      {

        if (Zakaznik.IsCurrent("BELROTRO"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("OBTEVIO_POJISTOVNA"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("DALMEVIK"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("SELROZO"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("TALTANO"))
        {
          return false;
        }

        if (Zakaznik.IsCurrent("ALVEBEX"))
        {
          return false;
        }

        if (ignorujPrava || PravaAkce.PristupPovolen(183))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "zmosudaju")
      {
        // Checks routed through _pravoNaVytvoreniPozadavku also apply the sensitive-request rule,
        // unlike direct PravaAkce.PristupPovolen calls.
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(215))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "odmeny")
      {
        // Order matters here. One customer code is excluded first, several others get odmeny with
        // no right check, two more are excluded, and only the remaining customers fall back to
        // right 171.
        if (Zakaznik.IsCurrent("KRAJ_DRANEDOR"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ELTAVEL_GROUP"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("ZENRARA"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("MOR SLEZ KRAJ"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("LORMENIA CZECH REPUBLIC"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("MELBELOR"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("DALMEVIK"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("TALTANO"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("ALVEBEX"))
        {
          return false;
        }
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(171))
        {
          return true;
        }
        else
        {
          return false;
        }

      }

      if (typ == "benefit")
      {
        if (Zakaznik.IsCurrent("NORVAVIO"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("DALMEVIK"))
        {
          return false;
        }
        if (Zakaznik.IsCurrent("ALVEBEX"))
        {
          return false;
        }
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(185))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "absence")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(180))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      // These customer-only codes are available for one customer code. For any other customer no
      // later branch matches, and the method ends at false.
      if (typ == "overovani" && Zakaznik.IsCurrent("DALRANIA"))
      {
        return true;
      }

      if (typ == "konflikt" && Zakaznik.IsCurrent("DALRANIA"))
      {
        return true;
      }

      if (typ == "relev" && Zakaznik.IsCurrent("DALRANIA"))
      {
        return true;
      }

      if (typ == "stabs")
      {
        // Two customer codes get stabs unconditionally; all others need right 181.
        if (Zakaznik.IsCurrent("DALMEVIK"))
        {
          return true;
        }
        if (Zakaznik.IsCurrent("TALTANO"))
        {
          return true;
        }
        if (ignorujPrava || PravaAkce.PristupPovolen(181))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "plandovol")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(233))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "nastupzam")
      {
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(209))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "zmppv")
      {
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(208))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "dobanaproj")
      {
        // The right is tested first and the customer second, and both must pass. For example, a
        // user with right 217 at a customer other than the two listed gets false.
        if (ignorujPrava || PravaAkce.PristupPovolen(217))
        {
          if (Zakaznik.IsCurrent("FENRALOR") || Zakaznik.IsCurrent("BLANKYT"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "premie")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(228))
        {
          if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("GALTATIA"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "premiegum")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(241))
        {
          if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("LORVITO"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "premiefo")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(341))
        {
          if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("PELRONO"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "vydaje")
      {
        // One customer code passes both the right test and the module test on its own. Every other
        // customer needs right 262 (or ignorujPrava) and the Vydaje module.
        if (ignorujPrava || PravaAkce.PristupPovolen(262) || Zakaznik.IsCurrent("ALRIDOR"))
        {
          if (Zakaznik.HasModul(AppModul.Vydaje) || Zakaznik.IsCurrent("ALRIDOR"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "dokument")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(284))
        {
          return true;
        }
        return false;
      }

      if (typ == "pracmisto")
      {
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(302))
        {
          return true;
        }
        return false;
      }

      if (typ == "zmuctu")
      {
        if (ignorujPrava || _pravoNaVytvoreniPozadavku(303))
        {
          return true;
        }
        return false;
      }

      if (typ == "danprohl")
      {
        // This needs the DANOVKA switch or one of two customer codes, and then right 319 through
        // the sensitive-request rule; zroczuct below uses right 320 the same way.
        return (Globals.RAActive("DANOVKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")) && (ignorujPrava || _pravoNaVytvoreniPozadavku(319));
      }

      if (typ == "zroczuct")
      {
        return (Globals.RAActive("DANOVKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")) && (ignorujPrava || _pravoNaVytvoreniPozadavku(320));
      }

      if (typ == "odmenysl")
      {
        return ignorujPrava || _pravoNaVytvoreniPozadavku(322);
      }

      if (typ == "katvzdel")
      {
        // && binds tighter than ||, so with ignorujPrava the KATALOG_VZDELAVACICH_AKTIVIT switch
        // is not consulted. Otherwise both right 353 and the switch are required.
        if (ignorujPrava || PravaAkce.PristupPovolen(353) && Globals.RAActive("KATALOG_VZDELAVACICH_AKTIVIT"))
        {
          return true;
        }
        return false;
      }

      if (typ == "podpis")
      {
        // podpis ignores ignorujPrava and rights entirely; only the BEZPAPIROVE_HR switch or the
        // two customer codes decide.
        if (Globals.RAActive("BEZPAPIROVE_HR") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
        {
          return true;
        }
        return false;
      }

      if (typ == "vozidlo")
      {
        // vozidlo needs all three of the following: the right (or ignorujPrava), the SluzebniCesty
        // module, and one of three customer codes.
        if (ignorujPrava || PravaAkce.PristupPovolen(377))
        {
          if (Zakaznik.HasModul(AppModul.SluzebniCesty))
          {
            if (Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
              return true;
            }
          }
          return false;
        }
        return false;
      }

      if (typ == "preprava")
      {
        // preprava needs right 378 (or ignorujPrava), plus either the SENAT customer code or the
        // WF_PREPRAVA switch.
        if (ignorujPrava || PravaAkce.PristupPovolen(378))
        {
          if (Zakaznik.IsCurrent("SENAT") || Globals.RAActive("WF_PREPRAVA"))
          {
            return true;
          }
          return false;
        }
        return false;
      }

      if (typ == "prevdov")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(384))
        {
          return true;
        }
        return false;
      }

      if (typ == "annual" && Zakaznik.IsCurrent("DALRANIA"))
      {
        return true;
      }

      if (typ == "budget")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(394))
        {
          return true;
        }
        return false;
      }

      if (typ == "zalozskol")
      {
        if (ignorujPrava || PravaAkce.PristupPovolen(397))
        {
          return true;
        }
        return false;
      }

      if (typ == "odmenysl1")
      {
        // Each numbered odmenysl variant needs its number enabled by SloupcoveOdmenyExtraTypy and
        // its own right id. The ids run 407, 409, 411, 413 and 415.
        return
          Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(1) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(407));
      }

      if (typ == "odmenysl2")
      {
        return
          Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(2) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(409));
      }

      if (typ == "odmenysl3")
      {
        return
          Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(3) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(411));
      }

      if (typ == "odmenysl4")
      {
        return
          Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(4) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(413));
      }

      if (typ == "odmenysl5")
      {
        return
          Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(5) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(415));
      }

      if (typ == "predpisy")
      {
        return (Zakaznik.IsCurrent("DALRANIA"));
      }

      if (typ == "odmenypt")
      {
        // odmenypt depends only on the customer code, and no right is checked.
        return
          Zakaznik.IsCurrent("JALRITOR") ||
          Zakaznik.IsCurrent("BRIVONIA_GROUP") ||
          Zakaznik.IsCurrent("LOM") ||
          Zakaznik.IsCurrent("CZ FENNERO") ||
          Zakaznik.IsCurrent("PHOENIX GROUP");
      }

      if (typ == "pujcvuz")
      {
        // With ignorujPrava the user's own permission is skipped, but action 447 must still be in
        // PravaAkce.DostupneAkce, so the type can stay unavailable even then.
        if (ignorujPrava)
        {
          return PravaAkce.DostupneAkce.Contains(447);
        }
        else
        {
          return PravaAkce.PristupPovolen(447);
        }
      }

      if (typ == "rozphod")
      {
        return false;
      }

      if (typ == "zadostdnp")
      {
        // This needs the EPODANI_CSSZ_NEMPRI25 switch, then right 514 through the
        // sensitive-request rule.
        return
          Globals.RAActive("EPODANI_CSSZ_NEMPRI25") &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(514));
      }

      if (typ == "zavazek")
      {
        // The customer or BOARDING gate here is the same one used by onboard, offboard and
        // dlouzapvoz below. Only the bare "zavazek" code matches this branch.
        return
          (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BOARDING")) &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(547));
      }

      // Numbered document types resolve to classes by name. For example, "dokument3" gives cislo 3
      // and the class AlriDor.Pozadavky.Pozadavekdokument3. A suffix that is not a number, such as
      // "dokumentx", makes Convert.ToInt16 throw. If no such class exists, the check falls through
      // to the remaining branches and ends at false.
      if (typ.Left(8) == "dokument" && typ.Length > 8)
      {
        int cislo = Convert.ToInt16(typ.Substring(8));
        Type type = Type.GetType("AlriDor.Pozadavky.Pozadavekdokument" + cislo);

        if (type != null)
        {
          var pozadavek = (Pozadavekdokument)Activator.CreateInstance(type);
          // ExtraTypy(cislo) decides whether this number is switched on. When it is not, the
          // result is false even with ignorujPrava, and the instance above only supplies the right
          // id through IdPravaEditace.
          if (Pozadavekdokument.ExtraTypy(cislo))
          {
            if (!ignorujPrava)
            {
              return _pravoNaVytvoreniPozadavku(pozadavek.IdPravaEditace.Value);
            }
            else
            {
              return true;
            }
          }
          return false;
        }
      }

      if (typ.Left(7) == "zavazek" && typ.Length > 7)
      {
        // Resolution works as in the document branch above: "zavazek2" gives cislo 2 and the class
        // AlriDor.Pozadavky.Pozadavekzavazek2, and a suffix that is not a number throws.
        int cislo = Convert.ToInt16(typ.Substring(7));
        Type type = Type.GetType("AlriDor.Pozadavky.Pozadavekzavazek" + cislo);

        if (type != null)
        {
          var pozadavek = (Pozadavekzavazek)Activator.CreateInstance(type);
          if (Pozadavekzavazek.ExtraTypy(cislo))
          {
            if (!ignorujPrava)
            {
              return _pravoNaVytvoreniPozadavku(pozadavek.IdPravaEditace.Value);
            }
            else
            {
              return true;
            }
          }
          return false;
        }
      }

      if (typ == "pomucky")
      {
        // The bare code is kept out of the prefix branch below by its length test. It depends on
        // Pozadavekpomucky.EnabledProZakaznika and right 551.
        return
          Pozadavekpomucky.EnabledProZakaznika &&
          (ignorujPrava || _pravoNaVytvoreniPozadavku(551));
      }
      if (typ.Left(7) == "pomucky" && typ.Length > 7)
      {
        // This mirrors the zavazek branch: "pomucky4" resolves to the class Pozadavekpomucky4,
        // whose IdPravaEditace supplies the right id once ExtraTypy(4) allows it.
        int cislo = Convert.ToInt16(typ.Substring(7));
        Type type = Type.GetType("AlriDor.Pozadavky.Pozadavekpomucky" + cislo);

        if (type != null)
        {
          var pozadavek = (Pozadavekpomucky)Activator.CreateInstance(type);
          if (Pozadavekpomucky.ExtraTypy(cislo))
          {
            if (!ignorujPrava)
            {
              return _pravoNaVytvoreniPozadavku(pozadavek.IdPravaEditace.Value);
            }
            else
            {
              return true;
            }
          }
          return false;
        }
      }

      if (typ == "lekprohl")
      {
        // The right id comes from a new Pozadaveklekprohl instance and is checked with
        // PravaAkce.PristupPovolen directly, so the sensitive-request rule does not apply to
        // lekprohl.
        if (ignorujPrava || PravaAkce.PristupPovolen(new Pozadaveklekprohl().IdPravaEditace.Value))
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      if (typ == "onboard")
      {
        // onboard, offboard and dlouzapvoz are all gated the same way: a customer code or the
        // BOARDING switch first, then the class's own right id through the sensitive-request rule.
        if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BOARDING"))
        {
          if (!ignorujPrava)
          {
            return _pravoNaVytvoreniPozadavku(new Pozadavekonboard().IdPravaEditace.Value);
          }
          else
          {
            return true;
          }
        }
        return false;
      }

      if (typ == "offboard")
      {
        if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BOARDING"))
        {
          if (!ignorujPrava)
          {
            return _pravoNaVytvoreniPozadavku(new Pozadavekoffboard().IdPravaEditace.Value);
          }
          else
          {
            return true;
          }
        }
        return false;
      }

      if (typ == "dlouzapvoz")
      {
        if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BOARDING"))
        {
          if (!ignorujPrava)
          {
            return _pravoNaVytvoreniPozadavku(new Pozadavekdlouzapvoz().IdPravaEditace.Value);
          }
          else
          {
            return true;
          }
        }
        return false;
      }

      // Codes with no branch end here, as do numbered codes whose class is not found.
      return false;
    }

    /// <summary>
    /// When PravaAkce.PravaNaCitlivePozadavky is off, this is a plain right check. When it is on,
    /// the ref overload reports a level: 1 allows creation, and 2 allows it only when
    /// VydavatelProNovyPoz equals Globals.OsCisloAktUser. Any other level denies.
    /// </summary>
    private static bool _pravoNaVytvoreniPozadavku(int id_prava)
    {
      if (PravaAkce.PravaNaCitlivePozadavky)
      {
        // -2 is only a starting value. If the call leaves it unchanged, neither 1 nor 2 matches
        // and the result is false.
        int prava = -2;
        PravaAkce.PristupPovolen(id_prava, ref prava);

        if (prava == 1)
        {
          return true;
        }
        else if (prava == 2)
        {
          if (PozadavekZpracovaniAbstract.VydavatelProNovyPoz() == Globals.OsCisloAktUser)
          {
            return true;
          }
        }
        return false;
      }
      return PravaAkce.PristupPovolen(id_prava);
    }

    /// <summary>
    /// Maps a code to a CSS icon class string. An empty code gives an empty string, and several
    /// codes share a class, such as all odmenysl variants and odmeny. Codes not listed, such as
    /// "zmuctu", "annual" or "dokument3", get "fi fi-form". Matching is exact, so a code with
    /// trailing spaces, or null, also gets the default.
    /// </summary>
    public static string GetIcon(string typ)
    {
      switch (typ)
      {
        case "":
          return "";
        case "dovol":
          return "fi fi-rv";
        case "sluzc":
          return "fi fi-car-alt";
        case "dochazka":
          return "fi fi-calendar-clock";
        case "nahrv":
          return "fi fi-time-past";
        case "zalozskol":
        case "skol":
          return "fi fi-graduation-cap";
        case "zmosudaju":
          return "fi fi-portrait";
        case "odmenysl":
        case "odmenysl1":
        case "odmenysl2":
        case "odmenysl3":
        case "odmenysl4":
        case "odmenysl5":
        case "odmeny":
          return "fi fi-coins";
        case "benefit":
          return "fi fi-badge-dollar";
        case "absence":
          return "fi fi-user-time";
        case "overovani":
          return "fi fi-shield-check";
        case "konflikt":
          return "fi fi-comment-xmark";
        case "stabs":
          return "fi fi-time-delete";
        case "plandovol":
          return "fi fi-calendar-clock";
        case "nastupzam":
          return "fi fi-user-add";
        case "zmppv":
          return "fi fi-briefcase";
        case "dobanaproj":
          return "fi fi-time-add";
        case "premie":
          return "fi fi-usd-circle";
        case "premiegum":
          return "fi fi-usd-circle";
        case "premiefo":
          return "fi fi-donate";
        case "vydaje":
          return "fi fi-money-check";
        case "dokument":
          return "fi fi-document-signed";
        case "pracmisto":
          return "fi fi-add";
        case "zroczuct":
          return "fi fi-calculator";
        case "katvzdel":
          return "fi fi-e-learning";
        case "podpis":
          return "fi fi-assept-document";
        case "vozidlo":
          return "fi fi-car-side";
        case "preprava":
          return "fi fi-taxi";
        case "prevdov":
          return "fi fi-time-forward";
        case "budget":
          return "fi fi-sack-dollar";
        case "predpisy":
          return "fi fi-book-bookmark";
        case "zadostdnp":
          return "fi fi-money-check";
        case "nespecifikovano":
          return "fi fi-interrogation";
        default:
          return "fi fi-form";
      }
    }

  }
}
