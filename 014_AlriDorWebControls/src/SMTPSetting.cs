/*
 * Holds outgoing-mail settings read from application parameters through Parametry.ParametrCti.
 * NastavSMTPzDB fills all the fields at once. It runs from the dbName constructor and whenever
 * DBName is set, while the parameterless constructor leaves everything unset except the empty
 * address and port. Before reading, it creates Globals.Db only when none exists, so the database
 * name matters only if no shared database has been created yet.
 */
using System;

namespace AlriDor.WebControls
{
    public class SMTPSetting
    {
        private string _odesilatel;
        private string _SMTPAdresa = "";
        private string _SMTPPort = "";
        private bool _SMTPSSL;
        private string _SMTPUser;
        private string _SMTPHeslo;
        private string _kodovani;
        private string _dbName = null;

        public SMTPSetting()
        {
        }
        public SMTPSetting(string dbName)
        {
            _dbName = dbName;
            NastavSMTPzDB();
        }

        public void NastavSMTPzDB()
        {
            if (Globals.Db == null)
            {
                if (string.IsNullOrWhiteSpace(_dbName))
                    Globals.Db = Data.DatabasePodleParam.Create(null);
                else
                    Globals.Db = Data.DatabasePodleParam.Create(_dbName);
            }
            // Each load overwrites the values set earlier through the property setters.
            _SMTPHeslo = Parametry.ParametrCti("Email Heslo");
            // SSL is on only when the parameter is exactly "a"; any other value, including "A",
            // turns it off.
            _SMTPSSL = (Parametry.ParametrCti("Email EnableSSL") == "a") ? true : false;
            _SMTPUser = Parametry.ParametrCti("Email Uživatel");
            _kodovani = Parametry.ParametrCti("Email kódování");
            _odesilatel = Parametry.ParametrCti("Email KSPortálu");
            // Expects "host,port", so "mail,25" gives address "mail" and port "25". With no comma
            // or with more than one, the address and port keep their previous values.
            string[] h = Parametry.ParametrCti("Email SMTP").Split(',');
            if (h.Length == 2)
            {
                _SMTPAdresa = h[0];
                _SMTPPort = h[1];
            }
        }

        [System.ComponentModel.Category("Behavior")]
        public string SMTPHeslo
        {
            get { return _SMTPHeslo; }
            set { _SMTPHeslo = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public string DBName
        {
            get { return _dbName; }
            // Setting the name reloads all settings and discards manual changes.
            set
            {
                _dbName = value;
                NastavSMTPzDB();
            }
        }

        [System.ComponentModel.Category("Behavior")]
        public string SMTPUzivatel
        {
            get { return _SMTPUser; }
            set { _SMTPUser = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public bool SMTPSSL
        {
            get { return _SMTPSSL; }
            set { _SMTPSSL = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public string SMTPPort
        {
            get { return _SMTPPort; }
            set { _SMTPPort = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public string SMTPAdresa
        {
            get { return _SMTPAdresa; }
            set { _SMTPAdresa = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public string Kodovani
        {
            get { return _kodovani; }
            set { _kodovani = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        public string Odesilatel
        {
            get { return _odesilatel; }
            set { _odesilatel = value; }
        }
    }
}
