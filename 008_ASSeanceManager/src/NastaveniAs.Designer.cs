namespace ASSeanceManager
{
    using System.Drawing;
    using System.Windows.Forms;
    using Telerik.WinControls.UI;

    public sealed partial class NastaveniAs
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.RGV_Ulohy = new RadGridView();
            this.DGV_Ulohy = new DataGridView();
            this.colVyznam = new DataGridViewTextBoxColumn();
            this.colHodnota = new DataGridViewTextBoxColumn();
            this.GB_Spusteni = new GroupBox();
            this.P_PeriodaSpousteni = new Panel();
            this.L_PrvniSpusteni = new Label();
            this.dtpPrvniSpusteni = new DateTimePicker();
            this.L_Perioda = new Label();
            this.tbPerioda = new TextBox();
            this.comPeriodaTyp = new ComboBox();
            this.dateTimePicker1 = new DateTimePicker();
            this.rbIhned = new RadioButton();
            this.rbVCase = new RadioButton();
            this.GB_NastaveniWS = new GroupBox();
            this.L_VerzeWebAPI = new Label();
            this.btnSpravaUziv = new Button();
            this.btnWebAPIPristup = new Button();
            this.BTN_WebAPI_RowPermit = new Button();
            this.L_Priorita = new Label();
            this.tbPrioritaNotif = new TextBox();
            this.L_Skupina = new Label();
            this.cbSkupina = new ComboBox();
            this.L_TypEmailu = new Label();
            this.cbTypEmailuPrijemce1 = new ComboBox();
            this.cbTypEmailuPrijemce2 = new ComboBox();
            this.cbTypEmailuPrijemce3 = new ComboBox();
            this.L_StavUlohy = new Label();
            this.btnActionStartStopNotif = new Button();
            this.btnCtreateTaskTemplate = new Button();
            this.CBX_NewTemplate = new CheckBox();
            this.cbxMonitorovaniDb = new CheckBox();
            this.LBL_UpozorneniNaZmenu = new Label();
            this.btnSave = new Button();
            this.btnRefresh = new Button();
            this.btnStartOrStop = new Button();
            this.L_AS = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Ulohy)).BeginInit();
            this.GB_Spusteni.SuspendLayout();
            this.P_PeriodaSpousteni.SuspendLayout();
            this.GB_NastaveniWS.SuspendLayout();
            this.SuspendLayout();
            //
            // L_AS
            //
            this.L_AS.Location = new Point(12, 9);
            this.L_AS.Size = new Size(600, 20);
            //
            // RGV_Ulohy
            //
            this.RGV_Ulohy.Location = new Point(12, 32);
            this.RGV_Ulohy.Size = new Size(520, 520);
            this.RGV_Ulohy.MasterTemplate.Columns.Add(new GridViewTextBoxColumn { Name = "Kod", FieldName = "Kod", HeaderText = "Kód", Width = 50 });
            this.RGV_Ulohy.MasterTemplate.Columns.Add(new GridViewTextBoxColumn { Name = "Nazev", FieldName = "Nazev", HeaderText = "Název", Width = 220 });
            this.RGV_Ulohy.MasterTemplate.Columns.Add(new GridViewTextBoxColumn { Name = "PristiSpusteni", FieldName = "PristiSpusteni", HeaderText = "Příští spuštění", Width = 120 });
            this.RGV_Ulohy.MasterTemplate.Columns.Add(new GridViewTextBoxColumn { Name = "Skupina", FieldName = "Skupina", HeaderText = "Skupina", Width = 80 });
            this.RGV_Ulohy.CellFormatting += new CellFormattingEventHandler(this.RGV_Ulohy_CellFormatting);
            this.RGV_Ulohy.ViewCellFormatting += new CellFormattingEventHandler(this.RGV_Ulohy_ViewCellFormatting);
            this.RGV_Ulohy.RowFormatting += new RowFormattingEventHandler(this.RGV_Ulohy_RowFormatting);
            this.RGV_Ulohy.CellClick += new GridViewCellEventHandler(this.RGV_Ulohy_CellClick);
            this.RGV_Ulohy.SelectionChanged += new System.EventHandler(this.RGV_Ulohy_SelectionChanged);
            this.RGV_Ulohy.MouseUp += new MouseEventHandler(this.DGV_Ulohy_SetFocus);
            //
            // L_StavUlohy
            //
            this.L_StavUlohy.Location = new Point(545, 32);
            this.L_StavUlohy.Size = new Size(200, 20);
            //
            // btnActionStartStopNotif
            //
            this.btnActionStartStopNotif.Location = new Point(750, 28);
            this.btnActionStartStopNotif.Size = new Size(230, 26);
            this.btnActionStartStopNotif.Text = "Aktivovat vybranou úlohu";
            this.btnActionStartStopNotif.Click += new System.EventHandler(this.btnActionStartStopNotif_Click);
            this.btnActionStartStopNotif.MouseUp += new MouseEventHandler(this.btnActionStartStopNotif_MouseUp);
            //
            // L_Priorita, tbPrioritaNotif
            //
            this.L_Priorita.Location = new Point(545, 64);
            this.L_Priorita.Size = new Size(120, 20);
            this.L_Priorita.Text = "Priorita";
            this.tbPrioritaNotif.Location = new Point(670, 62);
            this.tbPrioritaNotif.Size = new Size(80, 22);
            this.tbPrioritaNotif.TextChanged += new System.EventHandler(this.Nastaveni_Changed);
            //
            // L_Skupina, cbSkupina
            //
            this.L_Skupina.Location = new Point(545, 92);
            this.L_Skupina.Size = new Size(120, 20);
            this.L_Skupina.Text = "Skupina";
            this.cbSkupina.Location = new Point(670, 90);
            this.cbSkupina.Size = new Size(200, 22);
            this.cbSkupina.TextChanged += new System.EventHandler(this.cbSkupina_TextChanged);
            //
            // GB_Spusteni
            //
            this.GB_Spusteni.Controls.Add(this.P_PeriodaSpousteni);
            this.GB_Spusteni.Controls.Add(this.dateTimePicker1);
            this.GB_Spusteni.Controls.Add(this.rbIhned);
            this.GB_Spusteni.Controls.Add(this.rbVCase);
            this.GB_Spusteni.Location = new Point(545, 120);
            this.GB_Spusteni.Size = new Size(435, 100);
            this.GB_Spusteni.Text = "Spouštění";
            this.dateTimePicker1.Location = new Point(250, 70);
            this.dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            this.rbIhned.Location = new Point(10, 70);
            this.rbIhned.Text = "Ihned";
            this.rbVCase.Location = new Point(120, 70);
            this.rbVCase.Text = "V čase";
            //
            // P_PeriodaSpousteni
            //
            this.P_PeriodaSpousteni.Controls.Add(this.L_PrvniSpusteni);
            this.P_PeriodaSpousteni.Controls.Add(this.dtpPrvniSpusteni);
            this.P_PeriodaSpousteni.Controls.Add(this.L_Perioda);
            this.P_PeriodaSpousteni.Controls.Add(this.tbPerioda);
            this.P_PeriodaSpousteni.Controls.Add(this.comPeriodaTyp);
            this.P_PeriodaSpousteni.Location = new Point(0, 18);
            this.P_PeriodaSpousteni.Size = new Size(430, 56);
            this.L_PrvniSpusteni.Location = new Point(10, 4);
            this.L_PrvniSpusteni.Size = new Size(110, 20);
            this.L_PrvniSpusteni.Text = "První spuštění";
            this.dtpPrvniSpusteni.Format = DateTimePickerFormat.Custom;
            this.dtpPrvniSpusteni.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpPrvniSpusteni.ShowCheckBox = true;
            this.dtpPrvniSpusteni.Location = new Point(125, 2);
            this.dtpPrvniSpusteni.Size = new Size(200, 22);
            this.dtpPrvniSpusteni.ValueChanged += new System.EventHandler(this.Nastaveni_Changed);
            this.L_Perioda.Location = new Point(10, 30);
            this.L_Perioda.Size = new Size(110, 20);
            this.L_Perioda.Text = "Perioda";
            this.tbPerioda.Location = new Point(125, 28);
            this.tbPerioda.Size = new Size(80, 22);
            this.tbPerioda.TextChanged += new System.EventHandler(this.Nastaveni_Changed);
            this.comPeriodaTyp.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comPeriodaTyp.Location = new Point(210, 28);
            this.comPeriodaTyp.Size = new Size(115, 22);
            this.comPeriodaTyp.SelectedIndexChanged += new System.EventHandler(this.Nastaveni_Changed);
            //
            // GB_NastaveniWS
            //
            this.GB_NastaveniWS.Controls.Add(this.L_VerzeWebAPI);
            this.GB_NastaveniWS.Controls.Add(this.btnSpravaUziv);
            this.GB_NastaveniWS.Controls.Add(this.btnWebAPIPristup);
            this.GB_NastaveniWS.Controls.Add(this.BTN_WebAPI_RowPermit);
            this.GB_NastaveniWS.Location = new Point(545, 230);
            this.GB_NastaveniWS.Size = new Size(435, 100);
            this.GB_NastaveniWS.Text = "Nastavení webové služby";
            this.L_VerzeWebAPI.Location = new Point(10, 20);
            this.L_VerzeWebAPI.Size = new Size(400, 20);
            this.btnSpravaUziv.Location = new Point(10, 50);
            this.btnSpravaUziv.Size = new Size(130, 26);
            this.btnSpravaUziv.Text = "Správa uživatelů";
            this.btnSpravaUziv.Click += new System.EventHandler(this.btnSpravaUziv_Click);
            this.btnWebAPIPristup.Location = new Point(145, 50);
            this.btnWebAPIPristup.Size = new Size(130, 26);
            this.btnWebAPIPristup.Text = "Přístupová práva";
            this.btnWebAPIPristup.Click += new System.EventHandler(this.btnWebAPIPristup_Click);
            this.BTN_WebAPI_RowPermit.Location = new Point(280, 50);
            this.BTN_WebAPI_RowPermit.Size = new Size(130, 26);
            this.BTN_WebAPI_RowPermit.Text = "Práva na řádky";
            this.BTN_WebAPI_RowPermit.Click += new System.EventHandler(this.BTN_WebAPI_RowPermit_Click);
            //
            // L_TypEmailu, cbTypEmailuPrijemce1..3
            //
            this.L_TypEmailu.Location = new Point(545, 340);
            this.L_TypEmailu.Size = new Size(120, 20);
            this.L_TypEmailu.Text = "Typ e-mailu příjemce";
            this.cbTypEmailuPrijemce1.Location = new Point(670, 338);
            this.cbTypEmailuPrijemce2.Location = new Point(670, 364);
            this.cbTypEmailuPrijemce3.Location = new Point(670, 390);
            foreach (ComboBox cb in new[] { this.cbTypEmailuPrijemce1, this.cbTypEmailuPrijemce2, this.cbTypEmailuPrijemce3 })
            {
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Size = new Size(200, 22);
                cb.SelectedIndexChanged += new System.EventHandler(this.Nastaveni_Changed);
            }
            //
            // DGV_Ulohy: the meanings and values of the selected task's parameters (specifikum_1..10)
            //
            this.DGV_Ulohy.AllowUserToAddRows = false;
            this.DGV_Ulohy.AllowUserToDeleteRows = false;
            this.DGV_Ulohy.RowHeadersVisible = false;
            this.DGV_Ulohy.Columns.AddRange(new DataGridViewColumn[] { this.colVyznam, this.colHodnota });
            this.DGV_Ulohy.Location = new Point(545, 420);
            this.DGV_Ulohy.Size = new Size(435, 132);
            this.DGV_Ulohy.CellValueChanged += new DataGridViewCellEventHandler(this.DGV_Ulohy_CellValueChanged);
            this.DGV_Ulohy.MouseUp += new MouseEventHandler(this.DGV_Ulohy_SetFocus);
            this.colVyznam.DataPropertyName = "Vyznam";
            this.colVyznam.HeaderText = "Parametr";
            this.colVyznam.ReadOnly = true;
            this.colVyznam.Width = 200;
            this.colHodnota.DataPropertyName = "Hodnota";
            this.colHodnota.HeaderText = "Hodnota";
            this.colHodnota.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            //
            // btnCtreateTaskTemplate, CBX_NewTemplate, cbxMonitorovaniDb
            //
            this.btnCtreateTaskTemplate.Location = new Point(545, 560);
            this.btnCtreateTaskTemplate.Size = new Size(160, 26);
            this.btnCtreateTaskTemplate.Text = "Vytvořit šablonu úlohy";
            this.btnCtreateTaskTemplate.Click += new System.EventHandler(this.btnCtreateTaskTemplate_Click);
            this.CBX_NewTemplate.Location = new Point(710, 562);
            this.CBX_NewTemplate.Size = new Size(120, 22);
            this.CBX_NewTemplate.Text = "Nová šablona";
            this.CBX_NewTemplate.CheckedChanged += new System.EventHandler(this.CBX_NewTemplate_CheckedChanged);
            this.cbxMonitorovaniDb.Location = new Point(12, 562);
            this.cbxMonitorovaniDb.Size = new Size(400, 22);
            this.cbxMonitorovaniDb.Text = "Krokování databáze";
            this.cbxMonitorovaniDb.CheckedChanged += new System.EventHandler(this.cbxMonitorovaniDb_CheckedChanged);
            //
            // LBL_UpozorneniNaZmenu, btnSave, btnRefresh, btnStartOrStop
            //
            this.LBL_UpozorneniNaZmenu.ForeColor = Color.Red;
            this.LBL_UpozorneniNaZmenu.Location = new Point(12, 598);
            this.LBL_UpozorneniNaZmenu.Size = new Size(520, 20);
            this.LBL_UpozorneniNaZmenu.Visible = false;
            this.LBL_UpozorneniNaZmenu.VisibleChanged += new System.EventHandler(this.LBL_UpozorneniNaZmenu_VisibleChanged);
            this.btnSave.Location = new Point(545, 594);
            this.btnSave.Size = new Size(140, 26);
            this.btnSave.Text = "Uložit";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnSave.MouseUp += new MouseEventHandler(this.btnSave_MouseUp);
            this.btnRefresh.Location = new Point(690, 594);
            this.btnRefresh.Size = new Size(140, 26);
            this.btnRefresh.Text = "Obnovit";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            this.btnRefresh.MouseUp += new MouseEventHandler(this.btnRefresh_MouseUp);
            this.btnStartOrStop.Location = new Point(835, 594);
            this.btnStartOrStop.Size = new Size(145, 26);
            this.btnStartOrStop.Text = "Spustit AS";
            this.btnStartOrStop.Click += new System.EventHandler(this.btnStartOrStop_Click);
            this.btnStartOrStop.MouseUp += new MouseEventHandler(this.btnStartOrStop_MouseUp);
            //
            // NastaveniAs
            //
            this.ClientSize = new Size(995, 630);
            this.Controls.AddRange(new Control[] {
                this.L_AS, this.RGV_Ulohy, this.L_StavUlohy, this.btnActionStartStopNotif, this.L_Priorita, this.tbPrioritaNotif,
                this.L_Skupina, this.cbSkupina, this.GB_Spusteni, this.GB_NastaveniWS, this.L_TypEmailu, this.cbTypEmailuPrijemce1,
                this.cbTypEmailuPrijemce2, this.cbTypEmailuPrijemce3, this.DGV_Ulohy, this.btnCtreateTaskTemplate, this.CBX_NewTemplate,
                this.cbxMonitorovaniDb, this.LBL_UpozorneniNaZmenu, this.btnSave, this.btnRefresh, this.btnStartOrStop });
            this.Text = "Nastavení aplikačního serveru";
            this.Load += new System.EventHandler(this.NastaveniAs_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Ulohy)).EndInit();
            this.GB_Spusteni.ResumeLayout(false);
            this.P_PeriodaSpousteni.ResumeLayout(false);
            this.GB_NastaveniWS.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private RadGridView RGV_Ulohy;
        private DataGridView DGV_Ulohy;
        private DataGridViewTextBoxColumn colVyznam;
        private DataGridViewTextBoxColumn colHodnota;
        private GroupBox GB_Spusteni;
        private Panel P_PeriodaSpousteni;
        private Label L_PrvniSpusteni;
        private DateTimePicker dtpPrvniSpusteni;
        private Label L_Perioda;
        private TextBox tbPerioda;
        private ComboBox comPeriodaTyp;
        private DateTimePicker dateTimePicker1;
        private RadioButton rbIhned;
        private RadioButton rbVCase;
        private GroupBox GB_NastaveniWS;
        private Label L_VerzeWebAPI;
        private Button btnSpravaUziv;
        private Button btnWebAPIPristup;
        private Button BTN_WebAPI_RowPermit;
        private Label L_Priorita;
        private TextBox tbPrioritaNotif;
        private Label L_Skupina;
        private ComboBox cbSkupina;
        private Label L_TypEmailu;
        private ComboBox cbTypEmailuPrijemce1;
        private ComboBox cbTypEmailuPrijemce2;
        private ComboBox cbTypEmailuPrijemce3;
        private Label L_StavUlohy;
        private Button btnActionStartStopNotif;
        private Button btnCtreateTaskTemplate;
        private CheckBox CBX_NewTemplate;
        private CheckBox cbxMonitorovaniDb;
        private Label LBL_UpozorneniNaZmenu;
        private Button btnSave;
        private Button btnRefresh;
        private Button btnStartOrStop;
        private Label L_AS;
    }
}
