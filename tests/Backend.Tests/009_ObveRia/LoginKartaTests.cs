/*
 * Tests signing in by card against the one portal that PortalFixture runs for the "Portal"
 * collection. Each test seeds its rows through NewEmployeeWithCard and opens its own client
 * through NewBrowser, so every test has a separate cookie jar. SwipeCard fetches LoginKarta.aspx,
 * copies the page's hidden fields back and posts the card text as the card box's own postback.
 * Redirects are not followed, so each test reads the 302 and its Location header and then requests
 * the next page itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Backend.Tests.ObveRia
{
    /// <summary>Signing in on the running portal by card (LoginKarta.aspx), as a browser does it.</summary>
    [Collection("Portal")]
    public class LoginKartaTests
    {
        private readonly PortalFixture _portal;

        public LoginKartaTests(PortalFixture portal)
        {
            _portal = portal;
        }

        private HttpClient NewBrowser()
        {
            return NewBrowser(_portal);
        }

        internal static HttpClient NewBrowser(PortalFixture portal)
        {
            // Redirects are off so a test sees every 302 and its Location. The client's own
            // CookieContainer keeps the sign-in cookie and sends it on that client's later
            // requests only.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true, CookieContainer = new CookieContainer() };
            // Relative paths such as "LoginKarta.aspx" resolve against the portal's base address,
            // and a request may take up to two minutes before it fails.
            return new HttpClient(handler) { BaseAddress = portal.BaseUri, Timeout = TimeSpan.FromSeconds(120) };
        }

        /// <summary>Reads the login form and posts the card number the way the reader types it in.</summary>
        internal static HttpResponseMessage SwipeCard(HttpClient browser, string card)
        {
            string form = browser.GetStringAsync("LoginKarta.aspx").Result;
            // Every hidden input is collected, with its value HTML-decoded and an absent value
            // sent as empty. Inputs without a name are dropped, and so is the page's own
            // __EVENTTARGET, because it is added below with the card box's name.
            var fields = Regex.Matches(form, "<input[^>]*type=\"hidden\"[^>]*>")
                .Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(Attribute(m.Value, "name"), WebUtility.HtmlDecode(Attribute(m.Value, "value") ?? "")))
                .Where(f => f.Key != null && f.Key != "__EVENTTARGET")
                .ToList();
            // The card box's rendered name ends in TB_Karta, and its prefix depends on the page,
            // so the name is read from the form. An empty group means no such box was found, and
            // the assert stops the test there.
            string cardField = Regex.Match(form, "name=\"([^\"]*TB_Karta)\"").Groups[1].Value;
            Assert.NotEqual("", cardField);
            // With __EVENTTARGET naming the text box, ASP.NET Web Forms handles the post as a
            // postback raised by that box.
            fields.Add(new KeyValuePair<string, string>("__EVENTTARGET", cardField));
            fields.Add(new KeyValuePair<string, string>(cardField, card));
            return browser.PostAsync("LoginKarta.aspx", new FormUrlEncodedContent(fields)).Result;
        }

        private static string Attribute(string tag, string name)
        {
            // The leading \b makes the name start a word, so "name" is not matched inside a longer
            // word such as "myname". Only double-quoted values are read; an absent attribute gives
            // null.
            Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// An employee of the company (osoby of type 'vl') who is a portal user (prtl_users) and holds a card; the card's
        /// hash stands in prukazy.chip_code as the card management stores it.
        /// </summary>
        private void NewEmployeeWithCard(int osCislo, string login, string card)
        {
            NewEmployeeWithCard(_portal, osCislo, login, card);
        }

        internal static void NewEmployeeWithCard(PortalFixture portal, int osCislo, string login, string card)
        {
            // The row stores a hash of the card text and not the text itself, so the portal must
            // hash the swiped text the same way to find it.
            string chip = AlriDor.HashAndCrypto.GetHash(card, AlriDor.HashAndCrypto.HashType.MD5, 20);
            // The first three inserts are guarded by "not exists", so several employees can share
            // the single company, type and role. The last four are not guarded, so each call needs
            // an osCislo and a login that are still unused in the run's database.
            portal.Sql(
                "insert into osoby (id_osoby, nazev, id_podniku) select 1, 'Firma', 1 where not exists (select 1 from osoby where id_osoby = 1);\n" +
                "insert into osoby_typ (id_osoby, typ) select 1, 'vl' where not exists (select 1 from osoby_typ where id_osoby = 1);\n" +
                "insert into prv_role_cisel (role_id, role1) select 1, 'Zaměstnanec' where not exists (select 1 from prv_role_cisel where role_id = 1);\n" +
                "insert into pracovnici (os_cislo, id_podniku, prijmeni, jmeno, datum_nastupu) values (" + osCislo + ", 1, 'Nováková', 'Jana', current_date - 30);\n" +
                "insert into prac_pom (os_cislo, cislo_pom, datum_nastupu) values (" + osCislo + ", 1, current_date - 30);\n" +
                "insert into prtl_users (login, os_cislo) values ('" + login + "', " + osCislo + ");\n" +
                "insert into prukazy (id, os_cislo, vazba_osve, portal, chip_code, system_pouziti) values (" + osCislo + ", " + osCislo + ", 0, 'p', '" + chip + "', 1);\n");
        }

        [Fact]
        public void NewEmployeesCardSignsInAndOpensTheHomePage()
        {
            string card = "0011223344";
            // A new employee of the company, a portal user with a role.
            NewEmployeeWithCard(501, "novakova", card);
            // The role starts at a past dat_od. Without this row the card still matches, but the
            // next test shows the start page stays closed.
            _portal.Sql("insert into prv_user_role (role_id, userna, dat_od) values (1, 'novakova', '2020-01-01 000000');");

            using (HttpClient browser = NewBrowser())
            {
                HttpResponseMessage signedIn = SwipeCard(browser, card);
                // A 302 to Default.aspx is the sign-in succeeding.
                Assert.Equal(HttpStatusCode.Found, signedIn.StatusCode);
                Assert.EndsWith("/Default.aspx", signedIn.Headers.Location.OriginalString);

                HttpResponseMessage home = browser.GetAsync("Default.aspx").Result;
                Assert.Equal(HttpStatusCode.Found, home.StatusCode);
                Assert.EndsWith("/Default2.aspx", home.Headers.Location.OriginalString);

                HttpResponseMessage start = browser.GetAsync("Default2.aspx").Result;
                Assert.Equal(HttpStatusCode.OK, start.StatusCode);
                Assert.Contains("novakova", start.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void UnknownCardIsRefusedOnTheLoginPage()
        {
            using (HttpClient browser = NewBrowser())
            {
                HttpResponseMessage refused = SwipeCard(browser, "9999999999");
                // A refused card gets no redirect: the login page comes back with 200 and the
                // message. The follow-up request then shows that no sign-in cookie was issued.
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Contains("Tato karta není vedena u žádého zaměstnance", refused.Content.ReadAsStringAsync().Result);

                HttpResponseMessage home = browser.GetAsync("Default2.aspx").Result;
                Assert.Equal(HttpStatusCode.Found, home.StatusCode);
                Assert.Contains("LoginKarta.aspx", home.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void CardOfAUserWithoutARoleDoesNotLetThemIn()
        {
            NewEmployeeWithCard(502, "bezrole", "5566778899");

            using (HttpClient browser = NewBrowser())
            {
                // The response is not checked here; what matters is that the start page still
                // redirects to the login page afterwards.
                SwipeCard(browser, "5566778899");

                HttpResponseMessage start = browser.GetAsync("Default2.aspx").Result;
                Assert.Equal(HttpStatusCode.Found, start.StatusCode);
                Assert.Contains("LoginKarta.aspx", start.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void CardTextWithForbiddenCharacterIsRefusedBeforeTheDatabase()
        {
            using (HttpClient browser = NewBrowser())
            {
                // This text contains quotes. The page answers 200 with its message, which is
                // HTML-decoded before the check because the page encodes the text.
                HttpResponseMessage refused = SwipeCard(browser, "12' or '1'='1");
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Contains("Vstup obsahuje nepovolené znaky", WebUtility.HtmlDecode(refused.Content.ReadAsStringAsync().Result));
            }
        }
    }
}
