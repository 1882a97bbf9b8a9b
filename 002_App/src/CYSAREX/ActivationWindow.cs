/*
 * Builds a fixed-size license dialog entirely in code, with no markup. The constructor calls
 * BuildUI, which reads the license state once and uses it to choose the badge colours, badge texts
 * and footer button labels. The key box, badge texts, status card and footer buttons are kept in
 * fields so that Activate, ShowStatus and HideStatus can change them later. Activation runs from
 * the main button or the Enter key and passes the trimmed key to LicenseManager.TryActivate, which
 * supplies the message shown in the status card. On success the badge switches to the licensed
 * look and a timer closes the window with a true dialog result, while any edit to the key hides
 * the status card again.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;


namespace CYSAREX
{
    /// <summary>
    /// Window with no XAML: every element is created in BuildUI, and the CreateCard and MakeButton
    /// helpers give the shared card and button styling.
    /// </summary>
    public class ActivationWindow : Window
    {
        // URL hỗ trợ / liên hệ
        private const string WebsiteUrl   = "https://plugin.example/";
        private const string SupportEmail = "support@plugin.example";

        /// <summary>
        /// The key box and its placeholder share one grid cell; the placeholder lies on top and is
        /// visible only while the box is empty.
        /// </summary>
        private TextBox _txtKey;
        private TextBlock _txtPlaceholder;
        /// <summary>
        /// Starts collapsed. ShowStatus fills and shows it, and HideStatus collapses it again.
        /// </summary>
        private Border _statusCard;
        private TextBlock _txtStatus;
        /// <summary>
        /// The badge and its two texts are kept as fields so that Activate can switch them to the
        /// licensed look without rebuilding the window.
        /// </summary>
        private Border _licBadge;
        private TextBlock _txtBadgeState;
        private TextBlock _txtBadgeDesc;
        /// <summary>
        /// _btnCancel is the middle footer button, whose label depends on the license state. The
        /// left-hand footer button stays a local because nothing changes it later.
        /// </summary>
        private Button _btnActivate;
        private Button _btnPaste;
        private Button _btnCancel;

        /// <summary>
        /// All elements and fields are set here, before the window is shown, so no event handler
        /// can run against an unset field.
        /// </summary>
        public ActivationWindow()
        {
            BuildUI();
        }

        private void BuildUI()
        {
            Title = "CYSAREX License";
            // Size is fixed and resizing is off. The body row scrolls when its content is taller
            // than the space left by the header and footer rows.
            Width = 600; Height = 580;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(11, 12, 16));
            FontFamily = new FontFamily("Segoe UI Variable, Segoe UI, Arial, sans-serif");
            WindowStyle = WindowStyle.SingleBorderWindow;

            var grid = new Grid();
            // Three rows: an 88 px header, a star row for the body that takes all remaining
            // height, and a 65 px footer. Each child picks its row through Grid.SetRow.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(88) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });

            // ════════════════════════════════════════════════════════
            // HEADER
            // ════════════════════════════════════════════════════════
            var header = new Border
            {
                Background = new LinearGradientBrush(
                                Color.FromRgb(18, 20, 29),  // #12141D
                                Color.FromRgb(11, 12, 16),  // #0B0C10
                                new Point(0,0), new Point(0,1)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(24, 14, 24, 14)
            };
            // Grid.SetRow only attaches a row index; the header still has to be added to
            // grid.Children, which happens after its content is built.
            Grid.SetRow(header, 0);

            // Horizontal stack, so the logo square sits to the left of the two title lines.
            var hsp = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

            // The shadow has ShadowDepth 0, so it spreads evenly around the logo as a glow instead
            // of falling to one side.
            var logo = new Border
            {
                Width = 46, Height = 46, CornerRadius = new CornerRadius(13),
                Background = new LinearGradientBrush(Color.FromRgb(41,151,255), Color.FromRgb(10,80,180), new Point(0,0), new Point(1,1)), // Premium Glow
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0,0,16,0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Color.FromRgb(41,151,255), BlurRadius = 12, Opacity = 0.4, ShadowDepth = 0 }
            };
            logo.Child = new TextBlock
            {
                Text = "🔑", FontSize = 22,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Center
            };
            hsp.Children.Add(logo);

            var ht = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            ht.Children.Add(new TextBlock
            {
                Text = "CYSAREX", FontSize = 17, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247))
            });
            ht.Children.Add(new TextBlock
            {
                Text = "Professional Plugin License System  •  v1.24.5",
                FontSize = 11.5, Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                Margin = new Thickness(0, 3, 0, 0)
            });
            hsp.Children.Add(ht);

            header.Child = hsp;
            grid.Children.Add(header);

            // ════════════════════════════════════════════════════════
            // BODY (ScrollViewer để không bị cắt)
            // ════════════════════════════════════════════════════════
            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(22, 14, 22, 10)
            };
            // The scroll viewer sits in the star row, so only the body scrolls while the header
            // and footer stay fixed.
            Grid.SetRow(scroll, 1);

            var body = new StackPanel();

            // ── Trạng thái giấy phép ─────────────────────────────
            bool isActivated = LicenseManager.IsLicensed();
            // isActivated is read once here. The badge look, its texts, the footer labels and the
            // close button's dialog result all depend on this single value, and only a successful
            // Activate changes the badge afterwards.
            _licBadge = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 12),
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = isActivated 
                    ? new SolidColorBrush(Color.FromRgb(48, 209, 88))  // Green
                    : new SolidColorBrush(Color.FromRgb(255, 159, 10)), // Orange
                BorderThickness = new Thickness(1.2)
            };
            var statusPanel = new StackPanel();
            _txtBadgeState = new TextBlock
            {
                Text = isActivated ? "✅ CYSAREX đã là bản QUYỀN" : "⚠️ CHẾ ĐỘ DÙNG THỬ (TRIAL)",
                FontWeight = FontWeights.Bold, FontSize = 13,
                Foreground = isActivated 
                    ? new SolidColorBrush(Color.FromRgb(48, 209, 88))
                    : new SolidColorBrush(Color.FromRgb(255, 159, 10))
            };
            _txtBadgeDesc = new TextBlock
            {
                Text = isActivated 
                    ? "Tự động cập nhật lên phiên bản mới nhất khi mở Revit!" 
                    : "Nhập mã License để kích hoạt CYSAREX và thưởng thức 100+ tính năng mượt mà, không giới hạn.",
                FontSize = 11, Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                Margin = new Thickness(0, 3, 0, 0), TextWrapping = TextWrapping.Wrap
            };
            statusPanel.Children.Add(_txtBadgeState);
            statusPanel.Children.Add(_txtBadgeDesc);
            _licBadge.Child = statusPanel;
            body.Children.Add(_licBadge);

            // ── Hardware ID ──────────────────────────────────────
            var hwCard = CreateCard();
            var hwPanel = new StackPanel();
            hwPanel.Children.Add(new TextBlock
            {
                Text = "💻  MÃ MÁY CỦA BẠN (HARDWARE ID)",
                FontSize = 11.5, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                Margin = new Thickness(0, 0, 0, 6)
            });

            var hwRow = new DockPanel();
            // The copy button is docked before the code box is added. This lets the box fill
            // whatever width remains.
            var btnCopyHw = MakeButton("📋 Copy", Color.FromRgb(36,36,50), Brushes.White, 11);
            btnCopyHw.Height = 32;
            btnCopyHw.Padding = new Thickness(12, 4, 12, 4);
            // Reads the machine code again instead of copying the displayed text. The label
            // switches to a confirmation, and a one-off DispatcherTimer puts it back after 1.5
            // seconds. A failing clipboard call is caught and ignored, which leaves the label
            // unchanged.
            btnCopyHw.Click += (s, e) =>
            {
                try
                {
                    Clipboard.SetText(LicenseManager.GetMachineCode());
                    btnCopyHw.Content = "✔ Copied!";
                    var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
                    // The timer stops itself on its first tick, so it fires only once. Each click
                    // creates its own timer.
                    timer.Tick += (s2, e2) => { timer.Stop(); btnCopyHw.Content = "📋 Copy"; };
                    timer.Start();
                }
                catch {}
            };
            // A DockPanel fills its last child by default, so the right-docked button must be
            // added first. hwBox, added after it, then takes the remaining width.
            DockPanel.SetDock(btnCopyHw, Dock.Right);
            hwRow.Children.Add(btnCopyHw);

            var hwBox = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(0, 0, 10, 0)
            };
            // The machine code is read once while the window is built, and this text block is
            // never updated afterwards.
            var hwText = new TextBlock
            {
                Text = LicenseManager.GetMachineCode(),
                FontSize = 13.5, FontFamily = new FontFamily("Cascadia Code, Consolas, Courier New"),
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247)),
                VerticalAlignment = VerticalAlignment.Center
            };
            hwBox.Child = hwText;
            hwRow.Children.Add(hwBox);
            hwPanel.Children.Add(hwRow);

            hwPanel.Children.Add(new TextBlock
            {
                Text = "Gửi Mã Máy qua Zalo cho Admin để được cấp Key bản quyền vĩnh viễn.",
                FontSize = 10.5, Foreground = new SolidColorBrush(Color.FromRgb(130, 130, 135)),
                Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap
            });
            hwCard.Child = hwPanel;
            body.Children.Add(hwCard);

            // ── License Key ──────────────────────────────────────
            var keyCard = CreateCard();
            var keyPanel = new StackPanel();
            keyPanel.Children.Add(new TextBlock
            {
                Text = "🔑  MÃ KÍCH HOẠT CYSAREX (KEY)",
                FontSize = 11.5, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                Margin = new Thickness(0, 0, 0, 6)
            });

            // The box and the placeholder are both placed in the single cell of this grid. The
            // placeholder is added second, so it is drawn over the box.
            var keyGrid = new Grid();
            _txtKey = new TextBox
            {
                Height = 40, FontSize = 13.5,
                FontFamily = new FontFamily("Cascadia Code, Consolas, Courier New"),
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(12, 8, 12, 8),
                VerticalContentAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                BorderThickness = new Thickness(1.2),
                Background = new SolidColorBrush(Color.FromRgb(14, 14, 22)),
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247)),
                CaretBrush = Brushes.White
            };
            // Runs on every edit, including text set by the paste button. It toggles the
            // placeholder and clears any earlier status and error border. It can refer to
            // _txtPlaceholder, which is assigned below, because the text cannot change until
            // BuildUI has finished.
            _txtKey.TextChanged += (s, e) =>
            {
                _txtPlaceholder.Visibility = string.IsNullOrEmpty(_txtKey.Text)
                    ? Visibility.Visible : Visibility.Collapsed;
                HideStatus();
            };
            // Enter takes the same path as the activate button, so validation and messages are
            // identical for both.
            _txtKey.KeyDown += (s, e) => { if (e.Key == Key.Return) Activate(); };

            // IsHitTestVisible false lets clicks on the placeholder fall through to the TextBox
            // underneath. Without it, clicking the hint would not place the caret in the box.
            _txtPlaceholder = new TextBlock
            {
                Text = "Sao chép dán Mã Máy (HWE241-...) hoặc mã Giấy phép (MITAVAN-PRO-...-...) vào đây",
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 110)),
                Margin = new Thickness(14, 10, 0, 0), IsHitTestVisible = false
            };

            keyGrid.Children.Add(_txtKey);
            keyGrid.Children.Add(_txtPlaceholder);
            keyPanel.Children.Add(keyGrid);
            keyCard.Child = keyPanel;
            body.Children.Add(keyCard);

            // ── Status ───────────────────────────────────────────
            _statusCard = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 4, 0, 0),
                Visibility = Visibility.Collapsed
            };
            // LineHeight and wrapping let long messages from TryActivate spread over several lines
            // inside the card.
            _txtStatus = new TextBlock
            {
                FontSize = 11.5, FontWeight = FontWeights.Medium,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 16
            };
            _statusCard.Child = _txtStatus;
            body.Children.Add(_statusCard);

            scroll.Content = body;
            grid.Children.Add(scroll);

            // ════════════════════════════════════════════════════════
            // FOOTER
            // ════════════════════════════════════════════════════════
            var footer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 14, 20)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(24, 12, 24, 12)
            };
            Grid.SetRow(footer, 2);

            // The paste button is docked left. The right-aligned stack, added last, fills the rest
            // of the footer and pushes its buttons to the right edge.
            var fg = new DockPanel();

            _btnPaste = MakeButton("📋  Dán Nhanh", Color.FromRgb(36,36,50), Brushes.White, 11.5);
            _btnPaste.Click += BtnPaste_Click;
            DockPanel.SetDock(_btnPaste, Dock.Left);
            fg.Children.Add(_btnPaste);

            var rightBtns = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            // Despite its local name, this button's click opens the website through
            // BtnWebsite_Click.
            var btnCancel = MakeButton("Hủy", Color.FromRgb(28,28,40),
                new SolidColorBrush(Color.FromRgb(161,161,166)), 11.5);
            btnCancel.Margin = new Thickness(0,0,8,0);
            btnCancel.Click += BtnWebsite_Click;
            rightBtns.Children.Add(btnCancel);

            _btnCancel = MakeButton(isActivated ? "Đóng" : "Dùng Thử 60 Ngày", Color.FromRgb(36,36,48),
                new SolidColorBrush(Color.FromRgb(245, 245, 247)), 11.5);
            _btnCancel.Margin = new Thickness(0, 0, 8, 0);
            // Closes with DialogResult equal to the state read when the window was built, so this
            // button returns true only if the license was already active then. The success path in
            // Activate sets true itself.
            _btnCancel.Click += (s, e) => { DialogResult = isActivated; Close(); };
            rightBtns.Children.Add(_btnCancel);

            // With an active license the same button re-runs Activate under a different label.
            // There is no separate check path.
            _btnActivate = MakeButton(isActivated ? "Kiểm Tra" : "Kích Hoạt Ngay",
                Color.FromRgb(41, 151, 255), // Apple CYSAREX Blue
                Brushes.White, 12);
            _btnActivate.Click += BtnActivate_Click;
            rightBtns.Children.Add(_btnActivate);

            fg.Children.Add(rightBtns);
            footer.Child = fg;
            grid.Children.Add(footer);

            Content = grid;
            // Focus is deferred to Loaded because the TextBox cannot take keyboard focus before it
            // is part of a shown visual tree.
            Loaded += (s, e) => _txtKey.Focus();
        }

        // ════════════════════════════════════════════════════════════
        // HELPERS
        // ════════════════════════════════════════════════════════════

        private Border CreateCard()
        {
            // Each call creates new brushes and a new Border. A WPF element can have only one
            // parent, so every card must be a separate instance.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(35, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 10)
            };
        }

        private Button MakeButton(string content, Color bg,
                                   Brush fg, double fontSize)
        {
            // The Background set here does not reach the screen, because the template below draws
            // its own Border with a fixed brush. The colour therefore comes only from bg, and
            // later changes to btn.Background would not show.
            var btn = new Button
            {
                Content = content, FontSize = fontSize,
                FontWeight = FontWeights.SemiBold,
                Foreground = fg,
                Background = new SolidColorBrush(bg),
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Padding = new Thickness(16, 6, 16, 6),
                Height = 34
            };
            // Apple Squircle Template
            var tmpl = new ControlTemplate(typeof(Button));
            // The default template is replaced by a rounded Border around a centred
            // ContentPresenter, which removes the standard hover and press chrome.
            var bd = new FrameworkElementFactory(typeof(Border));
            bd.Name = "bd";
            // 17 is half the default button height of 34, which gives fully rounded ends.
            bd.SetValue(Border.CornerRadiusProperty, new CornerRadius(17)); // Full round
            bd.SetValue(Border.BackgroundProperty, new SolidColorBrush(bg));
            bd.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)));
            bd.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter));
            cp.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            // The fixed margin sets the inner spacing of the content, because the template does
            // not use the Button's Padding.
            cp.SetValue(ContentPresenter.MarginProperty, new Thickness(12, 0, 12, 0));
            bd.AppendChild(cp);
            tmpl.VisualTree = bd;
            btn.Template = tmpl;
            return btn;
        }

        // ════════════════════════════════════════════════════════════
        // EVENTS
        // ════════════════════════════════════════════════════════════

        private void Activate()
        {
            // Trims first, so a key made only of spaces counts as empty and produces the prompt
            // instead of a call to TryActivate.
            string key = _txtKey.Text.Trim();
            if (string.IsNullOrWhiteSpace(key))
            {
                ShowStatus("‼️ Vui lòng nhập mã kích hoạt vào ô trên!", false);
                return;
            }

            string msg;
            // TryActivate decides validity and supplies the message for both outcomes; this window
            // only displays it.
            bool success = LicenseManager.TryActivate(key, out msg);

            if (success)
            {
                ShowStatus(msg, true);
                // Disabling the button blocks further clicks during the delay before the window
                // closes. The middle button's label switches to the closing label.
                _btnActivate.IsEnabled = false;
                _btnCancel.Content = "Đóng";

                _txtBadgeState.Text = "✅ CYSAREX đã là bản QUYỀN";
                _txtBadgeState.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
                _licBadge.BorderBrush = new SolidColorBrush(Color.FromRgb(48, 209, 88));
                _txtBadgeDesc.Text = "Tự động cập nhật miễn phí trọn đời phiên bản mới nhất khi mở Revit!";

                // Đóng cửa sổ nhanh
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(1200)
                };
                // Closes 1.2 seconds after success so the message can be read. WPF allows setting
                // DialogResult only on a window opened with ShowDialog and throws otherwise.
                timer.Tick += (s, e) => { timer.Stop(); DialogResult = true; Close(); };
                timer.Start();
            }
            else
            {
                ShowStatus(msg, false);
                // The red border stays until HideStatus resets it, which happens on the next edit
                // of the key.
                _txtKey.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 69, 58));
            }
        }

        /// <summary>
        /// Both branches set every visual property of the card, so a new result never keeps colours
        /// from the previous one. An icon prefix marks success or error before the message.
        /// </summary>
        private void ShowStatus(string msg, bool success)
        {
            if (!success)
            {
                _statusCard.Background = new SolidColorBrush(Color.FromArgb(50, 255, 69, 58));
                _statusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 69, 58));
                _statusCard.BorderThickness = new Thickness(1);
                _txtStatus.Foreground = new SolidColorBrush(Color.FromRgb(255, 100, 90));
                _txtStatus.Text = "❌  Lỗi: " + msg;
            }
            else
            {
                _statusCard.Background = new SolidColorBrush(Color.FromArgb(45, 48, 209, 88));
                _statusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(48, 209, 88));
                _statusCard.BorderThickness = new Thickness(1);
                _txtStatus.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
                _txtStatus.Text = "✅  " + msg;
            }
            _statusCard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Also restores the key box border, which clears the red error border after a failed
        /// activation once the user edits the key.
        /// </summary>
        private void HideStatus()
        {
            _statusCard.Visibility = Visibility.Collapsed;
            _txtKey.BorderBrush = new SolidColorBrush(Color.FromArgb(60,255,255,255));
        }

        private void OpenUrl(string url)
        {
            // UseShellExecute true hands the URL to the shell, which opens it in the default
            // browser. Without it, Process.Start would try to run the string as a program.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch (Exception ex)
            {
                // Any failure shows a warning box with the exception message instead of
                // propagating to the host.
                MessageBox.Show("Không mở được trình duyệt: " + ex.Message,
                    "CYSAREX", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Mở trình duyệt về trang web
        private void BtnWebsite_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(WebsiteUrl);
        }

        // Dán mã từ clipboard vào ô nhập
        private void BtnPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only non-blank clipboard text replaces the key, so an empty or non-text
                // clipboard leaves the box as it was. Setting Text raises TextChanged, which hides
                // the placeholder and any status.
                if (Clipboard.ContainsText())
                {
                    string clipboardText = Clipboard.GetText();
                    if (!string.IsNullOrWhiteSpace(clipboardText))
                    {
                        _txtKey.Text = clipboardText.Trim();
                        // Moves the caret to the end of the pasted key, after the last character.
                        _txtKey.CaretIndex = _txtKey.Text.Length;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The button and the Enter key share Activate, so both follow one path.
        /// </summary>
        private void BtnActivate_Click(object sender, RoutedEventArgs e) => Activate();
    }
}
