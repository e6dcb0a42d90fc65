using System;
using System.Net.Mail;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using MimeKit;
using MimeKit.IO;
using MimeKit.Cryptography;
using AlriDor.Pozadavky;
using System.Collections.Generic;

namespace AlriDor.Email
{
	public class MailKitMessage
	{
        #region Vstupní data
        private String _from;
        private String _to;
        private String _replyTo;
        private String _subject;
        private String _body;
        private String _encoding;
        private bool _isHtml;
        private VariantaMailu _variantaEmailu;
        public MimeMessage MimeMessage { get; set; }
        public X509Certificate2 PodpisovyCertifikat { get; set; }
        #endregion

        #region Parametry
        public List<Tuple<string, Byte[]>> Prilohy = new List<Tuple<string, byte[]>>();
		#endregion

		#region Konstruktory
		public MailKitMessage() { }

        /// <summary>
        /// konstruktor bez příloh
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="mailEncoding"></param>
        /// <param name="jeTeloHtml"></param>
        /// <param name="variantaEmailu"></param>
        public MailKitMessage(string from, string to, string subject, string body, string mailEncoding, bool jeTeloHtml, VariantaMailu variantaEmailu)
        {
            this._from = from;
            this._to = to;
            this._subject = subject;
            this._body = body;
            this._encoding = mailEncoding;
            this._isHtml = jeTeloHtml;
            this._variantaEmailu = variantaEmailu;
        }
        /// <summary>
        /// konstruktor s přílohami
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="mailEncoding"></param>
        /// <param name="jeTeloHtml"></param>
        /// <param name="variantaEmailu"></param>
        /// <param name="prilohy"></param>
        /// <param name="nazvy_priloh"></param>
        public MailKitMessage(string from, string to, string subject, string body, string mailEncoding, bool jeTeloHtml, VariantaMailu variantaEmailu, byte[][] prilohy, String[] nazvy_priloh) : this(from, to, subject, body, mailEncoding, jeTeloHtml, variantaEmailu)
        {
            int i = 0;
            foreach (var pr in prilohy)
            {
                var nazev = "";
                if (i < nazvy_priloh.Length)
                {
                    nazev = nazvy_priloh[i];
                }
                AddPriloha(nazev, pr);
                i++;
            }
        }

        public MailKitMessage(TMailMessage tMailMessage)
        {
            this.MimeMessage = MimeKit.MimeMessage.CreateFromMailMessage(tMailMessage.Message);
            this.PodpisovyCertifikat = tMailMessage.PodpisovyCertifikat;
		}
		#endregion

		#region Zpráva - Funkce
		public void AddPriloha(String nazev, Byte[] priloha)
		{
			Prilohy.Add(new Tuple<string, byte[]>(nazev, priloha));
		}
		public void Create()
		{
            //sestavení mailu
            if (MimeMessage == null)
                {
                MimeMessage = new MimeMessage();
                MimeMessage.From.Add(set_adres(_from, _encoding));
                MimeMessage.To.Add(set_adres(_to, _encoding));
                if (!String.IsNullOrEmpty(_replyTo))
                    MimeMessage.ReplyTo.Add(set_adres(_replyTo, _encoding));

                MimeMessage.Subject = _subject;

                var builder = new BodyBuilder();
                if (_isHtml == true)
                {
                    builder.HtmlBody = _body;
                }
                else
                {
                    builder.TextBody = _body;
                }

                foreach (var pr in Prilohy)
                {
                    builder.Attachments.Add(pr.Item1, pr.Item2);
                }

                MimeMessage.Body = builder.ToMessageBody();
			}
            if (TMailClientConfig.UseCloud) {
                this.MimeMessage.ReplyTo.AddRange(this.MimeMessage.From);
                InternetAddressList list = new InternetAddressList();
                foreach (MailboxAddress mm in this.MimeMessage.From) {
                    String newEmail = ((InternetAddress)mm).Name;
                    String oldEmail = mm.Address;

                    String TLD = "@mail-relay.example";
                    list.Add(set_adres((oldEmail).Split('@')[0] + TLD + (String.IsNullOrEmpty(newEmail) ? "" : ("," + newEmail)), ((InternetAddress)mm).Encoding.CodePage.ToString()));
                }
                this.MimeMessage.From.Clear();
                this.MimeMessage.From.AddRange((IEnumerable<InternetAddress>)list);
            }
        }
		public void Sign() {
			if (PodpisovyCertifikat != null && MimeMessage != null)
			{
#if DEBUG
#else
				try
				{
#endif
				using (var ctx = new TemporarySecureMimeContext())
				{
				
				var signer = new CmsSigner(PodpisovyCertifikat) {
					DigestAlgorithm = MimeKit.Cryptography.DigestAlgorithm.Sha256
				};

				MimeMessage.Body = MultipartSigned.Create(ctx, signer, MimeMessage.Body);

				}

#if DEBUG
#else
				} catch (Exception ex) {
					throw new Exception(String.Format("Načteným certifikátem se nepodařilo podepsat.\r\n\r\nPodrobné informace o certifikátu:\r\n{0}", MailKitClient.getErrorCertDiv(PodpisovyCertifikat)), ex);
				}
#endif
				
			}
		}
		#endregion

		private static MailboxAddress set_adres(String Email, String Kodovani)
		{
			Encoding encoding = TMailMessage.getEncoding(Kodovani);
			String[] vstupEmailu = Email.Split(',');
			switch (vstupEmailu.Length) {
				case 1:
					return new MailboxAddress(encoding, "", vstupEmailu[0]);
				case 2:
					return new MailboxAddress(encoding, vstupEmailu[1], vstupEmailu[0]);
				default:
					return null;
			}
		}
	}
}
