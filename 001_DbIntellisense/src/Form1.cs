/*
 * Suggests completions while SQL is typed into a multiline text box. After each key release, the
 * text and caret position go to SQLVeta.Naseptat, and the returned list is shown in a list box
 * just below the text box. Enter inserts the selected item in place of the word being typed,
 * whether pressed in the text box or in the focused list box. The connection settings given to the
 * constructor are kept in fields and reused for each SQLVeta built per keystroke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DbIntellisense
{
    public partial class Form1 : Form
    {
        private string _castPrikazu = "";
        private int _caretCursor;
        private List<string> _localList = new List<string>();
        private readonly ListBox _listBox = new ListBox();

        private string dbName = "vzorovacz";

        private string connectionString =
            "Data Source=.\\sqlexpress;Initial Catalog=vzorovacz;User ID=sa;Password=<password>";

        private string provider = "System.Data.SqlClient";

        private int _beginIndexOfWord;

        private TextBox textBox = new TextBox();

        private string temp = "";
        private bool afterAlias;

        public Form1(string dbName, string connectionString, string provider)
        {
            InitializeComponent();

            this.dbName = dbName;
            this.connectionString = connectionString;
            this.provider = provider;

            // Sets the shared AlriDor.Globals.Db from the same settings before any key handler can
            // run.
            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase(dbName, connectionString, provider);
            var kompletni = new SQLVeta(textBox1.Text, dbName, connectionString, provider);

            _listBox.Visible = false;
            Controls.Add(_listBox);
            // Routes the list box's KeyDown to the insertion handler, so Enter there accepts the
            // selected item.
            _listBox.KeyDown += new KeyEventHandler(this.listBox_SelectedIndexChanged);
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            textBox = (TextBox)sender;
            var sqlVeta = new SQLVeta(textBox1.Text, dbName, connectionString, provider);

            var x = textBox.Left;
            var y = textBox.Top + textBox.Height;
            var width = textBox.Width + 20;

            // Key value 13 is Enter, which has already put a CR LF pair into the multiline box, so
            // the caret is moved back two characters to the end of the word typed before it.
            if (e.KeyValue == 13)
            {
                _caretCursor = textBox.SelectionStart - 2;
            }
            else
            {
                _caretCursor = textBox.SelectionStart;
            }

            _localList.Clear();
            _localList = sqlVeta.Naseptat(_caretCursor);

            _listBox.SetBounds(x, y, width, 40);
            _listBox.DataSource = _localList;
            _listBox.Show();

            if (e.KeyValue == 13)
            {
                listBox_SelectedIndexChanged(_listBox, e);
                afterAlias = false;
            }

            // 40 is Down arrow and 9 is Tab; either hands focus to the list for keyboard
            // selection.
            if (e.KeyValue == 40 || e.KeyValue == 9)
            {
                _listBox.Focus();
            }
        }

        private void listBox_SelectedIndexChanged(object sender, KeyEventArgs e)
        {
            if (e.KeyValue != 13)
            {
                return;
            }

            var sel = ((ListBox)sender)?.SelectedItem?.ToString()?.Trim();
            if (sel == null)
            {
                return;
            }

            _caretCursor = textBox1.SelectionStart;
            var castPrikazu = textBox1.Text.Substring(0, _caretCursor);
            var ostatek = textBox1.Text.Substring(_caretCursor);
            var bezTabulatoru = castPrikazu.Split(' ', ',', '.');
            var castKterouChci = bezTabulatoru[bezTabulatoru.Length - 1];
            // For example, with "SELECT t.na" and the caret at 11, the last piece is "na" and
            // rozdil is "SELECT t."; choosing "name" gives "SELECT t.name" plus the text after the
            // caret, with the caret set to 13.
            var rozdil = castPrikazu.Remove(_caretCursor - castKterouChci.Length);
            var prikaz = rozdil + (sel ?? "").Trim('\r', '\n') + ostatek;
            textBox1.Text = prikaz;
            textBox1.SelectionStart = rozdil.Length + sel.Length;
            textBox1.SelectionLength = 0;

            // Hides the list and returns focus so typing continues after the inserted word.
            _listBox.Visible = false;
            textBox1.Focus();
            e.Handled = false;
        }
    }
}
