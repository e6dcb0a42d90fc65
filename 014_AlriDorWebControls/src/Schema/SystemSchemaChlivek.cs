/*
 * Renders a composite web control that shows one bordered box of information about a single work
 * position (IdPracmista) on a given date (Datum). The row definitions (ChlivekRowItem) live in
 * ViewState as one delimited string behind the Radky property. CreateChildControls calls
 * createControlsChlivku, which first runs DataProRadky to fetch each row's texts through
 * getTextRadku. getTextRadku picks its content by the row's Cislo, drawing on position attributes,
 * employee lists from _zamestnanci and direct SQL lookups. Then one table row per definition is
 * built with createCell, where per-row style wins over control-level style and fixed defaults fill
 * the rest. Optional radio buttons post back and raise ChangedRow with the chosen row's index, so
 * rows must be set through AddRadek or Radky before the child controls are created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using AlriDor.PracovniMista;

namespace AlriDor.WebControls.Schema
{
  /// <summary>
  /// Prehled systemu - v tabulce se zobrazi strucne informace o systemu
  /// </summary>
  public class SystemSchemaChlivek : CompositeControl
  {
    /// <summary>
    /// Plain field, not stored in ViewState, so it holds its value only while the current request
    /// lasts.
    /// </summary>
    private List<SystemSchemaChlivek> _podrizene;
    /// <summary>
    /// Each entry is the List&lt;string&gt; of texts for one row, stored as object;
    /// createControlsChlivku casts it back. It is filled by DataProRadky, so it stays null until
    /// that method has run.
    /// </summary>
    private List<object> _radky = null;
    /// <summary>
    /// Parallel to _radky: entry i is the Cislo of the row whose texts are in _radky[i], which
    /// createCell needs to pick the column layout.
    /// </summary>
    private List<int> _cisla = null;

    #region Udalosti a obsluha
    /// <summary>
    /// Nastane pri zaskrtnuti radioButtonu
    /// </summary>
    public event ChangedRowIndex ChangedRow;
    /// <summary>
    /// Nastane pri zaskrtnuti radioButtonu
    /// </summary>
    protected virtual void OnChangedRow(int row)
    {
      // The null check skips raising when no handler is attached; the row argument is the radio
      // button's index i from rb_CheckedChanged.
      if (ChangedRow != null)
        ChangedRow(this, row);
    }
    #endregion

    #region -- Vlastnosti a propety --

    /// <summary>
    /// Pomocne radky zobrazeni ve formatu Array.
    /// Pouziva se pro naplneni ViewState.
    /// </summary>
    public ChlivekRowCollection Radky
    {
      get
      {
        // Every read parses the stored string again and returns a new collection, so changing an
        // item of the result is lost unless the collection is assigned back (AddRadek does this).
        // A stored empty string parses to an empty collection.
        return (this.ViewState["Radky"] == null) ? new ChlivekRowCollection() : RetezDoRadku(this.ViewState["Radky"].ToString());
      }
      set
      {
        this.ViewState["Radky"] = RadkyDoReteze(value);
      }
    }

    /// <summary>
    /// Zapnuti / vypnuti radioButtonu pro vyber radku
    /// </summary>
    public bool VyberZapnut
    {
      get
      {
        // This and the other ViewState-backed properties return a fixed default when the key was
        // never set; a value is written only through the setter.
        return (this.ViewState["VyberZapnut"] == null) ? false : Convert.ToBoolean(this.ViewState["VyberZapnut"]);
      }
      set
      {
        this.ViewState["VyberZapnut"] = value;
      }
    }

    /// <summary>
    /// Datum pro zobrazeni zamestnancu
    /// </summary>
    public DateTime Datum
    {
      get
      {
        // An unset value gives new DateTime(), the minimum date, which DataProRadky then passes on
        // for the position and employee lookups.
        return (this.ViewState["Datum"] == null) ? new DateTime() : Convert.ToDateTime(this.ViewState["Datum"]);
      }
      set
      {
        this.ViewState["Datum"] = value;
      }
    }

    /// <summary>
    /// Zobrazeni podrizenych strom
    /// </summary>
    public bool PodrizeneStromy
    {
      get
      {
        return (this.ViewState["PodrizeneStromy"] == null) ? false : Convert.ToBoolean(this.ViewState["PodrizeneStromy"]);
      }
      set
      {
        this.ViewState["PodrizeneStromy"] = value;
      }
    }


    #region Pracovni misto - do schematu

    /// <summary>
    /// Zapamatovane id pracovniho mista pro zabrazeni v tabulce
    /// </summary>
    public int IdPracmista
    {
      get
      {
        return (this.ViewState["IdPracmista"] == null) ? 0 : Convert.ToInt32(this.ViewState["IdPracmista"]);
      }
      set
      {
        this.ViewState["IdPracmista"] = value;
      }
    }
    /// <summary>
    /// Uroven pracovni misto
    /// </summary>
    public short PracmistUroven
    {
      get
      {
        return (this.ViewState["PracmistUroven"] == null) ? (short)0 : Convert.ToInt16(this.ViewState["PracmistUroven"]);
      }
      set
      {
        this.ViewState["PracmistUroven"] = value;
      }
    }
    /// <summary>
    /// Sirka webControlu
    /// </summary>
    public int SirkaChlivku
    {
      get
      {
        int retInt = 0;
        // Both a missing value and a stored 0 fall back to SirkaChlivkuDefault (100). A stored
        // negative number is returned as it is.
        retInt = (this.ViewState["SirkaChlivku"] == null) ? SirkaChlivkuDefault : Convert.ToInt32(this.ViewState["SirkaChlivku"]);
        if (retInt == 0)
          retInt = SirkaChlivkuDefault;
        return retInt;
      }
      set
      {
        this.ViewState["SirkaChlivku"] = value;
      }
    }
    /// <summary>
    /// Barva pozadi
    /// </summary>
    public string ChlivekBarvaPozadi
    {
      get
      {
        return (this.ViewState["ChlivekBarvaPozadi"] == null) ? "" : Convert.ToString(this.ViewState["ChlivekBarvaPozadi"]);
      }
      set
      {
        this.ViewState["ChlivekBarvaPozadi"] = value;
      }
    }
    /// <summary>
    /// Barva textu
    /// </summary>
    public string ChlivekBarvaTextu
    {
      get
      {
        return (this.ViewState["ChlivekBarvaTextu"] == null) ? "" : Convert.ToString(this.ViewState["ChlivekBarvaTextu"]);
      }
      set
      {
        this.ViewState["ChlivekBarvaTextu"] = value;
      }
    }
    /// <summary>
    /// Pozice: nastaveni pro CSS
    /// </summary>
    public string Position
    {
      get
      {
        // Unless changed, the table is emitted with position:absolute, so the Left and Top values
        // place it relative to its positioned container.
        return (this.ViewState["Position"] == null) ? "absolute" : Convert.ToString(this.ViewState["Position"]);
      }
      set
      {
        this.ViewState["Position"] = value;
      }
    }
    /// <summary>
    /// Nastaveni fontu
    /// </summary>
    public string FontFace
    {
      get
      {
        return (this.ViewState["FontFace"] == null) ? "" : Convert.ToString(this.ViewState["FontFace"]);
      }
      set
      {
        this.ViewState["FontFace"] = value;
      }
    }
    /// <summary>
    /// Nastaveni fontWeight
    /// </summary>
    public string FontWeight
    {
      get
      {
        return (this.ViewState["FontWeight"] == null) ? "" : Convert.ToString(this.ViewState["FontWeight"]);
      }
      set
      {
        this.ViewState["FontWeight"] = value;
      }
    }
    /// <summary>
    /// Nastaveni velikosti fontu
    /// </summary>
    public int FontSize
    {
      get
      {
        return (this.ViewState["FontSize"] == null) ? 0 : Convert.ToInt32(this.ViewState["FontSize"]);
      }
      set
      {
        this.ViewState["FontSize"] = value;
      }
    }
    /// <summary>
    /// Nastaveni tucneho pisma
    /// </summary>
    public bool Bold
    {
      get
      {
        return (this.ViewState["Bold"] == null) ? false : Convert.ToBoolean(this.ViewState["Bold"]);
      }
      set
      {
        this.ViewState["Bold"] = value;
      }
    }
    /// <summary>
    /// Nastaveni podtrzeni
    /// </summary>
    public bool Underline
    {
      get
      {
        return (this.ViewState["Underline"] == null) ? false : Convert.ToBoolean(this.ViewState["Underline"]);
      }
      set
      {
        this.ViewState["Underline"] = value;
      }
    }
    /// <summary>
    /// Nastaveni italic
    /// </summary>
    public bool Italic
    {
      get
      {
        return (this.ViewState["Italic"] == null) ? false : Convert.ToBoolean(this.ViewState["Italic"]);
      }
      set
      {
        this.ViewState["Italic"] = value;
      }
    }
    /// <summary>
    /// Zarovnani textu ve sloupci
    /// </summary>
    public HorizontalAlign HorAlign
    {
      get
      {
        // The enum is kept in ViewState as is and cast back, so only HorizontalAlign values may be
        // stored under this key.
        return (this.ViewState["HorAlign"] == null) ? HorizontalAlign.NotSet : (HorizontalAlign)this.ViewState["HorAlign"];
      }
      set
      {
        this.ViewState["HorAlign"] = value;
      }
    }
    /// <summary>
    /// Pocet prvku na 2. urovni
    /// </summary>
    public int PrvkuNa2urovni
    {
      get
      {
        return (this.ViewState["PrvkuNa2urovni"] == null) ? 0 : Convert.ToInt32(this.ViewState["PrvkuNa2urovni"]);
      }
      set
      {
        this.ViewState["PrvkuNa2urovni"] = value;
      }
    }

    /// <summary>
    /// Nadpis, ktery zabira na sirku !platny jen pro html tagy!
    /// </summary>
    public string Nadpis
    {
      get
      {
        return (this.ViewState["Nadpis"] == null) ? "" : Convert.ToString(this.ViewState["Nadpis"]);
      }
      set
      {
        this.ViewState["Nadpis"] = value;
      }
    }


    /// <summary>
    /// Defaultni hodnota pro sirku prvku v tabulce
    /// </summary>
    public int SirkaChlivkuDefault
    {
      get
      {
        return 100;
      }
    }

    #endregion
    /// <summary>
    /// Pracoviste rizene od aktualniho pracoviste
    /// </summary>
    public List<SystemSchemaChlivek> Podrizene
    {
      get
      {
        return _podrizene;
      }
      set
      {
        _podrizene = value;
      }
    }


    #region Control na strance

    #region -- Absolute div vlastnosti --
    /// <summary>
    /// Leva pozice divu ve strance
    /// </summary>
    public Unit Left
    {
      get
      {
        // Unit.Empty means "not set"; createControlsChlivku emits the CSS left and top only for
        // values that are not empty.
        return (this.ViewState["Left"] == null) ? Unit.Empty : (Unit)this.ViewState["Left"];
      }
      set
      {
        this.ViewState["Left"] = value;
      }
    }
    /// <summary>
    /// Horni pozice divu ve strance
    /// </summary>
    public Unit Top
    {
      get
      {
        return (this.ViewState["Top"] == null) ? Unit.Empty : (Unit)this.ViewState["Top"];
      }
      set
      {
        this.ViewState["Top"] = value;
      }
    }
    #endregion

    /// <summary>
    /// Hodnota o kterou je treba korigovat vysku control, potreba dorovnat kvuli zalomenym radkum
    /// </summary>
    public Unit KorekceVysky
    {
      get
      {
        // Accumulated by getTextRadku for wrapped rows (Cislo 32 and 33); Unit.Empty has Value 0,
        // so the first addition starts from zero.
        return (this.ViewState["KorekceVysky"] == null) ? Unit.Empty : (Unit)this.ViewState["KorekceVysky"];
      }
      set
      {
        this.ViewState["KorekceVysky"] = value;
      }
    }
    /// <summary>
    /// Hodnota o kterou je treba korigovat top control, potreba dorovnat kvuli zalomenym radkum
    /// </summary>
    public Unit KorekceVyskyPodrizenych
    {
      get
      {
        return (this.ViewState["KorekceVyskyPodrizenych"] == null) ? Unit.Empty : (Unit)this.ViewState["KorekceVyskyPodrizenych"];
      }
      set
      {
        this.ViewState["KorekceVyskyPodrizenych"] = value;
      }
    }

    #endregion

    #endregion

    #region -- Konverzni metody --

    /// <summary>
    /// Prevedeni pomocnych radku na retezec
    /// </summary>
    protected string RadkyDoReteze(ChlivekRowCollection col)
    {
      // Writes each row as Key=Value pairs separated by commas and closes the row with a
      // semicolon, e.g. "BarvaPozadi=FFFFC0,...,Height=20;". RetezDoRadku splits on exactly these
      // characters, so the string values must not contain a comma, semicolon or equals sign.
      string retStr = "";
      for (int i = 0; i < col.Count; i++)
      {
        retStr = retStr + "BarvaPozadi=" + col[i].BarvaPozadi.ToString() + ",";
        retStr = retStr + "BarvaTextu=" + col[i].BarvaTextu.ToString() + ",";
        retStr = retStr + "Bold=" + col[i].Bold.ToString() + ",";
        retStr = retStr + "Cislo=" + col[i].Cislo.ToString() + ",";
        retStr = retStr + "FontFace=" + col[i].FontFace.ToString() + ",";
        retStr = retStr + "FontSize=" + col[i].FontSize.ToString() + ",";
        retStr = retStr + "FontWeight=" + col[i].FontWeight.ToString() + ",";
        retStr = retStr + "HorAlign=" + col[i].HorAlign.ToString() + ",";
        retStr = retStr + "Italic=" + col[i].Italic.ToString() + ",";
        retStr = retStr + "Poradi=" + col[i].Poradi.ToString() + ",";
        retStr = retStr + "Underline=" + col[i].Underline.ToString() + ",";
        // The semicolon follows every row, including the last, so the string always ends with ";"
        // whenever at least one row exists.
        retStr = retStr + "Height=" + col[i].Height.ToString() + ";";
      }
      return retStr;
    }
    /// <summary>
    /// Prevedeni retezce na pomocne radky
    /// </summary>
    protected ChlivekRowCollection RetezDoRadku(string retez)
    {
      // Reverses RadkyDoReteze: it splits the string into rows on ';' and into fields on ',', then
      // sets the matching property for each key. Unknown keys are ignored, and rows keep their
      // stored order.
      ChlivekRowCollection col = new ChlivekRowCollection();
      // A string ending in ';' gives an empty last segment; that segment has no non-empty field,
      // so isData stays false and no phantom row is added.
      string[] radkyRet = retez.Split(';');
      foreach (string radekRet in radkyRet)
      {
        ChlivekRowItem pom = new ChlivekRowItem();

        string[] polozky = radekRet.Split(',');
        bool isData = false;
        foreach (string item in polozky)
        {
          // isData marks that the segment held at least one non-empty field, which keeps empty
          // segments from turning into default rows.
          if (!string.IsNullOrEmpty(item))
            isData = true;
          string[] paramsim = item.Split('=');
          // A key without "=" would make paramsim[1] fail, but only for a known key, since index 1
          // is read only inside a matched branch. HorAlign is parsed case-insensitively from its
          // enum name.
          if (paramsim[0] == "BarvaPozadi")
            pom.BarvaPozadi = paramsim[1];
          else if (paramsim[0] == "BarvaTextu")
            pom.BarvaTextu = paramsim[1];
          else if (paramsim[0] == "Bold")
            pom.Bold = Convert.ToBoolean(paramsim[1]);
          else if (paramsim[0] == "Cislo")
            pom.Cislo = Convert.ToInt32(paramsim[1]);
          else if (paramsim[0] == "FontFace")
            pom.FontFace = paramsim[1];
          else if (paramsim[0] == "FontSize")
            pom.FontSize = Convert.ToInt32(paramsim[1]);
          else if (paramsim[0] == "FontWeight")
            pom.FontWeight = paramsim[1];
          else if (paramsim[0] == "HorAlign")
            pom.HorAlign = (HorizontalAlign)Enum.Parse(typeof(HorizontalAlign), paramsim[1], true);
          else if (paramsim[0] == "Italic")
            pom.Italic = Convert.ToBoolean(paramsim[1]);
          else if (paramsim[0] == "Poradi")
            pom.Poradi = Convert.ToInt32(paramsim[1]);
          else if (paramsim[0] == "Underline")
            pom.Underline = Convert.ToBoolean(paramsim[1]);
          else if (paramsim[0] == "Height")
            pom.Height = Convert.ToInt32(paramsim[1]);
        }
        // Only segments that held data become rows, so an input of "" or ";" gives an empty
        // collection.
        if (isData)
          col.Add(pom);
      }
      return col;
    }

    #endregion



    /// <summary>
    /// Renderovani prvku pro zelezarske schema
    /// </summary>
    protected override void CreateChildControls()
    {
      // Removing the old children first lets the control be rebuilt without stacking a second
      // table next to the first.
      Controls.Clear();
      base.CreateChildControls();
      Control ctrlTabulka = createControlsChlivku();
      Controls.Add(ctrlTabulka);
    }

    #region -- Metody pro zobrazeni ChlivkuData --

    /// <summary>
    /// Naplni data pro zelezarske schema
    /// </summary>
    public void DataProRadky()
    {
      // Both lists are recreated on every call, so they always match the current Radky and grow in
      // step, one entry per row.
      _radky = new List<object>();
      _cisla = new List<int>();

      // One position object for IdPracmista at Datum serves every row, so the attribute lookups in
      // getTextRadku all refer to the same position and date.
      AlriDor.PracovniMista.PracMisto misto = new AlriDor.PracovniMista.PracMisto(IdPracmista, Datum);

      // The loop index i is passed as the Poradi to look for. The texts for entry i therefore come
      // from the row whose Poradi equals i, while createControlsChlivku styles entry i with
      // Radky[i] by position. The two match only when the rows hold Poradi 0, 1, 2... in stored
      // order.
      for (short i = 0; i < Radky.Count; i++)
      {
        int pomcislo;
        _radky.Add(getTextRadku(i, misto, Datum, out pomcislo));
        _cisla.Add(pomcislo);

      }
    }

    #endregion

    #region -- Vlastni metody pro zobrazeni Chlivku --

    /// <summary>
    /// Sesrojeni tabulky s daty a nastaveni ovladacich prvku na strace
    /// </summary>
    private Control createControlsChlivku()
    {
      // Naplneni pozadovanymi daty
      DataProRadky();

      // Tabulka s daty
      Table tabulka = new Table();
      tabulka.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
      tabulka.Style.Add(HtmlTextWriterStyle.BorderWidth, "2px");
      tabulka.Style.Add(HtmlTextWriterStyle.BorderColor, "black");
      // This pale background is the default; when ChlivekBarvaPozadi is set, the next Add
      // overrides it with that value prefixed by "#", e.g. "C0FFC0" becomes "#C0FFC0".
      tabulka.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#FFFFC0");
      if (!string.IsNullOrEmpty(ChlivekBarvaPozadi))
        tabulka.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#" + ChlivekBarvaPozadi);
      tabulka.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
      // Position defaults to "absolute", which makes the Left and Top values below take effect.
      tabulka.Style.Add(HtmlTextWriterStyle.Position, Position);
      tabulka.Style.Add(HtmlTextWriterStyle.ZIndex, "11");

      // nastaveni vlastnosti z control
      if (!string.IsNullOrEmpty(FontFace))
        tabulka.Style.Add(HtmlTextWriterStyle.FontFamily, FontFace);
      if (!string.IsNullOrEmpty(FontWeight))
        tabulka.Style.Add(HtmlTextWriterStyle.FontWeight, FontWeight);
      if (!Left.IsEmpty)
        tabulka.Style.Add(HtmlTextWriterStyle.Left, Left.ToString());
      if (!Top.IsEmpty)
        tabulka.Style.Add(HtmlTextWriterStyle.Top, Top.ToString());
      if (!this.Height.IsEmpty)
        tabulka.Style.Add(HtmlTextWriterStyle.Height, this.Height.ToString());
      // SirkaChlivku is never 0 because of its fallback to 100, so the width is emitted unless a
      // negative value was stored.
      if (SirkaChlivku > 0)
        tabulka.Style.Add(HtmlTextWriterStyle.Width, SirkaChlivku.ToString());

      // _radky is filled by DataProRadky just above, so this check holds whenever that call has
      // finished without an exception.
      if (_radky != null)
      {
        for (short i = 0; i < _radky.Count; i++)
        {
          // The cast matches what getTextRadku returns; _cisla[i] belongs to the same index.
          List<string> radek = (List<string>)_radky[i];
          // cislo vyberu texty
          int cislo = _cisla[i];

          // zakladni sloupec pro rozmery
          TableRow trRozmery = new TableRow();
          // Vlozit buneczek s radioButtonem na zacatek
          if (VyberZapnut)
          {
            // ---Doplnit radio button---
            TableCell tdEmpty = new TableCell();
            // The radio button takes an extra cell at the start of the row, so with VyberZapnut
            // on, each row has two cells instead of one.
            RadioButton rb = new RadioButton();
            // IDs take the form rb_x0x, rb_x1x and so on. rb_CheckedChanged rebuilds exactly these
            // IDs to find the buttons again, so the format must match in both places.
            rb.ID = "rb_x" + i.ToString() + "x";
            rb.AutoPostBack = true;
            // AutoPostBack makes checking a button post back at once, and the handler then runs
            // during that postback.
            rb.CheckedChanged += new EventHandler(rb_CheckedChanged);
            tdEmpty.Controls.Add(rb);
            trRozmery.Cells.Add(tdEmpty);
          }

          // Vlastni otevirani
          TableCell cellOtevirani = _createTd(Radky[i]);
          // createCell builds the real cell from the row's texts, its Cislo and its style item,
          // and this result is what gets added to the row.
          cellOtevirani = createCell(radek, Radky[i], cislo, Radky[i]);
          trRozmery.Cells.Add(cellOtevirani);

          tabulka.Rows.Add(trRozmery);
        }
      }

      return tabulka;
    }

    /// <summary>
    /// Zmena checkBoxu pro ruzne radiobuttony ve schematu
    /// </summary>
    private void rb_CheckedChanged(object sender, EventArgs e)
    {
      // RadioButton derives from CheckBox, so the cast succeeds for the buttons wired up in
      // createControlsChlivku.
      string rbId = ((CheckBox)sender).ID;
      // Only the indexes 0 to 19 are scanned, so rows past index 19 are neither unchecked nor
      // reported. Unchecking the others by hand makes the buttons act as one group, since none of
      // them is given a GroupName.
      for (int i = 0; i < 20; i++)
      {
        string ctrlId = "rb_x" + i.ToString() + "x";
        Control pomCtrl = WebControlHelper.FindControl(this, ctrlId);
        if (pomCtrl != null)
        {
          // Every other button found is cleared, and the sender's index is passed to OnChangedRow
          // as the selected row.
          if (pomCtrl.ID != rbId)
            ((CheckBox)pomCtrl).Checked = false;
          else if (pomCtrl.ID == rbId)
          {
            OnChangedRow(i);
          }
        }
      }
    }

    /// <summary>
    /// Vytvoreni z parametru a prvku pro radek default paramatry
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private TableCell _createTd(ChlivekRowItem item)
    {
      TableCell td = new TableCell();
      // The height falls back to 15px when the row has no positive Height. The width always equals
      // SirkaChlivku in px, e.g. 100px.
      if (item.Height > 0)
        td.Style.Add(HtmlTextWriterStyle.Height, item.Height.ToString() + "px");
      else
        td.Style.Add(HtmlTextWriterStyle.Height, "15px");
      td.Style.Add(HtmlTextWriterStyle.Width, SirkaChlivku.ToString() + "px");
      td.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");

      // The row's own alignment wins; otherwise the control-level HorAlign applies; with neither
      // set, no align attribute is written.
      if (item.HorAlign != HorizontalAlign.NotSet)
        td.Attributes.Add("align", item.HorAlign.ToString());
      else if (HorAlign != HorizontalAlign.NotSet)
        td.Attributes.Add("align", HorAlign.ToString());
      return td;
    }

    /// <summary>
    /// Volani sesrojeni a naplneni bunky daty
    /// </summary>
    private TableCell createCell(List<string> texty, ChlivekRowItem polozka, int cislo, ChlivekRowItem item)
    {
      // vlozeno records whether any text cell was added, so the closing block can insert a
      // placeholder cell if none was.
      bool vlozeno = false;
      TableCell tdpom = new TableCell();
      // Nastaveni fontu
      if (!string.IsNullOrEmpty(item.FontFace))
        tdpom.Style.Add(HtmlTextWriterStyle.FontFamily, item.FontFace);
      else if (!string.IsNullOrEmpty(FontFace))
        tdpom.Style.Add(HtmlTextWriterStyle.FontFamily, FontFace);
      else
        tdpom.Style.Add(HtmlTextWriterStyle.FontFamily, "'Arial CE', Arial, 'Helvetica CE', Helvetica, sans-serif");
      // Font size falls back from the row to the control and then to 11px; only positive values
      // count, so 0 means "not set".
      if (item.FontSize > 0)
        tdpom.Style.Add(HtmlTextWriterStyle.FontSize, item.FontSize.ToString() + "px");
      else if (FontSize > 0)
        tdpom.Style.Add(HtmlTextWriterStyle.FontSize, FontSize.ToString() + "px");
      else
        tdpom.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

      // Each text of the row becomes one column of this single-row inner table, so several values
      // sit side by side within one outer cell.
      Table cellTb = new Table();
      cellTb.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
      cellTb.Attributes.Add("width", "100%");

      TableRow cellRow = new TableRow();
      cellTb.Rows.Add(cellRow);
      for (int k = 0; k < texty.Count; k++)
      {
        string pomtext = texty[k];
        // Empty texts are skipped except for Cislo 102, whose values fill fixed columns and must
        // keep their positions even when empty.
        if (!string.IsNullOrEmpty(pomtext) || cislo == 102)
        {
          TableCell td = _createTd(item);

          LinkButton lb = null;
          lb = new LinkButton();
          lb.Text = pomtext;
          lb.ToolTip = pomtext;
          
          // An empty LinkButton would render with no content; the &nbsp; keeps the fixed-width
          // Cislo 102 column visible.
          if (cislo == 102 && lb.Text=="")
            lb.Text = "&nbsp;";

          Panel pn = new Panel();
          pn.Style.Add(HtmlTextWriterStyle.Overflow, "hidden");
          pn.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");

          // For Cislo 102, getTextRadku adds six values, and each column gets about one sixth of
          // SirkaChlivku, using integer division, with borders and no padding.
          if (cislo == 102)
          {
            // sirka sloupecku
            tdpom.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            td.Style.Add(HtmlTextWriterStyle.Padding, "0px");

            td.Style.Add(HtmlTextWriterStyle.BorderColor, "black");
            td.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
            td.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
            td.Attributes.Add("align", "center");

            if (k == 2)
            {
              // With SirkaChlivku 100: 100/6 = 16, so column 2 (the third) is 21px wide and the
              // others are 15px each, 96px in all for six columns.
              pn.Style.Add(HtmlTextWriterStyle.Width, (SirkaChlivku / (6) + 5).ToString() + "px");
              td.Style.Add(HtmlTextWriterStyle.Width, (SirkaChlivku / (6) + 5).ToString() + "px");

            }
            else
            {
              pn.Style.Add(HtmlTextWriterStyle.Width, (SirkaChlivku / (6) - 1).ToString() + "px");
              td.Style.Add(HtmlTextWriterStyle.Width, (SirkaChlivku / (6) - 1).ToString() + "px");

            }
          }
          else
          {
            // Outside Cislo 102 each panel takes the full width; overflow:hidden with nowrap cuts
            // off text longer than that, and the ToolTip still shows the full text.
            pn.Style.Add(HtmlTextWriterStyle.Width, SirkaChlivku.ToString() + "px");
          }

          pn.Controls.Add(lb);
          td.Controls.Add(pn);

          // Colour values are stored without "#", which is added here before
          // ColorTranslator.FromHtml; the row's colour takes priority over the control's.
          if (!string.IsNullOrEmpty(item.BarvaTextu))
          {
            lb.ForeColor = ColorTranslator.FromHtml("#" + item.BarvaTextu);
            pn.ForeColor = ColorTranslator.FromHtml("#" + item.BarvaTextu);
          }
          else if (!string.IsNullOrEmpty(ChlivekBarvaTextu))
          {
            lb.ForeColor = ColorTranslator.FromHtml("#" + ChlivekBarvaTextu);
            pn.ForeColor = ColorTranslator.FromHtml("#" + ChlivekBarvaTextu);
          }

          // Bold, Italic and Underline are switched on when either the row or the control sets
          // them, so a row cannot turn off a style set on the control.
          if (item.Bold || Bold)
          {
            lb.Font.Bold = true;
            pn.Font.Bold = true;
          }

          if (item.Italic || Italic)
          {
            lb.Font.Italic = true;
            pn.Font.Italic = true;
          }

          if (item.Underline || Underline)
          {
            lb.Font.Underline = true;
            pn.Font.Underline = true;
          }

          cellRow.Cells.Add(td);
          vlozeno = true;
        }
      }
      // A row with no visible text still gets one &nbsp; cell so the box keeps its row height.
      if (!vlozeno)
      {
        TableCell td = _createTd(item);
        td.Text = "&nbsp;";
        cellRow.Cells.Add(td);
      }
      tdpom.Controls.Add(cellTb);

      return tdpom;
    }

    /// <summary>
    /// Zjisteni delce stringu a v pripade nutnosti zalomit
    /// </summary>
    private int _zjistiKorekci(ref string retez, int sirkaChlivku)
    {
      List<string> radeky = null;
      // Estimates the text width at 5.52 px per character, e.g. 30 characters come to (int)165.6 =
      // 165.
      int delkaTextu = retez.Length;
      int velkostext = (int)(delkaTextu * 5.52f);
      int pomVyska = 0;
      // Text that fits needs no correction: the string is left unchanged and 0 is returned.
      if (velkostext <= sirkaChlivku)
        return 0;
      // Maximum characters per line; for a width of 100 this gives (int)18.1 = 18.
      int lenght = (int)(sirkaChlivku / 5.52f);

      // Radky treba narezat
      string pomretez = retez;
      radeky = new List<string>();
      while (pomretez.Length > 0)
      {
        string pomstr = "";
        int pomindew = -1;
        int priznak = -1; // 0-mezera, 1-carka
        // Looks for the last space or comma at an index up to and including lenght; the loop runs
        // only while the rest is longer than lenght, so a short remainder becomes the final line
        // unchanged.
        for (int i = 0; i < pomretez.Length && pomretez.Length > lenght; i++)
        {
          char pomchar = Convert.ToChar(pomretez[i]);
          if (pomchar == ' ')
          {
            pomindew = i;
            priznak = 0;
          }
          else if (pomchar == ',')
          {
            pomindew = i;
            priznak = 1;
          }

          // Stopping after index lenght is checked means a separator right at the limit can still
          // be used, so a line holds at most lenght+1 characters before the separator is dropped.
          if (i >= lenght)
          { break; }
        }

        if (pomindew > -1)
        {
          // A break at a space drops the space, while a break at a comma keeps the comma at the
          // end of the line; in both cases the rest starts just after the separator.
          if (priznak == 0)
          {
            // mezera
            pomstr = pomretez.Substring(0, pomindew);
            pomretez = pomretez.Substring(pomindew + 1);
          }
          else
          {
            // carka
            pomstr = pomretez.Substring(0, pomindew + 1);
            pomretez = pomretez.Substring(pomindew + 1);
          }
        }
        else
        {
          // With no separator found, the whole remainder becomes one line, even if it is longer
          // than the width allows.
          pomstr = pomretez;
          pomretez = "";
        }
        radeky.Add(pomstr);
      }
      // The lines are joined with "<br>" and written back through ref, so the caller shows the
      // text already wrapped.
      string retstr = "";
      for (int j = 0; j < radeky.Count; j++)
      {
        retstr += radeky[j];
        if (j < radeky.Count - 1)
          retstr += "<br>";
      }
      retez = retstr;
      // Each line counts as 13 px, e.g. 2 lines give 26, which the caller adds to KorekceVysky.
      pomVyska = radeky.Count * 13;
      return pomVyska;

    }

    /// <summary>
    /// Sesestrojeni controlu pro zadany druh controlu a pridani textu
    /// </summary>
    private WebControl _createCellControl(StrSystemSchemaRadek polozka, string str)
    {
      // A row with Cislo 20 gets a LinkButton that posts to the employee page for this position's
      // IdPracmista; any other Cislo gets a plain Label with the same text and tooltip.
      if (polozka.Cislo == 20)
      {
        //Pracovniko
        LinkButton but = new LinkButton();
        but.Text = str;
        but.ToolTip = str;
        but.PostBackUrl = "Zamestnanec/PracMistoZam.aspx?idprmista=" + IdPracmista.ToString();
        return but;
      }
      else
      {
        Label lb = new Label();
        lb.Text = str;
        lb.ToolTip = str;
        return lb;
      }
    }


    /// <summary>
    /// Veci v sesrojeni jsou nahoru
    /// </summary>
    protected virtual List<string> getTextRadku(short poradi, AlriDor.PracovniMista.PracMisto misto, DateTime ad_datum,out int cislo)
    {
      // Returns the list of texts for the row whose Poradi equals the given poradi; createCell
      // turns each non-empty entry into one column. The row's Cislo is also passed out so the
      // caller can store it in _cisla.
      List<string> retStr = new List<string>();
      ChlivekRowItem pomItem = getParamRadku(poradi);
      // cislo is always assigned from the row found, or from a new default item when no row has
      // this Poradi.
      cislo = pomItem.Cislo;

      // Cislo selects which position attribute the row shows; unknown values give an empty list,
      // which createCell renders as a single &nbsp; cell.
      if (pomItem.Cislo == 0)
        retStr.Add(""); //99
      else if (pomItem.Cislo == 10)
      {
        // Cislo 10 and 11 show the same two attributes, 57 and then 1, each only when non-empty,
        // so the list can hold 0, 1 or 2 entries.
        string pom = misto.AtributZCis(57);
        string pomVaha = misto.AtributZCis(1);
        if (!string.IsNullOrEmpty(pom))
          retStr.Add(pom);
        if (!string.IsNullOrEmpty(pomVaha))
          retStr.Add(pomVaha);
      }
      else if (pomItem.Cislo == 11) //59
      {
        string pom = misto.AtributZCis(57);
        string pomVaha = misto.AtributZCis(1);
        if (!string.IsNullOrEmpty(pom))
          retStr.Add(pom);
        if (!string.IsNullOrEmpty(pomVaha))
          retStr.Add(pomVaha);
      }
      else if (pomItem.Cislo == 20) //Zamestnanci
      {
        // This lookup uses IdPracmista directly rather than the misto object, so it does not
        // depend on Datum.
        string str = AlriDor.PracovniMista.PracMisto.CelyNazev(IdPracmista);
        retStr.Add(str);
      }
      else if (pomItem.Cislo == 40)//id, cislo pr. mista 3
      {
        string pom = misto.AtributZCis(3);
        if (!string.IsNullOrEmpty(pom))
          retStr.Add(pom);
      }
      else if (pomItem.Cislo == 15)//53
      {
        string pom = misto.AtributZCis(15);
        if (!string.IsNullOrEmpty(pom))
          retStr.Add(pom);
      }
      else if (pomItem.Cislo == 32) //Mistr - delegace z pom.razi
      {
        List<decimal> zam = new List<decimal>();
        List<bool> mes = new List<bool>();
        // Variant 1 of _zamestnanci returns only the employees in its adc_oscEv list, and their
        // full names are joined with commas.
        _zamestnanci( ad_datum, misto.Id, ref zam, ref mes, 1);
        string pomretez = "";
        for (int i = 0; i < zam.Count; i++)
        {
          pomretez += AlriDor.Funkce.Pracovnik.CeleJmeno(zam[i]);
          if (i < zam.Count - 1)
            pomretez += ",";
        }
        // The joined names are wrapped to SirkaChlivku, and the extra pixel height is added to the
        // KorekceVysky already held in ViewState.
        int pomKorekce = _zjistiKorekci(ref pomretez, SirkaChlivku);

        //prictu opravu
        KorekceVysky = (int)(KorekceVysky.Value + pomKorekce);

        if (!string.IsNullOrEmpty(pomretez))
          retStr.Add(pomretez);
      }
      else if (pomItem.Cislo == 33) //Havir - vedouci pomocnych razi
      {
        List<decimal> zam = new List<decimal>();
        List<bool> mes = new List<bool>();
        // Variant 2 returns only the adc_oscOne list, the employees for whom Dny_Mimo.Get gave a
        // positive count; otherwise this branch works as for Cislo 32.
        _zamestnanci( ad_datum, misto.Id, ref zam, ref mes, 2);
        string pomretez = "";
        for (int i = 0; i < zam.Count; i++)
        {
          pomretez += AlriDor.Funkce.Pracovnik.CeleJmeno(zam[i]);
          if (i < zam.Count - 1)
            pomretez += ",";
        }

        int pomKorekce = _zjistiKorekci(ref pomretez, SirkaChlivku);

        //prictu opravu
        KorekceVysky = (int)(KorekceVysky.Value + pomKorekce);

        if (!string.IsNullOrEmpty(pomretez))
          retStr.Add(pomretez);
      }
      else if (pomItem.Cislo == 63)
      {
        // Each linked entry is written as "value:linked value " with a trailing space; entries
        // whose own text is empty are left out.
        List<StrPracmistVlastnostiPropojene> propojene = misto.VlastnostiAtributuPropojene(63);
        StringBuilder prop = new StringBuilder();
        foreach (StrPracmistVlastnostiPropojene item in propojene)
        {
          if (!string.IsNullOrEmpty(item.Vlastnost.HodnotaText))
            prop.Append(item.Vlastnost.HodnotaText + ":" + item.Propojena1.HodnotaText + " ");
        }
        // The text is added even when empty, so this row always has one entry; createCell then
        // falls back to a single &nbsp; cell.
        retStr.Add(prop.ToString());
      }
      else if (pomItem.Cislo == 44)
      {
        StringBuilder strBuilder = new StringBuilder();
        // Ziskani vsech osves
        List<StrPracmistoVlastnost> osves = misto.VlastnostiAtributu(26);
        // Each attribute-26 value is looked up as a code with typ '3' in sko_cisl. Quotes are
        // doubled before the value goes into the SQL text, and a missing or empty result is
        // skipped.
        for (int i = 0; i < osves.Count; i++)
        {
          string nazev = AlriDor.Data.SqlPrikaz.ExecuteScalarString("select text_osve from sko_cisl where typ='3' and cislo='" + (osves[i].Hodnota ?? "").ToString().Trim().Replace("'", "''") + "'", "").Trim();
          if (!string.IsNullOrEmpty(nazev))
            strBuilder = strBuilder.Append(nazev + ",");
        }
        // Removes the trailing comma after the last name, e.g. "A,B," becomes "A,B".
        if (strBuilder.Length > 0)
          strBuilder = strBuilder.Remove(strBuilder.Length - 1, 1);
        retStr.Add(strBuilder.ToString());
      }
      else if (pomItem.Cislo == 73)
      {
        // One fixed-prefix text is built per linked entry with a non-empty value, including the
        // linked value trimmed, and the final trailing comma is then removed.
        List<StrPracmistVlastnostiPropojene> propojene = misto.VlastnostiAtributuPropojene(73);
        StringBuilder prop = new StringBuilder();
        foreach (StrPracmistVlastnostiPropojene item in propojene)
        {
          if (!string.IsNullOrEmpty(item.Vlastnost.HodnotaText))
            prop.Append("ŘP skup. B:praxe " + item.Propojena1.HodnotaText.Trim() + " let,");
        }
        if (prop.Length > 0)
          prop = prop.Remove(prop.Length - 1, 1);
        retStr.Add(prop.ToString());
      }
      else if (pomItem.Cislo == 102) // veci pro PM
      {
        // Vzdelani
        string vzdelani = "";
        // Only the first attribute-15 value is used. It maps as follows: "R" gives "Bak", values
        // above "S" give "VŠ", values above "H" (including "S" itself) give "SŠ", and anything
        // else gives "". For example "T" gives VŠ, "K" gives SŠ and "A" gives "".
        List<StrPracmistoVlastnost> vzdel = misto.VlastnostiAtributu(15);
        if (vzdel.Count > 0)
        {
          vzdelani = vzdel[0].Hodnota.Trim();
          if (vzdelani == "R")
            vzdelani = "Bak";
          else
            if (String.Compare(vzdelani, "S") > 0)
              vzdelani = "VŠ";
            else if (String.Compare(vzdelani, "H") > 0)
              vzdelani = "SŠ";
            else
              vzdelani = "";
        }
        // The six Cislo 102 values are added in a fixed order, because createCell sizes columns by
        // index (index 2 is the wider one). vzdelani and horRidic are reused as scratch variables,
        // and each value is added before the variable is overwritten.
        retStr.Add( vzdelani);

        // H - Horník+Závalobránce, Ř-Řidič
        string horRidic = "0";
        // Gives "1" as soon as any attribute-73 value trims to "011"; otherwise "0".
        List<StrPracmistoVlastnost> akt = misto.VlastnostiAtributu(73);
        foreach (StrPracmistoVlastnost lok in akt)
        {
          if (!string.IsNullOrEmpty(lok.Hodnota.Trim()))
          {
            if (lok.Hodnota.Trim() == "011")
            {
              horRidic = "1";
              break;
            }
          }
        }
        retStr.Add(horRidic);

        // Druhy prac. mista
        horRidic = "";
        // Joins each linked pair as value plus linked value with commas, e.g. two pairs give
        // "ab,cd"; with no pairs the column stays "".
        List<StrPracmistVlastnostiPropojene> propojene = misto.VlastnostiAtributuPropojene(63);
        if (propojene.Count > 0)
        {
          foreach (StrPracmistVlastnostiPropojene item in propojene)
          {
            vzdelani = item.Vlastnost.Hodnota.Trim();
            string pom = item.Propojena1.Hodnota.Trim();
            if (horRidic == "")
              horRidic = vzdelani + pom;
            else
              horRidic = horRidic + "," + vzdelani + pom;
          }
        }
        retStr.Add(horRidic);

        // pouze pro voz
        horRidic = "0";
        // Gives "1" when any attribute-26 value has typ "3" in sko_cisl; it stops at the first
        // match.
        akt = misto.VlastnostiAtributu(26);
        if (akt.Count > 0)
        {
          foreach (StrPracmistoVlastnost osve in akt)
          {
            vzdelani = osve.Hodnota;
            string typOsve = AlriDor.Data.SqlPrikaz.ExecuteScalarString("select typ from sko_cisl where cislo ='" + (vzdelani ?? "").Replace("'", "''") + "'", "");
            if (typOsve.Trim() == "3")
            {
              horRidic = "1";
              break;
            }
          }
        }
        retStr.Add(horRidic);

        // Do provozu
        int provozIndex = 0;
        akt = misto.VlastnostiAtributu(6);
        if (akt.Count > 0)
        {
          horRidic = akt[0].Hodnota.Trim();
          // The first attribute-6 value must be numeric, otherwise Convert.ToInt32 throws. Only
          // positive categories are looked up, so 0 leaves provozIndex at 0.
          int iKat = Convert.ToInt32(horRidic);
          if(iKat>0)
          {
            provozIndex = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select urednik from p_kateg where cis_kat = "+iKat.ToString(),0);
          }
            
        }
        retStr.Add(provozIndex.ToString());

        // Obsazeni zamestnanci
        List<decimal> zam = new List<decimal>();
        List<bool> mes = new List<bool>();
        // Variant 0 returns both lists, so the last column is "1" when the position has any
        // employee on the date, whichever list they fall in.
        _zamestnanci(ad_datum, misto.Id, ref zam, ref mes, 0);
        int smeKonstr;
        if (zam.Count > 0)
          smeKonstr = 1;
        else
          smeKonstr = 0;
        retStr.Add(smeKonstr.ToString());
      }

      return retStr;
    }

    /// <summary>
    /// Collects the personal numbers of employees assigned to position al_id on ad_datum into
    /// adc_osc. Each one goes into adc_oscEv or adc_oscOne, depending on whether Dny_Mimo.Get
    /// returns a positive count for that date. ai_varianta then picks which lists are returned: 1
    /// gives Ev only, 2 gives One only, and any other value gives Ev followed by One.
    /// </summary>
    private void _zamestnanci(DateTime ad_datum, int al_id, ref List<decimal> adc_osc, ref List<bool> ab_mes, int ai_varianta)
    {
      List<decimal> adc_oscEv = new List<decimal>();
      List<decimal> adc_oscOne = new List<decimal>();
      List<decimal> adc_oscPM = new List<decimal>();
      decimal li_OS;

      System.DateTime ldt_datum;
      String ls_IdMisto;
      ls_IdMisto = al_id.ToString();

      List<bool> ab_mesOne = new List<bool>();
      int li_c_pom;
      // 1. zamestnanci na evidovanem pomocnem mistu
      System.Data.IDataReader datarow = null;
      try
      {
        // Step 1 reads employment records tied to this position whose start is on or before the
        // date and whose end is on or after it, or open; the rows come back ordered by personal
        // number.
        datarow=AlriDor.Data.SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom from prac_pom " +
            "  where id_pracmist = " + al_id.ToString() + " and datum_nastupu <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(ad_datum)+
            "  and (datum_ukonc >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(ad_datum) + " or datum_ukonc is null) " +
            "  order by os_cislo",null);
        while (datarow.Read())
        {
          li_OS = AlriDor.Data.GetNullOrData.GetDecimal(datarow, 0, decimal.Zero);
          li_c_pom = AlriDor.Data.GetNullOrData.GetInt32(datarow, 1, 0);
          // Neni presun a je mala sance, ze se zrusi
          ldt_datum = new DateTime();
          // A scheduled change can matter only for dates at least one month after
          // Globals.AktObdobi. For such dates, the earliest pending (provedeno = 'n') change after
          // AktObdobi that moves this employment to another position is fetched.
          if (ad_datum >= Globals.AktObdobi.AddMonths(1))
          {
            string pomCmd = "select min(plati_od) from timer_data, timer_sez " +
                "where timer_data.id = timer_sez.id and provedeno = 'n' and plati_od > " + AlriDor.Data.SqlPrikaz.DateTimeToString(Globals.AktObdobi) + " and os_cislo = " + li_OS.ToString() +
                " and cislo_pom = " + li_c_pom.ToString() + " and (tabulka = 'prac_pom' and polozka = 'id_pracmist' and hodnota <> '" + ls_IdMisto + "')";
            ldt_datum = AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime(pomCmd, new DateTime());
          }
          // An employee whose move away takes effect before ad_datum is skipped; comparing with
          // new DateTime() rules out the default returned when no such move exists.
          if (ldt_datum < ad_datum && ldt_datum > new DateTime())
          {
            // beze vseho
          }
          else
          {
            int li_dny = AlriDor.Funkce.Dny_Mimo.Get(li_OS, li_c_pom, ad_datum, ad_datum);
            if (li_dny > 0)
              adc_oscOne.Add(li_OS);
            else
              adc_oscEv.Add(li_OS);

          }
        }
      }
      finally
      {
        // The finally block closes and disposes the reader even when reading throws; the null
        // check covers a failed ExecuteReader.
        if (datarow != null)
        {
          if (!datarow.IsClosed)
            datarow.Close();
          datarow.Dispose();
        }
      }

      // 2. zamestnanci presunuti
      if (ad_datum >= Globals.AktObdobi.AddMonths(1))
      {
        // Step 2, for the same future dates only: pending changes that move employments onto this
        // position by ad_datum, sorted into the two lists by the same rule.
        System.Data.IDataReader datarow2 = null;
        try
        {
          datarow2 = AlriDor.Data.SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom from timer_data, timer_sez " +
            "  where timer_data.id = timer_sez.id and provedeno = 'n' and " +
            " plati_od <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(ad_datum) + " and " +
            " ( tabulka = 'prac_pom' and polozka = 'id_pracmist' and hodnota = '" + ls_IdMisto + "') " +
            " order by os_cislo",null);
          while (datarow2.Read())
          {
            li_OS = AlriDor.Data.GetNullOrData.GetDecimal(datarow2, 0, decimal.Zero);
            li_c_pom = AlriDor.Data.GetNullOrData.GetInt32(datarow2, 1, 0);
            if (AlriDor.Funkce.Dny_Mimo.Get(li_OS, li_c_pom, ad_datum, ad_datum) > 0)
              adc_oscOne.Add(li_OS);
            else
              adc_oscEv.Add(li_OS);
          }
        }
        finally
        {
          if (datarow2 != null)
          {
            if (!datarow2.IsClosed)
              datarow2.Close();
            datarow2.Dispose();
          }
        }

      }
      // Variant 2 drops the Ev list here, so only the One entries are appended below.
      if (ai_varianta == 2)
      {
        adc_oscEv.Clear();
      }
      // adc_osc becomes the adc_oscEv list itself rather than a copy, and the One entries are
      // appended to it for every variant except 1.
      adc_osc = adc_oscEv;
      if (ai_varianta != 1)
      {
        for (int i = 0; i < adc_oscOne.Count; i++)
        {
          adc_osc.Add(adc_oscOne[i]);
        }
      }
    }

    /// <summary>
    /// Ziska parametry radku na prislusnem poradi
    /// </summary>
    protected virtual ChlivekRowItem getParamRadku(short radek)
    {
      // A linear search by Poradi; each access to Radky parses the ViewState string again, so the
      // search cost grows with both the row count and the string length.
      for (int i = 0; i < Radky.Count; i++)
      {
        if (Radky[i].Poradi == radek)
          return Radky[i];
      }
      // When no row has this Poradi, a fresh default item is returned rather than null, so callers
      // can read its fields directly.
      return new ChlivekRowItem();
    }
    #endregion

    #region -- Metody pro doplneni radku --

    /// <summary>
    /// Prida zaznam Radky. Pokud radek se stejnym poradim uz v "Radcich" je, tak ho nahradi, jinak ho prida
    /// </summary>
    public void AddRadek(ChlivekRowItem radek)
    {
      bool isInside = false;
      // pomradky is the copy to be edited; Radky gives a new parsed collection on every read, so
      // edits must go to this variable and be stored back at the end.
      ChlivekRowCollection pomradky = this.Radky;
      for (var i = 0; i < Radky.Count; i++)
      {
        if (pomradky[i].Poradi == radek.Poradi)
        {
          isInside = true;
          pomradky[i] = radek;
          break;
        }
      }
      if (!isInside)
        pomradky.Add(radek);

      // Storing back serializes the whole collection into ViewState; without this assignment the
      // replacement or addition would be lost.
      this.Radky = pomradky;
    }

    /// <summary>
    /// Vymaze nastavene radky
    /// </summary>
    public void ClearRadky()
    {
      // An empty collection serializes to "", which the getter parses back into an empty
      // collection.
      this.Radky = new ChlivekRowCollection();
    }
    #endregion
  }

}
