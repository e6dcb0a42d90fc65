/*
 * Imports attendance rows from semicolon-separated text, read from a file or an uploaded string,
 * into the dch_casy table for one period and batch number. Process first loads the arrival,
 * departure and break codes from Globals.DchKody, then parses each line after the header into Zazn
 * records held in Zaznamy. Unless JenKontroly is set, it then replaces the batch's rows in the
 * period. Each record becomes arrival and departure passages with the break cut out, break
 * passages, and duration rows for the hour columns. Parsing problems are collected in Errors in
 * check-only mode and thrown otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriDor.Extensions;
using Itenso.TimePeriod;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.Taldetec
{
    public class ImportDochazkaTaldetec
    {
        public string CestaNazevSouboru { get; set; }
        /// <summary>
        /// Created once in the constructor and never cleared, so reading twice with the same
        /// instance appends to the earlier records. _readRow also uses it to look up earlier rows
        /// with the same personal number.
        /// </summary>
        List<Zazn> Zaznamy { get; set; }

        public int KodPrichod { get; set; }
        public int KodOdchod { get; set; }
        public int KodPrestavka { get; set; }
        public int CisloDavky { get; set; }
        public DateTime Obdobi { get; set; }
        public bool JenKontroly { get; set; }

        /// <summary>
        /// Replaced by a new list at the start of each read, so it is null until GetZaznamy or
        /// GetZaznamyFromUpload has run.
        /// </summary>
        List<ChybaTelvivioImport> Errors { get; set; }

        public ImportDochazkaTaldetec(string file, DateTime obdobi, int cislo_davky, bool jen_kontroly)
        {
            this.CestaNazevSouboru = file;
            this.Zaznamy = new List<Zazn>();
            this.CisloDavky = cislo_davky;
            this.Obdobi = obdobi;
            this.JenKontroly = jen_kontroly;
        }
        /// <summary>
        /// Leaves the file path null. Such an instance can read records only through
        /// GetZaznamyFromUpload, because GetZaznamy opens CestaNazevSouboru.
        /// </summary>
        public ImportDochazkaTaldetec(DateTime obdobi, int cislo_davky, bool jen_kontroly)
            : this(null, obdobi, cislo_davky, jen_kontroly)
        {

        }

        public void GetZaznamyFromUpload(string str)
        {
            Errors = new List<ChybaTelvivioImport>();

            using (TextReader reader = new StringReader(str))
            {
                int noZazn = 0;
  

                using (Microsoft.VisualBasic.FileIO.TextFieldParser textFieldParser 
                    = new Microsoft.VisualBasic.FileIO.TextFieldParser(reader))
                {
                    textFieldParser.Delimiters = new string[] { ";" };

                    int i = 0;
                    while (!textFieldParser.EndOfData)
                    {
                        i += 1;
                        string line = textFieldParser.ReadLine();
                        
                        if (i != 1)
                        {
                            Zazn z = this._readRow(line, i);

                            // A row counts as empty when _readRow returns no positive personal
                            // number, either because column C does not parse or because the
                            // employee has no valid employment relation. One empty row between
                            // data rows is tolerated; two in succession stop reading and the
                            // remaining lines are ignored.
                            if (z.OsCislo > 0)
                            {
                                noZazn = 0;
                                Zaznamy.Add(z);
 
                            }
                            else
                            {
                                noZazn += 1;
                            }
                            if (noZazn >= 2)
                            {
                                break;
           
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Copies the arrival, departure and break codes from the attendance settings and throws if
        /// any of them is missing. It must run before UlozZaznamy, which writes these codes.
        /// </summary>
        public void TestNastaveni()
        {
            Dochazka.ParametryDochazky paramDoch = new Dochazka.ParametryDochazky();
            if (Globals.DchKody.KodyPrest == "|")
            {
                throw new Exception("V KS docházce není nastaven kód s identifikací 'přestávka'");
            }
            else
            {           
                // The break setting is a pipe-separated list where "|" alone means none. The first
                // non-empty entry is used, so "|12|15|" gives 12.
                this.KodPrestavka = Convert.ToInt32(Globals.DchKody.KodyPrest.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0]);
            }
            if (Globals.DchKody.KodOdchod == 0)
            {
                throw new Exception("V KS docházce není nastaven kód s identifikací 'odchod'");
            }
            else
            {
                this.KodOdchod = Globals.DchKody.KodOdchod;
            }
            if (Globals.DchKody.KodPrac == 0)
            {
                throw new Exception("V KS docházce není nastaven kód s identifikací 'příchod'");
            }
            else
            {
                this.KodPrichod = Globals.DchKody.KodPrac;
            }
        }

        public void Process()
        {
            // Settings are checked before anything is read, so a missing code fails without
            // touching data. In check-only mode nothing is written.
            this.TestNastaveni();

            this.GetZaznamy();

            if (!JenKontroly)
            {
                this.UlozZaznamy();
            }
        }

  
        public void GetZaznamy()
        {
            Errors = new List<ChybaTelvivioImport>();

            List<string> lines = File.ReadLines(CestaNazevSouboru).ToList();

            int noZazn = 0;

            for (int i = 0; i < lines.Count(); i++)
            {
                // Index 0 is the header. Other lines are passed as 1-based numbers (index 1
                // becomes row 2) for error messages.
                if (i != 0)
                {
                    string line = lines[i];

                    Zazn z = this._readRow(line, i + 1);

                    if (z.OsCislo > 0)
                    {
                        noZazn = 0;
                        Zaznamy.Add(z);

                    }
                    else
                    {
                        noZazn += 1;
                    }
                    // Same stop rule as the upload variant: two consecutive empty rows end the
                    // read.
                    if (noZazn >= 2)
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// First deletes earlier rows of this batch within the period, matched on n_pole1 =
        /// CisloDavky, so importing the same batch again replaces it instead of duplicating it.
        /// Then every record is inserted, and any failure is rethrown after _processFileChyba.
        /// </summary>
        public void UlozZaznamy()
        {
            try
            {

                //smaz dávku
                Data.SqlPrikaz.ExecuteNonQuery("delete from dch_casy where cas between @cas_od and @cas_do and n_pole1=@cislo_davky",
                    true,
                    new Data.ParametryPrikazu {
                                                new Data.VelmeZo("cas_od", System.Data.DbType.String, Obdobi.DateTimeToString17() ),
                                                new Data.VelmeZo("cas_do", System.Data.DbType.String, Obdobi.PosledniDen().PosledniMinuta().DateTimeToString17() ),
                                                new Data.VelmeZo("cislo_davky", System.Data.DbType.Int32, this.CisloDavky)
                                              }
                    );

                // ulož zaznamy
                foreach (Zazn z in Zaznamy)
                {
                this._insert(z);

                }

        }
            catch(Exception e)
            {
                this._processFileChyba();
                throw e;
            }
        }
        private void _processFileChyba()
        {
        }

        private Zazn _readRow(string line, int index)
        {
            Zazn z = new Zazn();

            z.CisloDavky = this.CisloDavky;

            decimal d;
            string[] array;
            array = line.Split(new char[] { ';' });
            if (decimal.TryParse(array[2], out d))
            {
                z.OsCislo = d;
            }
            else
            {
                // A line without a numeric column C returns a record with personal number 0, which
                // the caller treats as empty; no error is reported for it.
                return z;
            }
            DateTime datum;
            TimeSpan ts;
            bool tisk = false;
            decimal dval;

            if (!DateTime.TryParse(array[0],out datum))
            {
                this._error(CestaNazevSouboru, "Neplatný datumový údaj ve sloupci A", index);
                return z; 
            }

            if (TimeSpan.TryParse(array[4],out ts))
            {
                z.Start = datum;
                z.Start = z.Start.Value.Add(ts);
            }
            else
            {
                this._error(CestaNazevSouboru, "Neplatný časový údaj ve sloupci E", index);
                return z; 
            }

            if (TimeSpan.TryParse(array[5],out ts))
            {
                z.End = datum;
                z.End = z.End.Value.Add(ts);
            }
            else
            {
                this._error(CestaNazevSouboru, "Neplatný časový údaj ve sloupci F", index);
                return z; 
            }

            // An out-of-period date is reported but does not stop parsing, so in check-only mode
            // the row still goes through the remaining checks.
            tisk = false;
            if (z.Start != null && ((Convert.ToDateTime(z.Start).Date < this.Obdobi
                || (Convert.ToDateTime(z.Start).Date > Convert.ToDateTime(this.Obdobi).PosledniDen()))))
            {
                tisk = true;
            }

            if (z.End != null && ((Convert.ToDateTime(z.End).Date < this.Obdobi
                || (Convert.ToDateTime(z.Start).Date > Convert.ToDateTime(this.Obdobi).PosledniDen()))))
            {
                tisk = true;
            }
            if (tisk)
            {
                this._error(CestaNazevSouboru, "Datum v souboru nespadá do zpracovávaného období v docházce", index);
            }

            if (TimeSpan.TryParse(array[6],out ts))
            {
                z.PrestavkaOd = datum;
                z.PrestavkaOd = z.PrestavkaOd.Value.Add(ts);
            }
            else
            {
                this._error(CestaNazevSouboru, "Neplatný časový údaj ve sloupci G", index);
                return z; 
            }

           if (TimeSpan.TryParse(array[7],out ts))
            {
                z.PrestavkaDo = datum;
                z.PrestavkaDo = z.PrestavkaDo.Value.Add(ts);
            }
            else
            {
                this._error(CestaNazevSouboru, "Neplatný časový údaj ve sloupci H", index);
                return z; 
            }

            // A break whose start lies after its end is rejected. Equal times pass here, and
            // _insert then writes no break passages for them.
            if (z.PrestavkaOd > z.PrestavkaDo) 
            {
                this._error(CestaNazevSouboru, "Počátek přestávky později než začátek", index);
                return z; 
            }

            // An empty or unparsable hour column leaves its value null, so no duration row is
            // written for that code. Parsing uses the current culture.
            dval = default(decimal);
            if (Decimal.TryParse(array[8],out dval))
                z.Kod506 = dval;

            dval = default(decimal);
            if (Decimal.TryParse(array[9],out dval))                
                z.Kod515 = dval;                

            dval = default(decimal);
            if (Decimal.TryParse(array[10],out dval))
                z.Kod521 = dval;

            dval = default(decimal);
            if (Decimal.TryParse(array[11],out dval))
                z.Kod571 = dval;

            dval = default(decimal);
            if (Decimal.TryParse(array[12],out dval))
                z.Kod572 = dval;

            dval = default(decimal);
            if (Decimal.TryParse(array[13],out dval))
                z.Kod575 = dval;

            dval = default(decimal);
            if (Decimal.TryParse(array[14],out dval))
                z.Kod579 = dval;

            //dopočítat stř a poměr
            if (z.NecoVyplneno)
            {
                // Start is already set whenever this point is reached, so this block runs for
                // every row that passed the checks above. The relation number is reused from an
                // earlier record with the same personal number; otherwise it is looked up for
                // today's date, not the row's date. A negative result discards the row by
                // returning an empty record, which the caller counts toward the two-empty-rows
                // stop.
                short no_pomer = Zaznamy.FirstOrDefault(aa=> aa.OsCislo == z.OsCislo)?.CisloPom ?? -1;
                // už v kolekci není
                if (no_pomer == -1)
                {
                    //najdi
                    Funkce.Prac_pom.Platny_Pomer_Den(z.OsCislo,DateTime.Now.Date,out no_pomer);
                    //pokud se nenajde, jde o jiného pracovníka, neber ho
                    if (no_pomer < 0)
                    {
                        return new Zazn();
                    }
                }
                z.CisloPom = no_pomer;

                // The centre is looked up for the row's date through Get_prac_str only when no
                // earlier record with this personal number carries one.
                string stredisko = Zaznamy.FirstOrDefault(aa => aa.OsCislo == z.OsCislo)?.Stredisko ?? "";
                if (string.IsNullOrEmpty(stredisko))
                {
                    z.Stredisko = Funkce.Prac_pom.Get_prac_str(z.OsCislo, z.CisloPom, datum.Date);
                }
            }

            return z;

        }

        /// <summary>
        /// In check-only mode the error is only recorded and parsing continues. Otherwise the whole
        /// import stops with an exception, and in a web app the message omits the file name.
        /// </summary>
        void _error(string soubor, string error, int radek)
        {
            if (this.JenKontroly)
            {
                Errors.Add(new ChybaTelvivioImport { Text = error, Radek = radek });
            }
            else
            {
                if (Globals.IsWebApp())
                {
                    throw new AlriDor.Exceptions.NoticeException(String.Format("Na řádku {0} {1}", radek, error));
                }
                else
                {
                    throw new Exception(String.Format("V souboru {0} na řádku {1} {2}", this.CestaNazevSouboru, radek, error));
                }
            }
        }

        /// <summary>
        /// Example: work from 07:00 to 15:30 with a break from 11:00 to 11:30. _zapisStartsEnds
        /// writes arrival 07:00:01, departure 11:00, arrival 11:30:01 and departure 15:30. Then
        /// this method writes the break code at 11:00:01 and a departure at 11:30. Equal start and
        /// end, or equal break bounds, skip those passages. Then one duration row is written per
        /// hour column that has a value.
        /// </summary>
        private void _insert(Zazn z)
        {
            //od do
            if (z.Start != null && z.End !=null)
                {
                if (z.Start != z.End)
                    {
                       this._zapisStartsEnds(z);
                    }
                }

            //přest
            if (z.PrestavkaOd != null && z.PrestavkaDo != null)
            {
                if (z.PrestavkaOd != z.PrestavkaDo)
                {
                    this._zapisPruchod(z, this.KodPrestavka, Convert.ToDateTime(z.PrestavkaOd).AddSeconds(1));
                    this._zapisPruchod(z, this.KodOdchod, Convert.ToDateTime(z.PrestavkaDo));
                }
            }            

            if (z.Kod506 != null)
                this._zapisDobu(z, 506, z.Kod506.Value);
            if (z.Kod515 != null)
                this._zapisDobu(z, 515, z.Kod515.Value);
            if (z.Kod521 != null)
                this._zapisDobu(z, 521, z.Kod521.Value);
            if (z.Kod571 != null)
                this._zapisDobu(z, 571, z.Kod571.Value);
            if (z.Kod572 != null)
                this._zapisDobu(z, 572, z.Kod572.Value);
            if (z.Kod575 != null)
                this._zapisDobu(z, 575, z.Kod575.Value);
            if (z.Kod579 != null)
                this._zapisDobu(z, 579, z.Kod579.Value);
        }

        /// <summary>
        /// When a break exists, the work range minus the break is written as one arrival and
        /// departure pair per remaining piece. A break outside the work range leaves the single
        /// piece unchanged. Every arrival is placed one second after its start, so it never shares
        /// a timestamp with a departure at that moment.
        /// </summary>
        void _zapisStartsEnds(Zazn z)
            {

            if (z.PrestavkaOd != null && z.PrestavkaDo != null)
            {
                TimePeriodCollection prace = new TimePeriodCollection();
                prace.Add(new TimeRange(z.Start.Value, z.End.Value));
                TimePeriodCollection prace_remove = prace;
                TimePeriodCollection prestavky = new TimePeriodCollection();
                prestavky.Add(new TimeRange((DateTime)z.PrestavkaOd, (DateTime)z.PrestavkaDo));
                TimePeriodCollection prestavky_add = prestavky;
                TimePeriodSubtractor<TimeRange> prace_bez_prestavek = new TimePeriodSubtractor<TimeRange>();
                foreach (TimeRange ppp in prace_bez_prestavek.SubtractPeriods(prace_remove, prestavky_add, true))
                {
                    this._zapisPruchod(z, this.KodPrichod, ppp.Start.AddSeconds(1));
                    this._zapisPruchod(z, this.KodOdchod, ppp.End);
                }
            }
            else
            {
                this._zapisPruchod(z, this.KodPrichod, Convert.ToDateTime(z.Start).AddSeconds(1));
                this._zapisPruchod(z, this.KodOdchod, Convert.ToDateTime(z.End));
            }
            }

            /// <summary>
            /// Each passage row stores the batch number in N_pole1, which is the column UlozZaznamy
            /// deletes by on a later import of the same batch.
            /// </summary>
            void _zapisPruchod(Zazn z, int kod, DateTime cas)
        {
            AlriDor.Dochazka.Dch_Casy.DbInsert(new AlriDor.Dochazka.Dch_Casy.Str_Dch_Casy { Os_cislo = z.OsCislo, Cislo_pom = z.CisloPom, Prac_str = z.Stredisko, Cas = cas, Kod = kod, Operace = "t", Uzivatel = "Import", N_pole1 = z.CisloDavky }
                , true, true);

        }

            /// <summary>
            /// Zero or negative hours write nothing. Hours are turned into whole minutes by
            /// truncation, so 7.5 gives 450 and 0.01 gives 0. The row is dated at midnight of the
            /// end date and has no centre.
            /// </summary>
            void _zapisDobu(Zazn z, int kod, decimal hodiny)
            {
                if (hodiny > 0)
            {
                AlriDor.Dochazka.Dch_Casy.DbInsert(new AlriDor.Dochazka.Dch_Casy.Str_Dch_Casy { Os_cislo = z.OsCislo, Cislo_pom = z.CisloPom, Prac_str = null, Cas = ((DateTime)z.End).Date, Doba = AlriDor.Funkce.Cas_na_min.GetCas((int)(hodiny * 60)), Kod = kod, Operace = "t", Uzivatel = "Import", N_pole1 = z.CisloDavky }
                    , true, true);
            }
            }

        /// <summary>
        /// One parsed line. Times and hour values are nullable, so a column that did not parse can
        /// be told apart from a zero.
        /// </summary>
        class Zazn
        {
            public decimal OsCislo { get; set; }
            public short CisloPom { get; set; }
            public DateTime? Start { get; set; }
            public DateTime? End { get; set; }
            public string Stredisko { get; set; }

            public DateTime? PrestavkaOd { get; set; }
            public DateTime? PrestavkaDo { get; set; }

            public decimal? Kod506 { get; set; }
            public decimal? Kod515 { get; set; }
            public decimal? Kod521 { get; set; }
            public decimal? Kod571 { get; set; }
            public decimal? Kod572 { get; set; }

            public decimal? Kod575 { get; set; }
            public decimal? Kod579 { get; set; }

            public int CisloDavky { get; set; }

            /// <summary>
            /// True when a start time or any hour value is present.
            /// </summary>
            public bool NecoVyplneno
            {
                get
                {
                    if (Start == null && Kod506 == null && Kod515 == null && Kod521 == null &&
                        Kod571 == null && Kod572 == null && Kod575 == null && Kod579 == null)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Runs the whole import. In check-only mode with errors, it returns them in achyby as
        /// serialized table text. Otherwise achyby stays empty, because errors have already been
        /// thrown out of Process.
        /// </summary>
        [AlriDor.Obecne.PBProxyMethod]
        public static void Import(string cesta, DateTime obdobi, int davka, bool jen_kontroly,
             [AlriDor.Obecne.PBProxyType(typeof(System.Data.DataTable))]
            ref string achyby)
            {
                achyby = String.Empty;

                ImportDochazkaTaldetec imp = new ImportDochazkaTaldetec(cesta, obdobi, davka, jen_kontroly);
                imp.Process();

                if (jen_kontroly && imp.Errors.Count > 0)
                {
                    System.Data.DataTable errTable = F_List_Extension.ToDataTable(imp.Errors);
                    achyby = Funkce.F_DataWindow.SerializeTableToDwDataStyleWithStructure(errTable);
                }

            }
    }
}
