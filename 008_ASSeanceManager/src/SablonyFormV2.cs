using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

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
            DbProviderFactory factory = DbProviderFactories.GetFactory(aProviderName);
            using (DbConnection connection = factory.CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                connection.ConnectionString = aConnectionString;
                command.CommandText = "SELECT kod, nazev, skupina, typ_email_prij, email_od FROM cis_notifikaci WHERE kod = " + aKod;
                connection.Open();
                DataTable sablona = new DataTable("cis_notifikaci");
                using (DbDataReader dr = command.ExecuteReader())
                {
                    sablona.Load(dr);
                }
                DGV_Sablona.DataSource = sablona;
            }
        }
    }
}
