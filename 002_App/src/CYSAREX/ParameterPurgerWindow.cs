/*
 * Builds a WPF window in code that lists the parameters gathered by ParameterPurgerService for a
 * Revit document. It lets the user narrow the list and tick items, then hands the ticked removable
 * ones back to the service for deletion. LoadParameters fills _allParams from the service,
 * ApplyFilters copies the matching items into _filteredParams (the grid's ItemsSource), and every
 * selection change ends in UpdateStatusSummary, which recounts and enables the delete button. The
 * ticks live on the items themselves, so the grid checkboxes, the chip buttons and the header
 * checkbox all share one selection state. The controls must exist before the first load, and after
 * a deletion the whole list is reloaded from the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Sorting;
using Document = Autodesk.Revit.DB.Document;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using UiStrings = Resources.UiStrings;
using SystemBrushes = System.Windows.Media.Brushes;
using SystemColor = System.Windows.Media.Color;
using SystemFontFamily = System.Windows.Media.FontFamily;
using SystemMessageBox = System.Windows.MessageBox;
using SystemPoint = System.Windows.Point;

namespace CYSAREX
{
    /// <summary>
    /// Window with no markup: every control is created in InitializeUI and kept in a field, so the
    /// filter, selection and status methods can read and update it later.
    /// </summary>
    public class ParameterPurgerWindow : Window
    {
        /// <summary>
        /// _uidoc is only used in the constructor to obtain _doc, which is the document passed to
        /// the service for both collecting and purging.
        /// </summary>
        private readonly UIDocument _uidoc;
        private readonly Document _doc;

        /// <summary>
        /// Every collected parameter, replaced as a whole by LoadParameters. Selection counts and
        /// deletion read this list rather than the visible one, so items that are ticked and then
        /// hidden by a filter are still counted and still deleted.
        /// </summary>
        private List<ParameterPurgeItem> _allParams;
        /// <summary>
        /// The visible subset and the grid's ItemsSource. ApplyFilters clears and refills this same
        /// instance. It must not be reassigned, because the grid and GridSelectionHelper keep the
        /// reference handed to them in InitializeUI.
        /// </summary>
        private ObservableCollection<ParameterPurgeItem> _filteredParams;

        // Controls
        private TextBox _tbSearch;
        /// <summary>
        /// The group box items are rebuilt on every load from the collected group names. The scope
        /// and kind boxes have fixed items whose positions ApplyFilters depends on.
        /// </summary>
        private ComboBox _cbGroupFilter;
        private ComboBox _cbScopeFilter;
        private ComboBox _cbTypeFilter;
        private DataGrid _gridParams;
        /// <summary>
        /// Header checkbox of the first column. SetSelectionForAll sets its state, but
        /// InvertSelection, SelectByPattern and refiltering do not, so it can disagree with the
        /// rows below it.
        /// </summary>
        private CheckBox _chkMasterHeader;
        private TextBlock _tbStatus;
        /// <summary>
        /// Starts disabled. Its label and enabled state are rewritten by every UpdateStatusSummary
        /// call.
        /// </summary>
        private Button _btnDelete;

        /// <summary>
        /// Order matters here. Both lists are created before InitializeUI because the grid binds to
        /// _filteredParams there. LoadParameters runs last because it fills _cbGroupFilter and
        /// writes to _tbStatus and _btnDelete, which exist only after InitializeUI.
        /// </summary>
        public ParameterPurgerWindow(UIDocument uidoc)
        {
            _uidoc = uidoc;
            // A null uidoc yields a null _doc here instead of throwing; the header badge then
            // shows the non-family label.
            _doc = uidoc?.Document;
            _allParams = new List<ParameterPurgeItem>();
            _filteredParams = new ObservableCollection<ParameterPurgeItem>();

            InitializeUI();
            LoadParameters();
        }

        /// <summary>
        /// Builds a five-row layout: header in row 0, filters in row 1, selection chips in row 2,
        /// the grid in the star-sized row 3 that takes all leftover height, and the status and
        /// action bar in row 4. Handlers are wired here, but no parameter data is read.
        /// </summary>
        private void InitializeUI()
        {
            Title = UiStrings.IV();
            Width = 1060;
            Height = 720;
            MinWidth = 880;
            MinHeight = 560;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(SystemColor.FromRgb(241, 245, 249));
            FontFamily = new SystemFontFamily(UiStrings.gX());

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // 1. Header
            var headerBorder = new Border
            {
                Background = new LinearGradientBrush(SystemColor.FromRgb(15, 23, 42), SystemColor.FromRgb(30, 41, 59), new SystemPoint(0, 0), new SystemPoint(1, 1)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(22, 14, 22, 14)
            };
            // The star column holds the title and takes the free width, while the auto column
            // keeps the document-mode badge at the right edge.
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var titlePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var titleFlex = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var iconBorder = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(8),
                Background = new LinearGradientBrush(SystemColor.FromRgb(239, 68, 68), SystemColor.FromRgb(220, 38, 38), new SystemPoint(0, 0), new SystemPoint(0, 1)),
                Margin = new Thickness(0, 0, 12, 0),
                Child = new TextBlock
                {
                    Text = UiStrings.Iv(),
                    FontSize = 16,
                    Foreground = SystemBrushes.White,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            titleFlex.Children.Add(iconBorder);
            var titleText = new TextBlock
            {
                Text = UiStrings.IW(),
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = SystemBrushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };
            titleFlex.Children.Add(titleText);
            // The 44-pixel left margin equals the 32-pixel icon plus its 12-pixel right margin, so
            // the subtitle lines up under the title text rather than under the icon.
            var subTitle = new TextBlock
            {
                Text = UiStrings.Iw(),
                FontSize = 12,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                Margin = new Thickness(44, 2, 0, 0)
            };
            titlePanel.Children.Add(titleFlex);
            titlePanel.Children.Add(subTitle);
            Grid.SetColumn(titlePanel, 0);
            headerGrid.Children.Add(titlePanel);

            // Family documents get the UiStrings.Ix() label and everything else, including a null
            // document, gets UiStrings.IX(). The chosen label is inserted into the UiStrings.IY()
            // format for the badge.
            string docMode = _doc != null && _doc.IsFamilyDocument ? UiStrings.Ix() : UiStrings.IX();
            var modeBadge = new Border
            {
                Background = new SolidColorBrush(SystemColor.FromArgb(40, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(SystemColor.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(14, 6, 14, 6),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = string.Format(UiStrings.IY(), docMode),
                    FontSize = 11.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = SystemBrushes.White
                }
            };
            Grid.SetColumn(modeBadge, 1);
            headerGrid.Children.Add(modeBadge);

            headerBorder.Child = headerGrid;
            Grid.SetRow(headerBorder, 0);
            rootGrid.Children.Add(headerBorder);

            // 2. Filtering Panel
            var filtersBorder = new Border
            {
                Background = SystemBrushes.White,
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(226, 232, 240)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(16, 12, 16, 6),
                Padding = new Thickness(14, 12, 14, 12)
            };
            // Seven columns: the four filter panels sit in columns 0, 2, 4 and 6, with 12-pixel
            // spacers between them. The star shares total 5.5, so the search box gets 2.2 of 5.5,
            // which is 40 percent of the remaining width.
            var filtersRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(12, GridUnitType.Pixel) },
                    new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(12, GridUnitType.Pixel) },
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(12, GridUnitType.Pixel) },
                    new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) }
                }
            };

            // Search
            var searchPanel = new StackPanel();
            searchPanel.Children.Add(new TextBlock
            {
                Text = UiStrings.Iy(),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            _tbSearch = new TextBox
            {
                Height = 32,
                FontSize = 12.5,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0),
                Background = SystemBrushes.White,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1.5)
            };
            // Every keystroke reruns ApplyFilters over the full list.
            _tbSearch.TextChanged += (s, e) => ApplyFilters();
            searchPanel.Children.Add(_tbSearch);
            Grid.SetColumn(searchPanel, 0);
            filtersRow.Children.Add(searchPanel);

            // Group Filter
            var groupPanel = new StackPanel();
            groupPanel.Children.Add(new TextBlock
            {
                Text = UiStrings.IZ(),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            _cbGroupFilter = new ComboBox
            {
                Height = 32,
                FontSize = 12.5,
                Background = SystemBrushes.White,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1.5),
                Padding = new Thickness(6, 4, 6, 4)
            };
            // Attached while the box is still empty. The Clear and SelectedIndex changes in
            // LoadParameters raise this event, so ApplyFilters may run more than once per load.
            _cbGroupFilter.SelectionChanged += (s, e) => ApplyFilters();
            groupPanel.Children.Add(_cbGroupFilter);
            Grid.SetColumn(groupPanel, 2);
            filtersRow.Children.Add(groupPanel);

            // Scope Filter (Instance / Type)
            var scopePanel = new StackPanel();
            scopePanel.Children.Add(new TextBlock
            {
                Text = UiStrings.Iz(),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            _cbScopeFilter = new ComboBox
            {
                Height = 32,
                FontSize = 12.5,
                Background = SystemBrushes.White,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1.5),
                Padding = new Thickness(6, 4, 6, 4)
            };
            // Item order carries meaning: ApplyFilters reads only SelectedIndex, treating 0 as no
            // restriction and 1, 2 and 3 as Instance, Type and Global scope. Reordering or
            // inserting items here requires the same change to those index checks.
            _cbScopeFilter.Items.Add(UiStrings.iA());
            _cbScopeFilter.Items.Add(UiStrings.ia());
            _cbScopeFilter.Items.Add(UiStrings.iB());
            _cbScopeFilter.Items.Add(UiStrings.ib());
            // SelectedIndex is set before the handler is attached, so no ApplyFilters call happens
            // here while _tbStatus and _btnDelete are still null.
            _cbScopeFilter.SelectedIndex = 0;
            _cbScopeFilter.SelectionChanged += (s, e) => ApplyFilters();
            scopePanel.Children.Add(_cbScopeFilter);
            Grid.SetColumn(scopePanel, 4);
            filtersRow.Children.Add(scopePanel);

            // Type Filter (Shared / Project / Family)
            var typePanel = new StackPanel();
            typePanel.Children.Add(new TextBlock
            {
                Text = UiStrings.iC(),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            _cbTypeFilter = new ComboBox
            {
                Height = 32,
                FontSize = 12.5,
                Background = SystemBrushes.White,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1.5),
                Padding = new Thickness(6, 4, 6, 4)
            };
            // As with the scope box, position decides the meaning: index 0 applies no restriction,
            // and 1, 2 and 3 keep only Shared, Project and Family kinds.
            _cbTypeFilter.Items.Add(UiStrings.ic());
            _cbTypeFilter.Items.Add(UiStrings.iD());
            _cbTypeFilter.Items.Add(UiStrings.id());
            _cbTypeFilter.Items.Add(UiStrings.iE());
            _cbTypeFilter.SelectedIndex = 0;
            _cbTypeFilter.SelectionChanged += (s, e) => ApplyFilters();
            typePanel.Children.Add(_cbTypeFilter);
            Grid.SetColumn(typePanel, 6);
            filtersRow.Children.Add(typePanel);

            filtersBorder.Child = filtersRow;
            Grid.SetRow(filtersBorder, 1);
            rootGrid.Children.Add(filtersBorder);

            // 2b. Action Chips Bar (Instant pattern selection)
            var chipsPanel = new WrapPanel
            {
                Margin = new Thickness(16, 2, 16, 6)
            };
            chipsPanel.Children.Add(new TextBlock
            {
                Text = UiStrings.ie(),
                FontSize = 11.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(71, 85, 105)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            });
            // The first three chips act on visible removable rows as a whole; all three pass false
            // for isAccent and so share the neutral palette.
            var btnSelectAll = CreateChipButton(UiStrings.iF(), () => SetSelectionForAll(true), false);
            var btnDeselectAll = CreateChipButton(UiStrings.@if(), () => SetSelectionForAll(false), false);
            var btnInvertSelection = CreateChipButton(UiStrings.iG(), () => InvertSelection(), false);
            // Each pattern chip pairs a label with a substring. The click handler captures the
            // substring and passes it to SelectByPattern to match against parameter names.
            var btnTemp = CreatePatternChip(UiStrings.ig(), UiStrings.iH());
            var btnXX = CreatePatternChip(UiStrings.ih(), UiStrings.iI());
            var btnBackup = CreatePatternChip(UiStrings.ii(), UiStrings.iJ());
            var btnOld = CreatePatternChip(UiStrings.ij(), UiStrings.iK());

            chipsPanel.Children.Add(btnSelectAll);
            chipsPanel.Children.Add(btnDeselectAll);
            chipsPanel.Children.Add(btnInvertSelection);
            chipsPanel.Children.Add(btnTemp);
            chipsPanel.Children.Add(btnXX);
            chipsPanel.Children.Add(btnBackup);
            chipsPanel.Children.Add(btnOld);

            Grid.SetRow(chipsPanel, 2);
            rootGrid.Children.Add(chipsPanel);

            // 3. DataGrid Inventory
            var gridBorder = new Border
            {
                Background = SystemBrushes.White,
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(226, 232, 240)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(16, 4, 16, 10),
                Padding = new Thickness(1)
            };
            // SelectionMode Single only controls the row highlight. What gets deleted is decided
            // by the item flag bound to the checkbox column, not by the highlighted row.
            _gridParams = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserResizeRows = false,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new SolidColorBrush(SystemColor.FromRgb(241, 245, 249)),
                VerticalGridLinesBrush = new SolidColorBrush(SystemColor.FromRgb(241, 245, 249)),
                Background = SystemBrushes.White,
                RowBackground = SystemBrushes.White,
                AlternatingRowBackground = new SolidColorBrush(SystemColor.FromRgb(248, 250, 252)),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                BorderThickness = new Thickness(0),
                SelectionMode = DataGridSelectionMode.Single,
                RowHeaderWidth = 0,
                RowHeight = 32,
                FontSize = 12.5,
                ItemsSource = _filteredParams
            };

            // Header style
            var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(SystemColor.FromRgb(241, 245, 249))));
            headerStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(SystemColor.FromRgb(30, 41, 59))));
            headerStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            headerStyle.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 8, 8, 8)));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(SystemColor.FromRgb(226, 232, 240))));
            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            _gridParams.ColumnHeaderStyle = headerStyle;

            // Master Select Checkbox Header
            _chkMasterHeader = new CheckBox
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, 0, 2, 0)
            };
            // Reads the header checkbox's state after the click and applies it to visible
            // removable items only. Hidden items keep their flags and, since counting uses
            // _allParams, still show in the selected total.
            _chkMasterHeader.Click += (s, e) =>
            {
                bool isChecked = _chkMasterHeader.IsChecked == true;
                foreach (var p in _filteredParams)
                {
                    if (p.IsDeletable) p.IsSelected = isChecked;
                }
                UpdateStatusSummary();
            };
            // Placing the CheckBox itself in Header puts the master toggle inside the column
            // header of a fixed 45-pixel column.
            var chkColumn = new DataGridTemplateColumn
            {
                Header = _chkMasterHeader,
                Width = new DataGridLength(45, DataGridLengthUnitType.Pixel)
            };
            // The cell template is built through FrameworkElementFactory because the window has no
            // markup to declare a DataTemplate in.
            var cellTemplate = new System.Windows.FrameworkElementFactory(typeof(CheckBox));
            // The two-way binding with a PropertyChanged trigger writes the checkbox state to the
            // item as soon as it toggles. The Click handler attached below therefore already sees
            // the new value when it recounts.
            cellTemplate.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding(UiStrings.bI()) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            // IsEnabled follows a second item property, so rows whose bound value is false cannot
            // be ticked from the grid.
            cellTemplate.SetBinding(CheckBox.IsEnabledProperty, new System.Windows.Data.Binding(UiStrings.ik()));
            cellTemplate.SetValue(CheckBox.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            cellTemplate.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            // AddHandler on the factory attaches the handler to every generated cell checkbox.
            // Without it, ticking a single row would not refresh the count or the delete button.
            cellTemplate.AddHandler(CheckBox.ClickEvent, new RoutedEventHandler((s, e) => UpdateStatusSummary()));
            chkColumn.CellTemplate = new DataTemplate { VisualTree = cellTemplate };
            _gridParams.Columns.Add(chkColumn);

            // Name
            var nameCol = new DataGridTextColumn
            {
                Header = UiStrings.iL(),
                Binding = new System.Windows.Data.Binding(UiStrings.il()),
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(15, 23, 42)),
                Width = new DataGridLength(2.4, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(nameCol);

            // Group
            var groupCol = new DataGridTextColumn
            {
                Header = UiStrings.iM(),
                Binding = new System.Windows.Data.Binding(UiStrings.im()),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(71, 85, 105)),
                Width = new DataGridLength(1.1, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(groupCol);

            // Data Type
            var dataTypeCol = new DataGridTextColumn
            {
                Header = UiStrings.iN(),
                Binding = new System.Windows.Data.Binding(UiStrings.@in()),
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(37, 99, 235)),
                Width = new DataGridLength(0.8, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(dataTypeCol);

            // Type/Instance badges
            var typeCol = new DataGridTextColumn
            {
                Header = UiStrings.De(),
                Binding = new System.Windows.Data.Binding(UiStrings.iO()),
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(217, 119, 6)),
                Width = new DataGridLength(0.8, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(typeCol);

            // Shared/Project badges
            var sharedCol = new DataGridTextColumn
            {
                Header = UiStrings.io(),
                Binding = new System.Windows.Data.Binding(UiStrings.iP()),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(100, 116, 139)),
                Width = new DataGridLength(0.9, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(sharedCol);

            // Bound Categories
            var catCol = new DataGridTextColumn
            {
                Header = UiStrings.ip(),
                Binding = new System.Windows.Data.Binding(UiStrings.iQ()),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                Width = new DataGridLength(2.2, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(catCol);

            // Storage
            var storageCol = new DataGridTextColumn
            {
                Header = UiStrings.DW(),
                Binding = new System.Windows.Data.Binding(UiStrings.iq()),
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(22, 163, 74)),
                Width = new DataGridLength(0.9, DataGridLengthUnitType.Star)
            };
            _gridParams.Columns.Add(storageCol);

            // GridSelectionHelper receives the same filtered collection the grid shows, plus a
            // callback that refreshes the status after it changes the selection.
            GridSelectionHelper.EnableShiftSelect(_gridParams, _filteredParams, () => UpdateStatusSummary());

            gridBorder.Child = _gridParams;
            Grid.SetRow(gridBorder, 3);
            rootGrid.Children.Add(gridBorder);

            // 4. Bottom Status and Action Bar
            var bottomBorder = new Border
            {
                Background = SystemBrushes.White,
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(226, 232, 240)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(20, 12, 20, 14)
            };
            var bottomGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // This text shows only until the first UpdateStatusSummary call, which LoadParameters
            // triggers at the end of construction.
            _tbStatus = new TextBlock
            {
                Text = UiStrings.iR(),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_tbStatus, 0);
            bottomGrid.Children.Add(_tbStatus);

            var actionPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

            var btnRefresh = new Button
            {
                Content = UiStrings.ir(),
                Width = 100,
                Height = 36,
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                Background = new SolidColorBrush(SystemColor.FromRgb(241, 245, 249)),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 10, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Refresh reloads from the document, rebuilds the group choices and resets the group
            // filter to its first entry. The search text and the scope and kind filters keep their
            // current values.
            btnRefresh.Click += (s, e) => LoadParameters();
            actionPanel.Children.Add(btnRefresh);

            var btnCancel = new Button
            {
                Content = UiStrings.r(),
                Width = 90,
                Height = 36,
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                Background = new SolidColorBrush(SystemColor.FromRgb(241, 245, 249)),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(71, 85, 105)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 14, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Closes the window without calling the service.
            btnCancel.Click += (s, e) => Close();
            actionPanel.Children.Add(btnCancel);

            // Uses padding rather than a fixed width, because UpdateStatusSummary replaces the
            // content with a label that includes the selected count and so changes its length.
            _btnDelete = new Button
            {
                Content = UiStrings.iS(),
                Height = 36,
                Padding = new Thickness(20, 0, 20, 0),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Background = new LinearGradientBrush(SystemColor.FromRgb(239, 68, 68), SystemColor.FromRgb(220, 38, 38), new SystemPoint(0, 0), new SystemPoint(0, 1)),
                Foreground = SystemBrushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                IsEnabled = false
            };
            _btnDelete.Click += (s, e) => RunDeleteParameters();
            actionPanel.Children.Add(_btnDelete);
            Grid.SetColumn(actionPanel, 1);
            bottomGrid.Children.Add(actionPanel);

            bottomBorder.Child = bottomGrid;
            Grid.SetRow(bottomBorder, 4);
            rootGrid.Children.Add(bottomBorder);

            Content = rootGrid;
        }

        /// <summary>
        /// Builds a small chip button. isAccent picks the blue palette instead of the neutral grey
        /// one, and the handler simply invokes the supplied action.
        /// </summary>
        private Button CreateChipButton(string text, Action onClick, bool isAccent)
        {
            var btn = new Button
            {
                Content = text,
                Height = 26,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 8, 0),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Background = isAccent ? new SolidColorBrush(SystemColor.FromRgb(239, 246, 255)) : new SolidColorBrush(SystemColor.FromRgb(241, 245, 249)),
                Foreground = isAccent ? new SolidColorBrush(SystemColor.FromRgb(37, 99, 235)) : new SolidColorBrush(SystemColor.FromRgb(51, 65, 85)),
                BorderBrush = isAccent ? new SolidColorBrush(SystemColor.FromRgb(191, 219, 254)) : new SolidColorBrush(SystemColor.FromRgb(203, 213, 225)),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btn.Click += (s, e) => onClick();
            return btn;
        }

        /// <summary>
        /// Same chip shape with a fixed red palette. The pattern string is bound into the click
        /// handler at creation, so each chip always selects by its own substring.
        /// </summary>
        private Button CreatePatternChip(string text, string pattern)
        {
            var btn = new Button
            {
                Content = text,
                Height = 26,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 0, 8, 0),
                FontSize = 11.5,
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(SystemColor.FromRgb(254, 242, 242)),
                Foreground = new SolidColorBrush(SystemColor.FromRgb(220, 38, 38)),
                BorderBrush = new SolidColorBrush(SystemColor.FromRgb(254, 202, 202)),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btn.Click += (s, e) => SelectByPattern(pattern);
            return btn;
        }

        /// <summary>
        /// Replaces _allParams with a fresh collection from the service, rebuilds the group choices
        /// from it and reapplies all filters, so any earlier filter result is discarded.
        /// </summary>
        private void LoadParameters()
        {
            _allParams = ParameterPurgerService.CollectPurgeItems(_doc);

            // The entry from UiStrings.@is() is added first and selected below. ApplyFilters
            // treats it as no group restriction only when it begins with the UiStrings.it()
            // prefix.
            _cbGroupFilter.Items.Clear();
            _cbGroupFilter.Items.Add(UiStrings.@is());

            // Each distinct GroupName appears once, sorted with the default string comparer. Its
            // label carries the group's item count, so a group holding 3 parameters is formatted
            // by UiStrings.iT() with its name and 3.
            var groups = _allParams.GroupBy(x => x.GroupName).OrderBy(g => g.Key);
            foreach (var g in groups)
            {
                _cbGroupFilter.Items.Add(string.Format(UiStrings.iT(), g.Key, g.Count()));
            }
            _cbGroupFilter.SelectedIndex = 0;

            // Called explicitly so the grid and status are rebuilt even when no SelectionChanged
            // event fires during the reload.
            ApplyFilters();
        }

        /// <summary>
        /// Rebuilds _filteredParams from _allParams by checking group, scope, kind and text in
        /// turn, and an item must pass all four. Selection flags are never touched, so clearing a
        /// filter brings items back with their ticks intact.
        /// </summary>
        private void ApplyFilters()
        {
            // Returns without touching the grid when there is no list to filter.
            if (_allParams == null) return;

            // Whitespace-only input trims to empty and so applies no text filter. The null check
            // covers calls made before the search box exists.
            string searchTerm = _tbSearch != null && !string.IsNullOrEmpty(_tbSearch.Text) ? _tbSearch.Text.Trim() : string.Empty;
            string selectedGroupStr = _cbGroupFilter?.SelectedItem as string;
            string activeGroup = null;
            // No selection, or a label starting with the UiStrings.it() prefix, leaves activeGroup
            // null, and null matches every group.
            if (!string.IsNullOrEmpty(selectedGroupStr) && !selectedGroupStr.StartsWith(UiStrings.it()))
            {
                // The group name is recovered from the display label by cutting at the last '(',
                // so a label "Data (old) (3)" yields "Data (old)". A '(' at position 0, or no '('
                // at all, keeps the whole label.
                int parenIndex = selectedGroupStr.LastIndexOf('(');
                activeGroup = parenIndex > 0 ? selectedGroupStr.Substring(0, parenIndex).Trim() : selectedGroupStr;
            }

            // A missing box, or a SelectedIndex of 0 or -1, falls through every index check below
            // and applies no restriction.
            int scopeIndex = _cbScopeFilter != null ? _cbScopeFilter.SelectedIndex : 0;
            int typeIndex = _cbTypeFilter != null ? _cbTypeFilter.SelectedIndex : 0;

            // The same collection is emptied and refilled so the grid's ItemsSource stays bound.
            // Each Add raises its own change notification.
            _filteredParams.Clear();
            // Group comparison ignores case, so a recovered label differing from GroupName only in
            // letter case still matches.
            foreach (var p in _allParams)
            {
                // 1. Group Match
                if (!string.IsNullOrEmpty(activeGroup) && !string.Equals(p.GroupName, activeGroup, StringComparison.OrdinalIgnoreCase))
                    continue;

                // 2. Scope Match
                if (scopeIndex == 1 && p.BindingScope != ParameterBindingScope.Instance) continue; // Instance
                if (scopeIndex == 2 && p.BindingScope != ParameterBindingScope.Type) continue;     // Type
                if (scopeIndex == 3 && p.BindingScope != ParameterBindingScope.Global) continue;   // Global

                // 3. Data Type Match
                if (typeIndex == 1 && p.TypeKind != ParameterTypeKind.Shared) continue; // Shared
                if (typeIndex == 2 && p.TypeKind != ParameterTypeKind.Project) continue; // Project
                if (typeIndex == 3 && p.TypeKind != ParameterTypeKind.Family) continue;  // Family

                // 4. Search Bar Text Match (Param Name, Group, or Bound Categories)
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // Case-insensitive substring test on name, group and bound-category text, and
                    // a match in any one keeps the item. For example, "wall" keeps a parameter
                    // whose category text contains "Walls".
                    bool nameMatch = p.Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
                    bool groupMatch = p.GroupName.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
                    bool catMatch = p.BoundCategoriesDisplay.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!nameMatch && !groupMatch && !catMatch) continue;
                }

                _filteredParams.Add(p);
            }

            // Recounts after refilling so the visible total in the status bar matches the grid.
            UpdateStatusSummary();
        }

        /// <summary>
        /// Sets or clears the flag on visible removable items only, then syncs the header checkbox
        /// to the same value. Hidden and non-removable items keep their current flags.
        /// </summary>
        private void SetSelectionForAll(bool isSelected)
        {
            foreach (var p in _filteredParams)
            {
                if (p.IsDeletable) p.IsSelected = isSelected;
            }
            if (_chkMasterHeader != null) _chkMasterHeader.IsChecked = isSelected;
            UpdateStatusSummary();
        }

        /// <summary>
        /// Flips each visible removable item on its own, so with three such items of which one is
        /// ticked, two end up ticked afterwards. The header checkbox is left unchanged.
        /// </summary>
        private void InvertSelection()
        {
            foreach (var p in _filteredParams)
            {
                if (p.IsDeletable) p.IsSelected = !p.IsSelected;
            }
            UpdateStatusSummary();
        }

        /// <summary>
        /// Ticks every visible removable item whose name contains the pattern, ignoring case. Items
        /// already ticked stay ticked, and this method never unticks anything.
        /// </summary>
        private void SelectByPattern(string pattern)
        {
            foreach (var p in _filteredParams)
            {
                if (p.IsDeletable && p.Name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    p.IsSelected = true;
                }
            }
            UpdateStatusSummary();
        }

        /// <summary>
        /// Takes counts from three sources: the full list, the visible list, and ticked items
        /// across the full list, so ticks hidden by a filter still count. The three numbers fill
        /// the UiStrings.iU() format. The delete button is enabled whenever anything is ticked,
        /// even if none of it is removable; RunDeleteParameters handles that case.
        /// </summary>
        private void UpdateStatusSummary()
        {
            int totalCount = _allParams.Count;
            int filteredCount = _filteredParams.Count;
            int selectedCount = _allParams.Count(x => x.IsSelected);

            _tbStatus.Text = string.Format(UiStrings.iU(), totalCount, filteredCount, selectedCount);
            _btnDelete.Content = string.Format(UiStrings.iu(), selectedCount);
            _btnDelete.IsEnabled = selectedCount > 0;
        }

        /// <summary>
        /// Works in four steps: collect ticked removable items from the full list, confirm with a
        /// preview of their names, call PurgeParameters, and report the outcome before reloading.
        /// </summary>
        private void RunDeleteParameters()
        {
            // Reads _allParams rather than the visible list, so ticked items hidden by the current
            // filters are included in both the deletion and the confirmation count.
            var selectedItems = _allParams.Where(x => x.IsSelected && x.IsDeletable).ToList();
            // Reached when only non-removable items are ticked; a warning is shown and the
            // document is left unchanged.
            if (selectedItems.Count == 0)
            {
                SystemMessageBox.Show(UiStrings.iV(),
                                UiStrings.iv(),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return;
            }

            // Create Review summary string
            string itemNames = string.Join(UiStrings.iW(), selectedItems.Take(12).Select(x => x.Name));
            // The preview lists at most 12 names joined by UiStrings.iW(). With 20 items selected,
            // the first 12 are listed and the UiStrings.iw() format receives 8 for the rest.
            if (selectedItems.Count > 12)
            {
                itemNames += string.Format(UiStrings.iw(), selectedItems.Count - 12);
            }

            // The confirmation text receives the full selected count, not only the number of names
            // shown in the preview.
            string confirmMsg = string.Format(UiStrings.iX(),
                                            selectedItems.Count,
                                            itemNames);

            var confirmResult = SystemMessageBox.Show(confirmMsg,
                                                      UiStrings.ix(),
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Warning);
            // Any answer other than Yes, including closing the dialog, returns before the service
            // is called.
            if (confirmResult != MessageBoxResult.Yes) return;

            // The service gets the document and the confirmed list. Its result supplies the
            // selected total, deleted and failed counts, and the error messages used in the
            // report.
            var result = ParameterPurgerService.PurgeParameters(_doc, selectedItems);
            
            string summary = string.Format(UiStrings.iY(),
                                         result.TotalSelected,
                                         result.DeletedCount,
                                         result.FailedCount);

            // Error details are appended only when at least one deletion failed and messages
            // exist, and no more than the first 8 messages are included.
            if (result.FailedCount > 0 && result.ErrorMessages.Count > 0)
            {
                summary += UiStrings.fI() + string.Join(UiStrings.EC(), result.ErrorMessages.Take(8));
            }

            // The icon is a warning whenever any deletion failed and information otherwise. The
            // list is reloaded afterwards, so deleted parameters drop out and the group filter
            // resets to its first entry.
            SystemMessageBox.Show(summary,
                                UiStrings.iy(),
                                MessageBoxButton.OK,
                                result.FailedCount > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);

            // Reload list
            LoadParameters();
        }
    }
}
