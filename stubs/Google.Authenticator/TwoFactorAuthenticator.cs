// Stand-in for Google.Authenticator (no registry here serves it): the setup code an authenticator app scans and
// the check of the six-digit codes it then shows, time-based one-time passwords of RFC 6238 (30 s, SHA-1),
// handing on to Otp.NET for the codes and to QRCoder for the image.
using System;
using System.Text;
using OtpNet;
using QRCoder;

namespace Google.Authenticator
{
    public class SetupCode
    {
        public SetupCode(string account, string manualEntryKey, string qrCodeSetupImageUrl)
        {
            Account = account;
            ManualEntryKey = manualEntryKey;
            QrCodeSetupImageUrl = qrCodeSetupImageUrl;
        }

        public string Account { get; }

        /// <summary>The secret in Base32, to type into the app by hand.</summary>
        public string ManualEntryKey { get; }

        /// <summary>The PNG image of the QR code, in Base64.</summary>
        public string QrCodeSetupImageUrl { get; }
    }

    public class TwoFactorAuthenticator
    {
        private static byte[] Key(string accountSecretKey, bool secretIsBase32)
        {
            return secretIsBase32 ? Base32Encoding.ToBytes(accountSecretKey) : Encoding.UTF8.GetBytes(accountSecretKey);
        }

        public SetupCode GenerateSetupCode(string issuer, string accountTitleNoSpaces, string accountSecretKey,
            bool secretIsBase32, int qrPixelsPerModule)
        {
            if (accountTitleNoSpaces == null)
                throw new ArgumentNullException(nameof(accountTitleNoSpaces));
            string account = accountTitleNoSpaces.Replace(" ", "");
            string secret = Base32Encoding.ToString(Key(accountSecretKey, secretIsBase32)).TrimEnd('=');
            string uri = "otpauth://totp/" + Uri.EscapeDataString(issuer) + ":" + Uri.EscapeDataString(account)
                + "?secret=" + secret + "&issuer=" + Uri.EscapeDataString(issuer);
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q))
            {
                byte[] png = new PngByteQRCode(data).GetGraphic(qrPixelsPerModule);
                return new SetupCode(account, secret, Convert.ToBase64String(png));
            }
        }

        /// <summary>True when the code is the one of this 30-second step, or of the step just before or after it.</summary>
        public bool ValidateTwoFactorPIN(string accountSecretKey, string twoFactorCodeFromClient, bool secretIsBase32)
        {
            if (string.IsNullOrEmpty(accountSecretKey) || string.IsNullOrWhiteSpace(twoFactorCodeFromClient))
                return false;
            var totp = new Totp(Key(accountSecretKey, secretIsBase32));
            return totp.VerifyTotp(twoFactorCodeFromClient.Trim(), out long _, new VerificationWindow(1, 1));
        }
    }
}
