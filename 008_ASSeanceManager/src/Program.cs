/*
 * Starts the tool on an STA thread, showing the NastaveniAs form as its main window.
 */
using System;
using System.Windows.Forms;

namespace ASSeanceManager
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new NastaveniAs());
        }
    }
}
