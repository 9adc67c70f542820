using System.Windows;

namespace Golden_Cinema;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Only calls the base. The first window comes from StartupUri in App.xaml.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
    }
}
