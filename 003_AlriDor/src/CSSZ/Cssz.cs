/*
 * Deserializes an XML reply into DznpOdpovedType, collects its response entries, and for every
 * submission listed in each entry's OdpovedData writes one header row into the ednp_odpoved table,
 * followed by one UlozEdnpData call for each filled-in detail field. Data moves in one direction:
 * XML text, then typed objects, then named parameter sets handed to SqlPrikaz, then key/value
 * pairs whose keys are slash paths such as LekarVystavil/AdresaIcpe/Ulice. Before any insert, a
 * submission is looked up by id_podani and by decision number, receipt time text and submission
 * type, and it is skipped when either lookup finds a row. Apart from the database, the only output
 * is the err out parameter, which receives a short Czech message when an entry carries no data or
 * a HolNp submission has no processing state. The caller's idPodani is stored on every inserted
 * row as id_podani_nase, so all rows written by one call can be found together.
 */
using System;

using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Xml.Serialization;
using System.ServiceModel.Channels;

using AlriDor.Data;
using System.Data;

namespace CSSZ {
    public partial class Cssz : IDisposable {

        #region isdn_ii
        /// <summary>
        /// Takes the raw reply XML and the caller's own submission id, and reports problems only
        /// through err. Nothing is returned; results exist only as rows written through SqlPrikaz
        /// and UlozEdnpData. err is assigned, never appended to, so after the call it holds only
        /// the last message set by any entry. Nothing in this method opens or commits a
        /// transaction, so nothing here undoes rows already written if a later step throws partway
        /// through the reply.
        /// </summary>
        public static void UlozDznp(string xml, string idPodani, out string err) {
            // podani holds the response entries to walk. Starting it as an empty array means that
            // when Item matches neither handled response type, or is null, the foreach below runs
            // zero times and the method returns with err still empty and no rows written.
            object[] podani = new object[0];
            // err must be assigned because it is an out parameter; clearing it first lets the
            // caller treat an empty string as "no message". It changes only when an entry has no
            // OdpovedData or a HolNp submission has an empty StavPodani.
            err = "";

            // A default instance is created before parsing so that odpoved is not null after the
            // try block. If Deserialize throws, this freshly constructed object is what the type
            // tests on Item below read, and the rest of the method works from whatever that
            // default instance holds.
            var odpoved = new DznpOdpovedType();
            // The serializer is built for DznpOdpovedType, so the XML root and element names must
            // match that type's serialization mapping. Input that does not match makes Deserialize
            // throw, and the throw is handled by the catch below rather than reaching the caller.
            var serializer = new XmlSerializer(typeof(DznpOdpovedType));
            // The try and catch sit inside the using block, so the StringReader is disposed when
            // the block ends whether Deserialize succeeds or throws.
            using (var reader = new StringReader(xml)) {
                try {
                    // The cast is safe from a type point of view because XmlSerializer built for
                    // DznpOdpovedType returns that type; a failure shows up as an exception from
                    // Deserialize, not as a failed cast.
                    odpoved = (DznpOdpovedType)serializer.Deserialize(reader);
                }
                catch (Exception exc) {
                    // The exception is only printed to the console. The method neither returns nor
                    // sets err here, so a malformed reply ends silently with the default odpoved,
                    // and the caller sees an empty err.
                    Console.WriteLine(exc);
                }
            }

            #region 
            // The reply's Item is a choice between response kinds, and two of them are handled.
            // Each is turned into an object array so that one foreach can walk both: a period
            // query gives exactly one element, a query by decision number gives one element per
            // decision.
            DznpOdpovedTypeVratDzNpZaObdobiOdpoved serializerVratDzNpZaObdobiOdpoved;
            // A type test is used rather than a direct cast, so an Item of any other type, or a
            // null Item, simply skips this branch instead of throwing.
            if (odpoved.Item is DznpOdpovedTypeVratDzNpZaObdobiOdpoved) {
                serializerVratDzNpZaObdobiOdpoved = new DznpOdpovedTypeVratDzNpZaObdobiOdpoved();
                serializerVratDzNpZaObdobiOdpoved = (DznpOdpovedTypeVratDzNpZaObdobiOdpoved)odpoved.Item;
                // Wrapping the single period result in a one-element array lets it share the
                // per-entry loop below with the decision-number entries, where each element is
                // handled on its own.
                podani = new DznpOdpovedTypeVratDzNpZaObdobiOdpoved[] { serializerVratDzNpZaObdobiOdpoved };
            }

            DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved serializerVratDzNpDleCislaRozhodnuti;
            // For a decision-number query, the entries to walk are the reply's own
            // DzNpDleCislaRozhodnuti array, so the loop below visits one entry per decision, each
            // with its own OdpovedData and its own Status.
            if (odpoved.Item is DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved) {
                serializerVratDzNpDleCislaRozhodnuti = new DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved();
                serializerVratDzNpDleCislaRozhodnuti = (DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpoved)odpoved.Item;
                DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti[] dzNpDleCislaRozhodnuti = new DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti[serializerVratDzNpDleCislaRozhodnuti.DzNpDleCislaRozhodnuti.Length];
                // podani now refers to the reply's array itself; an empty array makes the loop
                // below do nothing, while a null array would make the foreach throw.
                podani = serializerVratDzNpDleCislaRozhodnuti.DzNpDleCislaRozhodnuti;
            }
            #endregion

            // Each entry is processed independently. Within an entry the submission kinds are
            // handled in a fixed order: HolNp, Pdp, Phdzd, PtNp, Rpdp1, Rpdp2, Rpop1, Rpop2, then
            // the PripadRpdp and PripadRpop cases. A kind whose array is null is skipped without
            // any message.
            foreach (var item in podani) {
                // status starts as a new StatusType and is only replaced and read inside the
                // decision-number branch below; for a period result it is not read at all.
                StatusType status = new StatusType();


                // err_kod and err_popis are declared inside the loop, so they are reset to null
                // for every entry. A period result leaves them null, and rows inserted from it get
                // null status_kod and status_popis.
                string err_kod = null;
                string err_popis = null;
                // odpoved_data starts as an empty instance and is replaced by the entry's
                // OdpovedData by whichever type test below matches. If the matching entry has a
                // null OdpovedData, the null check further down sends it to the else branch that
                // sets err.
                IkreVratDzNpVystupDataType odpoved_data = new IkreVratDzNpVystupDataType();


                // Only OdpovedData is read from a period result; the status fields keep their null
                // values for this entry.
                if (item is DznpOdpovedTypeVratDzNpZaObdobiOdpoved) {
                    odpoved_data = ((DznpOdpovedTypeVratDzNpZaObdobiOdpoved)item).OdpovedData;
                }
                // An entry matching neither type test keeps the empty IkreVratDzNpVystupDataType
                // built above, and whatever its arrays hold decides what gets written; the type
                // tests only decide where OdpovedData and Status come from.
                if (item is DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti) {
                    odpoved_data = ((DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti)item).OdpovedData;
                    // Status is copied only for per-decision entries. Kod is turned into text
                    // because status_kod is bound as DbType.String, and Popis is copied unchanged;
                    // both values are then shared by every submission of every kind in this entry.
                    status = ((DznpOdpovedTypeVratDzNpDleCislaRozhodnutiOdpovedDzNpDleCislaRozhodnuti)item).Status;
                    err_kod = (status.Kod.ToString());
                    err_popis = status.Popis;
                }
                // A null OdpovedData means this entry carried no data; the matching else at the
                // end records that in err and the loop goes on to the next entry instead of
                // stopping.
                if (odpoved_data != null) {
                    // HolNp block. This block sets the pattern that the blocks after it repeat:
                    // for each submission, two lookups, one header insert, then a run of
                    // UlozEdnpData calls, each guarded so that null or empty strings are not
                    // written.
                    if (odpoved_data.PodaniHolNp != null) {
                        PodaniHolNpNahledType[] PodaniHolNp = new PodaniHolNpNahledType[odpoved_data.PodaniHolNp.Length];
                        PodaniHolNp = odpoved_data.PodaniHolNp;

                        // Submissions are handled one at a time and each one's insert finishes
                        // before the next is looked up, which is what lets the lookups below catch
                        // a submission that appears twice in the same reply.
                        for (int i = 0; i < PodaniHolNp.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one searches the whole ednp_odpoved table for the same
                            // id_podani, with no filter on typ_podani, so an id already stored
                            // under any submission kind also stops this insert.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            // The id is passed as a bound parameter with DbType.String, so its
                            // value never becomes part of the SQL text.
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniHolNp[i].IdPodani);
                            // Only the first value of the result is used. The code takes null or
                            // DBNull as "no such row"; any other value, even an empty string
                            // stored in id_podani, counts as found and skips the submission
                            // entirely, including all of its details.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two catches the same submission stored under a different
                                // id_podani: it matches on decision number, receipt time text and
                                // the fixed type label HolNp together, and all three must match
                                // for the submission to be skipped.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                // The decision number comes straight from the submission; a null
                                // CisloRozhodnuti is passed as it is to AddInParametr, and how
                                // that is bound is decided there.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniHolNp[i].CisloRozhodnuti);
                                // The receipt time is compared as text built as yyyy-MM-dd, a
                                // literal T, then HH:mm:ss.fffff. The five fraction digits are
                                // truncated, not rounded: a time of 14:05:09 plus 0.1234567 s
                                // gives 14:05:09.12345 after the T. The insert below writes
                                // datum_prijeti with the same pattern, and that match is what lets
                                // this comparison find rows written earlier; changing one pattern
                                // without the other stops duplicates from being detected.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniHolNp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniHolNp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // typ_podani is a literal for each block, and it must agree with
                                // the value this block's insert writes or lookup two never matches
                                // rows from earlier runs.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "HolNp");

                                // As with lookup one, a null or DBNull result is the only outcome
                                // that leads to an insert; any returned value skips the
                                // submission.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // The INSERT text leaves {0} in place of the id_odpovedi
                                    // value. That text is handed to InsertWithSerial together with
                                    // the table name and the key column name, and every other
                                    // column is bound by name from this parameter set, so each
                                    // @name in the text needs a matching AddInParametr call below.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    // varsymb_podniku is read from the reply's Zamestnavatel, not
                                    // from the submission, so every row written from one reply
                                    // carries the same value.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    // The decision number stored here is the same one lookup two
                                    // used, which keeps later lookups for this submission
                                    // consistent with what was written.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniHolNp[i].CisloRozhodnuti);
                                    // The status values are the ones captured for the current
                                    // entry; for period results both are null.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    // status_popis is bound as text just like status_kod, so the
                                    // column receives exactly what the entry's Status.Popis held.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    // The type label written here is the same literal lookup two
                                    // searched for, so a later run finds this row by decision
                                    // number and receipt time.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "HolNp");
                                    // Storing id_podani is what lets lookup one skip this
                                    // submission in later runs and later in this same reply.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniHolNp[i].IdPodani);
                                    // opravne stores the text form of OpravnePodani, whatever that
                                    // type prints, rather than a typed value.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniHolNp[i].OpravnePodani.ToString());
                                    // datum_vystaveni is bound as DbType.DateTime, while
                                    // datum_prijeti just below is bound as formatted text, so the
                                    // two date columns are written in different ways and must be
                                    // read accordingly.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniHolNp[i].DatumVystaveni);
                                    // The same yyyy-MM-dd, T, HH:mm:ss.fffff pattern as lookup
                                    // two; keep the two in step.
                                    string datum_prijeti = $"{PodaniHolNp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniHolNp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    // zpracovano is set to 0 on every new row, bound as a 16-bit
                                    // integer.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    // id_podani_nase links the row to the submission id the caller
                                    // passed in, so all rows from one call share it.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // zapsano is the local time of writing as text: the date, a
                                    // space, then hours, minutes, seconds and three millisecond
                                    // digits all separated by colons, for example 09:30:15:042
                                    // after the date. DateTime.Now is read separately for the date
                                    // part and the time part.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    // zapsano is bound as a string, not as DbType.DateTime, so the
                                    // column receives the text built just above.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // The header row is written before any detail and before the
                                    // next submission's lookups; a repeat of this submission later
                                    // in the same reply is then caught by lookup one.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    // data is reused for every detail value below; each branch
                                    // assigns it immediately before the UlozEdnpData call, so no
                                    // earlier value leaks into a later key.
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniHolNp[i].LekarVystavil.JmenoLekare != null && PodaniHolNp[i].LekarVystavil.JmenoLekare != "") {
                                        // Details of the issuing doctor are written under keys
                                        // built from their element path. LekarVystavil is read
                                        // without a null test, so these lines expect every
                                        // submission to carry it.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniHolNp[i].LekarVystavil.JmenoLekare;
                                        // UlozEdnpData receives only a key and a value, no id of
                                        // the header row. Whatever ties these details to the row
                                        // just inserted lies outside this method, so the detail
                                        // calls are kept directly after the insert and before the
                                        // next submission.
                                        UlozEdnpData(type, data);
                                    }
                                    // The facility name is written under LekarVystavil/NazevPzs
                                    // when it is neither null nor empty.
                                    if (PodaniHolNp[i].LekarVystavil.NazevPzs != null && PodaniHolNp[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniHolNp[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }

                                    // The address is optional: when AdresaIcpe is null none of the
                                    // six address keys are written. Inside it, each part is
                                    // written only when it is neither null nor empty, in the order
                                    // CisloOrientacni, CisloPopisne, KodStatu, NazevObce,
                                    // PostovniSmerovaciCislo, Ulice.
                                    if (PodaniHolNp[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniHolNp[i].LekarVystavil.AdresaIcpe;
                                        // Each address part is tested on its own, so a partial
                                        // address writes only the parts that are present; a
                                        // missing house number does not stop the street from being
                                        // written.
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        // The postal code is written as text, exactly as the reply
                                        // holds it.
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;

                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // Insured person: when Pojistenec is null, none of its keys
                                    // are written; otherwise first name and surname are each
                                    // written only when non-empty.
                                    if (PodaniHolNp[i].Pojistenec != null) {
                                        if (PodaniHolNp[i].Pojistenec.Jmeno != null && PodaniHolNp[i].Pojistenec.Jmeno != "") {

                                            string type = "Pojistenec/Jmeno";
                                            data = PodaniHolNp[i].Pojistenec.Jmeno;
                                            UlozEdnpData(type, data);
                                        }

                                        // The surname is written under the key
                                        // Pojistenec/Prijemni, as spelled in the string literal;
                                        // readers of the stored data have to look it up under that
                                        // key.
                                        if (PodaniHolNp[i].Pojistenec.Prijmeni != null && PodaniHolNp[i].Pojistenec.Prijmeni != "") {
                                            string type = "Pojistenec/Prijemni";
                                            data = PodaniHolNp[i].Pojistenec.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }

                                        // Item holds either a birth number as a string or a birth
                                        // date as a DateTime, and the two type tests choose
                                        // whether Pojistenec/RodneCislo or
                                        // Pojistenec/DatumNarozeni is written. An Item of any
                                        // other type writes nothing.
                                        if (PodaniHolNp[i].Pojistenec.Item != null) {
                                            // An empty birth-number string is skipped just like a
                                            // null one, so only real values reach UlozEdnpData.
                                            if (PodaniHolNp[i].Pojistenec.Item is string) {
                                                if ((string)PodaniHolNp[i].Pojistenec.Item != "") {
                                                    string type = "Pojistenec/RodneCislo";
                                                    data = (string)PodaniHolNp[i].Pojistenec.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            if (PodaniHolNp[i].Pojistenec.Item is DateTime) {
                                                // The text comparison is how unset dates are
                                                // skipped: it matches DateTime.MinValue only when
                                                // the current culture prints it as 01.01.0001
                                                // 0:00:00. Under a culture that prints it
                                                // differently the test always passes, and an unset
                                                // date is written as 0001-01-01.
                                                if (PodaniHolNp[i].Pojistenec.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "Pojistenec/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniHolNp[i].Pojistenec.Item;
                                                    // Dates are written as yyyy-MM-dd only; any time
                                                    // part of the value is dropped.
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // Transfer of care: PrevzetiDoPece and LekarPredal are written
                                    // through ToString, so the stored text is whatever those
                                    // values print; nothing is written when PrevzetiDoPece itself
                                    // is null.
                                    if (PodaniHolNp[i].PrevzetiDoPece != null) {
                                        if (PodaniHolNp[i].PrevzetiDoPece.PrevzetiDoPece != null) {
                                            string type = "PrevzetiDoPece/PrevzetiDoPece";
                                            data = PodaniHolNp[i].PrevzetiDoPece.PrevzetiDoPece.ToString();
                                            UlozEdnpData(type, data);
                                        }

                                        // LekarPredal is written without an empty-string test;
                                        // once it is not null, its ToString result is stored even
                                        // if empty.
                                        if (PodaniHolNp[i].PrevzetiDoPece.LekarPredal != null) {
                                            string type = "PrevzetiDoPece/LekarPredal";
                                            data = PodaniHolNp[i].PrevzetiDoPece.LekarPredal.ToString();
                                            UlozEdnpData(type, data);
                                        }

                                        // DatumZmeny gets the same culture-dependent MinValue text
                                        // test as the other dates before being written as a date
                                        // without time.
                                        if (PodaniHolNp[i].PrevzetiDoPece.DatumZmeny != null) {
                                            if (PodaniHolNp[i].PrevzetiDoPece.DatumZmeny.ToString() != "01.01.0001 0:00:00") {
                                                string type = "PrevzetiDoPece/DatumZmeny";
                                                DateTime data2 = PodaniHolNp[i].PrevzetiDoPece.DatumZmeny;
                                                data = data2.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                    }
                                    // Hospital change dates are read from HospitalizaceOd and
                                    // HospitalizaceDo but written under the keys
                                    // ZmenaHospitalizace/DatumOd and ZmenaHospitalizace/DatumDo;
                                    // each is skipped only when the MinValue text test matches.
                                    if (PodaniHolNp[i].ZmenaHospitalizace != null) {
                                        if (PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceOd != null) {
                                            if (PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceOd.ToString() != "01.01.0001 0:00:00") {
                                                string type = "ZmenaHospitalizace/DatumOd";
                                                data = PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceOd.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }

                                        if (PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceDo != null) {
                                            if (PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceDo.ToString() != "01.01.0001 0:00:00") {
                                                string type = "ZmenaHospitalizace/DatumDo";
                                                data = PodaniHolNp[i].ZmenaHospitalizace.HospitalizaceDo.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                    }
                                    // StavZpracovani is read without a null test, so every
                                    // submission is expected to carry it. CasZmeny is skipped only
                                    // when the MinValue text test matches.
                                    if (PodaniHolNp[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniHolNp[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            DateTime data2 = PodaniHolNp[i].StavZpracovani.CasZmeny;
                                            // In this block the time part is built with hyphens,
                                            // HH-mm-ss.fffff, so a change time of 14:05:09.12345
                                            // is stored after the T as 14-05-09.12345; code that
                                            // parses this key's value has to expect that form for
                                            // HolNp rows.
                                            data = data2.ToString("yyyy-MM-dd") + "T" + data2.ToString("HH-mm-ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // The free-text note is stored as it arrives, only when
                                    // non-empty.
                                    if (PodaniHolNp[i].StavZpracovani.Poznamka != null && PodaniHolNp[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniHolNp[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // When StavPodani is missing or empty, no state row is written
                                    // and err is set to the message ending in an exclamation mark.
                                    // The header row and the details already written stay in
                                    // place, and the loop carries on with the next submission, so
                                    // err only reports that at least one such case occurred.
                                    if (PodaniHolNp[i].StavZpracovani.StavPodani != null && PodaniHolNp[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniHolNp[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    else {
                                        // Nothing resets err later in the method, so this message
                                        // survives to the caller unless a later entry with no
                                        // OdpovedData overwrites it with the other message.
                                        err = "Prázdné podání!";
                                    }
                                }
                            }
                        }
                    }

                    // Pdp block: the same lookup, insert and detail steps as HolNp, with
                    // typ_podani Pdp. Its person is Pojistenka rather than Pojistenec, the
                    // processing state comes before the person, and it ends with a single dated
                    // field chosen by ItemElementName.
                    if (odpoved_data.PodaniPdp != null) {
                        PodaniPdpNahledType[] PodaniPdp = new PodaniPdpNahledType[odpoved_data.PodaniPdp.Length];
                        PodaniPdp = odpoved_data.PodaniPdp;

                        // Each Pdp submission is looked up and written before the next one, so
                        // repeats inside this array are skipped just as in the HolNp block.
                        for (int i = 0; i < PodaniPdp.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one is not limited to Pdp rows; an id_podani stored earlier
                            // under any submission kind also prevents this insert.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniPdp[i].IdPodani);
                            // Only a null or DBNull result lets the submission continue to lookup
                            // two.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two for Pdp uses the same three columns as the other
                                // blocks, with the type label fixed to Pdp.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniPdp[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniPdp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPdp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // This literal must match the typ_podani the Pdp insert writes, or
                                // rows from earlier runs are not recognised as duplicates.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Pdp");

                                // A returned value of any kind means a row with the same decision
                                // number, receipt time text and type already exists, and the whole
                                // submission is skipped.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // The Pdp insert binds the same twelve named parameters as the
                                    // HolNp insert; the id_odpovedi slot is again left to
                                    // InsertWithSerial.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    // Employer identifier from the reply header, shared by every
                                    // row of this call's reply.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniPdp[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Pdp");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniPdp[i].IdPodani);
                                    // opravne holds the text form of OpravnePodani, the same as in
                                    // the other submission blocks.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniPdp[i].OpravnePodani.ToString());
                                    // The issue date keeps its time part because it is bound as
                                    // DbType.DateTime, unlike the detail dates written as
                                    // yyyy-MM-dd text.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniPdp[i].DatumVystaveni);
                                    // Same receipt time pattern as lookup two above, so the row
                                    // can be found again by a later run.
                                    string datum_prijeti = $"{PodaniPdp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPdp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // The write time uses a colon before the three millisecond
                                    // digits, matching every other block.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Once this call returns the header row exists, so a second
                                    // Pdp entry with the same decision number and receipt time
                                    // later in the reply is skipped by lookup two.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    // data starts empty and is overwritten by each detail written
                                    // below.
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniPdp[i].LekarVystavil.JmenoLekare != null && PodaniPdp[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor details for Pdp use the same keys as HolNp, so
                                        // stored details from different submission kinds can be
                                        // read the same way.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniPdp[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    // Facility name, written only when non-empty.
                                    if (PodaniPdp[i].LekarVystavil.NazevPzs != null && PodaniPdp[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniPdp[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }

                                    // As in HolNp, a null address writes no address keys at all,
                                    // and each present part is written separately.
                                    if (PodaniPdp[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniPdp[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;

                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    //StavZpracovani
                                    if (PodaniPdp[i].StavZpracovani.CasZmeny != null) {
                                        // The change time is skipped only when the
                                        // culture-dependent MinValue text test matches.
                                        if (PodaniPdp[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniPdp[i].StavZpracovani.CasZmeny;
                                            // In this block CasZmeny is built with colons, date,
                                            // T, then HH:mm:ss.fffff, the same pattern used for
                                            // the receipt time.
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // The note is written only when it has text.
                                    if (PodaniPdp[i].StavZpracovani.Poznamka != null && PodaniPdp[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniPdp[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // Unlike HolNp, an empty StavPodani here writes nothing and
                                    // leaves err unchanged.
                                    if (PodaniPdp[i].StavZpracovani.StavPodani != null && PodaniPdp[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniPdp[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // Pregnant insured person: when Pojistenka is null none of its
                                    // keys are written; name parts are written only when
                                    // non-empty.
                                    if (PodaniPdp[i].Pojistenka != null) {
                                        if (PodaniPdp[i].Pojistenka.Jmeno != null && PodaniPdp[i].Pojistenka.Jmeno != "") {
                                            string type = "Pojistenka/Jmeno";
                                            data = PodaniPdp[i].Pojistenka.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniPdp[i].Pojistenka.Prijmeni != null && PodaniPdp[i].Pojistenka.Prijmeni != "") {
                                            string type = "Pojistenka/Prijmeni";
                                            data = PodaniPdp[i].Pojistenka.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // As for Pojistenec, Item holds either a birth-number
                                        // string or a birth date, and the runtime type picks
                                        // Pojistenka/RodneCislo or Pojistenka/DatumNarozeni.
                                        if (PodaniPdp[i].Pojistenka.Item != null) {
                                            if (PodaniPdp[i].Pojistenka.Item is string) {
                                                if ((string)PodaniPdp[i].Pojistenka.Item != "") {
                                                    string type = "Pojistenka/RodneCislo";
                                                    data = (string)PodaniPdp[i].Pojistenka.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            // The birth date is written as a date without time,
                                            // after the MinValue text test.
                                            if (PodaniPdp[i].Pojistenka.Item is DateTime) {
                                                if (PodaniPdp[i].Pojistenka.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "Pojistenka/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniPdp[i].Pojistenka.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // Item here is a DateTime whose meaning comes from
                                    // ItemElementName. The MinValue text test runs first, then
                                    // only the key named by ItemElementName is written:
                                    // DatumOcekavanehoPorodu or DatumPorodu. Any other element
                                    // name writes nothing.
                                    if (PodaniPdp[i].Item != null) {
                                        if (PodaniPdp[i].Item.ToString() != "01.01.0001 0:00:00") {
                                            // Each of the two element names leads to its own key,
                                            // so a stored value records which kind of date the
                                            // reply held.
                                            if (PodaniPdp[i].ItemElementName == ItemChoiceType2.DatumOcekavanehoPorodu) {
                                                string type = "DatumOcekavanehoPorodu";
                                                DateTime data2 = PodaniPdp[i].Item;
                                                data = data2.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                            // Both branches format the same Item as yyyy-MM-dd;
                                            // only the key differs.
                                            if (PodaniPdp[i].ItemElementName == ItemChoiceType2.DatumPorodu) {
                                                string type = "DatumPorodu";
                                                DateTime data2 = PodaniPdp[i].Item;
                                                data = data2.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Phdzd block: typ_podani Phdzd. The person is Dite, and the block ends with a
                    // list of hospital stays that can write several rows under the same two keys.
                    if (odpoved_data.PodaniPhdzd != null) {
                        PodaniPhdzdNahledType[] PodaniPhdzd = new PodaniPhdzdNahledType[odpoved_data.PodaniPhdzd.Length];
                        PodaniPhdzd = odpoved_data.PodaniPhdzd;

                        // As in every submission block, each entry is checked and written before
                        // the next one is looked at.
                        for (int i = 0; i < PodaniPhdzd.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one by id_podani, across all submission kinds.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniPhdzd[i].IdPodani);
                            // A null or DBNull result means the id is new and lookup two runs
                            // next.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two compares decision number, receipt time text and the
                                // literal Phdzd.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniPhdzd[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniPhdzd[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPhdzd[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // The type label here and in the insert below must be the same
                                // literal for later duplicate detection to work.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Phdzd");

                                // Any returned value means this submission is already stored and
                                // it is skipped along with its details.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // The header insert repeats the column list and parameters of
                                    // the other submission blocks.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    // Employer identifier taken from the reply header.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniPhdzd[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Phdzd");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniPhdzd[i].IdPodani);
                                    // opravne stored as the text of OpravnePodani.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniPhdzd[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniPhdzd[i].DatumVystaveni);
                                    // Receipt time as text with the shared yyyy-MM-dd, T,
                                    // HH:mm:ss.fffff pattern.
                                    string datum_prijeti = $"{PodaniPhdzd[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPhdzd[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // The header row is written before the details, and before the
                                    // next submission's lookups.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniPhdzd[i].LekarVystavil.JmenoLekare != null && PodaniPhdzd[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key, written only when present.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniPhdzd[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    // Facility name, written only when non-empty.
                                    if (PodaniPhdzd[i].LekarVystavil.NazevPzs != null && PodaniPhdzd[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniPhdzd[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts are written one by one; a null AdresaIcpe
                                    // writes none of them.
                                    if (PodaniPhdzd[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniPhdzd[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // StavZpracovani is read without a null test here as well;
                                    // CasZmeny is written unless the MinValue text test matches.
                                    if (PodaniPhdzd[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniPhdzd[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            DateTime data2 = PodaniPhdzd[i].StavZpracovani.CasZmeny;
                                            // This block builds the time part with a colon before
                                            // the fraction, HH:mm:ss:fffff, so 14:05:09.12345 is
                                            // stored after the T as 14:05:09:12345.
                                            data = data2.ToString("yyyy-MM-dd") + "T" + data2.ToString("HH:mm:ss:fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // Note written only when it has text.
                                    if (PodaniPhdzd[i].StavZpracovani.Poznamka != null && PodaniPhdzd[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniPhdzd[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing and, unlike HolNp, leaves
                                    // err unchanged.
                                    if (PodaniPhdzd[i].StavZpracovani.StavPodani != null && PodaniPhdzd[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniPhdzd[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // Child details: when Dite is null none of its keys are
                                    // written; first name and surname are written only when
                                    // non-empty.
                                    if (PodaniPhdzd[i].Dite != null) {
                                        if (PodaniPhdzd[i].Dite.Jmeno != null && PodaniPhdzd[i].Dite.Jmeno != "") {
                                            string type = "Dite/Jmeno";
                                            data = PodaniPhdzd[i].Dite.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniPhdzd[i].Dite.Prijmeni != null && PodaniPhdzd[i].Dite.Prijmeni != "") {
                                            string type = "Dite/Prijmeni";
                                            data = PodaniPhdzd[i].Dite.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Item holds a birth-number string or a birth date, and
                                        // its runtime type picks Dite/RodneCislo or
                                        // Dite/DatumNarozeni.
                                        if (PodaniPhdzd[i].Dite.Item != null) {
                                            if (PodaniPhdzd[i].Dite.Item is string) {
                                                if ((string)PodaniPhdzd[i].Dite.Item != "") {
                                                    string type = "Dite/RodneCislo";
                                                    data = (string)PodaniPhdzd[i].Dite.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            // The birth date is written without time, after the
                                            // culture-dependent MinValue text test.
                                            if (PodaniPhdzd[i].Dite.Item is DateTime) {
                                                if (PodaniPhdzd[i].Dite.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "Dite/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniPhdzd[i].Dite.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // HospitalizaceDitete is read for its Length without a null
                                    // test, so this step expects the array to be present, possibly
                                    // empty. An empty array writes nothing.
                                    if (PodaniPhdzd[i].HospitalizaceDitete.Length > 0) {
                                        // Each stay writes two rows, DatumOd then DatumDo, with no
                                        // MinValue test. Two stays give four calls in the order
                                        // Od, Do, Od, Do, so anything pairing the stored dates
                                        // back into stays depends on this order.
                                        for (int h = 0; h < PodaniPhdzd[i].HospitalizaceDitete.Length; h++) {
                                            string type = "HospitalizaceDitete/DatumOd";
                                            // Both dates of a stay are formatted as yyyy-MM-dd,
                                            // dropping any time part.
                                            data = PodaniPhdzd[i].HospitalizaceDitete[h].DatumOd.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                            type = "HospitalizaceDitete/DatumDo";
                                            // The key is reassigned to the DatumDo path before the
                                            // second write, so each stay's end date is stored
                                            // under its own key.
                                            data = PodaniPhdzd[i].HospitalizaceDitete[h].DatumDo.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // PtNp block: typ_podani PtNp. The person is OsetrovanaOsoba, and the block
                    // ends with the single date DatumKeDni.
                    if (odpoved_data.PodaniPtNp != null) {
                        PodaniPtNpNahledType[] PodaniPtNp = new PodaniPtNpNahledType[odpoved_data.PodaniPtNp.Length];
                        PodaniPtNp = odpoved_data.PodaniPtNp;

                        // Submissions are processed in array order, each fully written before the
                        // next is looked up.
                        for (int i = 0; i < PodaniPtNp.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one for PtNp, again searching the whole table by id_podani.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniPtNp[i].IdPodani);
                            // A null or DBNull result lets processing continue to the second
                            // lookup.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two with the type label PtNp.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniPtNp[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniPtNp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPtNp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // Must match the typ_podani the PtNp insert below writes.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "PtNp");

                                // Any returned value skips the submission and all its details.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // The PtNp header row uses the same columns and parameter
                                    // names as the other submission blocks.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniPtNp[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "PtNp");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniPtNp[i].IdPodani);
                                    // opravne stored as text.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniPtNp[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniPtNp[i].DatumVystaveni);
                                    // Receipt time text in the pattern lookup two compares
                                    // against.
                                    string datum_prijeti = $"{PodaniPtNp[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniPtNp[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // Local write time as text, with a colon before the
                                    // milliseconds.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Header row written first; the detail calls below follow it
                                    // directly.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    // data is overwritten by each detail below.
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniPtNp[i].LekarVystavil.JmenoLekare != null && PodaniPtNp[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key, shared with the other submission
                                        // blocks.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniPtNp[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    if (PodaniPtNp[i].LekarVystavil.NazevPzs != null && PodaniPtNp[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniPtNp[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts are each written only when present; a null
                                    // address writes none.
                                    if (PodaniPtNp[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniPtNp[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // Change time skipped only when the MinValue text test
                                    // matches.
                                    if (PodaniPtNp[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniPtNp[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniPtNp[i].StavZpracovani.CasZmeny;
                                            // Written with colons as date, T, HH:mm:ss.fffff, like
                                            // Pdp.
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    if (PodaniPtNp[i].StavZpracovani.Poznamka != null && PodaniPtNp[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniPtNp[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing and leaves err as it is.
                                    if (PodaniPtNp[i].StavZpracovani.StavPodani != null && PodaniPtNp[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniPtNp[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // Person being cared for: when OsetrovanaOsoba is null none of
                                    // its keys are written; name parts only when non-empty.
                                    if (PodaniPtNp[i].OsetrovanaOsoba != null) {
                                        if (PodaniPtNp[i].OsetrovanaOsoba.Jmeno != null && PodaniPtNp[i].OsetrovanaOsoba.Jmeno != "") {
                                            string type = "OsetrovanaOsoba/Jmeno";
                                            data = PodaniPtNp[i].OsetrovanaOsoba.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniPtNp[i].OsetrovanaOsoba.Prijmeni != null && PodaniPtNp[i].OsetrovanaOsoba.Prijmeni != "") {
                                            string type = "OsetrovanaOsoba/Prijmeni";
                                            data = PodaniPtNp[i].OsetrovanaOsoba.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Item holds a birth-number string or a birth date; the
                                        // runtime type picks OsetrovanaOsoba/RodneCislo or
                                        // OsetrovanaOsoba/DatumNarozeni.
                                        if (PodaniPtNp[i].OsetrovanaOsoba.Item != null) {
                                            if (PodaniPtNp[i].OsetrovanaOsoba.Item is string) {
                                                if ((string)PodaniPtNp[i].OsetrovanaOsoba.Item != "") {
                                                    string type = "OsetrovanaOsoba/RodneCislo";
                                                    data = (string)PodaniPtNp[i].OsetrovanaOsoba.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                            if (PodaniPtNp[i].OsetrovanaOsoba.Item is DateTime) {
                                                if (PodaniPtNp[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "OsetrovanaOsoba/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniPtNp[i].OsetrovanaOsoba.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // DatumKeDni is written as yyyy-MM-dd unless the MinValue text
                                    // test matches.
                                    if (PodaniPtNp[i].DatumKeDni != null) {
                                        if (PodaniPtNp[i].DatumKeDni.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumKeDni";
                                            DateTime data2 = PodaniPtNp[i].DatumKeDni;
                                            data = data2.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Rpdp1 block: typ_podani Rpdp1. It adds a choice Item, selected by
                    // ItemElementName, and a start date DatumOd.
                    if (odpoved_data.PodaniRpdp1 != null) {
                        PodaniRpdp1NahledType[] PodaniRpdp1 = new PodaniRpdp1NahledType[odpoved_data.PodaniRpdp1.Length];
                        PodaniRpdp1 = odpoved_data.PodaniRpdp1;

                        // One pass per Rpdp1 submission, each inserted before the next lookup.
                        for (int i = 0; i < PodaniRpdp1.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one by id_podani across all stored kinds.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniRpdp1[i].IdPodani);
                            // Only null or DBNull lets the submission go on.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two with the type label Rpdp1.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniRpdp1[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniRpdp1[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpdp1[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // Must agree with the typ_podani written by the Rpdp1 insert.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpdp1");

                                // Any returned value skips the submission.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // Same header insert as the other submission blocks, with
                                    // typ_podani Rpdp1.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniRpdp1[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpdp1");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniRpdp1[i].IdPodani);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniRpdp1[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniRpdp1[i].DatumVystaveni);
                                    // Receipt time as text, in the pattern lookup two uses.
                                    string datum_prijeti = $"{PodaniRpdp1[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpdp1[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // Write time as local text with colon-separated milliseconds.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Header row is written before its details.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniRpdp1[i].LekarVystavil.JmenoLekare != null && PodaniRpdp1[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key, written when present.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniRpdp1[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    if (PodaniRpdp1[i].LekarVystavil.NazevPzs != null && PodaniRpdp1[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniRpdp1[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts written one by one; a null address writes
                                    // none.
                                    if (PodaniRpdp1[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniRpdp1[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // StavZpracovani is read without a null test; CasZmeny skipped
                                    // only on the MinValue text match.
                                    if (PodaniRpdp1[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniRpdp1[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniRpdp1[i].StavZpracovani.CasZmeny;
                                            // Colon-separated time with five fraction digits after
                                            // the T.
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    if (PodaniRpdp1[i].StavZpracovani.Poznamka != null && PodaniRpdp1[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniRpdp1[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing and leaves err alone.
                                    if (PodaniRpdp1[i].StavZpracovani.StavPodani != null && PodaniRpdp1[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniRpdp1[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // OsetrovanaOsoba details, each written only when present.
                                    if (PodaniRpdp1[i].OsetrovanaOsoba != null) {
                                        if (PodaniRpdp1[i].OsetrovanaOsoba.Jmeno != null && PodaniRpdp1[i].OsetrovanaOsoba.Jmeno != "") {
                                            string type = "OsetrovanaOsoba/Jmeno";
                                            data = PodaniRpdp1[i].OsetrovanaOsoba.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpdp1[i].OsetrovanaOsoba.Prijmeni != null && PodaniRpdp1[i].OsetrovanaOsoba.Prijmeni != "") {
                                            string type = "OsetrovanaOsoba/Prijmeni";
                                            data = PodaniRpdp1[i].OsetrovanaOsoba.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Item holds a birth-number string or a birth date, picked
                                        // by runtime type as in the other person blocks.
                                        if (PodaniRpdp1[i].OsetrovanaOsoba.Item != null) {
                                            if (PodaniRpdp1[i].OsetrovanaOsoba.Item is string) {
                                                if ((string)PodaniRpdp1[i].OsetrovanaOsoba.Item != "") {
                                                    string type = "OsetrovanaOsoba/RodneCislo";
                                                    data = (string)PodaniRpdp1[i].OsetrovanaOsoba.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            if (PodaniRpdp1[i].OsetrovanaOsoba.Item is DateTime) {
                                                if (PodaniRpdp1[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "OsetrovanaOsoba/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniRpdp1[i].OsetrovanaOsoba.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // Item is a choice selected by ItemElementName of
                                    // ItemChoiceType. InkurabilniStav and NavazujiciRozhodnuti are
                                    // written through Item.ToString under their own names;
                                    // Hospitalizace is cast to HospitalizaceType and yields two
                                    // rows. Other element names write nothing.
                                    if (PodaniRpdp1[i].Item != null) {
                                        // The value stored for InkurabilniStav is whatever Item
                                        // prints, so its text depends on Item's runtime type.
                                        if (PodaniRpdp1[i].ItemElementName == ItemChoiceType.InkurabilniStav) {
                                            string type = "InkurabilniStav";
                                            data = PodaniRpdp1[i].Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        // NavazujiciRozhodnuti is stored as the text of Item as
                                        // well, under its own key.
                                        if (PodaniRpdp1[i].ItemElementName == ItemChoiceType.NavazujiciRozhodnuti) {
                                            string type = "NavazujiciRozhodnuti";
                                            data = PodaniRpdp1[i].Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        // The Hospitalizace case writes a start and an end date
                                        // under Hospitalizace/DatumOd and Hospitalizace/DatumDo.
                                        if (PodaniRpdp1[i].ItemElementName == ItemChoiceType.Hospitalizace) {
                                            HospitalizaceType HospitalizaceRpdp1;
                                            HospitalizaceRpdp1 = new HospitalizaceType();
                                            // The cast relies on ItemElementName and Item
                                            // agreeing: with Hospitalizace selected, Item has to
                                            // be a HospitalizaceType or the cast throws and the
                                            // rest of the reply is not processed.
                                            HospitalizaceRpdp1 = (HospitalizaceType)PodaniRpdp1[i].Item;
                                            string type = "Hospitalizace/DatumOd";
                                            // These two dates get no MinValue test; both are
                                            // written as yyyy-MM-dd.
                                            data = HospitalizaceRpdp1.DatumOd.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                            type = "Hospitalizace/DatumDo";
                                            data = HospitalizaceRpdp1.DatumDo.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // DatumOd is written as a date without time unless the
                                    // MinValue text test matches.
                                    if (PodaniRpdp1[i].DatumOd != null) {
                                        if (PodaniRpdp1[i].DatumOd.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumOd";
                                            DateTime data2 = PodaniRpdp1[i].DatumOd;
                                            data = data2.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Rpdp2 block: typ_podani Rpdp2. Same steps as Rpdp1 without the choice Item,
                    // ending with the end date DatumDo.
                    if (odpoved_data.PodaniRpdp2 != null) {
                        PodaniRpdp2NahledType[] PodaniRpdp2 = new PodaniRpdp2NahledType[odpoved_data.PodaniRpdp2.Length];
                        PodaniRpdp2 = odpoved_data.PodaniRpdp2;

                        // One pass per Rpdp2 submission, in array order.
                        for (int i = 0; i < PodaniRpdp2.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one by id_podani, not limited to Rpdp2 rows.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniRpdp2[i].IdPodani);
                            // Null or DBNull means the id is new.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two with the label Rpdp2.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniRpdp2[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniRpdp2[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpdp2[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // Must match the Rpdp2 insert's typ_podani literal.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpdp2");

                                // A returned value skips the submission and its details.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // Header insert with typ_podani Rpdp2 and the shared column
                                    // list.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniRpdp2[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpdp2");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniRpdp2[i].IdPodani);
                                    // opravne stored as text.
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniRpdp2[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniRpdp2[i].DatumVystaveni);
                                    // Receipt time text, same pattern as the lookup.
                                    string datum_prijeti = $"{PodaniRpdp2[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpdp2[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // Local write time text.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Header row first, details after.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniRpdp2[i].LekarVystavil.JmenoLekare != null && PodaniRpdp2[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key, shared across blocks.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniRpdp2[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    if (PodaniRpdp2[i].LekarVystavil.NazevPzs != null && PodaniRpdp2[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniRpdp2[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts written individually; none when AdresaIcpe is
                                    // null.
                                    if (PodaniRpdp2[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniRpdp2[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // CasZmeny skipped only when the MinValue text test matches.
                                    if (PodaniRpdp2[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniRpdp2[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniRpdp2[i].StavZpracovani.CasZmeny;
                                            // Colon-separated time, as in Pdp.
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    if (PodaniRpdp2[i].StavZpracovani.Poznamka != null && PodaniRpdp2[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniRpdp2[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing here.
                                    if (PodaniRpdp2[i].StavZpracovani.StavPodani != null && PodaniRpdp2[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniRpdp2[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // OsetrovanaOsoba keys, written only for present values.
                                    if (PodaniRpdp2[i].OsetrovanaOsoba != null) {
                                        if (PodaniRpdp2[i].OsetrovanaOsoba.Jmeno != null && PodaniRpdp2[i].OsetrovanaOsoba.Jmeno != "") {
                                            string type = "OsetrovanaOsoba/Jmeno";
                                            data = PodaniRpdp2[i].OsetrovanaOsoba.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpdp2[i].OsetrovanaOsoba.Prijmeni != null && PodaniRpdp2[i].OsetrovanaOsoba.Prijmeni != "") {
                                            string type = "OsetrovanaOsoba/Prijmeni";
                                            data = PodaniRpdp2[i].OsetrovanaOsoba.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Birth number or birth date, chosen by the runtime type
                                        // of Item.
                                        if (PodaniRpdp2[i].OsetrovanaOsoba.Item != null) {
                                            if (PodaniRpdp2[i].OsetrovanaOsoba.Item is string) {
                                                if ((string)PodaniRpdp2[i].OsetrovanaOsoba.Item != "") {
                                                    string type = "OsetrovanaOsoba/RodneCislo";
                                                    data = (string)PodaniRpdp2[i].OsetrovanaOsoba.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                            if (PodaniRpdp2[i].OsetrovanaOsoba.Item is DateTime) {
                                                if (PodaniRpdp2[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "OsetrovanaOsoba/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniRpdp2[i].OsetrovanaOsoba.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // DatumDo is written as yyyy-MM-dd unless the MinValue text
                                    // test matches.
                                    if (PodaniRpdp2[i].DatumDo != null) {
                                        if (PodaniRpdp2[i].DatumDo.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumDo";
                                            data = PodaniRpdp2[i].DatumDo.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Rpop1 block: typ_podani Rpop1. Same steps again, ending with DatumOd and the
                    // single care detail in UdajeOsetrovaniPece.
                    if (odpoved_data.PodaniRpop1 != null) {
                        PodaniRpop1NahledType[] PodaniRpop1 = new PodaniRpop1NahledType[odpoved_data.PodaniRpop1.Length];
                        PodaniRpop1 = odpoved_data.PodaniRpop1;

                        // One pass per Rpop1 submission.
                        for (int i = 0; i < PodaniRpop1.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one by id_podani across all kinds.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniRpop1[i].IdPodani);
                            // Null or DBNull lets the submission continue.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two with the label Rpop1.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniRpop1[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniRpop1[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpop1[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // Must match the typ_podani the Rpop1 insert writes.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpop1");

                                // Any returned value skips the submission.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // Header insert with typ_podani Rpop1.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniRpop1[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpop1");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniRpop1[i].IdPodani);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniRpop1[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniRpop1[i].DatumVystaveni);
                                    // Receipt time text in the shared pattern.
                                    string datum_prijeti = $"{PodaniRpop1[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpop1[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // Local write time text.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Header written before the details below.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniRpop1[i].LekarVystavil.JmenoLekare != null && PodaniRpop1[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniRpop1[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    if (PodaniRpop1[i].LekarVystavil.NazevPzs != null && PodaniRpop1[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniRpop1[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts, each only when present.
                                    if (PodaniRpop1[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniRpop1[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // CasZmeny skipped on the MinValue text match, otherwise
                                    // written with colons.
                                    if (PodaniRpop1[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniRpop1[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniRpop1[i].StavZpracovani.CasZmeny;
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    if (PodaniRpop1[i].StavZpracovani.Poznamka != null && PodaniRpop1[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniRpop1[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing.
                                    if (PodaniRpop1[i].StavZpracovani.StavPodani != null && PodaniRpop1[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniRpop1[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // OsetrovanaOsoba keys for present values only.
                                    if (PodaniRpop1[i].OsetrovanaOsoba != null) {
                                        if (PodaniRpop1[i].OsetrovanaOsoba.Jmeno != null && PodaniRpop1[i].OsetrovanaOsoba.Jmeno != "") {
                                            string type = "OsetrovanaOsoba/Jmeno";
                                            data = PodaniRpop1[i].OsetrovanaOsoba.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpop1[i].OsetrovanaOsoba.Prijmeni != null && PodaniRpop1[i].OsetrovanaOsoba.Prijmeni != "") {
                                            string type = "OsetrovanaOsoba/Prijmeni";
                                            data = PodaniRpop1[i].OsetrovanaOsoba.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Birth number or birth date by runtime type.
                                        if (PodaniRpop1[i].OsetrovanaOsoba.Item != null) {
                                            if (PodaniRpop1[i].OsetrovanaOsoba.Item is string) {
                                                if ((string)PodaniRpop1[i].OsetrovanaOsoba.Item != "") {
                                                    string type = "OsetrovanaOsoba/RodneCislo";
                                                    data = (string)PodaniRpop1[i].OsetrovanaOsoba.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            if (PodaniRpop1[i].OsetrovanaOsoba.Item is DateTime) {
                                                if (PodaniRpop1[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "OsetrovanaOsoba/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniRpop1[i].OsetrovanaOsoba.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // DatumOd written as a date unless the MinValue text test
                                    // matches.
                                    if (PodaniRpop1[i].DatumOd != null) {
                                        if (PodaniRpop1[i].DatumOd.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumOd";
                                            DateTime data2 = PodaniRpop1[i].DatumOd;
                                            data = data2.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }

                                    // UdajeOsetrovaniPece carries one value selected by
                                    // ItemElementName of ItemChoiceType1. The key is the element
                                    // name prefixed with UdajeOsetrovaniPece/, and the value is
                                    // Item's ToString; nothing is written when UdajeOsetrovaniPece
                                    // is null.
                                    if (PodaniRpop1[i].UdajeOsetrovaniPece != null) {
                                        // NarizenaKarantena case, stored under the prefixed key.
                                        if (PodaniRpop1[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NarizenaKarantena) {
                                            string type = "UdajeOsetrovaniPece/NarizenaKarantena";
                                            data = PodaniRpop1[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        // NemuzePecovatODite case, stored under the prefixed key.
                                        if (PodaniRpop1[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NemuzePecovatODite) {
                                            string type = "UdajeOsetrovaniPece/NemuzePecovatODite";
                                            data = PodaniRpop1[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        // Onemocnela case, stored under the prefixed key.
                                        if (PodaniRpop1[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.Onemocnela) {
                                            string type = "UdajeOsetrovaniPece/Onemocnela";
                                            data = PodaniRpop1[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Rpop2 block: typ_podani Rpop2. It writes both DatumOd and DatumDo before the
                    // person, then the care detail.
                    if (odpoved_data.PodaniRpop2 != null) {
                        PodaniRpop2NahledType[] PodaniRpop2 = new PodaniRpop2NahledType[odpoved_data.PodaniRpop2.Length];
                        PodaniRpop2 = odpoved_data.PodaniRpop2;

                        // One pass per Rpop2 submission.
                        for (int i = 0; i < PodaniRpop2.Length; i++) {
                            // naheldat id_podani ve stavajici databazi
                            string sql = @"SELECT id_podani FROM ednp_odpoved WHERE id_podani = @id_podani";
                            // Lookup one by id_podani across all kinds.
                            AlriDor.Data.ParametryPrikazu kontrolaParametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrolaParametry, "id_podani", DbType.String, PodaniRpop2[i].IdPodani);
                            // Null or DBNull lets the submission continue.
                            var pocetRadku = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql, kontrolaParametry);

                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku == null || pocetRadku == DBNull.Value) {

                                // naheldat id_podani ve stavajici databazi, jestli uz tam neni vlozene stejne podani
                                string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                                // Lookup two with the label Rpop2.
                                AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PodaniRpop2[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PodaniRpop2[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpop2[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}");
                                // Must match the Rpop2 insert's typ_podani.
                                AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpop2");

                                // A returned value skips the submission.
                                var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                                // pokud dane podani v datbazi neexistuje provede se vlozeni
                                if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                    // UPDATE DB
                                    string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, id_podani, opravne, datum_vystaveni, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @id_podani, @opravne, @datum_vystaveni, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                    // Header insert with typ_podani Rpop2.
                                    ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PodaniRpop2[i].CisloRozhodnuti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpop2");
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani", DbType.String, PodaniRpop2[i].IdPodani);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "opravne", DbType.String, PodaniRpop2[i].OpravnePodani.ToString());
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_vystaveni", DbType.DateTime, PodaniRpop2[i].DatumVystaveni);
                                    // Receipt time text for the row.
                                    string datum_prijeti = $"{PodaniRpop2[i].DatumPrijeti.ToString("yyyy-MM-dd")}T{PodaniRpop2[i].DatumPrijeti.ToString("HH:mm:ss.fffff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.String, datum_prijeti);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                    // Local write time text.
                                    string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                    AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                    // Header written before details.
                                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                    string data = "";
                                    // Lekar vystavil podani
                                    if (PodaniRpop2[i].LekarVystavil.JmenoLekare != null && PodaniRpop2[i].LekarVystavil.JmenoLekare != "") {
                                        // Doctor name key.
                                        string type = "LekarVystavil/JmenoLekare";
                                        data = PodaniRpop2[i].LekarVystavil.JmenoLekare;
                                        UlozEdnpData(type, data);
                                    }

                                    if (PodaniRpop2[i].LekarVystavil.NazevPzs != null && PodaniRpop2[i].LekarVystavil.NazevPzs != "") {
                                        string type = "LekarVystavil/NazevPzs";
                                        data = PodaniRpop2[i].LekarVystavil.NazevPzs;
                                        UlozEdnpData(type, data);
                                    }
                                    // Address parts, each only when present.
                                    if (PodaniRpop2[i].LekarVystavil.AdresaIcpe != null) {
                                        AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                        AdresaIcpe = PodaniRpop2[i].LekarVystavil.AdresaIcpe;
                                        if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                            data = AdresaIcpe.CisloOrientacni;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                            string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                            data = AdresaIcpe.CisloPopisne;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                            string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                            data = AdresaIcpe.KodStatu;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                            string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                            data = AdresaIcpe.NazevObce;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                            string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                            data = AdresaIcpe.PostovniSmerovaciCislo;
                                            UlozEdnpData(type, data);
                                        }
                                        if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                            string type = "LekarVystavil/AdresaIcpe/Ulice";
                                            data = AdresaIcpe.Ulice;
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // CasZmeny skipped on the MinValue text match.
                                    if (PodaniRpop2[i].StavZpracovani.CasZmeny != null) {
                                        if (PodaniRpop2[i].StavZpracovani.CasZmeny.ToString() != "01.01.0001 0:00:00") {
                                            string type = "StavZpracovani/CasZmeny";
                                            var dataNew = PodaniRpop2[i].StavZpracovani.CasZmeny;
                                            data = dataNew.ToString("yyyy-MM-dd") + "T" + dataNew.ToString("HH:mm:ss.fffff");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    if (PodaniRpop2[i].StavZpracovani.Poznamka != null && PodaniRpop2[i].StavZpracovani.Poznamka != "") {
                                        string type = "StavZpracovani/Poznamka";
                                        data = PodaniRpop2[i].StavZpracovani.Poznamka;
                                        UlozEdnpData(type, data);
                                    }
                                    // An empty StavPodani writes nothing.
                                    if (PodaniRpop2[i].StavZpracovani.StavPodani != null && PodaniRpop2[i].StavZpracovani.StavPodani != "") {
                                        string type = "StavZpracovani/StavPodani";
                                        data = PodaniRpop2[i].StavZpracovani.StavPodani;
                                        UlozEdnpData(type, data);
                                    }
                                    // Start date, written unless the MinValue text test matches.
                                    if (PodaniRpop2[i].DatumOd != null) {
                                        if (PodaniRpop2[i].DatumOd.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumOd";
                                            data = PodaniRpop2[i].DatumOd.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // End date, with the same test.
                                    if (PodaniRpop2[i].DatumDo != null) {
                                        if (PodaniRpop2[i].DatumDo.ToString() != "01.01.0001 0:00:00") {
                                            string type = "DatumDo";
                                            data = PodaniRpop2[i].DatumDo.ToString("yyyy-MM-dd");
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                    // OsetrovanaOsoba keys for present values.
                                    if (PodaniRpop2[i].OsetrovanaOsoba != null) {
                                        if (PodaniRpop2[i].OsetrovanaOsoba.Jmeno != null && PodaniRpop2[i].OsetrovanaOsoba.Jmeno != "") {
                                            string type = "OsetrovanaOsoba/Jmeno";
                                            data = PodaniRpop2[i].OsetrovanaOsoba.Jmeno;
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpop2[i].OsetrovanaOsoba.Prijmeni != null && PodaniRpop2[i].OsetrovanaOsoba.Prijmeni != "") {
                                            string type = "OsetrovanaOsoba/Prijmeni";
                                            data = PodaniRpop2[i].OsetrovanaOsoba.Prijmeni;
                                            UlozEdnpData(type, data);
                                        }
                                        // Birth number or birth date by runtime type.
                                        if (PodaniRpop2[i].OsetrovanaOsoba.Item != null) {
                                            if (PodaniRpop2[i].OsetrovanaOsoba.Item is string) {
                                                if ((string)PodaniRpop2[i].OsetrovanaOsoba.Item != "") {
                                                    string type = "OsetrovanaOsoba/RodneCislo";
                                                    data = (string)PodaniRpop2[i].OsetrovanaOsoba.Item;
                                                    UlozEdnpData(type, data);
                                                }
                                            }

                                            if (PodaniRpop2[i].OsetrovanaOsoba.Item is DateTime) {
                                                if (PodaniRpop2[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                    string type = "OsetrovanaOsoba/DatumNarozeni";
                                                    DateTime data2 = (DateTime)PodaniRpop2[i].OsetrovanaOsoba.Item;
                                                    data = data2.ToString("yyyy-MM-dd");
                                                    UlozEdnpData(type, data);
                                                }
                                            }
                                        }
                                    }
                                    // In this block the care keys are written without the
                                    // UdajeOsetrovaniPece/ prefix, so Rpop2 rows store
                                    // NarizenaKarantena, NemuzePecovatODite or Onemocnela as bare
                                    // keys.
                                    if (PodaniRpop2[i].UdajeOsetrovaniPece != null) {
                                        // Each element name writes its own key with Item's
                                        // ToString as the value.
                                        if (PodaniRpop2[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NarizenaKarantena) {
                                            string type = "NarizenaKarantena";
                                            data = PodaniRpop2[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpop2[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NemuzePecovatODite) {
                                            string type = "NemuzePecovatODite";
                                            data = PodaniRpop2[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                        if (PodaniRpop2[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.Onemocnela) {
                                            string type = "Onemocnela";
                                            data = PodaniRpop2[i].UdajeOsetrovaniPece.Item.ToString();
                                            UlozEdnpData(type, data);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Case blocks: these entries have no id_podani, so only the second lookup
                    // runs, keyed on the paper submission date in place of a receipt time. Their
                    // header insert also has a shorter column list.
                    if (odpoved_data.PripadRpdp != null) {
                        PripadRpdpNahledType[] PripadRpdp = new PripadRpdpNahledType[odpoved_data.PripadRpdp.Length];
                        PripadRpdp = odpoved_data.PripadRpdp;

                        // Each case is checked and written before the next, so repeats within the
                        // array are caught.
                        for (int i = 0; i < PripadRpdp.Length; i++) {
                            // naheldat podani ve stavajici databazi
                            string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                            // The lookup uses decision number, date text and type, as in lookup
                            // two of the submission blocks.
                            AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PripadRpdp[i].CisloRozhodnuti);
                            // The date text is built from DatumPapirovehoPodani with the same
                            // yyyy-MM-dd, T, HH:mm:ss.fffff pattern.
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PripadRpdp[i].DatumPapirovehoPodani.ToString("yyyy-MM-dd")}T{PripadRpdp[i].DatumPapirovehoPodani.ToString("HH:mm:ss.fffff")}");
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpdp1");

                            // A null or DBNull result is the only outcome that leads to an insert.
                            var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {

                                // UPDATE DB
                                string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                // This insert supplies no id_podani, opravne or datum_vystaveni;
                                // id_odpovedi is again left to InsertWithSerial.
                                ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                // Employer identifier from the reply header.
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PripadRpdp[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpdp");
                                // Here datum_prijeti is bound as DbType.DateTime from
                                // DatumPapirovehoPodani, not as formatted text.
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.DateTime, PripadRpdp[i].DatumPapirovehoPodani);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                // The caller's submission id links the case row to this call.
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                // Local write time text with colon-separated milliseconds.
                                string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                // Header row first; the case details follow directly.
                                AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                // data is overwritten by each detail below.
                                string data = "";
                                // Lekar vystavil podani
                                if (PripadRpdp[i].LekarVystavil.JmenoLekare != null && PripadRpdp[i].LekarVystavil.JmenoLekare != "") {
                                    // Doctor name key, as in the submission blocks.
                                    string type = "LekarVystavil/JmenoLekare";
                                    data = PripadRpdp[i].LekarVystavil.JmenoLekare;
                                    UlozEdnpData(type, data);
                                }

                                if (PripadRpdp[i].LekarVystavil.NazevPzs != null && PripadRpdp[i].LekarVystavil.NazevPzs != "") {
                                    string type = "LekarVystavil/NazevPzs";
                                    data = PripadRpdp[i].LekarVystavil.NazevPzs;
                                    UlozEdnpData(type, data);
                                }
                                // Address parts written one by one; none when AdresaIcpe is null.
                                if (PripadRpdp[i].LekarVystavil.AdresaIcpe != null) {
                                    AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                    AdresaIcpe = PripadRpdp[i].LekarVystavil.AdresaIcpe;
                                    if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                        string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                        data = AdresaIcpe.CisloOrientacni;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                        string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                        data = AdresaIcpe.CisloPopisne;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                        string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                        data = AdresaIcpe.KodStatu;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                        string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                        data = AdresaIcpe.NazevObce;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                        string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                        data = AdresaIcpe.PostovniSmerovaciCislo;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                        string type = "LekarVystavil/AdresaIcpe/Ulice";
                                        data = AdresaIcpe.Ulice;
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // Case state is stored as text when non-empty.
                                if (PripadRpdp[i].StavPripadu != null && PripadRpdp[i].StavPripadu != "") {
                                    string type = "StavPripadu";
                                    data = PripadRpdp[i].StavPripadu;
                                    UlozEdnpData(type, data);
                                }
                                // Case start date, skipped on the MinValue text match.
                                if (PripadRpdp[i].DatumOd != null) {
                                    if (PripadRpdp[i].DatumOd.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumOd";
                                        DateTime data2 = PripadRpdp[i].DatumOd;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // Case end date, with the same test.
                                if (PripadRpdp[i].DatumDo != null) {
                                    if (PripadRpdp[i].DatumDo.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumDo";
                                        DateTime data2 = PripadRpdp[i].DatumDo;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // OsetrovanaOsoba keys, only for present values.
                                if (PripadRpdp[i].OsetrovanaOsoba != null) {
                                    if (PripadRpdp[i].OsetrovanaOsoba.Jmeno != null && PripadRpdp[i].OsetrovanaOsoba.Jmeno != "") {
                                        string type = "OsetrovanaOsoba/Jmeno";
                                        data = PripadRpdp[i].OsetrovanaOsoba.Jmeno;
                                        UlozEdnpData(type, data);
                                    }
                                    if (PripadRpdp[i].OsetrovanaOsoba.Prijmeni != null && PripadRpdp[i].OsetrovanaOsoba.Prijmeni != "") {
                                        string type = "OsetrovanaOsoba/Prijmeni";
                                        data = PripadRpdp[i].OsetrovanaOsoba.Prijmeni;
                                        UlozEdnpData(type, data);
                                    }
                                    // Birth number or birth date by runtime type.
                                    if (PripadRpdp[i].OsetrovanaOsoba.Item != null) {
                                        if (PripadRpdp[i].OsetrovanaOsoba.Item is string) {
                                            if ((string)PripadRpdp[i].OsetrovanaOsoba.Item != "") {
                                                string type = "OsetrovanaOsoba/RodneCislo";
                                                data = (string)PripadRpdp[i].OsetrovanaOsoba.Item;
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                        if (PripadRpdp[i].OsetrovanaOsoba.Item is DateTime) {
                                            if (PripadRpdp[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                string type = "OsetrovanaOsoba/DatumNarozeni";
                                                DateTime data2 = (DateTime)PripadRpdp[i].OsetrovanaOsoba.Item;
                                                data = data2.ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                    }
                                }
                                // Every stay in Hospitalizace adds a DatumOd row and then a
                                // DatumDo row, with no MinValue test; an empty array adds none,
                                // and three stays add six rows.
                                if (PripadRpdp[i].Hospitalizace != null) {
                                    HospitalizaceType[] Hosp = new HospitalizaceType[PripadRpdp[i].Hospitalizace.Length];
                                    Hosp = PripadRpdp[i].Hospitalizace;
                                    string type = "Hospitalizace/DatumOd";
                                    // Each stay is written in array order, start date before end
                                    // date.
                                    foreach (var item2 in Hosp) {
                                        type = "Hospitalizace/DatumOd";
                                        data = item2.DatumOd.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                        type = "Hospitalizace/DatumDo";
                                        data = item2.DatumDo.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // TrvaniKeDni written as a date unless the MinValue text test
                                // matches.
                                if (PripadRpdp[i].TrvaniKeDni != null) {
                                    if (PripadRpdp[i].TrvaniKeDni.ToString() != "01.01.0001 0:00:00") {
                                        string type = "TrvaniKeDni";
                                        DateTime data2 = PripadRpdp[i].TrvaniKeDni;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // DatumStorna written as a date unless the MinValue text test
                                // matches.
                                if (PripadRpdp[i].DatumStorna != null) {
                                    if (PripadRpdp[i].DatumStorna.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumStorna";
                                        DateTime data2 = PripadRpdp[i].DatumStorna;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                            }
                        }
                    }

                    // Second case block: same steps as the one above, plus the care detail in
                    // UdajeOsetrovaniPece at the end.
                    if (odpoved_data.PripadRpop != null) {
                        PripadRpopNahledType[] PripadRpop = new PripadRpopNahledType[odpoved_data.PripadRpop.Length];
                        PripadRpop = odpoved_data.PripadRpop;

                        // Each case checked and written before the next.
                        for (int i = 0; i < PripadRpop.Length; i++) {
                            // naheldat podani ve stavajici databazi
                            string sql_kontrola = @"SELECT * FROM ednp_odpoved WHERE cislo_rozhodnuti = @cislo_rozhodnuti AND datum_prijeti = @datum_prijeti AND typ_podani = @typ_podani";
                            // Lookup by decision number, date text and type.
                            AlriDor.Data.ParametryPrikazu kontrola_parametry = new AlriDor.Data.ParametryPrikazu();
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "cislo_rozhodnuti", DbType.String, PripadRpop[i].CisloRozhodnuti);
                            // Date text from DatumPapirovehoPodani in the shared pattern.
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "datum_prijeti", DbType.String, $"{PripadRpop[i].DatumPapirovehoPodani.ToString("yyyy-MM-dd")}T{PripadRpop[i].DatumPapirovehoPodani.ToString("HH:mm:ss.fffff")}");
                            AlriDor.Data.SqlPrikaz.AddInParametr(kontrola_parametry, "typ_podani", DbType.String, "Rpop");

                            // Only null or DBNull leads to an insert.
                            var pocetRadku_kontrola = AlriDor.Data.SqlPrikaz.ExecuteScalar(sql_kontrola, kontrola_parametry);
                            // pokud dane podani v datbazi neexistuje provede se vlozeni
                            if (pocetRadku_kontrola == null || pocetRadku_kontrola == DBNull.Value) {
                                // UPDATE DB
                                string sqlInsert = "INSERT INTO ednp_odpoved (id_odpovedi, varsymb_podniku, cislo_rozhodnuti, status_kod, status_popis, typ_podani, datum_prijeti, zpracovano, id_podani_nase, zapsano)VALUES ({0}, @varsymb_podniku, @cislo_rozhodnuti, @status_kod, @status_popis, @typ_podani, @datum_prijeti, @zpracovano, @id_podani_nase, @zapsano)";
                                // Shorter insert without id_podani, opravne or datum_vystaveni.
                                ParametryPrikazu parametryInsert = new ParametryPrikazu();
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "varsymb_podniku", DbType.String, odpoved.Zamestnavatel.VS);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "cislo_rozhodnuti", DbType.String, PripadRpop[i].CisloRozhodnuti);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_kod", DbType.String, err_kod);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "status_popis", DbType.String, err_popis);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "typ_podani", DbType.String, "Rpdp");
                                // datum_prijeti bound as DbType.DateTime from the paper submission
                                // date.
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "datum_prijeti", DbType.DateTime, PripadRpop[i].DatumPapirovehoPodani);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zpracovano", DbType.Int16, 0);
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "id_podani_nase", DbType.String, idPodani);
                                // Local write time text.
                                string zapsano = $"{DateTime.Now.ToString("yyyy-MM-dd")} {DateTime.Now.ToString("HH:mm:ss:fff")}";
                                AlriDor.Data.SqlPrikaz.AddInParametr(parametryInsert, "zapsano", DbType.String, zapsano);
                                // Header row written before the details.
                                AlriDor.Data.SqlPrikaz.InsertWithSerial(sqlInsert, "ednp_odpoved", "id_odpovedi", ref parametryInsert, true);
                                string data = "";
                                // Lekar vystavil podani
                                if (PripadRpop[i].LekarVystavil.JmenoLekare != null && PripadRpop[i].LekarVystavil.JmenoLekare != "") {
                                    // Doctor name key.
                                    string type = "LekarVystavil/JmenoLekare";
                                    data = PripadRpop[i].LekarVystavil.JmenoLekare;
                                    UlozEdnpData(type, data);
                                }

                                if (PripadRpop[i].LekarVystavil.NazevPzs != null && PripadRpop[i].LekarVystavil.NazevPzs != "") {
                                    string type = "LekarVystavil/NazevPzs";
                                    data = PripadRpop[i].LekarVystavil.NazevPzs;
                                    UlozEdnpData(type, data);
                                }
                                // Address parts, each only when present.
                                if (PripadRpop[i].LekarVystavil.AdresaIcpe != null) {
                                    AdresaIcpeType AdresaIcpe = new AdresaIcpeType();
                                    AdresaIcpe = PripadRpop[i].LekarVystavil.AdresaIcpe;
                                    if (AdresaIcpe.CisloOrientacni != null && AdresaIcpe.CisloOrientacni != "") {
                                        string type = "LekarVystavil/AdresaIcpe/CisloOrientacni";
                                        data = AdresaIcpe.CisloOrientacni;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.CisloPopisne != null && AdresaIcpe.CisloPopisne != "") {
                                        string type = "LekarVystavil/AdresaIcpe/CisloPopisne";
                                        data = AdresaIcpe.CisloPopisne;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.KodStatu != null && AdresaIcpe.KodStatu != "") {
                                        string type = "LekarVystavil/AdresaIcpe/KodStatu";
                                        data = AdresaIcpe.KodStatu;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.NazevObce != null && AdresaIcpe.NazevObce != "") {
                                        string type = "LekarVystavil/AdresaIcpe/NazevObce";
                                        data = AdresaIcpe.NazevObce;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.PostovniSmerovaciCislo != null && AdresaIcpe.PostovniSmerovaciCislo != "") {
                                        string type = "LekarVystavil/AdresaIcpe/PostovniSmerovaciCislo";
                                        data = AdresaIcpe.PostovniSmerovaciCislo;
                                        UlozEdnpData(type, data);
                                    }
                                    if (AdresaIcpe.Ulice != null && AdresaIcpe.Ulice != "") {
                                        string type = "LekarVystavil/AdresaIcpe/Ulice";
                                        data = AdresaIcpe.Ulice;
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // Case state stored when non-empty.
                                if (PripadRpop[i].StavPripadu != null && PripadRpop[i].StavPripadu != "") {
                                    string type = "StavPripadu";
                                    data = PripadRpop[i].StavPripadu;
                                    UlozEdnpData(type, data);
                                }
                                // Start date with the MinValue text test.
                                if (PripadRpop[i].DatumOd != null) {
                                    if (PripadRpop[i].DatumOd.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumOd";
                                        DateTime data2 = PripadRpop[i].DatumOd;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                if (PripadRpop[i].DatumDo != null) {
                                    if (PripadRpop[i].DatumDo.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumDo";
                                        DateTime data2 = PripadRpop[i].DatumDo;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // OsetrovanaOsoba keys for present values.
                                if (PripadRpop[i].OsetrovanaOsoba != null) {
                                    if (PripadRpop[i].OsetrovanaOsoba.Jmeno != null && PripadRpop[i].OsetrovanaOsoba.Jmeno != "") {
                                        string type = "OsetrovanaOsoba/Jmeno";
                                        data = PripadRpop[i].OsetrovanaOsoba.Jmeno;
                                        UlozEdnpData(type, data);
                                    }
                                    if (PripadRpop[i].OsetrovanaOsoba.Prijmeni != null && PripadRpop[i].OsetrovanaOsoba.Prijmeni != "") {
                                        string type = "OsetrovanaOsoba/Prijmeni";
                                        data = PripadRpop[i].OsetrovanaOsoba.Prijmeni;
                                        UlozEdnpData(type, data);
                                    }
                                    // Birth number or birth date by runtime type; the date is cast
                                    // and formatted in one step.
                                    if (PripadRpop[i].OsetrovanaOsoba.Item != null) {
                                        if (PripadRpop[i].OsetrovanaOsoba.Item is string) {
                                            if ((string)PripadRpop[i].OsetrovanaOsoba.Item != "") {
                                                string type = "OsetrovanaOsoba/RodneCislo";
                                                data = (string)PripadRpop[i].OsetrovanaOsoba.Item;
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                        if (PripadRpop[i].OsetrovanaOsoba.Item is DateTime) {
                                            if (PripadRpop[i].OsetrovanaOsoba.Item.ToString() != "01.01.0001 0:00:00") {
                                                string type = "OsetrovanaOsoba/DatumNarozeni";
                                                data = ((DateTime)PripadRpop[i].OsetrovanaOsoba.Item).ToString("yyyy-MM-dd");
                                                UlozEdnpData(type, data);
                                            }
                                        }
                                    }
                                }
                                // Each stay adds a start and an end row, in array order, with no
                                // MinValue test.
                                if (PripadRpop[i].Hospitalizace != null) {
                                    HospitalizaceType[] hosp = new HospitalizaceType[PripadRpop[i].Hospitalizace.Length];
                                    hosp = PripadRpop[i].Hospitalizace;
                                    string type = "Hospitalizace/DatumOd";
                                    // Start date written before end date for every stay.
                                    foreach (var hospItem in hosp) {
                                        type = "Hospitalizace/DatumOd";
                                        data = hospItem.DatumOd.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                        type = "Hospitalizace/DatumDo";
                                        data = hospItem.DatumDo.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // TrvaniKeDni with the MinValue text test.
                                if (PripadRpop[i].TrvaniKeDni != null) {
                                    if (PripadRpop[i].TrvaniKeDni.ToString() != "01.01.0001 0:00:00") {
                                        string type = "TrvaniKeDni";
                                        DateTime data2 = PripadRpop[i].TrvaniKeDni;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // DatumStorna with the MinValue text test.
                                if (PripadRpop[i].DatumStorna != null) {
                                    if (PripadRpop[i].DatumStorna.ToString() != "01.01.0001 0:00:00") {
                                        string type = "DatumStorna";
                                        DateTime data2 = PripadRpop[i].DatumStorna;
                                        data = data2.ToString("yyyy-MM-dd");
                                        UlozEdnpData(type, data);
                                    }
                                }
                                // Care detail keyed with the UdajeOsetrovaniPece/ prefix, one key
                                // per element name, value from Item's ToString.
                                if (PripadRpop[i].UdajeOsetrovaniPece != null) {
                                    if (PripadRpop[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NarizenaKarantena) {
                                        string type = "UdajeOsetrovaniPece/NarizenaKarantena";
                                        data = PripadRpop[i].UdajeOsetrovaniPece.Item.ToString();
                                        UlozEdnpData(type, data);
                                    }
                                    if (PripadRpop[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.NemuzePecovatODite) {
                                        string type = "UdajeOsetrovaniPece/NemuzePecovatODite";
                                        data = PripadRpop[i].UdajeOsetrovaniPece.Item.ToString();
                                        UlozEdnpData(type, data);
                                    }
                                    if (PripadRpop[i].UdajeOsetrovaniPece.ItemElementName == ItemChoiceType1.Onemocnela) {
                                        string type = "UdajeOsetrovaniPece/Onemocnela";
                                        data = PripadRpop[i].UdajeOsetrovaniPece.Item.ToString();
                                        UlozEdnpData(type, data);
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // Reached when the entry carried no OdpovedData. err gets the message without
                    // an exclamation mark, processing moves to the next entry, and a later entry
                    // can overwrite it with the HolNp message.
                    err = "Prázdné podání";
                }

            }
        }
        #endregion



    }
}
