using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.Banky
{
    /// <summary>
    /// One formatting row of a bank format (table bank_sabl_detail): the placeholder {{ZastupnyRetezec}}
    /// names a property of the transaction or header, and Format says how its value is written.
    /// </summary>
    public class BankaSablDetail
    {
        public int IdHlavicka { get; set; }
        public string ZastupnyRetezec { get; set; } = string.Empty;
        public string Format { get; set; } = string.Empty;

        /// <summary>
        /// The value of the named property written with Format: dates as a date pattern, numbers as a
        /// number pattern (invariant culture), anything else through string.Format. An empty Format
        /// writes dates as yyyy-MM-dd, amounts as CastkaUpr does and the rest as plain text.
        /// </summary>
        public string CalculateValue(BankaSablDetail item, BankaDataBase transakce)
        {
            object hodnota = transakce.GetType().GetProperty(item.ZastupnyRetezec)?.GetValue(transakce);
            if (hodnota == null)
            {
                return string.Empty;
            }
            if (hodnota is DateTime datum)
            {
                return BankaGenFile.DatumUpr(datum, item.Format);
            }
            if (string.IsNullOrEmpty(item.Format))
            {
                return hodnota is decimal castka ? BankaGenFile.CastkaUpr(castka) : hodnota.ToString();
            }
            if (hodnota is IFormattable cislo && !(hodnota is string))
            {
                return cislo.ToString(item.Format, System.Globalization.CultureInfo.InvariantCulture);
            }
            return string.Format(item.Format, hodnota);
        }

        public static List<BankaSablDetail> LoadFromDb(int idHlavicka)
        {
            List<BankaSablDetail> list = new List<BankaSablDetail>();
            Data.ParametryPrikazu prm = new()
            {
                new Data.VelmeZoInt32("id_hlavicka", idHlavicka)
            };

            using (var rdr = Data.SqlPrikaz.ExecuteReader("select zastupny_retezec, format from bank_sabl_detail where id_hlavicka=@id_hlavicka", prm))
            {
                while (rdr.Read())
                {
                    list.Add(new BankaSablDetail
                    {
                        IdHlavicka = idHlavicka,
                        ZastupnyRetezec = Data.GetNullOrData.GetString(rdr, 0, "").Trim(),
                        Format = Data.GetNullOrData.GetString(rdr, 1, "")
                    });
                }
            }
            return list;
        }
    }
}
