/*
 * Builds a settings page where the user picks one source for the main monitor from a drop-down and
 * stores that choice in the application settings. The constructor lays out a header row and a
 * scrolling body. It fills the drop-down from the service's current source list with the saved
 * name preselected, and subscribes to the service's change event so the list follows discovery
 * until the control unloads. Refresh forces a new discovery pass and refills the list while
 * keeping the current pick. Save writes the selection back and persists the settings, and both
 * buttons report through one shared status label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StageMonitor.Views;

public class NdiFeedSettingsScreen : UserControl
{
    /// <summary>
    /// The first item is always an empty string, meaning no source; both fill methods rebuild the
    /// list that way.
    /// </summary>
    private readonly ComboBox _sourceCombo;
    /// <summary>
    /// Starts collapsed, and the first button press makes it visible; after that only its text
    /// changes.
    /// </summary>
    private readonly TextBlock _statusLabel;

    public NdiFeedSettingsScreen()
    {
        Background = (Brush)Application.Current.Resources["AppBackgroundBrush"];

        // Row 0 sizes to the header and row 1 takes the remaining height, which gives the scroll
        // viewer a bounded height so it can scroll.
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var header = new Border
        {
            Background = (Brush)Application.Current.Resources["SubtleSurfaceBrush"],
            BorderBrush = (Brush)Application.Current.Resources["BorderDefaultBrush"],
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(32, 20, 32, 20)
        };
        header.Child = new TextBlock
        {
            Text = "NDI Feed",
            Style = (Style)Application.Current.Resources["HeadingStyle"]
        };
        Grid.SetRow(header, 0);

        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var panel = new StackPanel { MaxWidth = 680, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(32, 28, 32, 32) };

        // Read here only to preselect the saved source; Save fetches the settings object again
        // when it writes.
        var config = App.Current.Settings.NdiFeed;

        panel.Children.Add(MakeSectionHeading("NDI Source"));
        panel.Children.Add(new TextBlock
        {
            Text = "Select the NDI source to display on the main monitor. Click Refresh to update the list of available sources.",
            Style = (Style)Application.Current.Resources["LabelStyle"],
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 16)
        });

        _sourceCombo = new ComboBox
        {
            Height = 40,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 0, 12)
        };
        // If the saved name is not among the current sources, the blank item is selected instead;
        // e.g. a saved "Cam A" that is offline shows blank, and pressing Save then would store "".
        PopulateSources(config.SourceName);

        _statusLabel = new TextBlock
        {
            Text = "",
            Foreground = (Brush)Application.Current.Resources["AccentBrush"],
            FontFamily = (FontFamily)Application.Current.Resources["DefaultFont"],
            FontSize = (double)Application.Current.Resources["FontSizeLabel"],
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed
        };

        var refreshBtn = new Button
        {
            Content = "Refresh Sources",
            Style = (Style)Application.Current.Resources["SecondaryButtonStyle"],
            Width = 140,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // The current selection is captured after discovery restarts and then passed to
        // PopulateSources, which keeps it only if it is still listed.
        refreshBtn.Click += (_, _) =>
        {
            // The list is rebuilt straight away from the service's Sources; any change reported
            // later arrives through SourcesChanged.
            Services.NdiService.RefreshDiscovery(forceRestart: true);
            PopulateSources(_sourceCombo.SelectedItem?.ToString() ?? "");
            _statusLabel.Text = "Sources refreshed.";
            _statusLabel.Visibility = Visibility.Visible;
        };

        var saveBtn = new Button
        {
            Content = "Save",
            Style = (Style)Application.Current.Resources["PrimaryButtonStyle"],
            Width = 100
        };
        saveBtn.Click += Save;
        var actionRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
        actionRow.Children.Add(refreshBtn);
        actionRow.Children.Add(saveBtn);
        // Placed after the two buttons in the same horizontal row, with a 12-unit left margin to
        // separate it.
        actionRow.Children.Add(_statusLabel);

        panel.Children.Add(_sourceCombo);
        panel.Children.Add(actionRow);

        scroll.Content = panel;
        Grid.SetRow(scroll, 1);

        root.Children.Add(header);
        root.Children.Add(scroll);
        Content = root;

        // The handler is attached by method group so that the same delegate can be removed again
        // on Unloaded.
        Services.NdiService.SourcesChanged += OnSourcesChanged;
        Unloaded += (_, _) => Services.NdiService.SourcesChanged -= OnSourcesChanged;
    }

    /// <summary>
    /// Performs the same rebuild as PopulateSources, but from the event's list, and keeps the
    /// user's current selection rather than the saved one; e.g. with "B" selected and a new list
    /// [A, C], the selection falls back to "".
    /// </summary>
    private void OnSourcesChanged(IReadOnlyList<string> sources)
    {
        var current = _sourceCombo.SelectedItem?.ToString() ?? "";
        _sourceCombo.Items.Clear();
        _sourceCombo.Items.Add("");
        foreach (var s in sources) _sourceCombo.Items.Add(s);
        _sourceCombo.SelectedItem = _sourceCombo.Items.Contains(current) ? current : "";
    }

    private void PopulateSources(string selectedName)
    {
        _sourceCombo.Items.Clear();
        _sourceCombo.Items.Add("");
        foreach (var s in Services.NdiService.Sources) _sourceCombo.Items.Add(s);
        // Contains compares strings by value, so a listed name is reselected even if it is a
        // different string instance.
        _sourceCombo.SelectedItem = _sourceCombo.Items.Contains(selectedName) ? selectedName : "";
    }

    private void Save(object sender, RoutedEventArgs e)
    {
        var config = App.Current.Settings.NdiFeed;
        // When no item is selected, an empty string is stored, the same value as picking the blank
        // item.
        config.SourceName = _sourceCombo.SelectedItem?.ToString() ?? "";
        App.Current.SaveSettings();
        _statusLabel.Text = "Settings saved.";
        _statusLabel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Returns a section title with a 1-unit divider line beneath it.
    /// </summary>
    private static StackPanel MakeSectionHeading(string text)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
        panel.Children.Add(new TextBlock
        {
            Text = text,
            Style = (Style)Application.Current.Resources["CardHeadingStyle"],
            Margin = new Thickness(0, 0, 0, 4)
        });
        panel.Children.Add(new Border
        {
            Height = 1,
            Background = (Brush)Application.Current.Resources["BorderDefaultBrush"],
            Margin = new Thickness(0, 0, 0, 4)
        });
        return panel;
    }
}
