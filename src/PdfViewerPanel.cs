using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Storage.Streams;

namespace StageMonitor.Views
{
    /// <summary>
    /// WPF panel that renders a PDF file and provides prev/next page navigation.
    /// Uses the Windows.Data.Pdf API via WPF (requires a Windows target).
    /// </summary>
    public class PdfViewerPanel : Grid
    {
        // ── State ─────────────────────────────────────────────────────────────
        private PdfDocument?    _doc;
        /// <summary>
        /// Holds the bytes behind the current document for as long as that document is in use; it
        /// is disposed only when the next LoadAsync replaces it.
        /// </summary>
        private MemoryStream?   _docStream;
        /// <summary>
        /// Zero-based page index; the label shows it plus one.
        /// </summary>
        private int             _currentPage;

        // ── UI widgets ────────────────────────────────────────────────────────
        private readonly Image    _pageImage;
        private readonly TextBlock _placeholder;
        private readonly TextBlock _pageLabel;
        private readonly Button   _prevBtn;
        private readonly Button   _nextBtn;

        // ── Public API ────────────────────────────────────────────────────────

        public int PageCount    => (int)(_doc?.PageCount ?? 0);
        public int CurrentPage  => _currentPage;

        public async Task LoadAsync(string path)
        {
            // A missing file returns at once and leaves the placeholder, image and buttons as they
            // were.
            if (!File.Exists(path)) return;

            _placeholder.Text       = "Loading…";
            _placeholder.Visibility = Visibility.Visible;
            _pageImage.Visibility   = Visibility.Collapsed;

            try
            {
                // The file is read on a thread-pool thread so a large PDF does not block the UI;
                // awaiting from the UI thread brings the rest of the method back onto it.
                byte[] bytes = await Task.Run(() => File.ReadAllBytes(path));
                _docStream?.Dispose();
                _docStream = new MemoryStream(bytes);

                _doc         = await PdfDocument.LoadFromStreamAsync(_docStream.AsRandomAccessStream());
                // Reset before rendering so the label written by RenderPageAsync reads page 1.
                _currentPage = 0;

                await RenderPageAsync(0);
            }
            catch
            {
                // A locked, corrupt or non-PDF file replaces "Loading…" instead of escaping the
                // Loaded handler.
                _placeholder.Text = "Could not load script";
                // Returning here skips UpdateNavState, so the buttons are not re-evaluated after a
                // failed load.
                return;
            }
            // Buttons and label are updated only after the first page has rendered.
            UpdateNavState();
        }

        public async Task GoToPageAsync(int index)
        {
            if (_doc == null) return;
            // Out-of-range requests are pinned to the ends: with 5 pages, 7 becomes 4 and -1
            // becomes 0.
            index = Math.Clamp(index, 0, (int)_doc.PageCount - 1);
            // Pressing Next on the last page clamps back to the current index and returns here
            // without re-rendering.
            if (index == _currentPage) return;

            int shown = _currentPage;
            // Set before rendering because RenderPageAsync refreshes the label from this field;
            // the catch restores the old value if rendering throws.
            _currentPage = index;
            try { await RenderPageAsync(index); }
            catch { _currentPage = shown; /* non-fatal: stay on the page still shown */ }
            UpdateNavState();
        }

        // ── Render ────────────────────────────────────────────────────────────

