/*
 * Converts a MailMessage into plain serializable fields and back again.
 * GetSerializeableMailMessage copies the sender, the To recipients, subject, body, HTML flag and
 * alternate views, and GetMailMessage builds a new MailMessage from them. Each view's content
 * stream is read fully into a byte array, and its linked resources are stored as nested
 * SerializeableAlternateView objects. On rebuild these are turned back into LinkedResource
 * objects. Only the To recipients are carried over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace AlriDor.SerializableMail
{
    /// <summary>
    /// A MailMessage in a form BinaryFormatter can carry (e.g. the serialized body that TMailMessage.SendMessage
    /// takes): addresses, subject, body and the alternate views with their linked resources.
    /// </summary>
    [Serializable]
    class SerializeableMailMessage
    {
        private SerializeableMailAddress From;
        private List<SerializeableMailAddress> To = new List<SerializeableMailAddress>();
        private String Subject;
        private String Body;
        private bool IsBodyHtml;
        /// <summary>
        /// Both lists are initialized here, so the conversions can add to them and iterate them
        /// without null checks.
        /// </summary>
        private List<SerializeableAlternateView> AlternateViews = new List<SerializeableAlternateView>();

        /// <summary>
        /// A null input gives null.
        /// </summary>
        internal static SerializeableMailMessage GetSerializeableMailMessage(MailMessage mm)
        {
            if (mm == null)
            {
                return null;
            }
            SerializeableMailMessage smm = new SerializeableMailMessage();
            smm.From = SerializeableMailAddress.GetSerializeableMailAddress(mm.From);
            foreach (MailAddress ma in mm.To)
            {
                smm.To.Add(SerializeableMailAddress.GetSerializeableMailAddress(ma));
            }
            smm.Subject = mm.Subject;
            smm.Body = mm.Body;
            smm.IsBodyHtml = mm.IsBodyHtml;
            foreach (AlternateView av in mm.AlternateViews)
            {
                smm.AlternateViews.Add(SerializeableAlternateView.GetSerializeableAlternateView(av));
            }
            return smm;
        }

        internal MailMessage GetMailMessage()
        {
            MailMessage mm = new MailMessage();
            // Skipped when no sender was stored, which leaves From unset on the new message.
            if (this.From != null)
            {
                mm.From = this.From.GetMailAddress();
            }
            // Each address is converted back in stored order, so the rebuilt To list keeps the
            // source order.
            this.To.ForEach(ma => mm.To.Add(ma.GetMailAddress()));
            mm.Subject = this.Subject;
            mm.Body = this.Body;
            mm.IsBodyHtml = this.IsBodyHtml;
            this.AlternateViews.ForEach(av => mm.AlternateViews.Add(av.GetAlternateView()));
            return mm;
        }
    }

    [Serializable]
    class SerializeableAlternateView
    {
        private byte[] Content;
        private SerializeableContentType ContentType;
        private String ContentId;
        private System.Net.Mime.TransferEncoding TransferEncoding;
        private List<SerializeableAlternateView> LinkedResources = new List<SerializeableAlternateView>();

        /// <summary>
        /// The content stream is read from its start; linked resources (inline images) are kept the same way.
        /// </summary>
        internal static SerializeableAlternateView GetSerializeableAlternateView(AttachmentBase ab)
        {
            SerializeableAlternateView sav = new SerializeableAlternateView();
            MemoryStream ms = new MemoryStream();
            // Rewinds a seekable stream, so bytes that were already read are copied too. A stream
            // that cannot seek is copied from its current position.
            if (ab.ContentStream.CanSeek)
            {
                ab.ContentStream.Position = 0;
            }
            ab.ContentStream.CopyTo(ms);
            sav.Content = ms.ToArray();
            sav.ContentType = SerializeableContentType.GetSerializeableContentType(ab.ContentType);
            sav.ContentId = ab.ContentId;
            sav.TransferEncoding = ab.TransferEncoding;
            // Only AlternateView has LinkedResources. Each LinkedResource is itself an
            // AttachmentBase, so the recursive call stores its content, type, id and encoding and
            // leaves its own nested list empty.
            if (ab is AlternateView av)
            {
                foreach (LinkedResource lr in av.LinkedResources)
                {
                    sav.LinkedResources.Add(GetSerializeableAlternateView(lr));
                }
            }
            return sav;
        }

        internal AlternateView GetAlternateView()
        {
            // Each rebuild wraps the stored bytes in a fresh MemoryStream, so this can be called
            // more than once on the same object.
            AlternateView av = new AlternateView(new MemoryStream(this.Content), this.ContentType.GetContentType());
            av.ContentId = this.ContentId;
            av.TransferEncoding = this.TransferEncoding;
            foreach (SerializeableAlternateView slr in this.LinkedResources)
            {
                // Nested entries are rebuilt one level deep as LinkedResource, which matches what
                // the capture side produces for them.
                LinkedResource lr = new LinkedResource(new MemoryStream(slr.Content), slr.ContentType.GetContentType());
                lr.ContentId = slr.ContentId;
                lr.TransferEncoding = slr.TransferEncoding;
                av.LinkedResources.Add(lr);
            }
            return av;
        }
    }
}
