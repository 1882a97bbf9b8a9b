/*
 * Builds a WPF window entirely in code that collects auto-numbering settings, asks
 * AutoNumberingService for a list of planned parameter writes, shows that list in a read-only
 * grid, and then passes the same list back to the service to write. The constructor lays out every
 * control first and only then loads categories, because loading a category drives the parameter
 * list, the default prefix and the first preview. Almost every input is wired to AutoPreview, so
 * each change rebuilds the options through BuildOptions and replaces the whole preview. The Apply
 * button is enabled only while that preview holds at least one item. The chosen sort direction
 * lives in a field that is set by clicking one of six diagram cards. The checked target parameters
 * live on the items of a full parameter list, which the search box only filters for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    /// <summary>
    /// Cửa sổ đánh số tự động
    /// - Lọc element theo phạm vi + danh mục + kiểu tham số (Instance/Type/All)
    /// - Đánh số theo hướng (6 tùy chọn) + tùy chọn nhóm số
    /// - Preview trước khi gán + chỉ ghi parameter được chọn
    /// </summary>
    public class AutoNumberingWindow : System.Windows.Window
    {
        /// <summary>
        /// Active UI document. Its Document is used to load categories and parameters and to write
        /// the numbers, and the whole UIDocument is passed to BuildWorkItems when the preview is
        /// built.
        /// </summary>
        private readonly Autodesk.Revit.UI.UIDocument _uidoc;

        /// <summary>
        /// Category items bound to the category combo box. They are filled once by LoadCategories
        /// and are never changed afterwards.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<NumberingCategoryItem> _categories;
        /// <summary>
        /// Filtered view of _allLoadedParams that is bound to the parameter list box.
        /// FilterParameterList rebuilds it on every search change, so it can hide items that are
        /// still checked in the full list.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TargetParameterItem> _parameters;
        /// <summary>
        /// Rows shown in the preview grid. RunApply passes exactly these rows to ApplyNumbering, so
        /// what the user sees is what gets written.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<AutoNumberingWorkItem> _previewItems;

        // UI Controls
        private System.Windows.Controls.ComboBox _cbCategory;
        /// <summary>
        /// These three radio buttons share a parent WrapPanel and have no GroupName, so WPF makes
        /// them mutually exclusive. BuildOptions maps them to CurrentView, EntireModel or
        /// SelectedElements.
        /// </summary>
        private System.Windows.Controls.RadioButton _rbScopeView;
        private System.Windows.Controls.RadioButton _rbScopeModel;
        private System.Windows.Controls.RadioButton _rbScopeSelection;

        /// <summary>
        /// Parameter kind filter. It is passed to GetTargetParameters as All, InstanceOnly or
        /// TypeOnly, and it forms its own radio group because its buttons sit in a separate panel.
        /// </summary>
        private System.Windows.Controls.RadioButton _rbParamAll;
        private System.Windows.Controls.RadioButton _rbParamInstance;
        private System.Windows.Controls.RadioButton _rbParamType;
        /// <summary>
        /// Free-text filter matched case-insensitively against each parameter's DisplayName. It
        /// only changes which items are visible, never which ones are checked.
        /// </summary>
        private System.Windows.Controls.TextBox _tbParamSearch;
        /// <summary>
        /// Single-selection list whose rows carry their own checkbox. Checking rows through the
        /// template, not ListBox selection, is what picks the target parameters.
        /// </summary>
        private System.Windows.Controls.ListBox _lbParameters;

        // Cấu hình số — 2 hàng × 2 cột
        private System.Windows.Controls.TextBox _tbPrefix;
        private System.Windows.Controls.TextBox _tbSuffix;
        /// <summary>
        /// Start number and step are read as text and parsed in BuildOptions. Anything that is not
        /// a valid int falls back to 1.
        /// </summary>
        private System.Windows.Controls.TextBox _tbStartNumber;
        private System.Windows.Controls.TextBox _tbIncrement;
        /// <summary>
        /// Grouping mode. The service has no grouping, so a change only reruns the preview.
        /// </summary>
        private System.Windows.Controls.ComboBox _cbNumberFormat;

        // Xử lý số trùng
        private System.Windows.Controls.RadioButton _rbOverwrite;
        /// <summary>
        /// Only _rbSkip is read, and it becomes SkipExisting. Overwrite is simply the state where
        /// Skip is not checked.
        /// </summary>
        private System.Windows.Controls.RadioButton _rbSkip;

        /// <summary>
        /// Read-only preview grid with hand-defined columns bound by property name to
        /// AutoNumberingWorkItem.
        /// </summary>
        private System.Windows.Controls.DataGrid _grid;
        private System.Windows.Controls.TextBlock _tbStatusSummary;
        /// <summary>
        /// Stays disabled until RunPreview produces at least one item, and is disabled again
        /// whenever the preview comes back empty or invalid.
        /// </summary>
        private System.Windows.Controls.Button _btnApply;

        // Sort method state — chọn bằng click card sơ đồ
        private AutoNumberingSortMethod _selectedSortMethod = AutoNumberingSortMethod.LeftToRightTopToBottom;
        /// <summary>
        /// The six sort diagram cards in creation order. UpdateSortCardVisuals walks this list and
        /// uses each card's Tag to decide which one to highlight.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Controls.Border> _sortMethodCards
            = new System.Collections.Generic.List<System.Windows.Controls.Border>();

        /// <summary>
        /// Collections are created before InitializeWindowUI because the controls bind their
        /// ItemsSource to them during construction. LoadCategories must run last, since it selects
        /// a category, which triggers preview logic that touches controls created by
        /// InitializeWindowUI.
        /// </summary>
        public AutoNumberingWindow(Autodesk.Revit.UI.UIDocument uidoc)
        {
            _uidoc = uidoc;
            _categories = new System.Collections.ObjectModel.ObservableCollection<NumberingCategoryItem>();
            _parameters = new System.Collections.ObjectModel.ObservableCollection<TargetParameterItem>();
            _previewItems = new System.Collections.ObjectModel.ObservableCollection<AutoNumberingWorkItem>();

            // All control event handlers are attached after their initial values are set, so
            // building the UI does not fire AutoPreview while controls such as _btnApply and _grid
            // still do not exist.
            InitializeWindowUI();
            LoadCategories();
        }

        /// <summary>
        /// Builds the three-row layout (header, body, footer) and every control, and stores
        /// references to the interactive ones in fields for later reading. Initial values are
        /// assigned before handlers are hooked, so none of the preview logic runs during
        /// construction.
        /// </summary>
        private void InitializeWindowUI()
        {
            // =========================================================
            // WINDOW-LEVEL INITIALIZATION
            // =========================================================
            Title = "Đánh Số Tự Động |  SMO-BIM";
            Width = 1060;
            Height = 720;
            MinWidth = 920;
            MinHeight = 600;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 247, 250));
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI");

            // Main container grid
            System.Windows.Controls.Grid mainGrid = new System.Windows.Controls.Grid();
            // Header row fixed at 68 px, body takes all remaining height, footer fixed at 56 px.
            // With a MinHeight of 600 the body therefore always keeps at least 476 px.
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(68) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(56) });
            // The grid becomes the window content at once; children are added to it further down.
            Content = mainGrid;

            // =========================================================
            // 1. HEADER BANNER
            // =========================================================
            System.Windows.Controls.Border headerBorder = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(15, 76, 129),
                    System.Windows.Media.Color.FromRgb(24, 119, 202),
                    new System.Windows.Point(0, 0),
                    new System.Windows.Point(1, 1)),
                Padding = new System.Windows.Thickness(20, 10, 20, 10)
            };
            System.Windows.Controls.Grid.SetRow(headerBorder, 0);

            System.Windows.Controls.Grid headerInner = new System.Windows.Controls.Grid();
            headerInner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            headerInner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            // Left section: Icon & Title
            System.Windows.Controls.StackPanel titlePanel = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            System.Windows.Controls.TextBlock tbHeader = new System.Windows.Controls.TextBlock
            {
                Text = "Đánh Số Tự Động",
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White
            };
            System.Windows.Controls.TextBlock tbSubtitle = new System.Windows.Controls.TextBlock
            {
                Text = "Đánh số tuần tự theo khu vực và thứ tự hình học của đối tượng trong model.",
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(210, 255, 255, 255)),
                Margin = new System.Windows.Thickness(0, 2, 0, 0)
            };
            titlePanel.Children.Add(tbHeader);
            titlePanel.Children.Add(tbSubtitle);
            headerInner.Children.Add(titlePanel);

            // Right section: Visual subtle branding label
            System.Windows.Controls.Border branding = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 255, 255, 255)),
                CornerRadius = new System.Windows.CornerRadius(12),
                Padding = new System.Windows.Thickness(12, 4, 12, 4),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            System.Windows.Controls.Grid.SetColumn(branding, 1);
            System.Windows.Controls.TextBlock tbBrand = new System.Windows.Controls.TextBlock
            {
                Text = "SMO-BIM TOOLS",
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 11
            };
            branding.Child = tbBrand;
            headerInner.Children.Add(branding);
            headerBorder.Child = headerInner;
            mainGrid.Children.Add(headerBorder);

            // =========================================================
            // 2. BODY SPLIT PANEL
            // =========================================================
            System.Windows.Controls.Grid bodyGrid = new System.Windows.Controls.Grid();
            bodyGrid.Margin = new System.Windows.Thickness(16, 12, 16, 12);
            // Left settings column fixed at 350 px, preview column takes the rest. At MinWidth 920
            // minus the 32 px body margin, the preview keeps about 538 px.
            bodyGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(350) });
            bodyGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            System.Windows.Controls.Grid.SetRow(bodyGrid, 1);

            // --- LEFT PANEL: Card-based Configuration ---
            System.Windows.Controls.ScrollViewer leftScroll = new System.Windows.Controls.ScrollViewer
            {
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                Margin = new System.Windows.Thickness(0, 0, 14, 0)
            };
            System.Windows.Controls.StackPanel leftStack = new System.Windows.Controls.StackPanel();
            leftScroll.Content = leftStack;

            // --- CARD 1: DANH MỤC & ĐỐI TƯỢNG ---
            System.Windows.Controls.StackPanel categoryCardPanel;
            // CreateCard returns the outer bordered card and hands back, through the out
            // parameter, the inner panel where this section's controls must be added.
            System.Windows.Controls.Border categoryCard = CreateCard("PHẠM VI & DANH MỤC ĐỐI TƯỢNG", out categoryCardPanel);

            System.Windows.Controls.TextBlock lblCat = new System.Windows.Controls.TextBlock
            {
                Text = "Danh mục đối tượng:",
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new System.Windows.Thickness(0, 0, 0, 4),
                FontSize = 12
            };
            // DisplayMemberPath and SelectedValuePath are property names of NumberingCategoryItem
            // given as strings. Renaming those properties silently breaks the display and
            // SelectedValue without a compile error.
            _cbCategory = new System.Windows.Controls.ComboBox
            {
                ItemsSource = _categories,
                DisplayMemberPath = "Name",
                SelectedValuePath = "CategoryIdInteger",
                Height = 30,
                Margin = new System.Windows.Thickness(0, 0, 0, 10),
                FontSize = 12
            };
            // Every category change reloads parameters, resets the prefix and rebuilds the
            // preview, in that order, through OnCategoryChanged.
            _cbCategory.SelectionChanged += (s, e) => OnCategoryChanged();

            System.Windows.Controls.TextBlock lblScope = new System.Windows.Controls.TextBlock
            {
                Text = "Phạm vi tính toán:",
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new System.Windows.Thickness(0, 0, 0, 4),
                FontSize = 12
            };
            // Current view is checked through the initializer, before the Checked handlers below
            // exist, so the default scope does not trigger a preview during construction.
            System.Windows.Controls.WrapPanel scopePanel = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 0, 0, 4) };
            _rbScopeView = new System.Windows.Controls.RadioButton { Content = "Bản vẽ hiện tại", IsChecked = true, Margin = new System.Windows.Thickness(0, 0, 12, 6), FontSize = 12 };
            _rbScopeModel = new System.Windows.Controls.RadioButton { Content = "Toàn mô hình", Margin = new System.Windows.Thickness(0, 0, 12, 6), FontSize = 12 };
            _rbScopeSelection = new System.Windows.Controls.RadioButton { Content = "Lựa chọn", Margin = new System.Windows.Thickness(0, 0, 0, 6), FontSize = 12 };
            // Checked fires only on the button that becomes checked, so one click on a scope
            // triggers exactly one preview rebuild.
            _rbScopeView.Checked += (s, e) => AutoPreview();
            _rbScopeModel.Checked += (s, e) => AutoPreview();
            _rbScopeSelection.Checked += (s, e) => AutoPreview();
            scopePanel.Children.Add(_rbScopeView);
            scopePanel.Children.Add(_rbScopeModel);
            scopePanel.Children.Add(_rbScopeSelection);

            categoryCardPanel.Children.Add(lblCat);
            categoryCardPanel.Children.Add(_cbCategory);
            categoryCardPanel.Children.Add(lblScope);
            categoryCardPanel.Children.Add(scopePanel);
            leftStack.Children.Add(categoryCard);

            // --- CARD 2: DANH SÁCH THAM SỐ ---
            System.Windows.Controls.StackPanel parameterCardPanel;
            System.Windows.Controls.Border parameterCard = CreateCard("THAM SỐ MỤC TIÊU", out parameterCardPanel);

            // The three parameter kind radios sit in their own WrapPanel so that they do not form
            // one group with the scope radios.
            System.Windows.Controls.WrapPanel pTypePanel = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 0, 0, 6) };
            _rbParamAll = new System.Windows.Controls.RadioButton { Content = "Tất cả", IsChecked = true, Margin = new System.Windows.Thickness(0, 0, 10, 4), FontSize = 11 };
            _rbParamInstance = new System.Windows.Controls.RadioButton { Content = "Thể hiện", Margin = new System.Windows.Thickness(0, 0, 10, 4), FontSize = 11 };
            _rbParamType = new System.Windows.Controls.RadioButton { Content = "Kiểu", Margin = new System.Windows.Thickness(0, 0, 0, 4), FontSize = 11 };
            // A kind change reloads the parameter list from the service. These handlers do not
            // call AutoPreview themselves, so the preview is refreshed by the next change that
            // does.
            _rbParamAll.Checked += (s, e) => ReloadParameters();
            _rbParamInstance.Checked += (s, e) => ReloadParameters();
            _rbParamType.Checked += (s, e) => ReloadParameters();
            pTypePanel.Children.Add(_rbParamAll);
            pTypePanel.Children.Add(_rbParamInstance);
            pTypePanel.Children.Add(_rbParamType);

            _tbParamSearch = new System.Windows.Controls.TextBox
            {
                Height = 26,
                Margin = new System.Windows.Thickness(0, 0, 0, 6),
                FontSize = 11,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Padding = new System.Windows.Thickness(4, 0, 4, 0)
            };
            // Typing filters the visible list on every keystroke. It does not touch IsSelected, so
            // checks on hidden items still count in BuildOptions.
            _tbParamSearch.TextChanged += (s, e) => FilterParameterList();

            // SelectionMode is Single, but which parameters get written comes from the checkbox
            // bound to IsSelected, not from the ListBox selection.
            _lbParameters = new System.Windows.Controls.ListBox
            {
                Height = 110,
                SelectionMode = System.Windows.Controls.SelectionMode.Single,
                ItemsSource = _parameters,
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            };
            // Each row is built from a code-made template with a checkbox, a scope label and a
            // name; see CreateParameterDataTemplate.
            _lbParameters.ItemTemplate = CreateParameterDataTemplate();
            parameterCardPanel.Children.Add(pTypePanel);
            parameterCardPanel.Children.Add(_tbParamSearch);
            parameterCardPanel.Children.Add(_lbParameters);
            leftStack.Children.Add(parameterCard);

            // --- CARD 3: QUY TẮC ĐÁNH SỐ ---
            System.Windows.Controls.StackPanel rulesCardPanel;
            // Card 3 holds the sort direction cards, prefix and suffix, start and step, grouping
            // mode and the duplicate-handling choice.
            System.Windows.Controls.Border rulesCard = CreateCard("QUY TẮC ĐÁNH SỐ", out rulesCardPanel);

            // --- Tiền tố / Hậu tố ---
            System.Windows.Controls.TextBlock lblNaming = new System.Windows.Controls.TextBlock
            {
                Text = "Tiền tố / Hậu tố:",
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new System.Windows.Thickness(0, 0, 0, 6),
                FontSize = 12
            };
            rulesCardPanel.Children.Add(lblNaming);

            // Hướng đánh số: 6 card sơ đồ (2 hàng × 3 cột)
            System.Windows.Controls.Grid sortGrid = new System.Windows.Controls.Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            // Three equal star columns and two auto rows give the 2 × 3 arrangement of the six
            // direction cards.
            sortGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            sortGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            sortGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            sortGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            sortGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            // The list is cleared before the cards are added so that it holds exactly the six
            // cards built here.
            _sortMethodCards.Clear();

            // Each card gets its sort method, a label and a diagram. The method is stored in the
            // card's Tag and captured by its click handler.
            System.Windows.Controls.Border cardGridLR = CreateSortMethodCard(AutoNumberingSortMethod.LeftToRightTopToBottom, "Trái-phải, trên-dưới", CreateDiagramGridLR());
            System.Windows.Controls.Grid.SetRow(cardGridLR, 0);
            System.Windows.Controls.Grid.SetColumn(cardGridLR, 0);
            sortGrid.Children.Add(cardGridLR);
            _sortMethodCards.Add(cardGridLR);

            System.Windows.Controls.Border cardTopToBottom = CreateSortMethodCard(AutoNumberingSortMethod.TopToBottom, "Trên xuống dưới", CreateDiagramTopToBottom());
            System.Windows.Controls.Grid.SetRow(cardTopToBottom, 0);
            System.Windows.Controls.Grid.SetColumn(cardTopToBottom, 1);
            sortGrid.Children.Add(cardTopToBottom);
            _sortMethodCards.Add(cardTopToBottom);

            System.Windows.Controls.Border cardLeftToRight = CreateSortMethodCard(AutoNumberingSortMethod.LeftToRight, "Trái sang phải", CreateDiagramLeftToRight());
            System.Windows.Controls.Grid.SetRow(cardLeftToRight, 0);
            System.Windows.Controls.Grid.SetColumn(cardLeftToRight, 2);
            sortGrid.Children.Add(cardLeftToRight);
            _sortMethodCards.Add(cardLeftToRight);

            // The bottom row holds Zigzag, BottomToTop and RightToLeft in columns 0, 1 and 2.
            System.Windows.Controls.Border cardZigzag = CreateSortMethodCard(AutoNumberingSortMethod.Zigzag, "Zigzag", CreateDiagramZigzag());
            System.Windows.Controls.Grid.SetRow(cardZigzag, 1);
            System.Windows.Controls.Grid.SetColumn(cardZigzag, 0);
            sortGrid.Children.Add(cardZigzag);
            _sortMethodCards.Add(cardZigzag);

            System.Windows.Controls.Border cardBottomToTop = CreateSortMethodCard(AutoNumberingSortMethod.BottomToTop, "Dưới lên trên", CreateDiagramBottomToTop());
            System.Windows.Controls.Grid.SetRow(cardBottomToTop, 1);
            System.Windows.Controls.Grid.SetColumn(cardBottomToTop, 1);
            sortGrid.Children.Add(cardBottomToTop);
            _sortMethodCards.Add(cardBottomToTop);

            System.Windows.Controls.Border cardRightToLeft = CreateSortMethodCard(AutoNumberingSortMethod.RightToLeft, "Phải sang trái", CreateDiagramRightToLeft());
            System.Windows.Controls.Grid.SetRow(cardRightToLeft, 1);
            System.Windows.Controls.Grid.SetColumn(cardRightToLeft, 2);
            sortGrid.Children.Add(cardRightToLeft);
            _sortMethodCards.Add(cardRightToLeft);

            // Runs once after all six cards exist, so the card for the default _selectedSortMethod
            // (LeftToRightTopToBottom) starts highlighted.
            UpdateSortCardVisuals();
            rulesCardPanel.Children.Add(sortGrid);

            // Hàng 1: Prefix | Suffix (chiếm trọn 1 hàng, 2 cột bằng nhau)
            System.Windows.Controls.Grid rowPrefixSuffix = new System.Windows.Controls.Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            };
            // Two equal star columns with an 8 px fixed spacer between them. The prefix and suffix
            // panels go in columns 0 and 2, leaving column 1 empty.
            rowPrefixSuffix.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            rowPrefixSuffix.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(8, System.Windows.GridUnitType.Pixel) });
            rowPrefixSuffix.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            System.Windows.Controls.StackPanel pnlPrefix = new System.Windows.Controls.StackPanel();
            pnlPrefix.Children.Add(new System.Windows.Controls.TextBlock { Text = "Tiền tố", FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold });
            // The prefix starts as "G" but is overwritten by UpdateDefaultPrefix as soon as
            // LoadCategories selects a category.
            _tbPrefix = new System.Windows.Controls.TextBox { Text = "G", Height = 26, Margin = new System.Windows.Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            // Tự động xem trước khi đổi Tiền tố
            _tbPrefix.TextChanged += (s, e) => { AutoPreview(); };
            pnlPrefix.Children.Add(_tbPrefix);
            System.Windows.Controls.Grid.SetColumn(pnlPrefix, 0);

            System.Windows.Controls.StackPanel pnlSuffix = new System.Windows.Controls.StackPanel();
            pnlSuffix.Children.Add(new System.Windows.Controls.TextBlock { Text = "Hậu tố", FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold });
            _tbSuffix = new System.Windows.Controls.TextBox { Text = "", Height = 26, Margin = new System.Windows.Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _tbSuffix.TextChanged += (s, e) => { AutoPreview(); };
            pnlSuffix.Children.Add(_tbSuffix);
            System.Windows.Controls.Grid.SetColumn(pnlSuffix, 2);

            rowPrefixSuffix.Children.Add(pnlPrefix);
            rowPrefixSuffix.Children.Add(pnlSuffix);
            rulesCardPanel.Children.Add(rowPrefixSuffix);

            // Hàng 2: Bắt đầu | Bước nhảy (chiếm trọn 1 hàng, 2 cột bằng nhau)
            System.Windows.Controls.Grid rowStartStep = new System.Windows.Controls.Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            };
            rowStartStep.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            rowStartStep.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(8, System.Windows.GridUnitType.Pixel) });
            rowStartStep.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            System.Windows.Controls.StackPanel pnlStart = new System.Windows.Controls.StackPanel();
            pnlStart.Children.Add(new System.Windows.Controls.TextBlock { Text = "Bắt đầu từ", FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold });
            // Start and step default to "1", the same value BuildOptions falls back to when
            // parsing fails.
            _tbStartNumber = new System.Windows.Controls.TextBox { Text = "1", Height = 26, Margin = new System.Windows.Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _tbStartNumber.TextChanged += (s, e) => { AutoPreview(); };
            pnlStart.Children.Add(_tbStartNumber);
            System.Windows.Controls.Grid.SetColumn(pnlStart, 0);

            System.Windows.Controls.StackPanel pnlStep = new System.Windows.Controls.StackPanel();
            pnlStep.Children.Add(new System.Windows.Controls.TextBlock { Text = "Bước nhảy", FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold });
            _tbIncrement = new System.Windows.Controls.TextBox { Text = "1", Height = 26, Margin = new System.Windows.Thickness(0, 2, 0, 0), FontSize = 12, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _tbIncrement.TextChanged += (s, e) => { AutoPreview(); };
            pnlStep.Children.Add(_tbIncrement);
            System.Windows.Controls.Grid.SetColumn(pnlStep, 2);

            rowStartStep.Children.Add(pnlStart);
            rowStartStep.Children.Add(pnlStep);
            rulesCardPanel.Children.Add(rowStartStep);

            // --- Nhóm số ---
            System.Windows.Controls.TextBlock lblFormat = new System.Windows.Controls.TextBlock
            {
                Text = "Nhóm số",
                FontSize = 11,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new System.Windows.Thickness(0, 0, 0, 2)
            };
            _cbNumberFormat = new System.Windows.Controls.ComboBox { Height = 28, Margin = new System.Windows.Thickness(0, 0, 0, 8), FontSize = 12 };
            _cbNumberFormat.Items.Add("Không có nhóm số (TRHV)");         // index 0 — None
            _cbNumberFormat.Items.Add("Có nhóm số (TG-DC-DM-TRHV)");    // index 1 — All
            _cbNumberFormat.Items.Add("Theo tầng (TRHV)");                // index 2 — PerFloor
            _cbNumberFormat.Items.Add("Theo hệ thống (TRHV)");            // index 3 — PerSystem
            // Index 1 is preselected before the handler is attached, so this does not fire a
            // preview during construction.
            _cbNumberFormat.SelectedIndex = 1;
            _cbNumberFormat.SelectionChanged += (s, e) => { AutoPreview(); };
            rulesCardPanel.Children.Add(lblFormat);
            rulesCardPanel.Children.Add(_cbNumberFormat);

            // --- Xử lý số trùng ---
            System.Windows.Controls.TextBlock lblConflict = new System.Windows.Controls.TextBlock
            {
                Text = "Xử lý số trùng",
                FontSize = 11,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new System.Windows.Thickness(0, 0, 0, 4)
            };
            System.Windows.Controls.WrapPanel conflictPanel = new System.Windows.Controls.WrapPanel();
            // Overwrite is the default. The two buttons form their own group because they share
            // conflictPanel.
            _rbOverwrite = new System.Windows.Controls.RadioButton { Content = "Ghi đè", IsChecked = true, Margin = new System.Windows.Thickness(0, 0, 10, 0), FontSize = 11 };
            _rbSkip = new System.Windows.Controls.RadioButton { Content = "Bỏ qua", Margin = new System.Windows.Thickness(0, 0, 0, 0), FontSize = 11 };
            // Switching between overwrite and skip rebuilds the preview, since SkipExisting is
            // part of the options sent to BuildWorkItems.
            _rbOverwrite.Checked += (s, e) => AutoPreview();
            _rbSkip.Checked += (s, e) => AutoPreview();
            conflictPanel.Children.Add(_rbOverwrite);
            conflictPanel.Children.Add(_rbSkip);
            rulesCardPanel.Children.Add(lblConflict);
            rulesCardPanel.Children.Add(conflictPanel);

            leftStack.Children.Add(rulesCard);
            bodyGrid.Children.Add(leftScroll);

            // --- RIGHT PANEL: Preview DataGrid ---
            System.Windows.Controls.Border rightCard = new System.Windows.Controls.Border
            {
                Background = System.Windows.Media.Brushes.White,
                CornerRadius = new System.Windows.CornerRadius(6),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 224, 230)),
                BorderThickness = new System.Windows.Thickness(1),
                Padding = new System.Windows.Thickness(10)
            };
            System.Windows.Controls.Grid.SetColumn(rightCard, 1);

            System.Windows.Controls.Grid rightGrid = new System.Windows.Controls.Grid();
            rightGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            rightGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            System.Windows.Controls.TextBlock lblPreview = new System.Windows.Controls.TextBlock
            {
                Text = "Dự kiến Thay đổi",
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 13,
                Margin = new System.Windows.Thickness(2, 0, 0, 8),
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(40, 50, 60))
            };
            rightGrid.Children.Add(lblPreview);

            // Read-only grid with columns defined by hand. Extended selection only lets the user
            // select rows; RunApply ignores the selection and applies every preview row.
            _grid = new System.Windows.Controls.DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                IsReadOnly = true,
                SelectionMode = System.Windows.Controls.DataGridSelectionMode.Extended,
                GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(235, 238, 242)),
                Background = System.Windows.Media.Brushes.White,
                RowHeight = 26,
                FontSize = 12,
                ItemsSource = _previewItems
            };
            System.Windows.Controls.Grid.SetRow(_grid, 1);

            // Binding paths are property names of AutoNumberingWorkItem given as strings. A
            // renamed property shows an empty column instead of failing at compile time.
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "ID", Binding = new System.Windows.Data.Binding("ElementId"), Width = 45 });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "Category", Binding = new System.Windows.Data.Binding("CategoryName"), Width = 110 });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "Object Name", Binding = new System.Windows.Data.Binding("ElementName"), Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star) });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "Current Value", Binding = new System.Windows.Data.Binding("OldValue"), Width = 120 });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "New Value", Binding = new System.Windows.Data.Binding("NewValue"), Width = 110 });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "Target Param", Binding = new System.Windows.Data.Binding("ParameterName"), Width = 120 });
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = "ZoneName", Binding = new System.Windows.Data.Binding("ZoneName"), Width = 100 });
            rightGrid.Children.Add(_grid);

            rightCard.Child = rightGrid;
            bodyGrid.Children.Add(rightCard);
            mainGrid.Children.Add(bodyGrid);

            // =========================================================
            // 3. RIBBON FOOTER BAR
            // =========================================================
            System.Windows.Controls.Border footerBar = new System.Windows.Controls.Border
            {
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 224, 230)),
                BorderThickness = new System.Windows.Thickness(0, 1, 0, 0),
                Padding = new System.Windows.Thickness(20, 10, 20, 10)
            };
            System.Windows.Controls.Grid.SetRow(footerBar, 2);

            System.Windows.Controls.Grid footerInner = new System.Windows.Controls.Grid();
            footerInner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            footerInner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            // Shared status line. RunPreview and LoadCategories write their outcome here, starting
            // from "Sẵn sàng".
            _tbStatusSummary = new System.Windows.Controls.TextBlock
            {
                Text = "Sẵn sàng",
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 100, 110))
            };
            footerInner.Children.Add(_tbStatusSummary);

            System.Windows.Controls.StackPanel buttonGroup = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            System.Windows.Controls.Grid.SetColumn(buttonGroup, 1);

            // Preview can be run by hand as well, which rebuilds the preview with the current
            // settings just as any automatic trigger does.
            System.Windows.Controls.Button btnPreview = CreateModernButton("Xem trước",
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 235, 240)),
                System.Windows.Media.Brushes.Black, 95);
            btnPreview.Click += (s, e) => RunPreview();
            buttonGroup.Children.Add(btnPreview);

            // Apply calls RunApply, which writes exactly the rows currently in the preview grid.
            _btnApply = CreateModernButton("Áp dụng",
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(24, 119, 202)),
                System.Windows.Media.Brushes.White, 140);
            _btnApply.FontWeight = System.Windows.FontWeights.Bold;
            // Disabled at start. Only RunPreview enables it, when it finds at least one item.
            _btnApply.IsEnabled = false;
            _btnApply.Click += (s, e) => RunApply();
            buttonGroup.Children.Add(_btnApply);

            System.Windows.Controls.Button btnCancel = CreateModernButton("Đóng",
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240)),
                System.Windows.Media.Brushes.Black, 80);
            // Close only closes the window; nothing that has not been applied is written.
            btnCancel.Click += (s, e) => Close();
            buttonGroup.Children.Add(btnCancel);

            footerInner.Children.Add(buttonGroup);
            footerBar.Child = footerInner;
            mainGrid.Children.Add(footerBar);
        }

        // =========================================================
        // UI HELPERS
        // =========================================================

        private System.Windows.Controls.Border CreateCard(string headerTitle, out System.Windows.Controls.StackPanel contentPanel)
        {
            // Shared card frame. Its 10 px bottom margin spaces the stacked cards in the left
            // column.
            System.Windows.Controls.Border card = new System.Windows.Controls.Border
            {
                Background = System.Windows.Media.Brushes.White,
                CornerRadius = new System.Windows.CornerRadius(6),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 224, 230)),
                BorderThickness = new System.Windows.Thickness(1),
                Padding = new System.Windows.Thickness(12),
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };

            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel();
            System.Windows.Controls.TextBlock tbHeader = new System.Windows.Controls.TextBlock
            {
                Text = headerTitle,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 80, 140)),
                Margin = new System.Windows.Thickness(0, 0, 0, 8)
            };
            sp.Children.Add(tbHeader);

            // The caller receives this empty panel through the out parameter and adds the
            // section's controls to it, below the header text.
            contentPanel = new System.Windows.Controls.StackPanel();
            sp.Children.Add(contentPanel);

            card.Child = sp;
            return card;
        }

        /// <summary>
        /// All footer buttons are 32 px high with a 6 px left margin. Only the width, colors and
        /// text vary per button.
        /// </summary>
        private System.Windows.Controls.Button CreateModernButton(string text, System.Windows.Media.Brush bg, System.Windows.Media.Brush fg, double width)
        {
            return new System.Windows.Controls.Button
            {
                Content = text,
                Background = bg,
                Foreground = fg,
                Width = width,
                Height = 32,
                Margin = new System.Windows.Thickness(6, 0, 0, 0),
                FontSize = 12,
                Cursor = System.Windows.Input.Cursors.Hand
            };
        }

        /// <summary>
        /// Builds the list item template in code with FrameworkElementFactory. The result is a
        /// horizontal row of a checkbox bound to IsSelected, the ScopeLabel text and the Name text
        /// of a TargetParameterItem.
        /// </summary>
        private System.Windows.DataTemplate CreateParameterDataTemplate()
        {
            System.Windows.DataTemplate dt = new System.Windows.DataTemplate();

            // Root horizontal panel
            System.Windows.FrameworkElementFactory factory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            // Horizontal stack so that the checkbox, scope label and name sit on one line.
            factory.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            // Checkbox binding
            System.Windows.FrameworkElementFactory chkFactory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            // The two-way binding writes the checkbox state back to the item's IsSelected, which
            // is the only place the chosen targets are stored. BuildOptions reads it from
            // _allLoadedParams.
            chkFactory.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsSelected") { Mode = System.Windows.Data.BindingMode.TwoWay });
            chkFactory.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            chkFactory.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(2, 0, 6, 0));

            // Hook handler for preview update automatically when checkbox is toggled
            chkFactory.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                new System.Windows.RoutedEventHandler((s, e) => { AutoPreview(); }));

            // The Click handler hooked above runs after the toggle has already changed IsChecked
            // and pushed it through the binding, so the preview it triggers sees the new
            // IsSelected value.
            factory.AppendChild(chkFactory);

            // ScopeLabel (Type / Instance)
            System.Windows.FrameworkElementFactory scopeText = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            // ScopeLabel is shown in small grey bold text so that type and instance parameters
            // with the same name can be told apart.
            scopeText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("ScopeLabel"));
            scopeText.SetValue(System.Windows.Controls.TextBlock.ForegroundProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(100, 110, 120)));
            scopeText.SetValue(System.Windows.Controls.TextBlock.FontWeightProperty, System.Windows.FontWeights.SemiBold);
            scopeText.SetValue(System.Windows.Controls.TextBlock.FontSizeProperty, 10.0);
            scopeText.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(0, 0, 6, 0));
            scopeText.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            factory.AppendChild(scopeText);

            // Display Name text
            System.Windows.FrameworkElementFactory nameText = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            // Name is the shown text, while the search in FilterParameterList matches DisplayName
            // instead.
            nameText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("Name"));
            nameText.SetValue(System.Windows.Controls.TextBlock.FontSizeProperty, 11.5);
            nameText.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            factory.AppendChild(nameText);

            // The factory tree becomes the template's visual tree, and WPF builds a fresh copy of
            // it for every list row.
            dt.VisualTree = factory;
            return dt;
        }

        // =========================================================
        // DATA LOAD & CONTROLLER
        // =========================================================

        private void LoadCategories()
        {
            // Any exception from loading is caught and shown in the status line, so the window
            // still opens with an empty category list.
            try
            {
                // The service result is copied into the bound collection item by item, so the
                // combo box, bound to _categories, sees the change.
                System.Collections.Generic.List<NumberingCategoryItem> cats =
                    AutoNumberingService.GetCategoryItems(_uidoc.Document);
                _categories.Clear();
                foreach (NumberingCategoryItem item in cats)
                    _categories.Add(item);

                // With no categories nothing is selected, so OnCategoryChanged never runs and the
                // preview stays empty.
                if (_categories.Count > 0)
                {
                    // Mặc định chọn dòng đầu tiên có số lượng > 0
                    int preferredIndex = 0;
                    // Picks the first category with ElementCount > 0. If all counts are 0,
                    // preferredIndex stays 0. Example: counts [0, 0, 5, 2] select index 2.
                    for (int i = 0; i < _categories.Count; i++)
                    {
                        if (_categories[i].ElementCount > 0)
                        {
                            preferredIndex = i;
                            break;
                        }
                    }
                    // The combo box starts at index -1, so setting any index here raises
                    // SelectionChanged, which already runs OnCategoryChanged through the handler.
                    _cbCategory.SelectedIndex = preferredIndex;
                    // Running it here as well means the parameter list, prefix and preview are
                    // rebuilt for the chosen category before the window is shown.
                    OnCategoryChanged();
                }
                else
                {
                    // The null check guards the status text. InitializeWindowUI has already
                    // created it when this runs from the constructor.
                    if (_tbStatusSummary != null) _tbStatusSummary.Text = "Không tìm thấy danh mục đối tượng.";
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown; the stack trace is dropped.
                if (_tbStatusSummary != null) _tbStatusSummary.Text = "Lỗi: " + ex.Message;
            }
        }

        /// <summary>
        /// Order matters: parameters are reloaded first so that BuildOptions sees the new
        /// category's list. The prefix is set next, and the preview is rebuilt last.
        /// </summary>
        private void OnCategoryChanged()
        {
            // Replaces _allLoadedParams with the list for the new category, so checks on the old
            // category's parameters are no longer read.
            ReloadParameters();

            // Auto-fill prefix default theo category hiện tại
            UpdateDefaultPrefix();

            // Setting _tbPrefix.Text above already fires TextChanged and a preview when the prefix
            // changes. This call covers the case where the prefix text stays the same.
            AutoPreview();
        }

        /// <summary>
        /// Gán giá trị chữ Prefix mặc định tương ứng từng danh mục BIM phổ biến
        /// </summary>
        private void UpdateDefaultPrefix()
        {
            // Nothing is changed when no category is selected, so the prefix box keeps whatever it
            // holds.
            NumberingCategoryItem cat = _cbCategory.SelectedItem as NumberingCategoryItem;
            if (cat == null) return;

            // A category's own DefaultPrefix always wins over the name-based guesses below. An
            // empty or null value falls through to them.
            if (!string.IsNullOrEmpty(cat.DefaultPrefix))
            {
                _tbPrefix.Text = cat.DefaultPrefix;
                return;
            }

            // The name is lower-cased with the invariant culture so that the English keywords
            // match regardless of their casing. A null name becomes an empty string and ends on
            // the default "E".
            string catName = (cat.Name ?? string.Empty).ToLowerInvariant();
            // Checks run top to bottom and the first Contains match wins, so when a name contains
            // several keywords, the order of these branches decides the prefix. Names with no
            // keyword get "E".
            if (catName.Contains("doors") || catName.Contains("cửa đi")) _tbPrefix.Text = "G";
            else if (catName.Contains("windows") || catName.Contains("cửa sổ")) _tbPrefix.Text = "S";
            else if (catName.Contains("curtain wall") || catName.Contains("tường rèm")) _tbPrefix.Text = "W";
            else if ((catName.Contains("columns") && !catName.Contains("structural columns")) || catName.Contains("cột nhà")) _tbPrefix.Text = "CN";
            else if (catName.Contains("structural columns") || catName.Contains("cột thép")) _tbPrefix.Text = "CS";
            else if (catName.Contains("walls") || catName.Contains("tường")) _tbPrefix.Text = "T";
            else if (catName.Contains("nhóm tường") || catName.Contains("wall groups")) _tbPrefix.Text = "NT";
            else if (catName.Contains("floors") || catName.Contains("sàn")) _tbPrefix.Text = "F";
            else if (catName.Contains("pipe curves") || catName.Contains("ống nước")) _tbPrefix.Text = "OD";
            else if (catName.Contains("ống mềm") || catName.Contains("flexible pipes")) _tbPrefix.Text = "OM";
            else if (catName.Contains("electrical circuits") || catName.Contains("mạch điện")) _tbPrefix.Text = "C";
            else if ((catName.Contains("ducts") && !catName.Contains("flex ducts")) || catName.Contains("ống gió")) _tbPrefix.Text = "HV";
            else if (catName.Contains("phụ kiện gió") || catName.Contains("duct fittings")) _tbPrefix.Text = "PKHV";
            else if (catName.Contains("flex ducts") || catName.Contains("gió mềm")) _tbPrefix.Text = "GM";
            else if (catName.Contains("pipe fittings") || catName.Contains("phụ kiện nước")) _tbPrefix.Text = "CS";
            else if (catName.Contains("pipe accessories") || catName.Contains("phụ kiện hệ nước")) _tbPrefix.Text = "PHKD";
            else if (catName.Contains("fire protection systems") || catName.Contains("hệ thống cháy")) _tbPrefix.Text = "HT";
            else if (catName.Contains("mep slab openings") || catName.Contains("khoét mep")) _tbPrefix.Text = "KM";
            else if (catName.Contains("column openings") || catName.Contains("khoét cột nhà")) _tbPrefix.Text = "KCN";
            else if (catName.Contains("ceilings") || catName.Contains("trần")) _tbPrefix.Text = "TR";
            else if (catName.Contains("pipe insulations") || catName.Contains("bảo ôn ống")) _tbPrefix.Text = "BOO";
            else if (catName.Contains("duct insulations") || catName.Contains("bảo ôn ống gió")) _tbPrefix.Text = "BOHV";
            else if (catName.Contains("conduits") || catName.Contains("ống luồn")) _tbPrefix.Text = "OL";
            else _tbPrefix.Text = "E";
        }

        /// <summary>
        /// Rebuilds the full parameter list for the selected category and kind filter, then
        /// reapplies the search text to produce the visible list.
        /// </summary>
        private void ReloadParameters()
        {
            NumberingCategoryItem selectedCat = _cbCategory.SelectedItem as NumberingCategoryItem;
            // With no category, both the visible and the full list are emptied, so BuildOptions
            // later finds no target parameters.
            if (selectedCat == null)
            {
                _parameters.Clear();
                // The full list is declared later in the class with an initializer, so it is never
                // null even when this runs from the constructor.
                _allLoadedParams.Clear();
                return;
            }

            // All is the fallback when neither Instance nor Type is checked.
            ParameterScopeFilter scopeFilter = ParameterScopeFilter.All;
            if (_rbParamInstance.IsChecked == true) scopeFilter = ParameterScopeFilter.InstanceOnly;
            else if (_rbParamType.IsChecked == true) scopeFilter = ParameterScopeFilter.TypeOnly;

            // The full list is swapped for the service result, and the IsSelected state is
            // whatever the returned items carry.
            _allLoadedParams = AutoNumberingService.GetTargetParameters(_uidoc.Document, selectedCat, scopeFilter);
            // The current search text is applied to the new list at once, so an active filter
            // survives a category or kind change.
            FilterParameterList();
        }

        /// <summary>
        /// Rebuilds the visible list from _allLoadedParams, keeping items whose DisplayName
        /// contains the trimmed search text ignoring case. Example: "mark" keeps "Mark" and "Type
        /// Mark".
        /// </summary>
        private void FilterParameterList()
        {
            // Leading and trailing spaces are dropped, so a search of only spaces shows every
            // item.
            string search = _tbParamSearch.Text != null ? _tbParamSearch.Text.Trim() : string.Empty;
            _parameters.Clear();
            foreach (TargetParameterItem item in _allLoadedParams)
            {
                // An empty search keeps every item. The check is ordinal and ignores case, so the
                // UI culture does not change the match.
                if (string.IsNullOrEmpty(search) ||
                    item.DisplayName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    _parameters.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads every control into one AutoNumberingOptions. It returns null only when no category
        /// is selected, and every other field gets a usable value.
        /// </summary>
        private AutoNumberingOptions BuildOptions()
        {
            NumberingCategoryItem cat = _cbCategory.SelectedItem as NumberingCategoryItem;
            // RunPreview treats the null result as "no category" and clears the preview.
            if (cat == null) return null;

            // CurrentView is the default when neither of the other two scopes is checked.
            AutoNumberingScope scope = AutoNumberingScope.CurrentView;
            if (_rbScopeModel.IsChecked == true) scope = AutoNumberingScope.EntireModel;
            else if (_rbScopeSelection.IsChecked == true) scope = AutoNumberingScope.SelectedElements;

            AutoNumberingSortMethod method = _selectedSortMethod;

            int start;
            // int.TryParse accepts signs and leading zeros: "05" gives 5 and "-3" gives -3. Empty
            // text or "abc" falls back to 1. Values outside the int range also fail to parse and
            // fall back to 1.
            if (!int.TryParse(_tbStartNumber.Text, out start)) start = 1;
            int inc;
            // The step is parsed the same way, so 0 or a negative step is passed on unchanged.
            // Only text that does not parse becomes 1.
            if (!int.TryParse(_tbIncrement.Text, out inc)) inc = 1;

            // TargetParameters is taken from the full _allLoadedParams, not the filtered
            // _parameters. A parameter hidden by the search but still checked is therefore still
            // written. Null text boxes fall back to empty strings.
            return new AutoNumberingOptions
            {
                Category = cat,
                Scope = scope,
                SortMethod = method,
                TargetParameters = _allLoadedParams.Where(p => p.IsSelected).ToList(),
                Prefix = _tbPrefix.Text ?? string.Empty,
                Suffix = _tbSuffix.Text ?? string.Empty,
                StartNumber = start,
                Increment = inc,
                FormatString = null, // the grouping mode is no number format: the service uses its default
                SkipExisting = _rbSkip.IsChecked == true
            };
        }

        /// <summary>
        /// Every automatic trigger goes through this one call, so changing it changes what all the
        /// UI handlers do at once.
        /// </summary>
        private void AutoPreview()
        {
            RunPreview();
        }

        /// <summary>
        /// Rebuilds the whole preview from the current options. It clears the old rows first, then
        /// sets the Apply button and the status text to match the result.
        /// </summary>
        private void RunPreview()
        {
            AutoNumberingOptions opt = BuildOptions();
            // No category means no preview, and Apply is disabled so that stale rows cannot be
            // written.
            if (opt == null || opt.Category == null)
            {
                _previewItems.Clear();
                _btnApply.IsEnabled = false;
                _tbStatusSummary.Text = "Vui lòng chọn danh mục đối tượng.";
                return;
            }

            // With no checked parameter the service is not called at all. The grid is cleared and
            // Apply is disabled.
            if (opt.TargetParameters.Count == 0)
            {
                _previewItems.Clear();
                _btnApply.IsEnabled = false;
                _tbStatusSummary.Text = "Vui lòng chọn tham số mục tiêu.";
                return;
            }

            // BuildWorkItems receives the UIDocument, not just the Document, along with the
            // options. The returned rows replace the old ones completely.
            List<AutoNumberingWorkItem> items = AutoNumberingService.BuildWorkItems(_uidoc, opt);
            _previewItems.Clear();
            foreach (AutoNumberingWorkItem w in items) _previewItems.Add(w);

            // Apply is enabled only when at least one row exists. Example: 12 rows give "Xem
            // trước: 12 đối tượng sẽ cập nhật."
            if (_previewItems.Count > 0)
            {
                _btnApply.IsEnabled = true;
                _tbStatusSummary.Text = string.Format("Xem trước: {0} đối tượng sẽ cập nhật.", _previewItems.Count);
            }
            else
            {
                _btnApply.IsEnabled = false;
                _tbStatusSummary.Text = "Không tìm thấy đối tượng nào khớp phạm vi/khu vực.";
            }
        }

        /// <summary>
        /// Writes the rows currently in the preview, reports the totals from the service, and then
        /// rebuilds the preview so that the "Current Value" column reflects what was written.
        /// </summary>
        private void RunApply()
        {
            // Guard for a preview that has gone empty. It warns and returns without calling the
            // service.
            if (_previewItems.Count == 0)
            {
                System.Windows.MessageBox.Show("Không có phạm vi hoạt động để cập nhật.",
                    "Đánh số tự động", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // ToList passes a separate list of the same row objects, so clearing _previewItems in
            // the RunPreview that follows does not empty the list the service received.
            BatchRenameExecutionResult result = AutoNumberingService.ApplyNumbering(
                _uidoc.Document,
                _previewItems.ToList());

            // Total, Updated, Skipped and Failed are shown exactly as the service counted them.
            string msg = string.Format("Hoàn thành!\n\nTổng đối tượng: {0}\nĐã cập nhật: {1}\nBỏ qua: {2}\nLỗi: {3}",
                result.Total, result.Updated, result.Skipped, result.Failed);

            // At most the first 8 failure details are appended. Example: 20 failures list details
            // 1 to 8, while the count line still says 20.
            if (result.Failed > 0 && result.FailureDetails.Count > 0)
            {
                msg += "\n\nChi tiết lỗi:\n" + string.Join("\n", result.FailureDetails.Take(8));
            }

            // A warning icon is used when any item failed, and an information icon otherwise. The
            // preview is rebuilt after the user closes this box.
            System.Windows.MessageBox.Show(msg, "Đánh số tự động (4D)", System.Windows.MessageBoxButton.OK,
                result.Failed > 0 ? System.Windows.MessageBoxImage.Warning : System.Windows.MessageBoxImage.Information);

            // Tự động cập nhật lại preview để cập nhật số hiện tại
            RunPreview();
        }

        // =========================================================
        // SORT METHOD CARD BUILDER
        // Mỗi card = Border bấm được + sơ đồ vẽ + nhãn tiếng Việt
        // =========================================================

        private System.Collections.Generic.List<TargetParameterItem> _allLoadedParams
            = new System.Collections.Generic.List<TargetParameterItem>();

        /// <summary>
        /// Tạo 1 card chọn hướng đánh số: sơ đồ hình học + nhãn Việt.
        /// </summary>
        private System.Windows.Controls.Border CreateSortMethodCard(
            AutoNumberingSortMethod method,
            string title,
            System.Windows.UIElement diagram)
        {
            // Tag holds the card's sort method. UpdateSortCardVisuals reads it back to tell the
            // selected card from the others.
            System.Windows.Controls.Border card = new System.Windows.Controls.Border
            {
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220,224,230)),
                BorderThickness = new System.Windows.Thickness(1.5),
                CornerRadius = new System.Windows.CornerRadius(6),
                Padding = new System.Windows.Thickness(4, 5, 4, 5),
                Margin = new System.Windows.Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = method
            };

            // The diagram is stacked above its label and centered in the card.
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            // Sơ đồ hình học (Border + text)
            System.Windows.Controls.Border diagramBorder = new System.Windows.Controls.Border
            {
                Height = 36,
                Width = 78,
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(248,250,252)),
                CornerRadius = new System.Windows.CornerRadius(4),
                Margin = new System.Windows.Thickness(0, 0, 0, 4),
                Child = diagram
            };
            // The diagram sits inside a fixed 78 × 36 box, so every card has the same size
            // whatever its diagram contains.
            sp.Children.Add(diagramBorder);

            // Nhãn tiếng Việt rõ ràng
            System.Windows.Controls.TextBlock lbl = new System.Windows.Controls.TextBlock
            {
                Text = title,
                FontSize = 10.5,
                FontWeight = System.Windows.FontWeights.SemiBold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(40,50,65)),
                TextAlignment = System.Windows.TextAlignment.Center
            };
            sp.Children.Add(lbl);

            // The card's click and hover handlers below capture both this card and its method.
            card.Child = sp;

            // Click → chọn & preview
            card.MouseDown += (s, e) =>
            {
                // Stores the clicked method as the single selected sort method that BuildOptions
                // reads.
                _selectedSortMethod = method;
                // All cards are repainted, so the previously selected card loses its highlight
                // before the new preview is built.
                UpdateSortCardVisuals();
                AutoPreview();
            };
            // Hover colors apply only to unselected cards, so hovering never hides the selected
            // card's highlight.
            card.MouseEnter += (s, e) =>
            {
                // The same check on leave means the selected card keeps the colors set by
                // UpdateSortCardVisuals.
                if (_selectedSortMethod != method)
                {
                    card.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(245,248,255));
                    card.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(180,205,245));
                }
            };
            // Leaving an unselected card restores the same white background and grey border that
            // UpdateSortCardVisuals uses.
            card.MouseLeave += (s, e) =>
            {
                if (_selectedSortMethod != method)
                {
                    card.Background = System.Windows.Media.Brushes.White;
                    card.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(220,224,230));
                }
            };

            // The caller places the card in the grid and adds it to _sortMethodCards; otherwise it
            // is never repainted when the selection changes.
            return card;
        }

        /// <summary>
        /// Repaints every registered card. The one whose Tag equals _selectedSortMethod gets a blue
        /// border 2 px thick on a light blue background, and all others get a grey 1.5 px border on
        /// white.
        /// </summary>
        private void UpdateSortCardVisuals()
        {
            foreach (System.Windows.Controls.Border card in _sortMethodCards)
            {
                // Cards without a sort method in their Tag are left unchanged.
                if (!(card.Tag is AutoNumberingSortMethod)) continue;
                AutoNumberingSortMethod cardMethod = (AutoNumberingSortMethod)card.Tag;
                // Exactly one card matches, because every card in the list holds a different
                // method.
                bool selected = (cardMethod == _selectedSortMethod);
                card.Background = selected
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(235,245,255))
                    : System.Windows.Media.Brushes.White;
                card.BorderBrush = selected
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(41,151,255))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220,224,230));
                card.BorderThickness = selected
                    ? new System.Windows.Thickness(2)
                    : new System.Windows.Thickness(1.5);
            }
        }

        // ---- DIAGRAM BUILDERS ----
        // Dùng Border + TextBlock đơn giản

        /// <summary>Helper: tạo 1 badge số nhỏ (Border + TextBlock)</summary>
        private static System.Windows.Controls.Border CreateMiniBadge(string num)
        {
            // Small blue badge, 18 × 15, that shows one step number in the direction diagrams.
            return new System.Windows.Controls.Border
            {
                Width = 18,
                Height = 15,
                CornerRadius = new System.Windows.CornerRadius(3),
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(41,151,255)),
                Margin = new System.Windows.Thickness(1),
                Child = new System.Windows.Controls.TextBlock
                {
                    Text = num,
                    FontSize = 9.5,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.White,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                }
            };
        }

        /// <summary>Helper: tạo mũi tên ngang/dọc bằng TextBlock đơn giản (không Polygon)</summary>
        private static System.Windows.Controls.TextBlock CreateMiniArrow(string arrow)
        {
            // Arrow drawn as plain text in the same blue as the badges, placed between them.
            return new System.Windows.Controls.TextBlock
            {
                Text = arrow,
                FontSize = 10,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(41,151,255)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(2, 0, 2, 0)
            };
        }

        /// <summary>Sơ đồ: Trái→Phải → Từ trên xuống — 2 hàng × 2 cột</summary>
        private static System.Windows.UIElement CreateDiagramGridLR()
        {
            // Two rows: 1 → 2 on top and 3 → 4 below. This shows row-by-row numbering from left to
            // right, top row first.
            System.Windows.Controls.Grid g = new System.Windows.Controls.Grid
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            // Each row is a centered horizontal strip of badge, arrow and badge.
            System.Windows.Controls.StackPanel row0 = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            row0.Children.Add(CreateMiniBadge("1"));
            row0.Children.Add(CreateMiniArrow("->"));
            row0.Children.Add(CreateMiniBadge("2"));
            System.Windows.Controls.Grid.SetRow(row0, 0);

            System.Windows.Controls.StackPanel row1 = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 2, 0, 0)
            };
            row1.Children.Add(CreateMiniBadge("3"));
            row1.Children.Add(CreateMiniArrow("->"));
            row1.Children.Add(CreateMiniBadge("4"));
            System.Windows.Controls.Grid.SetRow(row1, 1);

            g.Children.Add(row0);
            g.Children.Add(row1);
            return g;
        }

        /// <summary>Sơ đồ: Từ trên xuống — mũi tên dạng text " v " (chữ V)</summary>
        private static System.Windows.UIElement CreateDiagramTopToBottom()
        {
            // Badges 1, 2 and 3 are laid out horizontally with "v" text between them to suggest
            // top-to-bottom order.
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            sp.Children.Add(CreateMiniBadge("1"));
            sp.Children.Add(CreateMiniArrow("v"));
            sp.Children.Add(CreateMiniBadge("2"));
            sp.Children.Add(CreateMiniArrow("v"));
            sp.Children.Add(CreateMiniBadge("3"));
            return sp;
        }

        /// <summary>Sơ đồ: Trái→Phải theo hàng (từng hàng hoàn tất trước hàng dưới)</summary>
        private static System.Windows.UIElement CreateDiagramLeftToRight()
        {
            // Three badges in one row with "->" between them, numbered left to right.
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            sp.Children.Add(CreateMiniBadge("1"));
            sp.Children.Add(CreateMiniArrow("->"));
            sp.Children.Add(CreateMiniBadge("2"));
            sp.Children.Add(CreateMiniArrow("->"));
            sp.Children.Add(CreateMiniBadge("3"));
            return sp;
        }

        /// <summary>Sơ đồ: Zigzag — hàng 1 trái→phải, hàng 2 phải→trái</summary>
        private static System.Windows.UIElement CreateDiagramZigzag()
        {
            // Same two-row layout as the grid diagram, but the second row runs backwards.
            System.Windows.Controls.Grid g = new System.Windows.Controls.Grid
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            System.Windows.Controls.StackPanel row0 = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            row0.Children.Add(CreateMiniBadge("1"));
            row0.Children.Add(CreateMiniArrow("->"));
            row0.Children.Add(CreateMiniBadge("2"));
            System.Windows.Controls.Grid.SetRow(row0, 0);

            System.Windows.Controls.StackPanel row1 = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 2, 0, 0)
            };
            // Badge 4 is placed left of 3 with a "<-" arrow, so the second row reads right to left
            // and continues from 2.
            row1.Children.Add(CreateMiniBadge("4"));
            row1.Children.Add(CreateMiniArrow("<-"));
            row1.Children.Add(CreateMiniBadge("3"));
            System.Windows.Controls.Grid.SetRow(row1, 1);

            g.Children.Add(row0);
            g.Children.Add(row1);
            return g;
        }

        /// <summary>Sơ đồ: Phải→Trái — từ phải sang trái theo hàng</summary>
        private static System.Windows.UIElement CreateDiagramRightToLeft()
        {
            // Badges are laid out 3, 2, 1 from left to right with "<-" arrows, so numbering starts
            // at the right end.
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            sp.Children.Add(CreateMiniBadge("3"));
            sp.Children.Add(CreateMiniArrow("<-"));
            sp.Children.Add(CreateMiniBadge("2"));
            sp.Children.Add(CreateMiniArrow("<-"));
            sp.Children.Add(CreateMiniBadge("1"));
            return sp;
        }

        /// <summary>Sơ đồ: Từ dưới lên</summary>
        private static System.Windows.UIElement CreateDiagramBottomToTop()
        {
            // Badges are laid out 3, 2, 1 with "^" text between them to suggest bottom-to-top
            // order.
            System.Windows.Controls.StackPanel sp = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            sp.Children.Add(CreateMiniBadge("3"));
            sp.Children.Add(CreateMiniArrow("^"));
            sp.Children.Add(CreateMiniBadge("2"));
            sp.Children.Add(CreateMiniArrow("^"));
            sp.Children.Add(CreateMiniBadge("1"));
            return sp;
        }
    }
}
