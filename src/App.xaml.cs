using System.Windows;
using StageMonitor.Models;
using StageMonitor.Services;
using StageMonitor.Views;

namespace StageMonitor;

/// <summary>
/// The start: loads the settings, starts NDI discovery so that the NDI Feed screen finds the saved
/// source already listed, and shows the main window.
/// </summary>
public partial class App : Application
{
    public static new App Current => (App)Application.Current;

    public AppSettings Settings { get; private set; } = new();

    /// <summary>Writes the settings, so that the next start shows what was saved.</summary>
    public void SaveSettings() => SettingsStore.Save(Settings, SettingsStore.DefaultPath);

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Settings = SettingsStore.Load(SettingsStore.DefaultPath);
        NdiService.RefreshDiscovery(forceRestart: false);
        new MainWindow().Show();
    }
}
