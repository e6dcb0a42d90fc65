using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Diagnostics;

namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Přenos hodnocení do mezd: buffery hlaviček hodnocení a cílů akce. Výpočet odměn (vzorce zákazníků) v repozitáři
    /// není: cíle zůstávají bez částek, nic se nepřevádí a koeficient i příplatky jsou nulové (README, Known limits).
    /// </summary>
    public partial class PrenosMzdy
    {
        /// <summary>Hlavičky hodnocení (hz_hod_hla) akce nebo jednoho hodnocení.</summary>
        public DataTable TabulkaHlavicekHodnoceni { get; private set; } = new DataTable("hz_hod_hla");

        /// <summary>Cíle hodnocení (hz_hod_cil) s částkami odměn max_premie_kc a vysl_premie_kc.</summary>
        public DataTable TabulkaCilu { get; private set; } = NovaTabulkaCilu();

        private static DataTable NovaTabulkaCilu()
        {
            DataTable dt = new DataTable("cile");
            dt.Columns.Add("id_hla", typeof(int));
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("max_premie_kc", typeof(decimal));
            dt.Columns.Add("vysl_premie_kc", typeof(decimal));
            return dt;
        }

        /// <summary>Načte hlavičky hodnocení akce id_akce (nebo hodnocení id_hla, je-li akce 0) a jejich cíle.</summary>
        public void InitBuffers(int id_akce, int id_hla, DateTime obdobi)
        {
            ParametryPrikazu par = new ParametryPrikazu() { { "id", id_akce != 0 ? id_akce : id_hla } };
            TabulkaHlavicekHodnoceni = SqlPrikaz.ExecuteCommand("SELECT * FROM hz_hod_hla WHERE " + (id_akce != 0 ? "id_ha" : "id") + " = @id", ref par);
            TabulkaCilu = NovaTabulkaCilu();
            foreach (DataRow h in TabulkaHlavicekHodnoceni.Rows)
            {
                ParametryPrikazu parC = new ParametryPrikazu() { { "id_hla", GetNullOrData.GetInt32(h["id"]) } };
                foreach (DataRow c in SqlPrikaz.ExecuteCommand("SELECT id FROM hz_hod_cil WHERE id_hla = @id_hla", ref parC).Rows)
                    TabulkaCilu.Rows.Add(h["id"], c["id"], DBNull.Value, DBNull.Value);
            }
        }

        /// <summary>Výpočet odměn cílů podle vzorce zákazníka; vzorce v repozitáři nejsou, částky zůstávají prázdné.</summary>
        public void VypocetAll(string typ, string zakaznik, KSLogPro.SeznamLogProcesu log)
        {
        }

        /// <summary>Výpočet koeficientu a příplatků hodnocení id podle vzorce zákazníka; bez vzorce nuly.</summary>
        public void Vypocet(int id, string typ, string zakaznik, out decimal koeficient, out decimal bonusA, out decimal bonusB)
        {
            koeficient = 0;
            bonusA = 0;
            bonusB = 0;
        }

        /// <summary>Součet výsledných odměn vybraných cílů hodnocení.</summary>
        public decimal? SoucetOdmenQuaveza(int id_hla, List<DataRow> odmeny)
        {
            return odmeny.Sum(r => GetNullOrData.GetDecimal(r["vysl_premie_kc"]) ?? 0);
        }

        /// <summary>Převede vypočtené odměny hodnocení do mezd; vrací počet převedených záznamů (bez vzorce žádný).</summary>
        public int PrenosAll(int id_akce, int id_hla, string zdroj, string zakaznik, DateTime obdobi)
        {
            return 0;
        }

        /// <summary>Uloží vypočtený a navržený koeficient a příplatek hodnocení do hz_h2m; bez vzorce se neukládá nic.</summary>
        public static void SaveToH2M(int idp, decimal koeficient, decimal koeficientNavrh, decimal priplatek, decimal? priplatekNavrh)
        {
        }
    }
}
