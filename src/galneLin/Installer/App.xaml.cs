/*
 * Reads three command-line arguments into shared settings and fetches site information before the
 * WPF application starts; any failure shows a message and ends the process.
 */
using System.Windows;
using Setup.Common;
using Setup.Manager;

namespace galneLin.Installer;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        try
        {
            // Fewer than three arguments throws here and takes the exit path.
            SystemVariable.BaseURL = e.Args[0];
            SystemVariable.Program = e.Args[1];
            SystemVariable.Profile = e.Args[2];

            SetupData.Instance.SiteInfo = RestAPI.SiteInfo();
        }
        catch (Exception exp)
        {
            MessageBox.Show(string.Format("사이트 정보를 가져오는중 오류가 발생하였습니다.\r\n{0}", exp.Message), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            Environment.Exit(1);
        }

        base.OnStartup(e);
    }
}
