/*
 * Holds one payment row of a bank payment file, as deserialized from the "data" array of the JSON
 * given to BankaGenFile. Its public properties are rendered by name into the transaction template,
 * or into the collective-transfer template when hromad is 1. Each row repeats the company fields,
 * and BankaGenFile copies the first non-empty value of each into the header object. SeznamPolozek
 * lists the placeholder names and descriptions of this class and BankaDataFirma as a serialized
 * table.
 */
using AlriDor.Funkce;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;


namespace AlriDor.Prenosy.Banky
{
    public class BankaDataTransakce : BankaDataBase
    {

        /// <summary>
        /// Computed on each read from the local clock, date only; the numbered copies expose the
        /// same value under separate placeholder names.
        /// </summary>
        [Description("dnešní datum")]
        public DateTime dnesni_datum { get { return DateTime.Now.Date; } }
        [Description("dnešní datum")]
        public DateTime dnesni_datum1 => dnesni_datum;
        [Description("dnešní datum")]
        public DateTime dnesni_datum2 => dnesni_datum;
        [Description("dnešní datum")]
        public DateTime dnesni_datum3 => dnesni_datum;

        /// <summary>
        /// Overwritten by the BankaGenFile constructor with the 1-based position in the JSON list,
        /// so any value in the JSON is discarded.
        /// </summary>
        [Description("pořadové číslo transakce v rámci přenosu")]
        public int poradi { get; set; }

        [Description("id bankovního účtu, ze kterého je platba prováděna")]
        public long odkud { get; set; }

        [Description("kód statu")]
        public string? stat
        { get; set; }
        [Description("bankovní účet, na který je platba prováděna")]
        public string? cislo_platby { get; set; }
        [Description("banka, na kterou je platba prováděna")]
        public string? cislo_banky { get; set; }
        /// <summary>
        /// Marked with Castka, so the template gets whole units from CastkaUpr, or the full value
        /// with a dot separator for EUR.
        /// </summary>
        [Description("částka, která je převáděna na cílový účet")]

        [Castka]
        public decimal castka { get; set; }

        [Description("variabilní symbol")]
        public string? var_symb { get; set; }
        [Description("konstantní symbol")]
        public string? spec_symb { get; set; }
        [Description("specifický symbol")]
        public string? konst_symb { get; set; }

        [Description("popis platby")]
        public string? popis { get; set; }

        /// <summary>
        /// The header's splatnost is the minimum of this value over all transactions.
        /// </summary>
        [Description("datum splatnosti platby")]
        public DateTime splatnost { get; set; }
        [Description("datum splatnosti platby")]
        public DateTime splatnost1 => splatnost;
        [Description("datum splatnosti platby")]
        public DateTime splatnost2 => splatnost;
        [Description("datum splatnosti platby")]
        public DateTime splatnost3 => splatnost;
        /// <summary>
        /// Has no Description, so SeznamPolozek leaves it out, although _nahrady still replaces
        /// {{druh}}.
        /// </summary>
        public short? druh { get; set; }
        [Description("os. číslo zaměstnance, na který je platba prováděna")]
        public decimal? os_cislo { get; set; }

        [Description("číslo poměru")]
        public short? cislo_pom { get; set; }
        [Description("kód srážky")]
        public int? kod { get; set; }

        [Description("jméno příjmení zaměstnance, na jehož účet je platba prováděna")]
        public string? jmeno { get; set; }
        /// <summary>
        /// A value of exactly 1 selects the collective-transfer template when that template is
        /// non-empty; any other value uses the ordinary transaction template.
        /// </summary>
        [Description("0-jednotlivá platba, 1-hromadná platba")]
        public long hromad { get; set; }

        [Description("platby.c_dokladu v případě jednotlivé platby. U hromadné spol_prevody.c_dokladu")]
        public int? c_radku { get; set; }
        [Description("SWIFT kód cílové banky")]
        public string? swift { get; set; }
        [Description("iban cílového účtu, na který je platba prováděna")]
        public string? iban { get; set; }
        /// <summary>
        /// The header takes this from the first transaction with a value above zero.
        /// </summary>
        [Description("id podniku, který je nastaven pro zpracování hrom. příkazu")]
        public int id_podniku { get; set; }

