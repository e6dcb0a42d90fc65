/*
 * Keeps the parts of a mail ContentType in a serializable form and builds a new ContentType from
 * them. Parameters go through SerializeableCollection.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;

namespace AlriDor.SerializableMail
{
    [Serializable]
    class SerializeableContentType
    {
        private String Boundary;
        private String CharSet;
        private String MediaType;
        private String Name;
        private SerializeableCollection Parameters;

        internal static SerializeableContentType GetSerializeableContentType(System.Net.Mime.ContentType ct)
        {
            if (ct == null)
            {
                return null;
            }
            SerializeableContentType sct = new SerializeableContentType();
            sct.Boundary = ct.Boundary;
            sct.CharSet = ct.CharSet;
            sct.MediaType = ct.MediaType;
            sct.Name = ct.Name;
            sct.Parameters = SerializeableCollection.GetSerializeableCollection(ct.Parameters);
            return sct;
        }

        internal System.Net.Mime.ContentType GetContentType()
        {
            System.Net.Mime.ContentType ct = new System.Net.Mime.ContentType();
            ct.Boundary = this.Boundary;
            ct.CharSet = this.CharSet;
            ct.MediaType = this.MediaType;
            ct.Name = this.Name;
            // ContentType keeps boundary, charset and name among its own parameters. After they
            // are set above, the copied parameters repeat those keys, which the StringDictionary
            // overload overwrites rather than adds.
            this.Parameters.SetColletion(ct.Parameters);
            return ct;
        }
    }
}
