/*
 * Builds a two-tab WPF window in code and drives batch renaming of Revit elements and sheets
 * through BatchRenamer. Each tab keeps a full list loaded from the document and a filtered
 * ObservableCollection bound to its DataGrid. Search text rebuilds the visible list, and every
 * option change builds a fresh options object and hands the visible rows to a BatchRenamer preview
 * call. The status bar and the apply button follow the counts of selected rows and of selected
 * rows that carry a conflict. Applying checks those counts again, passes the visible rows to an
 * execute call, reports the result and reloads from the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Sorting;

namespace CYSAREX
{
    /// <summary>
    /// Holds all state in private fields instead of bindings to a view model, and creates every
    /// control in code, so each control field below stays null until InitializeModernUI has run.
    /// </summary>
    public class BatchRenameMasterWindow : Window
    {
        /// <summary>
        /// Only its Document is used; it is passed to every collect, preview and execute call, so
        /// both tabs work on the same model.
        /// </summary>
        private readonly Autodesk.Revit.UI.UIDocument _uidoc;

        // Thành phần giao diện Tab
        private TabControl _tabControl;

        // =========================================================================
        // TAB 1: ĐỔI TÊN TỔNG HỢP (GENERAL RENAME)
        // =========================================================================
        private ObservableCollection<GeneralRenameItem> _genItems;
        /// <summary>
        /// Its SelectedIndex is cast straight to GeneralRenameTarget wherever the target is read,
        /// so the order of the items added to it must stay in step with the numeric values of that
        /// enum.
        /// </summary>
        private ComboBox _cbGenTarget;
        /// <summary>
        /// Holds plain strings whose choices depend on the target; the selected string itself, or
        /// null when nothing is selected, is what goes to CollectRenameItems.
        /// </summary>
        private ComboBox _cbGenSubFilter;
        private TextBox _tbGenSearch;
        private TextBox _tbGenFind, _tbGenReplace;
        private CheckBox _chkGenMatchCase;
        private TextBox _tbGenPrefix, _tbGenSuffix;
        /// <summary>
        /// Index 0 to 3 maps to None, UpperCase, LowerCase and TitleCase in AutoPreviewGeneral; any
        /// other index, including -1, leaves None.
        /// </summary>
        private ComboBox _cbGenCase;
        private TextBox _tbGenRemoveText;
        /// <summary>
        /// Free text that is parsed as an int on every preview, with non-numeric text counting as
        /// 0.
        /// </summary>
        private TextBox _tbGenTrimStart, _tbGenTrimEnd;
        private CheckBox _chkGenTrimSpace;
        private DataGrid _gridGen;
        private TextBlock _tbGenStatusSummary;
        private Button _btnGenApply;
        /// <summary>
        /// Everything the last reload returned for the current target and sub-filter. _genItems is
        /// rebuilt from it on every search change and holds the same item instances, so a change to
        /// a row's IsSelected or DisplayIndex is seen through both lists.
        /// </summary>
        private List<GeneralRenameItem> _allLoadedGenElements = new List<GeneralRenameItem>();
        // Set while select-all ticks the rows of either tab, so the preview runs once at its end
        // rather than once per row.
        private bool _selectingAll;

        // =========================================================================
        // TAB 2: ĐÁNH SỐ LẠI BẢN VẼ & ĐỔI TÊN (SHEET NUMBERING)
        // =========================================================================
        private ObservableCollection<SheetRenameItem> _sheetItems;
        private TextBox _tbSheetSearch;
        private CheckBox _chkSheetRenumber;
        private TextBox _tbSheetPrefix, _tbSheetStart, _tbSheetStep;
        /// <summary>
        /// The index picks the zero pattern in AutoPreviewSheets: 0 to 3 give one to four zeros,
        /// and no selection keeps three.
        /// </summary>
        private ComboBox _cbSheetPadding;
        private TextBox _tbSheetSuffix;
        private CheckBox _chkSheetRenameName;
        private TextBox _tbSheetFind, _tbSheetReplace;
        private CheckBox _chkSheetMatchCase;
        private TextBox _tbSheetNameRemoveText;
        private TextBox _tbSheetNamePrefix, _tbSheetNameSuffix;
        /// <summary>
        /// Uses the same index-to-TextCaseMode mapping as _cbGenCase, read in AutoPreviewSheets.
        /// </summary>
        private ComboBox _cbSheetCase;
        private DataGrid _gridSheet;
        private TextBlock _tbSheetStatusSummary;
        private Button _btnSheetApply;
        /// <summary>
        /// Sheets as last loaded, in the order the collect call returned them. Moves and sorts only
        /// reorder _sheetItems, so any later search change rebuilds the grid in this stored order
        /// and drops a manual arrangement.
        /// </summary>
        private List<SheetRenameItem> _allLoadedSheets = new List<SheetRenameItem>();

        /// <summary>
        /// The UI must be built before either reload, because both reload paths read combo boxes
        /// and text boxes and end by writing to the status text blocks and apply buttons. The two
        /// loads do not depend on each other.
        /// </summary>
        public BatchRenameMasterWindow(Autodesk.Revit.UI.UIDocument uidoc)
        {
            _uidoc = uidoc;
            _genItems = new ObservableCollection<GeneralRenameItem>();
            _sheetItems = new ObservableCollection<SheetRenameItem>();

            InitializeModernUI();
            
            // At this point _cbGenSubFilter has no items, because the target's SelectedIndex was
            // set before its SelectionChanged handler was attached, so this first load passes a
            // null sub-filter string.
            ReloadGeneralElements();
            ReloadSheetElements();
        }

        /// <summary>
        /// Sets the window's size limits, centring and font, then a two-row root grid: a fixed
        /// 68-pixel header band and a star row that holds the tab control. Both tab contents are
        /// built eagerly inside the TabItem initializers, and that is what assigns every control
        /// field used later.
        /// </summary>
        private void InitializeModernUI()
        {
            Title = "Công Cụ Quản Lý Đổi Tên & Đánh Số - CYSAREX Tool";
            Width = 1160;
            Height = 750;
            MinWidth = 980;
            MinHeight = 620;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));
            FontFamily = new FontFamily("Segoe UI");

            // Bao bọc tổng thể
            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            this.Content = rootGrid;

            // 1. Title Bar
            var titleBorder = new Border
            {
                Background = new LinearGradientBrush(
                    Color.FromRgb(16, 42, 69),
                    Color.FromRgb(24, 119, 202), new Point(0, 0), new Point(1, 1)),
                Padding = new Thickness(20, 10, 20, 10)
            };
            Grid.SetRow(titleBorder, 0);

            var titleGrid = new Grid();
            // The star column takes the title text and leaves the auto-sized column on the right
            // for the badge.
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            titleStack.Children.Add(new TextBlock
            {
                Text = "QUẢN LÝ ĐỔI TÊN & ĐÁNH SỐ BẢN VẼ CHUYÊN NGHIỆP",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            });
            titleStack.Children.Add(new TextBlock
            {
                Text = "Quản trị tên đối tượng Revit tổng hợp và tự động đánh số mặt bằng, mặt cắt, mặt đứng theo Scope Box",
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(215, 255, 255, 255)),
                Margin = new Thickness(0, 2, 0, 0)
            });
            titleGrid.Children.Add(titleStack);

            // A semi-transparent white pill placed in the auto column, so the header text never
            // runs underneath it.
            var versionBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(45, 255, 255, 255)),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12, 4, 12, 4),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(versionBorder, 1);
            var lblVersion = new TextBlock
            {
                Text = "CYSAREX 2026",
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                FontSize = 11
            };
            versionBorder.Child = lblVersion;
            titleGrid.Children.Add(versionBorder);
            titleBorder.Child = titleGrid;
            rootGrid.Children.Add(titleBorder);

            // 2. Main TabControl
            _tabControl = new TabControl
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(10, 8, 10, 10)
            };
            // Row 1 is the star row, so the tabs take all the height below the header.
            Grid.SetRow(_tabControl, 1);

            // Tab 1
            var tab1 = new TabItem
            {
                Header = "🛠️ ĐỔI TÊN TỔNG HỢP (General Rename)",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Content = CreateGeneralTabContent()
            };

            // Tab 2
            var tab2 = new TabItem
            {
                Header = "📄 ĐÁNH SỐ BẢN VẼ & TÊN BẢN VẼ (Sheet Numbering)",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Content = CreateSheetTabContent()
            };

            // Tab order is fixed here: the general rename tab comes first and sheet numbering
            // second.
            _tabControl.Items.Add(tab1);
            _tabControl.Items.Add(tab2);
            rootGrid.Children.Add(_tabControl);
        }

        // =========================================================================
        // XÂY DỰNG TAB 1 CHI TIẾT: ĐỔI TÊN TỔNG HỢP
        // =========================================================================
        private UIElement CreateGeneralTabContent()
        {
            // Builds the general tab: a star work row over a fixed 50-pixel bar, with the work row
            // split into a 350-pixel options column and a star preview column. Text boxes, check
            // boxes and the case combo call AutoPreviewGeneral. The search box calls
            // FilterGeneralItems, the sub-filter reloads from the document, and the target combo
            // rebuilds the sub-filter before reloading.
            var mainGrid = new Grid { Margin = new Thickness(6, 10, 6, 6) };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var workSplitGrid = new Grid();
            workSplitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(350) });
            workSplitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(workSplitGrid, 0);

            // ----------------------------------
            // CỘT THAM SỐ BÊN TRÁI (General)
            // ----------------------------------
            var scrollLeft = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 0, 12, 0) };
            var stackLeft = new StackPanel();
            scrollLeft.Content = stackLeft;

            // Đối tượng Revit cần quét
            var cardTarget = CreateCard("① Đối tượng Revit & Phạm vi lọc (Scope)");
            var stackTarget = new StackPanel();
            var lblGenTarget = new TextBlock { Text = "Chọn loại đối tượng thao tác:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4), FontSize = 12 };
            // Six entries; every method that casts SelectedIndex to GeneralRenameTarget relies on
            // this order.
            _cbGenTarget = new ComboBox { Height = 28, Margin = new Thickness(0, 0, 0, 8), FontSize = 12 };
            _cbGenTarget.Items.Add("Họ Đối tượng Revit (Families)");
            _cbGenTarget.Items.Add("Kiểu Đối tượng Revit (Family Types)");
            _cbGenTarget.Items.Add("Bản vẽ & Views Model (Drafting, Plans, 3D, Elevations)");
            _cbGenTarget.Items.Add("Tầng (Levels)");
            _cbGenTarget.Items.Add("Trục lưới (Grids)");
            _cbGenTarget.Items.Add("Phòng (Rooms)");
            // The index is set before the handler is attached, so no SelectionChanged reaches
            // OnGenTargetChanged while the window is being built.
            _cbGenTarget.SelectedIndex = 0;
            _cbGenTarget.SelectionChanged += (s, e) => OnGenTargetChanged();

            var lblGenSubFilter = new TextBlock { Text = "Lọc con (Device, Plan Project123...):", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4), FontSize = 11 };
            _cbGenSubFilter = new ComboBox { Height = 26, Margin = new Thickness(0, 0, 0, 8), FontSize = 11.5 };
            // A sub-filter change goes back to the document instead of filtering the loaded list,
            // because the sub-filter string is part of what CollectRenameItems is asked for.
            _cbGenSubFilter.SelectionChanged += (s, e) => ReloadGeneralElements();

            var lblGenSearch = new TextBlock { Text = "Lọc từ khóa tên đối tượng cũ:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4), FontSize = 11 };
            _tbGenSearch = new TextBox { Height = 26, FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(4, 0, 4, 0) };
            // The keyword only narrows the list that is already loaded; no document query runs
            // while the user types.
            _tbGenSearch.TextChanged += (s, e) => FilterGeneralItems();

            stackTarget.Children.Add(lblGenTarget);
            stackTarget.Children.Add(_cbGenTarget);
            stackTarget.Children.Add(lblGenSubFilter);
            stackTarget.Children.Add(_cbGenSubFilter);
            stackTarget.Children.Add(lblGenSearch);
            stackTarget.Children.Add(_tbGenSearch);
            ((StackPanel)cardTarget.Child).Children.Add(stackTarget);
            stackLeft.Children.Add(cardTarget);

            // Thay thế chuỗi (Replace)
            var cardFindReplace = CreateCard("② Thay thế chuỗi ký tự (Find & Replace)");
            var stackFind = new StackPanel();
            // Three columns: two equal star columns for the paired inputs with a fixed 8-pixel gap
            // between them. The panels are placed in columns 0 and 2, and the same layout repeats
            // for every input pair in both tabs.
            var gridFindInputs = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridFindInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridFindInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridFindInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlFind = new StackPanel();
            pnlFind.Children.Add(new TextBlock { Text = "Tìm chuỗi (Old):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbGenFind = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenFind.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlFind.Children.Add(_tbGenFind);
            Grid.SetColumn(pnlFind, 0);

            var pnlReplace = new StackPanel();
            pnlReplace.Children.Add(new TextBlock { Text = "Thay bằng (New):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbGenReplace = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenReplace.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlReplace.Children.Add(_tbGenReplace);
            Grid.SetColumn(pnlReplace, 2);

            gridFindInputs.Children.Add(pnlFind);
            gridFindInputs.Children.Add(pnlReplace);

            _chkGenMatchCase = new CheckBox { Content = "Phân biệt HOA/thường", Margin = new Thickness(0, 0, 0, 2), FontSize = 11 };
            // Check boxes use Click, which is raised by user interaction and not by setting
            // IsChecked in code, so the initial IsChecked values trigger no preview.
            _chkGenMatchCase.Click += (s, e) => AutoPreviewGeneral();

            stackFind.Children.Add(gridFindInputs);
            stackFind.Children.Add(_chkGenMatchCase);
            ((StackPanel)cardFindReplace.Child).Children.Add(stackFind);
            stackLeft.Children.Add(cardFindReplace);

            // Prefix & Suffix
            var cardPrefixSuffix = CreateCard("③ Chèn chuỗi Tiền tố & Hậu tố (Prefix & Suffix)");
            var stackPrefix = new StackPanel();
            var gridPrefixInputs = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            gridPrefixInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridPrefixInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridPrefixInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlPrefix = new StackPanel();
            pnlPrefix.Children.Add(new TextBlock { Text = "Tiền tố (Inserted Prefix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbGenPrefix = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenPrefix.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlPrefix.Children.Add(_tbGenPrefix);
            Grid.SetColumn(pnlPrefix, 0);

            var pnlSuffix = new StackPanel();
            pnlSuffix.Children.Add(new TextBlock { Text = "Hậu tố (Inserted Suffix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbGenSuffix = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenSuffix.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlSuffix.Children.Add(_tbGenSuffix);
            Grid.SetColumn(pnlSuffix, 2);

            gridPrefixInputs.Children.Add(pnlPrefix);
            gridPrefixInputs.Children.Add(pnlSuffix);
            stackPrefix.Children.Add(gridPrefixInputs);
            ((StackPanel)cardPrefixSuffix.Child).Children.Add(stackPrefix);
            stackLeft.Children.Add(cardPrefixSuffix);

            // Chuyển đổi dạng Casing
            var cardCasing = CreateCard("④ Chuyển đổi chữ cái (Text Case)");
            var stackCase = new StackPanel();
            _cbGenCase = new ComboBox { Height = 26, Margin = new Thickness(0, 0, 0, 4), FontSize = 11.5 };
            _cbGenCase.Items.Add("Giữ nguyên chữ gốc (No Change)");
            _cbGenCase.Items.Add("Viết HOA toàn bộ (UPPERCASE)");
            _cbGenCase.Items.Add("viết thường toàn bộ (lowercase)");
            _cbGenCase.Items.Add("Viết Hoa Chữ Cái Đầu (Title Case)");
            _cbGenCase.SelectedIndex = 0;
            _cbGenCase.SelectionChanged += (s, e) => AutoPreviewGeneral();
            stackCase.Children.Add(_cbGenCase);
            ((StackPanel)cardCasing.Child).Children.Add(stackCase);
            stackLeft.Children.Add(cardCasing);

            // Cắt chuỗi
            var cardTrim = CreateCard("⑤ Xóa chuỗi ký tự & Khoảng trắng (Trim & Remove)");
            var stackTrim = new StackPanel();
            var lblRemoveText = new TextBlock { Text = "Xóa các chuỗi chỉ định (Remove Text):", FontSize = 11, FontWeight = FontWeights.SemiBold };
            _tbGenRemoveText = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 6), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenRemoveText.TextChanged += (s, e) => AutoPreviewGeneral();
            stackTrim.Children.Add(lblRemoveText);
            stackTrim.Children.Add(_tbGenRemoveText);

            var gridTrimInputs = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridTrimInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTrimInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridTrimInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlTrimStart = new StackPanel();
            pnlTrimStart.Children.Add(new TextBlock { Text = "Xóa ký tự đầu (Trim Start):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            // The trim boxes start at "0", so the first preview removes nothing from either end of
            // a name.
            _tbGenTrimStart = new TextBox { Text = "0", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenTrimStart.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlTrimStart.Children.Add(_tbGenTrimStart);
            Grid.SetColumn(pnlTrimStart, 0);

            var pnlTrimEnd = new StackPanel();
            pnlTrimEnd.Children.Add(new TextBlock { Text = "Xóa ký tự cuối (Trim End):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbGenTrimEnd = new TextBox { Text = "0", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbGenTrimEnd.TextChanged += (s, e) => AutoPreviewGeneral();
            pnlTrimEnd.Children.Add(_tbGenTrimEnd);
            Grid.SetColumn(pnlTrimEnd, 2);

            gridTrimInputs.Children.Add(pnlTrimStart);
            gridTrimInputs.Children.Add(pnlTrimEnd);
            stackTrim.Children.Add(gridTrimInputs);

            // Whitespace tidying is on by default and is sent as TrimExtraWhitespace on every
            // preview.
            _chkGenTrimSpace = new CheckBox { Content = "Xóa khoảng trắng thừa hai đầu & trong chuỗi", IsChecked = true, Margin = new Thickness(0, 0, 0, 2), FontSize = 11 };
            _chkGenTrimSpace.Click += (s, e) => AutoPreviewGeneral();
            stackTrim.Children.Add(_chkGenTrimSpace);
            ((StackPanel)cardTrim.Child).Children.Add(stackTrim);
            stackLeft.Children.Add(cardTrim);

            workSplitGrid.Children.Add(scrollLeft);

            // ----------------------------------
            // CỘT LƯỚI XEM TRƯỚC BÊN PHẢI (General)
            // ----------------------------------
            var rightBorder = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(6), BorderBrush = new SolidColorBrush(Color.FromRgb(220, 224, 230)), BorderThickness = new Thickness(1), Padding = new Thickness(10) };
            Grid.SetColumn(rightBorder, 1);

            var rightGrid = new Grid();
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var toolbarPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            // Select-all and deselect-all act only on visible rows. Rows hidden by the search are
            // not in _genItems and keep their previous IsSelected value.
            var btnGenSelectAll = CreateToolbarButton("☑ Chọn tất cả", 85);
            btnGenSelectAll.Click += (s, e) => SetSelectAllGeneral(true);
            var btnGenDeselectAll = CreateToolbarButton("☐ Bỏ chọn tất cả", 95);
            btnGenDeselectAll.Click += (s, e) => SetSelectAllGeneral(false);

            toolbarPanel.Children.Add(btnGenSelectAll);
            toolbarPanel.Children.Add(btnGenDeselectAll);
            rightGrid.Children.Add(toolbarPanel);

            _gridGen = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Single,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(235, 238, 242)),
                Background = Brushes.White,
                RowHeight = 26,
                FontSize = 12,
                ItemsSource = _genItems
            };
            Grid.SetRow(_gridGen, 1);

            // The checkbox binds TwoWay with the PropertyChanged trigger, so a tick is written to
            // the item at once, and the item's change reruns the preview (see
            // ReloadGeneralElements), so the status counts and apply button follow each tick.
            _gridGen.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = "Chọn",
                Binding = new System.Windows.Data.Binding("IsSelected") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                Width = new DataGridLength(35)
            });
            // STT shows DisplayIndex, the 1-based position assigned when the visible list is
            // built, not an id from the model.
            _gridGen.Columns.Add(new DataGridTextColumn { Header = "STT", Binding = new System.Windows.Data.Binding("DisplayIndex"), IsReadOnly = true, Width = new DataGridLength(45) });
            _gridGen.Columns.Add(new DataGridTextColumn
            {
                Header = "Danh mục / Mã Device",
                Binding = new System.Windows.Data.Binding("CategoryOrType"),
                IsReadOnly = true,
                Width = new DataGridLength(140)
            });
            _gridGen.Columns.Add(new DataGridTextColumn
            {
                Header = "Tên cũ (OldName)",
                Binding = new System.Windows.Data.Binding("OriginalName"),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            _gridGen.Columns.Add(new DataGridTextColumn
            {
                Header = "Tên mới (Xem trước)",
                Binding = new System.Windows.Data.Binding("NewName"),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            // Shows the per-row conflict text left on the item; a selected row with HasConflict
            // set blocks apply.
            _gridGen.Columns.Add(new DataGridTextColumn { Header = "ConflictMessage", Binding = new System.Windows.Data.Binding("Status"), IsReadOnly = true, Width = new DataGridLength(120) });

            rightGrid.Children.Add(_gridGen);
            rightBorder.Child = rightGrid;
            workSplitGrid.Children.Add(rightBorder);
            mainGrid.Children.Add(workSplitGrid);

            // THANH DƯỚI CÙNG
            var bottomBorder = new Border { Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(220, 224, 230)), BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(14, 8, 14, 8) };
            Grid.SetRow(bottomBorder, 1);
            // A star column for the status text and an auto column for the buttons, so the buttons
            // stay at the right edge and the text takes the rest of the width.
            var bottomGrid = new Grid();
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Tổng hợp trạng thái đếm tự động bên trái (Status Bar)
            _tbGenStatusSummary = new TextBlock { Text = "Đang xem xét...", VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(90, 100, 110)) };
            bottomGrid.Children.Add(_tbGenStatusSummary);

            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetColumn(buttonPanel, 1);
            var btnReloadGen = CreateModernButton("🔄 Tải lại dữ liệu", new SolidColorBrush(Color.FromRgb(230, 235, 240)), Brushes.Black, 95);
            // Reload queries the document again with the current target and sub-filter, then
            // filters with the current keyword and previews.
            btnReloadGen.Click += (s, e) => ReloadGeneralElements();
            buttonPanel.Children.Add(btnReloadGen);
            _btnGenApply = CreateModernButton("⚡ Thực thi Đổi tên", new SolidColorBrush(Color.FromRgb(24, 119, 202)), Brushes.White, 145);
            _btnGenApply.FontWeight = FontWeights.Bold;
            // The button starts enabled; the first AutoPreviewGeneral run sets its real state.
            _btnGenApply.Click += (s, e) => RunApplyGeneral();
            buttonPanel.Children.Add(_btnGenApply);
            var btnGenClose = CreateModernButton("Đóng cửa sổ", new SolidColorBrush(Color.FromRgb(240, 240, 240)), Brushes.Black, 80);
            // Only closes the window; nothing on this path writes to the document.
            btnGenClose.Click += (s, e) => this.Close();
            buttonPanel.Children.Add(btnGenClose);

            bottomGrid.Children.Add(buttonPanel);
            bottomBorder.Child = bottomGrid;
            mainGrid.Children.Add(bottomBorder);

            return mainGrid;
        }

        /// <summary>
        /// Rebuilds the sub-filter choices for the new target, selects the first one and reloads.
        /// Families, FamilyTypes and Views each get their own list with an "all" entry
        /// first. Every other target gets one fixed entry and a disabled combo, so the user cannot
        /// change the string that is sent. The label strings themselves are passed to
        /// CollectRenameItems, so editing any label here changes what that call receives.
        /// </summary>
        private void OnGenTargetChanged()
        {
            var target = (GeneralRenameTarget)_cbGenTarget.SelectedIndex;
            // Clearing first keeps the choices from the previous target out of the list.
            _cbGenSubFilter.Items.Clear();
            if (target == GeneralRenameTarget.Families)
            {
                _cbGenSubFilter.Items.Add("Tất cả vùng lọc (Grids, Levels, Rooms, Views, Doors...)");
                _cbGenSubFilter.Items.Add("Trục lưới (Grids)");
                _cbGenSubFilter.Items.Add("Tầng (Levels)");
                _cbGenSubFilter.Items.Add("Tường (Walls)");
                _cbGenSubFilter.Items.Add("Sàn (Floors)");
                _cbGenSubFilter.Items.Add("Cửa đi (Doors)");
                _cbGenSubFilter.Items.Add("Cửa sổ (Windows)");
                _cbGenSubFilter.Items.Add("Phòng (Rooms)");
                _cbGenSubFilter.Items.Add("Bảng biểu đồ (Schedules)");
                // Index 0 is the catch-all entry in each branch. Moving from no selection to index
                // 0 raises SelectionChanged, which runs ReloadGeneralElements through the handler
                // attached in CreateGeneralTabContent.
                _cbGenSubFilter.SelectedIndex = 0;
                _cbGenSubFilter.IsEnabled = true;
            }
            else if (target == GeneralRenameTarget.FamilyTypes)
            {
                _cbGenSubFilter.Items.Add("Tất cả vùng lọc (Grids, Levels, Rooms, Views, Doors...)");
                _cbGenSubFilter.Items.Add("Trục lưới (Grids)");
                _cbGenSubFilter.Items.Add("Tầng (Levels)");
                _cbGenSubFilter.Items.Add("Thân nước & Vệ sinh (Plumbing Fixtures)");
                _cbGenSubFilter.Items.Add("Thiết bị ống gió (Mechanical Equipment)");
                _cbGenSubFilter.Items.Add("Tường (Walls)");
                _cbGenSubFilter.Items.Add("Sàn (Floors)");
                _cbGenSubFilter.Items.Add("Cửa đi (Doors)");
                _cbGenSubFilter.SelectedIndex = 0;
                _cbGenSubFilter.IsEnabled = true;
            }
            else if (target == GeneralRenameTarget.Views)
            {
                _cbGenSubFilter.Items.Add("Mọi loại View thiết kế (All Views)");
                _cbGenSubFilter.Items.Add("Bản vẽ Drafting (Drafting Views)");
                _cbGenSubFilter.Items.Add("Mặt bằng (Floor Plans)");
                _cbGenSubFilter.Items.Add("Mặt trần (Ceiling Plans)");
                _cbGenSubFilter.Items.Add("View 3D (3D Views)");
                _cbGenSubFilter.Items.Add("Mặt cắt (Sections)");
                _cbGenSubFilter.Items.Add("Mặt đứng (Elevations)");
                _cbGenSubFilter.Items.Add("Bảng thống kê (Schedules)");
                _cbGenSubFilter.Items.Add("Chú giải (Legends)");
                _cbGenSubFilter.SelectedIndex = 0;
                _cbGenSubFilter.IsEnabled = true;
            }
            else
            {
                _cbGenSubFilter.Items.Add("Mọi loại View Scale Views");
                _cbGenSubFilter.SelectedIndex = 0;
                _cbGenSubFilter.IsEnabled = false;
            }
            // This reload runs after the sub-filter has settled, so the collected items match both
            // the new target and its newly selected sub-filter.
            ReloadGeneralElements();
        }

        /// <summary>
        /// Reads the target and sub-filter, replaces the loaded list with the collection returned
        /// from the document, and passes on to FilterGeneralItems, which rebuilds the grid and ends
        /// with a preview. The grid is rebuilt from whatever items this call returns.
        /// </summary>
        private void ReloadGeneralElements()
        {
            var target = (GeneralRenameTarget)_cbGenTarget.SelectedIndex;
            // The "as" cast yields null when nothing is selected, for example while the sub-filter
            // list is still empty.
            string selectedSub = _cbGenSubFilter.SelectedItem as string;
            // BatchRenamer reads "All" ("All Views" for views) for the first entry and the
            // English name in brackets for the others.
            if (selectedSub != null)
                selectedSub = _cbGenSubFilter.SelectedIndex == 0 ? (target == GeneralRenameTarget.Views ? "All Views" : "All")
                    : selectedSub.Substring(selectedSub.LastIndexOf('(') + 1).TrimEnd(')');
            _allLoadedGenElements = BatchRenamer.CollectRenameItems(_uidoc.Document, target, selectedSub);
            foreach (var item in _allLoadedGenElements) item.PropertyChanged += (s, e) => { if (e.PropertyName == "IsSelected" && !_selectingAll) AutoPreviewGeneral(); };
            FilterGeneralItems();
        }

        /// <summary>
        /// Rebuilds the visible collection from the loaded list in its stored order. An empty or
        /// all-space keyword keeps every item. Otherwise an item stays if its old name or its
        /// category text contains the keyword, ignoring case, and null fields never match. Example:
        /// the keyword "lev" keeps an item named "Level 2" and also a row whose category is
        /// "Levels".
        /// </summary>
        private void FilterGeneralItems()
        {
            string keyword = _tbGenSearch.Text?.Trim();
            _genItems.Clear();

            // Visible rows are numbered 1, 2, 3 in order. With three matches out of ten loaded
            // items, the STT column reads 1 to 3, and hidden items keep the number from the last
            // time they were shown.
            int seqIdx = 1;
            foreach (var item in _allLoadedGenElements)
            {
                if (!string.IsNullOrEmpty(keyword))
                {
                    bool isMatch = (item.OriginalName != null && item.OriginalName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                  (item.CategoryOrType != null && item.CategoryOrType.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (!isMatch) continue;
                }

                item.DisplayIndex = seqIdx++;
                _genItems.Add(item);
            }

            // Every rebuild ends with a preview, so the preview and the status always run over the
            // rows now shown.
            AutoPreviewGeneral();
        }

        private void SetSelectAllGeneral(bool isSelected)
        {
            _selectingAll = true;
            foreach (var item in _genItems)
            {
                item.IsSelected = isSelected;
            }
            _selectingAll = false;
            AutoPreviewGeneral();
        }

        /// <summary>
        /// Collects all option controls into a GeneralRenameOptions object and hands it, with the
        /// visible items and the target, to BatchRenamer.PreviewGeneralRename. It then derives the
        /// status text and the apply button state from the items' IsSelected and HasConflict
        /// values. It is called after every option change, search rebuild, tick and select-all on this
        /// tab.
        /// </summary>
        private void AutoPreviewGeneral()
        {
            // With nothing visible, the preview call is skipped altogether and apply is disabled.
            if (_genItems == null || _genItems.Count == 0)
            {
                _tbGenStatusSummary.Text = "Không tìm thấy đối tượng nào trong tài liệu này.";
                _btnGenApply.IsEnabled = false;
                return;
            }

            var target = (GeneralRenameTarget)_cbGenTarget.SelectedIndex;

            int trimStart = 0;
            // TryParse leaves 0 for text such as "abc" or an empty box. Negative text such as "-2"
            // parses and is passed on unchanged.
            if (!int.TryParse(_tbGenTrimStart.Text, out trimStart)) trimStart = 0;

            int trimEnd = 0;
            if (!int.TryParse(_tbGenTrimEnd.Text, out trimEnd)) trimEnd = 0;

            // Index 1 gives upper case, 2 lower case and 3 title case; index 0 or no selection
            // keeps None.
            TextCaseMode caseMode = TextCaseMode.None;
            int idx = _cbGenCase.SelectedIndex;
            if (idx == 1) caseMode = TextCaseMode.UpperCase;
            else if (idx == 2) caseMode = TextCaseMode.LowerCase;
            else if (idx == 3) caseMode = TextCaseMode.TitleCase;

            // Null text from any box becomes an empty string before it reaches the options object.
            var options = new GeneralRenameOptions
            {
                FindText = _tbGenFind.Text ?? "",
                ReplaceText = _tbGenReplace.Text ?? "",
                MatchCase = _chkGenMatchCase.IsChecked == true,
                RemoveText = _tbGenRemoveText?.Text ?? "",
                Prefix = _tbGenPrefix.Text ?? "",
                Suffix = _tbGenSuffix.Text ?? "",
                CaseMode = caseMode,
                RemoveStartCount = trimStart,
                RemoveEndCount = trimEnd,
                TrimExtraWhitespace = _chkGenTrimSpace.IsChecked == true
            };

            // Only the visible collection is handed over; the loaded list is never passed to the
            // preview.
            BatchRenamer.PreviewGeneralRename(_uidoc.Document, _genItems, options, target);

            int total = _genItems.Count;
            // The counts are taken after the preview call, so they read the items' state as that
            // call left it.
            int selectedCount = _genItems.Count(i => i.IsSelected);
            // Only selected rows count as errors, so a conflict on an unticked row does not block
            // apply. Example: 12 rows with 5 ticked, 2 of them flagged, gives "2/5" and a disabled
            // button.
            int errorCount = _genItems.Count(i => i.IsSelected && i.HasConflict);

            // Conflicts take precedence over the empty-selection message. The button is enabled
            // only when at least one row is ticked and none of the ticked rows has a conflict.
            if (errorCount > 0)
            {
                _tbGenStatusSummary.Text = $"🔴 Phát hiện xung đột tên gọi trong tài liệu! Tên ({errorCount}/{selectedCount} mục chọn) đang trùng nhau hoặc trùng con gọi đã có sẵn.";
                _tbGenStatusSummary.Foreground = Brushes.Crimson;
                _btnGenApply.IsEnabled = false;
            }
            else if (selectedCount == 0)
            {
                _tbGenStatusSummary.Text = $"⚪ Hiển thị {total} mục. Hãy đánh dấu chọn ít nhất 1 mục để thực thi đổi tên.";
                _tbGenStatusSummary.Foreground = new SolidColorBrush(Color.FromRgb(90, 100, 110));
                _btnGenApply.IsEnabled = false;
            }
            else
            {
                _tbGenStatusSummary.Text = $"🟢 Sẵn sàng đối chiếu thuật toán đổi tên tổng hợp trên {selectedCount} đối tượng đã chọn.";
                _tbGenStatusSummary.Foreground = new SolidColorBrush(Color.FromRgb(15, 120, 50));
                _btnGenApply.IsEnabled = true;
            }
        }

        /// <summary>
        /// Repeats the selection and conflict gates from the preview, reading IsSelected and
        /// HasConflict straight from the rows, so the decision uses their current values. Then it
        /// runs the rename and reports the counts.
        /// </summary>
        private void RunApplyGeneral()
        {
            var selected = _genItems.Where(i => i.IsSelected).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Vui lòng tích chọn ít nhất một đối tượng cần xử lý thay tên.", "QUẢN LÝ ĐỔI TÊN & ĐÁNH SỐ BẢN VẼ CHUYÊN NGHIỆP", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int conflictCount = selected.Count(x => x.HasConflict);
            if (conflictCount > 0)
            {
                MessageBox.Show($"Hủy chạy lệnh: Phát hiện {conflictCount} mục lựa chọn có tên gọi mới bị trùng nhau. Vui lòng điều chỉnh các bộ lọc thay thế cho khác đi.", "QUẢN LÝ ĐỔI TÊN & ĐÁNH SỐ BẢN VẼ CHUYÊN NGHIỆP", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            var target = (GeneralRenameTarget)_cbGenTarget.SelectedIndex;
            // The whole visible collection is passed, not the selected list built above; the two
            // checks above only decide whether the call is made.
            var result = BatchRenamer.ExecuteGeneralRename(_uidoc.Document, _genItems, target);

            // The target enum is interpolated as its member name. At most eight failure lines are
            // appended, so a run with 20 failures shows the first 8.
            string msg = $"Tổng {target} đã chọn: {result.Total} mục.\nThành công đổi tên: {result.Updated}.\nThất bại: {result.Failed}.";
            if (result.Failed > 0 && result.FailureDetails.Count > 0)
            {
                msg += "\n\n[Chi tiết lỗi]\n" + string.Join("\n", result.FailureDetails.Take(8));
            }

            MessageBox.Show(msg, "Công Cụ Quản Lý Đổi Tên & Đánh Số - CYSAREX Tool", MessageBoxButton.OK, result.Failed > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);

            // Reloading after the run reads the names back from the document, filters with the
            // current keyword and reruns the preview against the renamed model.
            ReloadGeneralElements();
        }

        // =========================================================================
        // XÂY DỰNG TAB 2 CHI TIẾT: SHEET NUMBERING
        // =========================================================================
        private UIElement CreateSheetTabContent()
        {
            // Builds the sheet tab with the same two-row, two-column frame as the general tab.
            // Every numbering and name option calls AutoPreviewSheets, and the search box calls
            // FilterSheetItems. The toolbar adds move and sort actions that reorder the visible
            // list before previewing.
            var mainGrid = new Grid { Margin = new Thickness(6, 10, 6, 6) };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var workSplitGrid = new Grid();
            workSplitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(350) });
            workSplitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(workSplitGrid, 0);

            // ----------------------------------
            // CỘT THAM SỐ BÊN TRÁI (Sheets)
            // ----------------------------------
            var scrollLeft = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 0, 12, 0) };
            var stackLeft = new StackPanel();
            scrollLeft.Content = stackLeft;

            // Lọc
            var cardTarget = CreateCard("① Lọc danh sách Bản vẽ (Sheets Filter)");
            var stackTarget = new StackPanel();
            var lblSheetSearch = new TextBlock { Text = "Lọc từ khóa số hiệu / Tên cũ:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4), FontSize = 11 };
            _tbSheetSearch = new TextBox { Height = 26, FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(4, 0, 4, 0) };
            _tbSheetSearch.TextChanged += (s, e) => FilterSheetItems();
            stackTarget.Children.Add(lblSheetSearch);
            stackTarget.Children.Add(_tbSheetSearch);
            ((StackPanel)cardTarget.Child).Children.Add(stackTarget);
            stackLeft.Children.Add(cardTarget);

            // Đánh lại số liên tục Automatic Renumbering
            var cardNumber = CreateCard("② Tự động đánh số Tổng tự động (Auto Numbering)");
            var stackNumber = new StackPanel();
            // Numbering is on by default; its state is sent as EnableNumbering.
            _chkSheetRenumber = new CheckBox { Content = "Đánh lại số bản vẽ tự động", IsChecked = true, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8), FontSize = 12 };
            _chkSheetRenumber.Click += (s, e) => AutoPreviewSheets();

            var gridNumInputs = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridNumInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridNumInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridNumInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlPre = new StackPanel();
            pnlPre.Children.Add(new TextBlock { Text = "Tiền tố (Prefix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            // Default number parts are the prefix "CYSAREX-", start 101, step 1, three-digit
            // padding and the suffix "-A". These values are set inside the initializers, before
            // the TextChanged handlers are attached, so they trigger no preview.
            _tbSheetPrefix = new TextBox { Text = "CYSAREX-", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetPrefix.TextChanged += (s, e) => AutoPreviewSheets();
            pnlPre.Children.Add(_tbSheetPrefix);
            Grid.SetColumn(pnlPre, 0);

            var pnlSuf = new StackPanel();
            pnlSuf.Children.Add(new TextBlock { Text = "Hậu tố (Inserted Suffix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetSuffix = new TextBox { Text = "-A", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetSuffix.TextChanged += (s, e) => AutoPreviewSheets();
            pnlSuf.Children.Add(_tbSheetSuffix);
            Grid.SetColumn(pnlSuf, 2);
            gridNumInputs.Children.Add(pnlPre);
            gridNumInputs.Children.Add(pnlSuf);

            var gridNums = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridNums.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridNums.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridNums.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlStart = new StackPanel();
            pnlStart.Children.Add(new TextBlock { Text = "Số bắt đầu:", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetStart = new TextBox { Text = "101", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetStart.TextChanged += (s, e) => AutoPreviewSheets();
            pnlStart.Children.Add(_tbSheetStart);
            Grid.SetColumn(pnlStart, 0);

            var pnlStep = new StackPanel();
            pnlStep.Children.Add(new TextBlock { Text = "Độ nhảy Bước:", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetStep = new TextBox { Text = "1", Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetStep.TextChanged += (s, e) => AutoPreviewSheets();
            pnlStep.Children.Add(_tbSheetStep);
            Grid.SetColumn(pnlStep, 2);
            gridNums.Children.Add(pnlStart);
            gridNums.Children.Add(pnlStep);

            var lblPad = new TextBlock { Text = "Định dạng chữ số:", FontSize = 11, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2) };
            _cbSheetPadding = new ComboBox { Height = 26, Margin = new Thickness(0, 0, 0, 4), FontSize = 11.5 };
            _cbSheetPadding.Items.Add("1, 2, 3, ..., 10, 11 (Không đệm)");
            _cbSheetPadding.Items.Add("01, 02, 03, ..., 09, 10 (Đệm 2 số 0)");
            _cbSheetPadding.Items.Add("001, 002, 003, ..., 090, 100 (Đệm 3 số 0)");
            _cbSheetPadding.Items.Add("0001, 0002, ..., 0010, 0100 (Đệm 4 số 0)");
            // Index 2 is the three-zero pattern, which matches the fallback AutoPreviewSheets uses
            // when nothing is selected.
            _cbSheetPadding.SelectedIndex = 2;
            _cbSheetPadding.SelectionChanged += (s, e) => AutoPreviewSheets();

            stackNumber.Children.Add(_chkSheetRenumber);
            stackNumber.Children.Add(gridNumInputs);
            stackNumber.Children.Add(gridNums);
            stackNumber.Children.Add(lblPad);
            stackNumber.Children.Add(_cbSheetPadding);
            ((StackPanel)cardNumber.Child).Children.Add(stackNumber);
            stackLeft.Children.Add(cardNumber);

            // Tên gọi & Thay thế (Rename)
            var cardName = CreateCard("③ Đổi tên Tên gọi bản vẽ (Sheet Name Transform)");
            var stackName = new StackPanel();
            // Starts unchecked, so EnableNameTransform is false until the user ticks it.
            _chkSheetRenameName = new CheckBox { Content = "Kích hoạt biến đổi Tên gọi bản vẽ", IsChecked = false, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8), FontSize = 12 };
            _chkSheetRenameName.Click += (s, e) => AutoPreviewSheets();

            var gridFindRepInputs = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridFindRepInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridFindRepInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridFindRepInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlSheetFind = new StackPanel();
            pnlSheetFind.Children.Add(new TextBlock { Text = "Tìm chuỗi (Old):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetFind = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetFind.TextChanged += (s, e) => AutoPreviewSheets();
            pnlSheetFind.Children.Add(_tbSheetFind);
            Grid.SetColumn(pnlSheetFind, 0);

            var pnlSheetRep = new StackPanel();
            pnlSheetRep.Children.Add(new TextBlock { Text = "Thay bằng (New):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetReplace = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetReplace.TextChanged += (s, e) => AutoPreviewSheets();
            pnlSheetRep.Children.Add(_tbSheetReplace);
            Grid.SetColumn(pnlSheetRep, 2);
            gridFindRepInputs.Children.Add(pnlSheetFind);
            gridFindRepInputs.Children.Add(pnlSheetRep);

            _chkSheetMatchCase = new CheckBox { Content = "Phân biệt HOA/thường", Margin = new Thickness(0, 0, 0, 6), FontSize = 11 };
            _chkSheetMatchCase.Click += (s, e) => AutoPreviewSheets();

            var gridPreSufInputs = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            gridPreSufInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridPreSufInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridPreSufInputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var pnlSheetNamePre = new StackPanel();
            pnlSheetNamePre.Children.Add(new TextBlock { Text = "Tiền tố tên (Prefix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetNamePrefix = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetNamePrefix.TextChanged += (s, e) => AutoPreviewSheets();
            pnlSheetNamePre.Children.Add(_tbSheetNamePrefix);
            Grid.SetColumn(pnlSheetNamePre, 0);

            var pnlSheetNameSuf = new StackPanel();
            pnlSheetNameSuf.Children.Add(new TextBlock { Text = "Hậu tố tên (Suffix):", FontSize = 11, FontWeight = FontWeights.SemiBold });
            _tbSheetNameSuffix = new TextBox { Height = 26, Margin = new Thickness(0, 2, 0, 0), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetNameSuffix.TextChanged += (s, e) => AutoPreviewSheets();
            pnlSheetNameSuf.Children.Add(_tbSheetNameSuffix);
            Grid.SetColumn(pnlSheetNameSuf, 2);
            gridPreSufInputs.Children.Add(pnlSheetNamePre);
            gridPreSufInputs.Children.Add(pnlSheetNameSuf);

            var lblSheetRemove = new TextBlock { Text = "Xóa các chuỗi chỉ định (Remove Text):", FontSize = 11, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2) };
            _tbSheetNameRemoveText = new TextBox { Height = 26, Margin = new Thickness(0, 0, 0, 6), FontSize = 11.5, VerticalContentAlignment = VerticalAlignment.Center };
            _tbSheetNameRemoveText.TextChanged += (s, e) => AutoPreviewSheets();

            var lblSheetCase = new TextBlock { Text = "Chuyển đổi dạng Casing:", FontSize = 11, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2) };
            _cbSheetCase = new ComboBox { Height = 26, Margin = new Thickness(0, 0, 0, 4), FontSize = 11.5 };
            _cbSheetCase.Items.Add("Giữ nguyên dạng gốc (No Change)");
            _cbSheetCase.Items.Add("Viết HOA toàn bộ (UPPERCASE)");
            _cbSheetCase.Items.Add("viết thường toàn bộ (lowercase)");
            _cbSheetCase.Items.Add("Viết Hoa Chữ Cái Đầu (Title Case)");
            // Upper case is preselected for sheet names, unlike the general tab, which starts at
            // no change.
            _cbSheetCase.SelectedIndex = 1;
            _cbSheetCase.SelectionChanged += (s, e) => AutoPreviewSheets();

            stackName.Children.Add(_chkSheetRenameName);
            stackName.Children.Add(gridFindRepInputs);
            stackName.Children.Add(_chkSheetMatchCase);
            stackName.Children.Add(lblSheetRemove);
            stackName.Children.Add(_tbSheetNameRemoveText);
            stackName.Children.Add(gridPreSufInputs);
            stackName.Children.Add(lblSheetCase);
            stackName.Children.Add(_cbSheetCase);
            ((StackPanel)cardName.Child).Children.Add(stackName);
            stackLeft.Children.Add(cardName);

            workSplitGrid.Children.Add(scrollLeft);

            // ----------------------------------
            // CỘT LƯỚI BẢN VẼ BÊN PHẢI
            // ----------------------------------
            var rightBorder = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(6), BorderBrush = new SolidColorBrush(Color.FromRgb(220, 224, 230)), BorderThickness = new Thickness(1), Padding = new Thickness(10) };
            Grid.SetColumn(rightBorder, 1);

            var rightGrid = new Grid();
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var toolbarPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            var btnSheetSelectAll = CreateToolbarButton("☑ Chọn tất cả", 85);
            btnSheetSelectAll.Click += (s, e) => SetSelectAllSheets(true);
            var btnSheetDeselectAll = CreateToolbarButton("☐ Bỏ chọn tất cả", 95);
            btnSheetDeselectAll.Click += (s, e) => SetSelectAllSheets(false);
            // Move and sort buttons reorder _sheetItems directly, and the grid follows because it
            // is bound to that collection.
            var btnSheetMoveUp = CreateToolbarButton("🔼 Chuyển lên", 85);
            btnSheetMoveUp.Click += (s, e) => MoveSelectedSheet(-1);
            var btnSheetMoveDown = CreateToolbarButton("🔽 Chuyển xuống", 95);
            btnSheetMoveDown.Click += (s, e) => MoveSelectedSheet(1);
            var btnSheetSortNum = CreateToolbarButton("📊 Xếp theo Số hiệu", 105);
            btnSheetSortNum.Click += (s, e) => SortSheetsByNumber();
            var btnSheetSortName = CreateToolbarButton("🔤 Xếp theo Tên", 95);
            btnSheetSortName.Click += (s, e) => SortSheetsByName();

            toolbarPanel.Children.Add(btnSheetSelectAll);
            toolbarPanel.Children.Add(btnSheetDeselectAll);
            toolbarPanel.Children.Add(btnSheetMoveUp);
            toolbarPanel.Children.Add(btnSheetMoveDown);
            toolbarPanel.Children.Add(btnSheetSortNum);
            toolbarPanel.Children.Add(btnSheetSortName);
            rightGrid.Children.Add(toolbarPanel);

            _gridSheet = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                SelectionMode = DataGridSelectionMode.Single,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(235, 238, 242)),
                Background = Brushes.White,
                RowHeight = 26,
                FontSize = 12,
                ItemsSource = _sheetItems
            };
            Grid.SetRow(_gridSheet, 1);

            // As in the general tab, ticks are written straight to IsSelected and rerun the preview.
            _gridSheet.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = "Chọn",
                Binding = new System.Windows.Data.Binding("IsSelected") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                Width = new DataGridLength(35)
            });
            _gridSheet.Columns.Add(new DataGridTextColumn { Header = "STT", Binding = new System.Windows.Data.Binding("DisplayIndex"), IsReadOnly = true, Width = new DataGridLength(45) });
            _gridSheet.Columns.Add(new DataGridTextColumn
            {
                Header = "Số hiệu Cũ (No. Cũ)",
                Binding = new System.Windows.Data.Binding("OriginalSheetNumber"),
                IsReadOnly = true,
                Width = new DataGridLength(120)
            });
            _gridSheet.Columns.Add(new DataGridTextColumn
            {
                Header = "Số hiệu Mới (No. Mới)",
                Binding = new System.Windows.Data.Binding("NewSheetNumber"),
                IsReadOnly = true,
                Width = new DataGridLength(145)
            });
            _gridSheet.Columns.Add(new DataGridTextColumn
            {
                Header = "Tên gọi cũ",
                Binding = new System.Windows.Data.Binding("OriginalSheetName"),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            _gridSheet.Columns.Add(new DataGridTextColumn
            {
                Header = "Tên gọi mới",
                Binding = new System.Windows.Data.Binding("NewSheetName"),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            _gridSheet.Columns.Add(new DataGridTextColumn { Header = "ConflictMessage", Binding = new System.Windows.Data.Binding("Status"), IsReadOnly = true, Width = new DataGridLength(120) });

            rightGrid.Children.Add(_gridSheet);
            rightBorder.Child = rightGrid;
            workSplitGrid.Children.Add(rightBorder);
            mainGrid.Children.Add(workSplitGrid);

            // THANH DƯỚI CÙNG
            var bottomBorder = new Border { Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(220, 224, 230)), BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(14, 8, 14, 8) };
            Grid.SetRow(bottomBorder, 1);
            var bottomGrid = new Grid();
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Tổng hợp trạng thái đếm tự động bên trái (Status Bar)
            _tbSheetStatusSummary = new TextBlock { Text = "Đang xem xét...", VerticalAlignment = VerticalAlignment.Center, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(90, 100, 110)) };
            bottomGrid.Children.Add(_tbSheetStatusSummary);

            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetColumn(buttonPanel, 1);
            var btnReloadSheets = CreateModernButton("🔄 Tải lại dữ liệu", new SolidColorBrush(Color.FromRgb(230, 235, 240)), Brushes.Black, 95);
            // Reload replaces the sheets from the document, which also drops any order made by
            // move or sort.
            btnReloadSheets.Click += (s, e) => ReloadSheetElements();
            buttonPanel.Children.Add(btnReloadSheets);
            _btnSheetApply = CreateModernButton("⚡ Thực thi Đánh số & Đổi tên Sheets", new SolidColorBrush(Color.FromRgb(24, 119, 202)), Brushes.White, 160);
            _btnSheetApply.FontWeight = FontWeights.Bold;
            _btnSheetApply.Click += (s, e) => RunApplySheets();
            buttonPanel.Children.Add(_btnSheetApply);
            var btnSheetClose = CreateModernButton("Đóng cửa sổ", new SolidColorBrush(Color.FromRgb(240, 240, 240)), Brushes.Black, 80);
            btnSheetClose.Click += (s, e) => this.Close();
            buttonPanel.Children.Add(btnSheetClose);

            bottomGrid.Children.Add(buttonPanel);
            bottomBorder.Child = bottomGrid;
            mainGrid.Children.Add(bottomBorder);

            return mainGrid;
        }

        /// <summary>
        /// Replaces the loaded sheets with the collection returned from the document, then filters
        /// and previews. The grid is rebuilt in the order of the returned list, so a manual order
        /// made with move or sort does not survive a reload.
        /// </summary>
        private void ReloadSheetElements()
        {
            _allLoadedSheets = BatchRenamer.CollectSheetRenameItems(_uidoc.Document);
            foreach (var item in _allLoadedSheets) item.PropertyChanged += (s, e) => { if (e.PropertyName == "IsSelected" && !_selectingAll) AutoPreviewSheets(); };
            FilterSheetItems();
        }

        /// <summary>
        /// Same rebuild as the general filter, matching the keyword against the old sheet number or
        /// the old sheet name. Example: the keyword "a1" keeps the number "A101" and also a sheet
        /// named "Plan A1".
        /// </summary>
        private void FilterSheetItems()
        {
            string keyword = _tbSheetSearch.Text?.Trim();
            _sheetItems.Clear();

            int seqIdx = 1;
            foreach (var item in _allLoadedSheets)
            {
                if (!string.IsNullOrEmpty(keyword))
                {
                    bool isMatch = (item.OriginalSheetNumber != null && item.OriginalSheetNumber.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                  (item.OriginalSheetName != null && item.OriginalSheetName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (!isMatch) continue;
                }

                // DisplayIndex follows the loaded order here, so a search change resets the STT
                // numbers that a move or sort assigned.
                item.DisplayIndex = seqIdx++;
                _sheetItems.Add(item);
            }

            AutoPreviewSheets();
        }

        /// <summary>
        /// Acts only on visible sheets and then previews, so the status counts refresh at once.
        /// </summary>
        private void SetSelectAllSheets(bool isSelected)
        {
            _selectingAll = true;
            foreach (var item in _sheetItems)
            {
                item.IsSelected = isSelected;
            }
            _selectingAll = false;
            AutoPreviewSheets();
        }

        /// <summary>
        /// Moves the grid's selected row one place up (-1) or down (+1) and renumbers every visible
        /// row. Nothing happens when no row is selected or when the move would leave the list: with
        /// five rows, moving index 4 down gives 5, which is out of range.
        /// </summary>
        private void MoveSelectedSheet(int direction)
        {
            int idx = _gridSheet.SelectedIndex;
            if (idx < 0) return;

            int targetIdx = idx + direction;
            if (targetIdx < 0 || targetIdx >= _sheetItems.Count) return;

            var item = _sheetItems[idx];
            // Removing before inserting makes targetIdx correct in both directions. For A, B, C,
            // moving A down removes it to leave B, C, and inserting at 1 gives B, A, C.
            _sheetItems.RemoveAt(idx);
            _sheetItems.Insert(targetIdx, item);

            for (int i = 0; i < _sheetItems.Count; i++)
            {
                _sheetItems[i].DisplayIndex = i + 1;
            }

            // Reselecting the moved row keeps it as the target of the next move click.
            _gridSheet.SelectedIndex = targetIdx;
            // The preview reruns because the order of _sheetItems has changed, and this collection
            // is what PreviewSheetRenumber receives.
            AutoPreviewSheets();
        }

        /// <summary>
        /// Orders the visible sheets by old number with the CaseInsensitiveComparer from
        /// App.Sorting, then rebuilds the collection and the numbering. OrderBy is stable, so
        /// sheets with equal keys keep their current relative order. Only visible rows are sorted;
        /// the loaded list keeps its order.
        /// </summary>
        private void SortSheetsByNumber()
        {
            var sorted = _sheetItems.OrderBy(i => i.OriginalSheetNumber, new CaseInsensitiveComparer()).ToList();
            // Clearing the bound collection resets the grid's selected row, so a move after
            // sorting needs a fresh selection.
            _sheetItems.Clear();
            for (int i = 0; i < sorted.Count; i++)
            {
                sorted[i].DisplayIndex = i + 1;
                _sheetItems.Add(sorted[i]);
            }
            AutoPreviewSheets();
        }

        /// <summary>
        /// Same rebuild as the number sort, keyed on the old sheet name; it sorts by the original
        /// values, not by the previewed new names.
        /// </summary>
        private void SortSheetsByName()
        {
            var sorted = _sheetItems.OrderBy(i => i.OriginalSheetName, new CaseInsensitiveComparer()).ToList();
            _sheetItems.Clear();
            for (int i = 0; i < sorted.Count; i++)
            {
                sorted[i].DisplayIndex = i + 1;
                _sheetItems.Add(sorted[i]);
            }
            AutoPreviewSheets();
        }

        /// <summary>
        /// Builds SheetRenumberOptions from the numbering and name controls and passes the visible
        /// sheets, in their current order, to PreviewSheetRenumber. It then sets the status text
        /// and the apply button from the selection and conflict counts, with the same precedence as
        /// the general tab.
        /// </summary>
        private void AutoPreviewSheets()
        {
            if (_sheetItems == null || _sheetItems.Count == 0)
            {
                _tbSheetStatusSummary.Text = "Không có Bản vẽ nào được tải trong View hiện tại của tài liệu.";
                _btnSheetApply.IsEnabled = false;
                return;
            }

            int start = 101;
            // Non-numeric start text falls back to 101 and non-numeric step text to 1. A step of 0
            // or a negative step parses and is passed on as given.
            if (!int.TryParse(_tbSheetStart.Text, out start)) start = 101;
            int step = 1;
            if (!int.TryParse(_tbSheetStep.Text, out step)) step = 1;

            // The padding index maps to "0", "00", "000" or "0000", and any other index, including
            // -1, keeps "000". Read as a .NET custom numeric format, "000" renders 7 as 007 and
            // leaves 1234 as 1234.
            string format = "000";
            int padIdx = _cbSheetPadding.SelectedIndex;
            if (padIdx == 0) format = "0";
            else if (padIdx == 1) format = "00";
            else if (padIdx == 2) format = "000";
            else if (padIdx == 3) format = "0000";

            // Same index mapping as the general tab, read from the sheet case combo.
            TextCaseMode caseMode = TextCaseMode.None;
            int caseIdx = _cbSheetCase.SelectedIndex;
            if (caseIdx == 1) caseMode = TextCaseMode.UpperCase;
            else if (caseIdx == 2) caseMode = TextCaseMode.LowerCase;
            else if (caseIdx == 3) caseMode = TextCaseMode.TitleCase;

            // Numbering and the name transform each carry their own enable flag; the name fields
            // are filled even when EnableNameTransform is false.
            var options = new SheetRenumberOptions
            {
                EnableNumbering = _chkSheetRenumber.IsChecked == true,
                Prefix = _tbSheetPrefix.Text ?? "",
                StartNumber = start,
                Step = step,
                FormatString = format,
                Suffix = _tbSheetSuffix.Text ?? "",
                EnableNameTransform = _chkSheetRenameName.IsChecked == true,
                NameFind = _tbSheetFind.Text ?? "",
                NameReplace = _tbSheetReplace.Text ?? "",
                NameMatchCase = _chkSheetMatchCase.IsChecked == true,
                NameRemoveText = _tbSheetNameRemoveText?.Text ?? "",
                NamePrefix = _tbSheetNamePrefix.Text ?? "",
                NameSuffix = _tbSheetNameSuffix.Text ?? "",
                NameCase = caseMode
            };

            // Only visible sheets are passed, in grid order after any move or sort.
            BatchRenamer.PreviewSheetRenumber(_uidoc.Document, _sheetItems, options);

            int total = _sheetItems.Count;
            int selectedCount = _sheetItems.Count(i => i.IsSelected);
            // As in the general tab, only ticked sheets count toward errors, so conflicts on
            // unticked sheets leave apply enabled.
            int errorCount = _sheetItems.Count(i => i.IsSelected && i.HasConflict);

            if (errorCount > 0)
            {
                _tbSheetStatusSummary.Text = $"🔴 Phát hiện xung đột tên gọi trong tài liệu! Tên ({errorCount}/{selectedCount} mục chọn) đang trùng nhau hoặc trùng con gọi đã có sẵn.";
                _tbSheetStatusSummary.Foreground = Brushes.Crimson;
                _btnSheetApply.IsEnabled = false;
            }
            else if (selectedCount == 0)
            {
                _tbSheetStatusSummary.Text = $"⚪ Tổng số {total} bản vẽ đang lọc. Vui lòng tích chọn ít nhất 1 bản vẽ bên lưới.";
                _tbSheetStatusSummary.Foreground = new SolidColorBrush(Color.FromRgb(90, 100, 110));
                _btnSheetApply.IsEnabled = false;
            }
            else
            {
                _tbSheetStatusSummary.Text = $"🟢 Đã tích chọn: {selectedCount}/{total} mục Bản vẽ. Bảng biểu rà soát an toàn, sẵn sàng Chạy đánh số.";
                _tbSheetStatusSummary.Foreground = new SolidColorBrush(Color.FromRgb(15, 120, 50));
                _btnSheetApply.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same gate-then-execute sequence as RunApplyGeneral. It requires at least one ticked
        /// sheet and no ticked conflicts, passes the whole visible collection to
        /// ExecuteSheetRename, shows the totals and up to eight failure lines, then reloads.
        /// </summary>
        private void RunApplySheets()
        {
            var selected = _sheetItems.Where(i => i.IsSelected).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("Hãy tích chọn ít nhất 1 Bản vẽ cần chạy quyết định đánh số Sheet.", "Sheet Numbering", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int conflictCount = selected.Count(x => x.HasConflict);
            if (conflictCount > 0)
            {
                MessageBox.Show($"Hủy đổi tên Sheets: Hiện có {conflictCount} mục số hiệu bị trùng lặp trong dự án, hệ thống không cho phép ghi đè tên Sheet trùng.", "Sheet Numbering", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // The whole visible collection goes in, not only the selected sheets counted above.
            var result = BatchRenamer.ExecuteSheetRename(_uidoc.Document, _sheetItems);

            string msg = $"Tiến trình đổi tên Sheet đã hoàn tất thành công.\n\n" +
                         $"Tổng số Sheets đã chọn: {result.Total}.\n" +
                         $"Số bản vẽ được thay đổi: {result.Updated} mục.\n" +
                         $"Số mục bị lỗi ghi: {result.Failed} mục.";

            if (result.Failed > 0 && result.FailureDetails.Count > 0)
            {
                msg += "\n\n[Chi tiết lỗi]\n" + string.Join("\n", result.FailureDetails.Take(8));
            }

            // The icon switches to a warning whenever any sheet failed.
            MessageBox.Show(msg, "Sheet Numbering Statistics", MessageBoxButton.OK, result.Failed > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);

            ReloadSheetElements();
        }

        // =========================================================================
        // UI HELPERS
        // =========================================================================
        private Border CreateCard(string headerTitle)
        {
            // Returns a white rounded card with 10 pixels of space below it, so cards stacked in
            // the options column stay apart. Its Child is a StackPanel that holds the bold title;
            // callers add their content below it.
            var border = new Border
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(6),
                BorderBrush = new SolidColorBrush(Color.FromRgb(220, 224, 230)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var panel = new StackPanel();
            var titleText = new TextBlock
            {
                Text = headerTitle,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(20, 80, 140)),
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);
            border.Child = panel;
            return border;
        }

        private Button CreateModernButton(string text, Brush bg, Brush fg, double width)
        {
            // Fixed 32-pixel height with a 6-pixel left margin, so buttons placed side by side in
            // the bottom bar are spaced from the one before.
            return new Button
            {
                Content = text,
                Background = bg,
                Foreground = fg,
                Width = width,
                Height = 32,
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 12,
                Cursor = Cursors.Hand
            };
        }

        private Button CreateToolbarButton(string text, double width)
        {
            // Toolbar variant: 26 pixels high with a 6-pixel right margin, which spaces each
            // button from the next in the row.
            return new Button
            {
                Content = text,
                Background = new SolidColorBrush(Color.FromRgb(240, 244, 248)),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 50, 60)),
                Width = width,
                Height = 26,
                Margin = new Thickness(0, 0, 6, 0),
                FontSize = 11,
                Cursor = Cursors.Hand
            };
        }
    }
}
