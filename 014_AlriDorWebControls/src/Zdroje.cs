namespace AlriDor.WebControls { 
using System;
using System.Drawing;//pro barvy
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Web.UI.WebControls;
using AlriDor.Extensions;

	#region Tridy

    /// <summary>
    /// Třída drží hodnotu zvoleného střediska.
    /// </summary>
    [Serializable]
    public class Strediska : ISerializable
    {
        #region Enum

        /// <summary>
        /// Výčet používaných středisek.
        /// </summary>
        public enum enumStrediska { 
            prac_str,
            kmen_str
        }

        #endregion

        #region Promenne

        enumStrediska _stredisko;
        TRadGrid _radGrid = null;

        #endregion

        #region Konstruktor

        /// <summary>
        /// Přetížený konstruktor umožňující nastavit svázaný grid.
        /// </summary>
        /// <param name="radGrid"></param>
        public Strediska(TRadGrid radGrid)
        {
            // Without a grid, SetValue changes the value but saves nothing.
            _stredisko = enumStrediska.prac_str;
            _radGrid = radGrid;
        }

        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        public Strediska()
        {
            _stredisko = enumStrediska.prac_str;
        }

        /// <summary>
        /// Metoda nastaví svázaný grid.
        /// </summary>
        /// <param name="rGrid">Instance TRadGridu.</param>
        public void SetParentGrid(TRadGrid rGrid)
        {
            _radGrid = rGrid;
        }

        #endregion

        #region Vlastnosti

        /// <summary>
        /// Vrací hodnotu konkrétního střediska.
        /// </summary>
        public string GetValue
        {
            get
            {
                return _stredisko.ToString();
            }
        }

        /// <summary>
        /// Vrací pořadové číslo zvoleného střediska.
        /// </summary>
        public int GetValueInt
        {
            get
            {
                return (int)_stredisko;
            }
        }

        /// <summary>
        /// Umožňuje zvolit konkrétní střediska podle zadaného indexu.
        /// </summary>
        public int SetValue
        {
            set
            {
                switch (value)
                {
                    // Values other than 0 and 1 leave the choice unchanged. The linked grid is
                    // still asked to save its settings.
                    case 0:
                        _stredisko = enumStrediska.prac_str;
                        break;
                    case 1:
                        _stredisko = enumStrediska.kmen_str;
                        break;
                }

                if(_radGrid != null)
                    _radGrid.SaveUserSetting();
            }
        }

        /// <summary>
        /// Vrací pole zlokalizovaných filtračních prvků.
        /// </summary>
        public static string[] GetData
        {
            get
            {
                // The array size comes from the member count, and index i is cast straight to the
                // enum. This only covers every member while the values run 0, 1, 2… in order.
                string[] data = new string[Enum.GetNames(typeof(enumStrediska)).Length];

                for (int i = 0; i < data.Length;i++ )
                {
                    switch ((enumStrediska)i)
                    {
                        case enumStrediska.prac_str:
                            data[i] = WebControlHelper.ZmenaTextu("[%Prac. stř.%]");
                            break;
                        case enumStrediska.kmen_str:
                            data[i] = WebControlHelper.ZmenaTextu("[%Kmen. stř.%]");
                            break;
                        default:
                            data[i] = ((enumStrediska)i).ToString();
                            break;
                    }
                }

                return data;
            }
        }

        #endregion

        #region ISerializable-Implementace

        /// <summary>
        /// Umožňuje ukládat proměnné ve Viewstate.
        /// </summary>
        /// <param name="serInfo">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public Strediska(SerializationInfo serInfo, StreamingContext context)
        {
            // The key and the int form must match GetObjectData. The stored number is the enum
            // value, so renumbering members changes what earlier view state means. The grid is not
            // serialized and stays null until SetParentGrid.
            _stredisko = (enumStrediska)(int)serInfo.GetValue("strediska_stredisko", typeof(int));
        }

        #region ISerializable Members

        /// <summary>
        /// Vložení hodnoty do Viewstate.
        /// </summary>
        /// <param name="info">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("strediska_stredisko", (int)_stredisko);
        }

        #endregion

        #endregion

        #region IUserSetting-Implementace

        /// <summary>
        /// Vrací key pro ukládání/načtení hodnoty z uživatelského nastavení.
        /// </summary>
        string GetKey
        {
            get
            {
                return "stred_key";
            }
        }

        /// <summary>
        /// Vrací hodnotu k uložení podle aktivního filtru.
        /// </summary>
        string GetSaveValue
        {
            get
            {
                return GetValueInt.ToString();
            }
        }

        #endregion
    }

    /// <summary>
    /// Třída drží hodnotu zvoleného typu pracovních pomerů.
    /// </summary>
    [Serializable]
    public class PracovniPomery : ISerializable
    {
        #region Enum

        /// <summary>
        /// Výčet používaných pracovních pomerů.
        /// </summary>
        public enum enumPracovniPomery
        {
            vse,
            aktivni,
            ukonc
        }

        #endregion

        #region Promenne

        enumPracovniPomery _pracovniPomer;
        TRadGrid _radGrid = null;

        #endregion

        #region Konstruktor

        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        public PracovniPomery()
        {
            // vse, value 0, is the starting filter, so a missing or unreadable setting shows all
            // records.
            _pracovniPomer = enumPracovniPomery.vse;
        }

        /// <summary>
        /// Konstruktor umožňující zadat grid ke kterému se bude ukládat nastavení.
        /// </summary>
        /// <param name="radGrid">Grid.</param>
        public PracovniPomery(TRadGrid radGrid)
        {
            _pracovniPomer = enumPracovniPomery.vse;
            _radGrid = radGrid;
        }

        /// <summary>
        /// Metoda nastaví svázaný grid.
        /// </summary>
        /// <param name="rGrid">Instance TRadGridu.</param>
        public void SetParentGrid(TRadGrid rGrid)
        {
            _radGrid = rGrid;
        }

        #endregion

        #region Metody

        /// <summary>
        /// Vrací pole zlokalizovaných filtračních prvků.
        /// </summary>
        public static string[] GetData
        {
            get
            {
                // Relies on vse, aktivni and ukonc keeping the implicit values 0, 1 and 2, so that
                // index i maps to a member.
                string[] filtry = new string[Enum.GetNames(typeof(enumPracovniPomery)).Length];

                for (int i = 0; i < filtry.Length; i++)
                {
                    switch ((enumPracovniPomery)i)
                    {
                        case enumPracovniPomery.aktivni:
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Aktivní%]");
                            break;
                        case enumPracovniPomery.ukonc:
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Ukončené%]");
                            break;
                        case enumPracovniPomery.vse:
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Všechny%]");
                            break;
                        default :
                            filtry[i] = ((enumPracovniPomery)i).ToString();
                            break;
                    }
                }

                return filtry;
            }
        } 

        #endregion

        #region ISerializable-Implementace

        /// <summary>
        /// Umožňuje ukládat proměnné ve Viewstate.
        /// </summary>
        /// <param name="serInfo">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public PracovniPomery(SerializationInfo serInfo, StreamingContext context)
        {
            // The grid reference is not restored here, so after deserialization saving does
            // nothing until SetParentGrid is called.
            _pracovniPomer = (enumPracovniPomery)(int)serInfo.GetValue("pracovnipomery_pracpom", typeof(int));
        }

        #region ISerializable Members

        /// <summary>
        /// Vložení hodnoty do Viewstate.
        /// </summary>
        /// <param name="info">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("pracovnipomery_pracpom", (int)_pracovniPomer);
        }

        #endregion 

        #endregion

        #region IUserSetting-Implementace

        /// <summary>
        /// Metoda načte uložené hodnoty z nastavení uživatele.
        /// </summary>
        public void Load()
        {
            if (_radGrid!=null)
            {
                // The setting key is the grid ID with '-' replaced by '_', plus "-" and the class
                // key. For example, ID "grid-1" gives "grid_1-pracpom_key", which keeps the added
                // '-' as the only separator.
                string savedValue = AlriDor.Obecne.UserSetting.LoadUserSetting(_radGrid.Page.ToString(), _radGrid.ID.Replace('-', '_') + "-" + GetKey);

                if(savedValue!=null)
                {
                    int value;
                    // A value that does not parse is ignored and the default stays. SetValue also
                    // calls SaveUserSetting on the grid, so loading a value writes the setting
                    // back straight away.
                    if(int.TryParse(savedValue,out value))
                        SetValue = value;
                }
            }
        }

        /// <summary>
        /// Vrací key pro ukládání/načtení hodnoty z uživatelského nastavení.
        /// </summary>
        string GetKey
        {
            get
            {
                return "pracpom_key";
            }
        }

        /// <summary>
        /// Vrací hodnotu k uložení podle aktivního filtru.
        /// </summary>
        public string GetSaveValue
        {
            get
            {
                return GetValueInt.ToString();
            }
        } 

        #endregion

        #region Vlastnosti

        /// <summary>
        /// Umožňuje zvolit konkrétní stav podle zadaného indexu.
        /// </summary>
        public int SetValue
        {
            set
            {
                // Values outside 0..2 leave the state unchanged, but the grid save below still
                // runs.
                switch (value)
                {
                    case 0:
                        _pracovniPomer = enumPracovniPomery.vse;
                        break;
                    case 1:
                        _pracovniPomer = enumPracovniPomery.aktivni;
                        break;
                    case 2:
                        _pracovniPomer = enumPracovniPomery.ukonc;
                        break;
                }

                if (_radGrid != null)
                    _radGrid.SaveUserSetting();
            }
        }

        /// <summary>
        /// Vrací pořadové číslo zvoleného pracovního pomeru.
        /// </summary>
        public int GetValueInt
        {
            get
            {
                return (int)_pracovniPomer;
            }
        }

        /// <summary>
        /// Umožňuje vrátit hodnotu aktivního filtru.
        /// </summary>
        public string GetValue
        {
            get
            {
                return _pracovniPomer.ToString();
            }
        } 

        #endregion

    }

    /// <summary>
    /// Třída obsahující filtry pro zadání datumu respektive období.
    /// </summary>
    [Serializable]
    public class DateS : ISerializable
    {
        #region Promenne

        /// <summary>
        /// Datum od respetive období od.
        /// </summary>
        DateTime _DatumOd;

        /// <summary>
        /// Datum do respetive období do.
        /// </summary>
        DateTime _DatumDo;

        /// <summary>
        /// Maximální datum respektive období "od".
        /// </summary>
        DateTime _MaxDatumOd;

        /// <summary>
        /// Minimální datum respektive období "od".
        /// </summary>
        DateTime _MinDatumOd;

        /// <summary>
        /// Maximální datum respektive období do.
        /// </summary>
        DateTime _MaxDatumDo;

        /// <summary>
        /// Minimální datum respektive období do.
        /// </summary>
        DateTime _MinDatumDo;

        /// <summary>
        /// Připojený grid.
        /// </summary>
        TRadGrid _radGrid = null;

        #endregion

        #region Konstruktory 

        /// <summary>
        /// Konstruktor definující základni stav proměnných.
        /// </summary>
        public DateS()
        {
            _DatumOd = DateTime.Now;
            _DatumDo = DateTime.Now;
            // MaxDatum and MinDatum set both the "od" and the "do" bounds together. Setting them
            // after the selected dates leaves those dates as they are.
            MaxDatum = DateTime.MaxValue;
            MinDatum = DateTime.MinValue;
        }

        /// <summary>
        /// Konstruktor definující připhojený grid.
        /// </summary>
        /// <param name="trgrid">Grid, ke kterému se má ukládat nastavení.</param>
        public DateS(TRadGrid trgrid)
        {
            _DatumOd = DateTime.Now;
            _DatumDo = DateTime.Now;
            MaxDatum = DateTime.MaxValue;
            MinDatum = DateTime.MinValue;
            _radGrid = trgrid;
        }
        #endregion

        #region Vlastnosti

        /// <summary>
        /// Maximální datum respetive období od.
        /// </summary>
        public DateTime MaxDatumOd
        {
            get
            {
                return _MaxDatumOd;
            }
            set
            {
                bool formatKontrol = true;

                _MaxDatumOd = value;
            }
        }

        /// <summary>
        /// Maximální datum respetive období do.
        /// </summary>
        public DateTime MaxDatumDo
        {
            get
            {
                return _MaxDatumDo;
            }
            set
            {
                bool formatKontrol = true;

                _MaxDatumDo = value;
            }
        }

        /// <summary>
        /// Minimální datum respetive období do.
        /// </summary>
        public DateTime MinDatumDo
        {
            get
            {
                return _MinDatumDo;
            }
            set
            {
                bool formatKontrol = true;

                _MinDatumDo = value;
            }
        }

        /// <summary>
        /// Minimální datum respetive období od.
        /// </summary>
        public DateTime MinDatumOd
        {
            get
            {
                return _MinDatumOd;
            }
            set
            {
                bool formatKontrol = true;

                _MinDatumOd = value;
            }
        }

        /// <summary>
        /// Nastavuje minimální hodnotu datumu od statu do.
        /// </summary>
        public DateTime MinDatum
        {
            get
            {
                return _MinDatumOd;
            }
            set
            {
                bool formatKontrol = true;

                // Sets both lower bounds. Reading MinDatum returns only MinDatumOd.
                _MinDatumOd = value;
                _MinDatumDo = value;
            }
        }

        /// <summary>
        /// Nastavuje maximální hodnotu datumu od statu do.
        /// </summary>
        public DateTime MaxDatum
        {
            get
            {
                return _MaxDatumOd;
            }
            set
            {
                bool formatKontrol = true;

                // One value sets both upper bounds. The getter returns only the "od" bound, so
                // after MaxDatumDo is set separately the two can differ.
                _MaxDatumOd = value;
                _MaxDatumDo = value;
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Datum".
        /// </summary>
        public DateTime? SelectedDatum
        {
            get
            {
                return _DatumOd;
            }
            set
            {
                // A null value is ignored and leaves both dates unchanged.
                if (value.HasValue)
                {
                    // A single date sets both ends, so "od" and "do" always agree after this
                    // setter.
                    _DatumOd = (DateTime)value;
                    _DatumDo = (DateTime)value;
                }
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Datum od".
        /// </summary>
        public DateTime? SelectedDatumOd
        {
            get
            {
                return _DatumOd;
            }
            set
            {
                if (value.HasValue)
                    _DatumOd = (DateTime)value;
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Datum do".
        /// </summary>
        public DateTime? SelectedDatumDo
        {
            get
            {
                return _DatumDo;
            }
            set
            {
                if (value.HasValue)
                    _DatumDo = (DateTime)value;
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Období od".
        /// </summary>
        public DateTime? SelectedObdobi
        {
            get
            {
                if (_DatumOd != null)
                    return _DatumOd.PrvniDen();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    _DatumOd = ((DateTime)value).PrvniDen();
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Období od".
        /// </summary>
        public DateTime? SelectedObdobiOd
        {
            get
            {
                if (_DatumOd != null)
                    return _DatumOd.PrvniDen();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    _DatumOd = ((DateTime)value).PrvniDen();
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Období do".
        /// </summary>
        public DateTime? SelectedObdobiDo
        {
            get
            {
                if (_DatumDo != null)
                    return _DatumDo.PosledniDen();
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                    _DatumDo = ((DateTime)value).PosledniDen();
            }
        }

        /// <summary>
        /// Vybraný datum respektive datum od statu "Rok".
        /// </summary>
        public int? SelectedRok
        {
            get
            {
                if (_DatumOd != null)
                    return _DatumOd.Year;
                else
                    return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // Both ends are set to the first day of the given year. A year outside the
                    // DateTime range throws ArgumentOutOfRangeException.
                    _DatumOd = new DateTime((int)value, 1, 1);
                    _DatumDo = new DateTime((int)value, 1, 1);
                }
            }
        }

        #endregion

        #region ISerializable-Implementace

        /// <summary>
        /// Umožňuje ukládat proměnné ve Viewstate.
        /// </summary>
        /// <param name="serInfo">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public DateS(SerializationInfo serInfo, StreamingContext context)
        {
            // Values are read by key, so the order of reads need not match the order of writes.
            // All six keys must be present, or deserialization throws.
            _DatumDo = (DateTime)serInfo.GetValue("dates_datum_do", typeof(DateTime));
            _DatumOd = (DateTime)serInfo.GetValue("dates_datum_od", typeof(DateTime));
            _MaxDatumOd = (DateTime)serInfo.GetValue("dates_max_datum_od", typeof(DateTime));
            _MaxDatumDo = (DateTime)serInfo.GetValue("dates_max_datum_do", typeof(DateTime));
            _MinDatumOd = (DateTime)serInfo.GetValue("dates_min_datum_od", typeof(DateTime));
            _MinDatumDo = (DateTime)serInfo.GetValue("dates_min_datum_do", typeof(DateTime));
        }

        #region ISerializable Members

        /// <summary>
        /// Vložení hodnoty do Viewstate.
        /// </summary>
        /// <param name="info">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names are the contract with the deserialization constructor and must stay
            // identical there.
            info.AddValue("dates_datum_do", _DatumDo);
            info.AddValue("dates_datum_od", _DatumOd);
            info.AddValue("dates_max_datum_od", _MaxDatumOd);
            info.AddValue("dates_max_datum_do", _MaxDatumDo);
            info.AddValue("dates_min_datum_od", _MinDatumOd);
            info.AddValue("dates_min_datum_do", _MinDatumDo);
        }

        #endregion

        #endregion

        #region IUserSetting-Implementace

        /// <summary>
        /// Metoda nastaví svázaný grid.
        /// </summary>
        /// <param name="rGrid">Instance TRadGridu.</param>
        public void SetParentGrid(TRadGrid rGrid)
        {
            _radGrid = rGrid;
        }

        #endregion
    }

    /// <summary>
    /// Třída drží hodnotu způsobu provedeného dělení.
    /// </summary>
    [Serializable]
    public class Deleni : ISerializable
    {
        #region Enum

        /// <summary>
        /// Výčet používaných způsobů dělení.
        /// </summary>
        public enum enumDeleni
        {
            /// <summary>
            /// The values are explicit, so declaration order does not count. GetData and the stored
            /// integers depend on strediska=0, divize=1, skupiny=2 and celkova=3.
            /// </summary>
            celkova = 3,
            strediska = 0,
            divize = 1,
            skupiny = 2
        }

        #endregion

        #region Promenne

        enumDeleni _deleni;
        TRadGrid _radGrid = null;

        #endregion

        #region Konstruktor

        /// <summary>
        /// Přetížený konstruktor umožňující nastavit svázaný grid.
        /// </summary>
        /// <param name="radGrid"></param>
        public Deleni(TRadGrid radGrid)
        {
            // celkova is the starting choice. Its stored integer is 3, not 0.
            _deleni = enumDeleni.celkova;
            _radGrid = radGrid;
        }

        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        public Deleni()
        {
            _deleni = enumDeleni.celkova;
        }

        /// <summary>
        /// Metoda nastaví svázaný grid.
        /// </summary>
        /// <param name="rGrid">Instance TRadGridu.</param>
        public void SetParentGrid(TRadGrid rGrid)
        {
            _radGrid = rGrid;
        }

        #endregion

        #region Vlastnosti

        /// <summary>
        /// Vrací hodnotu aktivního dělení.
        /// </summary>
        public string GetValue
        {
            get
            {
                return _deleni.ToString();
            }
        }

        /// <summary>
        /// Vrací pořadové číslo aktivního dělení.
        /// </summary>
        public int GetValueInt
        {
            get
            {
                return (int)_deleni;
            }
        }

        /// <summary>
        /// Umožňuje zvolit konkrétní dělení podle zadaného indexu.
        /// </summary>
        public int SetValue
        {
            set
            {
                switch (value)
                {
                    // Values outside 0..3 are ignored and the previous choice is kept.
                    case 3:
                        _deleni = enumDeleni.celkova;
                        break;
                    case 0:
                        _deleni = enumDeleni.strediska;
                        break;
                    case 1:
                        _deleni = enumDeleni.divize;
                        break;
                    case 2:
                        _deleni = enumDeleni.skupiny;
                        break;
                }
            }
        }

        /// <summary>
        /// Vrací pole zlokalizovaných filtračních prvků.
        /// </summary>
        public string[] GetData
        {
            get
            {
                // The size 4 is fixed and must equal the number of enumDeleni members. Each index
                // 0..3 is cast to the member with that value.
                string[] filtry = new string[4];

                for (int i = 0; i < filtry.Length;i++)
                {
                    switch ((enumDeleni)i)
                    {
                        case enumDeleni.strediska :
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Po střediscích%]");
                            break;
                        case enumDeleni.divize :
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Po divizích%]");
                            break;
                        case enumDeleni.skupiny :
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Po skupinách středisek%]");
                            break;
                        case enumDeleni.celkova :
                            filtry[i] = WebControlHelper.ZmenaTextu("[%Celkem%]");
                            break;
                        default :
                            filtry[i] = ((enumDeleni)i).ToString();
                            break;
                    }
                }

                return filtry;
            }
        }

        #endregion

        #region ISerializable-Implementace

        /// <summary>
        /// Umožňuje ukládat proměnné ve Viewstate.
        /// </summary>
        /// <param name="serInfo">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public Deleni(SerializationInfo serInfo, StreamingContext context)
        {
            // The stored integer is the explicit enum value, so 3 restores celkova.
            _deleni = (enumDeleni)(int)serInfo.GetValue("deleni_skupina", typeof(int));
        }

        #region ISerializable Members

        /// <summary>
        /// Vložení hodnoty do Viewstate.
        /// </summary>
        /// <param name="info">Serializační objekt.</param>
        /// <param name="context">Objekt s informacemi o světle streamu.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("deleni_skupina", (int)_deleni);
        }

        #endregion

        #endregion
    }
    #endregion

    #region Vlastni prvky

    /// <summary>
    /// Třída vychází z Telerik RadImageButtonu.
    /// </summary>
    public class TRadImageButton : Telerik.Web.UI.RadImageButton
    {
        /// <summary>
        /// Defaults to 0. The value is only stored here, and the permission rules keyed by it are
        /// applied elsewhere.
        /// </summary>
        int _idPrava;

        /// <summary>
        /// Umožňuje zadání vlastnosti podle které se aplikují práva.
        /// </summary>
        [Category("Misc"),
           DefaultValue(0),
           Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        public int IdPrava
        {
            get
            {
                return _idPrava;
            }
            set
            {
                _idPrava = value;
            }
        }
    }

    /// <summary>
    /// Třída vychází z RadioButtonListu.
    /// </summary>
    public class TRadioButtonList : RadioButtonList, IUserSetting
    {
        #region Promenne

        bool _useSaveSetting;
        string _defaultValue;

        #endregion

        #region Vlastnosti

        /// <summary>
        /// Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.
        /// </summary>
        [Category("Misc"),
           DefaultValue(false),
           Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        public bool UseSaveSetting
        {
            get
            {
                return _useSaveSetting;
            }
            set
            {
                _useSaveSetting = value;
            }
        }

        /// <summary>
        /// Umožňuje zadat defaultní hodnotu, která se má nastavit v případě, že SaveSetting načte prázdný řetězec.
        /// </summary>
        [Category("Misc"),
           DefaultValue(""),
           Description("Umožňuje zadat defaultní hodnotu, která se má nastavit v případě, že SaveSetting načte prázdný řetězec.")]
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        #endregion

        #region Metody

        /// <summary>
        /// Metoda načte uložené hodnoty z nastavení uživatele.
        /// </summary>
        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                string val = AlriDor.Obecne.UserSetting.LoadUserSetting(this);
                // With no stored value and no default, the current selection is left exactly as it
                // is.
                if (string.IsNullOrEmpty(val) && string.IsNullOrEmpty(DefaultValue)) return;
                // A null or empty stored value falls back to DefaultValue.
                if (string.IsNullOrEmpty(val) && !string.IsNullOrEmpty(DefaultValue)) val = DefaultValue;
                // Exactly the items whose Value equals val are selected. If nothing matches, every
                // item ends up unselected.
                foreach (ListItem li in Items)
                    if (li.Value == val)
                        li.Selected = true;
                    else
                        li.Selected = false;
            }
        }

        /// <summary>
        /// Metoda uloží aktuální nastavení controlu do nastavení uživatele.
        /// </summary>
        public void SaveUserSetting()
        {
            if (this.UseSaveSetting)
                AlriDor.Obecne.UserSetting.SaveUserSetting(this, this.SelectedValue);
        }
        #endregion

        #region Události

        /// <summary>
        /// Událost vyvolaná při načtené stránky.
        /// </summary>
        /// <param name="e">Parametry události OnLoad.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Stored settings are applied only on the first request. On a postback, the posted
            // selection must not be overwritten by the saved one.
            if (!this.Page.IsPostBack)
                LoadUserSetting();
        }

        /// <summary>
        /// Událost vyvolaná při změně hodnoty.
        /// </summary>
        /// <param name="e">Parametry události OnSelectedIndexChanged.</param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            // Saving runs after base raises the event, so SelectedValue already holds the new
            // choice when it is stored.
            SaveUserSetting();
        }

        /// <summary>
        /// Naplní control daty.
        /// </summary>
        /// <param name="dataSource">Data pro naplnění.</param>
        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            try
            {
                base.PerformDataBinding(dataSource);
            }
            catch (Exception ex)
            {
                // An ArgumentOutOfRangeException here comes from a selected value that is not
                // among the newly bound items. The selection is cleared so the page still renders.
                // Any other exception is rethrown.
                if (ex is ArgumentOutOfRangeException) SelectedIndex = -1;
                else throw ex;
            }
        }

        #endregion
    }

    /// <summary>
    /// Třída odvozená od RadLabelu.
    /// </summary>
    public class TRadLabel : Telerik.Web.UI.RadLabel
    {
    }

    /// <summary>
    /// Třída odvozená od Telerik RadLinkButtonu.
    /// </summary>
    public class TRadLinkButton : Telerik.Web.UI.RadLinkButton
    {
        /// <summary>
        /// Defaults to 0, the same as the image button, and the permission rules use it the same
        /// way.
        /// </summary>
        int _idPrava;

        /// <summary>
        /// Umožňuje zadání vlastnosti podle které se aplikují práva.
        /// </summary>
        [Category("Misc"),
        DefaultValue(0),
        Description("Umožňuje zadání vlastnosti podle které se aplikují práva.")]
        public int IdPrava
        {
            get
            {
                return _idPrava;
            }
            set
            {
                _idPrava = value;
            }
        }
    }

    /// <summary>
    /// Třída vychází z RadListBoxu.
    /// </summary>
    public class TRadListBox : Telerik.Web.UI.RadListBox
    {
        #region Události

        /// <summary>
        /// Zakrátko po naplnění controlu daty v PerformDataBinding.
        /// </summary>
        /// <param name="e">EventArgs.Empty</param>
        protected override void OnDataBound(EventArgs e)
        {
            base.OnDataBound(e);

            // Vybere první prvek v seznamu.
            if(_selectedFirst)
            {
                // Selects the first enabled item only and then returns. Disabled items are
                // skipped, and if none is enabled nothing gets selected.
                foreach(Telerik.Web.UI.RadListBoxItem li in Items)
                {
                    if (li.Enabled)
                    {
                        li.Selected = true;
                        return;
                    }
                }
            }
        }
        #endregion

        #region Vlastnosti
        /// <summary>
        /// Off by default, so data binding does not change the selection unless this is switched
        /// on.
        /// </summary>
        private bool _selectedFirst = false;

        /// <summary>
        /// Umožňuje nastavit, že se bude označovat první prvek jako aktivní.
        /// </summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool SelectedFirst
        {
            // Read in OnDataBound, so changing it takes effect at the next data binding.
            get { return _selectedFirst; }
            set { _selectedFirst = value; }
        }
        #endregion
    }

    /// <summary>
    /// Třída vychází z Telerik RadMonthYearPicker.
    /// </summary>
    public class TRadMonthYearPicker : Telerik.Web.UI.RadMonthYearPicker, ILokalizace
    {
        /// <summary>
        /// Inicializace komponenty.
        /// </summary>
        /// <param name="e">Parametry události onInit.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Set after base.OnInit so the date input follows the UI culture of the current
            // request thread.
            this.DateInput.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// Událost volaná před zobrazením stránky na webu.
        /// </summary>
        /// <param name="e">Parametry události OnPreRender.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The tooltip and the control's texts are localized in PreRender, after any changes
            // made during the page's events.
            DatePopupButton.ToolTip = WebControlHelper.ZmenaTextu("[%Otevřít výběr měsíce%]");
            WebControlHelper.ZmenaTextu(this);
        }

        /// <summary>
        /// Událost v okamžiku, kdy je klientovi odesílání kalendář.
        /// </summary>
        /// <param name="e">Parametry události OnViewCellCreated.</param>
        protected override void OnViewCellCreated(Telerik.Web.UI.MonthYearViewCellCreatedEventArgs e)
        {
            base.OnViewCellCreated(e);
        }

        /// <summary>
        /// Hodnota vybraného data.
        /// </summary>
        public override DateTime? SelectedDate
        {
            get
            {
                return base.SelectedDate;
            }
            set
            {
                // Clamps the value into MinDate..MaxDate before storing it, so a value set in code
                // is never stored outside the picker's range. A null value fails both lifted
                // comparisons and is stored as null. For example, a value one month past MaxDate
                // is stored as MaxDate itself.
                if (value > MaxDate) base.SelectedDate = MaxDate;
                else if (value < MinDate) base.SelectedDate = MinDate;
                else base.SelectedDate = value;
            }
        }
    }

	#endregion

}
