/*
 * Holds the edit settings of one PolozkaPT item as flat properties: label, width, visibility,
 * editability and Zapocet1. A single factory fills them from the item's layered values.
 */
using AlriDor.ZakSpec.OdmenyJalritor;

public class PolozkaPTEditace
{
    public string Polozka { get; set; }
    public string PopisekDefault { get; set; }
    public string PopisekApp { get; set; }
    public bool IsPopisekAppSettable { get; set; }
    public string Popisek { get; set; }
    public bool Editovatelnost { get; set; }
    public bool IsEditovatelnostSettable { get; set; }
    public bool Visible { get; set; }
    public bool IsVisibleSettable { get; set; }
    public int WidthDefault { get; set; }
    public int? WidthApp { get; set; }
    public bool IsWidthSettable { get; set; }
    public bool Zapocet1 { get; set; }

    /// <summary>
    /// vytvoří popis editace položky; bez pracovního místa platí nastavení aplikace, jinak nastavení pracovního místa
    /// </summary>
    public static PolozkaPTEditace CreateFromPolozkaPT(int? id_pracmist, PolozkaPT p)
    {
        // Whether id_pracmist has a value decides, for each Is…Settable flag, between the PPM
        // check and the app check; the id itself is not read any further.
        bool proPracMisto = id_pracmist.HasValue;
        PolozkaPTEditace editace = new PolozkaPTEditace()
        {
            Polozka = p.NameId,
            PopisekDefault = p.Popisek.GetDefault(),
            PopisekApp = p.Popisek.GetApp()
        };
        editace.IsPopisekAppSettable = proPracMisto ? p.Popisek.IsOnPPMVlastnostEditable() : p.Popisek.IsOnAppVlastnostditable();
        editace.Popisek = p.Popisek.GetValue();
        // The default width and the Visible value are unwrapped with .Value, so a null in either
        // throws InvalidOperationException. WidthApp stays nullable.
        editace.WidthDefault = p.Width.GetDefault().Value;
        editace.WidthApp = p.Width.GetApp();
        editace.IsWidthSettable = proPracMisto ? p.Width.IsOnPPMVlastnostEditable() : p.Width.IsOnAppVlastnostditable();
        // Zapocet1 may be missing; a null item and a null app value both give false.
        editace.Zapocet1 = (p.Zapocet1?.GetApp()).GetValueOrDefault();
        editace.Visible = p.Visible.GetValue().Value;
        editace.IsVisibleSettable = proPracMisto ? p.Visible.IsOnPPMVlastnostEditable() : p.Visible.IsOnAppVlastnostditable();
        // For a workplace this takes the PPM-or-default value, and otherwise the plain default; it
        // never takes the app value.
        editace.Editovatelnost = proPracMisto ? p.Editable.GetPPMORDefault().Value : p.Editable.GetDefault().Value;
        editace.IsEditovatelnostSettable = proPracMisto ? p.Editable.IsOnPPMVlastnostEditable() : p.Editable.IsOnAppVlastnostditable();
        return editace;
    }
}
