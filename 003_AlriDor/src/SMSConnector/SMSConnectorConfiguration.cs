/*
 * Holds SMS provider credentials as read-only values: an application id that must not be null (an
 * empty string is accepted), plus an optional certificate and an optional password, both left null
 * when omitted.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace AlriDor.SMSConnector
{
    public class SMSConnectorConfiguration
    {
        public SMSConnectorConfiguration(string applicationId, X509Certificate certificate = null, string password = null)
        {
            if (applicationId == null)
                throw new ArgumentNullException("applicationId");
            this.ApplicationId = applicationId;
            this.Certificate = certificate;
            this.Password = password;
        }

        public string ApplicationId { get; }
        public string Password { get; }
        public X509Certificate Certificate { get; }
    }   
}