        private async Task RenderPageAsync(int index)
        {
            if (_doc == null) return;

            using PdfPage           page   = _doc.GetPage((uint)index);
            using InMemoryRandomAccessStream mem = new();

            // Renders at least 1200 pixels wide even in a narrow panel, e.g. an 800-wide panel
            // still gets 1200 and a 1600-wide one gets 1600; only the width is given, and the
            // Image scales the result to fit.
            uint targetWidth = (uint)Math.Max(ActualWidth, 1200);

            await page.RenderToStreamAsync(mem, new PdfPageRenderOptions
            {
                DestinationWidth = targetWidth,
            });

            // Convert WinRT stream → MemoryStream → BitmapImage
            mem.Seek(0);
            using Stream rtStream = mem.AsStreamForRead();
            using MemoryStream ms = new();
            // The WinRT stream is copied into a managed MemoryStream, which BitmapImage can read
            // as its StreamSource.
            await rtStream.CopyToAsync(ms);
            // The copy leaves the position at the end, so it is rewound or the bitmap would read
            // no data.
            ms.Position = 0;

            BitmapImage bmp = new();
            bmp.BeginInit();
            // OnLoad decodes the whole image during EndInit, which lets the using-scoped stream be
            // disposed when this method returns.
            bmp.CacheOption  = BitmapCacheOption.OnLoad;
            bmp.StreamSource = ms;
            bmp.EndInit();
            // Freezing makes the bitmap read-only, so WPF can use it without further change
            // tracking.
            bmp.Freeze();

            _pageImage.Source     = bmp;
            _pageImage.Visibility = Visibility.Visible;
            _placeholder.Visibility = Visibility.Collapsed;
            RefreshPageLabel();
        }

        // ── Navigation state ──────────────────────────────────────────────────

        private void UpdateNavState()
        {
            // Prev is enabled only past the first page and Next only before the last: on page
            // index 2 of 3, Prev is on and Next is off.
            _prevBtn.IsEnabled = _doc != null && _currentPage > 0;
            _nextBtn.IsEnabled = _doc != null && _currentPage < (int)(_doc.PageCount - 1);
            RefreshPageLabel();
        }

        /// <summary>
        /// Empty text with no document; otherwise e.g. "Page 1 of 3".
        /// </summary>
        private void RefreshPageLabel() =>
            _pageLabel.Text = _doc == null ? string.Empty
                                           : $"Page {_currentPage + 1} of {_doc.PageCount}";

        // ── Button factory ────────────────────────────────────────────────────

        private static Button MakeNavButton(string text)
        {
            Button btn = new()
            {
                Content  = text,
                MinWidth = 90,
                Padding  = new Thickness(16, 6, 16, 6),
                Margin   = new Thickness(8, 0, 8, 0),
            };

            // Re-style with the dark-theme template
            btn.Foreground         = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC));
            // Stops the theme's default Button style from applying, so only the properties set
            // here and the custom template decide the look.
            btn.OverridesDefaultStyle = true;
            btn.Cursor             = System.Windows.Input.Cursors.Hand;

