/*
 * Lists the processes that can be logged as enum values. Each value carries two attributes: a
 * FileName attribute giving the name of its log file and a Description with a readable label.
 * FileNameAttribute stores the string passed to its constructor and returns it unchanged through
 * Value. Code that reads these attributes by reflection gets the file name for a chosen process
 * without a separate lookup table.
 */
using System;
using System.ComponentModel;

namespace AlriDor.Diagnostics
{
    [Author("jnovak", "2019-03-26")]
    public class KSLogPro
    {

        /// <summary>
        /// Seznam procesu pro log. Jména log souborů se budou odvíjet od tohoto seznamu.
        /// </summary>
        public enum SeznamLogProcesu
        {
            /// <summary>
            /// NoLog is the only value with an empty file name. Its value 0 is also the default of
            /// the enum.
            /// </summary>
            [FileName("")]
            [Description("Nebude logován žádný proces")]
            NoLog = 0,
            /// <summary>
            /// UniLog maps to one shared file, while values 2 to 11 each map to their own file.
            /// </summary>
            [FileName("KS_Log_Proces.log")]
            [Description("Logování bude probíhat do jednoho společného logovacího souboru")]
            UniLog = 1,
            [FileName("KS_HZ_Prenos_do_mezd.log")]
            [Description("HZ - přenos výsledků hodnocení do mezd")]
            HZPrenosMzdy = 2,
            [FileName("KS_HZ_Import_kompetenci.log")]
            [Description("HZ - import kompetenci")]
            HZImportKompetenci = 3,
            [FileName("KS_HZ_Import_cilu.log")]
            [Description("HZ - import cílů")]
            HZImportCilu = 4,
            [FileName("KS_HZ_Synchronizace.log")]
            [Description("HZ - synchronizace")]
            HZSynchronizace = 5,
            [FileName("KS_HZ_Export_cilu.log")]
            [Description("HZ - export cílů")]
            HZExportCilu = 6,
            [FileName("KS_HZ_Export_akce.log")]
            [Description("HZ - export hodnotící akce")]
            HZExportAkce = 7,
            [FileName("KS_LP_Import_uskutecnenych.log")]
            [Description("LP - import uskutečněných lékařských prohlídek")]
            LPImportUskutecnene = 8,
            [FileName("KS_LP_Plan_Check.log")]
            [Description("LP - kontrola plánu")]
            LPPlanCheck = 9,
            [FileName("KS_eN_Import_Xml.log")]
            [Description("eN - import XML datových vět")]
            eNImportXml = 10,
            [FileName("KS_PDF_Check_Xml.log")]
            [Description("PDF - kontola security kódu v PDF souboru")]
            PDFCheckXml = 11, 
        }
    }

    /// <summary>
    /// Nothing here restricts the attribute's targets. Its value is fixed at construction and is
    /// read-only afterwards.
    /// </summary>
    public class FileNameAttribute : Attribute
    {
        private readonly string _Value;

        public FileNameAttribute(string aCategoryName)
        {
            this._Value = aCategoryName;
        }

        public string Value
        {
            get
            {
                return this._Value;
            }
        }
    }
}
