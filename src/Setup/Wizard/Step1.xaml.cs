/*
 * Wizard page whose bindings edit the shared SiteInfo held by SetupData.
 */
using System.Windows.Controls;
using Setup.Manager;

namespace Setup.Wizard
{
    public partial class Step1 : Grid
    {
        public Step1()
        {
            InitializeComponent();
            DataContext = SetupData.Instance.SiteInfo;
        }
    }
}
