/*
 * Represents one message with its body as bytes, its attachments, delivery window and send state,
 * and moves it between memory and the zpravy tables through the Zpravy class and SqlPrikaz.
 * Zprava(int) queries one row through Zpravy and copies the first result in with CopyFrom. Save
 * inserts a new row when Id is 0 or updates every column otherwise, rewrites the attachment rows,
 * then reloads itself from the database. Verificate records the result of a delivery attempt,
 * counting Pokus down, and then calls Save. Telo_text turns the body bytes into text using
 * Kodovani and Crypto_type, checking a CMS signature when the type is 1.
 */
using System;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using AlriDor.Zpravy;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Zpravy
{
    public class Zprava
    {
        /// <summary>
        /// Many names are aliases of Portal, Email, Disk, Ftp or AplikačníServer and carry no value
        /// of their own, so the alias used when a message is created is not kept; which of several
        /// equal names Enum.ToString returns, as AddToDataRow uses for typ_text, is not defined.
        /// </summary>
        public enum TypZpravy
        {
            Portal = 0,
            Email = 1,
            Telefon = 2,
            Disk = 3,
            Ftp = 4,
            AplikačníServer = 5,
            DatováSchránka = 6,
            typEmail = Email,
            e_mail = Email,
            /// <summary>
            /// The only member whose value lies outside 0 to 6.
            /// </summary>
            typTestEmail = 10,
            Novy = Email, Notif = Email, Interni = Portal, Zprava = Portal,
            // names the application server's tasks use: mails, and their run records for the server (address "-1")
            email = Email, eMail = Email, EMail = Email, EMAIL = Email, Mail = Email, Smtp = Email, Notifikace = Email, FTP = Ftp, Soubor = Disk,
            Chyba = AplikačníServer, Info = AplikačníServer, Internet = AplikačníServer, Normal = AplikačníServer, Normalni = AplikačníServer, Other = AplikačníServer,
            PRENOS = AplikačníServer, System = AplikačníServer, Text = AplikačníServer, Vystup = AplikačníServer, Aktualizace_kurzovniho_listku = AplikačníServer
        }

        /// <summary>
        /// Stav zprávy (sloupec stav), jak jej popisuje AddToDataRow; 0 = vyřízená.
        /// </summary>
        public enum StavZpravy
        {
            /// <summary>
            /// Stav itself is kept as a short rather than as this enum; AddToDataRow shows 1 as
            /// "Nová" and gives 0 or any value outside 1–4 an empty text.
            /// </summary>
            Ceka = 1,
            Nedoruceno = 2,
            Odeslano = 3,
            Doruceno = 4
        }

        internal int _id;
        internal Nullable<int> _re_id;
        internal Nullable<int> _notif_id;
        private TypZpravy _typ;
        private String _adresa;
        private Nullable<decimal> _odesilatel;
        private String _predmet;
        private byte[] _telo;
        private Nullable<DateTime> _datum_od;
        private Nullable<DateTime> _datum_do;
        private Nullable<DateTime> _cas_od;
        private Nullable<DateTime> _cas_do;
        private short _priorita;
        private bool _storno;
        private short _grupa;
        /// <summary>
        /// Attempts still allowed: the parameterless constructor starts at 3, each failed
        /// Verificate call lowers it by one, and a failure at 0 cancels the message.
        /// </summary>
        internal short _pokus;
        /// <summary>
        /// Verificate sets it to 0 both after a success and when the attempts have run out.
        /// </summary>
        internal short _stav;
        internal Nullable<DateTime> _vlozeno;
        internal Nullable<DateTime> _nedoruceno;
        internal Nullable<DateTime> _odeslano;
        internal Nullable<DateTime> _doruceno;
        internal short _pocet_priloh;
        /// <summary>
        /// Starts as an empty list for every instance, including one built by Zprava(int), because
        /// field initializers run for each constructor.
        /// </summary>
        private List<Priloha> _prilohy = new List<Priloha>();
        /// <summary>
        /// Only the parameterless constructor sets UTF-8; Zprava(int) takes the encoding from the
        /// loaded message through CopyFrom, and Telo_text and Save both use it to convert the body.
        /// </summary>
        internal Encoding _kodovani;
        private String _cert;
        /// <summary>
        /// Body format read by Telo_text: 0 means plain encoded text, 1 a CMS signed message; the
        /// Telo_text setter writes only while it is 0.
        /// </summary>
        private short _crypto;
        internal String _chyba;
        private String _info;
        private String _priloha_heslo;
        /// <summary>
        /// Id of the body in the blob table; Save passes it by reference to SaveByteToInfoBlob and
        /// writes the resulting id to the telo column.
        /// </summary>
        internal Nullable<int> _telo_id_blobu;
        private Nullable<int> _id_pozadavku;
        private Boolean _email_sablona;

        public Zprava()
        {
            _kodovani = Encoding.UTF8;
            _pokus = 3;
        }

        /// <summary>
        /// Loads message p_id through a Zpravy query that leaves every other filter null; when no
        /// row comes back nothing is copied, so Id stays 0, Pokus 0 and Kodovani null, since this
        /// constructor does not chain to the parameterless one.
        /// </summary>
        public Zprava(Int32 p_id)
        {
            Zpravy z = new Zpravy(p_id, null, null, null, null, null, null, null, null, null, null, true, true, null);
            if (z.ListZprav != null && z.ListZprav.Count > 0)
                CopyFrom(z.ListZprav[0]);
        }

        /// <summary>
        /// Chains to this() first because the Telo_text setter below needs Kodovani set, and stores
        /// the text only while Crypto_type is 0, as it is on a new instance.
        /// </summary>
        public Zprava(TypZpravy p_typ, String p_adresa, decimal p_odesilatel, String p_predmet, String p_telo) : this()
        {
            Typ = p_typ;
            Adresa = p_adresa;
            Odesilatel = p_odesilatel;
            Predmet = p_predmet;
            Telo_text = p_telo;
        }

        /// <summary>
        /// A null priority or group leaves the default 0; the date and time bounds are copied as
        /// given, null included.
        /// </summary>
        public Zprava(TypZpravy p_typ, String p_adresa, decimal p_odesilatel, String p_predmet, String p_telo, Nullable<DateTime> p_datum_od, Nullable<DateTime> p_datum_do, Nullable<DateTime> p_cas_od, Nullable<DateTime> p_cas_do, short? p_priorita, short? p_grupa)
            : this(p_typ, p_adresa, p_odesilatel, p_predmet, p_telo)
        {
            Datum_od = p_datum_od;
            Datum_do = p_datum_do;
            Cas_od = p_cas_od;
            Cas_do = p_cas_do;
            if (p_priorita != null)
                Priorita = (short)p_priorita;
            if (p_grupa != null)
                Grupa = (short)p_grupa;
        }
        /// <summary>
        /// ID zprávy v databázi
        /// </summary>
        public int Id
        {
            get { return _id; }
        }
        /// <summary>
        /// ID navázané zprávy
        /// </summary>
        public Nullable<int> Re_Id
        {
            get { return _re_id; }
        }
        /// <summary>
        /// Rozšířené ID pro webovou notifikaci
        /// </summary>
        public Nullable<Int32> Notif_Id
        {
            get { return _notif_id; }
        }
        /// <summary>
        /// Typ zprávy
        /// </summary>
        public TypZpravy Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }
        /// <summary>
        /// Cílová adresa zprávy
        /// </summary>
        public String Adresa
        {
            get { return _adresa; }
            set
            {
                _adresa = value;
                // Cuts the address to its first 80 characters, e.g. 95 characters become 80; null
                // is stored as null.
                _adresa = (_adresa != null) ? ((_adresa.Length <= 80) ? _adresa : _adresa.Substring(0, 80)) : _adresa;
            }
        }
        public Nullable<decimal> Odesilatel
        {
            get { return _odesilatel; }
            set { _odesilatel = value; }
        }
        /// <summary>
        /// Has an internal setter and is not among the values CopyFrom copies, so it keeps whatever
        /// value code in this assembly last gave it, also after Save reloads the message.
        /// </summary>
        public String OdesilatelJmeno
        {
            get;
            internal set;            
        }
        public String Predmet
        {
            get { return _predmet; }
            set
            {
                _predmet = value;
                // Cut to 80 characters like Adresa; _predmet is written only here, so CopyFrom and
                // Save never carry a longer subject.
                _predmet = (_predmet != null) ? ((_predmet.Length <= 80) ? _predmet : _predmet.Substring(0, 80)) : _predmet;
            }
        }
        public byte[] Telo
        {
            get
            {
                return _telo;
            }
            set
            {
                _telo = value;
            }
        }
        public String Telo_text
        {
            // Returns null when there is no body, when the signature check fails, or when
            // Crypto_type is neither 0 nor 1.
            get
            {
                if (Telo != null)
                    switch (Crypto_type)
                    {
                        case 0: //bez šifrování
                            // Portal bodies go through HtmlSanitize before being returned; other
                            // types get the decoded text unchanged.
                            if(Typ == TypZpravy.Portal)
                                return Kodovani.GetString(Telo).HtmlSanitize();
                            else
                                return Kodovani.GetString(Telo);
                        case 1: //prostý podpis
                            SignedCms zprava = new SignedCms();
                            zprava.Decode(Telo);
                            // CheckSignature(true) verifies only the signature, not the signer's
                            // certificate chain; any exception from it makes the whole getter
                            // return null.
                            try { zprava.CheckSignature(true); }
                            catch { return null; }
                            string uzprava = Kodovani.GetString(zprava.ContentInfo.Content);
                            if(Typ == TypZpravy.Portal)
                                uzprava = uzprava.HtmlSanitize();
                            // A signed body that starts with MIME headers loses them up to the
                            // first empty line: for "Content-Type: text/plain\n\nAhoj" the second
                            // '\n' is at index 25, so the text from index 26, "Ahoj", is returned;
                            // with no "\n\n" the index is 0 and the whole text stays.
                            if (uzprava.StartsWith("Content-Type"))
                                return uzprava.Substring(indexOftwospaces(uzprava));
                            else
                                return uzprava;
                    }
                return null;
            }
            set
            {
                // Only an unencrypted body can be set as text; for any other Crypto_type the
                // assignment is ignored and Telo keeps its bytes.
                if (Crypto_type == 0)
                    Telo = Kodovani.GetBytes(value);
            }
        }
        public String Telo_hex
        {
            get 
            {
                if (Telo != null)
                {
                    // Two lowercase hex digits per byte, so the builder is sized to twice the body
                    // length; {0x0A, 0xFF} gives "0aff".
                    StringBuilder sb = new StringBuilder(Telo.Length * 2);

                    foreach (byte b in Telo)
                        sb.AppendFormat("{0:x2}", b);

                    return sb.ToString();
                }
                return null;
            }
        }
        /// <summary>
        /// ID v zadané tabulce blobů pro tělo zprávy
        /// </summary>
        public Nullable<int> Telo_id
        {
            get { return _telo_id_blobu; }
        }
        public List<Priloha> Prilohy
        {
            get
            {
                return _prilohy;
            }
            set
            {
                _prilohy = value;
            }
        }
        public Int16 Pocet_priloh
        {
            // Not counted from Prilohy; it returns the internal _pocet_priloh, which CopyFrom
            // takes from the loaded message.
            get
            {
                return _pocet_priloh;
            }
        }
        public Nullable<DateTime> Datum_od
        {
            get
            {
                return _datum_od;
            }
            set
            {
                _datum_od = value;
            }
        }
        public Nullable<DateTime> Datum_do
        {
            get
            {
                return _datum_do;
            }
            set
            {
                _datum_do = value;
            }
        }

        public Nullable<DateTime> Cas_od
        {
            get
            {
                return _cas_od;
            }
            set
            {
                _cas_od = value;
            }
        }
        public Nullable<DateTime> Cas_do
        {
            get
            {
                return _cas_do;
            }
            set
            {
                _cas_do = value;
            }
        }

        public Int16 Priorita
        {
            get { return _priorita; }
            set { _priorita = value; }
        }
        public Boolean Storno
        {
            get { return _storno; }
            set { _storno = value; }
        }
        public Int16 Grupa
        {
            get { return _grupa; }
            set { _grupa = value; }
        }
        public Int16 Stav
        {
            get
            {
                return _stav;
            }
        }
        public Int16 Pokus
        {
            get
            {
                return _pokus;
            }
        }
        public Nullable<DateTime> Vlozeno
        {
            get { return _vlozeno; }
        }
        public Nullable<DateTime> Nedoruceno
        {
            get { return _nedoruceno; }
            set { _nedoruceno = value; }
        }
        public Nullable<DateTime> Odeslano
        {
            get { return _odeslano; }
        }
        public Nullable<DateTime> Doruceno
        {
            get { return _doruceno; }
            set { _doruceno = value; }
        }
        public Encoding Kodovani
        {
            get { return _kodovani; }
        }
        public String Certifikat
        {
            get
            {
                return _cert;
            }
            set
            {
                _cert = value;
            }
        }
        public Int16 Crypto_type
        {
            get { return _crypto; }
            set { _crypto = value; }
        }

        public String Chyba
        {
            get { return _chyba; }
        }

        public String Info
        {
            get { return _info; }
            set { _info = value; }
        }
        public Nullable<int> IdPozadavku
        {
            get { return _id_pozadavku; }
            set { _id_pozadavku = value; }
        }

        public Boolean EmailSablona
        {
            get { return _email_sablona; }
            set { _email_sablona = value; }
        }

        public String Priloha_Heslo
        {
            get { return _priloha_heslo; }
            set { _priloha_heslo = value; }
        }

        /// <summary>
        /// Records one delivery attempt: a null outMessage means success, any other value, even an
        /// empty one, means failure, and only a non-empty one is logged and kept in Chyba. Example
        /// with Pokus 3: three failures leave 2, 1 and 0, and the fourth sets Nedoruceno if still
        /// empty, Stav 0 and Storno. Returns true only when the attempt succeeded and Save then
        /// left outMessage null; any exception is logged and gives false.
        /// </summary>
        public Boolean Verificate(String outMessage)
        {
            bool zjisteniReturn = false;
            try 
            {
                if (outMessage != null)
                {
                    if (outMessage.Length > 0)
                    {
                        OLENotifikace.PutToLog(String.Format("Chyba přebrána metodou {0}:{1}", "Verificate", outMessage), "AlriDor.Zpravy.Zprava", "Application", true, true);

                        _chyba = outMessage;
                    }

                    if (Pokus == 0)
                    {
                        // The first failure time is kept; a later call does not overwrite it.
                        if (_nedoruceno == null)
                            _nedoruceno = DateTime.Now;
                        _stav = 0;
                        _storno = true;
                    }
                    else
                    {
                        _pokus = (short)(Pokus - 1);
                    }
                    zjisteniReturn = false;
                }
                else
                {
                    // A success stamps Odeslano with the current time and sets Stav to 0; Pokus is
                    // left as it is.
                    _odeslano = DateTime.Now;
                    _stav = 0;
                    zjisteniReturn = true;
                }

                // Save reuses outMessage for its own error, so a non-null value after it turns a
                // success into false.
                Save(ref outMessage);
                if (outMessage != null)
                        zjisteniReturn = false; 

                return zjisteniReturn;
            }
            catch (Exception e) 
            {
                OLENotifikace.PutToLog(String.Format("Chyba nastala v metodě {0}:{1}", "Verificate", e.Message), "AlriDor.Zpravy.Zprava", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                return false;
            }
        }
        /// <summary>
        /// Pridani dat do DataTable pro zobrazeni.        
        /// </summary>
        /// <param name="table">Nekompletne inicializovany DataTable, do ktereho budou pridana data (dle nazvu v DataTable)</param>
        public DataRow AddToDataRow(ref DataTable table)
        {
            DataRow row = table.NewRow();

            // Pridani dat
            if (table.Columns.Contains("id"))
                row["id"] = Id;
            if (table.Columns.Contains("re_id"))
                row["re_id"] = Re_Id ?? (Object)DBNull.Value;            
            if (table.Columns.Contains("notif_id"))
                row["notif_id"] = Notif_Id ?? (Object)DBNull.Value;
            if (table.Columns.Contains("id_pozadavku"))
                row["id_pozadavku"] = IdPozadavku ?? (Object)DBNull.Value;
            if (table.Columns.Contains("typ"))
            {
                row["typ"] = Typ;
                if (table.Columns.Contains("typ_text"))
                    row["typ_text"] = Typ.ToString();
            }
            if (table.Columns.Contains("adresa"))
                row["adresa"] = Adresa;
            if (table.Columns.Contains("odesilatel"))
                row["odesilatel"] = Odesilatel ?? (Object)DBNull.Value;
            if (table.Columns.Contains("odesilatel_jmeno"))
                row["odesilatel_jmeno"] = OdesilatelJmeno;
            if (table.Columns.Contains("predmet"))
                row["predmet"] = Predmet;
            // The kodovani column holds the encoding's web name, the same form Save writes to the
            // database.
            if (table.Columns.Contains("kodovani"))
                row["kodovani"] = Kodovani.WebName;
            if (table.Columns.Contains("pocet_priloh"))
                row["pocet_priloh"] = Pocet_priloh;
            if (table.Columns.Contains("datum_od"))
                row["datum_od"] = Datum_od ?? (Object)DBNull.Value;
            if (table.Columns.Contains("datum_do"))
                row["datum_do"] = Datum_do ?? (Object)DBNull.Value;
            if (table.Columns.Contains("cas_od"))
                row["cas_od"] = Cas_od ?? (Object)DBNull.Value;
            if (table.Columns.Contains("cas_do"))
                row["cas_do"] = Cas_do ?? (Object)DBNull.Value;
            if (table.Columns.Contains("priorita"))
                row["priorita"] = Priorita;
            if (table.Columns.Contains("storno"))
                row["storno"] = Storno;
            if (table.Columns.Contains("grupa"))
                row["grupa"] = Grupa;
            if (table.Columns.Contains("pokus"))
                row["pokus"] = Pokus;
            if (table.Columns.Contains("stav"))
            {
                row["stav"] = Stav;
                if (table.Columns.Contains("stav_text"))
                {
                    switch (Stav)
                    {
                        case 1:
                            row["stav_text"] = "Nová";
                            break;
                        case 2:
                            row["stav_text"] = "Nedoručeno";
                            break;
                        case 3:
                            row["stav_text"] = "Odesláno";
                            break;
                        case 4:
                            row["stav_text"] = "Doručeno";
                            break;
                        default:
                            row["stav_text"] = "";
                            break;
                    }
                }
            }
            if (table.Columns.Contains("vlozeno"))
                row["vlozeno"] = Vlozeno ?? (Object)DBNull.Value;
            if (table.Columns.Contains("nedoruceno"))
                row["nedoruceno"] = Nedoruceno ?? (Object)DBNull.Value;
            if (table.Columns.Contains("odeslano"))
                row["odeslano"] = Odeslano ?? (Object)DBNull.Value;
            if (table.Columns.Contains("doruceno"))
                row["doruceno"] = Doruceno ?? (Object)DBNull.Value;
            if (table.Columns.Contains("cert_name"))
                row["cert_name"] = Certifikat ?? (Object)DBNull.Value;
            if (table.Columns.Contains("crypto"))
                row["crypto"] = Crypto_type;
            if (table.Columns.Contains("chyba"))
                row["chyba"] = Chyba;
            if (table.Columns.Contains("info"))
                row["info"] = Info;
            // The telo column gets the text decoded by Telo_text rather than the raw bytes.
            if (table.Columns.Contains("telo"))
                row["telo"] = Telo_text;
            if (table.Columns.Contains("telo_id"))
                row["telo_id"] = Telo_id ?? (Object)DBNull.Value;
            table.Rows.Add(row);

            return row;
        }

        /// <summary>
        /// Takes over every stored value of _nova; Telo and Prilohy are assigned as references, so
        /// both objects then share the same array and list, and Adresa and Predmet pass through
        /// their 80-character cut. IdPozadavku, EmailSablona, Priloha_Heslo and OdesilatelJmeno are
        /// not copied.
        /// </summary>
        public void CopyFrom(Zprava _nova)
        {
            _id = _nova._id;                        //ID v DB
            _re_id = _nova.Re_Id;                   //ID navázané zprávy
            _notif_id = _nova._notif_id;            //Unikátní ID zprávy v rámci celé notifikace
            Typ = _nova.Typ;
            Adresa = _nova.Adresa;
            Odesilatel = _nova.Odesilatel;
            Predmet = _nova.Predmet;
            Telo = _nova.Telo;
            _telo_id_blobu = _nova.Telo_id;         //ID v tabulce blobů pro tělo zprávy
            _kodovani = _nova._kodovani;
            Prilohy = _nova.Prilohy;
            _pocet_priloh = _nova.Pocet_priloh;     //informativni, zda jsou prilohy (get)
            Datum_od = _nova.Datum_od;
            Datum_do = _nova.Datum_do;
            Cas_od = _nova.Cas_od;
            Cas_do = _nova.Cas_do;
            Priorita = _nova.Priorita;
            Storno = _nova.Storno;
            Grupa = _nova.Grupa;
            _pokus = _nova.Pokus;
            _stav = _nova.Stav;
            _vlozeno = _nova.Vlozeno;
            _nedoruceno = _nova.Nedoruceno;
            _odeslano = _nova.Odeslano;
            _doruceno = _nova.Doruceno;
            Certifikat = _nova.Certifikat;
            Crypto_type = _nova.Crypto_type;
            Info = _nova.Info;
            _chyba = _nova.Chyba;
        }
        /// <summary>
        /// Metoda pro zapis zpravy. Pokud zprava jeste neni v DB (self.id==0), tak je vlozena a je navic nastaveno self.id podle id v DB.
        /// </summary>
        /// <returns>Vraci ID zpravy</returns>
        public int Save(ref String errorMessage)
        {
            String sSqlOstatni;

            // A new message is inserted only when it has both a body and a subject; if either is
            // null nothing is written to zpravy and Id stays 0.
            if (Id == 0)
            {
                //insert message
                if (Telo != null && Predmet != null)
                {
                    // Zpravy.Insert gets the decoded Telo_text rather than the bytes, the time
                    // bounds as strings from TimeToString6 and the encoding by its web name, and
                    // returns the new id used below.
                    _id = AlriDor.Zpravy.Zpravy.Insert(Notif_Id, Typ, Adresa, Odesilatel, Predmet, Telo_text, Datum_od, Datum_do, Cas_od.TimeToString6(), Cas_do.TimeToString6(), Priorita, Grupa, Pokus, Kodovani.WebName, null, null, Info, Priloha_Heslo, null, ref errorMessage);

                    sSqlOstatni = null;
                    // After the insert at most one extra UPDATE runs: Doruceno wins over
                    // Nedoruceno when both are set, and the chosen time is built into the SQL text
                    // after formatting by DateTimeToString17 and ValueToString.
                    if (Doruceno != null)
                        sSqlOstatni = " UPDATE zpravy SET  doruceno = " + (Doruceno ?? DateTime.Now).DateTimeToString17().ValueToString() +
                                     " WHERE id = " + _id;
                    else if (Nedoruceno != null)
                        sSqlOstatni = " UPDATE zpravy SET  nedoruceno = " + (Nedoruceno ?? DateTime.Now).DateTimeToString17().ValueToString() +
                                     " WHERE id = " + _id;
                    if (sSqlOstatni != null)
                        SqlPrikaz.ExecuteNonQuery(sSqlOstatni, false);
                }
            }
            else
            {
                String sSql;

                // The body bytes are stored in the blob table first because _telo_id_blobu is
                // passed by reference, and the id it holds afterwards is what the telo parameter
                // below writes.
                SqlPrikaz.SaveByteToInfoBlob(ref _telo_id_blobu, 0, null, (short)45, null, null, Telo, true, Kodovani.CodePage, (short)1, null, true);
                String chyba = Chyba;
                // Chyba is cut to 248 characters for the chyba column, e.g. a 300-character error
                // keeps its first 248; null and empty pass unchanged.
                if (!String.IsNullOrEmpty(chyba) && chyba.Length > 248)
                    chyba = chyba.Left(248);
                sSql = "UPDATE zpravy " +
                        "SET re_id = @re_id, " +
                        "notif_id = @notif_id, " +
                        "typ = @typ, " +
                        "odesilatel = @odesilatel, " +
                        "adresa = @adresa, " +
                        "predmet = @predmet, " +
                        "telo = @telo, " +
                        "kodovani = @kodovani, " +
                        "datum_od = @datum_od, " +
                        "datum_do = @datum_do, " +
                        "cas_od = @cas_od, " +
                        "cas_do = @cas_do, " +
                        "priorita = @priorita, " +
                        "stav = @stav, " +
                        "pokus = @pokus, " +
                        "storno = @storno, " +
                        "vlozeno = @vlozeno, " +
                        "nedoruceno = @nedoruceno, " +
                        "odeslano = @odeslano, " +
                        "doruceno = @doruceno, " +
                        "grupa = @grupa, " +
                        "crypto = @crypto, " +
                        "cert_name = @cert_name, " +
                        "cert_typ = @cert_typ, " +
                        "chyba = @chyba, " +
                        "info = @info " +
                        "WHERE id = @id";
                // Every column is rewritten from the current properties: Storno goes as 1 or 0,
                // cert_typ is 1 only when Certifikat is non-empty, and the vlozeno, nedoruceno,
                // odeslano and doruceno stamps go as strings from DateTimeToString17, while
                // datum_od and datum_do go as DateTime.
                ParametryPrikazu parPrikazu = new ParametryPrikazu() { { "id", Id }, 
                                                                    { "re_id", Re_Id, DbType.Int32 }, 
                                                                    { "notif_id", Notif_Id, DbType.Int32 },
                                                                    { "typ", Typ, DbType.Int16 }, 
                                                                    { "odesilatel", Odesilatel, DbType.Decimal }, 
                                                                    { "adresa", Adresa, DbType.String },
                                                                    { "predmet", Predmet, DbType.String }, 
                                                                    { "telo", _telo_id_blobu, DbType.Int32 }, 
                                                                    { "kodovani", Kodovani.WebName, DbType.String },
                                                                    { "datum_od", Datum_od, DbType.DateTime }, 
                                                                    { "datum_do", Datum_do, DbType.DateTime }, 
                                                                    { "cas_od", Cas_od.TimeToString6(), DbType.String },
                                                                    { "cas_do", Cas_do.TimeToString6(), DbType.String }, 
                                                                    { "priorita", Priorita, DbType.Int16 }, 
                                                                    { "stav", (short)Stav, DbType.Int16 },
                                                                    { "pokus", Pokus, DbType.Int16 },
                                                                    { "storno", Storno ? 1 : 0, DbType.Int16 },
                                                                    { "vlozeno", (Vlozeno != null) ? ((DateTime)Vlozeno).DateTimeToString17() : null, DbType.String },
                                                                    { "nedoruceno", (Nedoruceno != null) ? ((DateTime)Nedoruceno).DateTimeToString17() : null, DbType.String },
                                                                    { "odeslano", (Odeslano != null) ? ((DateTime)Odeslano).DateTimeToString17() : null, DbType.String },
                                                                    { "doruceno", (Doruceno != null) ? ((DateTime)Doruceno).DateTimeToString17() : null, DbType.String },
                                                                    { "grupa", Grupa, DbType.Int16 },
                                                                    { "crypto", Crypto_type, DbType.Int16 },
                                                                    { "cert_name", Certifikat, DbType.String },
                                                                    { "cert_typ", !String.IsNullOrEmpty(Certifikat) ? 1 : 0, DbType.Int16 },
                                                                    { "chyba", chyba, DbType.String },
                                                                    { "info", Info, DbType.String }                                    
                                                                };
                SqlPrikaz.ExecuteNonQuery(sSql, ref parPrikazu, false);
            }

            //vlozeni priloh do DB
            if (Prilohy.Count > 0)
                SqlPrikaz.ExecuteNonQuery("DELETE FROM zpr_prilohy WHERE id_zpravy = " + Id.ValueToString(), false);
            // Old attachment rows are deleted only when the list is non-empty, so an empty list
            // leaves stored ones in place. Each attachment is then inserted by its blob id if it
            // has one, otherwise by its bytes, which also sets its new blob id; one with neither
            // is skipped. Either insert returns the order number kept in _poradi.
            foreach (Priloha priloha in Prilohy)
            {
                if (priloha.Id_Blob != null)
                    priloha._poradi = (Int16)Zpravy.InsertPriloha(Id, (int)priloha.Id_Blob, priloha.Nazev);
                else if (priloha.Obsah != null)
                    priloha._poradi = (Int16)Zpravy.InsertPriloha(Id, priloha.Obsah, priloha.Nazev, out priloha._id_blob);
            }

            //refresh
            CopyFrom(new Zprava(Id));

            // Id here is the one from the reload; since CopyFrom copies default values when
            // Zprava(Id) finds no row, a row that cannot be read back makes Save return 0.
            return Id;
        }

        /// <summary>
        /// Osekani vysledku - najde dva po sobe jdouci konce radku a vrati index za nimi
        /// </summary>
        /// <param name="text">Vystup z funkce</param>
        /// <returns></returns>
        private Int32 indexOftwospaces(String text)
        {
            char predchozi = ' ';
            Int32 index = 0;
            foreach (char hodnota in text)
            {
                if (hodnota == '\n' && predchozi == '\n')
                    return index + 1;

                predchozi = hodnota;
                index++;
            }

            return 0;
        }
    }
}
