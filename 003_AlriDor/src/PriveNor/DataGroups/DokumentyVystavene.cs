/*
 * Reads document records limited to PDF files by fixed id_dokumenty and id_agenda conditions, with
 * optional filters on when records were inserted, changed or deleted. PreGetData adds the fixed
 * and date-range conditions and, when Dokument is requested, an extra IdBlobDok read item. The
 * base read then fetches the rows, and PostGetData fills each Dokument cell with the Base64 text
 * of the blob that IdBlobDok points to. When SmazanoOd or SmazanoDo is given, GetData takes a
 * separate path and returns rows found through the deletion condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    class DokumentyVystavene : DataRead
    {
        private readonly APIType _APIType;

        public DokumentyVystavene(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            AllowedOptionsForGetData = new List<string>
            {
                "VlozenoOd",
                "VlozenoDo",
                "ZmenenoOd",
                "ZmenenoDo",
                "SmazanoOd",
                "SmazanoDo"
            };
        }

        public override string ItemGroup => "DokumentyVystavene";

        protected override void PostGetData(ref DataTable aData)
        {
            // This is the same test PreGetData uses to add IdBlobDok, so the id column is present
            // whenever this loop runs.
            if (ReadItems.Exists(x => x.ItemName == "Dokument") || SearchCondition.ItemList.Exists(x => x.ItemName == "Dokument"))
            {
                foreach (DataRow dr in aData.Rows)
                {
                    int lId = (int)GetNullOrData.GetInt32(dr["IdBlobDok"]);
                    // Rows with an id of 0 or less keep whatever Dokument value the read returned.
                    if (lId > 0)
                    {
                        ParametryPrikazu lPars = new ParametryPrikazu()
                        {
                            new VelmeZo("id", DbType.Int32, lId)
                        };
                        byte[] lFile = SqlPrikaz.ExecuteScalarBlob("SELECT informace FROM info_blob WHERE id = @id AND pouziti = 23", ref lPars);
                        // A null blob leaves the cell null; otherwise the bytes become Base64
                        // text, e.g. bytes 0x01 0x02 become "AQI=".
                        string lFileAsString = lFile == null
                          ? null
                          : Convert.ToBase64String(lFile);
                        dr["Dokument"] = lFileAsString;
                    }
                }
            }
        }

        protected override void PreGetData()
        {
            // These three conditions are added on every read, before any condition built from the
            // options.
            Options.AddSQLCondition("typ_souboru = 'PDF'");
            Options.AddSQLCondition("id_dokumenty = -3");
            Options.AddSQLCondition("id_agenda <> -1");

            if (ReadItems.Exists(x => x.ItemName == "Dokument") || SearchCondition.ItemList.Exists(x => x.ItemName == "Dokument"))
            {
                // IdBlobDok is mapped to dok_agenda.vazba_blob so that PostGetData can find the
                // blob id for each row.
                DataParser lDataParser = new DataParser(_APIType, AreNotPseudoItems);
                Item lItem = lDataParser.GetItemExtra(ItemGroup, "IdBlobDok", "dok_agenda", "vazba_blob", DbType.Int32, null, 0);
                AddReadItems(lItem);
            }

            VlozenoOd lOptionVlozenoOd = (VlozenoOd)Options.GetOption("VlozenoOd");
            VlozenoDo lOptionVlozenoDo = (VlozenoDo)Options.GetOption("VlozenoDo");
            // Either bound alone is enough; a missing bound is passed as null.
            if (lOptionVlozenoOd != null || lOptionVlozenoDo != null)
            {
                // nastavení výběru záznamů, které byly vloženy do databáze v daném období
                string lPodminka = Options.GetDbarchPodminkaDleDBZmeny(OperationType.Insert, Table, lOptionVlozenoOd?.GetValue<DateTime?>(), lOptionVlozenoDo?.GetValue<DateTime?>());
                Options.AddSQLCondition(lPodminka);
            }

            ZmenenoOd lOptionZmenenoOd = (ZmenenoOd)Options.GetOption("ZmenenoOd");
            ZmenenoDo lOptionZmenenoDo = (ZmenenoDo)Options.GetOption("ZmenenoDo");
            if (lOptionZmenenoOd != null || lOptionZmenenoDo != null)
            {
                // nastavení výběru záznamů, které byly změneny v databáze v daném období
                List<object> lKodyPoli = ReadItems.Select(x => x.DbColumn).ToList().ConvertAll(x => (object)x);
                string lPodminka = Options.GetDbarchPodminkaDleDBZmeny(OperationType.Update, Table, lOptionZmenenoOd?.GetValue<DateTime?>(), lOptionZmenenoDo?.GetValue<DateTime?>(), null, lKodyPoli);
                Options.AddSQLCondition(lPodminka);
            }
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            SmazanoOd lOptionSmazanoOd = (SmazanoOd)Options.GetOption("SmazanoOd");
            SmazanoDo lOptionSmazanoDo = (SmazanoDo)Options.GetOption("SmazanoDo");
            if (lOptionSmazanoOd != null || lOptionSmazanoDo != null)
            {
                // nastavení výběru záznamů, které byly smazány z databáze v daném období
                if (Options.OptionItems.Exists(x => x.Name != "SmazanoOd" && x.Name != "SmazanoDo"))
                {
                    throw new DataException(ItemGroup, "Pokud je zadáno JsonOptions 'SmazanoOd' nebo 'SmazanoDo', nemohou být již použita jiná JsonOptions.", ErrCode.DataException);
                }

                // Only "id" is passed as the column list for the deletion condition.
                string lPodminka = Options.GetDbarchPodminkaDleDBZmeny(OperationType.Delete, Table, lOptionSmazanoOd?.GetValue<DateTime?>(), lOptionSmazanoDo?.GetValue<DateTime?>(), new List<string> { "id" });
                DataTable lTable = GetDataContainedInSQLCondition(lPodminka);
                // Returned columns are named by database column and are renamed to the matching
                // read item name, as in the normal read.
                foreach (DataColumn col in lTable.Columns)
                {
                    string lItemName = ReadItems.Where(x => x.DbColumn == col.ColumnName).FirstOrDefault().ItemName;
                    col.ColumnName = lItemName;
                }
                return lTable;
            }


            // Without deletion options the base read runs, called with its default argument.
            return base.GetData();
        }
    }
}
