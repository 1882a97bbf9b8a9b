/*
 * Builds a two-page dialog for splitting structural floors: a settings page that fills a shared
 * SeparateFloorsOptions object, and a report page that lists created and skipped floors. The scope
 * radio buttons call LoadData, which counts floors through SeparateFloorsEngine.CollectFloors and
 * enables the run button only when the count is above zero. ExecuteOperation copies the checkboxes
 * into the options, waits for SeparateFloorsEngine.SeparateFloors, stores the result through
 * SeparateFloorsReportManager and feeds it to LoadReportData. The report buttons turn the visible
 * grid's rows back into element ids to select, zoom, isolate, clear overrides, copy or export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CYSAREX.Localization;
using Grid = System.Windows.Controls.Grid;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace CYSAREX
{
    /// <summary>
    /// The whole window is built in constructor code rather than markup. Every control that a later
    /// method reads or restyles is kept in a field, so the page switches, the report refresh and
    /// the run can reach it without searching the visual tree.
    /// </summary>
    public class SeparateFloorsWindow : Window
    {
        private readonly UIDocument _uidoc;
        private readonly Document _doc;
        /// <summary>
        /// One options instance serves the whole window. The radio buttons write Scope at once, and
        /// ExecuteOperation writes the remaining flags just before a run. Both CollectFloors and
        /// SeparateFloors receive this same object, so the floors that are counted and the floors
        /// that are split follow the same scope.
        /// </summary>
        private readonly SeparateFloorsOptions _options;
        /// <summary>
        /// Result currently shown on the report page, and null until LoadReportData receives one.
        /// ViewReport reloads from the report manager only while this is null, and
        /// ExportReportToCSV prefers it over the stored result.
        /// </summary>
        private SeparateFloorsResult _currentResult;

        // Controles de Navegación
        private Button _btnNavSettings;
        private Button _btnNavReport;

        // Contenedores de Página
        private Grid _viewSettings;
        private Grid _viewReport;

        // Controles de la Vista de Configuración
        private TextBlock _txtTargetSummary;
        private RadioButton _rbScopeActiveView;
        private RadioButton _rbScopeEntireProject;
        private CheckBox _chkDeleteOriginal;
        private CheckBox _chkAutoJoin;
        private CheckBox _chkAutoMark;
        private TextBox _txtMarkPrefix;
        private Border _cardLastReportNotice;
        private TextBlock _txtLastReportNotice;
        private ProgressBar _progressBar;
        private TextBlock _txtStatus;
        private Button _btnApply;
        private Button _btnCancel;

        // Controles de la Vista de Reporte
        private Border _cardReportSummary;
        private Border _cardReportEmpty;
        private TextBlock _txtReportTitle;
        private TextBlock _txtReportTimestamp;
        private TextBlock _txtReportStats;
        /// <summary>
        /// Collapsed together with the summary card and the action footer whenever there is no
        /// report, so the tab buttons cannot be pressed on an empty page.
        /// </summary>
        private Border _tabSubBar;
        private Button _btnSubTabUnsplit;
        private Button _btnSubTabCreated;
        private DataGrid _gridCreated;
        private DataGrid _gridUnsplit;
        /// <summary>
        /// Both lists are assigned as ItemsSource once, in BuildReportView. LoadReportData
        /// therefore refills them in place with Clear and Add; assigning new instances to these
        /// fields would leave the grids bound to the old rows.
        /// </summary>
        private ObservableCollection<FloorItemReport> _createdList;
        private ObservableCollection<FloorItemReport> _unsplitList;
        private TextBlock _txtReportTip;
        private Border _footerReport;

        public SeparateFloorsWindow(UIDocument uiDoc)
        {
            _uidoc = uiDoc;
            _doc = uiDoc.Document;
            _options = new SeparateFloorsOptions();
            _createdList = new ObservableCollection<FloorItemReport>();
            _unsplitList = new ObservableCollection<FloorItemReport>();

            // The controls must exist before the next calls, because LoadData and LoadReportData
            // both write into text blocks, buttons and grids that InitializeWindow creates.
            InitializeWindow();
            LoadData();

            // Even with no stored report, LoadReportData(null) is still called, so that the report
            // page switches to its empty card, hides the summary, tabs, grids and footer, and
            // keeps the notice card on the settings page collapsed.
            if (SeparateFloorsReportManager.HasReport)
            {
                LoadReportData(SeparateFloorsReportManager.LastResult);
            }
            else
            {
                LoadReportData(null);
            }
        }

        private void InitializeWindow()
        {
            Title = Strings.SEPARAR_PISOS_BTN_SEPARAR + " (Profesional)";
            Width = 840;
            Height = 600;
            MinWidth = 720;
            MinHeight = 500;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(11, 12, 16)); // Fondo negro/slate profundo
            FontFamily = new FontFamily("Segoe UI, Adwaita Sans, Cantarell, sans-serif");

            // Three rows: the header and the navigation bar size to their content, and the star
            // row gives all remaining height to whichever page is visible.
            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Header
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Navegación Rápida
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Contenido

            // 1. Cabecera Premium
            var headerBorder = new Border
            {
                Background = new LinearGradientBrush(
                    Color.FromRgb(15, 23, 42),
                    Color.FromRgb(22, 22, 34),
                    new Point(0, 0),
                    new Point(1, 1)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(20, 12, 20, 12)
            };
            Grid.SetRow(headerBorder, 0);

            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var leftStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };

            var iconBorder = new Border
            {
                Width = 34,
                Height = 34,
                CornerRadius = new CornerRadius(10),
                Background = new LinearGradientBrush(
                    Color.FromRgb(41, 151, 255),
                    Color.FromRgb(29, 78, 216),
                    new Point(0, 0),
                    new Point(0, 1)),
                Margin = new Thickness(0, 0, 12, 0),
                Child = new TextBlock
                {
                    Text = "✂",
                    FontSize = 17,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };

            var titleStack = new StackPanel();
            var txtTitle = new TextBlock
            {
                Text = "Separar Pisos Estructurales",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            };
            var txtSubtitle = new TextBlock
            {
                Text = "Asegura vigas de acero mediante corte robusto transaccional en armadura de cubierta del Juego Lunar Class A",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                Margin = new Thickness(0, 1, 0, 0)
            };

            titleStack.Children.Add(txtTitle);
            titleStack.Children.Add(txtSubtitle);

            leftStack.Children.Add(iconBorder);
            leftStack.Children.Add(titleStack);

            Grid.SetColumn(leftStack, 0);
            headerGrid.Children.Add(leftStack);

            var versionBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(35, 41, 151, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(90, 41, 151, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "Motor Transaccional",
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255))
                }
            };
            Grid.SetColumn(versionBadge, 1);
            headerGrid.Children.Add(versionBadge);

            headerBorder.Child = headerGrid;
            mainGrid.Children.Add(headerBorder);

            // 2. Barra de Navegación Rápida (Tabs Primarios)
            var navBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(18, 8, 18, 8)
            };
            Grid.SetRow(navBorder, 1);

            var navStack = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            // The settings button starts with the primary look and the report button with the
            // secondary one. ViewSettings and ViewReport restyle both buttons through
            // StyleNavButton on every switch, so these first looks last only until the
            // ViewSettings call at the end of this method.
            _btnNavSettings = CreateButton("⚙ Configuración", () => ViewSettings(), 180, 32, true);
            _btnNavSettings.Margin = new Thickness(0, 0, 10, 0);

            _btnNavReport = CreateButton("📊 Reporte de Separación", () => ViewReport(), 200, 32, false);

            navStack.Children.Add(_btnNavSettings);
            navStack.Children.Add(_btnNavReport);
            navBorder.Child = navStack;
            mainGrid.Children.Add(navBorder);

            // 3. Contenido de las Vistas Principales
            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 2);

            _viewSettings = BuildSettingsView();
            _viewReport = BuildReportView();

            contentGrid.Children.Add(_viewSettings);
            contentGrid.Children.Add(_viewReport);

            mainGrid.Children.Add(contentGrid);

            // The content is assigned here and the ViewSettings call that follows collapses the
            // report page, so the settings page is the one shown when the window opens.
            Content = mainGrid;

            // Mostrar configuración por defecto
            ViewSettings();
        }

        /// <summary>
        /// Settings page in two rows: a scrolling column of cards in the star row, and a fixed
        /// footer with progress bar, status text and buttons in the auto row. The run button
        /// therefore stays in view however tall the cards grow.
        /// </summary>
        private Grid BuildSettingsView()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(18, 14, 18, 14)
            };
            Grid.SetRow(scroll, 0);

            var pane = new StackPanel();

            // Tarjeta 1: Ámbito de Selección
            var scopeCard = CreateGlassCard();
            var scopeStack = new StackPanel { Margin = new Thickness(16, 12, 16, 12) };
            scopeStack.Children.Add(CreateSectionHeader("🎯 PASO 1: ÁMBITO DE SELECCIÓN"));

            // The initial text is overwritten during construction, when LoadData writes the real
            // count and the scope name into it.
            _txtTargetSummary = new TextBlock
            {
                Text = "✅ 6 pisos compatibles encontrados en la selección activa..",
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                Margin = new Thickness(0, 2, 0, 8)
            };
            scopeStack.Children.Add(_txtTargetSummary);

            var radioWrap = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
            // IsChecked is set in the initializer, before the Checked handlers are attached below.
            // Building the page therefore does not call LoadData while _btnApply is still null;
            // the constructor makes that first call itself.
            _rbScopeActiveView = new RadioButton
            {
                Content = "Vista Activa (Selección)",
                IsChecked = true,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 24, 4)
            };
            _rbScopeEntireProject = new RadioButton
            {
                Content = "Todo el Proyecto",
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 4)
            };

            // Each handler sets the scope and recounts at once. Only the newly checked button
            // fires, so switching scope costs exactly one call to CollectFloors.
            _rbScopeActiveView.Checked += (s, e) => { _options.Scope = SelectionScope.ActiveView; LoadData(); };
            _rbScopeEntireProject.Checked += (s, e) => { _options.Scope = SelectionScope.EntireProject; LoadData(); };

            radioWrap.Children.Add(_rbScopeActiveView);
            radioWrap.Children.Add(_rbScopeEntireProject);

            scopeStack.Children.Add(radioWrap);

            scopeCard.Child = scopeStack;
            pane.Children.Add(scopeCard);

            // Tarjeta 2: Opciones Transaccionales
            var optsCard = CreateGlassCard();
            var optsStack = new StackPanel { Margin = new Thickness(16, 12, 16, 12) };
            optsStack.Children.Add(CreateSectionHeader("⚙ PASO 2: OPCIONES TRANSCOLIGADAS"));

            // The checkbox states are read only inside ExecuteOperation, so changing them has no
            // effect on anything until the next run starts.
            _chkDeleteOriginal = new CheckBox
            {
                Content = "🗑 Eliminar piso original (Reemplazo Total)",
                IsChecked = true,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 4, 0, 4)
            };

            _chkAutoJoin = new CheckBox
            {
                Content = "🔗 Automáticamente unir con todas las vigas (Cortar vigas)",
                IsChecked = true,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };

            var markPanel = new StackPanel { Orientation = Orientation.Horizontal };
            _chkAutoMark = new CheckBox
            {
                Content = "⨯ Asignar marcas:",
                IsChecked = true,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            // Free text with no validation. ExecuteOperation trims it and falls back to "1" when
            // nothing but spaces is left.
            _txtMarkPrefix = new TextBox
            {
                Text = "1",
                Width = 50,
                Height = 24,
                FontSize = 11.5,
                Background = new SolidColorBrush(Color.FromRgb(26, 28, 42)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            markPanel.Children.Add(_chkAutoMark);
            markPanel.Children.Add(_txtMarkPrefix);

            optsStack.Children.Add(_chkDeleteOriginal);
            optsStack.Children.Add(_chkAutoJoin);
            optsStack.Children.Add(markPanel);
            optsCard.Child = optsStack;
            pane.Children.Add(optsCard);

            // Alerta: Último Reporte Vigente
            _cardLastReportNotice = CreateGlassCard();
            // Stays hidden until LoadReportData receives a non-empty result; that call also fills
            // _txtLastReportNotice with the created and skipped counts and the time of the run.
            _cardLastReportNotice.Visibility = Visibility.Collapsed; // Oculto por defecto
            var noticeGrid = new Grid { Margin = new Thickness(16, 12, 16, 12) };
            noticeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            noticeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var noticeStack = new StackPanel();
            noticeStack.Children.Add(CreateSectionHeader("ℹ ÚLTIMO REPORTE DISPONIBLE"));
            _txtLastReportNotice = new TextBlock
            {
                Text = "Se encontró un reporte de ejecución de sesión previo guardado en memoria.",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                Margin = new Thickness(0, 2, 0, 0)
            };
            noticeStack.Children.Add(_txtLastReportNotice);
            Grid.SetColumn(noticeStack, 0);
            noticeGrid.Children.Add(noticeStack);

            // This button only switches pages. ViewReport itself decides whether it must load the
            // stored result.
            var btnViewReport = CreateButton("📋 Ver Reporte Previo", () => ViewReport(), 120, 28, false);
            btnViewReport.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(btnViewReport, 1);
            noticeGrid.Children.Add(btnViewReport);

            _cardLastReportNotice.Child = noticeGrid;
            pane.Children.Add(_cardLastReportNotice);

            scroll.Content = pane;
            grid.Children.Add(scroll);

            // Pie de Configuración
            var footer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(20, 12, 20, 12)
            };
            Grid.SetRow(footer, 1);

            var footerStack = new Grid();
            footerStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footerStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Collapsed except while ExecuteOperation runs. There it is shown as indeterminate,
            // because the percent value passed to the progress callback is never used.
            _progressBar = new ProgressBar
            {
                Height = 4,
                Margin = new Thickness(0, 0, 0, 8),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                BorderThickness = new Thickness(0),
                Visibility = Visibility.Collapsed
            };
            Grid.SetRow(_progressBar, 0);
            footerStack.Children.Add(_progressBar);

            var buttonsGrid = new Grid();
            Grid.SetRow(buttonsGrid, 1);
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // During a run this text is replaced by each status string from the engine's progress
            // callback, and the last one stays after the run ends.
            _txtStatus = new TextBlock
            {
                Text = "₿ Listo para cortar",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_txtStatus, 0);
            buttonsGrid.Children.Add(_txtStatus);

            var buttonsStack = new StackPanel { Orientation = Orientation.Horizontal };

            // Cancel only closes the window. ExecuteOperation disables it, together with the apply
            // button, for the length of a run.
            _btnCancel = CreateButton("Cancelar", () => Close(), 80, 32, false);
            _btnApply = CreateButton("✂️ Separar Pisos", () => ExecuteOperation(), 150, 32, true);
            _btnApply.Margin = new Thickness(10, 0, 0, 0);

            buttonsStack.Children.Add(_btnCancel);
            buttonsStack.Children.Add(_btnApply);
            Grid.SetColumn(buttonsStack, 1);
            buttonsGrid.Children.Add(buttonsStack);

            footerStack.Children.Add(buttonsGrid);
            footer.Child = footerStack;
            grid.Children.Add(footer);

            return grid;
        }

        /// <summary>
        /// Report page in four rows: summary card, sub-tab bar, a star row where the empty card and
        /// both grids overlap, and an action footer. LoadReportData decides which of these are
        /// visible, and SwitchReportTable decides which grid.
        /// </summary>
        private Grid BuildReportView()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Tarjeta Resumen
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Subbarra de pestañas
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Datagrid
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Footer

            // Tarjeta Resumen del Reporte Vigente
            _cardReportSummary = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(18, 12, 18, 12)
            };
            Grid.SetRow(_cardReportSummary, 0);

            var summaryGrid = new Grid();
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var summaryStack = new StackPanel();
            // The title, stats, timestamp and tab labels set here are all replaced by
            // LoadReportData as soon as a non-empty result arrives. With an empty result the whole
            // card is collapsed instead.
            _txtReportTitle = new TextBlock
            {
                Text = "🎉 Separación en Armadura Finalizada",
                FontSize = 14.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88)),
                Margin = new Thickness(0, 0, 0, 4)
            };
            summaryStack.Children.Add(_txtReportTitle);

            _txtReportStats = new TextBlock
            {
                Text = "✂ Procesados: 6 · Generados: 8 · Sin Soporte: 2 · Área Total Sep..: 1265.1 m²",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240))
            };
            summaryStack.Children.Add(_txtReportStats);

            Grid.SetColumn(summaryStack, 0);
            summaryGrid.Children.Add(summaryStack);

            var badgeBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 255, 159, 10)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 255, 159, 10)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 6, 12, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
            _txtReportTimestamp = new TextBlock
            {
                Text = "🕐 11:44:07 p. m.",
                FontSize = 11.5,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 159, 10))
            };
            badgeBorder.Child = _txtReportTimestamp;
            Grid.SetColumn(badgeBorder, 1);
            summaryGrid.Children.Add(badgeBorder);

            _cardReportSummary.Child = summaryGrid;
            grid.Children.Add(_cardReportSummary);

            // Barra de Sub-Pestañas
            _tabSubBar = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                Padding = new Thickness(14, 8, 14, 6)
            };
            Grid.SetRow(_tabSubBar, 1);

            var subStack = new StackPanel { Orientation = Orientation.Horizontal };
            // The skipped tab passes false and the created tab passes true to SwitchReportTable,
            // which shows one grid and collapses the other.
            _btnSubTabUnsplit = CreateButton("⚠ Sin Soporte (2)", () => SwitchReportTable(false), 210, 30, false);
            _btnSubTabUnsplit.Margin = new Thickness(0, 0, 8, 0);

            _btnSubTabCreated = CreateButton("✅ Creados (8)", () => SwitchReportTable(true), 160, 30, true);

            subStack.Children.Add(_btnSubTabUnsplit);
            subStack.Children.Add(_btnSubTabCreated);
            _tabSubBar.Child = subStack;
            grid.Children.Add(_tabSubBar);

            // Contenedor Lista
            var dataContainer = new Grid { Margin = new Thickness(14, 4, 14, 8) };
            Grid.SetRow(dataContainer, 2);

            // Tarjeta de reporte vacío
            _cardReportEmpty = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(30),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var emptyStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            emptyStack.Children.Add(new TextBlock
            {
                Text = "🎯 Ningún Reporte Disponible",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8)
            });
            emptyStack.Children.Add(new TextBlock
            {
                Text = "El motor no ha procesado vigas de separación aún.\nSeleccione o trace pisos estructurales y ejecute el corte concurrente.",
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 16)
            });
            var btnGoSettings = CreateButton("⚙ Ir a Configuración", () => ViewSettings(), 210, 32, true);
            btnGoSettings.HorizontalAlignment = HorizontalAlignment.Center;
            emptyStack.Children.Add(btnGoSettings);
            _cardReportEmpty.Child = emptyStack;
            dataContainer.Children.Add(_cardReportEmpty);

            // Each grid is bound to its own list only once, here. Later refreshes change only the
            // contents of the list.
            _gridUnsplit = BuildReportDataGrid(true);
            _gridUnsplit.ItemsSource = _unsplitList;
            // A double-click selects the chosen rows' elements in the model and zooms to the first
            // one. A plain selection change below only selects them, without moving the view.
            _gridUnsplit.MouseDoubleClick += (s, e) => ZoomToReportSelection(_gridUnsplit, true);
            // SelectionChanged also fires when selected rows disappear because LoadReportData
            // clears the list. No ids are found then, and ZoomToReportSelection returns without
            // touching the model selection.
            _gridUnsplit.SelectionChanged += (s, e) => ZoomToReportSelection(_gridUnsplit, false); // Inmediato when selecting
            dataContainer.Children.Add(_gridUnsplit);

            _gridCreated = BuildReportDataGrid(false);
            _gridCreated.ItemsSource = _createdList;
            _gridCreated.MouseDoubleClick += (s, e) => ZoomToReportSelection(_gridCreated, true);
            _gridCreated.SelectionChanged += (s, e) => ZoomToReportSelection(_gridCreated, false); // Inmediato when selecting
            dataContainer.Children.Add(_gridCreated);

            grid.Children.Add(dataContainer);

            // Pie de Acciones del Reporte
            _footerReport = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(14, 10, 14, 10)
            };
            Grid.SetRow(_footerReport, 3);

            var actionsGrid = new Grid();
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Every report action overwrites this line with a green message on success, so it also
            // serves as the report page's status line.
            _txtReportTip = new TextBlock
            {
                Text = "👆 Doble clic para acercarse al elemento seleccionado.",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_txtReportTip, 0);
            actionsGrid.Children.Add(_txtReportTip);

            var actionButtons = new StackPanel { Orientation = Orientation.Horizontal };

            // Calls SelectReportElements, which takes the selected rows of the visible grid, or
            // every row of that grid when none is selected, then selects them and zooms to the
            // first.
            var btnAcercarse = CreateButton("🔍 Acercarse", () => SelectReportElements(), 125, 30, true);
            btnAcercarse.Margin = new Thickness(0, 0, 6, 0);

            // Works only on the selected rows of the visible grid and always zooms. With no rows
            // selected, ZoomToReportSelection finds no ids and does nothing. The visible grid is
            // found by testing _gridUnsplit, so _gridCreated is used whenever the skipped grid is
            // hidden.
            var btnSelect = CreateButton("🎯 Seleccionar", () => {
                DataGrid target = _gridUnsplit.Visibility == Visibility.Visible ? _gridUnsplit : _gridCreated;
                ZoomToReportSelection(target, true);
            }, 75, 30, false);
            btnSelect.Margin = new Thickness(0, 0, 6, 0);

            var btnIsolate = CreateButton("👁 Aislar", () => IsolateReportElements(), 80, 30, false);
            btnIsolate.Margin = new Thickness(0, 0, 6, 0);

            // Clears overrides in the active view only for the ids in the skipped list; rows of
            // the created list are left untouched.
            var btnClear = CreateButton("🎨 Color Limpio", () => ClearReportOverridesInView(), 90, 30, false);
            btnClear.Margin = new Thickness(0, 0, 6, 0);

            var btnCopy = CreateButton("📋 Copiar ID", () => CopyAllIdsToClipboard(), 85, 30, false);
            btnCopy.Margin = new Thickness(0, 0, 6, 0);

            var btnExportCsv = CreateButton("📄 CSV", () => ExportReportToCSV(), 110, 30, false);
            btnExportCsv.Margin = new Thickness(0, 0, 6, 0);

            var btnSettingsRep = CreateButton("⚙ Configuración", () => ViewSettings(), 85, 30, false);
            btnSettingsRep.Margin = new Thickness(0, 0, 6, 0);

            var btnCancelRep = CreateButton("Cancelar", () => Close(), 65, 30, false);

            actionButtons.Children.Add(btnAcercarse);
            actionButtons.Children.Add(btnSelect);
            actionButtons.Children.Add(btnIsolate);
            actionButtons.Children.Add(btnClear);
            actionButtons.Children.Add(btnCopy);
            actionButtons.Children.Add(btnExportCsv);
            actionButtons.Children.Add(btnSettingsRep);
            actionButtons.Children.Add(btnCancelRep);

            Grid.SetColumn(actionButtons, 1);
            actionsGrid.Children.Add(actionButtons);

            _footerReport.Child = actionsGrid;
            grid.Children.Add(_footerReport);

            return grid;
        }

        /// <summary>
        /// Shows the settings page and restyles both nav buttons. Report data and the grids are not
        /// touched.
        /// </summary>
        private void ViewSettings()
        {
            _viewSettings.Visibility = Visibility.Visible;
            _viewReport.Visibility = Visibility.Collapsed;
            StyleNavButton(_btnNavSettings, true);
            StyleNavButton(_btnNavReport, false);
        }

        /// <summary>
        /// Shows the report page and restyles both nav buttons. A report is loaded only in the case
        /// checked below, so switching pages normally keeps whatever the page already shows.
        /// </summary>
        private void ViewReport()
        {
            _viewSettings.Visibility = Visibility.Collapsed;
            _viewReport.Visibility = Visibility.Visible;
            StyleNavButton(_btnNavSettings, false);
            StyleNavButton(_btnNavReport, true);

            // Cargar reporte previo si aún está vacío
            if (_currentResult == null && SeparateFloorsReportManager.HasReport)
            {
                // Reached only while no result is loaded but the manager holds one. After the
                // constructor's LoadReportData(null), _currentResult stays null, so a report
                // stored later is picked up on the next visit to this page.
                LoadReportData(SeparateFloorsReportManager.LastResult);
            }
        }

        /// <summary>
        /// Shows exactly one of the two grids and paints its tab as active: blue gradient for
        /// created, solid red for skipped. The other tab gets the neutral slate look with a 1-pixel
        /// border. The empty state is not checked here, so callers reach this only when the tab bar
        /// is visible or the lists have just been filled.
        /// </summary>
        private void SwitchReportTable(bool showCreated)
        {
            if (showCreated)
            {
                _gridCreated.Visibility = Visibility.Visible;
                _gridUnsplit.Visibility = Visibility.Collapsed;

                _btnSubTabCreated.Background = new LinearGradientBrush(
                    Color.FromRgb(41, 151, 255),
                    Color.FromRgb(29, 78, 216),
                    new Point(0, 0),
                    new Point(0, 1));
                _btnSubTabCreated.BorderThickness = new Thickness(0);
                _btnSubTabCreated.Foreground = Brushes.White;

                _btnSubTabUnsplit.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                _btnSubTabUnsplit.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                _btnSubTabUnsplit.BorderThickness = new Thickness(1);
                _btnSubTabUnsplit.Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225));
            }
            else
            {
                _gridCreated.Visibility = Visibility.Collapsed;
                _gridUnsplit.Visibility = Visibility.Visible;

                _btnSubTabUnsplit.Background = new SolidColorBrush(Color.FromRgb(255, 69, 58));
                _btnSubTabUnsplit.BorderThickness = new Thickness(0);
                _btnSubTabUnsplit.Foreground = Brushes.White;

                _btnSubTabCreated.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                _btnSubTabCreated.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                _btnSubTabCreated.BorderThickness = new Thickness(1);
                _btnSubTabCreated.Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225));
            }
        }

        /// <summary>
        /// Applies the active look (gradient, no border, bold) or the inactive one (slate fill,
        /// 1-pixel border, semi-bold). The template built by CreateButton binds its border to these
        /// properties, so the change shows at once. A null button is ignored.
        /// </summary>
        private void StyleNavButton(Button btn, bool isActive)
        {
            if (btn == null) return;
            if (isActive)
            {
                btn.Background = new LinearGradientBrush(
                    Color.FromRgb(41, 151, 255),
                    Color.FromRgb(29, 78, 216),
                    new Point(0, 0),
                    new Point(0, 1));
                btn.BorderBrush = null;
                btn.BorderThickness = new Thickness(0);
                btn.Foreground = Brushes.White;
                btn.FontWeight = FontWeights.Bold;
            }
            else
            {
                btn.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                btn.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                btn.BorderThickness = new Thickness(1);
                btn.Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225));
                btn.FontWeight = FontWeights.SemiBold;
            }
        }

        /// <summary>
        /// Single entry point that pushes a result into the report page and remembers it in
        /// _currentResult. A null result, or one whose two report lists are both empty, shows the
        /// empty card, hides everything else and resets the nav label. Any other result refills
        /// both lists and rewrites every label from it.
        /// </summary>
        private void LoadReportData(SeparateFloorsResult result)
        {
            _currentResult = result;

            if (result == null || (result.CreatedReports.Count == 0 && result.UnsplitReports.Count == 0))
            {
                _cardReportEmpty.Visibility = Visibility.Visible;
                _cardReportSummary.Visibility = Visibility.Collapsed;
                _tabSubBar.Visibility = Visibility.Collapsed;
                _gridCreated.Visibility = Visibility.Collapsed;
                _gridUnsplit.Visibility = Visibility.Collapsed;
                _footerReport.Visibility = Visibility.Collapsed;
                _cardLastReportNotice.Visibility = Visibility.Collapsed;
                _btnNavReport.Content = "📊 Reporte de Separación";
                return;
            }

            _cardReportEmpty.Visibility = Visibility.Collapsed;
            _cardReportSummary.Visibility = Visibility.Visible;
            _tabSubBar.Visibility = Visibility.Visible;
            _footerReport.Visibility = Visibility.Visible;

            _createdList.Clear();
            foreach (var rep in result.CreatedReports) _createdList.Add(rep);

            _unsplitList.Clear();
            foreach (var rep in result.UnsplitReports) _unsplitList.Add(rep);

            // Any skipped floor turns the title into a red warning that names the count; only a
            // run with no skipped floor gets the green title. For example, 8 created and 2 skipped
            // give "Separación con Pendientes (2 Alertas)" in red, and the skipped tab is opened
            // below.
            if (result.UnsplitReports.Count > 0)
            {
                _txtReportTitle.Text = $"⚠️ Separación con Pendientes ({result.UnsplitReports.Count} Alertas)";
                _txtReportTitle.Foreground = new SolidColorBrush(Color.FromRgb(255, 69, 58));
            }
            else
            {
                _txtReportTitle.Text = $"🏆 Separación Estructural {result.CreatedReports.Count} Pisos Generados";
                _txtReportTitle.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            }

            _txtReportTimestamp.Text = $"🕐 {result.FormattedTimestamp}";
            // Processed and created counts come from the result's own counters, while the skipped
            // count is the length of its list. TotalAreaSqM is formatted with N1, one decimal with
            // group separators of the current culture, so 1265.14 shows as 1,265.1 under an
            // English culture.
            _txtReportStats.Text = $"✂ Procesados: {result.SlabsProcessedCount} · Generados: {result.SlabsCreatedCount} · Sin Soporte: {result.UnsplitReports.Count} · Área Total Separada: {result.TotalAreaSqM:N1} m²";

            _btnSubTabUnsplit.Content = $"⚠ Sin Soporte ({result.UnsplitReports.Count})";
            _btnSubTabCreated.Content = $"✅ Creados ({result.CreatedReports.Count})";

            _btnNavReport.Content = $"📊 Reporte de Separación ({result.CreatedReports.Count} Pisos)";

            _cardLastReportNotice.Visibility = Visibility.Visible;
            _txtLastReportNotice.Text = $"Se cortaron satisfactoriamente {result.CreatedReports.Count} pisos/trazos y se omitieron {result.UnsplitReports.Count} por carencia de viga soporte en el reporte del proyecto del {result.FormattedTimestamp}.";

            // Opens the skipped tab when there is at least one skipped floor, otherwise the
            // created tab. With 0 skipped, hasUnsplit is false, so SwitchReportTable(true) shows
            // the created grid.
            bool hasUnsplit = result.UnsplitReports.Count > 0;
            SwitchReportTable(!hasUnsplit);
        }

        /// <summary>
        /// Recounts the floors for the current scope and gates the run button on that count. With
        /// no document it returns at once; with zero floors found the apply button is disabled, so
        /// a run cannot be started from this window.
        /// </summary>
        private void LoadData()
        {
            if (_doc == null) return;
            var floors = SeparateFloorsEngine.CollectFloors(_doc, _options);
            string scopeName = _options.Scope == SelectionScope.ActiveView ? "Vista Activa (Selección)" : "Todo el Proyecto";
            _txtTargetSummary.Text = $"✅ {floors.Count} pisos compatibles encontrados en {scopeName}..";
            _btnApply.IsEnabled = floors.Count > 0;
        }

        /// <summary>
        /// Runs one split from start to finish: options are copied from the controls, the footer
        /// buttons are locked, the engine call returns its result, the buttons are unlocked, and
        /// the result is stamped, stored and shown.
        /// </summary>
        private void ExecuteOperation()
        {
            _options.DeleteOriginalElements = _chkDeleteOriginal.IsChecked == true;
            _options.AutoJoinWithFraming = _chkAutoJoin.IsChecked == true;
            _options.AutoAssignMark = _chkAutoMark.IsChecked == true;
            // The text is trimmed before use, and an empty or all-blank box falls back to "1". For
            // example, " B " becomes "B" and "   " becomes "1".
            _options.MarkPrefix = !string.IsNullOrEmpty(_txtMarkPrefix.Text.Trim()) ? _txtMarkPrefix.Text.Trim() : "1";

            _progressBar.Visibility = Visibility.Visible;
            _progressBar.IsIndeterminate = true;
            _btnApply.IsEnabled = false;
            _btnCancel.IsEnabled = false;

            // Only the status string is used; the percent argument is ignored. Dispatcher.Invoke
            // runs the text update on the window's UI thread, whichever thread the engine reports
            // from.
            var result = SeparateFloorsEngine.SeparateFloors(_doc, _options, (status, percent) =>
            {
                Dispatcher.Invoke(new Action(() => { _txtStatus.Text = status; }));
            });

            _progressBar.Visibility = Visibility.Collapsed;
            // Re-enabling here is provisional: the LoadData call at the end disables _btnApply
            // again if the recount finds no floors left in the current scope.
            _btnApply.IsEnabled = true;
            _btnCancel.IsEnabled = true;

            // Guardar Resultados y refrescar
            result.ExecutionTimestamp = DateTime.Now;
            // The timestamp is set after the engine returns, so it marks the end of the run.
            // SetLastResult keeps the result where the constructor and ViewReport read it back
            // through HasReport and LastResult.
            SeparateFloorsReportManager.SetLastResult(result);

            // LoadReportData runs before ViewReport, so _currentResult is already set and
            // ViewReport does not replace it with the stored copy. LoadData comes last to recount
            // the floors in the model as it stands after the run.
            LoadReportData(result);
            ViewReport();
            LoadData();
        }

        // === REPORT ACTIONS ===

        private DataGrid BuildReportDataGrid(bool isUnsplitTable)
        {
            // Read-only grid with extended full-row selection, so several rows can be picked at
            // once for the select, zoom and isolate actions. Columns are not generated; they are
            // declared below and bound by property name.
            var grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                IsReadOnly = true,
                SelectionMode = DataGridSelectionMode.Extended,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                Background = new SolidColorBrush(Color.FromRgb(17, 18, 26)),
                Foreground = Brushes.White,
                RowBackground = new SolidColorBrush(Color.FromRgb(17, 18, 26)),
                AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(24, 25, 38)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(1),
                RowHeight = 30,
                HeadersVisibility = DataGridHeadersVisibility.Column
            };

            var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(30, 41, 59))));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Brushes.White));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.FontSizeProperty, 11.5));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.PaddingProperty, new Thickness(8, 6, 8, 6)));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(51, 65, 85))));
            headerStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            grid.ColumnHeaderStyle = headerStyle;

            // Row and cell styles both turn blue, white and bold when selected. The cell
            // background is otherwise transparent, so the row background shows through the cells.
            var rowStyle = new Style(typeof(DataGridRow));
            rowStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(17, 18, 26))));
            rowStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(241, 245, 249))));

            var rowSelectedTrigger = new Trigger { Property = DataGridRow.IsSelectedProperty, Value = true };
            rowSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(37, 99, 235))));
            rowSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Brushes.White));
            rowSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            rowStyle.Triggers.Add(rowSelectedTrigger);
            grid.RowStyle = rowStyle;

            var cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(241, 245, 249))));
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Brushes.Transparent));
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.PaddingProperty, new Thickness(8, 2, 8, 2)));
            var cellSelectedTrigger = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            cellSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(37, 99, 235))));
            cellSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Brushes.White));
            cellSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            cellStyle.Triggers.Add(cellSelectedTrigger);
            grid.CellStyle = cellStyle;

            // The skipped table has six columns; the created table adds a category column and
            // titles its last column Status instead of Estado. Both read Index, ElementIdText,
            // FloorTypeName, LevelName, AreaSqM and Status from FloorItemReport.
            if (isUnsplitTable)
            {
                grid.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new System.Windows.Data.Binding("Index"), Width = 40 });
                grid.Columns.Add(new DataGridTextColumn { Header = "ID Revit", Binding = new System.Windows.Data.Binding("ElementIdText"), Width = 95 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Familia / Tipo", Binding = new System.Windows.Data.Binding("FloorTypeName"), Width = 150 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Nivel Base", Binding = new System.Windows.Data.Binding("LevelName"), Width = 90 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Área (m²)", Binding = new System.Windows.Data.Binding("AreaSqM"), Width = 85 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Estado", Binding = new System.Windows.Data.Binding("Status"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            }
            else
            {
                grid.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new System.Windows.Data.Binding("Index"), Width = 40 });
                grid.Columns.Add(new DataGridTextColumn { Header = "ID Revit", Binding = new System.Windows.Data.Binding("ElementIdText"), Width = 95 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Categoría", Binding = new System.Windows.Data.Binding("CategoryName"), Width = 65 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Familia / Tipo", Binding = new System.Windows.Data.Binding("FloorTypeName"), Width = 140 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Nivel Base", Binding = new System.Windows.Data.Binding("LevelName"), Width = 85 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Área (m²)", Binding = new System.Windows.Data.Binding("AreaSqM"), Width = 85 });
                grid.Columns.Add(new DataGridTextColumn { Header = "Status", Binding = new System.Windows.Data.Binding("Status"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            }

            return grid;
        }

        /// <summary>
        /// Turns the grid's selected rows into element ids and makes them the model selection,
        /// zooming to the first one only when forceZoom is true. Rows whose ElementIdVal is 0 are
        /// skipped. Any exception from the calls in the try block ends the method silently.
        /// </summary>
        private void ZoomToReportSelection(DataGrid grid, bool forceZoom)
        {
            if (grid == null) return;
            var ids = new List<ElementId>();

            if (grid.SelectedItems != null && grid.SelectedItems.Count > 0)
            {
                foreach (var item in grid.SelectedItems)
                {
                    if (item is FloorItemReport rep && rep.ElementIdVal != 0)
                        ids.Add(RevitIdUtils.Create(rep.ElementIdVal));
                }
            }
            else if (grid.SelectedItem is FloorItemReport report && report.ElementIdVal != 0)
            {
                ids.Add(RevitIdUtils.Create(report.ElementIdVal));
            }

            // With no usable id the method returns before touching the model selection, so a
            // cleared grid or an all-zero selection changes nothing.
            if (ids.Count == 0) return;

            try
            {
                _uidoc.Selection.SetElementIds(ids);
                if (forceZoom && ids.Count > 0)
                {
                    // ShowElements receives only the first id, so with several rows selected the
                    // view frames that one element while all of them stay selected.
                    _uidoc.ShowElements(ids[0]);
                }
                _uidoc.RefreshActiveView();
            }
            catch { }
        }

        /// <summary>
        /// Collects ids from the visible grid's selected rows, or from every row of its list when
        /// nothing is selected, then selects them, zooms to the first and reports the count.
        /// Example: skipped grid visible, no rows selected, two rows with non-zero ids, so both are
        /// selected, the view moves to the first, and the tip reports 2 elements.
        /// </summary>
        private void SelectReportElements()
        {
            var activeGrid = _gridUnsplit.Visibility == Visibility.Visible ? _gridUnsplit : _gridCreated;
            var ids = new List<ElementId>();

            if (activeGrid.SelectedItems != null && activeGrid.SelectedItems.Count > 0)
            {
                foreach (var item in activeGrid.SelectedItems)
                {
                    if (item is FloorItemReport rep && rep.ElementIdVal != 0)
                        ids.Add(RevitIdUtils.Create(rep.ElementIdVal));
                }
            }
            else
            {
                // Seleccionar todo de la tabla activa
                var collection = _gridUnsplit.Visibility == Visibility.Visible ? _unsplitList : _createdList;
                foreach (var rep in collection)
                {
                    if (rep != null && rep.ElementIdVal != 0)
                        ids.Add(RevitIdUtils.Create(rep.ElementIdVal));
                }
            }

            // With no ids nothing happens, and the tip line keeps its previous text.
            if (ids.Count > 0)
            {
                try
                {
                    _uidoc.Selection.SetElementIds(ids);
                    _uidoc.ShowElements(ids[0]);
                    _uidoc.RefreshActiveView();
                    _txtReportTip.Text = $"✅ {ids.Count} elementos seleccionados y encuadrados en pantalla.";
                    _txtReportTip.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
                }
                catch { }
            }
        }

        /// <summary>
        /// Gathers ids exactly as SelectReportElements does, then isolates them temporarily in the
        /// active view inside a transaction of its own, and finally selects them and zooms to the
        /// first. A null active view skips the isolation, but the transaction is still committed
        /// and the selection still made. An error is shown in a message box.
        /// </summary>
        private void IsolateReportElements()
        {
            var activeGrid = _gridUnsplit.Visibility == Visibility.Visible ? _gridUnsplit : _gridCreated;
            var ids = new List<ElementId>();

            if (activeGrid.SelectedItems != null && activeGrid.SelectedItems.Count > 0)
            {
                foreach (var item in activeGrid.SelectedItems)
                {
                    if (item is FloorItemReport rep && rep.ElementIdVal != 0)
                        ids.Add(RevitIdUtils.Create(rep.ElementIdVal));
                }
            }
            else
            {
                var collection = _gridUnsplit.Visibility == Visibility.Visible ? _unsplitList : _createdList;
                foreach (var rep in collection)
                {
                    if (rep != null && rep.ElementIdVal != 0)
                        ids.Add(RevitIdUtils.Create(rep.ElementIdVal));
                }
            }

            // An empty list stops here, before a transaction is opened and before ids[0] is read.
            if (ids.Count == 0) return;

            try
            {
                using (var t = new Transaction(_doc, "Aislar Pisos en Vista"))
                {
                    t.Start();
                    if (_doc.ActiveView != null)
                    {
                        _doc.ActiveView.IsolateElementsTemporary(ids);
                    }
                    t.Commit();
                }
                _uidoc.Selection.SetElementIds(ids);
                _uidoc.ShowElements(ids[0]);
                _uidoc.RefreshActiveView();
                _txtReportTip.Text = $"👁 Vista aislada temporalmente con {ids.Count} elementos seleccionados.";
                _txtReportTip.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Error al aislar: {ex.Message}", "SEPARAR PISOS", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resets the graphic overrides in the active view for every id in the skipped list, inside
        /// one transaction. Created floors are not reset; the tip line turns green when every reset
        /// succeeds and otherwise gives the count that could not be reset.
        /// </summary>
        private void ClearReportOverridesInView()
        {
            try
            {
                int failed = 0;
                using (var t = new Transaction(_doc, "Limpiar Colores de Vista"))
                {
                    t.Start();
                    // A newly constructed OverrideGraphicSettings carries no overrides, so
                    // applying it returns each element to the view's normal graphics. One instance
                    // is reused for every element.
                    var clearOverride = new OverrideGraphicSettings();
                    foreach (var rep in _unsplitList)
                    {
                        if (rep.ElementIdVal != 0)
                        {
                            // The inner catch lets a single failing id, for example one no longer
                            // in the document, be skipped without rolling back the others in the
                            // same transaction.
                            try
                            {
                                _doc.ActiveView.SetElementOverrides(RevitIdUtils.Create(rep.ElementIdVal), clearOverride);
                            }
                            catch { failed++; }
                        }
                    }
                    t.Commit();
                }
                _uidoc.RefreshActiveView();
                _txtReportTip.Text = failed == 0 ? $"🎨 Colores y material sombreado en rojo de la vista restablecidos con éxito." : $"⚠ {failed} pisos no se pudieron restablecer en la vista activa.";
                _txtReportTip.Foreground = new SolidColorBrush(failed == 0 ? Color.FromRgb(48, 209, 88) : Color.FromRgb(255, 159, 10));
            }
            catch { }
        }

        /// <summary>
        /// Copies the ids of both lists, skipped first and then created, one per line. Rows with a
        /// zero id are included as their text stands. Any failure, such as the clipboard being
        /// unavailable, is caught and leaves the tip line unchanged.
        /// </summary>
        private void CopyAllIdsToClipboard()
        {
            try
            {
                var idsList = new List<string>();
                foreach (var rep in _unsplitList)
                    idsList.Add(rep.ElementIdText);
                foreach (var rep in _createdList)
                    idsList.Add(rep.ElementIdText);

                // Distinct keeps the first occurrence of each text in order. For example, ids 101
                // and 102 in the skipped list plus 102 in the created list give two lines, 101
                // then 102, and the tip reports 2.
                string clipboardText = string.Join(Environment.NewLine, idsList.Distinct());
                System.Windows.Clipboard.SetText(clipboardText);
                _txtReportTip.Text = $"📋 {idsList.Distinct().Count()} identificadores de Revit copiados al portapapeles.";
                _txtReportTip.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));
            }
            catch { }
        }

        /// <summary>
        /// Writes a CSV in two sections after a header block of totals: created floors, then
        /// skipped floors, each section with its own column line. The header counts come from the
        /// two lists, while the processed count, area and timestamp come from the report object,
        /// which is _currentResult or, failing that, the stored result.
        /// </summary>
        private void ExportReportToCSV()
        {
            var report = _currentResult ?? SeparateFloorsReportManager.LastResult;
            // Nothing is exported when there is no report or both lists are empty. A message box
            // says so and no save dialog opens.
            if (report == null || (_createdList.Count == 0 && _unsplitList.Count == 0))
            {
                MessageBox.Show(this, "No hay datos disponibles en el reporte para exportar.", "SEPARAR PISOS", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Uses the Windows Forms save dialog. The suggested name embeds the run time as year,
            // month, day, underscore, 24-hour hour, minutes and seconds, and falls back to the
            // current time when the report has no ExecutionTimestamp.
            var saveDialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = "Exportar Reporte de Operaciones a CSV",
                Filter = "Archivos CSV (Excel) (*.csv)|*.csv",
                FileName = $"Reporte_Separacion_Pisos_{(report.ExecutionTimestamp ?? DateTime.Now):yyyyMMdd_HHmmss}.csv"
            };

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("REPORTE INTEGRAL DE SEPARACIÓN DE PISOS ESTRUCTURALES (JUEGO LUNAR CLASS A)");
                    sb.AppendLine($"Fecha y Hora: {EscapeCsvField(report.FormattedTimestamp)}");
                    sb.AppendLine($"Pisos Procesados Totales: {report.SlabsProcessedCount}");
                    sb.AppendLine($"Pisos Generados Exitosamente: {_createdList.Count}");
                    sb.AppendLine($"Pisos Fallidos / Sin Viga Soporte: {_unsplitList.Count}");
                    sb.AppendLine($"Área Total Separada: {report.TotalAreaSqM.ToString(System.Globalization.CultureInfo.InvariantCulture)} m²");
                    sb.AppendLine();
                    sb.AppendLine($"=== PISOS CREADOS EXITOSAMENTE ({_createdList.Count}) ===");
                    // Text fields pass through EscapeCsvField, while index and area are written
                    // unquoted, the area with the invariant decimal point so that a comma culture
                    // does not split it into two fields. The created section has a
                    // mark column that the skipped section lacks, so the two column lines differ.
                    sb.AppendLine("#,ID Revit,Marca,Tipo de Piso,Nivel Base,Área (m²),Estado");
                    foreach (var rep in _createdList)
                    {
                        sb.AppendLine($"{rep.Index},{EscapeCsvField(rep.ElementIdText)},{EscapeCsvField(rep.MarkName)},{EscapeCsvField(rep.FloorTypeName)},{EscapeCsvField(rep.LevelName)},{rep.AreaSqM.ToString(System.Globalization.CultureInfo.InvariantCulture)},{EscapeCsvField(rep.Status)}");
                    }
                    sb.AppendLine();
                    sb.AppendLine($"=== PISOS NO PROCESADOS / OMITIDOS ({_unsplitList.Count}) ===");
                    sb.AppendLine("#,ID Revit,Familia / Tipo,Nivel Base,Área (m²),Razón de Omisión");
                    foreach (var rep in _unsplitList)
                    {
                        sb.AppendLine($"{rep.Index},{EscapeCsvField(rep.ElementIdText)},{EscapeCsvField(rep.FloorTypeName)},{EscapeCsvField(rep.LevelName)},{rep.AreaSqM.ToString(System.Globalization.CultureInfo.InvariantCulture)},{EscapeCsvField(rep.Status)}");
                    }

                    // UTF8Encoding(true) writes a byte-order mark before the text, which lets
                    // spreadsheet programs detect UTF-8 and show the accented headers correctly.
                    System.IO.File.WriteAllText(saveDialog.FileName, sb.ToString(), new UTF8Encoding(true));
                    _txtReportTip.Text = $"📄 Archivo exportado satisfactoriamente: {System.IO.Path.GetFileName(saveDialog.FileName)}";
                    _txtReportTip.Foreground = new SolidColorBrush(Color.FromRgb(48, 209, 88));

                    // Reached only after a successful write. Answering Yes passes the path to
                    // Process.Start, which opens the file in the program associated with .csv.
                    var openResult = MessageBox.Show(this, 
                        $"¿Desea abrir la ubicación o visualizar el reporte exportado?\n\nArchivo: {saveDialog.FileName}", 
                        "EXPORTACIÓN COMPLETADA", 
                        MessageBoxButton.YesNo, 
                        MessageBoxImage.Information);
                    
                    if (openResult == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start(saveDialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing or opening lands here and is shown in an error
                    // box. If the write itself failed, the tip line keeps its previous text.
                    MessageBox.Show(this, $"Error de exportación: {ex.Message}", "ERROR DE EXPORTACIÓN", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Always wraps the value in double quotes, so each text value stays one field. Null or
        /// empty gives a pair of quotes, and embedded quotes are doubled. For example, L1 becomes
        /// "L1" and a"b becomes "a""b". When no quote is present, the doubling branch and the plain
        /// branch give the same output.
        /// </summary>
        public static string EscapeCsvField(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "\"\"";
            if (input.Contains(",") || input.Contains("\"") || input.Contains("\r") || input.Contains("\n"))
            {
                return "\"" + input.Replace("\"", "\"\"") + "\"";
            }
            return "\"" + input + "\"";
        }

        // === UI COMPONENTS HELPERS ===

        private Border CreateGlassCard()
        {
            // Card look shared by the settings page: dark fill, rounded 1-pixel border, a 10-pixel
            // bottom margin that spaces stacked cards, and a soft drop shadow.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(22, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(42, 43, 61)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(0, 0, 0, 10),
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    Opacity = 0.2,
                    BlurRadius = 6,
                    ShadowDepth = 2
                }
            };
        }

        /// <summary>
        /// Small bold blue caption placed at the top of each card.
        /// </summary>
        private TextBlock CreateSectionHeader(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(41, 151, 255)),
                Margin = new Thickness(0, 0, 0, 4)
            };
        }

        /// <summary>
        /// Builds a button with its own style and control template on each call, so restyling one
        /// button never affects another. The template's border binds Background, BorderBrush and
        /// BorderThickness to the button itself, which is why later code can restyle buttons just
        /// by setting those properties. isPrimary picks the gradient or slate look, the font weight
        /// and the hover and disabled colors.
        /// </summary>
        public static Button CreateButton(string text, Action onClick, double width, double height, bool isPrimary)
        {
            var btn = new Button
            {
                Content = text,
                Width = width,
                Height = height,
                FontSize = isPrimary ? 12 : 11.5,
                FontWeight = isPrimary ? FontWeights.Bold : FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var style = new Style(typeof(Button));
            var template = new ControlTemplate(typeof(Button));
            // The border and the presenter are named Bd and Cp so that the trigger setters below
            // can target them by name.
            var borderFactory = new FrameworkElementFactory(typeof(Border), "Bd");
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            borderFactory.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            borderFactory.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            borderFactory.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });

            if (isPrimary)
            {
                btn.Background = new LinearGradientBrush(
                    Color.FromRgb(41, 151, 255),
                    Color.FromRgb(29, 78, 216),
                    new Point(0, 0),
                    new Point(0, 1));
                btn.BorderThickness = new Thickness(0);
            }
            else
            {
                btn.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                btn.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                btn.BorderThickness = new Thickness(1);
            }

            var contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter), "Cp");
            contentPresenterFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            contentPresenterFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // The label color comes from this TextBlock.Foreground on the presenter, which the
            // string content inherits: white normally, and the grey set by the disabled trigger
            // when the button is disabled.
            contentPresenterFactory.SetValue(TextBlock.ForegroundProperty, Brushes.White);
            borderFactory.AppendChild(contentPresenterFactory);

            template.VisualTree = borderFactory;

            // Triggers
            var hoverTrigger = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
            // Template triggers take precedence over the template's own bindings, so while the
            // mouse is over the button the Bd fill is replaced. When it leaves, the bound
            // Background returns, whatever StyleNavButton or SwitchReportTable set last.
            if (isPrimary)
            {
                hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(56, 189, 248)), "Bd"));
            }
            else
            {
                hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(51, 65, 85)), "Bd"));
                hoverTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(71, 85, 105)), "Bd"));
            }
            template.Triggers.Add(hoverTrigger);

            // This look shows when ExecuteOperation or LoadData turn the apply button off. For
            // primary buttons it also adds a 1-pixel border, because their normal border thickness
            // is zero.
            var disabledTrigger = new Trigger { Property = Button.IsEnabledProperty, Value = false };
            if (isPrimary)
            {
                disabledTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(26, 36, 54)), "Bd"));
                disabledTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(40, 52, 75)), "Bd"));
                disabledTrigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1), "Bd"));
                disabledTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(100, 116, 139)), "Cp"));
            }
            else
            {
                disabledTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(20, 24, 38)), "Bd"));
                disabledTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(35, 42, 60)), "Bd"));
                disabledTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(80, 95, 115)), "Cp"));
            }
            template.Triggers.Add(disabledTrigger);

            style.Setters.Add(new Setter(System.Windows.Controls.Control.TemplateProperty, template));
            btn.Style = style;

            // The Click handler wraps the given action, so callers pass plain lambdas rather than
            // event-handler methods.
            btn.Click += (s, e) => onClick();
            return btn;
        }
    }
}
