/*
 * Builds an entire About dialog in code, with no markup. A three-row grid holds a fixed header, a
 * stretching body of three cards and a fixed footer. The header shows a logo loaded from a file
 * next to the add-in assembly, and falls back to a text glyph when that fails. The body shows a
 * description with four accent-colored feature tiles, the activation state read from
 * LicenseManager when the window is built, and a two-column grid of contact rows. The contact rows
 * and the footer's visit button all open links through OpenUrl, which hides any launch failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using UiStrings = Resources.UiStrings;

namespace CYSAREX
{
    public class AboutWindow : Window
    {
        private const string WebsiteUrl = "https://vendor-site.example/";
        private const string SupportEmail = "support@vendor-site.example";
        private const string LinkedInUrl = "https://www.linkedin.com/in/vendor-profile";
        private const string YouTubeUrl = "https://www.youtube.com/@vendor-channel";

        private const string AppVersion = "v2026.11.0 Pro";

        public AboutWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates every element in order and assigns Content last. The header and footer rows are
        /// fixed at 82 and 52 pixels, so the star row gives the body whatever height is left.
        /// IsLicensed is read into a local only once, so the status card does not change if
        /// activation changes while the window is open. The visit button opens the same link as the
        /// first contact row, because both use UiStrings.l().
        /// </summary>
        private void InitializeComponent()
        {
            Title = UiStrings.A();
            Width = 560;
            Height = 445;
            MinWidth = 520;
            MinHeight = 420;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(11, 12, 16));
            FontFamily = new FontFamily(UiStrings.a());

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(82) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) });

            // Header
            var hdr = new Border
            {
                Background = new LinearGradientBrush(Color.FromRgb(18, 20, 29), Color.FromRgb(11, 12, 16), new Point(0, 0), new Point(0, 1)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(20, 12, 20, 12)
            };
            Grid.SetRow(hdr, 0);

            var hdrDock = new DockPanel();

            var logoStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

            // Logo image inside a rounded, glowing frame
            var logoBorder = new Border
            {
                Width = 48, Height = 48, CornerRadius = new CornerRadius(12), ClipToBounds = true,
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 41, 151, 255)),
                BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 14, 0),
                Effect = new DropShadowEffect { Color = Color.FromRgb(41, 151, 255), BlurRadius = 10, Opacity = 0.4, ShadowDepth = 0 }
            };
            var logoImgSrc = LoadLogo();
            if (logoImgSrc != null)
            {
                var logoImg = new Image { Source = logoImgSrc, Stretch = Stretch.UniformToFill,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                logoBorder.Child = logoImg;
            }
            else
            {
                logoBorder.Child = new TextBlock { Text = UiStrings.B(), FontSize = 22, Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            }
            logoStack.Children.Add(logoBorder);

            var nameStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
            var titleText = new TextBlock
            {
                Text = UiStrings.b(),
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247))
            };
            var versionPill = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(10, 2, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = UiStrings.C(),
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88))
                }
            };
            titleRow.Children.Add(titleText);
            titleRow.Children.Add(versionPill);
            nameStack.Children.Add(titleRow);
            var subText = new TextBlock
            {
                Text = UiStrings.c(),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                Margin = new Thickness(0, 2, 0, 0)
            };
            nameStack.Children.Add(subText);

            logoStack.Children.Add(nameStack);

            hdrDock.Children.Add(logoStack);
            hdr.Child = hdrDock;
            root.Children.Add(hdr);

            // Body
            var body = new StackPanel { Margin = new Thickness(18, 10, 18, 6) };
            Grid.SetRow(body, 1);

            // ── License status ─────────────────────────────────────────────
            var licenseCard = MakeCard();
            var licenseStack = new StackPanel();
            var licTitle = new TextBlock
            {
                Text = UiStrings.D(),
                FontSize = 12.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247)),
                Margin = new Thickness(0, 0, 0, 2)
            };
            var licBody = new TextBlock
            {
                Text = UiStrings.d(),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 170, 175)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 15
            };

            // 4-cell feature grid inside license card
            var tools = new UniformGrid { Columns = 4, Margin = new Thickness(0, 8, 0, 0) };
            tools.Children.Add(MakeToolCard(UiStrings.E(), UiStrings.e(), Color.FromRgb(41, 151, 255)));
            tools.Children.Add(MakeToolCard(UiStrings.F(), UiStrings.f(), Color.FromRgb(48, 209, 88)));
            tools.Children.Add(MakeToolCard(UiStrings.G(), UiStrings.g(), Color.FromRgb(255, 159, 10)));
            tools.Children.Add(MakeToolCard(UiStrings.H(), UiStrings.h(), Color.FromRgb(191, 90, 242)));

            licenseStack.Children.Add(licTitle);
            licenseStack.Children.Add(licBody);
            licenseStack.Children.Add(tools);
            licenseCard.Child = licenseStack;
            body.Children.Add(licenseCard);

            // ── Trial / activation status ──────────────────────────────────
            var statusCard = MakeCard();
            var dp = new DockPanel();
            bool activated = LicenseManager.IsLicensed();
            var statusStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var statusText = new TextBlock
            {
                Text = activated ? UiStrings.i() : UiStrings.I(),
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Foreground = activated
                    ? new SolidColorBrush(Color.FromRgb(48, 209, 88))
                    : new SolidColorBrush(Color.FromRgb(255, 159, 10))
            };
            statusStack.Children.Add(statusText);
            var statusHint = new TextBlock
            {
                Text = activated
                    ? UiStrings.j()
                    : UiStrings.J(),
                FontSize = 10.5,
                Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                Margin = new Thickness(0, 1, 0, 0)
            };
            statusStack.Children.Add(statusHint);
            dp.Children.Add(statusStack);
            statusCard.Child = dp;
            body.Children.Add(statusCard);

            // ── Contact us ─────────────────────────────────────────────────
            var contactCard = MakeCard();
            var contactStack = new StackPanel();
            contactStack.Children.Add(MakeSectionTitle(UiStrings.K()));

            // 2×2 grid of contact buttons
            var contactGrid = new UniformGrid { Columns = 2, Margin = new Thickness(0, 4, 0, 0) };
            contactGrid.Children.Add(MakeContactRow(UiStrings.k(), UiStrings.L(), UiStrings.l(), accent: true));
            contactGrid.Children.Add(MakeContactRow(UiStrings.M(), UiStrings.m(), UiStrings.N(), accent: false));
            contactGrid.Children.Add(MakeContactRow(UiStrings.n(), UiStrings.O(), UiStrings.o(), accent: true));
            contactGrid.Children.Add(MakeContactRow(UiStrings.P(), UiStrings.p(), UiStrings.Q(), accent: true));
            contactStack.Children.Add(contactGrid);

            contactCard.Child = contactStack;
            body.Children.Add(contactCard);
            root.Children.Add(body);

            // Footer
            var footer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 14, 20)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(18, 8, 18, 8)
            };
            Grid.SetRow(footer, 2);

            var footerDock = new DockPanel();

            var footerText = new TextBlock
            {
                Text = UiStrings.q(),
                FontSize = 10.5,
                Foreground = new SolidColorBrush(Color.FromRgb(110, 110, 115)),
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(footerText, Dock.Left);
            footerDock.Children.Add(footerText);

            var btnGrp = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var visitBtn = MakeBtn(UiStrings.R(), Color.FromRgb(41, 151, 255), Brushes.White, 11);
            visitBtn.Margin = new Thickness(0, 0, 8, 0);
            visitBtn.Click += (s, e) => OpenUrl(UiStrings.l());
            btnGrp.Children.Add(visitBtn);

            var closeBtn = MakeBtn(UiStrings.r(), Color.FromRgb(36, 36, 48), new SolidColorBrush(Color.FromRgb(245, 245, 247)), 11);
            closeBtn.Click += (s, e) => Close();
            btnGrp.Children.Add(closeBtn);

            footerDock.Children.Add(btnGrp);
            footer.Child = footerDock;
            root.Children.Add(footer);

            Content = root;
        }

        // Rounded card used for each body section.
        private Border MakeCard()
        {
            // Each call returns a fresh border with its own brushes, so changing one card's look
            // never affects the others. The 6-pixel bottom margin spaces the stacked cards.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(35, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 6)
            };
        }

        private TextBlock MakeSectionTitle(string s)
        {
            return new TextBlock
            {
                Text = s,
                FontSize = 10.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                Margin = new Thickness(0, 0, 0, 2)
            };
        }

        /// <summary>
        /// Tints the tile from one accent color at three strengths. For accent (41,151,255) the
        /// fill is ARGB(20,41,151,255), the border is ARGB(50,41,151,255) and the badge text is
        /// fully opaque. The 3-pixel side margins leave a 6-pixel gap between neighboring tiles in
        /// the uniform grid.
        /// </summary>
        private Border MakeToolCard(string badge, string name, Color accent)
        {
            var outer = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(50, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(3, 0, 3, 0)
            };
            var sp = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            sp.Children.Add(new TextBlock
            {
                Text = badge,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(accent),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            sp.Children.Add(new TextBlock
            {
                Text = name,
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 1, 0, 0)
            });
            outer.Child = sp;
            return outer;
        }

        // Clickable contact row that highlights on hover and opens its link on click.
        private Border MakeContactRow(string label, string value, string url, bool accent)
        {
            var row = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(28, 28, 42)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(25, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 4, 8, 4),
                Margin = new Thickness(2, 2, 2, 2),
                Cursor = Cursors.Hand
            };
            var dp = new DockPanel();
            var lbl = new TextBlock
            {
                Text = label,
                FontSize = 10.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(220, 220, 225)),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The label docks left. The value is added last, so it fills the rest of the panel,
            // and its right alignment pushes it to the row's far edge.
            DockPanel.SetDock(lbl, Dock.Left);
            dp.Children.Add(lbl);

            var val = new TextBlock
            {
                Text = value,
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            dp.Children.Add(val);
            row.Child = dp;

            // Hover replaces the background with a new brush rather than animating it, and leaving
            // restores the same color the row was created with.
            row.MouseEnter += (s, e) => row.Background = new SolidColorBrush(Color.FromRgb(38, 42, 60));
            row.MouseLeave += (s, e) => row.Background = new SolidColorBrush(Color.FromRgb(28, 28, 42));
            // Each row captures its own url. Only a left mouse press opens it, because the row is
            // a Border and not a focusable button.
            row.MouseLeftButtonDown += (s, e) => OpenUrl(url);
            return row;
        }

        private Button MakeBtn(string text, Color bg, Brush fg, double fs)
        {
            var btn = new Button
            {
                Content = text, FontSize = fs, FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(12, 4, 12, 4), Cursor = Cursors.Hand
            };
            // A per-button style with a custom template replaces the default button chrome, so the
            // corner radius and flat background set here are the only visuals.
            var st = new Style(typeof(Button));
            var tmpl = new ControlTemplate(typeof(Button));
            // The border's name must match the target name in the hover setter below, or the
            // trigger cannot find the element to fade.
            var brd = new FrameworkElementFactory(typeof(Border), UiStrings.S());
            brd.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            brd.SetValue(Border.BackgroundProperty, new SolidColorBrush(bg));
            brd.SetValue(Border.BorderThicknessProperty, new Thickness(0));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter), UiStrings.s());
            cp.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            // Foreground is set as an inherited TextBlock property on the presenter, so text
            // content drawn inside it picks up the given brush.
            cp.SetValue(TextBlock.ForegroundProperty, fg);
            brd.AppendChild(cp);
            tmpl.VisualTree = brd;
            // Only hover is styled: the border fades to 85% opacity, and there is no separate
            // pressed or disabled look.
            var ht = new Trigger { Property = IsMouseOverProperty, Value = true };
            ht.Setters.Add(new Setter(OpacityProperty, 0.85, UiStrings.S()));
            tmpl.Triggers.Add(ht);
            st.Setters.Add(new Setter(TemplateProperty, tmpl));
            btn.Style = st;
            return btn;
        }

        private static ImageSource LoadLogo()
        {
            try
            {
                // The logo is looked up in the folder that holds the add-in assembly, not in the
                // host's working folder.
                string asmDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(asmDir, UiStrings.T());
                if (File.Exists(path))
                {
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(path, UriKind.Absolute);
                    // OnLoad decodes the whole file during EndInit, so the image does not keep the
                    // file open after loading.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    return bmp;
                }
            }
            catch { /* fall back to text logo */ }
            // Null means no usable logo, whether the file is missing or loading threw, and the
            // caller then shows the text glyph.
            return null;
        }

        private void OpenUrl(string url)
        {
            // Shell execution hands the string to whatever handler the system registers for it.
            // Any failure, such as no handler being found, is dropped, so the click then does
            // nothing.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch { /* swallow */ }
        }
    }
}
