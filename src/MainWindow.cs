using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StageMonitor.Views;

/// <summary>
/// The main window: a navigation column and a content area. It opens on the monitor. Each choice
/// puts a new instance of its view into the content area, so a settings screen shows what is saved
/// and the monitor's viewer loads the saved script again.
/// </summary>
public class MainWindow : Window
{
    private readonly ContentControl _content = new();

    public MainWindow()
    {
        Title = "StageMonitor";
        Width = 1280;
        Height = 800;
        Background = (Brush)Application.Current.Resources["AppBackgroundBrush"];

        var nav = new StackPanel
        {
            Width = 180,
            Background = (Brush)Application.Current.Resources["SubtleSurfaceBrush"]
        };
        AddNavButton(nav, "Monitor", () => new PdfViewerPanel());
        AddNavButton(nav, "Script", () => new ScriptSettingsScreen());
        AddNavButton(nav, "NDI Feed", () => new NdiFeedSettingsScreen());
        AddNavButton(nav, "Soundboard", () => new SoundboardSettingsScreen());

        var root = new DockPanel();
        DockPanel.SetDock(nav, Dock.Left);
        root.Children.Add(nav);
        root.Children.Add(_content);
        Content = root;

        _content.Content = new PdfViewerPanel();
    }

    private void AddNavButton(Panel nav, string text, Func<UIElement> createView)
    {
        var button = new Button
        {
            Content = text,
            Style = (Style)Application.Current.Resources["SecondaryButtonStyle"],
            Margin = new Thickness(12, 12, 12, 0)
        };
        button.Click += (_, _) => _content.Content = createView();
        nav.Children.Add(button);
    }
}
