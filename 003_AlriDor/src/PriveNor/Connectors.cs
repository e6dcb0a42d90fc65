/*
 * Resolves which connectors a caller may use and which data groups each connector exposes.
 * Connector definitions are read once from an embedded XML resource, and a built-in default
 * connector is appended to them; the results are cached lazily in the private lists through the
 * ExtensionsData, ConnectorsData and ConnectorsList properties. GetConnector looks up a user's
 * assigned connector in webapi_users and checks it against a stored code produced by GetHash.
 * GetItemGroups then turns a connector identifier into its allowed groups, throwing
 * DataAPIException when none apply.
 */
namespace AlriDor.PriveNor
{
    using AlriDor.Data;
    using AlriDor.Funkce;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;


    /// <summary>
    /// Zajišťuje získání a správu dat konektorů
    /// </summary>
    public class Connectors
    {
        /// <summary>
        /// One connector definition; ItemGroups stays null when the XML row has no skupiny_udaju
        /// element.
        /// </summary>
        public class Connector
        {
            public string Identifier { get; set; }
            public string Name { get; set; }
            public List<string> ItemGroups { get; set; }
            public bool IsActive { get; set; }
        }

        /// <summary>
        /// Manifest name of the embedded resource that EmbeddedFile.GetXDocument loads in
        /// GetExtensionsData.
        /// </summary>
        private readonly string _embeddedFilePath = "AlriDor.Resources.KONEKTORY.XML";
        /// <summary>
        /// Each of the three lists is a lazy cache that treats Count == 0 as "not loaded yet", so
        /// an empty result is computed again on every access.
        /// </summary>
        private List<Connector> _extensionsData = new List<Connector>();
        private List<Connector> _connectorsData = new List<Connector>();
        private List<string> _connectors = new List<string>();

        /// <summary>
        /// Identifiers of the active connectors taken from ConnectorsData, including the default
        /// connector when its IsActive flag is set.
        /// </summary>
        private List<string> ConnectorsList{
            get{
                if (_connectors.Count == 0)
                {
                    _connectors = ConnectorsData?.Select(x=>x.Identifier).ToList();
                }
                return _connectors;
            }
        }

        /// <summary>
        /// All connectors from the resource plus the default one, whether active or not; loaded by
        /// GetExtensionsData on first use.
        /// </summary>
        private List<Connector> ExtensionsData{
            get{
                if (_extensionsData.Count == 0)
                {
                    _extensionsData = GetExtensionsData();
                }
                return _extensionsData;
            }
        }

        /// <summary>
        /// Built anew on every read; the key is the identifier the rest of the class compares
        /// against.
        /// </summary>
        public static KeyValuePair<string, string> DefautConnector{
            get{
                return new KeyValuePair<string, string>("CONNECTOR_DEFAULT", "Konektor pro vývojáře");
            }
        }

        /// <summary>
        /// Seznam aktivovaných konektorů
        /// </summary>
        public List<Connector> ConnectorsData{
            // The active subset of ExtensionsData; GetName and IsActivated both work only from
            // this filtered list.
            get{
                if (_connectorsData.Count == 0)
                {
                    _connectorsData = ExtensionsData.FindAll(x => x.IsActive);
                }
                return _connectorsData;
            }
        }

