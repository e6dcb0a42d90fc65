using System;
using System.Configuration;
using System.Windows.Forms;

namespace DbIntellisense
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Starts the form on the database of the program's config file (its only connection string).
            var db = ConfigurationManager.ConnectionStrings[0];
            Application.Run(new Form1(db.Name, db.ConnectionString, db.ProviderName));
        }
    }
}
