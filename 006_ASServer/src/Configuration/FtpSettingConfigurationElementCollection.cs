/*
 * Typed collection of FtpSettingElement entries, keyed by TaskCode, that the configuration system
 * fills from add items and that callers can enumerate as FtpSettingElement without casting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ASServer.Configuration
{
    public class FtpSettingConfigurationElementCollection : ConfigurationElementCollection, IEnumerable<FtpSettingElement>
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FtpSettingElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as FtpSettingElement).TaskCode;
        }

        /// <summary>
        /// Hides the base enumerator and walks indexes 0 to Count-1, so elements come back in the
        /// order they appear in the configuration.
        /// </summary>
        public new IEnumerator<FtpSettingElement> GetEnumerator()
        {
            return Enumerable.Range(0, Count)
            .Select(i => (FtpSettingElement)BaseGet(i))
            .GetEnumerator();
        }
    }
}
