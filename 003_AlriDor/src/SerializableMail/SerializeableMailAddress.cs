/*
 * Keeps a MailAddress as plain serializable strings and builds a MailAddress back from them.
 */
using System;
using System.Net.Mail;

namespace AlriDor.SerializableMail
{
    [Serializable]
    class SerializeableMailAddress
    {
        private string User;
        private string Host;
        private string Address;
        private string DisplayName;

        internal static SerializeableMailAddress GetSerializeableMailAddress(System.Net.Mail.MailAddress ma)
        {
            if (ma == null)
            {
                return null;
            }
            SerializeableMailAddress sma = new SerializeableMailAddress();
            sma.User = ma.User;
            sma.Host = ma.Host;
            sma.Address = ma.Address;
            sma.DisplayName = ma.DisplayName;
            return sma;
        }

        internal System.Net.Mail.MailAddress GetMailAddress()
        {
            // Only Address and DisplayName are used. The constructor parses the address again and
            // derives User and Host itself, so the stored User and Host are not read back.
            System.Net.Mail.MailAddress ma = new System.Net.Mail.MailAddress(this.Address, this.DisplayName);
            return ma;
        }
    }
}
