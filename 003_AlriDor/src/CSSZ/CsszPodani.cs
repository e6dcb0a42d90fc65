/*
 * Carries a CSSZ submission through its life. SendNewSubmissionD signs and posts it, records the
 * sent message and an epodani row, and stores the gateway's first answer as an 'ack' state.
 * PollTransaction later asks for the office's answer and appends a 'resp' or 'error' state, and
 * AktualniStav reads only the newest state back as text. All three meet through the epodani and
 * epodani_stavy tables, keyed by the gateway's CorrelationID. Polling needs the epodani row,
 * because it reads etype from it to build the message class.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using CSSZ.Submissions;

namespace CSSZ {
    /// <summary>
    /// Electronic submissions to the social security office (CSSZ) through its GovTalk gateway:
    /// a submission is sent (epodani), its answers are polled and kept as states (epodani_stavy,
    /// the message itself in info_blob, use 109). The gateway address comes from the settings
    /// CsszGatewayUrl / CsszGatewayUrlTest, the office's encryption certificate from CsszCertifikat
    /// (a .cer file).
    /// </summary>
    public partial class Cssz {
        /// <summary>
        /// Use code of every info_blob written here, both the sent message and each stored answer.
        /// </summary>
        private const short PouzitiBlob = 109;
        /// <summary>
        /// Chooses the gateway that PollTransaction posts to. It has to match the flag the
        /// submission was sent with, or the poll goes to the other gateway.
        /// </summary>
        private readonly bool _test;
        private readonly int _idPodniku;

        public Cssz(bool test, int idPodniku) {
            _test = test;
            _idPodniku = idPodniku;
        }

        public void Dispose() {
            GC.SuppressFinalize(this);
        }

        /// <summary>Sends a new submission; idPodani is the gateway's CorrelationID of it.</summary>
        public static void SendNewSubmissionD(int idPodniku, string eType, byte[] obsah, string serialNumber, bool testovaci, string nazevSouboru, out string idPodani, string vs10) {
            // With no serial number, the company's first loadable certificate is used, and
            // SelectCert throws if there is none. Otherwise the certificate is looked up by the
            // given value, which may give null.
            X509Certificate2 cert = string.IsNullOrEmpty(serialNumber) ? SelectCert(idPodniku) : HashAndCrypto.GetCertificate(serialNumber, false);
            if (cert == null)
                throw new Exception("Není vybrán certifikát pro podání na ČSSZ.");
            GovTalkSubmission submission = new GovTalkSubmission { Content = obsah };
            submission.Info.eType = eType;
            // The message class is the eType with a prefix: for eType "ABC" it is "CSSZ_ABC".
            // PollTransaction rebuilds it the same way from epodani.etype.
            submission.Info.ClassName = "CSSZ_" + eType;
            submission.Info.VS = vs10;
            string csszCert = AppConfiguration.GetAppSetting<string>("CsszCertifikat", "");
            // Without the CsszCertifikat setting, Recipients stays empty and Encode sends the
            // gzipped content unencrypted, marked encrypted="no".
            if (csszCert != "")
                submission.Recipients = new[] { new X509Certificate2(csszCert) };

            GovTalkResponse ack = Post(submission.Encode(cert), testovaci, out string sent, out string answer);
            // A rejected submission throws before anything is written, so it leaves no epodani row
            // and no state.
            if (ack.Ack.qualifier == "error")
                throw new Exception("ČSSZ podání odmítla: " + ack.Ack.errCode + " " + ack.Ack.errTxt);
            idPodani = ack.Ack.ID;

            int? idBlob = null;
            // Stores the message as sent, as UTF-8 text (code page 65001). idBlob comes back by
            // ref and links the blob to the epodani row.
            SqlPrikaz.SaveTextToInfoBlob(ref idBlob, null, null, PouzitiBlob, null, null, sent, false, 65001, null, "xml");
            ParametryPrikazu pars = new ParametryPrikazu {
                new VelmeZo("id_podani", idPodani), new VelmeZo("id_podniku", idPodniku), new VelmeZo("etype", eType),
                new VelmeZo("var_symbol", DbType.String, vs10), new VelmeZo("nazev_souboru", DbType.String, nazevSouboru), new VelmeZo("testovaci", DbType.Int16, testovaci ? 1 : 0),
                new VelmeZo("datum", DbType.DateTime, DateTime.Now), new VelmeZo("id_info_blob", DbType.Int32, idBlob) };
            SqlPrikaz.ExecuteNonQuery("INSERT INTO epodani (id_podani, id_podniku, etype, var_symbol, nazev_souboru, testovaci, datum, id_info_blob) VALUES (@id_podani, @id_podniku, @etype, @var_symbol, @nazev_souboru, @testovaci, @datum, @id_info_blob)", ref pars);
            UlozStav(idPodani, "ack", answer, null);
        }

        /// <summary>
        /// Asks the gateway for the answer to a submission and stores what came: 'resp' with the
        /// office's processing result, or 'error'. A mere acknowledgement (answer not ready) stores nothing.
        /// </summary>
        public void PollTransaction(string idPodani) {
            // A poll has no content. Encode removes the CSSZ Message for any qualifier other than
            // request, so no signature is made and Encode(null) needs no certificate.
            GovTalkSubmission poll = new GovTalkSubmission { Qualifier = "poll" };
            poll.Info.ID = idPodani;
            poll.Info.ClassName = SqlPrikaz.ExecuteScalarString("SELECT etype FROM epodani WHERE id_podani = @id_podani", new ParametryPrikazu { new VelmeZo("id_podani", idPodani) }, "");
            // If no epodani row exists, the lookup gives "" and the class becomes just "CSSZ_".
            poll.Info.ClassName = "CSSZ_" + poll.Info.ClassName;
            GovTalkResponse r = Post(poll.Encode(null), _test, out _, out string answer);
            // An acknowledgement, meaning the answer is not ready yet, matches neither branch, so
            // the caller polls again later. A response keeps the decoded Data when there is some,
            // else the whole answer.
            if (r.Ack.qualifier == "response")
                UlozStav(idPodani, "resp", r.Data == null ? answer : Encoding.UTF8.GetString(r.Data), null);
            else if (r.Ack.qualifier == "error")
                UlozStav(idPodani, "error", answer, (r.Ack.errCode + " " + r.Ack.errTxt).Trim());
        }

        /// <summary>
        /// Text of the newest state of a submission: "Žádná odpověď" while none came, "Úspěšně
        /// podáno" for an accepted one, else the office's reason (then hasError is set).
        /// </summary>
        public static string AktualniStav(string idPodani, out bool hasError, string jazyk = null) {
            hasError = false;
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("id_podani", idPodani) };
            string typ = null, popis = null;
            int? idBlob = null;
            // Rows are read newest first by id_stavu and only the first is used. With no state at
            // all, typ stays null and the result is "Žádná odpověď".
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT typ_zpravy, popis, id_info_blob FROM epodani_stavy WHERE id_podani = @id_podani ORDER BY id_stavu DESC", pars)) {
                if (dr.Read()) {
                    typ = GetNullOrData.GetString(dr, "typ_zpravy", true);
                    popis = GetNullOrData.GetString(dr, "popis", true);
                    idBlob = GetNullOrData.GetInt32(dr, "id_info_blob");
                }
            }
            // popis of an error state is the gateway's error number and text, as PollTransaction
            // stored them.
            if (typ == "error") {
                hasError = true;
                return "Chyba podání: " + popis;
            }
            if (typ != "resp" || idBlob == null)
                return "Žádná odpověď";

            XmlDocument x = new XmlDocument();
            x.LoadXml(Encoding.UTF8.GetString(SqlPrikaz.LoadByteFromInfoBlob(idBlob.Value)));
            // Matched by local name, so the namespace or prefix of ProcessingResult does not
            // matter. A missing element, or any result other than ERROR, counts as success.
            XmlElement result = x.SelectSingleNode("//*[local-name()='ProcessingResult']") as XmlElement;
            string vysledek = result?.GetAttribute("result") ?? "";
            if (vysledek == "ERROR") {
                hasError = true;
                return "Podání nebylo přijato: " + result.GetAttribute("errMsg");
            }
            return "Úspěšně podáno";
        }

        private static GovTalkResponse Post(byte[] message, bool test, out string sent, out string answer) {
            // The test flag picks the setting; an empty address throws before any request is made.
            string url = AppConfiguration.GetAppSetting<string>(test ? "CsszGatewayUrlTest" : "CsszGatewayUrl", "");
            if (url == "")
                throw new Exception("Není nastavena adresa brány ČSSZ (CsszGatewayUrl).");
            // Encode writes UTF-8 without a byte order mark, so this decoding gives the sent
            // message back as text for the blob.
            sent = Encoding.UTF8.GetString(message);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            using (Stream s = request.GetRequestStream())
                s.Write(message, 0, message.Length);
            // An HTTP error status makes GetResponse throw a WebException, so the caller stores
            // nothing for that attempt.
            using (WebResponse response = request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                answer = sr.ReadToEnd();
            return GovTalkResponse.Parse(answer);
        }

        private static void UlozStav(string idPodani, string typZpravy, string zprava, string popis) {
            int? idBlob = null;
            if (zprava != null)
                SqlPrikaz.SaveTextToInfoBlob(ref idBlob, null, null, PouzitiBlob, null, null, zprava, false, 65001, null, "xml");
            ParametryPrikazu pars = new ParametryPrikazu {
                new VelmeZo("id_podani", idPodani), new VelmeZo("typ_zpravy", typZpravy), new VelmeZo("popis", DbType.String, popis),
                new VelmeZo("datum", DbType.DateTime, DateTime.Now), new VelmeZo("id_info_blob", DbType.Int32, idBlob) };
            // InsertWithSerial supplies id_stavu for {0}. AktualniStav takes the highest id_stavu
            // as the newest state.
            SqlPrikaz.InsertWithSerial("INSERT INTO epodani_stavy (id_stavu, id_podani, typ_zpravy, popis, datum, id_info_blob) VALUES ({0}, @id_podani, @typ_zpravy, @popis, @datum, @id_info_blob)", "epodani_stavy", "id_stavu", ref pars);
        }

        /// <summary>
        /// One detail of the ednp_odpoved row inserted last (UlozDznp writes the row first, then its
        /// details): type is the path of the value in the answer, e.g. "LekarVystavil/JmenoLekare".
        /// </summary>
        private static void UlozEdnpData(string type, string data) {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("typ", DbType.String, type), new VelmeZo("hodnota", DbType.String, data) };
            // The detail joins the row with the highest id_odpovedi, so it has to run after that
            // row's insert with no other insert in between. On an empty ednp_odpoved the id is
            // NULL.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO ednp_odpoved_udaje (id_odpovedi, typ, hodnota) SELECT MAX(id_odpovedi), @typ, @hodnota FROM ednp_odpoved", ref pars);
        }
    }
}
