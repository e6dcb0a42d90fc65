/*
 * Lists requests to change a bank account and creates new ones, building on the inherited
 * SeznamPozadavku listing. For reading, PreGetData adds a PozadavkyTypy option of "zmuctu".
 * GetData then takes the inherited table and extends each row with detail fields from
 * Pozadavekzmuctu.Retrieve and with key/value pairs stored in workfl_hodnoty. For writing,
 * ItemCheck validates single values and RowCheck checks the row as a whole, including any pending
 * request and whether the default account may change. InsertData then creates the request through
 * Pozadavekzmuctu.Insert and adds the new IdPoz to the input row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Personal;
using AlriDor.Pozadavky;
using AlriDor.Security;
using OptionItem = AlriDor.PriveNor.Options.OptionItem;

namespace AlriDor.PriveNor.DataGroups
{
    public class PozadavkyZmenaUctu : SeznamPozadavku
    {
        public PozadavkyZmenaUctu(APIType aAPIType) : base(aAPIType)
        {
            // These are the filters accepted when reading. Inserting is allowed but updating is
            // not.
            AllowedOptionsForGetData = new List<string>
                {
                    nameof(IdPozadavku), nameof(OsCisla),
                    nameof(PozadavkyStavy), nameof(PozadavkyZadatel), nameof(PozadavkyRozsah),
                    nameof(DatumOd), nameof(DatumDo), nameof(ObdobiOd),
                    nameof(ObdobiDo), nameof(PozadavkyOsCisloZpr), nameof(PozadavkySysStavy)
                };
            CanBeInsert = true;
            CanBeUpdate = false;
        }
        
        
        /// <summary>
        /// No key, serial, initial-value or no-update columns are declared, so all of these lists
        /// are empty.
        /// </summary>
        public override List<string> KeyColumns => new List<string> {};

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override string ItemGroup => "PozadavkyZmenaUctu";

        public override List<string> NoUpdateColumns => new List<string> { };

        /// <summary>
        /// No initial values are supplied before insert.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        /// <summary>
        /// Validates one incoming item according to its name and throws ItemException on failure.
        /// Items whose names are not listed here pass unchecked.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            var platby = new AlriDor.Personal.Platby();
            switch (aItem.ItemName)
            {
                case "VarSymbol":
                {
                    // Null or empty symbols are accepted. The check receives a copy by ref, so the
                    // error message shows the value as entered, and anything the validator writes
                    // back into vs is not stored in the item.
                    var varSymbol = aItem.DbValue.GetString();
                    var vs = varSymbol;
                    if (!string.IsNullOrEmpty(vs) && !string.IsNullOrEmpty(varSymbol)
                                                  && !platby.ValidateVarSpecSymbol(ref vs))
                    {
                        throw new ItemException(aItem, "Variabilní symbol " + varSymbol + " není validní.");
                    }

                    break;
                }

                case "SpecSymbol":
                {
                    var specSymbol = aItem.DbValue.GetString();
                    var ss = specSymbol;
                    if (!string.IsNullOrEmpty(ss) && !string.IsNullOrEmpty(specSymbol)
                                                  && !platby.ValidateVarSpecSymbol(ref ss))
                    {
                        throw new ItemException(aItem, "Specifický symbol " + specSymbol + " není validní.");
                    }

                    break;
                }

                case "CisloUctu":
                {
                    // Unlike the symbols, an empty account number is still passed to Kont_uctu;
                    // only null skips the check. resultText carries the reason into the message.
                    var resultText = "";
                    var cislouctu = aItem.DbValue.GetString();
                    if (cislouctu != null && !platby.Kont_uctu(cislouctu, ref resultText))
                    {
                        throw new ItemException(aItem, "Číslo účtu " + cislouctu + " není validní: " + resultText + ".");
                    }
                    break;
                }
                    
                case "KodBanky":
                {
                    var banka = aItem.DbValue.GetString();
                    // The bank list is loaded again each time this item is checked. The code must
                    // equal some c_pole1 value exactly, as a case-sensitive string comparison.
                    var dt1 = CisOsoby.Seznam("ba", "c_pole1", "{c_pole1}", "c_pole1 IS NOT NULL");
                    if (banka != null && dt1.AsEnumerable().FirstOrDefault(row => Convert.ToString(row["c_pole1"]) == banka) == null)
                    {
                        throw new ItemException(aItem, "Kód banky " + banka + " není v číselníku bank.");
                    }

                    break;
                }

                case "Iban":
                {
                    var iban = aItem.DbValue.GetString();
                    if (iban != null && !platby.KontrolaIban(iban))
                    {
                        throw new ItemException(aItem, "Iban " + iban + " není validní.");
                    }

                    break;
                }

                case "Swift":
                {
                    var swift = aItem.DbValue.GetString();
                    // This is the same lookup as for KodBanky, but against the c_pole2 values of
                    // the same list.
                    var dt2 = CisOsoby.Seznam("ba", "c_pole2", "{c_pole2}", "c_pole2 IS NOT NULL");
                    if (swift != null && dt2.AsEnumerable().FirstOrDefault(row => Convert.ToString(row["c_pole2"]) == swift) == null)
                    {
                        throw new ItemException(aItem, "Swift " + swift + " není v číselníku bank.");
                    }

                    break;
                }
                    
                case "OsCislo":
                    // Validation of the personal number is left to Pracovnici.CheckValidity.
                    var pracovnici = new Pracovnici();
                    pracovnici.CheckValidity(aItem);
                    break;
            }
        }
        
        /// <summary>
        /// Performs the row-level checks for a new request. Missing items fall back to defaults, so
        /// an absent PlatiOd reaches CanUpdateVychoziUcet as DateTime.MinValue and an absent
        /// OsCislo arrives as 0.
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {
            var osCislo = aRow.GetItemValue<decimal>("OsCislo", 0);
            var platiOd = aRow.GetItemValue<DateTime>("PlatiOd", DateTime.MinValue);
            var cisloUctu = aRow.GetItemValue<string>("CisloUctu", "");
            var kodBanky = aRow.GetItemValue<string>("KodBanky", "");
            var iban = aRow.GetItemValue<string>("Iban", "");
            var swift = aRow.GetItemValue<string>("Swift", "");
            
            // One complete pair of either kind is enough. For example, CisloUctu and KodBanky
            // empty but Iban and Swift filled passes. Iban alone, with no Swift, fails with the
            // error below.
            var hasUcetCZ = cisloUctu != "" && kodBanky != "";
            var hasUcetEU = iban != "" && swift != "";

            if (!hasUcetCZ && !hasUcetEU)
            {
                throw new RowException(aRow.RowNumber, "CisloUctu a KodBanky nebo Iban a Swift jsou povinné údaje.");
            }
            
            var seznam = new PozadavekSeznam();
            // Looks for existing change-of-account requests for the personal number taken from
            // Globals.OsCisloAktUserNeboZastupovany. Any row found rejects the new request.
            var dt = seznam.Retrieve(0, "vse", "zmuctu", "vse", DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue, DateTime.MaxValue, null, "vsebp", "n,r", Globals.OsCisloAktUserNeboZastupovany.ToString());
            if (dt.Rows.Count > 0)
            {
                throw new RowException(aRow.RowNumber, "V systému již existuje nevyřízená žádost o změnu bankovního účtu pro toto osobní číslo.");
            }

            // The explanation returned in msg becomes part of the error text.
            if (!AlriDor.Personal.Platby.CanUpdateVychoziUcet(osCislo, out var msg, out var pocetUctu, platiOd))
            {
                throw new RowException(aRow.RowNumber, "Žádost nelze vytvořit: " + msg + ".");
            }
        }

        /// <summary>
        /// Runs before reading and appends the request type "zmuctu" to the options that the
        /// inherited listing receives.
        /// </summary>
        protected override void PreGetData()
        {
            base.Options.OptionItems.Add(new OptionItem() { Name = "PozadavkyTypy", JsonValue = "zmuctu" });
        }

        /// <summary>
        /// Builds on the inherited list. Optional detail columns are added only when they are
        /// listed in ReadItems, while the account columns and their Predchozi counterparts are
        /// always added.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            var dt = base.GetData();

            if (ReadItems.Exists(x => x.ItemName == "Agenda"))
                dt.Columns.Add("Agenda", typeof(string));
            if (ReadItems.Exists(x => x.ItemName == "Verze"))
                dt.Columns.Add("Verze", typeof(int));
            if (ReadItems.Exists(x => x.ItemName == "Duvod"))
                dt.Columns.Add("Duvod", typeof(string));
            if (ReadItems.Exists(x => x.ItemName == "Datum"))
                dt.Columns.Add("Datum", typeof(DateTime));
            if (ReadItems.Exists(x => x.ItemName == "Faze"))
                dt.Columns.Add("Faze", typeof(int));
            if (ReadItems.Exists(x => x.ItemName == "VyrizUzivatel"))
                dt.Columns.Add("VyrizUzivatel", typeof(string));
            if (ReadItems.Exists(x => x.ItemName == "MinOd"))
                dt.Columns.Add("MinOd", typeof(int));
            if (ReadItems.Exists(x => x.ItemName == "MinDo"))
                dt.Columns.Add("MinDo", typeof(int));

            dt.Columns.Add("CisloUctu", typeof(string));
            dt.Columns.Add("KodBanky", typeof(string));
            dt.Columns.Add("Iban", typeof(string));
            dt.Columns.Add("Swift", typeof(string));
            dt.Columns.Add("VarSymbol", typeof(string));
            dt.Columns.Add("SpecSymbol", typeof(string));
            dt.Columns.Add("PlatiOd", typeof(DateTime));
            // Columns added without a type default to string.
            dt.Columns.Add("PredchoziCisloUctu");
            dt.Columns.Add("PredchoziKodBanky");
            dt.Columns.Add("PredchoziIban");
            dt.Columns.Add("PredchoziSwift");
            dt.Columns.Add("PredchoziVarSymbol");
            dt.Columns.Add("PredchoziSpecSymbol");
            dt.Columns.Add("PredchoziIdPlatby", typeof(int));

            var vsechnaIdPoz = dt.AsEnumerable().Select(row => Convert.ToInt32(row["IdPoz"])).ToList();
            // The stored values for every listed request are fetched in one query. When there are
            // no requests the query is skipped, because an empty IN list is not valid SQL, and an
            // empty DataTable is used instead.
            var ulozeneHodnoty = vsechnaIdPoz.Count > 0
                ? SqlPrikaz.ExecuteCommand($"SELECT id_poz, klic, hodnota FROM workfl_hodnoty WHERE id_poz IN ({string.Join(",", vsechnaIdPoz)})")
                : new DataTable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                var idPoz = Convert.ToInt32(row["IdPoz"]);
                // Detail is still retrieved once per row, and only its first row is used. When it
                // has no rows, neither the detail fields nor the stored account values are filled
                // in, so the row keeps only the inherited values.
                var detail = Pozadavekzmuctu.Retrieve(idPoz);
                // Keys and values are trimmed, and nulls become empty strings. Two stored entries
                // for the same request whose keys match after trimming make ToDictionary throw
                // ArgumentException.
                var dict = ulozeneHodnoty.AsEnumerable()
                    .Where(r => Convert.ToInt32(r["id_poz"]) == idPoz)
                    .ToDictionary(r => r.Field<string>("klic")?.Trim() ?? String.Empty, r => r.Field<string>("hodnota")?.Trim() ?? String.Empty);
                if (detail.Rows.Count > 0)
                {
                    var detailRow = detail.Rows[0];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Agenda") > -1)
                        row["Agenda"] = detailRow["agenda"];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Verze") > -1)
                        row["Verze"] = detailRow["verze"];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Duvod") > -1)
                        row["Duvod"] = detailRow["duvod"];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Datum") > -1)
                        row["Datum"] = detailRow["datum"];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Faze") > -1)
                        row["Faze"] = detailRow["faze"];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "VyrizUzivatel") > -1)
                        row["VyrizUzivatel"] = detailRow["vyriz_uzivatel"];

                    // Keys that were never stored leave their column DBNull.
                    if (dict.TryGetValue("cislo_uctu", out var cislo_uctu))
                        row["CisloUctu"] = cislo_uctu;
                    if (dict.TryGetValue("kod_banky", out var kod_banky))
                        row["KodBanky"] = kod_banky;
                    if (dict.TryGetValue("iban", out var iban))
                        row["Iban"] = iban;
                    if (dict.TryGetValue("swift", out var swift))
                        row["Swift"] = swift;
                    if (dict.TryGetValue("var_symbol", out var var_symbol))
                        row["VarSymbol"] = var_symbol;
                    if (dict.TryGetValue("spec_symbol", out var spec_symbol))
                        row["SpecSymbol"] = spec_symbol;
                    // The DataTable converts the stored text to the column type. Text that cannot
                    // be converted to DateTime here, or to int for PredchoziIdPlatby, throws.
                    if (dict.TryGetValue("plati_od", out var plati_od))
                        row["PlatiOd"] = plati_od;
                    
                    if (dict.TryGetValue("old_cislo_uctu", out var old_cislo_uctu))
                        row["PredchoziCisloUctu"] = old_cislo_uctu;
                    if (dict.TryGetValue("old_kod_banky", out var old_kod_banky))
                        row["PredchoziKodBanky"] = old_kod_banky;
                    if (dict.TryGetValue("old_iban", out var old_iban))
                        row["PredchoziIban"] = old_iban;
                    if (dict.TryGetValue("old_swift", out var old_swift))
                        row["PredchoziSwift"] = old_swift;
                    if (dict.TryGetValue("old_var_symbol", out var old_var_symbol))
                        row["PredchoziVarSymbol"] = old_var_symbol;
                    if (dict.TryGetValue("old_spec_symbol", out var old_spec_symbol))
                        row["PredchoziSpecSymbol"] = old_spec_symbol;
                    if (dict.TryGetValue("old_id_platby", out var old_id_platby))
                        row["PredchoziIdPlatby"] = old_id_platby;
                }
            }

            return dt;
        }
        
        /// <summary>
        /// Creates one request from the row and returns 1 on success, 0 otherwise.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int result = 0;
            var id_poz = -1;
            
            var cisloUctu = aRow.GetItemValue<string>("CisloUctu", "");
            var kodBanky = aRow.GetItemValue<string>("KodBanky", "");
            var iban = aRow.GetItemValue<string>("Iban", "");
            var swift = aRow.GetItemValue<string>("Swift", "");
            var varSymbol = aRow.GetItemValue<string>("VarSymbol", "");
            var specSymbol = aRow.GetItemValue<string>("SpecSymbol", "");
            var platiOd = aRow.GetItemValue<DateTime>("PlatiOd", DateTime.MinValue);
            
            // VyriditDo has no usable default: if it is missing, henvylust.Value below throws
            // InvalidOperationException.
            var henvylust = aRow.GetItemValue<DateTime?>("VyriditDo", null);
            var osCislo = aRow.GetItemValue<decimal>("OsCislo", 0);

            // id_poz starts at -1 and is set by Insert. Only a positive value counts as created.
            Pozadavekzmuctu.Insert(ref id_poz, henvylust.Value, cisloUctu, kodBanky, iban, swift, varSymbol, specSymbol, platiOd);
            if (id_poz > 0)
            {
                result = 1;
                
                // The new id is appended to the input row as an IdPoz item built by DataParser.
                var dp = new DataParser(APIType.CyviLor, this.AreNotPseudoItems);
                var insertedPicklist = dp.GetItemByItemName(this.ItemGroup, "IdPoz", id_poz, aRow.RowNumber);
                aRow.Items.Add(insertedPicklist);
            }

            return result;
        }
    }
}
