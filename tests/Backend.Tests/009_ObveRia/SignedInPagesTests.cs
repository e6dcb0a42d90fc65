/*
 * Drives the running portal over HTTP as an employee signed in by card, and checks three things:
 * the received-documents page, a localised form page and the document converter. Each test signs
 * in through SignedInEmployee, seeds rows with the fixture's Sql, then reads or posts pages as a
 * browser would. It scrapes the WebForms state fields and the generated control names from the
 * returned HTML and posts them back. Downloads are checked in the HTTP response, and the upload
 * also in the database, read back over ODBC. The fixture's database is shared across the
 * collection, so each test uses its own employee number, login and card.
 */
using System.Collections.Generic;
using System.Data.Odbc;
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
            // The employee and card come first, because the user-role row inserted below refers to
            // this login.
            LoginKartaTests.NewEmployeeWithCard(_portal, osCislo, login, card);
            // Both role inserts are guarded by not exists, so every test can call this on the
            // shared database. The user's role row is not guarded, so each call needs a login no
            // other test has used.
            _portal.Sql(
                "insert into prv_role_cisel (role_id, role1) select 2, 'Zaměstnanec portálu' where not exists (select 1 from prv_role_cisel where role_id = 2);\n" +
                "insert into prtl_role_akce (role_id, akce, stav, dat_od) select 2, 69, 1, '2020-01-01 000000' where not exists (select 1 from prtl_role_akce where role_id = 2);\n" +
                "insert into prv_user_role (role_id, userna, dat_od) values (2, '" + login + "', '2020-01-01 000000');\n");
            HttpClient browser = LoginKartaTests.NewBrowser(_portal);
            // A redirect (302) from the swipe is taken as a successful sign-in, and the client
            // that made the swipe is returned for the requests that follow.
            Assert.Equal(HttpStatusCode.Found, LoginKartaTests.SwipeCard(browser, card).StatusCode);
            return browser;
        }

        [Fact]
        public void ReceivedDocumentsListTheEmployeesOwnOnly()
        {
            using (HttpClient browser = SignedInEmployee(511, "dokumenty", "1100110011"))
            {
                // Employee 512 and their document give the page another employee's row to leave
                // out. Both documents share type and date, so only the owner tells them apart.
                _portal.Sql(
                    "insert into pracovnici (os_cislo, id_podniku, prijmeni, jmeno) values (512, 1, 'Jiný', 'Karel');\n" +
                    "insert into dok_druhy_prijat (id_druhu, nazev) values ('SML', 'Smlouva');\n" +
                    "insert into dok_prijate (id, os_cislo, typ_dokumentu, datum_prijeti, nazev_soubor, poznamka, sdilene_uloziste, portal) values\n" +
                    " (1, 511, 'SML', '2026-01-05', 'smlouva_511.pdf', 'Pracovní smlouva', '/dokumenty/smlouva_511.pdf', 'p'),\n" +
                    " (2, 512, 'SML', '2026-01-05', 'smlouva_512.pdf', 'Smlouva kolegy', '/dokumenty/smlouva_512.pdf', 'p');\n");

                HttpResponseMessage page = browser.GetAsync("Zamestnanec/DokumentyPrijate.aspx").Result;
                string html = page.Content.ReadAsStringAsync().Result;
                Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                // Both file names are searched in the raw HTML, so the colleague's document must
                // not appear anywhere on the page.
                Assert.Contains("smlouva_511.pdf", html);
                Assert.DoesNotContain("smlouva_512.pdf", html);
            }
        }

        [Fact]
        public void ReceivedDocumentFromTheSharedStorageIsDownloaded()
        {
            // The file sits on local disk and its full path goes into the shared-storage column,
            // so the page has to read it from that path to serve it.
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
                    // The state fields are HTML-encoded in the markup and decoded here, because
                    // FormUrlEncodedContent encodes them again for the post. The pattern expects
                    // type before name, and a repeated field name would make ToDictionary throw.
                    var fields = Regex.Matches(form, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\"[^>]*value=\"([^\"]*)\"")
                        .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                    // The button's full name carries its naming containers' prefixes, so it is
                    // found by its suffix. Posting that name with the button's text is what a
                    // click sends.
                    fields.Add(Regex.Match(form, "name=\"([^\"]*BTN_stahnout)\"").Groups[1].Value, "Stáhnout");

                    HttpResponseMessage download = browser.PostAsync("Zamestnanec/DokumentyPrijate.aspx", new FormUrlEncodedContent(fields)).Result;
                    Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                    // The header's file name may arrive quoted, so double quotes are trimmed
                    // before comparing.
                    Assert.Equal("potvrzeni.txt", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                    Assert.Equal("obsah potvrzení", download.Content.ReadAsStringAsync().Result);
                }
            }
            finally
            {
                // Deleted in finally, so a failed assertion does not leave the temporary file
                // behind.
                File.Delete(file);
            }
        }

        [Fact]
        public void EmployeeUploadsAReceivedDocumentOfTheirOwn()
        {
            using (HttpClient browser = SignedInEmployee(516, "vklada", "1600160016"))
            {
                // The employee already holds one document; the new one is added beside it.
                _portal.Sql(
                    "insert into dok_druhy_prijat (id_druhu, nazev) values ('POT', 'Potvrzení');\n" +
                    "insert into dok_prijate (id, os_cislo, datum_prijeti, nazev_soubor, portal) values (10, 516, '2026-01-05', 'zapocet.pdf', 'p');\n");
                // The grid's insert command (as its script fires it) opens the insert form; its file, type and note are
                // posted with its save button.
                string list = browser.GetStringAsync("Zamestnanec/DokumentyPrijate.aspx").Result;
                // A list rather than a dictionary keeps the form's field order and tolerates
                // repeated names.
                var open = FormFields(list);
                // Any event target and argument the page rendered are replaced, so this post
                // raises the grid's InitInsert command instead of an empty event.
                open.RemoveAll(f => f.Key == "__EVENTTARGET" || f.Key == "__EVENTARGUMENT");
                open.Add(new KeyValuePair<string, string>("__EVENTTARGET", "RadGrid2"));
                open.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", "InitInsert"));
                string form = browser.PostAsync("Zamestnanec/DokumentyPrijate.aspx", new FormUrlEncodedContent(open)).Result.Content.ReadAsStringAsync().Result;

                // The insert form holds a file upload, so the save is posted as multipart. Every
                // scraped field is echoed back unchanged except the note field, which gets new
                // text.
                var post = new MultipartFormDataContent();
                foreach (var field in FormFields(form))
                    post.Add(new StringContent(field.Key.EndsWith("TB_poznamka") ? "Potvrzení o studiu" : field.Value), field.Key);
                // The type is a select, which FormFields does not collect, so its value is added
                // under its generated name.
                post.Add(new StringContent("POT"), Regex.Match(form, "<select name=\"([^\"]*TRCB_item)\"").Groups[1].Value);
                post.Add(new StringContent("Uložit"), Regex.Match(form, "name=\"([^\"]*BTN_vlozit)\"").Groups[1].Value);
                // The file part is named after the upload control and carries a file name, which
                // the page is then expected to list.
                post.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("obsah potvrzení")), Regex.Match(form, "name=\"([^\"]*RAU_dokument)\"").Groups[1].Value, "potvrzeni.txt");
                HttpResponseMessage saved = browser.PostAsync("Zamestnanec/DokumentyPrijate.aspx", post).Result;
                Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
                Assert.Contains("potvrzeni.txt", saved.Content.ReadAsStringAsync().Result);
            }

            // Reads the stored row straight from the fixture's database by overriding only the
            // Database key of the base connection string.
            var cs = new OdbcConnectionStringBuilder(TestDatabase.MzdyConnectionString) { ["Database"] = _portal.Database };
            // The query joins the document to its blob and decodes the bytes as UTF-8 text.
            // Excluding id 10 leaves only the row the upload created.
            using (var db = new OdbcConnection(cs.ConnectionString))
            using (var command = new OdbcCommand("select d.typ_dokumentu, d.poznamka, d.nazev_soubor, d.portal, convert_from(b.informace, 'UTF8') from dok_prijate d join info_blob b on b.id = d.id_blob where d.os_cislo = 516 and d.id <> 10", db))
            {
                db.Open();
                using (OdbcDataReader row = command.ExecuteReader())
                {
                    // Exactly one new row: the first Read must succeed and the second must not.
                    Assert.True(row.Read());
                    Assert.Equal(new object[] { "POT", "Potvrzení o studiu", "potvrzeni.txt", "p", "obsah potvrzení" }, new object[] { row[0], row[1], row[2], row[3], row[4] });
                    Assert.False(row.Read());
                }
            }
        }

        /// <summary>The hidden and text fields of a page's form with their values, as a browser posts them.</summary>
        private static List<KeyValuePair<string, string>> FormFields(string html)
        {
            // Each matched tag is searched separately for name and value, so attribute order does
            // not matter. A tag without a value yields an empty string, and one without a name is
            // dropped by the filter.
            return Regex.Matches(html, "<input[^>]*type=\"(hidden|text)\"[^>]*>").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value,
                    WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value)))
                .Where(f => f.Key != "").ToList();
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
                // A 200 response whose HTML includes the logo control's id shows the page rendered
                // to the end.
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
                // Only the two state fields are copied from the form; the remaining parts are
                // added by hand below.
                foreach (Match hidden in Regex.Matches(form, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\"[^>]*value=\"([^\"]*)\""))
                    post.Add(new StringContent(WebUtility.HtmlDecode(hidden.Groups[2].Value)), hidden.Groups[1].Value);
                // __EVENTTARGET names the export button, so the post is handled as that button's
                // event; combo picks the output format.
                post.Add(new StringContent("ExportTo_button"), "__EVENTTARGET");
                post.Add(new StringContent("txt"), "combo");
                post.Add(new ByteArrayContent(Docx("Pracovní smlouva Jany Novákové")), "RadAsyncUpload1", "smlouva.docx");

                HttpResponseMessage converted = browser.PostAsync("Dokumenty/Convertor.aspx", post).Result;
                // The conversion answers with a redirect, and the converted file is fetched by
                // following its Location with the same client.
                Assert.Equal(HttpStatusCode.Found, converted.StatusCode);
                HttpResponseMessage download = browser.GetAsync(converted.Headers.Location).Result;
                Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                Assert.Equal("smlouva.txt", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                // Trimmed, so line breaks around the extracted text do not count.
                Assert.Equal("Pracovní smlouva Jany Novákové", download.Content.ReadAsStringAsync().Result.Trim());
            }
        }

        /// <summary>
        /// Builds a minimal .docx in memory: a single paragraph holding the given text.
        /// </summary>
        private static byte[] Docx(string text)
        {
            using (var output = new MemoryStream())
            {
                using (WordprocessingDocument word = WordprocessingDocument.Create(output, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                    word.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text(text)))));
                // ToArray runs only after the WordprocessingDocument is disposed, because the
                // package is written to the stream on disposal.
                return output.ToArray();
            }
        }
    }
}
