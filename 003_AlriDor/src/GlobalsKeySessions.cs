using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;

namespace AlriDor
{
  /// <summary>
  /// Globální proměnné - varianta pro opravdu multilinek (v jedné databázi může pracovat více firem)
  /// </summary>
  public class GlobalsKeySessions
  {
    /// <summary>
    /// Builds a new list on every read, so callers may filter or change it without touching the
    /// shared fields. The order follows GetFields, which the runtime does not promise to keep
    /// stable.
    /// </summary>
    public static List<GlobalsKeySessionItem> Items
    {
      get
      {
        var list = new List<GlobalsKeySessionItem>();

        // Reflection over the public fields of this class, so every static GlobalsKeySessionItem
        // declared below is picked up automatically; a new key needs no registration elsewhere.
        // Fields of other types give null from the cast and are skipped.
        var members = Type.GetType("AlriDor.GlobalsKeySessions").GetFields();
        foreach (FieldInfo member in members)
        {
          GlobalsKeySessionItem item = member.GetValue(null) as GlobalsKeySessionItem;
          if (item != null)
          {
            list.Add(item);
          }
        }

        return list;
      }
    }

    /// <summary>
    /// Only the keys stored per user; the Common ones are shared across the session and are left
    /// out.
    /// </summary>
    public static List<GlobalsKeySessionItem> ItemsPerUser
    {
      get { return Items.Where(aa => aa.Scale == GlobalsKeySessionItemScale.PerUser).ToList(); }
    }

