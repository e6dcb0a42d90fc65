/*
 * Exports ATTIS data to an XML file whose path is taken from Specifikum01 of the task parameters.
 * Prepare does nothing. Process checks the path, writes audit entries around the export and saves
 * an info note; any failure is audited and saved as an error instead of propagating.
 */
using AlriDor.AS.ASClasses;
using System;
using System.IO;
using AlriDor.Prenosy.ATTIS;

namespace ASServer
{
    class N013_PrenosZAttis : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo { get { return Objects.ENotifikaceInfoKod.N013PrenosDoAttis; } }

        public override string NazevTypu { get { return "Přenos do ATTIS"; } }

        public override void Prepare()
        {
            
        }

        public override void Process()
        {
            try
            {
                string cestaSoubor = DataInfo.TaskParameters.Specifikum01;
                if (String.IsNullOrEmpty(cestaSoubor))
                {
                    throw new Exception("Není zadáno umístění XML souboru v parametru 'Cílové umístění'.");
                }

                // The extension check ignores case, so export.XML passes, while a path with no
                // extension fails.
                if (Path.GetExtension(cestaSoubor)?.ToLower() != ".xml")
                {
                    throw new Exception("Není zadán název XML souboru.");
                }

                ASAudit.Write(this, "Spuštění exportu.");
                ATTIS_Xml attisExport = new ATTIS_Xml();
                attisExport.CreateXml(cestaSoubor);
                SaveInfo("Export vytvořen.");
                ASAudit.Write(this, "Dokončení exportu.");
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, ex);
                SaveErr(ex.Message, false);
            }
        }
    }
}
