/*
 * Main window hosting the wizard: it binds to WizardManager, closes itself when the manager raises
 * Closed, gives the manager PageGrid as the page host before loading a page, and hands each button
 * click to the manager.
 */
using System.Windows;
using Setup.Manager;

namespace galneLin.Installer;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();

        DataContext = WizardManager.Instance;
        WizardManager.Instance.Closed += (s, e) => Close();
        WizardManager.Instance.SetParentControl(PageGrid);
        WizardManager.Instance.LoadPage();
    }

    private void PrevButton_Click(object sender, RoutedEventArgs e)
    {
        WizardManager.Instance.PrevPage();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        WizardManager.Instance.NextPage();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        WizardManager.Instance.OnClose();
    }
}
