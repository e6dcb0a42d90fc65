// Stand-in for Ganss.XSS.HtmlSanitizer (HtmlSanitizer 5), with the members AlriDor's StringExtensions calls;
// the sanitizing is done by the served HtmlSanitizer 9 (Ganss.Xss.HtmlSanitizer).
using System;
using System.Collections.Generic;

namespace Ganss.XSS
{
    public class HtmlSanitizer
    {
        private readonly Ganss.Xss.HtmlSanitizer sanitizer;

        /// <summary>A null list keeps the library's default for it.</summary>
        public HtmlSanitizer(IEnumerable<string> allowedTags = null, IEnumerable<string> allowedSchemes = null,
            IEnumerable<string> allowedAttributes = null, IEnumerable<string> uriAttributes = null,
            IEnumerable<string> allowedCssProperties = null)
        {
            sanitizer = new Ganss.Xss.HtmlSanitizer(new Ganss.Xss.HtmlSanitizerOptions
            {
                AllowedTags = Set(allowedTags, Ganss.Xss.HtmlSanitizerDefaults.AllowedTags),
                AllowedSchemes = Set(allowedSchemes, Ganss.Xss.HtmlSanitizerDefaults.AllowedSchemes),
                AllowedAttributes = Set(allowedAttributes, Ganss.Xss.HtmlSanitizerDefaults.AllowedAttributes),
                UriAttributes = Set(uriAttributes, Ganss.Xss.HtmlSanitizerDefaults.UriAttributes),
                AllowedCssProperties = Set(allowedCssProperties, Ganss.Xss.HtmlSanitizerDefaults.AllowedCssProperties),
                AllowedAtRules = new HashSet<AngleSharp.Css.Dom.CssRuleType>(Ganss.Xss.HtmlSanitizerDefaults.AllowedAtRules),
            });
        }

        private static ISet<string> Set(IEnumerable<string> given, IEnumerable<string> defaults)
        {
            return new HashSet<string>(given ?? defaults, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The tags let through; a tag added here is allowed from then on.</summary>
        public ISet<string> AllowedTags
        {
            get { return sanitizer.AllowedTags; }
        }

        public string Sanitize(string html)
        {
            return sanitizer.Sanitize(html);
        }
    }
}
