/*
 * Applies one register event, an action record with its event detail, to an insr_osoba table held
 * in memory. ProcessAkce first drops events that fail the checks. It then updates the last-event
 * data for the file through InsrDataTable, and for debtor persons it inserts or updates the row
 * keyed by file mark and person id. The table passed to the constructor is shared state that these
 * calls change.
 */
using ServiceUtils.wsr_Isir;
using System;
using System.Data;

namespace ServiceUtils.ServiceSource.Insolvence
{
    public class InsrAkce
    {
        private DataTable _dataInsrOsoba;

        public IsirPub001Data akce { get; set; }

        public UdalostComplexType udalost { get; set; }

        public InsrAkce(IsirPub001Data aAkce, UdalostComplexType aUdalost, DataTable aDataInsrOsoba)
        {
            akce = aAkce;
            udalost = aUdalost;
            _dataInsrOsoba = aDataInsrOsoba;
        }

        /// <summary>
        /// Rejects the file mark "INS -1/-1", and any event whose cis_udalost is set. Only events
        /// with a null cis_udalost go on.
        /// </summary>
        private bool IsRequiredData()
        {
            bool result = true;
            if (akce.spisZnacka == "INS -1/-1")
            {
                return false;
            }
            if (udalost.cis_udalost != null)
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// A poradiVOddilu of -1 skips the last-event update.
        /// </summary>
        private bool IsRequiredUdalostAkce()
        {
            bool result = true;
            if (akce.poradiVOddilu == -1)
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Passes when there is no person. When there is one, it must be a debtor ("DLUŽNÍK"), and
        /// a poradiVOddilu of -1 is accepted only for typ "1".
        /// </summary>
        private bool IsRequiredOsoba()
        {
            bool result = true;
            if (udalost.osoba != null)
            {
                if (udalost.osoba.druhRoleVRizeni != "DLUŽNÍK")
                {
                    return false;
                }
                if (akce.poradiVOddilu == -1 && akce.typ != "1")
                {
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Decides only for proceedings in state ODSKRTNUTA. It returns true when no stored row has
        /// this file mark, or when any stored row for it has an empty rc and druh_osoby "P".
        /// </summary>
        private bool IsToDelete(DataTable aInsrOsoba)
        {
            bool result = false;
            bool founded = false;
            if (udalost.vec == null)
            {
                return result;
            }
            if (udalost.vec.druhStavRizeni == "ODSKRTNUTA")
            {
                InsrDataTable dt = new InsrDataTable();
                DataRow[] foundRows = dt.SelectRowsBySpisZnacka(aInsrOsoba, akce.spisZnacka);
                if (foundRows.Length > 0)
                {
                    DataRow[] array = foundRows;
                    foreach (DataRow foundRow in array)
                    {
                        founded = true;
                        string rcOld = foundRow["rc"].ToString().Trim();
                        string typOsobyOld = foundRow["druh_osoby"].ToString().Trim();
                        typOsobyOld = typOsobyOld.Trim();
                        if (string.IsNullOrEmpty(rcOld) && typOsobyOld == "P")
                        {
                            result = true;
                        }
                    }
                }
                if (!founded)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The order matters: the last-event update runs before the person insert, and both work on
        /// the same table.
        /// </summary>
        public void ProcessAkce()
        {
            InsrDataTable dt = new InsrDataTable();
            if (!IsRequiredData())
            {
                return;
            }
            // For this one file mark only, the whole action is written to the audit as XML.
            if (akce.spisZnacka == "INS 1086/2008")
            {
                InsrAudit auditFile = new InsrAudit(akce.id);
                auditFile.WriteAuditMessage(MiroRix.ObjectToXML(akce, true));
            }
            if (IsRequiredUdalostAkce())
            {
                dt.Update_LastUdalost(ref _dataInsrOsoba, this);
            }
            if (IsRequiredOsoba())
            {
                InsertOsoba(this);
            }
        }

        /// <summary>
        /// Ignores persons who are not debtors or have no birth number. The birth number is cleaned
        /// and must then parse as a long, or an exception is thrown.
        /// </summary>
        private void InsertOsoba(InsrAkce aData)
        {
            decimal id = aData.akce.id;
            string spisZnacka = aData.akce.spisZnacka.Trim();
            string typAkce = aData.akce.typ.Trim();
            string typTextAkce = aData.akce.typText.Trim();
            DateTime? datumZmeny = aData.akce.cas;
            InsrDataTable dt = new InsrDataTable();
            if (aData.udalost.osoba == null || aData.udalost.osoba.druhRoleVRizeni != "DLUŽNÍK")
            {
                return;
            }
            string rc = aData.udalost.osoba.rc;
            if (string.IsNullOrEmpty(rc))
            {
                return;
            }
            // Removes separators. For example, "123456/7890" becomes "1234567890".
            rc = rc?.Replace("/", "");
            rc = rc?.Replace("-", "");
            rc = rc?.Replace("ú", "");
            string druhOsoby = aData.udalost.osoba.druhOsoby.Trim();
            string idOsoby = aData.udalost.osoba.idOsoby.Trim();
            if (!string.IsNullOrEmpty(rc) && !long.TryParse(rc, out long result))
            {
                throw new Exception("V rodném čísle je nepovolený znak: " + rc + ".");
            }
            // One row per file mark and person id is expected. More than one throws.
            string strFind = "spis_znacka = '" + spisZnacka + "' AND id_osoby = '" + idOsoby + "'";
            DataRow[] foundRows = dt.SelectRows(_dataInsrOsoba, strFind);
            if (foundRows.Length > 0)
            {
                if (foundRows.Length > 1)
                {
                    throw new Exception("Existuje více záznamů pro podmínku: " + strFind);
                }
                DataRow foundRow = foundRows[0];
                bool isUpdated = false;
                string rcOld = foundRow["rc"].ToString().Trim();
                string druhOsobyOld = foundRow["druh_osoby"].ToString().Trim();
                // Only changed fields are written. druh_osoby is replaced only by a non-empty
                // value, and datum_zmeny is kept on update.
                if (rc != rcOld)
                {
                    foundRow["rc"] = rc;
                    isUpdated = true;
                }
                if (!string.IsNullOrEmpty(druhOsoby) && druhOsoby != druhOsobyOld)
                {
                    foundRow["druh_osoby"] = druhOsoby;
                    isUpdated = true;
                }
                if (isUpdated)
                {
                    dt.Update(ref foundRow);
                }
            }
            else
            {
                // New rows take datum_zmeny from the action's time, which may be null.
                DataRow newRow = _dataInsrOsoba.NewRow();
                newRow["rc"] = rc;
                newRow["spis_znacka"] = spisZnacka;
                newRow["druh_osoby"] = druhOsoby;
                newRow["datum_zmeny"] = datumZmeny;
                newRow["id_osoby"] = idOsoby;
                dt.Insert(ref _dataInsrOsoba, newRow);
            }
        }
    }
}
