/*
 * Builds the lists of signature tasks from dok_podpisy joined with dok_podpisy_proc, prepares PDF
 * documents for signing, signs them with X.509 certificates through iTextSharp and BouncyCastle,
 * and writes the results back to the database. Preparation can convert DOCX to PDF, find "{signN}"
 * placeholders in the page text, cover them with white boxes and add named signature fields there,
 * or paint fields yellow. SignPdf then fills those fields one after another, each time on the
 * output of the previous signature, optionally with a timestamp. StoreSignDocuments and
 * PodpisOdmitnut both read the same session table "esing_nacist_data" and set the process status.
 * Status codes used throughout are 0 (waiting), 10 (signed) and 20 (ignored or rejected).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Telerik.Windows.Documents.Flow.Model;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.X509;
using AlriDor.Data;

namespace AlriDor.Obecne
{
    public partial class SignProcessing
    {
        /// <summary>
        /// Vrací seznam dokumentů k podpisu
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamDokumentu(decimal? os_cislo)
        {
            // The table has fixed columns plus one text column per configured optional column.
            // Rows come from a join of dok_podpisy with dok_podpisy_proc for a single recipient
            // number, and each numeric status is turned into a display text.
            DataTable outTable = new DataTable();
            outTable.Columns.Add("id", typeof(int));
            outTable.Columns.Add("nazevDokumentu", typeof(String));
            outTable.Columns.Add("typ", typeof(String));
            outTable.Columns.Add("pocet_podpisu", typeof(int));
            outTable.Columns.Add("os_cislo_adresat", typeof(decimal));
            outTable.Columns.Add("kod_podpisu", typeof(String));
            outTable.Columns.Add("stav", typeof(String));
            outTable.Columns.Add("stav_id", typeof(int));
            outTable.Columns.Add("dat_zal", typeof(DateTime));
            outTable.Columns.Add("id_blob", typeof(int));
            outTable.Columns.Add("id_poz", typeof(int));
            outTable.Columns.Add("id_dok_agenda", typeof(int));

            // Optional column names come from the VolitelneSloupceHR parameter and are trimmed
            // here and at every later lookup, so "A, B" gives columns "A" and "B". Two names that
            // are equal after trimming make Columns.Add throw a DuplicateNameException.
            List<string> Volitelnesloupce = VolitelneSloupce();
            foreach (var sloupec in Volitelnesloupce)
            {
                outTable.Columns.Add(sloupec.Trim(), typeof(String),null);
            }

            // Only a starting value; every row overwrites it before use.
            int? statusid = 20;

            decimal result;
            // A null os_cislo becomes an empty string, which fails parsing, so the current user's
            // number from Globals.OsCislo is used instead; any non-null number is kept as given.
            if (!decimal.TryParse(os_cislo.ToString(), out result))
            {
                os_cislo = Globals.OsCislo;
            }

            // Rows with status 20 are excluded in SQL, so ignored or rejected tasks are not
            // listed.
            string select = "SELECT a.id_podpisu, a.nazev, a.typ_souboru, a.pocet_podpisu, b.os_cislo, b.kod_podpisu, b.system_status, b.datum_zalozeni, a.id_infoblob, a.id_poz, a.id_dok_agenda" +
                            " FROM dok_podpisy a JOIN dok_podpisy_proc b ON a.id_podpisu=b.id_podpisu" +
                            " where b.os_cislo=@os_cislo AND b.system_status NOT IN (20)";
            var sqlParams = new ParametryPrikazu();
            // The recipient number is bound as a string-typed parameter, not as a decimal.
            SqlPrikaz.AddInParametr(sqlParams, "os_cislo", DbType.String, os_cislo);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(select, sqlParams))
            {
                while (reader.Read())
                {
                    DataRow outRow = outTable.NewRow();
                    outRow["id"] = GetNullOrData.GetDbInt32(reader, 0);
                    outRow["nazevDokumentu"] = GetNullOrData.GetDbString(reader, 1);
                    outRow["typ"] = GetNullOrData.GetDbString(reader, 2, true);
                    outRow["pocet_podpisu"] = GetNullOrData.GetDbInt32(reader, 3);
                    outRow["os_cislo_adresat"] = GetNullOrData.GetDbDecimal(reader, 4);
                    // The signing code is lower-cased here, so anything that compares against
                    // values from this table must use the lower-case form.
                    outRow["kod_podpisu"] = GetNullOrData.GetDbString(reader, 5, true).ToString().ToLower();
                    
                    // The status is kept in the nullable statusid so the same value feeds both
                    // stav_id and the text chosen by the switch below.
                    statusid = GetNullOrData.GetInt32(reader, 6);
                    // When the stored date text cannot be turned into a DateTime, the cell gets
                    // DBNull, because a DataRow column does not accept a C# null.
                    outRow["dat_zal"] = GetNullOrData.GetDateTimeFromString19(reader, 7) ?? (object)System.DBNull.Value;
                    outRow["id_blob"] = GetNullOrData.GetDbInt32(reader, 8);
                    outRow["id_poz"] = GetNullOrData.GetDbInt32(reader, 9);
                    outRow["id_dok_agenda"] = GetNullOrData.GetDbInt32(reader, 10);

                    outRow["stav_id"] = statusid;
                    // Mapping: 0 gives "Čeká na podpis", 10 gives "Podepsáno", and 20, null or any
                    // other value gives "Ignoruje se"; each text passes through ZmenaTextu for the
                    // current language.
                    switch (statusid)
                    {
                        case 0:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("Čeká na podpis");
                            break;
                        case 10:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("Podepsáno");
                            break;
                        case 20:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("Ignoruje se");
                            break;
                        default:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("Ignoruje se");
                            break;
                    }


                    // A status of 20 leaves the while loop, so reading stops and no further rows
                    // are added; the WHERE clause already filters that status out.
                    if (statusid == 20)
                    {
                        break;
                    }


                    // Optional values cost one extra query per row and are fetched only when at
                    // least one optional column is configured.
                    if (Volitelnesloupce.Count > 0)
                    {
                        int id_dok_agenda = (int)outRow["id_dok_agenda"];

                        List<KeyValuePair<string, string>> nazvyahodnoty = new List<KeyValuePair<string, string>>();


                        // Collects every item-name/value pair stored in dok_obsah for this agenda
                        // record, restricted to item names that belong to the document linked from
                        // dok_agenda.
                        using (IDataReader reader2 = SqlPrikaz.ExecuteReader($"select a.hodnota as hodnota, d.nazev_pol as nazev_pol from dok_obsah a " +
                            $"JOIN dok_nazvy_pol d ON a.polozka = d.polozka join dokumenty c ON c.rodic=d.rodic " +
                            $" where a.id_dok_agenda=(select id from dok_agenda where id={id_dok_agenda}) AND c.id = (select id_dokumenty from dok_agenda where id={id_dok_agenda})"))
                        {
                            while (reader2.Read())
                            {
                                string hodnota = GetNullOrData.GetString(reader2, "hodnota");
                                string nazev_pol = GetNullOrData.GetString(reader2, "nazev_pol");
                                nazvyahodnoty.Add(new KeyValuePair<string, string>(nazev_pol, hodnota));
                            }
                            reader2.Close();
                        }
                        foreach (var item in Volitelnesloupce)
                        {
                            // A column is matched by an exact, case-sensitive comparison of the
                            // item name with the trimmed column name; when several pairs share a
                            // name the first one wins. A missing or empty value is stored as "",
                            // so optional columns never hold DBNull.
                            var hodnota = nazvyahodnoty.Where(kvp => kvp.Key == item.Trim()).Select(kvp => kvp.Value).FirstOrDefault();
                            if (!string.IsNullOrEmpty(hodnota))
                            {
                                outRow[item.Trim()] = hodnota;
                            }
                            else
                            {
                                outRow[item.Trim()] = "";
                            }
                        }
                    }



                    // The row is added only after all optional columns have been filled.
                    outTable.Rows.Add(outRow);
                }
                reader.Close();
            }
            return outTable;
        }

        /// <summary>
        /// Vrací všechny dokumenty k podpisu všech vyjma ignorovaných
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamVsechDokumentu()
        {
            // Same layout as SeznamDokumentu plus jmeno_adresata, but without a recipient filter,
            // so it lists open tasks of every person.
            DataTable outTable = new DataTable();
            outTable.Columns.Add("id", typeof(int));
            outTable.Columns.Add("nazevDokumentu", typeof(String));
            outTable.Columns.Add("typ", typeof(String));
            outTable.Columns.Add("pocet_podpisu", typeof(int));
            outTable.Columns.Add("jmeno_adresata", typeof(String));
            outTable.Columns.Add("os_cislo_adresat", typeof(decimal));
            outTable.Columns.Add("kod_podpisu", typeof(String));
            outTable.Columns.Add("stav", typeof(String));
            outTable.Columns.Add("stav_id", typeof(int));
            outTable.Columns.Add("dat_zal", typeof(DateTime));
            outTable.Columns.Add("id_blob", typeof(int));
            outTable.Columns.Add("id_poz", typeof(int));
            outTable.Columns.Add("id_dok_agenda", typeof(int));

            List<string> Volitelnesloupce = VolitelneSloupce();
            foreach (var sloupec in Volitelnesloupce)
            {
                outTable.Columns.Add(sloupec.Trim(), typeof(String), null);
            }

            int? statusid = 20;
            // The inner join with pracovnici leaves out tasks whose os_cislo has no employee
            // record; the name is first name, a space, then surname.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT a.id_podpisu, a.nazev, a.typ_souboru, a.pocet_podpisu, (c.jmeno +' '+c.prijmeni) AS jmeno,b.os_cislo, b.kod_podpisu," +
                " b.system_status, b.datum_zalozeni, a.id_infoblob, a.id_poz, a.id_dok_agenda" +
                " FROM dok_podpisy a JOIN dok_podpisy_proc b ON a.id_podpisu = b.id_podpisu JOIN pracovnici c" +
                " ON b.os_cislo = c.os_cislo" +
                " WHERE b.system_status NOT IN(20)"))
            {
                while (reader.Read())
                {
                    DataRow outRow = outTable.NewRow();
                    outRow["id"] = GetNullOrData.GetDbInt32(reader, 0);
                    outRow["nazevDokumentu"] = GetNullOrData.GetDbString(reader, 1);
                    outRow["typ"] = GetNullOrData.GetDbString(reader, 2);
                    outRow["pocet_podpisu"] = GetNullOrData.GetDbInt32(reader, 3);
                    outRow["jmeno_adresata"] = GetNullOrData.GetDbString(reader, 4);
                    outRow["os_cislo_adresat"] = GetNullOrData.GetDbDecimal(reader, 5);
                    outRow["kod_podpisu"] = GetNullOrData.GetDbString(reader, 6, true).ToString().ToLower();
                    
                    // Column indexes from here on are one higher than in SeznamDokumentu because
                    // the name sits at index 4.
                    statusid = GetNullOrData.GetInt32(reader, 7);
                    outRow["dat_zal"] = GetNullOrData.GetDateTimeFromString19(reader, 8) ?? (object)System.DBNull.Value;
                    outRow["id_blob"] = GetNullOrData.GetDbInt32(reader, 9);
                    outRow["id_poz"] = GetNullOrData.GetDbInt32(reader, 10);
                    outRow["id_dok_agenda"] = GetNullOrData.GetDbInt32(reader, 11);

                    outRow["stav_id"] = statusid;
                    // Here the texts are wrapped in [% %] markers before ZmenaTextu, unlike the
                    // plain texts used in SeznamDokumentu.
                    switch (statusid)
                    {
                        case 0:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("[%Čeká na podpis%]");
                            break;
                        case 10:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("[%Podepsáno%]");
                            break;
                        case 20:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("[%Ignoruje se%]");
                            break;
                        default:
                            outRow["stav"] = ReadGlobalResource.ZmenaTextu("[%Ignoruje se%]");
                            break;
                    }



                    // Status 20 ends the read loop here as well; the query already excludes it.
                    if (statusid == 20)
                    {
                        break;
                    }


                    // Optional columns are filled with the same per-row lookup and the same
                    // matching rules as in SeznamDokumentu.
                    if (Volitelnesloupce.Count > 0)
                    {
                        int id_dok_agenda = (int)outRow["id_dok_agenda"];

                        List<KeyValuePair<string, string>> nazvyahodnoty = new List<KeyValuePair<string, string>>();

                        using (IDataReader reader2 = SqlPrikaz.ExecuteReader($"select a.hodnota as hodnota, d.nazev_pol as nazev_pol from dok_obsah a " +
                            $"JOIN dok_nazvy_pol d ON a.polozka = d.polozka join dokumenty c ON c.rodic=d.rodic " +
                            $" where a.id_dok_agenda=(select id from dok_agenda where id={id_dok_agenda}) AND c.id = (select id_dokumenty from dok_agenda where id={id_dok_agenda})"))
                        {
                            while (reader2.Read())
                            {
                                string hodnota = GetNullOrData.GetString(reader2, "hodnota");
                                string nazev_pol = GetNullOrData.GetString(reader2, "nazev_pol");
                                nazvyahodnoty.Add(new KeyValuePair<string, string>(nazev_pol, hodnota));
                            }
                            reader2.Close();
                        }
                        foreach (var item in Volitelnesloupce)
                        {
                            var hodnota = nazvyahodnoty.Where(kvp => kvp.Key == item.Trim()).Select(kvp => kvp.Value).FirstOrDefault();
                            if (!string.IsNullOrEmpty(hodnota))
                            {
                                outRow[item.Trim()] = hodnota;
                            }
                            else
                            {
                                outRow[item.Trim()] = "";
                            }
                        }
                    }


                    outTable.Rows.Add(outRow);
                }
                reader.Close();
            }
            return outTable;
        }

        /// <summary>
        /// Přidá do dokumentu PDF polia pro podpis
        /// V dokumentu se musí nacházet pole obsahující {signX}, kde x je číslo pozice
        /// </summary>
        /// <param name="data">Pole bytů dokumentu PDF</param>
        public static byte[] AddSignatureField(byte[] data)
        {
            // Each placeholder found becomes one row holding its lower-cased name, a fixed box
            // size, a left and bottom anchor and its page number; these rows drive both the
            // whitening pass and the field-creation pass below.
            DataTable dokumentData = new DataTable("podpisy");
            dokumentData.Columns.Add("podpisNazev", typeof(String));
            dokumentData.Columns.Add("sirka", typeof(float));
            dokumentData.Columns.Add("vyska", typeof(float));
            dokumentData.Columns.Add("offsetX", typeof(float));
            dokumentData.Columns.Add("offsetY", typeof(float));
            dokumentData.Columns.Add("strana", typeof(int));

            // The strategy gathers text chunks with their rectangles into myPoints while a page is
            // extracted; indexes i, j and y below refer to positions in that list.
            MyLocationTextExtractionStrategy strategy = new MyLocationTextExtractionStrategy();
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(data);

            for (int page = 1; page <= reader.NumberOfPages; page++)
            {

                // The returned text is discarded; the call is made only to fill strategy.myPoints
                // for this page.
                PdfTextExtractor.GetTextFromPage(reader, page, strategy);
                int i = 0;
                string a = string.Empty;
                // Trimmed, lower-cased chunks are appended to a until it contains "sign"; the
                // chunk that completes the word is then taken as the core of the placeholder, so a
                // word split across several chunks is still found.
                foreach (var item in strategy.myPoints)
                {
                    //nalezení slov obsahujících sign
                    a = a + item.Text.Trim();
                    a = a.ToLower();
                    if (a.Contains("sign"))
                    {
                        // Example: chunks "{", "sign", "1}" with i = 1. vystup starts as "sign",
                        // has no "{", so chunk 0 is prepended giving "{sign"; the split keeps
                        // "sign"; it has no "}", so chunk 2 is appended giving "sign1}", and the
                        // final split leaves "sign1".
                        string vystup = item.Text.ToLower();
                        // j walks backwards from the chunk before the current one, prepending text
                        // until a "{" appears.
                        int j = i - 1;
                        while (!vystup.Contains("{"))
                        {
                            if (vystup.Contains("{"))
                            {
                                vystup = vystup.Split('{')[1];
                                break;
                            }
                            vystup = strategy.myPoints[j].Text + vystup;
                            j--;
                        }
                       
                       
                        // Keeps only the text after the first "{".
                        if (vystup.Contains("{"))
                        {
                            vystup = vystup.Split('{')[1];
                        }

                        // y walks forwards from the chunk after the current one, appending text
                        // until a "}" appears.
                        int y = i + 1;
                        while (!vystup.Contains("}"))
                        {
                            if (vystup.Contains("}"))
                            {
                                vystup = vystup.Split('}')[0];
                                break;
                            }
                            vystup += strategy.myPoints[y].Text;
                            y++;
                        }
                        // Keeps only the text before the first "}", which becomes the field name.
                        if (vystup.Contains("}"))
                        {
                            vystup = vystup.Split('}')[0];
                        }

                        // A name equal to an earlier row gets its last character repeated until it
                        // differs, checked row by row in table order: a second "sign1" becomes
                        // "sign11".
                        foreach (DataRow rw in dokumentData.Rows)
                        {
                            while (rw[0].ToString() == vystup.ToLower())
                            {
                                string cislo = vystup.Substring(vystup.Length - 1);
                                vystup += cislo;
                            }
                        }


                        DataRow dr = dokumentData.NewRow();

                        dr[0] = vystup.ToLower();
                        // Every box is 150 points wide and 50 points high in PDF user space,
                        // whatever the size of the placeholder text.
                        dr[1] = 150;
                        dr[2] = 50;
                        // The anchor is 5 points left of the chunk that completed "sign", at its
                        // bottom edge.
                        dr[3] = item.Rect.Left - 5;
                        dr[4] = item.Rect.Bottom;
                        dr[5] = page;

                        dokumentData.Rows.Add(dr);
                        // Clearing a lets the next placeholder on the same page be detected from
                        // scratch.
                        a = string.Empty;

                    }
                    i += 1;
                }
                // A new strategy per page makes myPoints hold only the next page's chunks.
                strategy = new MyLocationTextExtractionStrategy();
            }

            //Vyčištění textu, který je pod podpisy (nastavuje bílou barvu výplně)
            foreach (DataRow dr in dokumentData.Rows)
            {
                // Each row gets its own read, stamp and write round trip on the current data, so
                // the white boxes accumulate in data one after another.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    iTextSharp.text.pdf.PdfReader inputFile = new iTextSharp.text.pdf.PdfReader(data);
                    iTextSharp.text.pdf.PdfStamper stamper = new iTextSharp.text.pdf.PdfStamper(inputFile, memoryStream);

                    float sirka = (float)dr["sirka"];
                    float vyska = (float)dr["vyska"];
                    float offsetX = (float)dr["offsetX"];
                    float offsetY = (float)dr["offsetY"];
                    int strana = (int)dr["strana"];

                    // Example: Left 100 and Bottom 200 give offsetX 95, so pos_x = 95 − 25 = 70
                    // and offsetY = 200 − 8.33 = 191.67; a 150×50 white box is drawn from that
                    // corner.
                    float pos_x = offsetX - (sirka / 6);
                    offsetY -= (vyska / 6);
                    //nastavení barvy překrytí pod podpisy (pod zvýrazněný začátek)
                    PdfContentByte cb = stamper.GetOverContent(strana);
                    // Over-content is drawn above the existing page content, so the white fill
                    // hides the placeholder text under it.
                    cb.SetColorFill(iTextSharp.text.BaseColor.WHITE);
                    cb.Rectangle(pos_x, offsetY, sirka, vyska);
                    cb.Fill();
                    stamper.Close();
                    inputFile.Close();
                    data = memoryStream.ToArray();
                }
            }

            //vytvoření signature polí pod každým zvýrazněným polem
            iTextSharp.text.pdf.PdfReader reader2 = new iTextSharp.text.pdf.PdfReader(data);
            // The page size read here is not used further in this method.
            Rectangle dim = reader2.GetPageSize(1);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                iTextSharp.text.pdf.PdfStamper temp_stamper = new iTextSharp.text.pdf.PdfStamper(reader2, memoryStream);


                // All signature fields are added in one stamper pass over the already whitened
                // document.
                foreach (DataRow dr in dokumentData.Rows)
                {
                    float sirka = (float)dr["sirka"];
                    float vyska = (float)dr["vyska"];
                    float offsetX = (float)dr["offsetX"];
                    float offsetY = (float)dr["offsetY"];
                    int strana = (int)dr["strana"];
                    string nazev = dr["podpisNazev"].ToString();


                    // The field is shifted down by vyska/6 like the white box, but not left, so it
                    // starts 25 points to the right of the box's left edge.
                    offsetY -= (vyska / 6);

                    // Rectangle takes lower-left and upper-right corners, so width and height
                    // become upper-right coordinates; with the earlier example the field spans
                    // (95, 191.67) to (245, 241.67).
                    sirka = offsetX + sirka;
                    vyska = offsetY + vyska;

                    // The field gets the placeholder name, for example "sign1", which SignPdf and
                    // HighlightSignPlace later look up through AcroFields.GetFieldPositions.
                    PdfFormField signatureField = PdfFormField.CreateSignature(temp_stamper.Writer);
                    signatureField.SetWidget(new Rectangle(offsetX, offsetY, sirka, vyska), PdfAnnotation.HIGHLIGHT_OUTLINE);
                    // FLAGS_PRINT makes the widget appear when the document is printed.
                    signatureField.Flags = PdfAnnotation.FLAGS_PRINT;
                    // The default appearance string selects Helvetica with automatic size (0) and
                    // black fill for any text the field renders.
                    signatureField.Put(PdfName.DA, new PdfString("/Helv 0 Tf 0 g"));
                    signatureField.FieldName = nazev;
                    signatureField.Page = strana;
                    temp_stamper.AddAnnotation(signatureField, strana);
                }
                // The stamper must be closed first so the complete file is written to memoryStream
                // before it is read.
                temp_stamper.Close();
                byte[] newdata = memoryStream.ToArray();
                memoryStream.Close();
                reader2.Close();
                return newdata;
            }
        }

        /// <summary>
        /// Převod dokumentu DOCX na dokument PDF
        /// </summary>
        public static byte[] ByteToFixedDocument(byte[] data)
        {
            // The DOCX bytes are imported into a flow document, laid out into a fixed document by
            // the flow PDF provider, then written as PDF bytes by the fixed-document PDF provider.
            RadFlowDocument documentpdf;
            DocxFormatProvider docx = new DocxFormatProvider();
            documentpdf = docx.Import(data);
            var pdfProvider = new Telerik.Windows.Documents.Flow.FormatProviders.Pdf.PdfFormatProvider();

            RadFixedDocument fixeddoc = pdfProvider.ExportToFixedDocument(documentpdf);

            //zápis do PDF Fixed
            Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.PdfFormatProvider formatProvider = new Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.PdfFormatProvider();
            byte[] _newdata;
            using (MemoryStream ms = new MemoryStream())
            {
                formatProvider.Export(fixeddoc, ms);
                _newdata = ms.ToArray();
            }


            return _newdata;

        }

        /// <summary>
        /// Funkce provádějící digitální podpis dokumentu
        /// </summary>
        /// <param name="pdf">dokument k podpisu</param>
        /// <param name="cert">certifikát, který bude použit k podpisu</param>
        /// <param name="jmeno">jméno podepisujícího, vkládá se do textu podpisu</param>
        /// <param name="adresa">místo podpisu</param>
        /// <param name="obrazekBase64">Obrázek podpisu jako data URL v kódování base64 (např. "data:image/png;base64,..."),
        /// pokud je zadán, vloží se do podpisu společně s popisem</param>
        /// <param name="podpisPole">Seznam podpisových polí, které mají být do dokumentu zařazeny</param>
        public static byte[] SignPdf(byte[] pdf, X509Certificate2 cert, string jmeno, string adresa, string obrazekBase64, List<string> podpisPole)
        {
            //vřazení časového razítka
            string TSAurl = Parametry.ParametrCti("CasoveRazitkoHR").Trim();
            // Timestamping is switched on only when URL, login and password parameters are all
            // non-empty after trimming; without it the signatures carry no TSA token, CRL or OCSP
            // data.
            string TSAuser = Parametry.ParametrCti("CasoveRazLoginHR").Trim();
            string TSApass = Parametry.ParametrCti("CasoveRazHesloHR").Trim();
            bool razit = false;
            if (!string.IsNullOrEmpty(TSAurl) && !string.IsNullOrEmpty(TSAuser) && !string.IsNullOrEmpty(TSApass))
            { 
                razit = true;
            }
            //výpočet hashe dokumentu
            string hashVystupni = ComputeSha256Hash(pdf);

            // The chain passed to iText holds only the signing certificate itself, rebuilt as a
            // BouncyCastle certificate from its DER bytes.
            var certLoader = new X509CertificateParser();
            var chain = new Org.BouncyCastle.X509.X509Certificate[] { certLoader.ReadCertificate(cert.RawData) };
            // The digest name is derived from the certificate's own signature algorithm:
            // "sha256RSA" becomes "SHA256RSA" and then "SHA256". When none of the four names
            // matches, the whole upper-cased friendly name is passed on unchanged.
            string hashmethod = cert.SignatureAlgorithm.FriendlyName.ToUpper();
            if (hashmethod.Contains("SHA1"))
                hashmethod = "SHA1";
            if (hashmethod.Contains("SHA256"))
                hashmethod = "SHA256";
            if (hashmethod.Contains("SHA384"))
                hashmethod = "SHA384";
            if (hashmethod.Contains("SHA512"))
                hashmethod = "SHA512";
            // X509Certificate2Signature signs with the certificate's private key, so cert must
            // carry one that can be used for signing.
            IExternalSignature signature = new X509Certificate2Signature(cert, hashmethod);
            // Fields are signed in list order and pdf is replaced by each result, so every later
            // signature covers the earlier ones.
            foreach (var podpisPoleOne in podpisPole)
            {
                PdfReader reader = new PdfReader(pdf);
                // A field name that is not present in the current document is skipped without
                // error.
                if (reader.AcroFields.GetFieldPositions(podpisPoleOne) != null)
                {
                    string cleanObrazek = null;
                    MemoryStream ms = new MemoryStream();
                    //pokouším se rozdělit metadata a Base64 kód
                    if (!string.IsNullOrEmpty(obrazekBase64))
                    {
                        // Splits the data URL on commas and keeps the second part, the base64
                        // payload: "data:image/png;base64,AAAA" gives "AAAA". A non-empty value
                        // with no comma throws IndexOutOfRangeException.
                        cleanObrazek = obrazekBase64.Split(',')[1];
                    }
                    // The last argument enables append mode, which writes an incremental update so
                    // signatures already in the document stay valid; '\0' keeps the original PDF
                    // version.
                    using (PdfStamper stamper = PdfStamper.CreateSignature(reader, ms, '\0', null, true))
                    {
                        AcroFields af = stamper.AcroFields;
                        // The field value is set and the field marked read-only inside this
                        // revision, before the signature is computed over it.
                        af.SetField(podpisPoleOne, "FF_");
                        af.SetFieldProperty(podpisPoleOne, "setfflags", PdfFormField.FF_READ_ONLY, null);

                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Reason = "Sign";
                        appearance.Location = adresa;
                        // The visible signature is placed on the existing field by name, which
                        // takes over that field's rectangle and page.
                        appearance.SetVisibleSignature(podpisPoleOne);
                        appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                        //Odstranění diakritiky
                        StringBuilder sb = new StringBuilder();
                        // The description reads "Digitally Signed by", the name with diacritics
                        // removed, a line break, then the local time as day-month-year
                        // hours:minutes:seconds with the UTC offset.
                        sb.Append("Digitally Signed by ");
                        sb.Append(RemoveDiacritics(jmeno)).Append('\n');
                        sb.Append("Date: ").Append(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss zzz"));
                        string text2 = sb.ToString();

                       

                        // Three entries per field go into the document information: the
                        // description, the logged-in user and the client IP, keyed by the field
                        // name alone and with the suffixes "Login" and "IP".
                        Dictionary<string, string> info = reader.Info;                        
                        try
                        {
                            // Dictionary.Add throws on a key that already exists; the catch
                            // swallows it and the remaining adds in the block are skipped, so a
                            // repeated field name keeps its earlier entries.
                            info.Add(podpisPoleOne, text2);
                            info.Add(podpisPoleOne + "Login", Globals.User);
                            info.Add(podpisPoleOne + "IP", GetIPAddress());
                        }
                        catch
                        {
                           //ošetření v případě duplicity
                        }

                        // MoreInfo makes the stamper write this dictionary into the output's
                        // document information.
                        stamper.MoreInfo = info;
                        appearance.Layer2Text = text2;
                        // Text-only appearance by default; a supplied image switches it below to
                        // image plus text.
                        appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                        // pokud je obrázek ve správném formátu, pak je použit do pdf
                        if (!string.IsNullOrEmpty(cleanObrazek))
                        {
                            // Invalid base64 in the payload makes FromBase64String throw, and the
                            // field is left unsigned.
                            byte[] img = Convert.FromBase64String(cleanObrazek);
                            appearance.SignatureGraphic = iTextSharp.text.Image.GetInstance(img);
                            appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        }

                        if (razit)
                        {
                            // With timestamping, the signature also embeds revocation data from
                            // OCSP and online CRL lookups for the one-certificate chain and a
                            // token from the TSA.
                            ITSAClient tsaClient = new TSAClientBouncyCastle(TSAurl, TSAuser, TSApass);
                            IOcspClient ocspClient = new OcspClientBouncyCastle();
                            List<ICrlClient> crlList = new List<ICrlClient>();
                            crlList.Add(new CrlClientOnline(chain));

                            // An estimated size of 0 lets iText compute how much space to reserve
                            // for the CAdES signature container.
                            MakeSignature.SignDetached(appearance, signature, chain, crlList, ocspClient, tsaClient, 0, CryptoStandard.CADES);
                        }
                        else
                        {
                            MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CADES);
                        }
                        // SignDetached has already finished writing the signed file into ms, so
                        // its bytes are complete here.
                        byte[] vrat = ms.ToArray();
                        ms.Close();
                        reader.Close();
                        stamper.Close();
                        // The next loop pass opens this signed output, not the original input.
                        pdf = vrat;
                        string vypocethashe = ComputeSha256Hash(pdf);


                    }
                }
            }            
            // With no matching field names the input bytes are returned unchanged.
            return pdf;
        }

        private static string GetIPAddress()
        {
            // Needs a current HTTP request. X-Forwarded-For can hold a comma-separated chain of
            // addresses; its first entry is returned, otherwise REMOTE_ADDR is used.
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            string ipAddress = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (!string.IsNullOrEmpty(ipAddress))
            {
                string[] addresses = ipAddress.Split(',');
                if (addresses.Length != 0)
                {
                    return addresses[0];
                }
            }

            return context.Request.ServerVariables["REMOTE_ADDR"];
        }

        private static String ComputeSha256Hash(byte[] rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(rawData);

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                // Each byte becomes two lower-case hex digits, giving a 64-character string for
                // SHA-256.
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Funkce provádějící digitální podpis dokumentu
        /// </summary>
        /// <param name="pdf">dokument k podpisu</param>
        /// <param name="cert">certifikát, který bude použit k podpisu</param>
        /// <param name="jmeno">jméno podepisujícího, vkládá se do textu podpisu</param>
        /// <param name="adresa">místo podpisu</param>
        /// <param name="obrazekBase64">Obrázek podpisu jako data URL v kódování base64 (např. "data:image/png;base64,..."),
        /// pokud je zadán, vloží se do podpisu společně s popisem</param>
        /// <param name="nazevPole">Název podpisového pole, které se v dokumentu vytvoří a zaplní podpisem</param>
        /// <param name="pozice_x">Souřadnice x, tedy od levého dolního okraje dokumentu směrem vpravo</param>
        /// <param name="pozice_y">Souřadnice y, tedy od levého dolního okraje dokumentu směrem nahoru</param>
        /// <param name="sirka">Šířka aktivní plochy, kde bude podpis viditelný</param>
        /// <param name="vyska">Výška aktivní plochy, kde bude podpis viditelný</param>
        /// <param name="strana">strana dokumentu 1 až x </param>
        public static byte[] SignPdfRect(byte[] pdf, X509Certificate2 cert, string jmeno, string adresa, string obrazekBase64, 
            string nazevPole, int pozice_x, int pozice_y, int sirka, int vyska, int strana)
        {
            //vřazení časového razítka
            string TSAurl = Parametry.ParametrCti("CasoveRazitkoHR").Trim();
            // Timestamping follows the same rule as in SignPdf: all three parameters must be
            // non-empty.
            string TSAuser = Parametry.ParametrCti("CasoveRazLoginHR").Trim();
            string TSApass = Parametry.ParametrCti("CasoveRazHesloHR").Trim();
            bool razit = false;
            if (!string.IsNullOrEmpty(TSAurl) && !string.IsNullOrEmpty(TSAuser) && !string.IsNullOrEmpty(TSApass))
            {
                razit = true;
            }
            //výpočet hashe dokumentu
            string hashVystupni = ComputeSha256Hash(pdf);

            var certLoader = new X509CertificateParser();
            // Chain and digest name are built exactly as in SignPdf.
            var chain = new Org.BouncyCastle.X509.X509Certificate[] { certLoader.ReadCertificate(cert.RawData) };
            string hashmethod = cert.SignatureAlgorithm.FriendlyName.ToUpper();
            if (hashmethod.Contains("SHA1"))
                hashmethod = "SHA1";
            if (hashmethod.Contains("SHA256"))
                hashmethod = "SHA256";
            if (hashmethod.Contains("SHA384"))
                hashmethod = "SHA384";
            if (hashmethod.Contains("SHA512"))
                hashmethod = "SHA512";
            IExternalSignature signature = new X509Certificate2Signature(cert, hashmethod);
            // pozice_y is treated as the top edge: the box is moved down by its height, then width
            // and height become upper-right coordinates. Example: x 100, y 700, width 150, height
            // 50 give the rectangle (100, 650) to (250, 700).
            pozice_y -= (vyska);
            sirka = pozice_x + sirka;
            vyska = pozice_y + vyska;
            PdfReader reader = new PdfReader(pdf);
            string cleanObrazek = null;
            MemoryStream ms = new MemoryStream();
            //pokouším se rozdělit metadata a Base64 kód
            if (!string.IsNullOrEmpty(obrazekBase64))
            {
                cleanObrazek = obrazekBase64.Split(',')[1];
            }
            // One signature only; iText creates a new field named nazevPole at the rectangle on
            // page strana, in append mode as in SignPdf.
            using (PdfStamper stamper = PdfStamper.CreateSignature(reader, ms, '\0', null, true))
            {
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Reason = "Sign";
                appearance.Location = adresa;
                appearance.SetVisibleSignature(new Rectangle(pozice_x, pozice_y, sirka, vyska), strana, nazevPole);
                appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                //Odstranění diakritiky
                StringBuilder sb = new StringBuilder();
                sb.Append("Digitally Signed by ");
                sb.Append(RemoveDiacritics(jmeno)).Append('\n');
                sb.Append("Date: ").Append(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss zzz"));
                string text2 = sb.ToString();


                
                // The same three information entries as in SignPdf are added under nazevPole, with
                // the same handling of an existing key.
                Dictionary<string, string> info = reader.Info;
                try
                {
                    info.Add(nazevPole, text2);
                    info.Add(nazevPole + "Login", Globals.User);
                    info.Add(nazevPole + "IP", GetIPAddress());
                }
                catch
                {
                   //ošetření v případě duplicity
                }

                stamper.MoreInfo = info;
                appearance.Layer2Text = text2;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                // pokud je obrázek ve správném formátu, pak je použit do pdf
                if (!string.IsNullOrEmpty(cleanObrazek))
                {
                    byte[] img = Convert.FromBase64String(cleanObrazek);
                    appearance.SignatureGraphic = iTextSharp.text.Image.GetInstance(img);
                    appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION;
                }

                // Timestamp, OCSP and CRL data are embedded only when timestamping is configured.
                if (razit)
                {
                    ITSAClient tsaClient = new TSAClientBouncyCastle(TSAurl, TSAuser, TSApass);
                    IOcspClient ocspClient = new OcspClientBouncyCastle();
                    List<ICrlClient> crlList = new List<ICrlClient>();
                    crlList.Add(new CrlClientOnline(chain));

                    MakeSignature.SignDetached(appearance, signature, chain, crlList, ocspClient, tsaClient, 0, CryptoStandard.CADES);
                }
                else
                {
                    MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CADES);
                }
                byte[] vrat = ms.ToArray();
                ms.Close();
                reader.Close();
                stamper.Close();
                pdf = vrat;
                
            }
            // Returns the signed bytes produced from the single signature.
            return pdf;
        }

        /// <summary>
        /// Obdobná funkce jako SignPdf, ale je to používá jen pro schválení dokumentu ved. pracovníkem
        /// Podpis je neviditelný
        /// </summary>
        /// <param name="pdf">dokument k podpisu</param>
        /// <param name="cert">certifikát, který bude použit k podpisu</param>
        /// <param name="password">Heslo k dokumentu PDF jako pole bytů</param>
        public static byte[] PodepisPDF(byte[] pdf, X509Certificate2 cert, byte[] password = null)
        {
            // Chain and digest name are built as in SignPdf, but there is no field, description,
            // image or timestamp, and no visible rectangle is set, so the signature is invisible.
            var certLoader = new X509CertificateParser();
            var chain = new Org.BouncyCastle.X509.X509Certificate[] { certLoader.ReadCertificate(cert.RawData) };
            string hashmethod = cert.SignatureAlgorithm.FriendlyName.ToUpper();
            if (hashmethod.Contains("SHA1"))
                hashmethod = "SHA1";
            if (hashmethod.Contains("SHA256"))
                hashmethod = "SHA256";
            if (hashmethod.Contains("SHA384"))
                hashmethod = "SHA384";
            if (hashmethod.Contains("SHA512"))
                hashmethod = "SHA512";
            IExternalSignature signature = new X509Certificate2Signature(cert, hashmethod);
            PdfReader reader;
            //Nastavení hesla k dokumentu
            if (password != null)
            {
                // The password bytes are passed to PdfReader as the owner password needed to open
                // an encrypted document.
                reader = new PdfReader(pdf, password);
            }
            else
            {
                reader = new PdfReader(pdf);
            }

            MemoryStream ms = new MemoryStream();
            // Append mode again; the stamper is not disposed here because SignDetached closes it
            // when it writes the signature.
            PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, ms, '\0', null, true).SignatureAppearance;
            appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
            MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CADES);
            // ms holds the complete signed file once SignDetached returns.
            return ms.ToArray();
        }

        /// <summary>
        /// Podepíše pdf dokument certifikátem zadaným pomocí seriového čísla certifikátu
        /// Certifikát musí být nainstalován v úložišti certifikátů serveru
        /// </summary>
        /// <param name="pdf">Cesta k souboru PDF</param>
        /// <param name="cert">sérieové číslo certifikátu</param>
        /// <param name="heslo">Heslo k dokumentu PDF, pokud není zadáno, dokument se otevře bez hesla</param>
        [PBProxyMethod]
        public static string PodepisPDF(string pdf, string cert, string heslo = null)
        {
            // The serial number is compared with X509Certificate2.SerialNumber, which is
            // upper-case hexadecimal, so the input is upper-cased; input containing spaces or
            // separators will not match.
            cert = cert.ToUpper();
            X509Certificate2 certificate = new X509Certificate2();
            // The LocalMachine personal store is searched first; any exception in this block is
            // swallowed so the CurrentUser store is still tried.
            X509Store storelocal = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            storelocal.Open(OpenFlags.OpenExistingOnly);
            try
            {
               
                foreach (X509Certificate2 x509 in storelocal.Certificates)
                {
                    if (x509.SerialNumber == cert)
                    {
                        certificate = x509;
                        break;

                    }
                }

                var test2 = certificate.FriendlyName;
            }
            catch
            {
            }

            try
            {
                
                // The CurrentUser personal store is searched second; a match here replaces a
                // LocalMachine match, while no match keeps the earlier result. Any exception in
                // this block makes the method return null.
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                
                foreach (X509Certificate2 x509 in store.Certificates)
                {
                    if (x509.SerialNumber == cert)
                    {
                        certificate = x509;
                        break;
                    }
                }
                var test2 = certificate.FriendlyName;
            }
            catch
            {
                return null;
            }

            byte[] vstupPole;
            try
            {
                // A missing or unreadable file returns null without signing.
                vstupPole = File.ReadAllBytes(pdf);
            }
            catch
            {
                return null;
            }

            byte[] passwordCSP = null;
            if (!string.IsNullOrEmpty(heslo))
            {
                // Encoding.Default uses the system's ANSI code page on .NET Framework, so
                // non-ASCII passwords depend on that setting.
                passwordCSP = Encoding.Default.GetBytes(heslo);
            }

            byte[] signedfile = PodepisPDF(vstupPole, certificate, passwordCSP);
            // The signed output overwrites the input file, and the same path is returned.
            File.WriteAllBytes(pdf, signedfile);
            return pdf;
        }

        /// <summary>
        /// Highlightuje pole v dokumentu PDF
        /// </summary>
        /// <param name="data">Data dokumentu v bytech</param>
        /// <param name="pole">Seznam polí, které se mají zvýraznit</param>
        public static byte[] HighlightSignPlace(byte[] data, List<string> pole)
        {
            // Each field is looked up in the current data; unknown names are skipped, and for a
            // field with several widgets only the first position is painted.
            foreach (string item in pole)
            {
                PdfReader tempReader = new PdfReader(data);
                var posfield = tempReader.AcroFields.GetFieldPositions(item);
                if (posfield != null)
                {
                    var position = posfield[0];

                    float pos_x = position.position.Left;
                    float width = position.position.Width;
                    float height = position.position.Height;
                    float pos_y = position.position.Bottom;
                    int page = position.page;

                    // Each field gets its own read, stamp and write round trip, so the yellow
                    // rectangles accumulate in data.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        PdfReader inputFile = new PdfReader(data);
                        PdfStamper stamper = new PdfStamper(inputFile, memoryStream);

                        PdfContentByte cb = stamper.GetOverContent(page);
                        // Over-content is painted on top of the page, so the yellow box covers
                        // whatever lies inside the field's bounds.
                        cb.SetColorFill(BaseColor.YELLOW);
                        cb.Rectangle(pos_x, pos_y, width, height);
                        cb.Fill();

                        stamper.Close();
                        inputFile.Close();

                        data = memoryStream.ToArray();
                        memoryStream.Close();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// spojuje dokumenty do jednoho
        /// </summary>
        /// <param name="seznamDokumentu">Seznam dokumentů PDF v bytech</param>
        /// <returns>Výsledný dokument</returns>
        public static byte[] MergeDocuments(List<byte[]> seznamDokumentu)
        {
            byte[] vrat = null;
            MemoryStream memoryStream = new MemoryStream();
            // PdfCopyFields appends all pages of each document in list order and keeps their form
            // fields; the output is complete only after Close.
            PdfCopyFields fields = new PdfCopyFields(memoryStream);
            List<PdfReader> outputPdfReaders = new List<iTextSharp.text.pdf.PdfReader>();


            foreach (byte[] item in seznamDokumentu)
            {
                fields.AddDocument(new PdfReader(item));
            }


            fields.Close();
            vrat = memoryStream.ToArray();
            memoryStream.Close();
            return vrat;
        }

        /// <summary>
        /// Uloží dokumenty do DB info_blob
        /// Data jsou ukládány s použitím pouziti pro dokumenty => 103
        /// </summary>
        /// <param name="data">Byty dokumentů</param>
        public static void StoreSignDocuments(List<byte[]> data)
        {
            // c indexes into data: the rows of the session table "esing_nacist_data" are paired
            // with data by position, so data must be in the same order and have at least as many
            // entries as the table has rows.
            int c = 0;
            foreach (DataRow item in ((DataTable)AlriDor.Obecne.SessionInfo.GetVariable("esing_nacist_data")).Rows)
            {
                var id = Convert.ToInt32(item["id"].ToString());

                var type = item["typ"].ToString().Trim().ToLower();
                var user = Convert.ToDecimal(item["os_cislo_adresat"].ToString());
                var usersigner = Globals.OsCisloAktUser;
                var code = item["kod_podpisu"].ToString().Trim();
                var id_blob = Convert.ToInt32(item["id_blob"].ToString());
                DateTime datignored = System.DateTime.Now;
                // Status 10 is the value the lists show as signed.
                int statusx = 10;

                // The stored bytes are PDF, so a DOCX task has its file type switched to PDF.
                if (type == "docx")
                {
                    SqlPrikaz.ExecuteNonQuery($"UPDATE dok_podpisy SET typ_souboru='PDF' WHERE id_podpisu={id}", true);
                }


                var sqlParamsProc = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(sqlParamsProc, "os_cislo_overovatel", DbType.Decimal, usersigner);
                SqlPrikaz.AddInParametr(sqlParamsProc, "system_status", DbType.Int32, statusx);
                SqlPrikaz.AddInParametr(sqlParamsProc, "id_podpisu", DbType.Int32, id);
                SqlPrikaz.AddInParametr(sqlParamsProc, "kod_podpisu", DbType.String, code);
                SqlPrikaz.AddInParametr(sqlParamsProc, "os_cislo_adresat", DbType.Decimal, user);
                // Records the signing time and the current user as verifier; the row is found by
                // signature id and code only.
                SqlPrikaz.ExecuteNonQuery($"UPDATE dok_podpisy_proc SET datum_podpisu={SqlPrikaz.DateTimeToString(datignored)}, os_cislo_overil=@os_cislo_overovatel, system_status=@system_status " +
                    $"WHERE id_podpisu=@id_podpisu AND kod_podpisu=@kod_podpisu", false, sqlParamsProc);
                var sqlParamsProcss = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(sqlParamsProcss, "data", DbType.Binary, data[c]);
                SqlPrikaz.AddInParametr(sqlParamsProcss, "id_blob", DbType.Int32, id_blob);
                SqlPrikaz.AddInParametr(sqlParamsProcss, "os_cislo_adresat", DbType.Decimal, user);
                
                string datahash = ComputeSha256Hash(data[c]);
                // The blob is replaced only if its record has usage code 103.
                SqlPrikaz.ExecuteNonQuery($"UPDATE info_blob SET informace=@data WHERE pouziti=103 AND id=@id_blob", false, sqlParamsProcss);
                c += 1;
            }
        }

        /// <summary>
        /// Provede zamítnutí podpisu ze strany uživatele
        /// Ve všech dokumentech v úloze (nastavuje status dok_podpisy_proc.system_status=20)
        /// </summary>
        public static void PodpisOdmitnut()
        {

            // Uses the same session table as StoreSignDocuments; each row's process record is set
            // to 20, which the lists then exclude. Here the match also includes the recipient
            // number.
            foreach (DataRow item in ((DataTable)AlriDor.Obecne.SessionInfo.GetVariable("esing_nacist_data")).Rows)
            {
                var id = Convert.ToInt32(item["id"].ToString());
                var user = Convert.ToDecimal(item["os_cislo_adresat"].ToString());
                var usersigner = Globals.OsCisloAktUser;
                var code = item["kod_podpisu"].ToString().Trim();
                int statusx = 20;


                var sqlParamsProc = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(sqlParamsProc, "os_cislo_overovatel", DbType.Decimal, usersigner);
                SqlPrikaz.AddInParametr(sqlParamsProc, "system_status", DbType.Int32, statusx);
                SqlPrikaz.AddInParametr(sqlParamsProc, "id_podpisu", DbType.Int32, id);
                SqlPrikaz.AddInParametr(sqlParamsProc, "kod_podpisu", DbType.String, code);
                SqlPrikaz.AddInParametr(sqlParamsProc, "os_cislo_adresat", DbType.Decimal, user);

                SqlPrikaz.ExecuteNonQuery($"UPDATE dok_podpisy_proc SET os_cislo_overil=@os_cislo_overovatel, system_status=@system_status " +
                    $"WHERE id_podpisu=@id_podpisu AND kod_podpisu=@kod_podpisu AND os_cislo=@os_cislo_adresat", false, sqlParamsProc);
            }
        }

        /// <summary>
        /// Načítá platné záznamy info_blob podle jejich id
        /// </summary>
        /// <param name="id_infoblob">Seznam id záznamů info_blob</param>
        public static List<byte[]> LoadFromInfoBlob(List<int> id_infoblob)
        {
            List<byte[]> vrat = new List<byte[]>();
            // A record is valid when its start date is on or before now or null, and its end date
            // is on or after now or null.
            string whereblob = $" (datum_od <= {SqlPrikaz.DateTimeToString((DateTime.Now))} OR datum_od IS NULL) AND " +
                $"( datum_do >= {SqlPrikaz.DateTimeToString((DateTime.Now))} OR datum_do IS NULL )";

            string select = $"Select informace from info_blob where id IN (@id_infoblob) AND " + whereblob;
            var sqlParams = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(sqlParams, "id_infoblob", DbType.String, id_infoblob);
            using (IDataReader reader = SqlPrikaz.ExecuteReader(select, sqlParams))
            {
                while (reader.Read())
                {
                    // Blobs are appended in the order the reader returns them; the query has no
                    // ORDER BY, so that order need not follow id_infoblob.
                    vrat.Add(GetNullOrData.GetBlob(reader, "informace", null));
                }
                reader.Close();
            }
            return vrat;
        }

        /// <summary>
        /// Spočítá počet podpisových polí v dokumentu PDF
        /// </summary>
        /// <param name="data">Byty dokumentu</param>
        /// <returns>Celočíselný počet nalezených polí</returns>
        public static int SpocitejPodpisPole(byte[] data)
        {
            PdfReader reader = new PdfReader(data);
            string text = "";
            // Page texts are lower-cased and concatenated; a failure on any page returns 0 for the
            // whole document.
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                try
                {
                    text += PdfTextExtractor.GetTextFromPage(reader, page)?.ToLower();
                }
                catch
                {
                    return 0;
                }
                
            }
            // Counting itself is done by the string overload.
            return (SpocitejPodpisPole(text));
        }

        /// <summary>
        /// Spočítá počet podpisových polí v textu
        /// </summary>
        /// <param name="text">Předaný text, ve kterém se očekávají podpisová pole</param>
        /// <returns>Celočíselný počet nalezených polí</returns>
        public static int SpocitejPodpisPole(string text)
        {
            List<string> m = new List<string>();

            // Matches "{sign", then one or two digits, then "}", ignoring case: "{Sign3}" and
            // "{sign12}" match, "{sign123}" and "{sign}" do not.
            Regex rx = new Regex("\\{sign\\d{1,2}\\}", RegexOptions.IgnoreCase);
            MatchCollection matches = rx.Matches(text);
            foreach (Match match in matches)
            {
                m.Add(match.Value);
            }

            // Duplicates count once: "{sign1} {sign1} {sign2}" gives 2. Distinct is
            // case-sensitive, so "{Sign1}" and "{sign1}" count twice unless the text was
            // lower-cased first, as the byte overload does.
            return (m.Distinct().Count());
        }

        /// <summary>
        /// Naplní datovou tabulku možnými stavy pro danou položku
        /// </summary>
        /// <param name="id_poz">id položky požadavku</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable StavyPoz(int id_poz)
        {
            DataTable tabul = new DataTable("stavy");
            tabul.Columns.Add("nazevStavu");
            tabul.Columns.Add("hodnotaStavu");
            // Each following state becomes a row: its key goes to hodnotaStavu and the first tuple
            // item to nazevStavu; both columns default to string type.
            foreach (var item in AlriDor.Dokument.DokumentyVystavene.GetNasledneStavyPozadavku(id_poz, false))
            {
                DataRow row = tabul.NewRow();
                row["hodnotaStavu"] = item.Key;
                row["nazevStavu"] = item.Value.Item1;
                tabul.Rows.Add(row);
            }
            return tabul;
        }

        /// <summary>
        /// Vrací stav čekajcí na podpis
        /// </summary>
        /// <returns>1 při úspěchu, -1 při chybě</returns>
        public static int VratitZpetPodpis(int id_podpisu, string kod_podpisu)
        {
            // Status 0 puts the task back to waiting; the record is found by id and code.
            string sqlpozadavky = "Update dok_podpisy_proc set system_status=0 where id_podpisu=@id_podpisu AND kod_podpisu=@kod_podpisu";
            var sqlParams = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(sqlParams, "id_podpisu", DbType.Int32, id_podpisu);
            SqlPrikaz.AddInParametr(sqlParams, "kod_podpisu", DbType.String, kod_podpisu);
            try
            {
                SqlPrikaz.ExecuteNonQuery(sqlpozadavky, true, sqlParams);
            }
            catch
            {
                return -1;
            }
            // 1 is returned even when no record matched; only an exception gives -1.
            return 1;
        }

        private static string RemoveDiacritics(string text)
        {
            // FormD splits an accented letter into its base letter and combining marks; dropping
            // the NonSpacingMark characters and recomposing turns "Žluťoučký" into "Zlutoucky".
            // Letters without a decomposition, such as "ł", stay as they are.
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Načte certifikát z externího zdroje certifikátů na PC
        /// </summary>
        public static X509Certificate2 LoadCertificateExternal()
        {
            X509Certificate2 certificate = null;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // Opens the current user's personal store and shows the Windows certificate selection
            // dialog on the machine running this code, allowing one choice.
            store.Open(OpenFlags.MaxAllowed);
            string message = ReadGlobalResource.ZmenaTextu("[%Prosím, vyberte certifikát%]");
            var certificates = X509Certificate2UI.SelectFromCollection(store.Certificates, message, "", X509SelectionFlag.SingleSelection);
            // Cancelling the dialog leaves certificate null, which the method then returns.
            if (certificates.Count > 0)
            {
                certificate = certificates[0];
            }
            store.Close();
            return certificate;
        }

        /// <summary>
        /// Načítá volitelné sloupce pro seznam dokumentů z db s názvem parametru VolitelneSloupceHR
        /// Pokud je hodnota NULL - vrací se prázdný list
        /// </summary>
        public static List<string> VolitelneSloupce()
        {
            List<string> sloupce = new List<string>();
            var nazvy = Parametry.ParametrCti("VolitelneSloupceHR");
            // A null or empty parameter gives an empty list, so callers add no optional columns.
            if (string.IsNullOrEmpty(nazvy))
            {
                return sloupce;
            }

            // Split without trimming: "A, B" gives "A" and " B", and empty entries from ",," are
            // kept, so callers trim every name.
            sloupce.AddRange(nazvy.Split(',').ToList());
            return sloupce;
        }

        
    }
}
