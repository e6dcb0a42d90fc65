namespace ASSeanceManager
{
    partial class CyviLor_RowPermission
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            CB_Users = new System.Windows.Forms.ComboBox();
            GB_Users = new System.Windows.Forms.GroupBox();
            TB_Xml = new System.Windows.Forms.TextBox();
            BTN_Save = new System.Windows.Forms.Button();
            GB_Users.SuspendLayout();
            SuspendLayout();
            // 
            // CB_Users
            // 
            CB_Users.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CB_Users.FormattingEnabled = true;
            CB_Users.ItemHeight = 13;
            CB_Users.Location = new System.Drawing.Point(16, 28);
            CB_Users.Name = "CB_Users";
            CB_Users.Size = new System.Drawing.Size(202, 21);
            CB_Users.TabIndex = 0;
            CB_Users.SelectedIndexChanged += CB_Users_SelectedIndexChanged;
            // 
            // GB_Users
            // 
            GB_Users.Controls.Add(CB_Users);
            GB_Users.ForeColor = System.Drawing.Color.White;
            GB_Users.Location = new System.Drawing.Point(12, 25);
            GB_Users.Name = "GB_Users";
            GB_Users.Size = new System.Drawing.Size(230, 60);
            GB_Users.TabIndex = 3;
            GB_Users.TabStop = false;
            GB_Users.Text = "Uživatel";
            // 
            // TB_Xml
            // 
            TB_Xml.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            TB_Xml.Location = new System.Drawing.Point(12, 91);
            TB_Xml.Multiline = true;
            TB_Xml.Name = "TB_Xml";
            TB_Xml.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            TB_Xml.Size = new System.Drawing.Size(776, 327);
            TB_Xml.TabIndex = 4;
            // 
            // BTN_Save
            // 
            BTN_Save.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            BTN_Save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            BTN_Save.ForeColor = System.Drawing.Color.White;
            BTN_Save.Location = new System.Drawing.Point(669, 424);
            BTN_Save.Name = "BTN_Save";
            BTN_Save.Size = new System.Drawing.Size(119, 23);
            BTN_Save.TabIndex = 5;
            BTN_Save.Text = "Uložit nastavení";
            BTN_Save.UseVisualStyleBackColor = true;
            BTN_Save.Click += BTN_Save_Click;
            // 
            // CyviLor_RowPermission
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(24, 49, 109);
            ClientSize = new System.Drawing.Size(800, 454);
            Controls.Add(BTN_Save);
            Controls.Add(TB_Xml);
            Controls.Add(GB_Users);
            Name = "CyviLor_RowPermission";
            Text = "CyviLor_RowPermission";
            Load += CyviLor_RowPermission_Load;
            GB_Users.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox CB_Users;
        private System.Windows.Forms.GroupBox GB_Users;
        private System.Windows.Forms.TextBox TB_Xml;
        private System.Windows.Forms.Button BTN_Save;
    }
}