        /// <summary>
        /// True as soon as any connector is active, which includes the default connector whenever
        /// its licence or database condition holds.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return ConnectorsData.Count > 0;
            }
        }

        /// <summary>
        /// Načte data z EmbeddedFile o konektorech
        /// </summary>
        /// <returns><see cref="List{Connector}"/></returns>
        private List<Connector> GetExtensionsData()
        {
            // Each konektory_row becomes a Connector; skupiny_udaju is split on commas, with empty
            // entries dropped and the rest trimmed, so "A, B,,C" gives A, B and C.
            List<Connector> returnData = EmbeddedFile.GetXDocument(_embeddedFilePath, null).Root.Descendants("konektory_row").Select(item => new Connector{
                Identifier = item.Element("identifikator")?.Value,
                Name = item.Element("nazev")?.Value,
                ItemGroups = item.Element("skupiny_udaju")?.Value.Split(new[]{','}, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                IsActive = IsActive(item.Element("identifikator")?.Value)
            }).ToList();
            if (returnData == null)
            {
                returnData = new List<Connector>();
            }
            // The default connector is active if any WEBAPI licence is active, on a non-production
            // database, or for the LANBEVAN customer.
            returnData.Add(new Connector
            {
                Identifier = DefautConnector.Key,
                Name = DefautConnector.Value,
                ItemGroups = GetItemGroups(DefautConnector.Key),
                IsActive = IsActive("WEBAPI_READER") || IsActive("WEBAPI_WRITER") || IsActive("WEBAPI") || !Globals.DbJeOstra || Zakaznik.IsCurrent("LANBEVAN")
            });
            // The default connector is always the last entry, after every resource row.
            return returnData;
        }

        /// <summary>
        /// Získání seznamu skupin údajů pro konektor
        /// </summary>
        /// <param name="aConnector"><see cref="string"/></param>
        /// <returns><see cref="List{string}"/></returns>
        public List<string> GetItemGroups(string aConnector)
        {
            // The default connector is handled in code below; any other identifier takes its
            // groups from ExtensionsData.
            List<string> itemGroups = new List<string>();
            if (aConnector == DefautConnector.Key)
            {
                // On a non-production database or for LANBEVAN, every group present in
                // webapi_items is allowed.
                if (!Globals.DbJeOstra || Zakaznik.IsCurrent("LANBEVAN"))
                {
                    itemGroups.Clear();
                    // The groups come straight from the table in ascending order; an empty table
                    // leaves the list empty, which leads to the exception near the end.
                    using (var r = SqlPrikaz.ExecuteReader("SELECT DISTINCT skupina_udaju FROM webapi_items ORDER BY 1", null))
                    {
                        while (r.Read())
                        {
                            var skupinaUdaju = GetNullOrData.GetString(r, "skupina_udaju", true);
                            itemGroups.Add(skupinaUdaju);                            
                        }
                    }
                }
                else 
                {
                    // With a reader or writer licence a fixed list is used and then widened per
                    // customer; with neither licence, only KmenoveUdaje is granted.
                    if (IsActive("WEBAPI_READER") || IsActive("WEBAPI_WRITER"))
                    {
                        itemGroups = new List<string>
                        {
                            "BenefitniVolno",
                            "CiselnikJazyku",
                            "CiselnikOboruVzdelani",
                            "CiselnikStupnuVzdelani",
                            "DataVyroby",
                            "DelkyUvazku",
                            "Divize",
                            "DochazkoveKody",
                            "Dovolena",
                            "DruhyPracPom",
                            "HesloVyplatnihoListku",
                            "iTutor_Courses",
                            "iTutor_ManagerTo",
                            "iTutor_Person",
                            "iTutor_PersonTo",
                            "iTutor_OrgStru",
                            "JazykoveZnalosti",
                            "KmenoveUdaje",
                            "Kontakty",
                            "KumulacePoVyuctovani",
                            "MimoevidencniStavy",
                            "Platby",                            
                            "PouzitaOsobniCisla",
                            "PozadavkyDovolena",
                            "PozadavkyNepritomnost",
                            "Poznamky",
                            "PracovniMista",
                            "PracovniMistaAtributy",
                            "PracovniPomery",
                            "PracovniPomucky",
                            "PracovniPostup",
                            "PracovniPovoleni",
                            "PrukazyVzdelavani",
                            "PrukazyZamestnanci",
                            "RodinniPrislusnici",
                            "RodinniPrislusniciSlevy",
                            "RozvrhySmen",
                            "SeznamPozadavku",
                            "SkupinyStredisek",
                            "SluzCestyCiselnikStravovaniZahranicni",
                            "SluzebniCesty",
                            "SluzebniCestyNepovolene",
                            "SluzebniCestyVydaje",
                            "SluzebniCestyVyuctovani",
                            "SluzebniCestyZalohy",
                            "Strediska",
                            "StupneJazZnalosti",
                            "SystemizacePracovnichMist",
                            "SystemizaceStredisek",
                            "TydenniRozvrhy",
                            "VyplListky",
                            "Vzdelani",
                            "VzdelavaniZiskane",
                            "WorkflowNastaveniUI",
                            "WorkflowNepritomnostiVsechnyTypy",
                            "WorkflowProcess",
                            "WorkflowVyberStavu",
                            "ZamestnanciFoto",
                            "ZdravotniPojistovny",
                            "ZpracovanaDochazka",
                            "ZpracovaneMzdy"
                        };
                        // The customer-specific additions run one after another, so a customer
                        // matching several checks gets all of the matching groups appended.
                        if (Zakaznik.IsCurrent("ZENNONIA"))
                        {
                            itemGroups.AddRange (new List<string> {
                                "JeExekuce", 
                                "JeInsolvence"
                            });
                        }
                        if (Zakaznik.IsCurrent("GALNODEX"))
                        {
                            itemGroups.AddRange(new List<string>
                            {
                                "SystemizacePracovnichMist"
                            });
                        }
                        if (Zakaznik.IsCurrent("SOLBEDEX") || Zakaznik.IsCurrent("EVSAVAN"))
                        {
                            itemGroups.AddRange(new List<string>
                            {
                                "SystemizaceStredisek"
                            });
                        }
                        if (Zakaznik.IsCurrent("EVSAVAN"))
                        {
                            itemGroups.AddRange(new List<string>
                            {
                                "Podniky"
                            });
                        }
                        if (Zakaznik.IsCurrent("ALRATO"))
                        {
                            itemGroups.AddRange(new List<string>
                            {
                                "VyplatniListky",
                                "DokumentyVystavene",
                                "IndividualniKalendar"
                            });
                        }
                    }
                    else 
                    {
                        // Fallback when only the WEBAPI licence, or none, is active: the default
                        // connector still gets the basic master data group.
                        itemGroups = new List<string> { "KmenoveUdaje" };
                    }
                }
            }
            else if (ExtensionsData.Count > 0)
            {
                // An identifier that is not in the resource leaves itemGroups empty, so the call
                // ends in the ConnectorException below rather than the "not activated" message.
                var connector = ExtensionsData.FirstOrDefault(x => x.Identifier == aConnector);
                if (connector != null)
                {
                    if (connector.IsActive)
                    {
                        // Returns the cached list object itself, not a copy.
                        itemGroups = connector.ItemGroups;
                    }
                    else
                    {
                        throw new DataAPIException("Konektor '" + connector.Name + "' není aktivován.", ErrCode.None);
                    }
                }
            }

            // Kontrola konektoru a skupiny údajů
            if (itemGroups.Count == 0)
            {
                // Reached for an unknown connector, for an empty group list, and for the default
                // connector when webapi_items has no rows.
                throw new DataAPIException($"Pro konektor s identifikátorem '{aConnector}' nebylo nalezeno přiřazení skupin údajů.", ErrCode.ConnectorException);
            }
            return itemGroups;
        }


        /// <summary>
        /// Rechecks each cached identifier through the static IsActive; for the default key this
        /// always returns true.
        /// </summary>
        public List<string> GetConnectors(){
            List<string> returnList = new List<string>();
            foreach (string connector in ConnectorsList)
            {
                if (IsActive(connector))
                {
                    returnList.Add(connector);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Získání konektoru pro uživatele
        /// </summary>
        /// <param name="aUser"></param>
        public string GetConnector(string aUser)
        {
            string returnString = string.Empty;
            // Single quotes in the user name are doubled before it goes into the SQL literal; a
            // null user is queried as an empty name.
            using (var reader = SqlPrikaz.ExecuteReader(string.Format("SELECT konektor, ch FROM webapi_users WHERE uzivatel = '{0}'", (aUser ?? string.Empty).Replace("'", "''")), null))
            {
                // If no row matches, nothing is checked and an empty string is returned.
                if (reader.Read())
                {
                    returnString = GetNullOrData.GetString(reader, "konektor", true);
                    string ch = GetNullOrData.GetString(reader, "ch", true);
                    // The expected code is computed before the "?" test, so GetHash's argument
                    // checks apply to every row found.
                    string hash = GetHash(returnString, aUser);
                    // "?" in both columns marks a user with no connector assigned.
                    if (returnString == "?" && ch == "?")
                    {
                        throw new DataAPIException($"Uživateli '{aUser}' nebyl přiřazen konektor.", ErrCode.None);
                    }
                    // The stored ch must equal GetHash(konektor, user); a konektor value edited
                    // without also updating ch fails here.
                    if (ch != hash)
                    {
                        throw new DataAPIException($"U uživatele '{aUser}' byl zjištěn chybný kontrolní kód pro konektor '{GetName(returnString)}'.", ErrCode.None);
                    }
                }
            }
            return returnString;
        }

        /// <summary>
        /// The default key is always reported active here, unlike the default connector's IsActive
        /// flag in GetExtensionsData, which depends on licences and the database.
        /// </summary>
        public static bool IsActive(string aConnector){
            if (aConnector == DefautConnector.Key)
            {
                return true;
            }
            // Any other identifier is treated as a licence code and checked with Globals.RAActive.
            return Globals.RAActive(aConnector);
        }

        public string GetName(string aConnector)
        {
            string returnString = string.Empty;
            // Only active connectors are searched, so an inactive or unknown identifier gives an
            // empty name.
            Connector connector = this.ConnectorsData.FirstOrDefault(x => x.Identifier == aConnector);
            if (connector != null)
            {
                returnString = connector.Name;
            }
            return returnString;
        }

        /// <summary>
        /// Gets hash for connector
        /// </summary>
        public static string GetHash(string aConnector, string aUserName, string aSalt = null)
        {
            // Both inputs are required because they are concatenated into the text that is hashed.
            if (string.IsNullOrEmpty(aConnector))
            {
                throw new DataAPIException("Není zadán konektor.", ErrCode.None);
            }
            if (string.IsNullOrEmpty(aUserName))
            {
                throw new DataAPIException("Není zadáno uživatelské jmémo.", ErrCode.None);
            }
            // The hashed text is connector, then user name, then "_CONNECTOR"; for example
            // "CONNECTOR_DEFAULT" and "user1" give "CONNECTOR_DEFAULTuser1_CONNECTOR", which is
            // ASCII-encoded, hashed with SHA-256 and returned as Base64.
            return HashAndCryptoClass.GenerateSaltedHashBase64(aConnector + aUserName + "_CONNECTOR", "");
        }

    }
}
