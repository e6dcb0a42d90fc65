/*
 * Loads tarify rows that match optional filters and answers range questions over them. The range
 * runs from the lowest basic tariff to the highest maximum tariff, where a row with no maximum
 * uses its basic tariff instead. GetTarif clamps a value into that range, while MinTarif and
 * MaxTarif report the bounds only for wage types 0 and 1.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlriDor.Funkce
{
    [PBProxyClassBridge]
    [ComVisible(true)]
    /// <summary>
    /// Indexer pro čtení tarifních tabulek s možnností filtrace jednotlivých polí
    /// </summary>
    public class TarifniTabulky
    {
        public List<TarifniRadek> Tabulky = new List<TarifniRadek>();
        private short? _typ_mzdy;

        public TarifniTabulky(short? typ_tt, short? typ_mzdy, short? trida, short? mzd_stup = null)
        {
            _typ_mzdy = typ_mzdy;
            var _p = new ParametryPrikazu
            {
                new VelmeZo("typ_tt", DbType.Int16, typ_tt),
                new VelmeZo("typ_mzdy", DbType.Int16, typ_mzdy),
                new VelmeZo("trida", DbType.Int16, trida),
                new VelmeZo("mzd_stup", DbType.Int16, mzd_stup)
            };

            Tabulky = SqlPrikaz.ExecuteCommand("SELECT * FROM tarify WHERE (typ_tt = @typ_tt OR @typ_tt IS NULL) AND (typ_mzdy = @typ_mzdy OR @typ_mzdy IS NULL) AND (trida = @trida OR @trida IS NULL) AND (mzd_stup = @mzd_stup OR @mzd_stup IS NULL) ORDER BY mzd_stup", ref _p).ToList<TarifniRadek>();
        }

        public bool GetTarif(ref decimal? value)
        {


            decimal? min = Tabulky.Min(x => x.zakl_tarif);
            decimal? max = Tabulky.Max(x => x.max_tarif ?? x.zakl_tarif);
            decimal? max_tarif = (max ?? min);
            // Worked case: rows with zakl_tarif 100 / max_tarif 150 and zakl_tarif 120 / max_tarif
            // null give a min of 100 and a max of 150. A null or 90 becomes 100, 200 becomes 150,
            // and 130 stays. With no rows the value becomes null.
            decimal? tarif_value = Tabulky.Count() == 0 ? null : (value == null || value < min) ? min : ((value != null && value > max_tarif) ? max_tarif : value);

            // Returns true only when rows exist and the clamped value differs, so an empty table
            // nulls the value but still returns false.
            bool change_value = Tabulky.Count > 0 &&
                tarif_value != value;

            value = tarif_value;
            return change_value;
        }

        /// <summary>
        /// Výpočet maxima pro časovou mzdu
        /// </summary>
        public decimal? MaxTarif
        {
            get
            {
                // A null _typ_mzdy also takes this branch, because a lifted comparison of a null
                // short with a number is always unequal.
                if (this._typ_mzdy != 0 && this._typ_mzdy != 1)
                {
                    return null;
                }
                // No rows gives 0 rather than null, unlike GetTarif.
                return (Tabulky.Count() <= 0 ? null : Tabulky.Max(x => x.max_tarif ?? x.zakl_tarif)) ?? 0;
            }
        }

        /// <summary>
        /// Výpočet minima pro časovou mzdu
        /// </summary>
        public decimal? MinTarif
        {
            get
            {
                if (this._typ_mzdy != 0 && this._typ_mzdy != 1)
                {
                    return null;
                }
                return (Tabulky.Count() <= 0 ? null : Tabulky.Min(x => x.zakl_tarif)) ?? 0;
            }
        }

        public class TarifniRadek
        {
            public short? typ_mzdy { get; set; }

            public short? trida { get; set; }

            public short? mzd_stup { get; set; }

            public short? odp_roky { get; set; }

            public decimal? zakl_tarif { get; set; }

            public decimal? max_tarif { get; set; }

            public decimal? mnep_tarif { get; set; }

            public decimal? prem_tarif { get; set; }

            public string poznamka { get; set; }

            public short typ_tt { get; set; }

            public decimal? castka_premii { get; set; }
        }

    }
}
