/*
 * Keeps a per-employee authenticator secret and checks PINs against it with Google.Authenticator.
 * Both generators make a random 10-character secret, store it with HashAndCrypto.UlozHeslo under
 * an employee number and slot 91, and build a setup code from it. One e-mails the QR image and
 * manual key, and the other returns the QR image as bytes for the current user. The validators and
 * AuthenticatorVygenerovan read the same slot back with HesloGet, so a PIN can only match a secret
 * a generator stored earlier.
 */
using System;
using AlriDor.Extensions;
using AlriDor.Email;
using System.Data.Common;
using AlriDor.Exceptions;
using AlriDor;
using Google.Authenticator;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

namespace AlriDor.Funkce
{
	/// <summary>
	/// Převzato z gcls_authenticator.prg  +  1750434
	/// </summary>
	public class Authenticator
	{
		[Obecne.PBProxyMethod]
		public static bool ValidateTwoFactorPIN(string pin)
		{
			bool lm_return;
			TwoFactorAuthenticator tfa;
			string ls_heslo;

			tfa = new TwoFactorAuthenticator();
			ls_heslo = HashAndCrypto.HesloGet(Globals.OsCisloAktUser, 91);
			// The false tells the library that the stored secret is plain text, not Base32, which
			// is how both generators pass it to GenerateSetupCode.
			lm_return = tfa.ValidateTwoFactorPIN(ls_heslo, pin, false);


			return lm_return;
		} /* ValidateTwoFactorPIN */

		[Obecne.PBProxyMethod]
		public static bool ValidateTwoFactorPIN(decimal os_cislo, string pin)
		{
			bool lm_return;
			TwoFactorAuthenticator tfa;
			string ls_heslo;

			tfa = new TwoFactorAuthenticator();
			ls_heslo = HashAndCrypto.HesloGet(os_cislo, 91);
			lm_return = tfa.ValidateTwoFactorPIN(ls_heslo, pin, false);


			return lm_return;
		} /* ValidateTwoFactorPIN */


		public static void GenerateTwoFactorAuthentication(decimal os_cislo)
		{
			string ls_email;
			string ls_secretPhrase;
			TwoFactorAuthenticator tfa;
			SetupCode setupInfo;
			string ls_nazev;
			string ls_body;
			TMailMessage gs_EmailMesage;
			string ls_subject;
			TMailBody gc_EmailBody;

			ls_email = Pracovnik.GetEmailDoPrace(os_cislo);
			if (string.IsNullOrWhiteSpace(ls_email))
			{
				throw new NoticeException(Obecne.ReadGlobalResource.ZmenaTextu("[%Zaměstnanec nemá naveden E-mail do práce%]: ") + os_cislo.ToString());
			} /* fi email je prazdny*/

			// The GUID text loses its hyphens, which leaves 32 hex digits, and the first 10 become
			// the secret; for example "a1b2c3d4-e5f6-..." gives "a1b2c3d4e5".
			ls_secretPhrase = System.Convert.ToString(Guid.NewGuid()).Replace("-", "").Substring(0, 10);
			// The secret is stored before the setup code and e-mail are built, so it stays stored
			// even if either of those steps throws.
			HashAndCrypto.UlozHeslo(os_cislo, 91, ls_secretPhrase);

			tfa = new TwoFactorAuthenticator();
			ls_nazev = Zakaznik.GetNazev().Trim();
			if (ls_nazev.Length > 50)
			{
				ls_nazev = ls_nazev.Substring(0, 50);
			}

			setupInfo = tfa.GenerateSetupCode("KS Portal", ls_nazev.RemoveDiacritics(), ls_secretPhrase, false, 3);
			if (setupInfo is object)
			{
				ls_subject = "KS portál: " + Obecne.ReadGlobalResource.ZmenaTextu("[%Tajný klíč pro Authenticator%]");
				gc_EmailBody = new TMailBody("SecurityKod", os_cislo);
				ls_body = gc_EmailBody.AuthenticatorSecretKeySend(setupInfo.QrCodeSetupImageUrl, setupInfo.ManualEntryKey);

				gs_EmailMesage = new TMailMessage(ls_email, ls_subject, ls_body, VariantaMailu.Nespecifikovano);
				gs_EmailMesage.Send();
			}
			else
			{
				throw new NoticeException(Obecne.ReadGlobalResource.ZmenaTextu("[%Nepodařilo se vygenerovat tajný klíč pro Autheticator%]: ") + os_cislo.ToString());
			} /* fi */
		} /* GenerateTwoFactorAuthentication */

		[Obecne.PBProxyMethod()]
		public static byte[] GenerujQRKodAuthenticator()
		{
			byte[] returnBytesArray = null;
			string ls_secretPhrase;
			TwoFactorAuthenticator tfa;
			SetupCode setupInfo;
			string ls_nazev;

			ls_secretPhrase = System.Convert.ToString(Guid.NewGuid()).Replace("-", "").Substring(0, 10);
			HashAndCrypto.UlozHeslo(Globals.OsCisloAktUser, 91, ls_secretPhrase);

			tfa = new TwoFactorAuthenticator();
			ls_nazev = Zakaznik.GetNazev().Trim();
			if (ls_nazev.Length > 50)
			{
				ls_nazev = ls_nazev.Substring(0, 50);
			}

			// Unlike the e-mail path, this uses a different issuer label and keeps diacritics in
			// the customer name.
			setupInfo = tfa.GenerateSetupCode("KS Program", ls_nazev, ls_secretPhrase, false, 3);
			if (setupInfo is object)
			{
				returnBytesArray = Convert.FromBase64String(setupInfo.QrCodeSetupImageUrl);
			}

			return returnBytesArray;
		} /* GenerujQRKodAuthenticator */

		public static bool AuthenticatorVygenerovan(decimal os_cislo)
		{
			bool returnValue;
			string ls_body;

			ls_body = HashAndCrypto.HesloGet(os_cislo, 91);
			// The ?. makes a null result count as not generated, and Trim makes a whitespace-only
			// secret count the same way.
			if (!string.IsNullOrEmpty(ls_body?.Trim()))
			{
				returnValue = true;
			}
			else
			{
				returnValue = false;
			}


			return returnValue;
		} /* AuthenticatorVygenerovan */

	} /* class */
}
