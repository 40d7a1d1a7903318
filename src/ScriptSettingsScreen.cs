/*
 * Builds, in code, a settings page that shows the stored script path in a read-only box, lets the
 * user pick a new PDF through a file dialog, and writes that choice back to the application
 * settings when Save is pressed. The constructor lays out a two-row grid with a header and a
 * scrollable body, and keeps two fields, the path box and the status label, that the click
 * handlers share. Browsing only changes the box. Nothing is persisted until Save copies the box
 * text into Settings.ScriptPath and calls SaveSettings. Brushes, styles and fonts are all looked
 * up by key in the application resources.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace StageMonitor.Views;

/// <summary>
/// Settings screen where the user selects the PDF script file.
/// The selected path is saved into the application settings (ScriptPath).
/// </summary>
public class ScriptSettingsScreen : UserControl
{
    /// <summary>
    /// Holds the candidate path between Browse and Save. Because it is read-only, the dialog is the
    /// only way the user can change it, and Save reads its text as the value to store.
    /// </summary>
    private readonly TextBox    _pathBox;
    /// <summary>
    /// Stays collapsed until a save, and browsing collapses it again, so "Saved." is not left
    /// showing next to a path that has not been saved yet.
    /// </summary>
    private readonly TextBlock  _statusLabel;

    public ScriptSettingsScreen()
    {
        Background = (System.Windows.Media.Brush)Application.Current.Resources["AppBackgroundBrush"];

        var root = new Grid();
        // The Auto row sizes to the header, and the star row below takes the remaining height,
        // which gives the ScrollViewer a bounded size so it can scroll.
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // ── Header bar ────────────────────────────────────────────────────────
        var header = new Border
        {
            Background       = (System.Windows.Media.Brush)Application.Current.Resources["SubtleSurfaceBrush"],
            BorderBrush      = (System.Windows.Media.Brush)Application.Current.Resources["BorderDefaultBrush"],
            BorderThickness  = new Thickness(0, 0, 0, 1),
            Padding          = new Thickness(32, 20, 32, 20),
            Child = new TextBlock
            {
                Text  = "Script",
                Style = (Style)Application.Current.Resources["HeadingStyle"]
            }
        };
        Grid.SetRow(header, 0);

        // ── Scrollable body ───────────────────────────────────────────────────
        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(scroll, 1);

        // A MaxWidth of 680 with left alignment keeps the form from stretching across wide
        // windows.
        var body = new StackPanel
        {
            MaxWidth            = 680,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin              = new Thickness(32, 28, 32, 32)
        };

        // Section heading
        body.Children.Add(MakeSectionHead("Script File"));
        body.Children.Add(new TextBlock
        {
            Text = "Select the PDF script file to display on the right side of the monitor.",
            Style = (Style)Application.Current.Resources["LabelStyle"],
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 16)
        });

        // Path + Browse row
        var pathRow = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        // The star column lets the path box fill whatever width the Auto column, holding the
        // 100-wide Browse button, leaves over.
        pathRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        pathRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The initial text is the saved path, read once here, so later changes to the setting made
        // elsewhere do not refresh this box.
        _pathBox = new TextBox
        {
            Text             = App.Current.Settings.ScriptPath,
            Height           = 40,
            IsReadOnly       = true,
            Background       = (System.Windows.Media.Brush)Application.Current.Resources["SubtleSurfaceBrush"],
            Foreground       = (System.Windows.Media.Brush)Application.Current.Resources["TextPrimaryBrush"],
            BorderBrush      = (System.Windows.Media.Brush)Application.Current.Resources["BorderDefaultBrush"],
            BorderThickness  = new Thickness(1),
            FontFamily       = (System.Windows.Media.FontFamily)Application.Current.Resources["DefaultFont"],
            FontSize         = (double)Application.Current.Resources["FontSizeBody"],
            Padding          = new Thickness(12, 8, 12, 8),
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin           = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(_pathBox, 0);

        var browseBtn = new Button
        {
            Content = "Browse…",
            Style   = (Style)Application.Current.Resources["SecondaryButtonStyle"],
            Width   = 100,
            Height  = 40
        };
        browseBtn.Click += Browse_Click;
        Grid.SetColumn(browseBtn, 1);

        pathRow.Children.Add(_pathBox);
        pathRow.Children.Add(browseBtn);
        body.Children.Add(pathRow);

        // Status label (shown after save)
        _statusLabel = new TextBlock
        {
            Text       = "",
            Foreground = (System.Windows.Media.Brush)Application.Current.Resources["AccentBrush"],
            FontFamily = (System.Windows.Media.FontFamily)Application.Current.Resources["DefaultFont"],
            FontSize   = (double)Application.Current.Resources["FontSizeLabel"],
            Margin     = new Thickness(0, 0, 0, 12),
            Visibility = Visibility.Collapsed
        };
        body.Children.Add(_statusLabel);

        // Save button
        var saveBtn = new Button
        {
            Content             = "Save",
            Style               = (Style)Application.Current.Resources["PrimaryButtonStyle"],
            HorizontalAlignment = HorizontalAlignment.Left,
            Width               = 120
        };
        saveBtn.Click += Save_Click;
        body.Children.Add(saveBtn);

        scroll.Content = body;

        root.Children.Add(header);
        root.Children.Add(scroll);
        Content = root;
    }

    // ── Event handlers ────────────────────────────────────────────────────────

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        // FileName is seeded with the currently saved path, not the box text, so the dialog starts
        // from the last saved file even after an unsaved browse.
        var dlg = new OpenFileDialog
        {
            Title       = "Select PDF Script",
            Filter      = "PDF Files (*.pdf)|*.pdf",
            FilterIndex = 1,
            Multiselect = false,
            FileName    = App.Current.Settings.ScriptPath
        };

        // ShowDialog returns a nullable bool, and comparing it with true treats cancel (false) and
        // null alike, leaving the box and the status label untouched.
        if (dlg.ShowDialog() == true)
        {
            _pathBox.Text = dlg.FileName;
            _statusLabel.Visibility = Visibility.Collapsed;
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Stores whatever the box holds. If Browse was never used, that is the path loaded at
        // construction, and saving simply rewrites it.
        App.Current.Settings.ScriptPath = _pathBox.Text;
        // The property must be assigned before this call so that the new path is the one
        // persisted.
        App.Current.SaveSettings();
        _statusLabel.Text = "Saved.";
        _statusLabel.Visibility = Visibility.Visible;
    }

    // ── Section head helper ───────────────────────────────────────────────────

    private static StackPanel MakeSectionHead(string text)
    {
        // Returns a heading text block stacked over a 1-pixel divider, with a bottom margin of 8
        // separating it from the content that follows.
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
        panel.Children.Add(new TextBlock
        {
            Text  = text,
            Style = (Style)Application.Current.Resources["CardHeadingStyle"],
            Margin = new Thickness(0, 0, 0, 4)
        });
        panel.Children.Add(new Border
        {
            Height     = 1,
            Background = (System.Windows.Media.Brush)Application.Current.Resources["BorderDefaultBrush"],
            Margin     = new Thickness(0, 0, 0, 4)
        });
        return panel;
    }
}