        [Description("adresa-ulice držitele cílového účtu")]
        public string? adresa_ulice { get; set; }
        [Description("adresa-místo držitele cílového účtu")]
        public string? adresa_misto { get; set; }
        [Description("adresa-číslo držitele cílového účtu")]
        public string? adresa_cislo { get; set; }
        [Description("adresa-psč držitele cílového účtu")]
        public string? adresa_psc { get; set; }
        [Description("adresa-stát držitele cílového účtu")]
        public string? adresa_stat { get; set; }
        /// <summary>
        /// These company fields feed the header: each header field comes from the first transaction
        /// where it is non-empty, so one header can combine values from different rows.
        /// </summary>
        [Description("bankovní účet firmy, ze kterého je platba prováděna")]
        public string? firma_ucet { get; set; }
        [Description("banka firmy, ze které je platba prováděna")]
        public string? firma_banka { get; set; }
        [Description("swift firmy, ze které je platba prováděna")]
        public string? firma_swift { get; set; }
        [Description("iban firmy, ze které je platba prováděna")]
        public string? firma_iban { get; set; }
        [Description("adresa firma-ulice držitele cílového účtu")]
        public string? firma_adresa_ulice { get; set; }
        [Description("adresa firma-místo držitele cílového účtu")]
        public string? firma_adresa_misto { get; set; }
        [Description("adresa firma-číslo držitele cílového účtu")]
        public string? firma_adresa_cislo { get; set; }
        [Description("adresa firma -psč držitele cílového účtu")]
        public string? firma_adresa_psc { get; set; }
        [Description("adresa firma-stát držitele cílového účtu")]
        public string? firma_adresa_stat { get; set; }
        [Description("adresa firemní banky-ulice držitele cílového účtu")]
        public string? firma_banka_adresa_ulice { get; set; }
        [Description("adresa firemní banky-místo držitele cílového účtu")]
        public string? firma_banka_adresa_misto { get; set; }
        [Description("adresa firemní banky-číslo držitele cílového účtu")]
        public string? firma_banka_adresa_cislo { get; set; }
        [Description("adresa firemní banky-psč držitele cílového účtu")]
        public string? firma_banka_adresa_psc { get; set; }
        [Description("adresa firemní banky-stát držitele cílového účtu")]
        public string? firma_banka_adresa_stat { get; set; }

        /// <summary>
        /// vrací seznam položek pro parametrizaci výstupu pro transakce i hlavičku souboru
        /// </summary>
        /// <param name="anv_data"></param>
        /// <returns></returns>
        public int SeznamPolozek([Obecne.PBProxyType(typeof(System.Data.DataTable))] ref string anv_data)
        {

            // polozka holds the property name, which is the placeholder name in templates, and
            // popisek holds its Description text.
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("polozka", typeof(string));
            dt.Columns.Add("popisek", typeof(string));

            // Only properties carrying a Description are listed; properties without one, such as
            // druh, are omitted.
            var properties = typeof(BankaDataTransakce).GetProperties()
                .Where(p => p.GetCustomAttributes(typeof(DescriptionAttribute), false).Any());


            properties.ToList().ForEach(p =>
            {
                // If the attribute somehow lacks a description, an empty string is stored rather
                // than null.
                var desc = p.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
                dt.Rows.Add(p.Name, desc?.Description ?? string.Empty);
            });

            // BankaDataFirma properties are added only when no row has that name yet, so shared
            // names keep the transaction's description; of the header's properties only suma and
            // pocet_polozek are new.
            properties = typeof(BankaDataFirma).GetProperties()
               .Where(p => p.GetCustomAttributes(typeof(DescriptionAttribute), false).Any());

            properties.ToList().ForEach(p =>
               {
                   // Linear scan of the rows already added, checking names by exact,
                   // case-sensitive comparison.
                   if (!dt.AsEnumerable().Any(r => r.Field<string>("polozka") == p.Name))
                   {

                       var desc = p.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
                       dt.Rows.Add(p.Name, desc?.Description ?? string.Empty);
                   }
               });


            // Sorting by name happens in the view; ToTable makes the sorted copy that is
            // serialized, while dt itself stays in insertion order.
            dt.DefaultView.Sort = "polozka asc";
            // The caller receives the serialized table through the ref parameter.
            anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(dt.DefaultView.ToTable());

            // The count is the number of distinct described names from both classes, with no
            // duplicates.
            return dt.Rows.Count;
        }

    }
}
