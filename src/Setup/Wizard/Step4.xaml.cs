/*
 * Final wizard page: on creation it allows only moving forward and relabels the Next button with
 * the completion text.
 */
using System.Windows.Controls;
using Setup.Manager;

namespace Setup.Wizard
{
    public partial class Step4 : Grid
    {
        public Step4()
        {
            InitializeComponent();
            WizardManager.Instance.IsPrevEnable = false;
            WizardManager.Instance.IsNextEnable = true;
            WizardManager.Instance.NextButtonText = "완료";
        }
    }
}