    /// <summary>
    /// Each Key equals its field name; keep them unique, since two items with the same Key would
    /// point at the same stored value.
    /// </summary>
    public static GlobalsKeySessionItem OpenedMainWindow = new GlobalsKeySessionItem() { Key = "OpenedMainWindow", Scale = GlobalsKeySessionItemScale.PerUser };
    public static GlobalsKeySessionItem PortalIsFullscreen = new GlobalsKeySessionItem() { Key = "PortalIsFullscreen", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// práva pro databázi
    /// </summary>
    public static GlobalsKeySessionItem rad_prava = new GlobalsKeySessionItem() { Key = "rad_prava", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Databáze k aktivní spolecnosti
    /// </summary>
    public static GlobalsKeySessionItem Databaze = new GlobalsKeySessionItem() { Key = "Databaze", Scale = GlobalsKeySessionItemScale.Common };

    /// <summary>
    /// Název aktivní databáze
    /// </summary>
    public static GlobalsKeySessionItem DatabazeName = new GlobalsKeySessionItem() { Key = "DatabazeName", Scale = GlobalsKeySessionItemScale.Common };

    public static GlobalsKeySessionItem ico = new GlobalsKeySessionItem() { Key = "ico", Scale = GlobalsKeySessionItemScale.Common };

    public static GlobalsKeySessionItem ico_ext = new GlobalsKeySessionItem() { Key = "ico_ext", Scale = GlobalsKeySessionItemScale.Common };

    /// <summary>
    /// Je připojeni do databáze v ostrém režimu?
    /// </summary>
    public static GlobalsKeySessionItem DbJeOstra = new GlobalsKeySessionItem() { Key = "DbJeOstra", Scale = GlobalsKeySessionItemScale.Common };

    public static GlobalsKeySessionItem AktObdobi = new GlobalsKeySessionItem() { Key = "AktObdobi", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// - Zpracovávaný lidský zdroj (datový objekt)
    /// </summary>
    public static GlobalsKeySessionItem GlobPracPom = new GlobalsKeySessionItem() { Key = "GlobPracPom", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// - Osobní číslo Zpracovávaného lidského zdroje
    /// </summary>
    public static GlobalsKeySessionItem GlobOsCislo = new GlobalsKeySessionItem() { Key = "GlobOsCislo", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Seznam osobnich cisel pracovnich pomru, které budou zpracovávat
    /// - zpracováván begin data, počínaje prvním pracovním poměrem v tomto seznamu
    /// </summary>
    public static GlobalsKeySessionItem GlobSeznamOsCisloPomer = new GlobalsKeySessionItem() { Key = "GlobSeznamOsCisloPomer", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// - Proměnná předávaná do metody TryADLogin
    /// - Naplní se až po autorizaci
    /// </summary>
    public static GlobalsKeySessionItem ADPripojeni = new GlobalsKeySessionItem() { Key = "ADPripojeni", Scale = GlobalsKeySessionItemScale.PerUser };


    public static GlobalsKeySessionItem UserName = new GlobalsKeySessionItem() { Key = "UserName", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem UserNameExternal = new GlobalsKeySessionItem() { Key = "UserNameExternal", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// parametry pro zpracování dochazky
    /// </summary>
    public static GlobalsKeySessionItem ParDoch = new GlobalsKeySessionItem() { Key = "ParDoch", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem ZpracDochazky = new GlobalsKeySessionItem() { Key = "ZpracDochazky", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Zde je login serveru pokud se jedna o zastupovani
    /// </summary>
    public static GlobalsKeySessionItem Zastupovany = new GlobalsKeySessionItem() { Key = "Zastupovany", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Osobni cislo akt. uzivatele, pokud je organizacni
    /// strukturou vedoucim
    /// </summary>
    public static GlobalsKeySessionItem os_cislo_akt_user = new GlobalsKeySessionItem() { Key = "os_cislo_akt_user", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// - Vice info o připojeném uživateli pro Portál KSweb
    /// </summary>
    public static GlobalsKeySessionItem ViceIcoInfo = new GlobalsKeySessionItem() { Key = "ViceIcoInfo", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem admin_je = new GlobalsKeySessionItem() { Key = "admin_je", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem IsExternalUser = new GlobalsKeySessionItem() { Key = "IsExternalUser", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Mena vybrana od uzivatele (bud formou oProg a nebo na KSWEB)
    /// </summary>
    public static GlobalsKeySessionItem KodMeny = new GlobalsKeySessionItem() { Key = "KodMeny", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem JenPrimiPodrizeni = new GlobalsKeySessionItem() { Key = "JenPrimiPodrizeni", Scale = GlobalsKeySessionItemScale.PerUser };
    public static GlobalsKeySessionItem JenHlavniPracPomery = new GlobalsKeySessionItem() { Key = "JenHlavniPracPomery", Scale = GlobalsKeySessionItemScale.PerUser };
    public static GlobalsKeySessionItem VyjmoutMimoevStav = new GlobalsKeySessionItem() { Key = "VyjmoutMimoevStav", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Prekladani generovani slovniku v aplikaci KSWeb - login KSWebu
    /// </summary>
    public static GlobalsKeySessionItem PrekladGenerovaniSlovniku = new GlobalsKeySessionItem() { Key = "PrekladGenerovaniSlovniku", Scale = GlobalsKeySessionItemScale.PerUser };

    public static GlobalsKeySessionItem UzivatelInfo = new GlobalsKeySessionItem() { Key = "UzivatelInfo", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Č. role na Kiosku
    /// </summary>
    public static GlobalsKeySessionItem Role = new GlobalsKeySessionItem() { Key = "Role", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Role Kiosku pro zpětné portály limit (webová
    /// aplikace už nepoužívá!)
    /// </summary>
    public static GlobalsKeySessionItem RolePoVystupu = new GlobalsKeySessionItem() { Key = "RolePoVystupu", Scale = GlobalsKeySessionItemScale.PerUser };

    /// <summary>
    /// Dočasné heslo po MFA prihlášení v prípadě, že nezmenil heslo vypršelé nebo obnovení hesla
    /// </summary>
    public static GlobalsKeySessionItem DocasneHeslo = new GlobalsKeySessionItem() { Key = "DocasneHeslo", Scale = GlobalsKeySessionItemScale.PerUser };
    public static GlobalsKeySessionItem PravaAkce = new GlobalsKeySessionItem() { Key = "PravaAkce", Scale = GlobalsKeySessionItemScale.PerUser };

  }

  /// <summary>
  /// Úroveň uložení položky: pro každého uživatele zvlášť, nebo společná.
  /// </summary>
  public enum GlobalsKeySessionItemScale
  {
    PerUser,
    Common
  }

  /// <summary>
  /// Identifies one stored value: Key names it and Scale decides whether it is kept per user or
  /// shared.
  /// </summary>
  public class GlobalsKeySessionItem
{
    /// <summary>
    /// klíc úzce navázaný ke třídě InternalGlobals
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Tato proměnná spolu proměnnou Key určují úroveň
    /// kam se položka ukládá.
    /// </summary>
    public GlobalsKeySessionItemScale Scale { get; set; }
  }
}
