using System;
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
            // Starts the form on a fixed local SQL Server Express database with the SqlClient
            // provider.
            Application.Run(new Form1("vzorovacz", "Data Source=.\\sqlexpress;Initial Catalog=vzorovacz;User ID=sa;Password=<password>","System.Data.SqlClient"));
        }
    }
}
