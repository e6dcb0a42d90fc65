/*
 * Holds one attachment as either its bytes or the id of an already stored blob, together with a
 * name, and each public constructor sets only one of the two. The internal fields let Zprava.Save
 * record the order number after inserting the attachment, and the new blob id when bytes were
 * stored. Serialization writes and reads the same five keys through ISerializable.
 */
using System;
using System.Runtime.Serialization;

using AlriDor.Extensions;

namespace AlriDor.Zpravy
{
    [Serializable]
    public class Priloha : ISerializable
    {
        internal byte[] _obsah;
        internal Int32 _id_zpravy;
        internal Nullable<Int16> _poradi;
        internal Nullable<int> _id_blob;
        internal String _nazev;

        public Priloha(byte[] obsah, String nazev)
        {
            _obsah = obsah;
            _nazev = nazev;
        }

        public Priloha(int id_blobu, String nazev)
        {
            _id_blob = id_blobu;
            _nazev = nazev;
        }

        /// <summary>
        /// Rebuilds all five fields from the keys GetObjectData writes; SerializationInfo.GetValue
        /// throws if any key is missing.
        /// </summary>
        public Priloha(SerializationInfo serInfo, StreamingContext context)
        {
            _obsah = (byte[])serInfo.GetValue("zpr_obsah", typeof(byte[]));
            _id_blob = (int?)serInfo.GetValue("zpr_blob", typeof(int?));
            _id_zpravy = (Int32)serInfo.GetValue("zpr_id", typeof(Int32));
            _poradi = (Int16?)serInfo.GetValue("zpr_poradi", typeof(Int16?));
            _nazev = (String)serInfo.GetValue("zpr_nazev", typeof(String));
        }

        public Int32? Id_Blob
        {
            get { return _id_blob; }
        }

        public byte[] Obsah
        {
            get
            {
                return _obsah;
            }
            set
            {
                _obsah = value;
            }
        }
        
        public String Nazev
        {
            get
            {
                return _nazev;
            }
            set
            {
                _nazev = value;
            }
        }

        /// <summary>
        /// _id_zpravy and _poradi are written as well, although no public constructor sets them.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("zpr_obsah", _obsah);
            info.AddValue("zpr_id", _id_zpravy);
            info.AddValue("zpr_blob", _id_blob);
            info.AddValue("zpr_poradi", _poradi);
            info.AddValue("zpr_nazev", _nazev);
        }
    }
}
