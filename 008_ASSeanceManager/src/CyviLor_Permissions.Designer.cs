using System.Drawing;
using System.Windows.Forms;

namespace ASSeanceManager
{
    partial class CyviLor_Permissions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle itemCellStyle = new DataGridViewCellStyle();
            this.CBUsers = new ComboBox();
            this.GB_Users = new GroupBox();
            this.groupBox1 = new GroupBox();
            this.DGV_Permission = new DataGridView();
            this.groupBox2 = new GroupBox();
            this.LBItemsGroup = new ListBox();
            this.groupBox3 = new GroupBox();
            this.LBConnector = new Label();
            this.Item = new DataGridViewTextBoxColumn();
            this.ReadPermission = new DataGridViewCheckBoxColumn();
            this.WritePermission = new DataGridViewCheckBoxColumn();
            this.Id = new DataGridViewTextBoxColumn();
            this.PermissionSet = new DataGridViewTextBoxColumn();
            this.GB_Users.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Permission)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // CBUsers
            // 
            this.CBUsers.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CBUsers.FormattingEnabled = true;
            this.CBUsers.ItemHeight = 13;
            this.CBUsers.Location = new Point(6, 27);
            this.CBUsers.Name = "CBUsers";
            this.CBUsers.Size = new Size(218, 21);
            this.CBUsers.TabIndex = 0;
            this.CBUsers.SelectedIndexChanged += new System.EventHandler(this.CBUsers_SelectedIndexChanged);
            // 
            // GB_Users
            // 
            this.GB_Users.Controls.Add(this.CBUsers);
            this.GB_Users.ForeColor = Color.White;
            this.GB_Users.Location = new Point(12, 12);
            this.GB_Users.Name = "GB_Users";
            this.GB_Users.Size = new Size(230, 60);
            this.GB_Users.TabIndex = 2;
            this.GB_Users.TabStop = false;
            this.GB_Users.Text = "Uživatel";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.groupBox1.Controls.Add(this.DGV_Permission);
            this.groupBox1.ForeColor = Color.White;
            this.groupBox1.Location = new Point(260, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(412, 393);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Oprávnění";
            // 
            // DGV_Permission
            // 
            this.DGV_Permission.AllowUserToAddRows = false;
            this.DGV_Permission.AllowUserToDeleteRows = false;
            this.DGV_Permission.AllowUserToResizeColumns = false;
            this.DGV_Permission.AllowUserToResizeRows = false;
            this.DGV_Permission.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.DGV_Permission.BorderStyle = BorderStyle.None;
            this.DGV_Permission.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGV_Permission.Columns.AddRange(new DataGridViewColumn[] {
                this.Item,
                this.ReadPermission,
                this.WritePermission,
                this.Id,
                this.PermissionSet});
            this.DGV_Permission.Location = new Point(6, 27);
            this.DGV_Permission.Name = "DGV_Permission";
            this.DGV_Permission.RowHeadersVisible = false;
            this.DGV_Permission.Size = new Size(395, 357);
            this.DGV_Permission.TabIndex = 0;
            this.DGV_Permission.CellContentClick += new DataGridViewCellEventHandler(this.DGV_Permission_CellContentClick);
            this.DGV_Permission.CellValueChanged += new DataGridViewCellEventHandler(this.DGV_Permission_CellValueChanged);
            this.DGV_Permission.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.DGV_Permission_ColumnHeaderMouseClick);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.groupBox2.Controls.Add(this.LBItemsGroup);
            this.groupBox2.ForeColor = Color.White;
            this.groupBox2.Location = new Point(12, 128);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(230, 277);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Skupina položek";
            // 
            // LBItemsGroup
            // 
            this.LBItemsGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.LBItemsGroup.FormattingEnabled = true;
            this.LBItemsGroup.IntegralHeight = false;
            this.LBItemsGroup.Location = new Point(6, 27);
            this.LBItemsGroup.Name = "LBItemsGroup";
            this.LBItemsGroup.Size = new Size(218, 241);
            this.LBItemsGroup.TabIndex = 1;
            this.LBItemsGroup.SelectedIndexChanged += new System.EventHandler(this.InputSetting_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.LBConnector);
            this.groupBox3.ForeColor = Color.White;
            this.groupBox3.Location = new Point(12, 78);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(230, 44);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Konektor";
            // 
            // LBConnector
            // 
            this.LBConnector.AutoSize = true;
            this.LBConnector.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.LBConnector.Location = new Point(3, 22);
            this.LBConnector.Name = "LBConnector";
            this.LBConnector.Size = new Size(0, 13);
            this.LBConnector.TabIndex = 0;
            // 
            // Item
            // 
            this.Item.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Item.DataPropertyName = "Item";
            itemCellStyle.ForeColor = Color.Black;
            this.Item.DefaultCellStyle = itemCellStyle;
            this.Item.HeaderText = "Položka";
            this.Item.Name = "Item";
            // 
            // ReadPermission
            // 
            this.ReadPermission.DataPropertyName = "ReadPermission";
            this.ReadPermission.HeaderText = "Čtení";
            this.ReadPermission.Name = "ReadPermission";
            this.ReadPermission.Resizable = DataGridViewTriState.False;
            this.ReadPermission.SortMode = DataGridViewColumnSortMode.Programmatic;
            // 
            // WritePermission
            // 
            this.WritePermission.DataPropertyName = "WritePermission";
            this.WritePermission.HeaderText = "Zápis";
            this.WritePermission.Name = "WritePermission";
            this.WritePermission.Resizable = DataGridViewTriState.False;
            this.WritePermission.SortMode = DataGridViewColumnSortMode.Programmatic;
            // 
            // Id
            // 
            this.Id.DataPropertyName = "Id";
            this.Id.HeaderText = "Id";
            this.Id.Name = "Id";
            this.Id.Visible = false;
            // 
            // PermissionSet
            // 
            this.PermissionSet.DataPropertyName = "PermissionSet";
            this.PermissionSet.HeaderText = "PermissionSet";
            this.PermissionSet.Name = "PermissionSet";
            this.PermissionSet.Visible = false;
            // 
            // CyviLor_Permissions
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(24, 49, 109);
            this.ClientSize = new Size(684, 417);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.GB_Users);
            this.MaximumSize = new Size(700, 900);
            this.MinimumSize = new Size(700, 208);
            this.Name = "CyviLor_Permissions";
            this.Text = "Přístupová práva na položky";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.GB_Users.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Permission)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        private ComboBox CBUsers;
        private GroupBox GB_Users;
        private GroupBox groupBox1;
        private DataGridView DGV_Permission;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private Label LBConnector;
        private ListBox LBItemsGroup;
        private DataGridViewTextBoxColumn Item;
        private DataGridViewCheckBoxColumn ReadPermission;
        private DataGridViewCheckBoxColumn WritePermission;
        private DataGridViewTextBoxColumn Id;
        private DataGridViewTextBoxColumn PermissionSet;
    }
}
