using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AlriDor.Data;

namespace SablonovaciSystemV2
{
    /// <summary>
    /// The template of a task, opened after the settings tool made it (Notification.CreateTaskTemplate): the task's
    /// row of cis_notifikaci, read over the server's own connection.
    /// </summary>
    public sealed class SablonyFormV2 : Form
    {
        private readonly DataGridView DGV_Sablona = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, RowHeadersVisible = false, AllowUserToAddRows = false };

        public SablonyFormV2(short aKod, string aConnectionString, string aProviderName)
        {
            Text = $"Šablona úlohy {aKod}";
            ClientSize = new Size(640, 240);
            Controls.Add(DGV_Sablona);
            // The tool is connected to that database already (AsConfig.ToConnect), so the row is read through it.
            DataTable sablona = new DataTable("cis_notifikaci");
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT kod, nazev, skupina, typ_email_prij, email_od FROM cis_notifikaci WHERE kod = @kod",
                new ParametryPrikazu { new VelmeZo("kod", DbType.Int16, aKod) }))
            {
                sablona.Load(dr);
            }
            DGV_Sablona.DataSource = sablona;
        }
    }
}
