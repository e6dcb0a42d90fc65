/*
 * Maps one add entry of the FTP settings collection onto read-only typed properties. Each getter
 * reads the raw value from the element's property bag by attribute name and converts it to the
 * property's type.
 */
using System;
using System.Configuration;

namespace ASServer.Configuration
{
    public class FtpSettingElement : ConfigurationElement
    {
        /// <summary>
        /// Required attributes make the configuration system reject an entry that omits them when
        /// the section is loaded. TaskCode also serves as the collection key.
        /// </summary>
        [ConfigurationProperty("taskCode", IsRequired = true)]
        public int TaskCode
        {
            get
            {
                return Convert.ToInt32(this["taskCode"]);
            }
        }

        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get
            {
                return Convert.ToString(this["path"]);
            }
        }

        [ConfigurationProperty("userName", IsRequired = true)]
        public string UserName
        {
            get
            {
                return Convert.ToString(this["userName"]);
            }
        }

        [ConfigurationProperty("pwd", IsRequired = true)]
        public string Pwd
        {
            get
            {
                return Convert.ToString(this["pwd"]);
            }
        }

        /// <summary>
        /// Optional attribute; when it is absent the getter reads false.
        /// </summary>
        [ConfigurationProperty("useSSL", IsRequired = false)]
        public bool UseSSL
        {
            get
            {
                return Convert.ToBoolean(this["useSSL"]);
            }
        }

        /// <summary>
        /// Optional attribute; when it is absent the getter returns an empty string rather than
        /// null.
        /// </summary>
        [ConfigurationProperty("certFile", IsRequired = false)]
        public string CertFile
        {
            get
            {
                return Convert.ToString(this["certFile"]);
            }
        }
    }
}
