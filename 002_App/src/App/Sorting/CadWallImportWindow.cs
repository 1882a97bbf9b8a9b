/*
 * Shows a modal WPF dialog that collects the settings for turning lines of an imported drawing
 * into Revit walls, then passes them to WallConverter.CreateWalls. The constructor first builds
 * the whole visual tree in code. LoadData then queries the document for import instances, basic
 * wall types and levels and fills the combo boxes, keeping each list in the same order as its
 * combo so that a selected index maps straight back to an element. Choosing an import fires a
 * handler that fills the layer list from GeometryExtractor. The build button validates the inputs,
 * packs a WallImportSettings object, runs the conversion, and reports through a shared status card
 * or closes with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using Grid = System.Windows.Controls.Grid;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace App.Sorting
{
    /// <summary>
    /// The window has no markup; every control is created in code. The fields below hold the
    /// controls that later handlers read, so InitializeUi must assign them all before LoadData or
    /// any event handler runs.
    /// </summary>
    public class CadWallImportWindow : Window
    {
        private readonly UIDocument _uidoc;
        private readonly Document _doc;
        /// <summary>
        /// This field is not readonly because a canvas pick replaces it. LoadData compares each
        /// collected import's id against it to choose the initial selection, and it is null when
        /// the dialog opens with nothing chosen.
        /// </summary>
        private ImportInstance _preSelectedCad;

        /// <summary>
        /// The import combo only ever holds display strings. The matching ImportInstance is found
        /// by position in _cadInstances, never by parsing the text.
        /// </summary>
        private ComboBox _cboCadFiles;
        private Button _btnPickCad;
        private ComboBox _cboCadLayers;

        private ComboBox _cboBaseWallType;
        private ComboBox _cboBaseLevel;
        private TextBox _txtBaseOffset;

        private ComboBox _cboTopLevel;
        private TextBox _txtWallHeight;

        private ComboBox _cboLocationLine;
        private CheckBox _chkAutoThickness;
        private CheckBox _chkFilterPlaster;
        private CheckBox _chkFilterShort;
        private CheckBox _chkMergeCollinear;
        private CheckBox _chkAutoJoin;

        private Border _statusCard;
        private TextBlock _txtStatus;
        private Button _btnGenerate;

        /// <summary>
        /// LoadData fills these lists in the same order as their combos: item i of _cboCadFiles is
        /// _cadInstances[i], of _cboBaseWallType is _wallTypes[i], and of _cboBaseLevel is
        /// _levels[i]. _cboTopLevel is shifted by one because of its leading unconnected entry.
        /// </summary>
        private List<ImportInstance> _cadInstances;
        private List<WallType> _wallTypes;
        private List<Level> _levels;

        /// <summary>
        /// InitializeUi must run before LoadData because LoadData writes items into the controls.
        /// LoadData's selection of an import also raises the layer scan, so the layer list is
        /// already filled when the window first appears.
        /// </summary>
        public CadWallImportWindow(UIDocument uidoc, ImportInstance preSelectedCad = null)
        {
            _uidoc = uidoc;
            _doc = uidoc.Document;
            _preSelectedCad = preSelectedCad;

            InitializeUi();
            LoadData();
        }

        // ──────────────────────────────────────────────────────
        // Visual tree (dark theme)
        // ──────────────────────────────────────────────────────
        private void InitializeUi()
        {
            // This method builds the entire visual tree and assigns every control field the
            // handlers use. Only the handlers attached here react to later changes.
            Title = "Smart Ortho Build";
            Width = 670;
            Height = 750;
            MinWidth = 630;
            MinHeight = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromRgb(11, 12, 16));
            FontFamily = new FontFamily("Segoe UI");

            Grid mainGrid = new Grid();
            // The grid has three rows: a fixed 82 px header, a star row that gives the scrolling
            // settings all remaining height, and a fixed 68 px footer for the action buttons.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(82) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68) });

            // Header
            Border header = new Border
            {
                Background = new LinearGradientBrush(Color.FromRgb(18, 22, 34), Color.FromRgb(11, 12, 16), new Point(0, 0), new Point(0, 1)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(24, 12, 24, 12)
            };
            Grid.SetRow(header, 0);

            StackPanel headerPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };

            Border logo = new Border
            {
                Width = 46,
                Height = 46,
                CornerRadius = new CornerRadius(13),
                Background = new LinearGradientBrush(Color.FromRgb(41, 151, 255), Color.FromRgb(10, 80, 180), new Point(0, 0), new Point(1, 1)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 14, 0),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(41, 151, 255),
                    BlurRadius = 12,
                    Opacity = 0.4,
                    ShadowDepth = 0
                },
                Child = new TextBlock
                {
                    Text = "🏗",
                    FontSize = 22,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            headerPanel.Children.Add(logo);

            StackPanel titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            titleStack.Children.Add(new TextBlock
            {
                Text = "Smart Ortho Build",
                FontSize = 17,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 247))
            });
            titleStack.Children.Add(new TextBlock
            {
                Text = "Blueprint Import → Levels, Height, Wall Type, Cleanup",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 166)),
                Margin = new Thickness(0, 2, 0, 0)
            });
            headerPanel.Children.Add(titleStack);
            header.Child = headerPanel;
            mainGrid.Children.Add(header);

            // Content
            ScrollViewer scroll = new ScrollViewer
            {
                Padding = new Thickness(22, 12, 22, 10),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // The content sits in the star row inside a ScrollViewer, so the settings cards scroll
            // instead of pushing the footer buttons off the fixed-size window.
            Grid.SetRow(scroll, 1);

            StackPanel content = new StackPanel();

            // --- Section 1: Source & Filtering ---
            Border cardSource = CreateCardBorder();
            StackPanel spSource = new StackPanel();
            spSource.Children.Add(CreateSectionHeader("1. Source CAD Profile & Wall Layer"));

            Grid cadFileGrid = new Grid();
            cadFileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cadFileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackPanel pnlCadDropdown = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
            pnlCadDropdown.Children.Add(CreateFieldLabel("1a. Select Imported DWG/DXF File:"));
            _cboCadFiles = CreateComboBox();
            // This handler fires once LoadData sets a selection, which loads the layers for the
            // chosen import. Every later change of import reloads the layer list.
            _cboCadFiles.SelectionChanged += CboCadFiles_SelectionChanged;
            pnlCadDropdown.Children.Add(_cboCadFiles);
            Grid.SetColumn(pnlCadDropdown, 0);
            cadFileGrid.Children.Add(pnlCadDropdown);

            // Bottom alignment plus a 4 px bottom margin lines the pick button up with the combo
            // beside it, which is also 34 px high with a 4 px bottom margin.
            StackPanel btnPickStack = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 4) };
            _btnPickCad = CreateActionButton("📌 Pick in Canvas",
                Color.FromRgb(30, 41, 59), Brushes.White, 11.5);
            _btnPickCad.Height = 34;
            _btnPickCad.Click += BtnPickCad_Click;
            btnPickStack.Children.Add(_btnPickCad);
            Grid.SetColumn(btnPickStack, 1);
            cadFileGrid.Children.Add(btnPickStack);
            spSource.Children.Add(cadFileGrid);

            StackPanel pnlLayerDropdown = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
            pnlLayerDropdown.Children.Add(CreateFieldLabel("1b. Select CAD Layer Containing Main Walls:"));
            // The layer combo gets no items here. CboCadFiles_SelectionChanged fills it each time
            // an import is chosen.
            _cboCadLayers = CreateComboBox();
            pnlLayerDropdown.Children.Add(_cboCadLayers);
            spSource.Children.Add(pnlLayerDropdown);

            cardSource.Child = spSource;
            content.Children.Add(cardSource);

            // --- Section 2: Wall Types & Heights ---
            Border cardWallConfig = CreateCardBorder();
            StackPanel spWallConfig = new StackPanel();
            spWallConfig.Children.Add(CreateSectionHeader("2. Base & Top Heights Configuration"));

            spWallConfig.Children.Add(CreateFieldLabel("Primary BIM Wall Type:"));
            _cboBaseWallType = CreateComboBox();
            spWallConfig.Children.Add(_cboBaseWallType);

            Grid heightGrid = new Grid { Margin = new Thickness(0, 8, 0, 0) };
            heightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            heightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            StackPanel col1 = new StackPanel { Margin = new Thickness(0, 0, 6, 0) };
            col1.Children.Add(CreateFieldLabel("Base Level:"));
            _cboBaseLevel = CreateComboBox();
            col1.Children.Add(_cboBaseLevel);
            col1.Children.Add(CreateFieldLabel("Base Offset (mm):"));
            _txtBaseOffset = CreateTextBox("0");
            col1.Children.Add(_txtBaseOffset);
            Grid.SetColumn(col1, 0);
            heightGrid.Children.Add(col1);

            StackPanel col2 = new StackPanel { Margin = new Thickness(6, 0, 0, 0) };
            col2.Children.Add(CreateFieldLabel("Top Constraint Mode / Level:"));
            _cboTopLevel = CreateComboBox();
            // The handler rewrites _txtWallHeight on every change of this combo. The height box
            // therefore holds a fixed height while unconnected and an offset from the top level
            // otherwise.
            _cboTopLevel.SelectionChanged += CboTopLevel_SelectionChanged;
            col2.Children.Add(_cboTopLevel);
            col2.Children.Add(CreateFieldLabel("Wall Height (mm):"));
            // "3000" matches the value CboTopLevel_SelectionChanged restores when the unconnected
            // entry is selected again.
            _txtWallHeight = CreateTextBox("3000");
            col2.Children.Add(_txtWallHeight);
            Grid.SetColumn(col2, 1);
            heightGrid.Children.Add(col2);
            spWallConfig.Children.Add(heightGrid);

            spWallConfig.Children.Add(CreateFieldLabel("Location Line Strategy:"));
            _cboLocationLine = CreateComboBox();
            _cboLocationLine.Items.Add("Wall Centerline (Standard)");
            _cboLocationLine.Items.Add("Finish Face: Exterior");
            _cboLocationLine.Items.Add("Finish Face: Interior");
            _cboLocationLine.Items.Add("Core Centerline");
            _cboLocationLine.SelectedIndex = 0;
            spWallConfig.Children.Add(_cboLocationLine);

            cardWallConfig.Child = spWallConfig;
            content.Children.Add(cardWallConfig);

            // --- Section 3: CAD Cleanup Options ---
            Border cardCleanup = CreateCardBorder();
            StackPanel spCleanup = new StackPanel();
            spCleanup.Children.Add(CreateSectionHeader("3. CAD Processing & Cleanup Pipeline"));

            // All five boxes start checked. BtnGenerate_Click reads only their on/off state; the
            // millimetre figures in the labels are display text in this class.
            _chkAutoThickness = CreateCheckBox("Auto-Detect Dominant Wall Thickness (Filters Out Layer Garbage)", true);
            _chkFilterPlaster = CreateCheckBox("Filter Plaster/Tile Lines (< 120mm)", true);
            _chkFilterShort = CreateCheckBox("Filter Short Fragments (< 800mm)", true);
            _chkMergeCollinear = CreateCheckBox("Merge Broken Collinear Segments (Gap Tolerance: 150mm)", true);
            _chkAutoJoin = CreateCheckBox("Auto-Join Wall Intersections & Corners", true);

            spCleanup.Children.Add(_chkAutoThickness);
            spCleanup.Children.Add(_chkFilterPlaster);
            spCleanup.Children.Add(_chkFilterShort);
            spCleanup.Children.Add(_chkMergeCollinear);
            spCleanup.Children.Add(_chkAutoJoin);

            cardCleanup.Child = spCleanup;
            content.Children.Add(cardCleanup);

            // Status Card
            _statusCard = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 4, 0, 0),
                Visibility = Visibility.Collapsed
            };
            _txtStatus = new TextBlock { FontSize = 12, FontWeight = FontWeights.Medium, TextWrapping = TextWrapping.Wrap };
            _statusCard.Child = _txtStatus;
            content.Children.Add(_statusCard);

            scroll.Content = content;
            mainGrid.Children.Add(scroll);

            // Footer
            Border footer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(14, 14, 20)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(24, 14, 24, 14)
            };
            Grid.SetRow(footer, 2);

            DockPanel footerDock = new DockPanel();
            Button btnCancel = CreateActionButton("Cancel",
                Color.FromRgb(36, 36, 48), Brushes.White, 12);
            // Setting DialogResult to false tells the code that called ShowDialog that nothing was
            // built.
            btnCancel.Click += (s, e) => { DialogResult = false; Close(); };
            // Both buttons dock right. Cancel is added first, so it takes the far right edge and
            // the build button sits to its left.
            DockPanel.SetDock(btnCancel, Dock.Right);
            footerDock.Children.Add(btnCancel);

            // The build button is kept in a field so BtnGenerate_Click can disable it and change
            // its caption while the conversion runs, then restore both if the run fails.
            _btnGenerate = CreateActionButton("🏗 Build Walls",
                Color.FromRgb(41, 151, 255), Brushes.White, 12.5);
            _btnGenerate.Margin = new Thickness(0, 0, 10, 0);
            _btnGenerate.Click += BtnGenerate_Click;
            DockPanel.SetDock(_btnGenerate, Dock.Right);
            footerDock.Children.Add(_btnGenerate);

            footer.Child = footerDock;
            mainGrid.Children.Add(footer);

            Content = mainGrid;
        }

        // ──────────────────────────────────────────────────────
        // UI COMPONENT BUILDERS
        // ──────────────────────────────────────────────────────
        private Border CreateCardBorder()
        {
            // Each call creates new brushes, so no two section cards share a brush instance.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(20, 20, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(35, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 10)
            };
        }

        private TextBlock CreateSectionHeader(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 11.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                Margin = new Thickness(0, 0, 0, 8)
            };
        }

        private TextBlock CreateFieldLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(215, 215, 225)),
                Margin = new Thickness(0, 4, 0, 3)
            };
        }

        /// <summary>
        /// Assigning Template below discards the default combo chrome. The toggle, the
        /// selected-item display and the popup therefore all have to be rebuilt here, or the
        /// control would neither show its selection nor open.
        /// </summary>
        private ComboBox CreateComboBox()
        {
            ComboBox combo = new ComboBox
            {
                Height = 34,
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Margin = new Thickness(0, 0, 0, 4),
                Foreground = Brushes.White,
                Background = new SolidColorBrush(Color.FromRgb(26, 29, 44)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(58, 63, 88)),
                BorderThickness = new Thickness(1)
            };

            ControlTemplate comboTemplate = new ControlTemplate(typeof(ComboBox));
            var grid = new FrameworkElementFactory(typeof(Grid));
            var toggleButton = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggleButton.SetValue(UIElement.FocusableProperty, false);
            // The two-way binding between the toggle's IsChecked and the combo's IsDropDownOpen is
            // what opens and closes the list when the box is clicked. ClickMode.Press makes it
            // react on mouse down.
            toggleButton.SetValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                new System.Windows.Data.Binding("IsDropDownOpen") { Mode = System.Windows.Data.BindingMode.TwoWay, RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            toggleButton.SetValue(System.Windows.Controls.Primitives.ButtonBase.ClickModeProperty, ClickMode.Press);
            
            var toggleTemplate = new ControlTemplate(typeof(System.Windows.Controls.Primitives.ToggleButton));
            var toggleBorder = new FrameworkElementFactory(typeof(Border));
            toggleBorder.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(26, 29, 44)));
            toggleBorder.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(58, 63, 88)));
            toggleBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            toggleBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));

            var toggleGrid = new FrameworkElementFactory(typeof(Grid));
            var toggleArrow = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path));
            // The path "M 0 0 L 4 4 L 8 0" draws a downward chevron 8 units wide and 4 high,
            // placed 12 px in from the right edge.
            toggleArrow.SetValue(System.Windows.Shapes.Path.DataProperty, System.Windows.Media.Geometry.Parse("M 0 0 L 4 4 L 8 0"));
            toggleArrow.SetValue(System.Windows.Shapes.Shape.FillProperty, new SolidColorBrush(Color.FromRgb(161, 161, 170)));
            toggleArrow.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            toggleArrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            toggleArrow.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 12, 0));
            toggleGrid.AppendChild(toggleArrow);
            toggleBorder.AppendChild(toggleGrid);
            toggleTemplate.VisualTree = toggleBorder;
            toggleButton.SetValue(Control.TemplateProperty, toggleTemplate);
            grid.AppendChild(toggleButton);

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            // The presenter shows SelectionBoxItem, the selected item's content, through the same
            // ItemTemplate the list uses. Its right margin of 28 keeps long text clear of the
            // arrow.
            presenter.SetValue(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("SelectionBoxItem") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            presenter.SetValue(ContentPresenter.ContentTemplateProperty, new System.Windows.Data.Binding("ItemTemplate") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 28, 0));
            // With hit testing off, clicks on the selected text fall through to the toggle
            // underneath, so clicking anywhere on the box opens the list.
            presenter.SetValue(UIElement.IsHitTestVisibleProperty, false);
            grid.AppendChild(presenter);

            var popup = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.Popup));
            popup.SetValue(System.Windows.Controls.Primitives.Popup.PlacementProperty, System.Windows.Controls.Primitives.PlacementMode.Bottom);
            // The popup opens whenever IsDropDownOpen is true. AllowsTransparency lets its rounded
            // corners and drop shadow render outside the window's background.
            popup.SetValue(System.Windows.Controls.Primitives.Popup.IsOpenProperty, new System.Windows.Data.Binding("IsDropDownOpen") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            popup.SetValue(System.Windows.Controls.Primitives.Popup.AllowsTransparencyProperty, true);
            popup.SetValue(UIElement.FocusableProperty, false);
            popup.SetValue(System.Windows.Controls.Primitives.Popup.PopupAnimationProperty, System.Windows.Controls.Primitives.PopupAnimation.Slide);

            var popupBorder = new FrameworkElementFactory(typeof(Border));
            popupBorder.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(22, 24, 36)));
            popupBorder.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(58, 63, 88)));
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            popupBorder.SetValue(FrameworkElement.MaxHeightProperty, 260.0);
            // Binding MinWidth to the combo's ActualWidth keeps the list at least as wide as the
            // closed box. MaxHeight 260 makes longer lists scroll inside the ScrollViewer below.
            popupBorder.SetValue(FrameworkElement.MinWidthProperty, new System.Windows.Data.Binding("ActualWidth") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            popupBorder.SetValue(UIElement.EffectProperty, new DropShadowEffect { Color = Colors.Black, BlurRadius = 16, Opacity = 0.5, ShadowDepth = 4 });

            var scrollViewer = new FrameworkElementFactory(typeof(System.Windows.Controls.ScrollViewer));
            scrollViewer.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            scrollViewer.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
            // The ItemsPresenter is where the combo generates its item containers. Without it the
            // popup would open empty.
            var itemsPresenter = new FrameworkElementFactory(typeof(ItemsPresenter));
            scrollViewer.AppendChild(itemsPresenter);
            popupBorder.AppendChild(scrollViewer);
            popup.AppendChild(popupBorder);
            grid.AppendChild(popup);

            comboTemplate.VisualTree = grid;
            combo.Template = comboTemplate;

            DataTemplate itemTemplate = new DataTemplate();
            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            // A Binding with no path binds Text to the item itself, so the plain strings added as
            // items display as they are.
            textBlockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
            textBlockFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(255, 255, 255)));
            textBlockFactory.SetValue(TextBlock.FontSizeProperty, 12.0);
            textBlockFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Medium);
            textBlockFactory.SetValue(TextBlock.PaddingProperty, new Thickness(6, 4, 6, 4));
            itemTemplate.VisualTree = textBlockFactory;
            combo.ItemTemplate = itemTemplate;

            // When an item is both hovered and selected, the selection trigger wins because it is
            // added later to the Triggers collection. The item then shows the deeper blue in bold.
            Style itemStyle = new Style(typeof(ComboBoxItem));
            itemStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(255, 255, 255))));
            itemStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(22, 24, 36))));
            itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 4, 8, 4)));
            itemStyle.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));

            Trigger hoverTrigger = new Trigger { Property = IsMouseOverProperty, Value = true };
            hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(41, 151, 255))));
            hoverTrigger.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            itemStyle.Triggers.Add(hoverTrigger);

            Trigger selectTrigger = new Trigger { Property = System.Windows.Controls.Primitives.Selector.IsSelectedProperty, Value = true };
            selectTrigger.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(29, 78, 216))));
            selectTrigger.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            selectTrigger.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            itemStyle.Triggers.Add(selectTrigger);

            combo.ItemContainerStyle = itemStyle;

            return combo;
        }

        /// <summary>
        /// The 34 px height matches the combos, so text boxes and combos line up in the two-column
        /// height grid.
        /// </summary>
        private TextBox CreateTextBox(string text)
        {
            return new TextBox
            {
                Height = 34,
                Text = text,
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 4),
                Background = new SolidColorBrush(Color.FromRgb(26, 29, 44)),
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(58, 63, 88)),
                BorderThickness = new Thickness(1),
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        private CheckBox CreateCheckBox(string text, bool isChecked)
        {
            return new CheckBox
            {
                Content = text,
                IsChecked = isChecked,
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(235, 235, 240)),
                Margin = new Thickness(0, 3, 0, 3),
                Cursor = System.Windows.Input.Cursors.Hand
            };
        }

        /// <summary>
        /// The template replaces the default button chrome and paints bgColor on its own border.
        /// Corner radius 18 is half of the 36 px height, which gives fully rounded ends. Padding is
        /// not bound into the template, so the fixed 12 px presenter margin sets the horizontal
        /// spacing.
        /// </summary>
        private Button CreateActionButton(string text, Color bgColor, Brush fgColor, double fontSize)
        {
            Button btn = new Button
            {
                Content = text,
                FontSize = fontSize,
                FontWeight = FontWeights.SemiBold,
                Foreground = fgColor,
                Background = new SolidColorBrush(bgColor),
                Height = 36,
                Padding = new Thickness(16, 6, 16, 6),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            ControlTemplate btnTemplate = new ControlTemplate(typeof(Button));
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(18));
            borderFactory.SetValue(Border.BackgroundProperty, new SolidColorBrush(bgColor));
            borderFactory.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)));
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var cpFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            cpFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cpFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            cpFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(12, 0, 12, 0));
            borderFactory.AppendChild(cpFactory);
            btnTemplate.VisualTree = borderFactory;
            btn.Template = btnTemplate;
            return btn;
        }

        // ──────────────────────────────────────────────────────
        // DATA INITIALIZATION
        // ──────────────────────────────────────────────────────
        private void LoadData()
        {
            // Any exception while scanning is caught and shown in the status card instead of
            // escaping the constructor. Combos filled before the failure keep their items.
            try
            {
                // 1. Scan CAD instances inside the active view context
                _cadInstances = new FilteredElementCollector(_doc, _uidoc.ActiveView.Id)
                    .OfClass(typeof(ImportInstance))
                    .Cast<ImportInstance>()
                    .Where(ii => ii != null && ii.IsValidObject)
                    .ToList();

                if (_cadInstances.Count == 0)
                {
                    // Fallback: scan whole project
                    _cadInstances = new FilteredElementCollector(_doc)
                        .OfClass(typeof(ImportInstance))
                        .Cast<ImportInstance>()
                        .Where(ii => ii != null && ii.IsValidObject)
                        .ToList();
                }

                // On a reload after a canvas pick, Clear drops the selection to -1. The
                // SelectedIndex assignment below then raises the layer scan again for the new
                // choice.
                _cboCadFiles.Items.Clear();
                int preIndex = -1;
                for (int i = 0; i < _cadInstances.Count; i++)
                {
                    ImportInstance cad = _cadInstances[i];
                    string typeLabel = cad.IsLinked ? "[Linked]" : "[Imported]";
                    // The label uses the import's category name, or the value from
                    // CYSAREX.RevitIdUtils.Value when there is no category. Labels can repeat,
                    // which is why the combo index rather than the text identifies the import.
                    string catName = cad.Category != null ? cad.Category.Name : "CAD File #" + CYSAREX.RevitIdUtils.Value(cad.Id);

                    _cboCadFiles.Items.Add($"{typeLabel} {catName}");
                    if (_preSelectedCad != null && CYSAREX.RevitIdUtils.SameId(cad.Id, _preSelectedCad.Id)) preIndex = i;
                }

                if (_cboCadFiles.Items.Count > 0)
                {
                    // The first import is selected when none was pre-selected or when no collected
                    // import matched its id through SameId.
                    _cboCadFiles.SelectedIndex = preIndex >= 0 ? preIndex : 0;
                }
                else
                {
                    // The placeholder takes index 0 while _cadInstances stays empty. The selection
                    // handler and the build validation both check the list count, so this entry is
                    // never treated as a real import.
                    _cboCadFiles.Items.Add("⚠ No CAD file found inside this project.");
                    _cboCadFiles.SelectedIndex = 0;
                    _cboCadFiles.IsEnabled = false;
                }

                // 2. Scan Wall Types
                _wallTypes = new FilteredElementCollector(_doc)
                    .OfClass(typeof(WallType))
                    .Cast<WallType>()
                    .Where(wt => wt.Kind == WallKind.Basic)
                    .OrderBy(wt => wt.Name)
                    .ToList();

                _cboBaseWallType.Items.Clear();
                foreach (WallType wt in _wallTypes)
                {
                    // Revit stores lengths in feet internally, and 304.8 converts feet to
                    // millimetres for the label. For example, a width of 0.5 ft gives 152.4, which
                    // F0 shows as "152 mm".
                    double widthMm = wt.Width * 304.8;
                    _cboBaseWallType.Items.Add($"{wt.Name} ({widthMm:F0} mm)");
                }

                if (_cboBaseWallType.Items.Count > 0)
                {
                    // The first type by name whose name contains any of the listed fragments
                    // becomes the default; if none matches, the first type in the list is used.
                    int idx = _wallTypes.FindIndex(wt =>
                        wt.Name.Contains("Basic") || wt.Name.Contains("Generic") ||
                        wt.Name.Contains("基本") || wt.Name.Contains("一般"));
                    _cboBaseWallType.SelectedIndex = idx >= 0 ? idx : 0;
                }

                // 3. Scan Levels
                _levels = new FilteredElementCollector(_doc)
                    .OfClass(typeof(Level))
                    .Cast<Level>()
                    .OrderBy(l => l.Elevation)
                    .ToList();

                // Both level combos list the levels in the same elevation-sorted order as _levels,
                // from lowest to highest.
                _cboBaseLevel.Items.Clear();
                _cboTopLevel.Items.Clear();
                // This entry takes index 0 of the top combo only, which moves every level in that
                // combo down one position compared with _cboBaseLevel.
                _cboTopLevel.Items.Add("⚡ Unconnected (Fixed Height)");

                foreach (Level lvl in _levels)
                {
                    _cboBaseLevel.Items.Add(lvl.Name);
                    _cboTopLevel.Items.Add(lvl.Name);
                }

                if (_levels.Count > 0)
                {
                    Level currentViewLvl = _uidoc.ActiveView.GenLevel;
                    // GenLevel is null for views not tied to a level, such as 3D views, and then
                    // the lowest level is used. A level id not found in the list also gives -1,
                    // which falls back to 0 on the next line.
                    int lvlIndex = currentViewLvl != null ? _levels.FindIndex(l => l.Id == currentViewLvl.Id) : 0;
                    _cboBaseLevel.SelectedIndex = lvlIndex >= 0 ? lvlIndex : 0;
                    // Selecting index 0 raises CboTopLevel_SelectionChanged, which sets the height
                    // box to "3000". When there are no levels, the top combo holds only the
                    // unconnected entry and nothing is selected.
                    _cboTopLevel.SelectedIndex = 0; // Unconnected default
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to initialize data dashboard: " + ex.Message);
            }
        }

        // ──────────────────────────────────────────────────────
        // PICK CAD FROM CANVAS
        // ──────────────────────────────────────────────────────
        private void BtnPickCad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Temporarily hide the window so user can pick from canvas
                Hide();
                // ImportInstanceFilter is passed as the selection filter. The type check below
                // still confirms the picked element is an ImportInstance before it is used.
                Reference refCad = _uidoc.Selection.PickObject(
                    ObjectType.Element,
                    new ImportInstanceFilter(),
                    "Select a CAD file (DWG/DXF) containing your building blueprint in the 3D/Plan view.");

                if (refCad != null)
                {
                    Element elem = _doc.GetElement(refCad);
                    if (elem is ImportInstance ii)
                    {
                        _preSelectedCad = ii;
                        // LoadData rebuilds every combo, not only the import list. After a pick,
                        // the wall type, base level and top mode return to their defaults and the
                        // height box goes back to "3000", while the base offset text is kept.
                        LoadData(); // Reload combo box and pre-select this one
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // User pressed ESC, do nothing
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Smart Ortho Build", "Selection error: " + ex.Message);
            }
            finally
            {
                // The finally block shows the dialog again after a pick, a cancel or an error
                // alike.
                ShowDialog(); // Restore UI
            }
        }

        // ──────────────────────────────────────────────────────
        // SCAN CAD LAYERS ON SELECTION CHANGED
        // ──────────────────────────────────────────────────────
        private void CboCadFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The guard skips the -1 raised while LoadData clears the combo, the placeholder entry
            // when no imports exist, and any index beyond the list.
            if (_cboCadFiles.SelectedIndex < 0 || _cadInstances == null || _cadInstances.Count == 0 || _cboCadFiles.SelectedIndex >= _cadInstances.Count) return;

            ImportInstance cad = _cadInstances[_cboCadFiles.SelectedIndex];
            // The returned names go into the layer combo in their original order, so item i of the
            // combo is layers[i], and its text becomes SelectedLayer at build time.
            List<string> layers = GeometryExtractor.GetCategoryNames(_doc, cad);

            _cboCadLayers.Items.Clear();
            foreach (string lyr in layers)
            {
                _cboCadLayers.Items.Add(lyr);
            }

            // Default select a layer that looks like a wall ("A-", "WALL", "牆")
            if (_cboCadLayers.Items.Count > 0)
            {
                // Upper-casing makes "a-wall" and "Wall" match as well. The first name containing
                // any listed fragment is chosen; otherwise the first layer is selected.
                int idx = layers.FindIndex(l =>
                    l.ToUpperInvariant().Contains("A-") ||
                    l.ToUpperInvariant().Contains("WALL") ||
                    l.ToUpperInvariant().Contains("牆"));
                _cboCadLayers.SelectedIndex = idx >= 0 ? idx : 0;
            }
        }

        // ──────────────────────────────────────────────────────
        // STATUS CARDS & EVENT HANDLERS
        // ──────────────────────────────────────────────────────
        private void CboTopLevel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only index 0 counts as unconnected. The -1 raised when LoadData clears the items is
            // treated as a level, so the box briefly reads "0" until index 0 is selected again.
            bool unconnected = _cboTopLevel.SelectedIndex == 0;
            if (!unconnected)
            {
                _txtWallHeight.Text = "0"; // Clear fixed height when level is selected
            }
            else
            {
                _txtWallHeight.Text = "3000"; // Default height back
            }
        }

        /// <summary>
        /// Validation stops at the first missing choice and shows it in the status card. Nothing is
        /// sent to WallConverter until the import, layer, wall type and base level are all valid.
        /// </summary>
        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // 1. Validation
            if (_cboCadFiles.SelectedIndex < 0 || _cadInstances == null || _cadInstances.Count == 0)
            {
                ShowError("Please select an imported CAD file.");
                return;
            }
            if (_cboCadLayers.SelectedIndex < 0 || _cboCadLayers.SelectedItem == null)
            {
                ShowError("Please select a CAD layer containing exterior walls.");
                return;
            }
            if (_cboBaseWallType.SelectedIndex < 0 || _wallTypes.Count == 0)
            {
                ShowError("Please select a Base Wall Type.");
                return;
            }
            if (_cboBaseLevel.SelectedIndex < 0 || _levels.Count == 0)
            {
                ShowError("Please select a Base Level.");
                return;
            }

            // Parse parameters
            double baseOffsetVal = 0;
            // TryParse sets the value to 0 when parsing fails, so empty or non-numeric text
            // becomes a zero base offset.
            double.TryParse(_txtBaseOffset.Text.Trim(), out baseOffsetVal);

            double wallHeightVal = 3000;
            // TryParse overwrites the initial 3000 even on failure, so "abc" gives 0. In the
            // settings below, a height of 100 or less, such as 0 or 80, becomes an
            // UnconnectedHeightMm of 3000, while "2800" stays 2800. With a level chosen, the same
            // number is sent as TopOffsetMm, and TopLevel comes from _levels[index - 1], so top
            // index 2 means _levels[1].
            double.TryParse(_txtWallHeight.Text.Trim(), out wallHeightVal);

            // 2. Build Config Object
            WallImportSettings config = new WallImportSettings
            {
                CadInstance = _cadInstances[_cboCadFiles.SelectedIndex],
                SelectedLayer = _cboCadLayers.SelectedItem.ToString(),
                BaseWallType = _wallTypes[_cboBaseWallType.SelectedIndex],
                BaseLevel = _levels[_cboBaseLevel.SelectedIndex],
                BaseOffsetMm = baseOffsetVal,

                IsUnconnected = (_cboTopLevel.SelectedIndex == 0),
                TopLevel = (_cboTopLevel.SelectedIndex > 0) ? _levels[_cboTopLevel.SelectedIndex - 1] : null,
                UnconnectedHeightMm = (wallHeightVal > 100) ? wallHeightVal : 3000,
                TopOffsetMm = (_cboTopLevel.SelectedIndex > 0) ? wallHeightVal : 0,

                AutoDetectThickness = _chkAutoThickness.IsChecked == true,
                FilterPlasterLines = _chkFilterPlaster.IsChecked == true,
                FilterShortLines = _chkFilterShort.IsChecked == true,
                MergeCollinearLines = _chkMergeCollinear.IsChecked == true,
                AutoJoinElements = _chkAutoJoin.IsChecked == true
            };
            switch (_cboLocationLine.SelectedIndex)
            {
                case 1:
                    config.LocationLine = WallLocationLine.FinishFaceExterior;
                    break;
                case 2:
                    config.LocationLine = WallLocationLine.FinishFaceInterior;
                    break;
                case 3:
                    config.LocationLine = WallLocationLine.CoreCenterline;
                    break;
                default:
                    config.LocationLine = WallLocationLine.WallCenterline;
                    break;
            }

            // 3. UI Busy Feedback & Execute
            _btnGenerate.IsEnabled = false;
            // Disabling the button stops a second click from starting another conversion while
            // this one runs.
            _btnGenerate.Content = "⏳ Executing Poly-Editor CAD Pipeline...";

            try
            {
                // WallConverter.CreateWalls receives the document and the settings. This handler
                // reads only Success, Message, WallsCreated, WallTypesUsed and DurationSeconds
                // from the result.
                ImportResult res = WallConverter.CreateWalls(_doc, config);
                if (res.Success)
                {
                    ShowSuccess($"{res.WallsCreated} high-fidelity wall(s) created across {res.WallTypesUsed} Revit Wall Type(s) in {res.DurationSeconds} seconds!");
                    TaskDialog.Show("Build Complete",
                        $"Successfully auto-built {res.WallsCreated} precision walls!\n\n" +
                        $"Wall Types Used: {res.WallTypesUsed}\n" +
                        $"Cleanup Pipeline Duration: {res.DurationSeconds} sec");

                    // A true DialogResult tells the code that called ShowDialog that walls were
                    // built. This is the only path that reports success.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // On failure the dialog stays open with the converter's message and a
                    // re-enabled button, so the user can change the settings and try again.
                    ShowError(res.Message);
                    _btnGenerate.IsEnabled = true;
                    _btnGenerate.Content = "🏗 Build Walls";
                }
            }
            catch (Exception ex)
            {
                // An exception also restores the button, so every path other than success leaves
                // the dialog usable.
                ShowError("Unexpected error during build: " + ex.Message);
                _btnGenerate.IsEnabled = true;
                _btnGenerate.Content = "🏗 Build Walls";
            }
        }

        private void ShowError(string msg)
        {
            // The red card has a translucent fill (alpha 60 of 255) inside a solid red border. New
            // brushes are made on each call, and the visibility change reveals the card if it was
            // collapsed.
            _statusCard.Background = new SolidColorBrush(Color.FromArgb(60, 255, 69, 58));
            _statusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 69, 58));
            _statusCard.BorderThickness = new Thickness(1);
            _txtStatus.Foreground = new SolidColorBrush(Color.FromRgb(255, 120, 110));
            _txtStatus.Text = "⚠ " + msg;
            _statusCard.Visibility = Visibility.Visible;
        }

        private void ShowSuccess(string msg)
        {
            // This is the green counterpart of ShowError, with alpha 50 for the fill. It replaces
            // whatever message the card showed before.
            _statusCard.Background = new SolidColorBrush(Color.FromArgb(50, 48, 209, 88));
            _statusCard.BorderBrush = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            _statusCard.BorderThickness = new Thickness(1);
            _txtStatus.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            _txtStatus.Text = "✅ " + msg;
            _statusCard.Visibility = Visibility.Visible;
        }
    }
}
