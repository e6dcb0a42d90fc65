/*
 * Requests the shared portal without signing in. It checks that the home page redirects to the
 * card login page with a ReturnUrl, and that a query string containing a quote, plain or
 * double-encoded, is refused with 500 and a message.
 */
using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Backend.Tests.ObveRia
{
    /// <summary>The running portal, asked as a browser asks it.</summary>
    [Collection("Portal")]
    public class PortalTests
    {
        private readonly PortalFixture _portal;

        public PortalTests(PortalFixture portal)
        {
            _portal = portal;
        }

        [Fact]
        public void HomePageSendsAnAnonymousVisitorToTheLoginPage()
        {
            // Redirects are off so the 302 and its Location can be asserted.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = _portal.BaseUri })
            {
                HttpResponseMessage home = browser.GetAsync("Default.aspx").Result;
                Assert.Equal(HttpStatusCode.Found, home.StatusCode);
                Assert.Contains("/LoginKarta.aspx?ReturnUrl=", home.Headers.Location.OriginalString);
                // ReturnUrl is URL-encoded in Location; decoding it shows the requested page.
                Assert.EndsWith("Default.aspx", WebUtility.UrlDecode(home.Headers.Location.OriginalString));
            }
        }

        [Theory]
        [InlineData("x=a%27b", "URL parameter x contains unsave character '")]
        [InlineData("x=a%2527b", "Encoded URL parameter x contains unsave character '")]
        public void QueryStringWithQuoteIsRefusedBeforeAnyPage(string query, string message)
        {
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = _portal.BaseUri })
            {
                HttpResponseMessage refused = browser.GetAsync("LoginKarta.aspx?" + query).Result;
                // The refusal comes as a 500 error page whose HTML-encoded text holds the message.
                Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
                Assert.Contains(message, WebUtility.HtmlDecode(refused.Content.ReadAsStringAsync().Result));
            }
        }
    }
}
