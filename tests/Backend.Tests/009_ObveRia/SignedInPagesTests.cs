using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Backend.Tests.ObveRia
{
    /// <summary>Pages of the running portal that do their job for the employee signed in by card.</summary>
    [Collection("Portal")]
    public class SignedInPagesTests
    {
        private readonly PortalFixture _portal;

        public SignedInPagesTests(PortalFixture portal)
        {
            _portal = portal;
        }

        /// <summary>
        /// An employee with a card and the role 2 'Zaměstnanec portálu', which grants the right of the page of the
        /// received documents (69).
        /// </summary>
        private HttpClient SignedInEmployee(int osCislo, string login, string card)
        {
            LoginKartaTests.NewEmployeeWithCard(_portal, osCislo, login, card);
            _portal.Sql(
                "insert into prv_role_cisel (role_id, role1) select 2, 'Zaměstnanec portálu' where not exists (select 1 from prv_role_cisel where role_id = 2);\n" +
                "insert into prtl_role_akce (role_id, akce, stav, dat_od) select 2, 69, 1, '2020-01-01 000000' where not exists (select 1 from prtl_role_akce where role_id = 2);\n" +
                "insert into prv_user_role (role_id, userna, dat_od) values (2, '" + login + "', '2020-01-01 000000');\n");
            HttpClient browser = LoginKartaTests.NewBrowser(_portal);
            Assert.Equal(HttpStatusCode.Found, LoginKartaTests.SwipeCard(browser, card).StatusCode);
            return browser;
        }

        [Fact]
        public void ReceivedDocumentsListTheEmployeesOwnOnly()
        {
            using (HttpClient browser = SignedInEmployee(511, "dokumenty", "1100110011"))
            {
                _portal.Sql(
                    "insert into pracovnici (os_cislo, id_podniku, prijmeni, jmeno) values (512, 1, 'Jiný', 'Karel');\n" +
                    "insert into dok_druhy_prijat (id_druhu, nazev) values ('SML', 'Smlouva');\n" +
                    "insert into dok_prijate (id, os_cislo, typ_dokumentu, datum_prijeti, nazev_soubor, poznamka, sdilene_uloziste, portal) values\n" +
                    " (1, 511, 'SML', '2026-01-05', 'smlouva_511.pdf', 'Pracovní smlouva', '/dokumenty/smlouva_511.pdf', 'p'),\n" +
                    " (2, 512, 'SML', '2026-01-05', 'smlouva_512.pdf', 'Smlouva kolegy', '/dokumenty/smlouva_512.pdf', 'p');\n");

                HttpResponseMessage page = browser.GetAsync("Zamestnanec/DokumentyPrijate.aspx").Result;
                string html = page.Content.ReadAsStringAsync().Result;
                Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                Assert.Contains("smlouva_511.pdf", html);
                Assert.DoesNotContain("smlouva_512.pdf", html);
            }
        }

        [Fact]
        public void ReceivedDocumentFromTheSharedStorageIsDownloaded()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "obsah potvrzení");
            try
            {
                using (HttpClient browser = SignedInEmployee(515, "stahuje", "1500150015"))
                {
                    _portal.Sql(
                        "insert into dok_prijate (id, os_cislo, datum_prijeti, nazev_soubor, sdilene_uloziste, portal) values\n" +
                        " (3, 515, '2026-02-01', 'potvrzeni.txt', '" + file + "', 'p');\n");
                    string form = browser.GetStringAsync("Zamestnanec/DokumentyPrijate.aspx").Result;
                    var fields = Regex.Matches(form, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\"[^>]*value=\"([^\"]*)\"")
                        .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                    fields.Add(Regex.Match(form, "name=\"([^\"]*BTN_stahnout)\"").Groups[1].Value, "Stáhnout");

                    HttpResponseMessage download = browser.PostAsync("Zamestnanec/DokumentyPrijate.aspx", new FormUrlEncodedContent(fields)).Result;
                    Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                    Assert.Equal("potvrzeni.txt", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                    Assert.Equal("obsah potvrzení", download.Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FormForTheDoctorOpensWithItsTextsLocalised()
        {
            // The page translates its controls (WebControlHelper, which names the chart control of
            // System.Web.DataVisualization: the stand-in is beside the portal).
            using (HttpClient browser = SignedInEmployee(513, "lekar", "1300130013"))
            {
                HttpResponseMessage page = browser.GetAsync("Zamestnanec/pf_lekariDO_23.aspx").Result;
                Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                Assert.Contains("id=\"TIB_logo\"", page.Content.ReadAsStringAsync().Result);
            }
        }
    
        [Fact]
        public void ConvertorTurnsAnUploadedWordDocumentIntoText()
        {
            using (HttpClient browser = SignedInEmployee(514, "prevod", "1400140014"))
            {
                string form = browser.GetStringAsync("Dokumenty/Convertor.aspx").Result;
                var post = new MultipartFormDataContent();
                foreach (Match hidden in Regex.Matches(form, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\"[^>]*value=\"([^\"]*)\""))
                    post.Add(new StringContent(WebUtility.HtmlDecode(hidden.Groups[2].Value)), hidden.Groups[1].Value);
                post.Add(new StringContent("ExportTo_button"), "__EVENTTARGET");
                post.Add(new StringContent("txt"), "combo");
                post.Add(new ByteArrayContent(Docx("Pracovní smlouva Jany Novákové")), "RadAsyncUpload1", "smlouva.docx");

                HttpResponseMessage converted = browser.PostAsync("Dokumenty/Convertor.aspx", post).Result;
                Assert.Equal(HttpStatusCode.Found, converted.StatusCode);
                HttpResponseMessage download = browser.GetAsync(converted.Headers.Location).Result;
                Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                Assert.Equal("smlouva.txt", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Equal("Pracovní smlouva Jany Novákové", download.Content.ReadAsStringAsync().Result.Trim());
            }
        }

        private static byte[] Docx(string text)
        {
            using (var output = new MemoryStream())
            {
                using (WordprocessingDocument word = WordprocessingDocument.Create(output, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                    word.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
                return output.ToArray();
            }
        }
    }
}
