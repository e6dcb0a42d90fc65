/*
 * Wraps System.Net.Mail.MailAddress so that an address gets its display-name encoding from the
 * "Email kódování" parameter unless one is passed in. MailAddressDefault builds the portal sender
 * address. Its static constructor reads that address once from the "Email KSPortálu" parameter,
 * written as "address,name".
 */
using AlriDor.Funkce;
using System.Net.Mail;
using System.Text;

namespace AlriDor.Email
{
    public class TMailAddress : MailAddress
    {
        public TMailAddress(string adres) : base(adres, "", Encoding)
        {
        }

        public TMailAddress(string address, string dispname) : base(address, dispname, Encoding)
        {
        }

        public TMailAddress(string address, string dispname, Encoding enc) : base(address, dispname, enc)
        {
        }

        public static Encoding Encoding => TMailMessage.getEncoding(Parametry.ParametrCti("Email kódování").ToUpper());
    }

    public class MailAddressDefault : TMailAddress
    {
    	private static string _adresa;
		private static string _dispname;

		static MailAddressDefault()
		{
			_adresa = "";
			_dispname = "";
			string[] a = Parametry.ParametrCti("Email KSPortálu").Split(',');
			if (a.Length != 0)
			{
				_adresa = a[0];
				// Only an exact two-part value sets the display name, so a value with more commas
				// leaves it empty.
				if (a.Length == 2)
				{
					_dispname = a[1];
				}
			}
		}

		public static string Address
		{
			get
			{
				return _adresa;
			}
		}

		public static string DispName
		{
			get
			{
				return _dispname;
			}
		}

		public MailAddressDefault() : base(Address, DispName, Encoding)
		{
		}
    }
}
