/*
 * Wizard page bound to SetupData itself, exposing its install paths.
 */
using System.Windows.Controls;
using Setup.Manager;

namespace Setup.Wizard
{
    public partial class Step2 : Grid
    {
        public Step2()
        {
            InitializeComponent();
            DataContext = SetupData.Instance;
        }
    }
}
