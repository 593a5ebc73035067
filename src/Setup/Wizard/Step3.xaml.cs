/*
 * Wizard page that, once shown, disables the previous, next and close buttons and then starts the
 * setup run held by SetupManager, which it binds to.
 */
using System.Windows.Controls;
using Setup.Manager;

namespace Setup.Wizard
{
    public partial class Step3 : Grid
    {
        public Step3()
        {
            InitializeComponent();
            DataContext = SetupManager.Instance;
            Loaded += (s, e) =>
            {
                WizardManager.Instance.IsPrevEnable = false;
                WizardManager.Instance.IsNextEnable = false;
                WizardManager.Instance.IsCloseEnable = false;
                SetupManager.Instance.Start();
            };
        }
    }
}