            // Each button gets its own freshly built template rather than a shared one.
            btn.Template = BuildNavButtonTemplate();
            return btn;
        }

        private static ControlTemplate BuildNavButtonTemplate()
        {
            ControlTemplate t = new ControlTemplate(typeof(Button));

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            // The trigger setters below target this element by the name "bd".
            border.Name = "bd";
            border.SetValue(Border.BackgroundProperty,     new SolidColorBrush(Color.FromRgb(0x2C, 0x2C, 0x2C)));
            border.SetValue(Border.BorderBrushProperty,    new SolidColorBrush(Color.FromRgb(0x44, 0x44, 0x44)));
            border.SetValue(Border.BorderThicknessProperty,new Thickness(1));
            border.SetValue(Border.CornerRadiusProperty,   new CornerRadius(3));
            border.SetValue(Border.PaddingProperty,        new Thickness(16, 6, 16, 6));

            FrameworkElementFactory cp = new FrameworkElementFactory(typeof(ContentPresenter));
            // Named "cp" so the disabled trigger can set the text colour on the presenter.
            cp.Name = "cp";
            cp.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(ContentPresenter.VerticalAlignmentProperty,   VerticalAlignment.Center);
            border.AppendChild(cp);
            t.VisualTree = border;

            // When several triggers are true at once, the one added later wins, so pressed
            // overrides hover and disabled overrides both.
            Trigger overTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            overTrigger.Setters.Add(new Setter(Border.BackgroundProperty,
                new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C)), "bd"));
            t.Triggers.Add(overTrigger);

            Trigger pressTrigger = new Trigger { Property = Button.IsPressedProperty, Value = true };
            pressTrigger.Setters.Add(new Setter(Border.BackgroundProperty,
                new SolidColorBrush(Color.FromRgb(0x1A, 0x1A, 0x1A)), "bd"));
            t.Triggers.Add(pressTrigger);

            Trigger disableTrigger = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            disableTrigger.Setters.Add(new Setter(Border.BackgroundProperty,
                new SolidColorBrush(Color.FromRgb(0x1C, 0x1C, 0x1C)), "bd"));
            // TextElement.Foreground set on the ContentPresenter is inherited by the button's
            // text, greying it out when disabled.
            disableTrigger.Setters.Add(new Setter(TextElement.ForegroundProperty,
                new SolidColorBrush(Color.FromRgb(0x44, 0x44, 0x44)), "cp"));
            t.Triggers.Add(disableTrigger);

            return t;
        }

        // ── Constructor ───────────────────────────────────────────────────────

        public PdfViewerPanel()
        {
            Background = System.Windows.Media.Brushes.Black;

            // Two rows: pages area (stretch) + nav bar (fixed)
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The Auto row takes exactly the nav bar's height; the star row above gets the rest.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // ── Page image ────────────────────────────────────────────────────
            _pageImage = new Image
            {
                Stretch    = System.Windows.Media.Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed,
            };
            // HighQuality scaling smooths the downscaling of the 1200-pixel-or-wider render into a
            // smaller panel.
            RenderOptions.SetBitmapScalingMode(_pageImage,
                System.Windows.Media.BitmapScalingMode.HighQuality);

            _placeholder = new TextBlock
            {
                Text       = "No script loaded",
                Foreground = new SolidColorBrush(Color.FromRgb(0x44, 0x44, 0x44)),
                FontSize   = 22,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Center,
            };

            // Page area — overlapping image and placeholder
            Grid pageArea = new Grid();
            pageArea.Children.Add(_pageImage);
            // Added after the image so the placeholder draws on top in the same cell; the two are
            // shown and hidden as a pair.
            pageArea.Children.Add(_placeholder);
            SetRow(pageArea, 0);
            Children.Add(pageArea);

            // ── Navigation bar ────────────────────────────────────────────────
            Border navBar = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x18, 0x18, 0x18)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 10, 16, 10),
            };

            _prevBtn  = MakeNavButton("❮  Prev");
            _nextBtn  = MakeNavButton("Next  ❯");
            _pageLabel = new TextBlock
            {
                Foreground = new SolidColorBrush(Color.FromRgb(0xAA, 0xAA, 0xAA)),
                FontSize   = 13,
                MinWidth   = 110,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Center,
                TextAlignment       = TextAlignment.Center,
            };

            // The target index may be out of range here; GoToPageAsync clamps it.
            _prevBtn.Click  += async (_, _) => await GoToPageAsync(_currentPage - 1);
            _nextBtn.Click  += async (_, _) => await GoToPageAsync(_currentPage + 1);

            StackPanel navPanel = new StackPanel
            {
                Orientation         = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            navPanel.Children.Add(_prevBtn);
            navPanel.Children.Add(_pageLabel);
            navPanel.Children.Add(_nextBtn);

            navBar.Child = navPanel;
            SetRow(navBar, 1);
            Children.Add(navBar);

            // With no document yet this disables both buttons and clears the label.
            UpdateNavState();

            // ── Load previously saved path once we're in a tree ───────────────
            Loaded += async (_, _) =>
            {
                // Loading waits for Loaded so the panel is in the visual tree and ActualWidth is
                // set for the first render; a saved path whose file no longer exists is ignored.
                string path = App.Current.Settings.ScriptPath;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    await LoadAsync(path);
            };
        }
    }
}
