/*
 * Lists every row of webapi_users with its connector in an editable grid, and writes back the
 * connectors changed there. When the form loads, the grid is filled through _Nacti. The save
 * button commits the pending edit, updates each modified row by its user name, and then calls
 * _Nacti again so the grid shows what the table now holds. Any failure is written to ASSMAudit and
 * shown in a message box.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AlriDor.Data;

namespace ASSeanceManager
{
    /// <summary>
    /// The users of the KS webAPI (webapi_users) and the connector each one works through. Passwords are set by the
    /// web service's own sign-in, not here.
    /// </summary>
    public sealed class SpravaUzivateluWS : Form
    {
        private readonly DataGridView DGV_Uzivatele = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
        private readonly Button btnSave = new Button { Dock = DockStyle.Bottom, Text = "Uložit" };

        public SpravaUzivateluWS()
        {
            Text = "Správa uživatelů webové služby";
            ClientSize = new Size(420, 320);
            Controls.Add(DGV_Uzivatele);
            Controls.Add(btnSave);
            btnSave.Click += btnSave_Click;
            Load += (s, e) => _Nacti();
        }

        private void _Nacti()
        {
            DataTable uzivatele = new DataTable("webapi_users");
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT uzivatel, konektor FROM webapi_users ORDER BY uzivatel"))
            {
                uzivatele.Load(dr);
            }
            // The user name is the key of each UPDATE, so it is locked in the table; only the
            // connector can be edited.
            uzivatele.Columns["uzivatel"].ReadOnly = true;
            DGV_Uzivatele.DataSource = uzivatele;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits the cell still being edited; without this its value would not yet be in
                // the table when the changes are read.
                DGV_Uzivatele.EndEdit();
                // GetChanges returns null when no row was modified, so nothing is written then,
                // though the grid is still reloaded.
                if (DGV_Uzivatele.DataSource is DataTable uzivatele && uzivatele.GetChanges(DataRowState.Modified) is DataTable zmeny)
                {
                    foreach (DataRow row in zmeny.Rows)
                    {
                        string konektor = row["konektor"] as string;
                        // A blank or whitespace connector is stored as null; any other is trimmed,
                        // e.g. " abc " becomes "abc".
                        SqlPrikaz.ExecuteNonQuery("UPDATE webapi_users SET konektor = @konektor WHERE uzivatel = @uzivatel", false, new ParametryPrikazu
                        {
                            new VelmeZo("konektor", DbType.String, string.IsNullOrWhiteSpace(konektor) ? null : konektor.Trim()),
                            new VelmeZo("uzivatel", DbType.String, row["uzivatel"])
                        });
                    }
                }
                // Reading the table anew gives the grid rows with no pending changes, so a second
                // save does not send the same edits again.
                _Nacti();
            }
            catch (Exception ex)
            {
                ASSMAudit.Write(ex);
                MessageBox.Show(ex.Message);
            }
        }
    }
}
