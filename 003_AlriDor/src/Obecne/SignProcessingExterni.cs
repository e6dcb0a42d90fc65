using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Extensions;
using AlriDor.Pozadavky;

namespace AlriDor.Obecne
{
    public partial class SignProcessing
    {
        /// <summary>One document handed to the external signing service (Signi) and what came of it.</summary>
        public class ExternalSignCheckResult
        {
            public int IdPoz { get; set; }
            public string SignMark { get; set; }
            public int ContractId { get; set; }
            /// <summary>The service's state of the contract: pending, completed, rejected, expired.</summary>
            public string State { get; set; }
            public bool IsSigned { get; set; }
            /// <summary>Signed, but the request has no next step to move to.</summary>
            public bool NotFindedNextStep { get; set; }
            public string Error { get; set; }
        }

        private const string KlicExterni = "id_externi_";

        /// <summary>
        /// Checks every document that a signing request handed to Signi (the request value
        /// id_externi_{mark}, or only those of one request). A signed document is attached to its
        /// request and the request moves to its next step; a signed, rejected or expired contract is
        /// then no longer checked. Each failure is reported to the task and kept in the result.
        /// </summary>
        public static List<ExternalSignCheckResult> ZkontrolujVysledekExternihoPodpisu(int? id_poz, ASUlohaAbstract uloha)
        {
            List<ExternalSignCheckResult> vysledky = new List<ExternalSignCheckResult>();
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("klic", DbType.String, KlicExterni + "%") };
            string sql = "SELECT id_poz, klic, hodnota FROM workfl_hodnoty WHERE klic LIKE @klic";
            if (id_poz.HasValue)
            {
                sql += " AND id_poz = @id_poz";
                pars.Add(new VelmeZo("id_poz", DbType.Int32, id_poz.Value));
            }
            var cekajici = SqlPrikaz.ExecuteCommand(sql, ref pars).ToList(new { id_poz = 0, klic = "", hodnota = "" });

            foreach (var radek in cekajici)
            {
                ExternalSignCheckResult vysledek = new ExternalSignCheckResult { IdPoz = radek.id_poz, SignMark = radek.klic.Trim().Substring(KlicExterni.Length) };
                vysledky.Add(vysledek);
                try
                {
                    if (!int.TryParse(radek.hodnota?.Trim(), out int contractId))
                        throw new Exception("Neplatné číslo smlouvy Signi: " + radek.hodnota);
                    vysledek.ContractId = contractId;
                    var kontrola = Signi.Signi.CheckAndGetSignedFile(contractId, out byte[] podepsany);
                    vysledek.State = kontrola.State;
                    vysledek.Error = kontrola.Error;
                    vysledek.IsSigned = kontrola.IsSigned;

                    if (vysledek.IsSigned)
                    {
                        Prilohy.Insert("workfl_hl", radek.id_poz, "Podepsaný dokument", "podepsany_" + contractId + ".pdf", ref podepsany, out _);
                        var dalsi = DokumentyVystavene.GetNasledneStavyPozadavku(radek.id_poz, false);
                        if (dalsi == null || dalsi.Count == 0)
                            vysledek.NotFindedNextStep = true;
                        else
                            DokumentyVystavene.PosunPozadavekDoDalsihoKroku(radek.id_poz, dalsi.First().Key);
                    }
                    if (vysledek.IsSigned || vysledek.State == "rejected" || vysledek.State == "expired")
                        workfl_hodnoty.Delete(radek.id_poz, radek.klic.Trim());
                }
                catch (Exception ex)
                {
                    vysledek.Error = ex.Message;
                    uloha?.OnUlohaException(new ASUlohaExceptionArgs { EventName = "Chyba", Message = $"Požadavek {radek.id_poz}: {ex.Message}", Time = DateTime.Now, Exception = ex });
                }
            }
            return vysledky;
        }
    }
}
