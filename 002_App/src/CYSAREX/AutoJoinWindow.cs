/*
 * Builds, entirely in code, a window that edits a list of category-pair join rules and then runs a
 * bulk geometry join or unjoin over the active view or the current selection through
 * AutoJoinService. One ObservableCollection of rules is shared by the DataGrid, the rule buttons
 * and the run options, so any change to it shows in the grid at once. Every button that adds,
 * deletes, clears, restores or imports rules writes the whole list back through
 * AutoJoinRuleStorage.SaveDefaultRules. An auto-join run saves it again, so cell edits are kept
 * too. A run locks all inputs, forwards progress callbacks to the bar and status line, shows a
 * summary dialog, then unlocks and rescans the element count in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Autodesk.Revit.UI;
using Resources;

namespace CYSAREX
{
    /// <summary>
    /// Holds the document and the rule list for its whole lifetime; controls are created in
    /// InitializeWindow and kept in fields so the handlers can read and lock them later.
    /// </summary>
    public class AutoJoinWindow : Window
    {
        /// <summary>
        /// Passed unchanged to every AutoJoinService call, both for scanning and for running.
        /// </summary>
        private readonly UIDocument _uidoc;
        /// <summary>
        /// Bound as the DataGrid's ItemsSource, so it is changed in place (Clear, Add, Remove) and
        /// never reassigned after construction; swapping the instance would leave the grid showing
        /// the old list.
        /// </summary>
        private ObservableCollection<JoinRuleItem> _rules;

        // UI控件
        private DataGrid _rulesGrid;
        /// <summary>
        /// The two mode buttons sit in one UniformGrid and the two scope buttons in another; WPF
        /// groups radio buttons that have no GroupName by their parent panel, so the two pairs
        /// toggle independently.
        /// </summary>
        private RadioButton _radioAutoJoin;
        private RadioButton _radioBatchUnjoin;
        private RadioButton _radioActiveView;
        private RadioButton _radioSelected;
        private Button _btnAddRule;
        private Button _btnDeleteRule;
        private Button _btnClearRules;
        private Button _btnResetDefault;
        private Button _btnSaveRules;
        private Button _btnLoadRules;
        private Button _btnRun;
        private ProgressBar _progressBar;
        private TextBlock _txtStatus;
        private TextBlock _txtRulesBadge;

        /// <summary>
        /// initialMode only chooses which mode radio starts checked; the scope always starts on the
        /// active view.
        /// </summary>
        public AutoJoinWindow(UIDocument uidoc, AutoJoinInitialMode initialMode = AutoJoinInitialMode.AutoJoin)
        {
            _uidoc = uidoc;
            
            // 加载持久化的规则或默认规则
            var savedRules = AutoJoinRuleStorage.LoadOrDefaultRules();
            // A null result from storage falls back to the service's built-in defaults; an empty
            // list is kept as it is and gives an empty grid.
            _rules = new ObservableCollection<JoinRuleItem>(
                savedRules ?? AutoJoinService.GetDefaultRules()
            );

            // Controls must exist before LoadStats and UpdateRuleBadge run, since both write into
            // the status text and the badge; their null checks would otherwise make them silently
            // do nothing.
            InitializeWindow(initialMode);
            LoadStats();
            UpdateRuleBadge();
        }

        /// <summary>
        /// Handlers are attached after each radio's IsChecked is set, so building the window raises
        /// no Checked events and triggers no extra scan or restyle.
        /// </summary>
        private void InitializeWindow(AutoJoinInitialMode initialMode)
        {
            Title = ModelUpKeepText.JoinWindowTitle;
            Width = 540;
            Height = 690;
            MinWidth = 460;
            MinHeight = 580;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(248, 250, 252));
            FontFamily = new FontFamily(ModelUpKeepText.FontFamily);
            FontSize = 13;
            Foreground = new SolidColorBrush(Color.FromRgb(15, 23, 42));

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // 标题
            // The star row takes all the height left over by the header and the status bar, so
            // only the middle section scrolls when the window is shrunk toward its 580-pixel
            // minimum height.
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // 内容
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // 状态栏

            // 1. 顶部紧凑标题栏（Premium Header）
            var titleBar = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), // Slate 900
                Padding = new Thickness(18, 16, 18, 16),
                Effect = new DropShadowEffect { Color = Colors.Black, Opacity = 0.15, BlurRadius = 8, ShadowDepth = 2 }
            };
            var txtTitle = new TextBlock
            {
                Text = ModelUpKeepText.JoinWindowTitle,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            titleBar.Child = txtTitle;
            Grid.SetRow(titleBar, 0);
            root.Children.Add(titleBar);

            // 2. 滚动内容区域
            var scrollViewer = new ScrollViewer 
            { 
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(18, 14, 18, 14)
            };
            Grid.SetRow(scrollViewer, 1);
            root.Children.Add(scrollViewer);

            var contentStack = new StackPanel();
            scrollViewer.Content = contentStack;

            // --- 模式选择区 ---
            contentStack.Children.Add(CreateSectionHeader(ModelUpKeepText.JoinModeSectionTitle));
            var modeGrid = new UniformGrid 
            { 
                Columns = 2, 
                Margin = new Thickness(0, 0, 0, 14) 
            };
            // One mode radio starts checked because initialMode is compared against each of the
            // two values in turn.
            _radioAutoJoin = new RadioButton 
            { 
                Content = ModelUpKeepText.JoinAutoMode, 
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(4),
                IsChecked = initialMode == AutoJoinInitialMode.AutoJoin
            };
            _radioBatchUnjoin = new RadioButton 
            { 
                Content = ModelUpKeepText.JoinBatchUnjoinMode, 
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(4),
                IsChecked = initialMode == AutoJoinInitialMode.BatchUnjoin 
            };
            // Only the newly checked radio raises Checked, so one handler per button is enough to
            // keep the run button's text and colour in step with the mode.
            _radioAutoJoin.Checked += (s, e) => UpdateRunButtonStyle();
            _radioBatchUnjoin.Checked += (s, e) => UpdateRunButtonStyle();
            modeGrid.Children.Add(_radioAutoJoin);
            modeGrid.Children.Add(_radioBatchUnjoin);
            contentStack.Children.Add(modeGrid);

            // --- 作用域 ---
            contentStack.Children.Add(CreateSectionHeader(ModelUpKeepText.JoinScopeSectionTitle));
            var scopeGrid = new UniformGrid 
            { 
                Columns = 2, 
                Margin = new Thickness(0, 0, 0, 14) 
            };
            _radioActiveView = new RadioButton 
            { 
                Content = ModelUpKeepText.JoinViewScope, 
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(4),
                IsChecked = true
            };
            _radioSelected = new RadioButton 
            { 
                Content = ModelUpKeepText.JoinSelectionScope, 
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(4)
            };
            // Switching scope rescans the document, so the status line shows the element count for
            // the new scope.
            _radioActiveView.Checked += (s, e) => LoadStats();
            _radioSelected.Checked += (s, e) => LoadStats();
            scopeGrid.Children.Add(_radioActiveView);
            scopeGrid.Children.Add(_radioSelected);
            contentStack.Children.Add(scopeGrid);

            // --- 规则区 ---
            var rulesSectionGrid = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            // A star column for the header and an auto column for the badge push the rule-count
            // badge to the right edge.
            rulesSectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rulesSectionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            
            var txtRulesSection = CreateSectionHeader(ModelUpKeepText.JoinRulesSectionTitle);
            // Cleared because the surrounding grid already supplies the bottom spacing that
            // CreateSectionHeader would add.
            txtRulesSection.Margin = new Thickness(0);
            Grid.SetColumn(txtRulesSection, 0);
            rulesSectionGrid.Children.Add(txtRulesSection);

            // Starts with the empty-badge text, but the constructor's UpdateRuleBadge call
            // replaces it with the real count before the window is shown.
            _txtRulesBadge = new TextBlock
            {
                Text = ModelUpKeepText.JoinRulesBadgeEmpty,
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(37, 99, 235)), // Blue 600
                Background = new SolidColorBrush(Color.FromRgb(239, 246, 255)), // Blue 50
                Padding = new Thickness(6, 2, 6, 2)
            };
            var badgeBorder = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromRgb(239, 246, 255)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(191, 219, 254)),
                BorderThickness = new Thickness(1),
                Child = _txtRulesBadge
            };
            Grid.SetColumn(badgeBorder, 1);
            rulesSectionGrid.Children.Add(badgeBorder);
            contentStack.Children.Add(rulesSectionGrid);

            var rulesToolbar = new WrapPanel 
            { 
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 2, 0, 8)
            };
            // Button colours are hex strings parsed by CreateStyledButton; export and import share
            // the same green.
            _btnAddRule = CreateStyledButton(ModelUpKeepText.JoinAddRuleButton, "#4F46E5");
            _btnAddRule.Click += (s, e) => AddRule();
            rulesToolbar.Children.Add(_btnAddRule);

            _btnDeleteRule = CreateStyledButton(ModelUpKeepText.JoinDeleteRuleButton, "#DC2626");
            _btnDeleteRule.Click += (s, e) => DeleteRule();
            rulesToolbar.Children.Add(_btnDeleteRule);

            _btnClearRules = CreateStyledButton(ModelUpKeepText.JoinClearRulesButton, "#64748B");
            _btnClearRules.Click += (s, e) => ClearRules();
            rulesToolbar.Children.Add(_btnClearRules);

            _btnResetDefault = CreateStyledButton(ModelUpKeepText.JoinRestoreRulesButton, "#0D9488");
            _btnResetDefault.Click += (s, e) => LoadDefaultRules();
            rulesToolbar.Children.Add(_btnResetDefault);

            _btnSaveRules = CreateStyledButton(ModelUpKeepText.JoinExportRulesButton, "#059669");
            _btnSaveRules.Click += (s, e) => SaveRules();
            rulesToolbar.Children.Add(_btnSaveRules);

            _btnLoadRules = CreateStyledButton(ModelUpKeepText.JoinImportRulesButton, "#059669");
            _btnLoadRules.Click += (s, e) => LoadRulesFromFile();
            rulesToolbar.Children.Add(_btnLoadRules);

            contentStack.Children.Add(rulesToolbar);

            // Rows can only be added or removed through the toolbar buttons, because built-in row
            // adding and deleting are off; that keeps every add and delete going through the
            // handlers that persist the list. Extended selection lets DeleteRule remove several
            // rows at once.
            _rulesGrid = new DataGrid
            {
                ItemsSource = _rules,
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                Height = 175,
                BorderBrush = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                BorderThickness = new Thickness(1),
                Background = Brushes.White,
                RowBackground = Brushes.White,
                AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(248, 250, 252)),
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                SelectionMode = DataGridSelectionMode.Extended,
                Margin = new Thickness(0, 0, 0, 18),
                RowHeaderWidth = 0
            };

            // Each cell offers AutoJoinService.SupportedCategories, shows an item's DisplayName and
            // writes its Category into the rule's PrimaryCategory. PropertyChanged pushes the value
            // as soon as the selection changes instead of waiting for the row edit to commit.
            // These edits are not persisted until an auto-join run or another rule button saves
            // the list.
            var primaryColumn = new DataGridComboBoxColumn
            {
                Header = ModelUpKeepText.JoinPrimaryColumn,
                SelectedValueBinding = new Binding("PrimaryCategory") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                SelectedValuePath = "Category",
                DisplayMemberPath = "DisplayName",
                ItemsSource = AutoJoinService.SupportedCategories,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            };
            _rulesGrid.Columns.Add(primaryColumn);

            // Bound to SecondaryCategory, otherwise the same as the primary column; both columns
            // draw on one category source and nothing stops a rule from pairing a category with
            // itself.
            var secondaryColumn = new DataGridComboBoxColumn
            {
                Header = ModelUpKeepText.JoinSecondaryColumn,
                SelectedValueBinding = new Binding("SecondaryCategory") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                SelectedValuePath = "Category",
                DisplayMemberPath = "DisplayName",
                ItemsSource = AutoJoinService.SupportedCategories,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            };
            _rulesGrid.Columns.Add(secondaryColumn);

            contentStack.Children.Add(_rulesGrid);

            // 主操作按钮
            _btnRun = new Button
            {
                Content = ModelUpKeepText.JoinRunButton,
                Height = 46,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 15,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Effect = new DropShadowEffect { Color = Colors.Black, Opacity = 0.15, BlurRadius = 4, ShadowDepth = 1 }
            };
            // The placeholder content and the missing background are filled in from the checked
            // mode by UpdateRunButtonStyle, called at the end of InitializeWindow.
            _btnRun.Click += BtnRun_Click;
            contentStack.Children.Add(_btnRun);

            // 3. 底部状态与进度条栏
            var statusBar = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 10, 16, 10)
            };
            var statusStack = new StackPanel();
            
            // The bar runs from 0 to 100; a run sets it to 5 at the start, scales callback
            // fractions onto it and leaves it at 100 after success.
            _progressBar = new ProgressBar
            {
                Height = 6,
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Margin = new Thickness(0, 0, 0, 6),
                Foreground = new SolidColorBrush(Color.FromRgb(37, 99, 235)), // Blue 600
                BorderThickness = new Thickness(0)
            };
            statusStack.Children.Add(_progressBar);

            _txtStatus = new TextBlock
            {
                Text = ModelUpKeepText.CommonReady,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139))
            };
            statusStack.Children.Add(_txtStatus);

            statusBar.Child = statusStack;
            Grid.SetRow(statusBar, 2);
            root.Children.Add(statusBar);

            Content = root;
            // Must run after _btnRun exists; the guard inside returns early on any earlier call.
            UpdateRunButtonStyle();
        }

        /// <summary>
        /// Upper-cases the text with the current culture's rules before display.
        /// </summary>
        private TextBlock CreateSectionHeader(string text)
        {
            return new TextBlock
            {
                Text = text.ToUpper(),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139)), // Slate 500
                Margin = new Thickness(0, 0, 0, 6)
            };
        }

        /// <summary>
        /// ConvertFromString returns object, hence the cast; a string it cannot parse would throw,
        /// so callers pass fixed "#RRGGBB" values.
        /// </summary>
        private Button CreateStyledButton(string content, string hexColor)
        {
            var color = (Color)ColorConverter.ConvertFromString(hexColor);
            return new Button
            {
                Content = content,
                Height = 26,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 0, 6, 6),
                Background = new SolidColorBrush(color),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
        }

        /// <summary>
        /// Anything other than a checked auto-join radio, including both radios unchecked, gets the
        /// unjoin label and the red background, the same way BtnRun_Click picks the unjoin branch.
        /// </summary>
        private void UpdateRunButtonStyle()
        {
            if (_btnRun == null) return;
            if (_radioAutoJoin.IsChecked == true)
            {
                _btnRun.Content = ModelUpKeepText.JoinRunAutoButton;
                _btnRun.Background = new SolidColorBrush(Color.FromRgb(37, 99, 235)); // Blue 600
            }
            else
            {
                _btnRun.Content = ModelUpKeepText.JoinRunUnjoinButton;
                _btnRun.Background = new SolidColorBrush(Color.FromRgb(220, 38, 38)); // Red 600
            }
        }

        /// <summary>
        /// Reads the count from _rules, so it must be called after every change to the list; the
        /// grid updates itself but the badge does not. For example, after three adds to an empty
        /// list the badge format receives 3.
        /// </summary>
        private void UpdateRuleBadge()
        {
            if (_txtRulesBadge != null)
            {
                _txtRulesBadge.Text = string.Format(ModelUpKeepText.JoinRulesBadgeFormat, _rules.Count);
            }
        }

        /// <summary>
        /// New rows start as an enabled StructuralFraming-to-Walls rule, and there is no duplicate
        /// check, so pressing Add twice gives two identical rules. Selecting and scrolling to the
        /// new row shows where it landed when the list is longer than the grid's 175-pixel height.
        /// </summary>
        private void AddRule()
        {
            var newRule = new JoinRuleItem
            {
                PrimaryCategory = JoinCategory.StructuralFraming,
                SecondaryCategory = JoinCategory.Walls,
                IsEnabled = true
            };
            _rules.Add(newRule);
            UpdateRuleBadge();
            
            // 自动选定并定位到新添加的规则行，提升用户反馈感
            _rulesGrid.SelectedItem = newRule;
            _rulesGrid.ScrollIntoView(newRule);
            
            // Saved immediately, so the rule survives if the window is closed without running.
            AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());
            _txtStatus.Text = ModelUpKeepText.JoinRuleAdded;
        }

        /// <summary>
        /// Removes every selected row, or the single SelectedItem when the multi-selection is
        /// empty, and tells the user when nothing is selected.
        /// </summary>
        private void DeleteRule()
        {
            // Copied into a list first because removing items from _rules also changes
            // SelectedItems, which would break enumerating it directly.
            var selectedRules = _rulesGrid.SelectedItems.OfType<JoinRuleItem>().ToList();
            if (selectedRules.Count == 0)
            {
                var selected = _rulesGrid.SelectedItem as JoinRuleItem;
                if (selected != null) selectedRules.Add(selected);
            }

            if (selectedRules.Count == 0)
            {
                MessageBox.Show(this, ModelUpKeepText.JoinSelectRuleFirst, ModelUpKeepText.CommonTipTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            foreach (var item in selectedRules)
            {
                _rules.Remove(item);
            }
            UpdateRuleBadge();
            AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());
            // For example, deleting two selected rows passes 2 into the format string.
            _txtStatus.Text = string.Format(ModelUpKeepText.JoinDeletedRulesFormat, selectedRules.Count);
        }

        private void ClearRules()
        {
            // An empty list returns without asking for confirmation or touching storage.
            if (_rules.Count == 0) return;
            var result = MessageBox.Show(this, ModelUpKeepText.JoinConfirmClearRules, ModelUpKeepText.JoinConfirmClearTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _rules.Clear();
                UpdateRuleBadge();
                AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());
                _txtStatus.Text = ModelUpKeepText.JoinClearedRules;
            }
        }

        /// <summary>
        /// Replaces the list with the service's defaults without confirmation; the collection is
        /// cleared and refilled rather than reassigned, so the grid binding stays intact.
        /// </summary>
        private void LoadDefaultRules()
        {
            _rules.Clear();
            var defaults = AutoJoinService.GetDefaultRules();
            foreach (var r in defaults) _rules.Add(r);
            UpdateRuleBadge();
            AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());
            _txtStatus.Text = ModelUpKeepText.JoinRestoredDefaultRules;
        }

        /// <summary>
        /// Writes the current list to a file the user chooses and leaves the stored default rules
        /// unchanged. An empty list is refused with a warning before any dialog opens.
        /// </summary>
        private void SaveRules()
        {
            if (_rules.Count == 0)
            {
                MessageBox.Show(this, ModelUpKeepText.JoinNoRulesExport, ModelUpKeepText.CommonTipTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var saveDialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = ModelUpKeepText.JoinExportDialogTitle,
                Filter = ModelUpKeepText.JoinRuleFileFilter,
                FileName = ModelUpKeepText.JoinExportDefaultFileName
            };

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Write errors are caught and shown, so a failed export leaves the window and the
                // rules as they were.
                try
                {
                    AutoJoinRuleStorage.SaveRules(_rules.ToList(), saveDialog.FileName);
                    MessageBox.Show(this, ModelUpKeepText.JoinExportSuccessPrefix + saveDialog.FileName, ModelUpKeepText.CommonTipTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    _txtStatus.Text = ModelUpKeepText.JoinExportedRules;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ModelUpKeepText.JoinExportFailPrefix + ex.Message, ModelUpKeepText.JoinExportErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Replaces the list only when the file yields at least one rule. A null or empty result,
        /// or an exception from LoadRules, leaves the current rules and the stored defaults
        /// untouched.
        /// </summary>
        private void LoadRulesFromFile()
        {
            var openDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = ModelUpKeepText.JoinImportDialogTitle,
                Filter = ModelUpKeepText.JoinRuleFileFilter
            };

            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var imported = AutoJoinRuleStorage.LoadRules(openDialog.FileName);
                    if (imported != null && imported.Count > 0)
                    {
                        _rules.Clear();
                        foreach (var r in imported) _rules.Add(r);
                        UpdateRuleBadge();
                        // Imported rules become the new stored defaults, so they are loaded the
                        // next time the window opens.
                        AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());
                        MessageBox.Show(this, string.Format(ModelUpKeepText.JoinImportLoadedFormat, imported.Count), ModelUpKeepText.JoinImportSuccessTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        _txtStatus.Text = string.Format(ModelUpKeepText.JoinImportedRuleCountFormat, imported.Count);
                    }
                    else
                    {
                        MessageBox.Show(this, ModelUpKeepText.JoinImportEmpty, ModelUpKeepText.JoinImportSuccessTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ModelUpKeepText.JoinImportFailPrefix + ex.Message, ModelUpKeepText.JoinImportFailTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The null check lets this be called before the scope radios exist; anything but a checked
        /// selection radio means the active view.
        /// </summary>
        private AutoJoinScopeMode GetSelectedScope()
        {
            return _radioSelected != null && _radioSelected.IsChecked == true ? AutoJoinScopeMode.SelectedElements : AutoJoinScopeMode.ActiveView;
        }

        /// <summary>
        /// Counts the elements in the chosen scope through the service and shows the total. Any
        /// exception only resets the status to the ready text, so a failed scan never blocks the
        /// window. Called from the constructor, on scope change and after every run.
        /// </summary>
        private void LoadStats()
        {
            try
            {
                var scope = GetSelectedScope();
                var elementsByCategory = AutoJoinService.CollectElementsByCategory(_uidoc, scope);
                int total = AutoJoinService.CountElements(elementsByCategory);

                if (_txtStatus != null)
                {
                    _txtStatus.Text = string.Format(ModelUpKeepText.JoinScanReadyFormat, total);
                }
            }
            catch
            {
                if (_txtStatus != null) _txtStatus.Text = ModelUpKeepText.CommonReady;
            }
        }

        /// <summary>
        /// Rules are passed as a new list, so later changes to the collection do not alter the list
        /// a run holds, though the JoinRuleItem objects themselves are shared. Order switching and
        /// fast filtering are always on, since the window has no control for them.
        /// </summary>
        private AutoJoinOptions BuildOptions()
        {
            return new AutoJoinOptions
            {
                ScopeMode = GetSelectedScope(),
                SwitchOrderIfJoined = true,
                UseFastFilter = true,
                Rules = _rules.ToList()
            };
        }

        /// <summary>
        /// Disables every input that could change rules, mode or scope while a run is in progress;
        /// both run methods undo it in their finally blocks.
        /// </summary>
        private void SetUiLocking(bool isLocked)
        {
            _btnRun.IsEnabled = !isLocked;
            _rulesGrid.IsEnabled = !isLocked;
            _radioAutoJoin.IsEnabled = !isLocked;
            _radioBatchUnjoin.IsEnabled = !isLocked;
            _radioActiveView.IsEnabled = !isLocked;
            _radioSelected.IsEnabled = !isLocked;
            _btnAddRule.IsEnabled = !isLocked;
            _btnDeleteRule.IsEnabled = !isLocked;
            _btnClearRules.IsEnabled = !isLocked;
            _btnResetDefault.IsEnabled = !isLocked;
            _btnSaveRules.IsEnabled = !isLocked;
            _btnLoadRules.IsEnabled = !isLocked;
        }

        /// <summary>
        /// The mode is read at click time, so whichever radio is checked then decides which run
        /// starts.
        /// </summary>
        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            if (_radioAutoJoin.IsChecked == true)
            {
                RunAutoJoin();
            }
            else
            {
                RunBatchUnjoin();
            }
        }

        /// <summary>
        /// Refuses to start with no rules, then saves the rules so that edits made in grid cells
        /// are persisted before the service runs.
        /// </summary>
        private void RunAutoJoin()
        {
            if (_rules.Count == 0)
            {
                MessageBox.Show(this, ModelUpKeepText.JoinNoRulesExport, ModelUpKeepText.CommonTipTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var options = BuildOptions();
            AutoJoinRuleStorage.SaveDefaultRules(_rules.ToList());

            SetUiLocking(true);
            _progressBar.Value = 5;
            _txtStatus.Text = ModelUpKeepText.JoinStatusRunning;

            try
            {
                // The callback's progress is treated as a fraction: 0.4 becomes 40 on the 0–100
                // bar. Dispatcher.Invoke runs the update on the window's thread, whichever thread
                // raises the callback.
                var stats = AutoJoinService.ExecuteAutoJoin(_uidoc, options, (progress, msg) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _progressBar.Value = progress * 100;
                        _txtStatus.Text = msg;
                    });
                });

                _progressBar.Value = 100;
                // Milliseconds are divided by 1000.0 to give fractional seconds; for example, 2350
                // ms shows as 2.35.
                _txtStatus.Text = string.Format(ModelUpKeepText.JoinStatusCompleteFormat, stats.ElapsedMilliseconds / 1000.0, stats.JoinedCount);
                // The scope is formatted from the enum value, so it appears as the member name,
                // such as ActiveView.
                string summary = string.Format(ModelUpKeepText.JoinCompletionSummaryFormat,
                    options.ScopeMode, stats.TotalScanned, stats.JoinedCount, stats.OrderSwitchedCount, stats.FailedCount,
                    stats.ElapsedMilliseconds / 1000.0);
                // The dialog is modal, so the completion text stays on the status line until it
                // closes; LoadStats in the finally block then replaces that text with the
                // rescanned count.
                MessageBox.Show(this, summary, ModelUpKeepText.JoinCompleteTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The failure text also goes to the status line, but LoadStats in finally
                // overwrites it after the dialog is dismissed; the progress bar keeps its last
                // value.
                MessageBox.Show(this, ModelUpKeepText.JoinExecutionFailPrefix + ex.Message, ModelUpKeepText.CommonErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                _txtStatus.Text = ModelUpKeepText.JoinExecutionFailPrefix + ex.Message;
            }
            finally
            {
                // Runs on both success and failure, so the window is never left locked, and the
                // rescan refreshes the count after elements have changed.
                SetUiLocking(false);
                LoadStats();
            }
        }

        /// <summary>
        /// Follows the same lock, progress, summary and unlock sequence as RunAutoJoin, but it
        /// neither checks that rules exist nor saves them before calling the service.
        /// </summary>
        private void RunBatchUnjoin()
        {
            var options = BuildOptions();
            SetUiLocking(true);
            _progressBar.Value = 5;
            _txtStatus.Text = ModelUpKeepText.JoinStatusUnjoinRunning;

            try
            {
                // Progress is handled as in the auto-join run: fractions are scaled by 100 and
                // marshalled through the dispatcher.
                var stats = AutoJoinService.ExecuteAutoUnjoin(_uidoc, options, (progress, msg) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _progressBar.Value = progress * 100;
                        _txtStatus.Text = msg;
                    });
                });

                _progressBar.Value = 100;
                _txtStatus.Text = string.Format(ModelUpKeepText.JoinStatusUnjoinCompleteFormat, stats.ElapsedMilliseconds / 1000.0, stats.UnjoinedCount);
                // Reports scope, scanned count, unjoined count and seconds; this summary has no
                // order-switch or failure counts.
                string summary = string.Format(ModelUpKeepText.JoinUnjoinSummaryFormat, options.ScopeMode, stats.TotalScanned, stats.UnjoinedCount, stats.ElapsedMilliseconds / 1000.0);
                MessageBox.Show(this, summary, ModelUpKeepText.JoinUnjoinCompleteTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ModelUpKeepText.JoinExecutionFailPrefix + ex.Message, ModelUpKeepText.CommonErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                _txtStatus.Text = ModelUpKeepText.JoinExecutionFailPrefix + ex.Message;
            }
            finally
            {
                SetUiLocking(false);
                LoadStats();
            }
        }
    }
}
