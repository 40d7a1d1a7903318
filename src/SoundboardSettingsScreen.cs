/*
 * Builds a settings page for a mixing desk connection: an address field and a table of mic
 * channels, each with an active check box and a free-text name. Before anything is drawn,
 * EnsureDefaults seeds 32 channels if the stored list is empty, so the table always has rows.
 * BuildChannelGrid splits the channel list across three side-by-side columns, and BuildColumnPanel
 * records each row's controls in _rows. Save walks _rows, finds each stored channel by its id,
 * copies the check state and name back, trims the address and persists the settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StageMonitor.Models;

namespace StageMonitor.Views;

public class SoundboardSettingsScreen : UserControl
{
    private readonly TextBox _ipBox;
    private readonly TextBlock _statusLabel;
    /// <summary>
    /// One entry per displayed channel, in the order the rows were built; Save matches each entry
    /// to a stored channel by this id, not by its position in the list.
    /// </summary>
    private readonly List<(string channelId, CheckBox enabled, TextBox name)> _rows = new();

    public SoundboardSettingsScreen()
    {
        Background = (Brush)Application.Current.Resources["AppBackgroundBrush"];

        // Must run before BuildChannelGrid reads config.Channels. It changes the live settings
        // object, but nothing is persisted until Save.
        EnsureDefaults();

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
            Text = "Soundboard",
            Style = (Style)Application.Current.Resources["HeadingStyle"]
        };
        Grid.SetRow(header, 0);

        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var panel = new StackPanel { Margin = new Thickness(32, 28, 32, 32) };

        var config = App.Current.Settings.Soundboard;

        panel.Children.Add(MakeSectionHeading("Soundboard Connection"));
        panel.Children.Add(new TextBlock
        {
            Text = "Enter the IP address of your X32 / M32 soundboard.",
            Style = (Style)Application.Current.Resources["LabelStyle"],
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 12)
        });

        // Uses fixed widths: 120 for the label column and 240 for the input column.
        var ipGrid = new Grid { Margin = new Thickness(0, 0, 0, 32) };
        ipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
        ipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });

        var ipLabel = new TextBlock
        {
            Text = "IP Address",
            Style = (Style)Application.Current.Resources["LabelStyle"],
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(ipLabel, 0);

        _ipBox = MakeTb();
        _ipBox.Text = config.IpAddress;
        // Limits only what the user types to 39 characters; the stored value assigned above is not
        // shortened.
        _ipBox.MaxLength = 39;
        Grid.SetColumn(_ipBox, 1);

        ipGrid.Children.Add(ipLabel);
        ipGrid.Children.Add(_ipBox);
        panel.Children.Add(ipGrid);

        panel.Children.Add(MakeSectionHeading("Mic Channels"));
        panel.Children.Add(new TextBlock
        {
            Text = "Enter a label for each channel. Names appear in the mic status display.",
            Style = (Style)Application.Current.Resources["LabelStyle"],
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 16)
        });

        // Each channel row registers itself in _rows while this grid is built, which is how Save
        // finds the row controls later.
        panel.Children.Add(BuildChannelGrid(config.Channels));

        _statusLabel = new TextBlock
        {
            Text = "",
            Foreground = (Brush)Application.Current.Resources["AccentBrush"],
            FontFamily = (FontFamily)Application.Current.Resources["DefaultFont"],
            FontSize = (double)Application.Current.Resources["FontSizeLabel"],
            Margin = new Thickness(0, 16, 0, 0),
            Visibility = Visibility.Collapsed
        };
        panel.Children.Add(_statusLabel);

        var saveBtn = new Button
        {
            Content = "Save",
            Style = (Style)Application.Current.Resources["PrimaryButtonStyle"],
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 16, 0, 0),
            Width = 120
        };
        saveBtn.Click += Save;
        panel.Children.Add(saveBtn);

        scroll.Content = panel;
        Grid.SetRow(scroll, 1);

        root.Children.Add(header);
        root.Children.Add(scroll);
        Content = root;
    }

    /// <summary>
    /// Seeds only when the list is empty, so a stored list of any length is left as it is. The D2
    /// format pads to two digits, e.g. i = 7 gives "ch/07". Active and Name keep the model's
    /// defaults.
    /// </summary>
    private static void EnsureDefaults()
    {
        var config = App.Current.Settings.Soundboard;
        if (config.Channels.Count == 0)
            for (int i = 1; i <= 32; i++)
                config.Channels.Add(new SoundboardChannel { ChannelId = $"ch/{i:D2}" });
    }

    private Grid BuildChannelGrid(List<SoundboardChannel> channels)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Index ranges are inclusive: 0–10, 11–21, then 22 to the last item. With 32 channels this
        // gives 11, 11 and 10 rows. With 5 channels, col1 covers 0–4 and the other two get start >
        // end, so they show headers only. Col3 has no upper bound, so every channel past index 21
        // goes into it.
        var col1 = BuildColumnPanel(channels, 0, Math.Min(11, channels.Count) - 1);
        var col2 = BuildColumnPanel(channels, 11, Math.Min(22, channels.Count) - 1);
        var col3 = BuildColumnPanel(channels, 22, channels.Count - 1);

        Grid.SetColumn(col1, 0);
        Grid.SetColumn(col2, 2);
        Grid.SetColumn(col3, 4);

        grid.Children.Add(col1);
        grid.Children.Add(col2);
        grid.Children.Add(col3);
        return grid;
    }

    /// <summary>
    /// Builds a header row plus one row per channel from start to end inclusive. The loop also
    /// stops at the end of the list, and a start greater than end yields only the header.
    /// </summary>
    private StackPanel BuildColumnPanel(List<SoundboardChannel> channels, int start, int end)
    {
        var panel = new StackPanel();

        // Column header row
        var headerRow = new Grid { Height = 28, Margin = new Thickness(0, 0, 0, 4) };
        // Data rows repeat these 28/76/star widths so the headings line up over the cells.
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(76) });
        headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // A local function that captures headerRow, so each call appends one styled label in the
        // given column.
        void AddHeader(string text, int col)
        {
            var tb = new TextBlock
            {
                Text = text,
                Style = (Style)Application.Current.Resources["MetaStyle"],
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(4, 0, 4, 0)
            };
            Grid.SetColumn(tb, col);
            headerRow.Children.Add(tb);
        }

        // Adds an empty heading over the check box column so it keeps the same padding and style
        // as the other headings.
        AddHeader("", 0);
        AddHeader("CHANNEL", 1);
        AddHeader("NAME", 2);

        panel.Children.Add(headerRow);
        panel.Children.Add(new Border
        {
            Height = 1,
            Background = (Brush)Application.Current.Resources["BorderDefaultBrush"],
            Margin = new Thickness(0, 0, 0, 6)
        });

        for (int i = start; i <= end && i < channels.Count; i++)
        {
            var ch = channels[i];
            // A transparent background, unlike a null one, makes the whole row area hit-testable.
            var row = new Grid { Height = 34, Background = Brushes.Transparent };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(76) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var checkbox = new CheckBox
            {
                IsChecked = ch.Active,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(checkbox, 0);

            // Strips "ch/" and parses the rest, so "ch/07" becomes 7 and the label reads "Mic 07".
            // If parsing fails, chNum stays 0 and the label reads "Mic 00"; the return value is
            // ignored.
            int.TryParse(ch.ChannelId.Replace("ch/", ""), out int chNum);
            var channelLabel = new TextBlock
            {
                Text = $"Mic {chNum:D2}",
                Style = (Style)Application.Current.Resources["LabelStyle"],
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(4, 0, 8, 0)
            };
            Grid.SetColumn(channelLabel, 1);

            var nameBox = MakeNameTb(ch.Name);
            Grid.SetColumn(nameBox, 2);

            // Entries are added in build order, which follows the channel list column by column.
            _rows.Add((ch.ChannelId, checkbox, nameBox));

            row.Children.Add(checkbox);
            row.Children.Add(channelLabel);
            row.Children.Add(nameBox);
            panel.Children.Add(row);
        }

        return panel;
    }

    private void Save(object sender, RoutedEventArgs e)
    {
        var config = App.Current.Settings.Soundboard;
        // Surrounding whitespace is removed; no other check is made on the address.
        config.IpAddress = _ipBox.Text.Trim();

        foreach (var (channelId, enabled, nameBox) in _rows)
        {
            // Takes the first channel with a matching id. If ids repeat, every matching row writes
            // to that one channel, and the last row processed wins. Rows with no match are
            // skipped.
            var ch = config.Channels.FirstOrDefault(c => c.ChannelId == channelId);
            if (ch != null)
            {
                // IsChecked is nullable, so both null and false are stored as false.
                ch.Active = enabled.IsChecked == true;
                // The name is stored exactly as typed, without trimming.
                ch.Name = nameBox.Text;
            }
        }

        // All edits up to this point changed only the in-memory settings; this call persists them.
        App.Current.SaveSettings();
        _statusLabel.Text = "Settings saved.";
        _statusLabel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// A boxed input style with a full border, used for the address field.
    /// </summary>
    private static TextBox MakeTb() => new()
    {
        Background = (Brush)Application.Current.Resources["SurfaceBrush"],
        Foreground = (Brush)Application.Current.Resources["TextSecondaryBrush"],
        BorderBrush = (Brush)Application.Current.Resources["BorderDefaultBrush"],
        BorderThickness = new Thickness(1),
        FontFamily = (FontFamily)Application.Current.Resources["DefaultFont"],
        FontSize = (double)Application.Current.Resources["FontSizeBody"],
        Padding = new Thickness(12, 8, 12, 8),
        CaretBrush = (Brush)Application.Current.Resources["TextPrimaryBrush"]
    };

    /// <summary>
    /// Name cells get only a bottom rule, so they look like inline table entries rather than boxed
    /// fields.
    /// </summary>
    private static TextBox MakeNameTb(string value) => new()
    {
        Text = value,
        Background = Brushes.Transparent,
        BorderThickness = new Thickness(0, 0, 0, 1),
        BorderBrush = (Brush)Application.Current.Resources["BorderDefaultBrush"],
        Foreground = (Brush)Application.Current.Resources["TextPrimaryBrush"],
        FontFamily = (FontFamily)Application.Current.Resources["DefaultFont"],
        FontSize = (double)Application.Current.Resources["FontSizeBody"],
        Padding = new Thickness(4, 4, 4, 4),
        Margin = new Thickness(0, 2, 4, 2),
        VerticalAlignment = VerticalAlignment.Center,
        CaretBrush = (Brush)Application.Current.Resources["TextPrimaryBrush"],
        SelectionBrush = (Brush)Application.Current.Resources["AccentBrush"]
    };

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
