/*
 * Declares a private enum inside the partial NastaveniAs form, with two members: UlozitZmeny and
 * RestartAS.
 */
namespace ASSeanceManager
{
    using ASClasses;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System.Windows.Forms;
    using Telerik.WinControls;
    using Telerik.WinControls.UI;

    public sealed partial class NastaveniAs : Form
    {
        private enum ZmenaNastaveniAkce
        {
            UlozitZmeny,
            RestartAS
        }
    }
}
