using System.Windows;
using Setup.Common;

namespace galneLin.Installer;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
