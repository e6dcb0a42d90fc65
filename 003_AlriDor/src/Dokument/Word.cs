/*
 * Wraps a Syncfusion DocIO WordDocument so that documents can be loaded from bytes, generated from
 * code, filled with merge data and saved to Word formats, HTML, text or PDF. Callers usually
 * construct a Word from bytes and an extension, or empty, then call the chainable
 * NahradSlucovaciPole or NaplnTabulkuDaty methods, and finally call SaveTo or TrySaveTo. The
 * static GetPrazdnaSablonaSPoli reads field names from the database and generates a template plus
 * a data-source document, so users can build templates that the merge methods later fill.
 * GetFormatType is the single extension-to-format mapping shared by loading, saving and the
 * CanImport and CanExport checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using AlriDor.Data;
using AlriDor.Obecne;
using System.Text.RegularExpressions;

namespace AlriDor.Dokument
{
    /// <summary>
    /// Třída univerzalně zpracovávající textové dokumenty (das, docx, rtf, ..)
    /// </summary>
    public class Word : IDisposable
    {
        #region Property

        /// <summary>
        /// Dokument
        /// </summary>
        public WordDocument Dokument { get; private set; }

        #endregion

        #region Konstruktor

        /// <summary>
        /// Konstruktor; vytvoří nový prázdný dokument.
        /// </summary>
        public Word()
        {
            // Starts with a blank WordDocument; the generating methods call EnsureMinimal before
            // adding content so that a section and a paragraph exist.
            Dokument = new WordDocument();
        }

        #region Načíst

        /// <summary>
        /// Konstrukce / načítání dat do dokumentu
        /// </summary>
        public Word(byte[] data) : this(data, null)
        { }

        /// <summary>
        /// Konstrukce / načítání dat do dokumentu
        /// </summary>
        /// <param name="data">Vstupní data dokumentu.</param>
        /// <param name="pripona">Přípona determinující formátování dat.</param>
        public Word(byte[] data, string pripona)
        {
            // The extension only picks the parser format; a null or unknown extension gives
            // FormatType.Undefined and is passed on to the WordDocument constructor unchanged.
            FormatType formatType = GetFormatType(pripona);

            using (MemoryStream stream = new MemoryStream(data))
            {
                try
                {
                    // Any load failure is rethrown as a plain Exception whose message names the
                    // extension and the chosen format, with the original exception kept as the
                    // inner exception.
                    Dokument = new WordDocument(stream, formatType);
                }
                catch (NotSupportedException x)
                {
                    // NotSupportedException gets an extra sentence saying the file contains
                    // something incompatible; every other exception falls through to the general
                    // handler below.
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Při načítání souboru s příponou '{0}' do Word dokumentu s formátováním '{1}' došlo k chybě%]. [%Načítaný soubor obsahuje něco nekompatibilního%].", new object[] {pripona, formatType.ToString() }),x);
                }
                catch (Exception e)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Při načítání souboru s příponou '{0}' do Word dokumentu s formátováním '{1}' došlo k chybě%]", new object[] { pripona, formatType.ToString() }), e);
                }
            }
        }

        #endregion

        ~Word()
        {
            // Dispose sets Dokument to null, so the finalizer only closes documents that were
            // never disposed.
            if (Dokument != null)
            {
                Dokument.Close();
                Dokument = null;
            }
        }

        #endregion

        #region Založení souboru / vyplňování obsahu

        /// <summary>
        /// Vygeneruje výplatní lístek.
        /// </summary>
        public Word VytvorVyplatniListek(List<string> odstavce)
        {
            // Ensures that LastSection and LastParagraph exist, because the page setup and the
            // first AppendText below rely on them.
            Dokument.EnsureMinimal();
            Dokument.LastSection.PageSetup.Margins.All = 15f;
            Dokument.LastSection.PageSetup.PageSize = PdfPageSize.A5;

            IWParagraph para = Dokument.LastParagraph;
            WParagraphStyle defaultStyle = Dokument.Styles.FindByName("Normal") as WParagraphStyle;
            // Changing the Normal style reformats every paragraph that uses it, including the ones
            // added in the loop below, so all lines use the same monospaced font.
            defaultStyle.CharacterFormat.Font = new Font("Courier New", 8f);
            defaultStyle.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
            defaultStyle.ParagraphFormat.AfterSpacing = 0f;
            WSection section = Dokument.LastSection;

            if (odstavce != null)
                for (int i = 0; i < odstavce.Count; i++)
                {
                    // The first string goes into the existing empty paragraph, and a new paragraph
                    // is added only when another string follows, so no empty paragraph trails the
                    // list. For example, three strings give exactly three paragraphs, and a null
                    // or empty list leaves the single blank paragraph.
                    para.AppendText(odstavce[i]);

                    if (i + 1 < odstavce.Count)
                        para = section.AddParagraph();
                }

            // Returns this so that SaveTo or ToPDF can be chained.
            return this;
        }

        /// <summary>
        /// Vygeneruje klasický word dokument s datovým listem a připojeným souborem docx k sloučbě dat.
        /// </summary>
        public static byte[] GetPrazdnaSablonaSPoli(int id, out string nazev, ref string pripona, out string nazev_data,out string pripona_data, out byte[] file_data, int podpisy = 0)
        {
            // pripona_data is always docx, because the data-source document below is saved only as
            // docx; nazev_data stays empty unless the target is a Word format.
            nazev_data = "";
            pripona_data = "docx";

            string SQL = @"SELECT d.nazev, d.agenda, p.nazev_pol, p.hlavicka 
    FROM dokumenty d INNER JOIN dok_nazvy_pol p ON p.rodic = d.rodic
    WHERE d.id = @id";
            ParametryPrikazu pars = new ParametryPrikazu() { new VelmeZo("id", System.Data.DbType.Int32, id) };
            System.Data.DataTable dt = SqlPrikaz.ExecuteCommand(SQL, true, ref pars);
            // The document name comes from the first row, so the query must return at least one
            // row; every joined row contributes one field name.
            nazev = GetNullOrData.GetString(dt.Rows[0]["nazev"], true);

            Word d = new Word();
            d.Dokument.EnsureMinimal();
            d.Dokument.LastSection.PageSetup.PageSize = PdfPageSize.A4;
            IWParagraph para = d.Dokument.LastParagraph;
            WParagraphStyle defaultStyle = d.Dokument.Styles.FindByName("Normal") as WParagraphStyle;
            defaultStyle.CharacterFormat.Font = new Font("Calibri", 14f);
            defaultStyle.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
            defaultStyle.ParagraphFormat.AfterSpacing = 12f;
            defaultStyle.CharacterFormat.LocaleIdASCII = 1029;
            WSection section = d.Dokument.LastSection;

            para.AppendText(@"Toto je automaticky vygenerovaná prázdná šablona obsahující všechna slučovací pole pro dokument " + nazev + ". ");
            para = section.AddParagraph();

            // For docx, rtf and doc, the text tells the user to attach the generated data file as
            // the mail-merge recipient list; other formats can only receive text placeholders, so
            // the text tells them to copy the fields.
            if (pripona == "docx" || pripona == "rtf" || pripona == "doc")
            {
                // For example, id 42 gives the data file name merge_fields_42.docx, which is the
                // name shown in bold in the instructions.
                nazev_data = "merge_fields_" + id.ToString();
                para.AppendText(@"Zde vytvořte svou šablonu s využitím těchto polí tak, že slučovací pole buď zkopírujete ze seznamu níže, anebo v záložce ");
                para.AppendText(@"Korespondence / Vybrat příjemce / Použít existující seznam").CharacterFormat.Bold = true;
                para.AppendText(@" připojíte datový soubor ");
                para.AppendText(nazev_data + "." + pripona_data).CharacterFormat.Bold = true;
                para.AppendText(@", který je součástí staženého zip souboru. Pole pak budou dostupná v nabídce slučovacích polí hromadné korespondence.");
            }
            else
            {
                para.AppendText(@"Zde vytvořte svou šablonu s využitím těchto polí tak, že slučovací pole zkopírujete ze seznamu níže. ");
            }
            para = section.AddParagraph();
            para.AppendText(@"Hotovou šablonu pak uložte a nahrajte do naší aplikace.");
            para = section.AddParagraph();
            para.AppendText(@"Seznam všech polí hromadné korespondence:").CharacterFormat.Bold = true;

            List<DynamicDataObject> data = new List<DynamicDataObject>();
            DynamicDataObject row = new DynamicDataObject();
            string txt1 = "";
            string txt2 = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                // Rows with an empty field name are skipped entirely, so they produce neither a
                // placeholder nor a column in the data file.
                if (!string.IsNullOrEmpty(GetNullOrData.GetString(dr["nazev_pol"])))
                {
                    row.Set(GetNullOrData.GetString(dr["nazev_pol"]), GetNullOrData.GetString(dr["nazev_pol"]));
                    para = section.AddParagraph();
                    para.ParagraphFormat.AfterSpacing = 0f;
                    if (pripona == "docx" || pripona == "rtf" || pripona == "doc")
                    {
                        // AddParagraph has just made the new paragraph the last one, so the real
                        // MERGEFIELD field lands on its own line.
                        d.Dokument.LastParagraph.AppendField(GetNullOrData.GetString(dr["nazev_pol"]), FieldType.FieldMergeField);
                    }
                    else
                    {
                        // Formats without real fields get the literal text { MERGEFIELD name },
                        // which matches the regex replacement in NahradSlucovaciPole.
                        para.AppendText(@" { MERGEFIELD " + GetNullOrData.GetString(dr["nazev_pol"]) + @" } ");
                    }
                    // txt1 and txt2 both collect every field name, tab-separated, and become the
                    // two lines of the data-source document; the merge dialog reads the first line
                    // as column headers, and the second gives one record in which each field shows
                    // its own name.
                    txt1 += GetNullOrData.GetString(dr["nazev_pol"]) + "\t";
                    txt2 += GetNullOrData.GetString(dr["nazev_pol"]) + "\t";
                }
            }

            // Adds the plain-text markers {sign1} to {signN}, one per paragraph; with the default
            // podpisy of 0 none are added.
            for (int i = 1; i <= podpisy; i++)
            {
                para = section.AddParagraph();
                para.AppendText("{sign"+i+"}");
            }

            Word f = new Word();
            f.Dokument.EnsureMinimal();
            f.Dokument.LastSection.AddParagraph().AppendText(txt1);
            f.Dokument.LastSection.AddParagraph().AppendText(txt2);

            byte[] output_data = null;
            // The template is produced only when the extension can be exported, so an unsupported
            // pripona gives a null return value, while nazev still holds the document name.
            if (CanExport(pripona))
            {
                d.TrySaveTo(pripona, out output_data);
            }
            d.Dokument.Close();

            file_data = null;
            // file_data is set only for Word targets, matching the instructions written into the
            // template; for other formats it stays null.
            if (pripona == "docx" || pripona == "rtf" || pripona == "doc")
            {
                f.TrySaveTo("docx", out file_data);
            }
            f.Dokument.Close();

            return output_data;
        }

        #endregion

        #region Načítání pro odesílání

        /// <summary>
        /// Zformátuje do PDF.
        /// </summary>
        public PDF ToPDF(bool dispose = false)
        {
            // The dispose flag is passed to the PDF constructor unchanged, and SaveTo uses this
            // method for the pdf extension.
            return new PDF(this, dispose);
        }

        /// <summary>
        /// Vrací wordově zformátovaná data v byte array.
        /// </summary>
        public byte[] SaveTo(string pripona)
        {
            byte[] data = null;

            // Normalizes input such as ".PDF " to pdf, so callers can pass either a bare extension
            // or a file suffix.
            pripona = pripona?.ToLower().Trim().Replace(".", "");

            if (pripona == "pdf")
                return ToPDF().Bytes;

            FormatType format = GetFormatType(pripona);

            using (MemoryStream stream = new MemoryStream())
            {
                // Embeds images as base64 data in HTML output instead of writing them as separate
                // files, which a byte-array result could not carry; the option has no effect on
                // the other formats.
                Dokument.SaveOptions.HTMLExportImageAsBase64 = true;
                Dokument.Save(stream, format);
                data = stream.ToArray();
            }
            
            return data;
        }

        /// <summary>
        /// Pokusí se uložit data a naplní výstupní parametr data, pokud ok vrací true
        /// </summary>
        public bool TrySaveTo(string pripona, out byte[] data)
        {
            // Exceptions from SaveTo are not caught here, so false only means that SaveTo returned
            // null.
            data = SaveTo(pripona);
            return data != null;
        }

        #endregion

        #region Sloučení s daty

        /// <summary>
        /// Metoda vyplní slučovací pole hodnotami z DynamicDataObject podle seznamu zadaných polí
        /// </summary>
        public Word NahradSlucovaciPole(List<DynamicDataObject> data)
        {
            // Real MERGEFIELD fields are filled by the library mail merge first; the loop then
            // replaces text placeholders that are not fields, such as those written for non-Word
            // templates.
            Dokument.MailMerge.Execute(data);
            if (data.Count > 0)
            {
                // Text placeholders take their values only from the first object, while the
                // library merge receives the whole list.
                foreach(var name in data[0].GetColumnNames())
                {
                    // Each \s? allows at most one whitespace character, so { MERGEFIELD Jmeno }
                    // and {MERGEFIELD Jmeno} both match; the field name is inserted into the
                    // pattern as it is.
                    Regex reg = new Regex(@"{\s?MERGEFIELD\s?" + name + @"\s?}", RegexOptions.IgnoreCase);
                    Dokument.Replace(reg, data[0].Get(name).ToString());
                }
            }
            return this;
        }

        /// <summary>
        /// Metoda vyplní slučovací pole hodnotami z pole podle seznamu zadaných polí.
        /// Delší pole je orznuto na délku kratšího pole. Daná pole se musí shodovat pozicí.
        /// </summary>
        public Word NahradSlucovaciPole(string[] fieldNames, string[] fieldValues)
        {
            // Names and values are paired by position; when the arrays differ in length, the loop
            // stops at the shorter one.
            Dokument.MailMerge.Execute(fieldNames, fieldValues);
            if (fieldNames.Length > 0)
            {
                for (int i = 0; i < fieldNames.Length && i < fieldValues.Length; i++)
                {
                    Regex reg = new Regex(@"{\s?MERGEFIELD\s?" + fieldNames[i] + @"\s?}", RegexOptions.IgnoreCase);
                    Dokument.Replace(reg, fieldValues[i]);
                }
            }
            return this;
        }

        /// <summary>
        /// Metoda vyplní slučovací pole hodnotami ze slovníku podle seznamu zadaných polí
        /// </summary>
        public Word NahradSlucovaciPole(Dictionary<string, string> data)
        {
            // Keys and values are enumerated from the same dictionary one after the other, so each
            // key stays paired with its value by index.
            return NahradSlucovaciPole(data.Select(x => x.Key).ToArray(), data.Select(x => x.Value).ToArray());
        }

        /// <summary>
        /// Vyvaliduje standardní MergeFieldy a zanechá to v documentu
        /// </summary>
        public WordFieldsValidationResult ValidujPole()
        {
            // Validation works on the current document, so calling it after the merge methods
            // checks the filled result rather than the original template.
            var validator = new WordFieldsValidator();
            return validator.Validate(Dokument);
        }

        #region Naplnění mergeTab tabulky daty z data tabulky
        //USAGE: V Wordovském sablonch použijte ve vhodné tabulce slučovací pole mergeTab pro oznámení odpovídající 
        // tabulky v šabloně; C# kód programu pak už v zásadě jen naplní tabulku datovou tabulkou.

        /// <summary>
        /// Vloží data z data-table do tabulky, podle toho, kde je buňka v sablonce s textem  {mergetab Radky}
        /// </summary>
        public Word NaplnTabulkuDaty(string mergeTab, DataTable data)
        {
            return NaplnTabulkuDaty(mergeTab, data, false, false, null);
        }

        /// <summary>
        /// Vloží data z data-table do tabulky, podle toho, kde je buňka v sablonce s textem {mergetab Radky}
        /// musíte si ale sami dohlídnout, aby tabulka měla correctní počet radku a sloupců. To můžete zařídit pomocí parametrů createColumns a addCaptions
        /// </summary>
        /// <param name="mergeTab">mergeTab tabulku na kterou poukazuje slučovací pole</param>
        /// <param name="data">Datová tabulka, kterou chcete naplnit údaji</param>
        /// <param name="createColumns">Určuje, jestli se mají automaticky vytvořit chybějící sloupce, aby jejich počet odpovídal počtu sloupců tabulky.</param>
        /// <param name="addCaptions">Doplní do prázdných buněk řádku nad prvním datovým řádkem popisky podle sloupců datové tabulky.</param>
        /// <param name="formatter">Přetížení metody pro provádění podmíněného formátování jednotlivých buněk.</param>
        public Word NaplnTabulkuDaty(string mergeTab, DataTable data, bool createColumns, bool addCaptions, Func<DataColumn,object,string> formatter = null)
        {
            // An empty name and a null table are rejected before the document is searched; a
            // placeholder that is missing or not in a table is not an error and returns the
            // document unchanged.
            if (string.IsNullOrWhiteSpace(mergeTab))
                throw new ArgumentException($@"Parametr {nameof(mergeTab)} nesmí být prázdný.", nameof(mergeTab));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var context = _findMergeTableContext(mergeTab);
            if (context == null)
            {
                return this;
            }

            // Columns are added before captions and data are written, so that both find cells to
            // write into; rows are added last, after the columns, so new rows copy the widened
            // layout.
            if (createColumns)
                _ensureColumns(ref context, data.Columns.Count);

            if (addCaptions)
                _fillHeaderCaptions(ref context, data);

            _ensureRows(ref context, data.Rows.Count);
            _fillTableData(ref context, data,formatter);

            return this;
        }
        #region Privátní pomocnické metody a třídy pro naplnění mergeTab tabulky daty z data tabulky

        /// <summary>
        /// Holds what the fill steps share: the table, the cell where the placeholder was, the row
        /// of that cell, which becomes the first data row, its column and row indices, and the
        /// character format of the placeholder text, which is applied to every written cell.
        /// </summary>
        private  sealed class MergeTableContext
        {
            public WTable Table { get; set; }
            public WTableCell StartCell { get; set; }
            public WTableRow TemplateRow { get; set; }
            public int StartColumn { get; set; }
            public int StartRow { get; set; }
            public WCharacterFormat CharacterFormat { get; set; }
        }

        /// <summary>
        /// Najde tabulku, kde je v některé buňce toto slučovací pole.
        /// </summary>
        private MergeTableContext _findMergeTableContext(string mergeTab)
        {
            // The table name is escaped and any amount of whitespace is allowed,
            // case-insensitively, so {mergetab Radky} and { MERGETAB  Radky } both match; only the
            // first match in the document is used.
            var searchRegex = new Regex(@"{\s*mergetab\s*" + Regex.Escape(mergeTab) + @"\s*}", RegexOptions.IgnoreCase);
            TextSelection mergeTabPosition = Dokument.Find(searchRegex);
            if (mergeTabPosition == null)
                return null;

            var range = mergeTabPosition.GetAsOneRange();
            if (range == null)
                return null;
            //Smažu text v range, aby mi tam nezůstala schovaná informace o nahrazovacím poli.
            range.Text = string.Empty;

            // The paragraph must belong directly to a table cell; a placeholder in body text or a
            // text box yields null and the document is left unchanged.
            WTableCell startCell = (range.OwnerParagraph as WParagraph)?.Owner as WTableCell;
            if (startCell == null)
                return null;

            WTableRow templateRow = startCell.OwnerRow;
            WTable table = templateRow?.Owner as WTable;
            if (templateRow == null || table == null)
                return null;

            return new MergeTableContext
            {
                Table = table,
                StartCell = startCell,
                TemplateRow = templateRow,
                StartColumn = startCell.GetCellIndex(),
                StartRow = templateRow.GetRowIndex(),
                CharacterFormat = range.CharacterFormat
            };
        }

        /// <summary>
        /// Doplní popisky sloupců do prázdných buněk řádku nad prvním datovým řádkem, pokud takový řádek existuje.
        /// </summary>
        private void _fillHeaderCaptions(ref MergeTableContext ctx, DataTable data)
        {
            // With the placeholder in the first row, no header row exists and no captions are
            // written.
            if (ctx.StartRow <= 0)
                return;

            var headerRow = ctx.Table.Rows[ctx.StartRow - 1];
            if (headerRow == null)
                return;

            for (int colIndex = 0; colIndex < data.Columns.Count; colIndex++)
            {
                int targetCol = ctx.StartColumn + colIndex;
                // Stops at the right end of the header row instead of adding cells; _ensureColumns
                // is what widens rows.
                if (targetCol >= headerRow.Cells.Count)
                    break;

                var headerCell = headerRow.Cells[targetCol];
                // Only empty header cells are filled, so captions already typed in the template
                // are kept.
                if (_isCellEmpty(headerCell))
                {
                    var dataColumn = data.Columns[colIndex];
                    // Caption is preferred over ColumnName; DataColumn.Caption returns the column
                    // name when no caption was set, so the fallback covers only blank captions.
                    string headerText = !string.IsNullOrWhiteSpace(dataColumn.Caption)
                                            ? dataColumn.Caption
                                            : dataColumn.ColumnName;
                    _setCellText(ref ctx,headerCell,headerText);
                }
            }
        }

        /// <summary>
        /// <para>Zajistí, aby v tabulce existovalo dostatek sloupců, aby obsáhla všechny sloupce datové tabulky s daty.</para>
        /// <para>Doplní chybějící sloupce.</para>
        /// </summary>
        private void _ensureColumns(ref MergeTableContext ctx, int requiredDataColumnsCount)
        {
            // Counts the cells from the start column to the end of the template row. For example,
            // 5 cells and StartColumn 2 give 3 available cells, so 5 data columns leave 2 missing.
            int availableColumns = ctx.TemplateRow.Cells.Count - ctx.StartColumn;
            int missingColumns = requiredDataColumnsCount - availableColumns;
            if (missingColumns <= 0)
                return;

            // Every row of the table, including rows above the data and the header, gets the same
            // number of cells added, so the columns stay aligned.
            for (int rowIndex = 0; rowIndex < ctx.Table.Rows.Count; rowIndex++)
            {
                var row = ctx.Table.Rows[rowIndex];
                _addMissingCellsToRow(row, missingColumns);
            }
        }
        private void _addMissingCellsToRow(WTableRow row, int missingColumns)
        {
            if (missingColumns <= 0) return;

            for (int i = 0; i < missingColumns; i++)
            {
                // The last cell is read again on each pass, so each new cell is a clone of the
                // previous clone and keeps the row's last-cell formatting.
                var templateCell = row.Cells[row.Cells.Count - 1];
                var newCell = templateCell.Clone() as WTableCell;
                row.Cells.Add(newCell);

                // Makes sure each new cell holds at least one paragraph, which _setCellText and
                // _isCellEmpty read later.
                if (newCell.Paragraphs.Count == 0)
                {
                    newCell.AddParagraph();
                }
            }
        }

        
        /// <summary>
        /// Zajistí, aby v tabulce existovalo dostatek řádků, aby moh přijmout všechna data.
        /// </summary>
        private void _ensureRows(ref MergeTableContext ctx, int dataRowsCount)
        {
            // The template row itself holds the first data record. For example, StartRow 1 and 3
            // data rows need 4 rows in total; with 0 data rows no row is added.
            int requiredTotalRows = ctx.StartRow + dataRowsCount;
            while (ctx.Table.Rows.Count < requiredTotalRows)
            {
                var templateForNewRow = ctx.Table.AddRow(true, false);
                // After AddRow, the new row is last, so Count - 2 is the row before it; cells are
                // cloned from that row to continue its formatting.
                var previousRow = ctx.Table.Rows[ctx.Table.Rows.Count - 2];

                // The number of cells follows the template row, so rows added after _ensureColumns
                // have the widened width.
                for (int colIndex = 0; colIndex < ctx.TemplateRow.Cells.Count; colIndex++)
                {
                    var baseCell = previousRow.Cells[colIndex];
                    var newCell = baseCell.Clone() as WTableCell;
                    templateForNewRow.Cells.Add(newCell);

                    if (newCell.Paragraphs.Count == 0)
                    {
                        newCell.AddParagraph();
                    }
                }
            }
        }

        /// <summary>
        /// Metoda pro naplnění tabulky daty z data tabulky
        /// </summary>
        private void _fillTableData(ref MergeTableContext ctx, DataTable data, Func<DataColumn, object, string> formatter = null)
        {
            for (int dataRowIndex = 0; dataRowIndex < data.Rows.Count; dataRowIndex++)
            {
                var dataRow = data.Rows[dataRowIndex];
                int targetRowIndex = ctx.StartRow + dataRowIndex;
                // Stops writing when the table runs out of rows, which can only happen when
                // _ensureRows did not add enough rows.
                if (targetRowIndex >= ctx.Table.Rows.Count)
                    break;

                var targetRow = ctx.Table.Rows[targetRowIndex];
                // Limits writing to the cells right of the start column. For example, 4 data
                // columns with only 3 cells from StartColumn onwards means the fourth column is
                // dropped.
                int colsToWrite = Math.Min(data.Columns.Count, targetRow.Cells.Count - ctx.StartColumn);
                for (int colIndex = 0; colIndex < colsToWrite; colIndex++)
                {
                    var cell = targetRow.Cells[ctx.StartColumn + colIndex];
                    // Values are taken by column index, so DataTable columns map left to right
                    // onto cells starting at StartColumn.
                    object value = dataRow[colIndex];
                    string formattedValue;
                    if (formatter != null)
                    {
                        // A custom formatter receives the DataColumn and the raw value, which can
                        // be DBNull, and fully replaces the default formatting.
                        formattedValue = formatter.Invoke(data.Columns[colIndex], value);
                    }
                    else
                    {
                        // Default formátování hodnot
                        formattedValue = _defaultFormatValue(value);
                    }
                    _setCellText(ref ctx, cell, formattedValue);
                }
            }
        }

        private string _defaultFormatValue(object value)
        {
            // Both null and DBNull give an empty cell.
            if (value == null || value == DBNull.Value)
                return string.Empty;

            // "d" is the short date pattern of the current culture, so the time part is dropped.
            if (value is DateTime date)
                return date.ToString("d");
            // Keeps at most two decimals and drops trailing zeros: 12.345m gives 12.35 and 3.0m
            // gives 3. Other numeric types, such as float, fall through to Convert.ToString.
            if (value is decimal dec)
                return dec.ToString("0.##");
            if (value is double dbl)
                return dbl.ToString("0.##");

            return Convert.ToString(value);
        }

        private bool _isCellEmpty(WTableCell cell)
        {
            if (cell == null)
                return true;

            // Only the last paragraph of the cell is checked, so text in earlier paragraphs does
            // not make the cell count as non-empty.
            var textOfWholeCell = cell.LastParagraph.Text;
            if (string.IsNullOrEmpty(textOfWholeCell)) return true;

            // Line breaks are removed first, so a paragraph containing only breaks and spaces
            // counts as empty.
            textOfWholeCell = textOfWholeCell.Replace("\r", "").Replace("\n", "").Trim();

            return string.IsNullOrWhiteSpace(textOfWholeCell);
        }
        
        private void _setCellText(ref MergeTableContext ctx, WTableCell cell, string text)
        {
            if (cell == null)
                return;

            WParagraph paragraph = null;
            if (cell.Paragraphs.Count > 0)
            {
                // Only the first paragraph is rewritten; any other paragraphs in the cell are left
                // as they are.
                paragraph = cell.Paragraphs[0];
            }

            if (paragraph == null)
            {
                paragraph = cell.AddParagraph() as WParagraph;
            }

            // Clearing the child entities removes all text, fields and images from that paragraph
            // before the new text is appended.
            paragraph.ChildEntities.Clear();

            // The text is trimmed, null becomes empty, and the placeholder's character format is
            // applied so all filled cells look alike.
            paragraph
                .AppendText(text?.Trim() ?? string.Empty)
                .ApplyCharacterFormat(ctx.CharacterFormat);
        }
        #endregion
        #endregion
        #endregion

        #region Převody

        /// <summary>
        /// Výstup dokumentu jako textu.
        /// </summary>
        public string ToText()
        {
            // Returns the plain text of the whole document, without formatting.
            return Dokument.GetText();
        }

        /// <summary>
        /// Vrací formát dokumentu based on přípona nebo FormatType.Undefined pokud nelze určit.
        /// </summary>
        public static FormatType GetFormatType(string pripona)
        {
            // Normalizes the same way as SaveTo, then maps htm to html so that both extensions
            // give the HTML format.
            pripona = pripona?.Trim().ToLower().Replace(".", "");
            pripona = pripona == "htm" ? "html" : pripona;
            // The enum is matched by name, ignoring case. For example, ".DOCX " becomes docx and
            // maps to the Docx format, while null or an unknown name gives Undefined.
            return Enum.TryParse(pripona, true, out FormatType formatType) ? formatType : FormatType.Undefined;
        }

        /// <summary>
        /// Vrací true, pokud lze daným formátem nahrát dokument.
        /// </summary>
        public static bool CanImport(string pripona)
        {
            if (string.IsNullOrEmpty(pripona)) return false;
            return GetFormatType(pripona) != FormatType.Undefined;
        }

        /// <summary>
        /// Vrací true, pokud lze daným formátem exportovat dokument.
        /// </summary>
        public static bool CanExport(string pripona)
        {
            if (string.IsNullOrEmpty(pripona)) return false;
            // pdf counts as exportable even though it is not mapped by GetFormatType, because
            // SaveTo routes it to the PDF conversion.
            if (pripona?.ToLower().Trim().Replace(".", "") == "pdf") return true;
            return GetFormatType(pripona) != FormatType.Undefined;
        }

        /// <summary>
        /// Pokusí se načíst dokument z dat; při úspěchu naplní výstupní parametr document a vrací true.
        /// </summary>
        public static bool TryLoad(byte[] bytes, out Word document, string pripona = null)
        {
            // Any exception from loading is swallowed, so on false the document is null and the
            // cause is lost.
            document = null;
            try
            {
                document = new Word(bytes, pripona);
                return true;
            }
            catch
            {
                //ignored
            }
            return false;
        }
        #endregion

        
        #region IDisposable implementation

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Dokument is set to null so that the finalizer skips Close for an already disposed
            // document.
            Dokument.Dispose();
            Dokument = null;
        }
        #endregion
    }
}
