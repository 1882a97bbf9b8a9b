/*
 * Shows a borderless, always-on-top floating panel over Revit. Its four buttons apply one of three
 * elevation display modes to the active view or clear them, and a status line reports progress and
 * the outcome. A click never touches the model directly: ExecuteModeApply writes the requested
 * mode, a reset flag and a completion callback into one shared handler, then raises an external
 * event. Revit later calls Execute, which forwards to ElevationCheckService and reports success
 * and the message back through the callback. The handler, the event and the single window instance
 * are static, so every opening of the panel reuses them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using Autodesk.Revit.UI;
using MColor = System.Windows.Media.Color;

namespace CYSAREX
{
    /// <summary>
    /// Request object for Revit's external event. Its three properties must be set before
    /// ExternalEvent.Raise, because Execute reads them only when Revit runs the event.
    /// </summary>
    public class ElevationCheckExternalHandler : IExternalEventHandler
    {
        /// <summary>
        /// Mode to apply when IsReset is false. If this is null and IsReset is false, Execute does
        /// nothing and fires no callback.
        /// </summary>
        public ElevationCheckMode? PendingMode { get; set; }
        /// <summary>
        /// When true the clear path runs and PendingMode is ignored.
        /// </summary>
        public bool IsReset { get; set; } = false;
        /// <summary>
        /// Receives (succeeded, message). It is replaced on every button click, so only the
        /// callback from the most recent click is used.
        /// </summary>
        public Action<bool, string> OnCompleted { get; set; }
        
        public void Execute(UIApplication app)
        {
            // When no document is open, failure is reported through the callback instead of
            // calling the service.
            if (app?.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
            {
                OnCompleted?.Invoke(false, "未选择有效活跃文档。");
                return;
            }
            
            UIDocument uiDoc = app.ActiveUIDocument;
            // The service fills this through ref, so the message it builds reaches OnCompleted
            // whatever the result.
            string finalMsg = string.Empty;

            try
            {
                if (IsReset)
                {
                    var result = ElevationCheckService.ClearElevationOverrides(uiDoc, ref finalMsg);
                    // Only Result.Succeeded counts as success; any other Result value shows as a
                    // failure in the panel.
                    OnCompleted?.Invoke(result == Result.Succeeded, finalMsg);
                }
                else
                {
                    if (PendingMode.HasValue)
                    {
                        var result = ElevationCheckService.ApplyElevationOverrides(uiDoc, PendingMode.Value, ref finalMsg);
                        OnCompleted?.Invoke(result == Result.Succeeded, finalMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the service becomes a failed callback, so the status line
                // shows its message instead of the exception escaping Execute.
                OnCompleted?.Invoke(false, ex.Message);
            }
        }

        /// <summary>
        /// Name Revit associates with this external event handler.
        /// </summary>
        public string GetName() => "CYSAREX Datum Elevation Service Handler";
    }

    /// <summary>
    /// 仿 macOS 悬浮胶囊悬浮窗 (无标题栏、极简扁平化)
    /// </summary>
    public class ElevationResetWindow : Window
    {
        /// <summary>
        /// Single live window; the Closed handler resets it to null so a later ShowWindow builds a
        /// fresh one.
        /// </summary>
        private static ElevationResetWindow _instance;
        /// <summary>
        /// Created once together with the external event and shared by every later window instance.
        /// </summary>
        private static ElevationCheckExternalHandler _handler;
        private static ExternalEvent _externalEvent;

        private TextBlock _txtStatus;

        /// <summary>
        /// Builds the window on the first call or after it was closed, and otherwise brings the
        /// existing one to the front, so at most one panel exists.
        /// </summary>
        public static void ShowWindow(UIApplication uiApp)
        {
            if (_handler == null)
            {
                _handler = new ElevationCheckExternalHandler();
                _externalEvent = ExternalEvent.Create(_handler);
            }

            if (_instance == null || !_instance.IsLoaded)
            {
                _instance = new ElevationResetWindow();
                var helper = new WindowInteropHelper(_instance);
                // Makes Revit's main window the owner, so the panel stays above it and minimizes
                // with it even though it has no WPF parent.
                helper.Owner = uiApp.MainWindowHandle; 
                _instance.Closed += (s, e) => _instance = null;
                _instance.Show();
            }
            else
            {
                _instance.Activate();
            }
        }

        public ElevationResetWindow()
        {
            InitializeUI();
        }

        // 深色圆角悬浮窗：顶部状态区与关闭按钮，下方四个圆形功能按钮
        private void InitializeUI()
        {
            this.Title = "标高账本校准助手";
            this.Width = 380;
            this.Height = 110;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // WPF allows AllowsTransparency only with WindowStyle.None. Together with the
            // transparent background, this lets the rounded Border define the visible shape.
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = System.Windows.Media.Brushes.Transparent;
            // Topmost keeps the panel above other windows while the user works in Revit.
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.FontFamily = new FontFamily("微软雅黑");

            // 深色渐变大圆角边框 (22px 圆角, 半透明白色描边, 投影)
            Border rootBorder = new Border
            {
                Background = new LinearGradientBrush(MColor.FromArgb(245, 20, 21, 31), MColor.FromArgb(250, 11, 12, 16), new Point(0, 0), new Point(0, 1)),
                BorderBrush = new SolidColorBrush(MColor.FromArgb(70, 255, 255, 255)),
                BorderThickness = new Thickness(1.2),
                CornerRadius = new CornerRadius(22),
                Padding = new Thickness(14, 8, 14, 10),
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 18, Opacity = 0.7, ShadowDepth = 3 }
            };

            Grid mainLayout = new Grid();
            // Fixed 22-pixel status row; the star row gives the rest of the 110-pixel height,
            // minus the border padding, to the buttons.
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // 顶部条：状态文本 + 右上角悬停红色关闭按钮
            DockPanel topPanel = new DockPanel { Background = System.Windows.Media.Brushes.Transparent, Cursor = Cursors.SizeAll };
            // DragMove throws unless the left button is down, hence the ButtonState check.
            // Dragging the top strip moves the whole borderless window.
            topPanel.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); };
            Button btnClose = new Button
            {
                Content = "×",
                Width = 20,
                Height = 20,
                Background = System.Windows.Media.Brushes.Transparent,
                Foreground = new SolidColorBrush(MColor.FromRgb(142, 142, 147)),
                BorderThickness = new Thickness(0),
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = Cursors.Hand
            };
            btnClose.MouseEnter += (s, e) => btnClose.Foreground = new SolidColorBrush(MColor.FromRgb(255, 69, 58));
            btnClose.MouseLeave += (s, e) => btnClose.Foreground = new SolidColorBrush(MColor.FromRgb(142, 142, 147));
            btnClose.Click += (s, e) => this.Close();
            
            // The close button is docked right and added before the status text, so the text, as
            // the DockPanel's last child, fills the remaining width.
            DockPanel.SetDock(btnClose, Dock.Right);
            topPanel.Children.Add(btnClose);

            _txtStatus = new TextBlock
            {
                Text = "总账模具就绪  ·  请注入标高标准值",
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(MColor.FromRgb(170, 170, 180)),
                VerticalAlignment = VerticalAlignment.Center
            };
            topPanel.Children.Add(_txtStatus);

            Grid.SetRow(topPanel, 0);
            mainLayout.Children.Add(topPanel);

            // 四个彩色圆形功能按钮
            StackPanel buttonsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0)
            };

            // Each mode pill passes its mode with isReset false; the mode name in upper case
            // appears in the status text.
            buttonsPanel.Children.Add(CreateApplePill("⬇️", "BASE", "应用底部标高", MColor.FromRgb(255, 149, 0), (s, e) => ExecuteModeApply(ElevationCheckMode.Base, false)));
            buttonsPanel.Children.Add(CreateApplePill("⚙️", "WT", "应用墙顶标高", MColor.FromRgb(48, 209, 88), (s, e) => ExecuteModeApply(ElevationCheckMode.WallTop, false)));
            buttonsPanel.Children.Add(CreateApplePill("⬆️", "TOP", "应用天花板标高", MColor.FromRgb(41, 151, 255), (s, e) => ExecuteModeApply(ElevationCheckMode.Top, false)));
            // Reset passes no mode and isReset true, so only the handler's clear path runs.
            buttonsPanel.Children.Add(CreateApplePill("🔄", "RESET", "清零标高总账", MColor.FromRgb(255, 59, 48), (s, e) => ExecuteModeApply(null, true)));

            Grid.SetRow(buttonsPanel, 1);
            mainLayout.Children.Add(buttonsPanel);

            rootBorder.Child = mainLayout;
            this.Content = rootBorder;
        }

        // 扁平圆形按钮：图标 + 标签
        private Button CreateApplePill(string icon, string label, string tip, MColor accentColor, RoutedEventHandler clickAction)
        {
            // The outer button is transparent and borderless, so only the inner circle shows;
            // 12-pixel side margins space the four 54-pixel pills.
            Button btn = new Button
            {
                Width = 54,
                Height = 54,
                Margin = new Thickness(12, 0, 12, 0),
                Cursor = Cursors.Hand,
                ToolTip = tip,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };

            // A CornerRadius of 27, half the 54-pixel size, makes the border a circle. The fill is
            // the accent colour at alpha 40, and a shadow with depth 0 acts as a glow.
            Border circle = new Border
            {
                Width = 54,
                Height = 54,
                CornerRadius = new CornerRadius(27),
                Background = new SolidColorBrush(MColor.FromArgb(40, accentColor.R, accentColor.G, accentColor.B)),
                BorderBrush = new SolidColorBrush(accentColor),
                BorderThickness = new Thickness(1.8),
                Effect = new DropShadowEffect { Color = accentColor, BlurRadius = 8, Opacity = 0.4, ShadowDepth = 0 }
            };

            StackPanel content = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            TextBlock iconBlock = new TextBlock { Text = icon, FontSize = 15, HorizontalAlignment = HorizontalAlignment.Center };
            TextBlock textBlock = new TextBlock { Text = label, FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(accentColor), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 1, 0, 0) };

            content.Children.Add(iconBlock);
            content.Children.Add(textBlock);
            circle.Child = content;

            btn.Content = circle;

            // 可视化悬浮高光高亮反馈
            btn.MouseEnter += (s, e) =>
            {
                // Hover doubles the fill alpha to 80 and thickens the rim. MouseLeave restores the
                // resting values, so both handlers must be changed together.
                circle.Background = new SolidColorBrush(MColor.FromArgb(80, accentColor.R, accentColor.G, accentColor.B));
                circle.BorderThickness = new Thickness(2.4);
                // The effect is changed in place rather than replaced; this works because it was
                // created in code and is not frozen.
                if (circle.Effect is System.Windows.Media.Effects.DropShadowEffect d) { d.BlurRadius = 14; d.Opacity = 0.75; }
            };
            btn.MouseLeave += (s, e) =>
            {
                circle.Background = new SolidColorBrush(MColor.FromArgb(40, accentColor.R, accentColor.G, accentColor.B));
                circle.BorderThickness = new Thickness(1.8);
                if (circle.Effect is System.Windows.Media.Effects.DropShadowEffect d) { d.BlurRadius = 8; d.Opacity = 0.4; }
            };

            btn.Click += clickAction;
            return btn;
        }

        /// <summary>
        /// Runs on the window's thread: it sets the shared handler, shows a pending message, then
        /// raises the event. The outcome arrives later through OnCompleted.
        /// </summary>
        private void ExecuteModeApply(ElevationCheckMode? mode, bool isReset)
        {
            // Handler and event exist whenever the window was opened through ShowWindow; otherwise
            // the request is skipped.
            if (_handler == null || _externalEvent == null) return;

            _handler.PendingMode = mode;
            _handler.IsReset = isReset;
            // The closure captures this click's mode and isReset, so the success text matches the
            // request that was queued.
            _handler.OnCompleted = (success, msg) =>
            {
                // Marshals the update onto the window's dispatcher, so the status TextBlock is
                // only touched from its own thread.
                Dispatcher.Invoke(() =>
                {
                    if (success)
                    {
                        // Example: mode WallTop gives "WALLTOP" in the success text.
                        _txtStatus.Text = isReset ? "✨ 标高总账已清零" : "⚡ 已悬浮激活 " + mode.Value.ToString().ToUpper() + " 标高";
                        _txtStatus.Foreground = new SolidColorBrush(MColor.FromRgb(48, 209, 88));
                    }
                    else
                    {
                        _txtStatus.Text = "⚠️ " + msg;
                        _txtStatus.Foreground = new SolidColorBrush(MColor.FromRgb(255, 69, 58));
                    }
                });
            };
            
            _txtStatus.Text = isReset ? "⏳ 正在标记当前视图为清零状态..." : $"⏳ 正在标记当前视图为 {mode.Value.ToString().ToUpper()} 标高模式...";
            _txtStatus.Foreground = new SolidColorBrush(MColor.FromRgb(41, 151, 255));
            // Raise only queues the request and Revit runs Execute later, so a second click before
            // then overwrites the pending mode and callback.
            _externalEvent.Raise();
        }
    }
}
