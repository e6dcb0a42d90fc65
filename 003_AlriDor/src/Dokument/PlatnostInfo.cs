/*
 * Holds the signature-validity summary that PdfAnalyzer fills in and writes it to the dok_podpisy
 * table. From the stored fields it derives an overall expiry, a valid-until date and whether the
 * document should receive a new timestamp, recomputing these on every read. AddKSparamety supplies
 * parameters whose names match the placeholders in SqlUpdateSet, and UpdateInfoDB combines the
 * two.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Data;

namespace AlriDor.Dokument
{
#nullable enable
    public class PlatnostInfo
    {
        /// <summary>
        /// Datum a čas nejbližší expirace podpisu
        /// </summary>
        public DateTime? NejblizsiExpirace;
        /// <summary>
        /// - null, pokud dokument nemá žádný DocTimeStamp
        /// - nejpozdější datum a čas expirace podpisu DocTimeStamp
        /// </summary>
        public DateTime? NejpozdejsiDocTimeStamp;
        /// <summary>
        /// Number of individual signers counted across all signature fields, not the number of
        /// fields.
        /// </summary>
        public int PocetPodpisu;
        /// <summary>
        /// Number of document timestamp fields processed, counted even when their certificate is
        /// not found.
        /// </summary>
        public int PocetDocTsa;
        /// <summary>
        /// Both flags start true and are only set false during analysis, so true means that no
        /// processed signature failed the check.
        /// </summary>
        public bool VsechnyPodpisyMajiTSA = true;
        public bool VsechnyPodpisyJsouLTV = true;

        /// <summary>
        /// A document timestamp's expiry takes precedence over the earliest signature expiry
        /// whenever it is present.
        /// </summary>
        public DateTime? Expirace => NejpozdejsiDocTimeStamp ?? NejblizsiExpirace;

        /// <summary>
        /// With both flags set, validity is treated as unlimited and the fixed maximum date is
        /// returned; otherwise the value falls back to Expirace, which may be null.
        /// </summary>
        public DateTime? ValidniDo => VsechnyPodpisyJsouLTV && VsechnyPodpisyMajiTSA ? new DateTime(9999, 12, 31) : Expirace;

        /// <summary>
        /// Compared against today's local date, so a ValidniDo of today still counts as valid.
        /// </summary>
        public bool JeValidni => ValidniDo is not null && ValidniDo >= DateTime.Now.Date;

        /// <summary>
        /// True for a signed, still valid document that is not both LTV and fully timestamped and
        /// expires within 30 days. Example: ValidniDo 20 days ahead gives 20 &lt; 30, so true; 45
        /// days ahead gives false.
        /// </summary>
        public bool Razitkovat
        {
            get
            {
                if (PocetPodpisu == 0) return false;
                if (!JeValidni) return false;
                if (VsechnyPodpisyJsouLTV && VsechnyPodpisyMajiTSA) return false;
                if (ValidniDo is null) return false;

                var validniDo = ValidniDo.Value;
                var limit = TimeSpan.FromDays(30);
                return validniDo - DateTime.UtcNow < limit;
            }
        }
        /// <summary>
        /// Appends the seven summary parameters; a null info adds the same names with null values
        /// so the update statement still binds every placeholder.
        /// </summary>
        public static void AddKSparamety(PlatnostInfo? info, ref ParametryPrikazu pars)
        {
            if (info is not null)
            {
                pars.Add(new AlriDor.Data.VelmeZo("pocet_podepsanych", DbType.Int16, info.PocetPodpisu));
                // Flags are stored as 1 or 0.
                pars.Add(new AlriDor.Data.VelmeZo("vsechny_tsa", DbType.Int16, info.VsechnyPodpisyMajiTSA ? 1 : 0));
                pars.Add(new AlriDor.Data.VelmeZo("vsechny_ltv", DbType.Int16, info.VsechnyPodpisyJsouLTV ? 1 : 0));
                pars.Add(new AlriDor.Data.VelmeZo("pocet_doc_tsa", DbType.Int16, info.PocetDocTsa));
                pars.Add(new AlriDor.Data.VelmeZo("expirace", DbType.Date, info.Expirace));
                pars.Add(new AlriDor.Data.VelmeZo("platnost_do", DbType.Date, info.ValidniDo));
                // Records when the analysis ran, as text produced by ToString19.
                pars.Add(new AlriDor.Data.VelmeZo("analyzovano", DbType.String, DateTime.Now.ToString19()));
            }
            else
            {
                pars.Add(new AlriDor.Data.VelmeZo("pocet_podepsanych", DbType.Int16, null));
                pars.Add(new AlriDor.Data.VelmeZo("vsechny_tsa", DbType.Int16, null));
                pars.Add(new AlriDor.Data.VelmeZo("vsechny_ltv", DbType.Int16, null));
                pars.Add(new AlriDor.Data.VelmeZo("pocet_doc_tsa", DbType.Int16, null));
                pars.Add(new AlriDor.Data.VelmeZo("expirace", DbType.Date, null));
                pars.Add(new AlriDor.Data.VelmeZo("platnost_do", DbType.Date, null));
                pars.Add(new AlriDor.Data.VelmeZo("analyzovano", DbType.String, null));
            }
        }

        /// <summary>
        /// Ends with a space so a WHERE clause can follow it directly.
        /// </summary>
        public static string SqlUpdateSet => @"pocet_podepsanych = @pocet_podepsanych, vsechny_tsa = @vsechny_tsa, vsechny_ltv = @vsechny_ltv, pocet_doc_tsa = @pocet_doc_tsa, expirace = @expirace, platnost_do = @platnost_do, analyzovano = @analyzovano ";

        public void UpdateInfoDB(int id_podpisu)
        {
            var pars = new ParametryPrikazu
            {
                new AlriDor.Data.VelmeZo("id_podpisu", DbType.Int32, id_podpisu),
            };
            PlatnostInfo.AddKSparamety(this, ref pars);

            // Only the analysis columns of the one row matching id_podpisu are updated.
            SqlPrikaz.ExecuteNonQuery($@"UPDATE dok_podpisy SET {PlatnostInfo.SqlUpdateSet}WHERE id_podpisu = @id_podpisu", ref pars, true);
        }
    }
}
