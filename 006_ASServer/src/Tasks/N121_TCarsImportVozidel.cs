/*
 * Notification task that runs the T-Cars vehicle import once per Process call and records the
 * outcome. The import itself happens in TCarsData.ImportVozidel. Its boolean result decides
 * whether the returned message is saved as information or as an error. Start and end entries are
 * written to the audit log around the import.
 */
using ASClasses;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using AlriDor.Prenosy;
using AlriDor.Prenosy.TCars;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Data.OracleClient;
using System.ServiceModel;
using ASServer.Configuration;

using static ASServer.Objects;
namespace ASServer.Tasks
{
    class N121_TCarsImportVozidel : Notification
    {
        public N121_TCarsImportVozidel()
        {
            RozsireniAplikace = "TCARS";
        }

        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N121TCarsImportVozidel; }
        }

        public override string NazevTypu
        {
            get { return "T-Cars Import vozidel"; }
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            TCarsData tCarsData;
            string zprava;

            tCarsData = new TCarsData();

            ASAudit.Write(this, "Zahájení importu vozidel T-Cars.");
            if (tCarsData.ImportVozidel(out zprava))
            {
                SaveInfo(zprava);
            }
            else
            {
                // The end audit entry follows either branch. An exception thrown by the import is
                // not caught here and goes to the caller.
                SaveErr(zprava, false);
            }

            ASAudit.Write(this, "Ukončení importu vozidel T-Cars.");
        }

    }
}
