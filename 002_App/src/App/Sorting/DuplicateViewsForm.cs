/*
 * Collects every duplicable view and sheet in the document, lets the user filter them by category
 * and search text and check the ones to copy, and returns the chosen ids, duplication method, copy
 * count and naming settings in Options. The list is loaded once, when the form is first shown.
 * Category and search changes rebuild the visible rows from that cached list. Checks are kept in a
 * set of id values apart from the rows, so they survive rebuilds. The category also decides which
 * duplication methods the method combo offers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CYSAREX;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComboBox = System.Windows.Forms.ComboBox;
using Form = System.Windows.Forms.Form;
using TextBox = System.Windows.Forms.TextBox;
using View = Autodesk.Revit.DB.View;

namespace App.Sorting
{
    /// <summary>
    /// Modal-style dialog whose only output is Options plus DialogResult; Options stays null unless
    /// the duplicate button passes validation.
    /// </summary>
    internal class DuplicateViewsForm : Form
    {
        private readonly UIDocument _uidoc;
        private readonly Document _doc;

        private ComboBox _categoryComboBox;
        private TextBox _searchTextBox;
        private ListView _itemsListView;

        private ComboBox _methodComboBox;
        private NumericUpDown _copiesNumeric;

        private TextBox _prefixTextBox;
        private TextBox _suffixTextBox;
        private TextBox _findTextBox;
        private TextBox _replaceTextBox;

        private CheckBox _autoNumberCheckBox;
        private NumericUpDown _autoStartNumeric;

        private Label _selectionLabel;

        /// <summary>
        /// Every candidate view and sheet, built once in LoadItems and sorted with sheets first; it
        /// stays null until the form is shown.
        /// </summary>
        private List<ViewListItem> _allItems;
        /// <summary>
        /// The subset of the cached items that passed the current category and search filters, in
        /// the order the rows are shown.
        /// </summary>
        private List<ViewListItem> _visibleItems;
        /// <summary>
        /// Guards OnShown so the collector query and initial checks run only on the first showing.
        /// </summary>
        private bool _itemsLoaded;
        /// <summary>
        /// Set while RefreshItems rebuilds the rows so that OnItemChecked ignores check events it
        /// did not cause.
        /// </summary>
        private bool _refreshingItems;
        /// <summary>
        /// Checked state keyed by element id value rather than by row, so a view checked under one
        /// category or search is still checked after switching away and back; only entries matching
        /// the current category are counted or duplicated.
        /// </summary>
        private readonly HashSet<long> _checkedIdValues = new HashSet<long>();

        /// <summary>
        /// Filled only by OnDuplicateClick just before it closes with OK; callers should read it
        /// only after that result.
        /// </summary>
        public DuplicateOptions Options { get; private set; }

        public DuplicateViewsForm(UIDocument uidoc)
        {
            this._uidoc = uidoc;
            this._doc = uidoc.Document;

            this.Text = Resources.UiStrings.Mj();
            this.Width = 900;
            this.Height = 640;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // Called while _allItems is still null, so the label first reads zero checked of zero
            // rows.
            this.BuildControls();
            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// Defers the document query until the dialog is visible, and runs it only once even if the
        /// form is shown again.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this._itemsLoaded)
                return;

            this._itemsLoaded = true;
            this.LoadItems();
            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// Creates and lays out every control at fixed pixel positions and wires their events; the
        /// list view and method combo stay empty until LoadItems runs.
        /// </summary>
        private void BuildControls()
        {
            Label categoryLabel = new Label { Left = 12, Top = 14, Width = 100, Text = Resources.UiStrings.Bj() };
            this._categoryComboBox = new ComboBox
            {
                Left = 12,
                Top = 36,
                Width = 210,
                DropDownStyle = ComboBoxStyle.DropDownList
            };

            this.AddCategory(ViewCategory.Views, Resources.UiStrings.FO());
            this.AddCategory(ViewCategory.Sheets, Resources.UiStrings.Ml());
            this.AddCategory(ViewCategory.Legends, Resources.UiStrings.ex());
            this.AddCategory(ViewCategory.DraftingViews, Resources.UiStrings.ew());
            this.AddCategory(ViewCategory.Schedules, Resources.UiStrings.eX());
            this.AddCategory(ViewCategory.ThreeDViews, Resources.UiStrings.eV());
            this.AddCategory(ViewCategory.Sections, Resources.UiStrings.ev());
            this.AddCategory(ViewCategory.Elevations, Resources.UiStrings.eW());
            this.AddCategory(ViewCategory.FloorPlans, Resources.UiStrings.eU());
            this.AddCategory(ViewCategory.CeilingPlans, Resources.UiStrings.eu());
            this.AddCategory(ViewCategory.AllSupported, Resources.UiStrings.MM());
            // The first entry is picked before the handler is attached below, so no refresh fires
            // during construction, when no items exist yet.
            this._categoryComboBox.SelectedIndex = 0;
            this._categoryComboBox.SelectedIndexChanged += this.OnCategoryChanged;

            Label searchLabel = new Label { Left = 240, Top = 14, Width = 100, Text = Resources.UiStrings.Mm() };
            this._searchTextBox = new TextBox { Left = 240, Top = 36, Width = 250 };
            this._searchTextBox.TextChanged += this.OnSearchChanged;

            Label itemsLabel = new Label { Left = 12, Top = 72, Width = 220, Text = Resources.UiStrings.MN() };
            this._itemsListView = new ListView
            {
                Left = 12,
                Top = 94,
                Width = 555,
                Height = 410,
                CheckBoxes = true,
                FullRowSelect = true,
                GridLines = true,
                HideSelection = false,
                MultiSelect = true,
                View = System.Windows.Forms.View.Details
            };

            this._itemsListView.Columns.Add(Resources.UiStrings.Jg(), 58);
            this._itemsListView.Columns.Add(Resources.UiStrings.il(), 330);
            this._itemsListView.Columns.Add(Resources.UiStrings.De(), 145);
            this._itemsListView.ItemChecked += this.OnItemChecked;
            // The list view allows multi-select and shows check boxes; check changes reach
            // OnItemChecked, which keeps the id set in step.
            ShiftClickSelection.EnableShiftClick(this._itemsListView);

            Button useSelectionButton = new Button { Left = 12, Top = 512, Width = 150, Height = 28, Text = Resources.UiStrings.Mn() };
            useSelectionButton.Click += this.OnUseSelectionClick;

            Button checkAllButton = new Button { Left = 170, Top = 512, Width = 95, Height = 28, Text = Resources.UiStrings.iF() };
            checkAllButton.Click += this.OnCheckAllClick;

            Button checkNoneButton = new Button { Left = 273, Top = 512, Width = 80, Height = 28, Text = Resources.UiStrings.MO() };
            checkNoneButton.Click += this.OnCheckNoneClick;

            // Right-aligned so the count text stays next to the list view's right edge.
            this._selectionLabel = new Label { Left = 365, Top = 517, Width = 200, Height = 20, TextAlign = ContentAlignment.MiddleRight };

            Label methodLabel = new Label { Left = 595, Top = 36, Width = 220, Text = Resources.UiStrings.Mo() };
            this._methodComboBox = new ComboBox
            {
                Left = 595,
                Top = 58,
                Width = 255,
                DropDownStyle = ComboBoxStyle.DropDownList
            };

            Label copiesLabel = new Label { Left = 595, Top = 100, Width = 150, Text = Resources.UiStrings.MP() };
            // Range 1 to 200 keeps the later cast to int exact.
            this._copiesNumeric = new NumericUpDown
            {
                Left = 765,
                Top = 96,
                Width = 85,
                Minimum = 1,
                Maximum = 200,
                Value = 1
            };

            GroupBox namingGroup = new GroupBox { Left = 595, Top = 136, Width = 255, Height = 250, Text = Resources.UiStrings.Mp() };

            Label prefixLabel = new Label { Left = 12, Top = 28, Width = 60, Text = Resources.UiStrings.jz() };
            this._prefixTextBox = new TextBox { Left = 92, Top = 24, Width = 145 };

            Label suffixLabel = new Label { Left = 12, Top = 60, Width = 60, Text = Resources.UiStrings.MQ() };
            this._suffixTextBox = new TextBox { Left = 92, Top = 56, Width = 145 };

            Label findLabel = new Label { Left = 12, Top = 94, Width = 60, Text = Resources.UiStrings.Mq() };
            this._findTextBox = new TextBox { Left = 92, Top = 90, Width = 145 };

            Label replaceLabel = new Label { Left = 12, Top = 126, Width = 60, Text = Resources.UiStrings.MR() };
            this._replaceTextBox = new TextBox { Left = 92, Top = 122, Width = 145 };

            this._autoNumberCheckBox = new CheckBox { Left = 12, Top = 158, Width = 120, Text = Resources.UiStrings.Mr() };

            Label startLabel = new Label { Left = 32, Top = 190, Width = 50, Text = Resources.UiStrings.MB() };
            // Only read when the auto-number box is checked, but it is always copied into Options.
            this._autoStartNumeric = new NumericUpDown
            {
                Left = 92,
                Top = 186,
                Width = 80,
                Minimum = 1,
                Maximum = 999999,
                Value = 1
            };

            namingGroup.Controls.Add(prefixLabel);
            namingGroup.Controls.Add(this._prefixTextBox);
            namingGroup.Controls.Add(suffixLabel);
            namingGroup.Controls.Add(this._suffixTextBox);
            namingGroup.Controls.Add(findLabel);
            namingGroup.Controls.Add(this._findTextBox);
            namingGroup.Controls.Add(replaceLabel);
            namingGroup.Controls.Add(this._replaceTextBox);
            namingGroup.Controls.Add(this._autoNumberCheckBox);
            namingGroup.Controls.Add(startLabel);
            namingGroup.Controls.Add(this._autoStartNumeric);

            Button duplicateButton = new Button { Left = 650, Top = 512, Width = 100, Height = 30, Text = Resources.UiStrings.Js() };
            duplicateButton.Click += this.OnDuplicateClick;

            // The Cancel DialogResult already ends a modal dialog on click; the handler also calls
            // Close.
            Button cancelButton = new Button { Left = 760, Top = 512, Width = 90, Height = 30, Text = Resources.UiStrings.r(), DialogResult = System.Windows.Forms.DialogResult.Cancel };
            cancelButton.Click += this.OnCancelClick;

            this.Controls.Add(categoryLabel);
            this.Controls.Add(this._categoryComboBox);
            this.Controls.Add(searchLabel);
            this.Controls.Add(this._searchTextBox);
            this.Controls.Add(itemsLabel);
            this.Controls.Add(this._itemsListView);
            this.Controls.Add(useSelectionButton);
            this.Controls.Add(checkAllButton);
            this.Controls.Add(checkNoneButton);
            this.Controls.Add(this._selectionLabel);
            this.Controls.Add(methodLabel);
            this.Controls.Add(this._methodComboBox);
            this.Controls.Add(copiesLabel);
            this.Controls.Add(this._copiesNumeric);
            this.Controls.Add(namingGroup);
            this.Controls.Add(duplicateButton);
            this.Controls.Add(cancelButton);
        }

        private void AddCategory(ViewCategory category, string text)
        {
            this._categoryComboBox.Items.Add(new CategoryItem(category, text));
        }

        /// <summary>
        /// Runs once from OnShown. The order of the steps below matters. Choosing the active view's
        /// category can raise OnCategoryChanged, which already refreshes rows and methods. Checking
        /// the active view comes after that, so the explicit RefreshItems is needed to show the new
        /// check. RefreshMethods runs last so the methods match the final category.
        /// </summary>
        private void LoadItems()
        {
            IEnumerable<View> views = new FilteredElementCollector(this._doc).OfClass(typeof(View)).Cast<View>();
            IEnumerable<View> candidates = views.Where(delegate(View view)
            {
                // View templates and views that fail every duplication check are dropped here, so
                // they never appear in any category.
                return view != null && !view.IsTemplate && DuplicateViewsForm.CanDuplicate(view);
            });
            // Sheets map to key 0 and all other views to 1, so sheets come first, then views
            // grouped by the ViewType name as text, then by view name.
            IOrderedEnumerable<View> bySheet = candidates.OrderBy(delegate(View view)
            {
                return !(view is ViewSheet) ? 1 : 0;
            });
            IOrderedEnumerable<View> byType = bySheet.ThenBy(delegate(View view)
            {
                return view.ViewType.ToString();
            });
            IOrderedEnumerable<View> byName = byType.ThenBy(delegate(View view)
            {
                return view.Name;
            });
            this._allItems = byName.Select(delegate(View view)
            {
                return new ViewListItem(view);
            }).ToList();
            // Changing SelectedIndex raises OnCategoryChanged when the index differs, which
            // rebuilds rows and methods from _allItems, already set above.
            this.SelectActiveViewCategory();
            this.CheckActiveView();
            this.RefreshItems();
            this.RefreshMethods();
        }

        /// <summary>
        /// Opens the dialog on the category of the view the user is working in; if the active view
        /// was filtered out of the list, the default first category stays.
        /// </summary>
        private void SelectActiveViewCategory()
        {
            if (this._uidoc.ActiveView == null)
                return;

            ViewListItem activeItem = this._allItems.FirstOrDefault(delegate(ViewListItem item)
            {
                return RevitIdUtils.SameId(item.View.Id, this._uidoc.ActiveView.Id);
            });
            if (activeItem == null)
                return;

            // For example, an active area plan maps to Views, the first entry, whose filter
            // accepts area plans.
            ViewCategory category = DuplicateViewsForm.GetCategory(activeItem);
            for (int index = 0; index < this._categoryComboBox.Items.Count; index++)
            {
                CategoryItem categoryItem = this._categoryComboBox.Items[index] as CategoryItem;
                if (categoryItem != null && categoryItem.Category == category)
                {
                    this._categoryComboBox.SelectedIndex = index;
                    return;
                }
            }
        }

        /// <summary>
        /// Sheets are accepted without asking the API; other views qualify if any of the three
        /// duplicate options is allowed. An exception from the query excludes the view instead of
        /// stopping the load.
        /// </summary>
        private static bool CanDuplicate(View view)
        {
            if (view is ViewSheet)
                return true;

            try
            {
                return view.CanViewBeDuplicated(ViewDuplicateOption.Duplicate)
                    || view.CanViewBeDuplicated(ViewDuplicateOption.WithDetailing)
                    || view.CanViewBeDuplicated(ViewDuplicateOption.AsDependent);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Falls back to Views when the combo does not exist yet or has nothing selected, which
        /// keeps filters usable during construction.
        /// </summary>
        private ViewCategory CurrentCategory
        {
            get
            {
                CategoryItem selected = this._categoryComboBox == null ? null : this._categoryComboBox.SelectedItem as CategoryItem;
                return selected == null ? ViewCategory.Views : selected.Category;
            }
        }

        /// <summary>
        /// Returns early until both the list view and the cached items exist, so early calls during
        /// setup do nothing.
        /// </summary>
        private void RefreshItems()
        {
            if (this._itemsListView == null || this._allItems == null)
                return;

            ViewCategory category = this.CurrentCategory;
            // The search text is trimmed, so leading or trailing spaces do not stop a match.
            string search = this._searchTextBox == null ? string.Empty : (this._searchTextBox.Text ?? string.Empty).Trim();
            // Filters the cached list by category, then by search, then sorts by group, type name,
            // primary text and secondary text, so equal names keep a stable order.
            this._visibleItems = this._allItems.Where(delegate(ViewListItem item)
            {
                return DuplicateViewsForm.MatchesCategory(item, category);
            }).Where(delegate(ViewListItem item)
            {
                return DuplicateViewsForm.MatchesSearch(item, search);
            }).OrderBy(delegate(ViewListItem item)
            {
                return item.SortGroup;
            }).ThenBy(delegate(ViewListItem item)
            {
                return item.TypeName;
            }).ThenBy(delegate(ViewListItem item)
            {
                return item.PrimaryText;
            }).ThenBy(delegate(ViewListItem item)
            {
                return item.SecondaryText;
            }).ToList();

            // The flag and BeginUpdate are reset in the finally block, so an exception while
            // building rows cannot leave check tracking suppressed or painting frozen.
            this._refreshingItems = true;
            this._itemsListView.BeginUpdate();
            try
            {
                this._itemsListView.Items.Clear();
                this.UpdateColumns(category);
                foreach (ViewListItem viewItem in this._visibleItems)
                {
                    // The first column holds only the check box; the two texts go into sub-items
                    // so they line up with the second and third headers.
                    ListViewItem listItem = new ListViewItem(string.Empty);
                    listItem.Tag = viewItem;
                    // Restores each row's check from the id set, so checks made before a filter
                    // change reappear.
                    listItem.Checked = this._checkedIdValues.Contains(RevitIdUtils.Value(viewItem.View.Id));
                    listItem.SubItems.Add(viewItem.PrimaryText);
                    listItem.SubItems.Add(viewItem.SecondaryText);
                    this._itemsListView.Items.Add(listItem);
                }
            }
            finally
            {
                this._itemsListView.EndUpdate();
                this._refreshingItems = false;
            }

            // Runs after the flag is cleared, so the label reflects the final row count.
            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// Sheets swap the header texts and widths of the second and third columns; every other
        /// category uses the layout set in BuildControls. The guard skips the change if fewer than
        /// three columns exist.
        /// </summary>
        private void UpdateColumns(ViewCategory category)
        {
            if (this._itemsListView.Columns.Count < 3)
                return;

            this._itemsListView.Columns[0].Text = Resources.UiStrings.Jg();
            if (category == ViewCategory.Sheets)
            {
                this._itemsListView.Columns[1].Text = Resources.UiStrings.MS();
                this._itemsListView.Columns[1].Width = 150;
                this._itemsListView.Columns[2].Text = Resources.UiStrings.Ms();
                this._itemsListView.Columns[2].Width = 320;
            }
            else
            {
                this._itemsListView.Columns[1].Text = Resources.UiStrings.il();
                this._itemsListView.Columns[1].Width = 330;
                this._itemsListView.Columns[2].Text = Resources.UiStrings.De();
                this._itemsListView.Columns[2].Width = 145;
            }
        }

        /// <summary>
        /// An empty or whitespace search matches everything. Otherwise it is a case-insensitive
        /// ordinal substring test, so "lev" matches "Level 1".
        /// </summary>
        private static bool MatchesSearch(ViewListItem item, string search)
        {
            if (string.IsNullOrWhiteSpace(search))
                return true;

            return item.SearchText.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// AllSupported accepts every item and Sheets accepts only sheets. For every other category
        /// a sheet is rejected first, so the ViewType tests below only ever see views.
        /// </summary>
        private static bool MatchesCategory(ViewListItem item, ViewCategory category)
        {
            View view = item.View;
            ViewSheet sheet = view as ViewSheet;

            if (category == ViewCategory.AllSupported)
                return true;
            if (category == ViewCategory.Sheets)
                return sheet != null;
            if (sheet != null)
                return false;
            if (category == ViewCategory.Legends)
                return view.ViewType == ViewType.Legend;
            if (category == ViewCategory.DraftingViews)
                return view.ViewType == ViewType.DraftingView;
            if (category == ViewCategory.Schedules)
                return view is ViewSchedule || view.ViewType == ViewType.Schedule;
            if (category == ViewCategory.ThreeDViews)
                return view.ViewType == ViewType.ThreeD;
            if (category == ViewCategory.Sections)
                return view.ViewType == ViewType.Section;
            if (category == ViewCategory.Elevations)
                return view.ViewType == ViewType.Elevation;
            if (category == ViewCategory.FloorPlans)
                return view.ViewType == ViewType.FloorPlan;
            if (category == ViewCategory.CeilingPlans)
                return view.ViewType == ViewType.CeilingPlan;

            // The Views category and any unlisted value fall through to the general view test.
            return DuplicateViewsForm.IsGeneralView(view);
        }

        /// <summary>
        /// Accepts only plan, area, engineering, section, elevation, detail and 3D view types;
        /// legends, schedules and drafting views are excluded here, so they show only under their
        /// own categories or AllSupported.
        /// </summary>
        private static bool IsGeneralView(View view)
        {
            if (view == null || view is ViewSheet || view is ViewSchedule)
                return false;

            if (view.ViewType == ViewType.Legend || view.ViewType == ViewType.Schedule || view.ViewType == ViewType.DraftingView)
                return false;

            return view.ViewType == ViewType.FloorPlan
                || view.ViewType == ViewType.CeilingPlan
                || view.ViewType == ViewType.EngineeringPlan
                || view.ViewType == ViewType.AreaPlan
                || view.ViewType == ViewType.Section
                || view.ViewType == ViewType.Elevation
                || view.ViewType == ViewType.Detail
                || view.ViewType == ViewType.ThreeD;
        }

        /// <summary>
        /// Maps a single item to the category the dialog should open on; anything not matched
        /// earlier, such as area, engineering or detail plans, maps to Views.
        /// </summary>
        private static ViewCategory GetCategory(ViewListItem item)
        {
            View view = item.View;
            if (view is ViewSheet)
                return ViewCategory.Sheets;
            if (view.ViewType == ViewType.Legend)
                return ViewCategory.Legends;
            if (view.ViewType == ViewType.DraftingView)
                return ViewCategory.DraftingViews;
            if (view is ViewSchedule || view.ViewType == ViewType.Schedule)
                return ViewCategory.Schedules;
            if (view.ViewType == ViewType.ThreeD)
                return ViewCategory.ThreeDViews;
            if (view.ViewType == ViewType.Section)
                return ViewCategory.Sections;
            if (view.ViewType == ViewType.Elevation)
                return ViewCategory.Elevations;
            if (view.ViewType == ViewType.FloorPlan)
                return ViewCategory.FloorPlans;
            if (view.ViewType == ViewType.CeilingPlan)
                return ViewCategory.CeilingPlans;

            return ViewCategory.Views;
        }

        /// <summary>
        /// Rebuilds the method choices for the current category and keeps the previous choice if it
        /// is still offered; otherwise the first entry is selected.
        /// </summary>
        private void RefreshMethods()
        {
            if (this._methodComboBox == null)
                return;

            // With nothing selected yet, the plain view duplicate is treated as the previous
            // choice, so it wins on first load whenever it is offered.
            DuplicateOption previousMethod = DuplicateOption.ViewDuplicate;
            MethodItem selectedItem = this._methodComboBox.SelectedItem as MethodItem;
            if (selectedItem != null)
                previousMethod = selectedItem.Method;

            this._methodComboBox.Items.Clear();

            ViewCategory category = this.CurrentCategory;
            // Sheets always get the three sheet methods, and AllSupported gets all six without
            // checking any view; other categories are checked against the views they contain.
            if (category == ViewCategory.Sheets)
            {
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.EmptySheet, Resources.UiStrings.MT()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.SheetWithViews, Resources.UiStrings.Mt()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.SheetWithViewsDetailing, Resources.UiStrings.MU()));
            }
            else if (category == ViewCategory.AllSupported)
            {
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.ViewDuplicate, Resources.UiStrings.Mu()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.ViewWithDetailing, Resources.UiStrings.MV()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.ViewAsDependent, Resources.UiStrings.Mv()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.EmptySheet, Resources.UiStrings.MW()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.SheetWithViews, Resources.UiStrings.Mw()));
                this._methodComboBox.Items.Add(new MethodItem(DuplicateOption.SheetWithViewsDetailing, Resources.UiStrings.MX()));
            }
            else
            {
                // Candidates ignore the search text, so the offered methods depend on the category
                // alone, not on what is typed.
                IEnumerable<ViewListItem> candidates = (this._allItems ?? Enumerable.Empty<ViewListItem>()).Where(delegate(ViewListItem item)
                {
                    return DuplicateViewsForm.MatchesCategory(item, category);
                });
                // Each view method is listed only if at least one view in the category allows it.
                // If none qualify, the combo is left empty and the duplicate button reports that
                // no method is chosen.
                this.AddMethodIfSupported(candidates, ViewDuplicateOption.Duplicate, DuplicateOption.ViewDuplicate, Resources.UiStrings.Js());
                this.AddMethodIfSupported(candidates, ViewDuplicateOption.WithDetailing, DuplicateOption.ViewWithDetailing, Resources.UiStrings.Mx());
                this.AddMethodIfSupported(candidates, ViewDuplicateOption.AsDependent, DuplicateOption.ViewAsDependent, Resources.UiStrings.MY());
            }

            // For example, switching from AllSupported with EmptySheet chosen to Sections finds no
            // EmptySheet entry, so the first offered method is selected instead.
            for (int index = 0; index < this._methodComboBox.Items.Count; index++)
            {
                MethodItem methodItem = this._methodComboBox.Items[index] as MethodItem;
                if (methodItem != null && methodItem.Method == previousMethod)
                {
                    this._methodComboBox.SelectedIndex = index;
                    return;
                }
            }

            if (this._methodComboBox.Items.Count > 0)
                this._methodComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Sheets are skipped in the test because the sheet methods are offered separately.
        /// </summary>
        private void AddMethodIfSupported(IEnumerable<ViewListItem> items, ViewDuplicateOption option, DuplicateOption method, string text)
        {
            bool supported = items.Any(delegate(ViewListItem item)
            {
                return !(item.View is ViewSheet) && DuplicateViewsForm.CanDuplicate(item.View, option);
            });
            if (supported)
                this._methodComboBox.Items.Add(new MethodItem(method, text));
        }

        /// <summary>
        /// Unlike the overload used when loading, this checks one specific option and treats null
        /// views, templates and API exceptions as not supported.
        /// </summary>
        private static bool CanDuplicate(View view, ViewDuplicateOption option)
        {
            try
            {
                return view != null && !view.IsTemplate && view.CanViewBeDuplicated(option);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors user check changes into the id set and updates the count; events raised during a
        /// rebuild or for rows without a ViewListItem tag are ignored.
        /// </summary>
        private void OnItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (this._refreshingItems || e.Item == null)
                return;

            ViewListItem item = e.Item.Tag as ViewListItem;
            if (item == null)
                return;

            // Set membership makes repeated checks harmless; adding an id twice or removing an
            // absent one changes nothing.
            long idValue = RevitIdUtils.Value(item.View.Id);
            if (e.Item.Checked)
                this._checkedIdValues.Add(idValue);
            else
                this._checkedIdValues.Remove(idValue);

            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// Pre-checks the active view only if it survived the candidate filter; the row is drawn
        /// checked by the following RefreshItems.
        /// </summary>
        private void CheckActiveView()
        {
            if (this._uidoc.ActiveView == null)
                return;

            ViewListItem activeItem = this._allItems == null
                ? null
                : this._allItems.FirstOrDefault(delegate(ViewListItem item)
                {
                    return RevitIdUtils.SameId(item.View.Id, this._uidoc.ActiveView.Id);
                });
            if (activeItem != null)
                this._checkedIdValues.Add(RevitIdUtils.Value(activeItem.View.Id));
        }

        /// <summary>
        /// Checks visible rows whose views are selected in the model. It warns when nothing is
        /// selected, and warns again when none of the selected elements is among the current rows.
        /// </summary>
        private void CheckSelectedElements()
        {
            ICollection<ElementId> selectedIds = this._uidoc.Selection.GetElementIds();
            if (selectedIds == null || selectedIds.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.My(), Resources.UiStrings.aX(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            int checkedCount = 0;
            // Only rows passing the current category and search are considered; selected views
            // hidden by the filters are not checked.
            foreach (ListViewItem listItem in this._itemsListView.Items)
            {
                ViewListItem viewItem = listItem.Tag as ViewListItem;
                if (viewItem == null)
                    continue;

                bool isSelected = selectedIds.Any(delegate(ElementId id)
                {
                    return RevitIdUtils.SameId(id, viewItem.View.Id);
                });
                if (!isSelected)
                    continue;

                // Setting Checked raises ItemChecked, which adds the id to the set; the count
                // includes rows that were already checked.
                listItem.Checked = true;
                checkedCount++;
            }

            if (checkedCount == 0)
                MessageBox.Show(this, Resources.UiStrings.MZ(), Resources.UiStrings.aX(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// Affects only the visible rows. Each change goes through OnItemChecked, so hidden checked
        /// items keep their state.
        /// </summary>
        private void SetAllChecked(bool isChecked)
        {
            foreach (ListViewItem listItem in this._itemsListView.Items)
                listItem.Checked = isChecked;

            this.UpdateSelectionLabel();
        }

        /// <summary>
        /// The parameters of the overload below are not used in computing the label.
        /// </summary>
        private void UpdateSelectionLabel()
        {
            this.UpdateSelectionLabel(-1, false);
        }

        private void UpdateSelectionLabel(int changedIndex, bool changedState)
        {
            if (this._selectionLabel == null)
                return;
            // Skips updates before the controls exist or while the label is being torn down.
            if (this._itemsListView == null || this._selectionLabel.IsDisposed || this._selectionLabel.Disposing)
                return;

            // The checked count covers every item in the current category, including rows hidden
            // by the search. The total is the visible row count. For example, 3 checked sheets
            // with a search leaving 5 rows gives 3 of 5, even if only one checked sheet is
            // visible.
            int checkedCount = this._allItems == null
                ? 0
                : this._allItems.Count(delegate(ViewListItem item)
                {
                    return DuplicateViewsForm.MatchesCategory(item, this.CurrentCategory)
                        && this._checkedIdValues.Contains(RevitIdUtils.Value(item.View.Id));
                });
            this._selectionLabel.Text = Resources.UiStrings.Mz() + checkedCount + Resources.UiStrings.mA() + this._itemsListView.Items.Count;
        }

        /// <summary>
        /// Builds Options only when at least one item is checked and a method is selected.
        /// Otherwise it shows a warning and leaves the dialog open with Options unchanged.
        /// </summary>
        private void OnDuplicateClick(object sender, EventArgs e)
        {
            List<ElementId> ids = new List<ElementId>();
            // Uses the same rule as the label, current category but not search, so hidden checked
            // items are included, in cached sort order.
            IEnumerable<ViewListItem> checkedItems = this._allItems == null
                ? Enumerable.Empty<ViewListItem>()
                : this._allItems.Where(delegate(ViewListItem item)
                {
                    return DuplicateViewsForm.MatchesCategory(item, this.CurrentCategory)
                        && this._checkedIdValues.Contains(RevitIdUtils.Value(item.View.Id));
                });
            foreach (ViewListItem item in checkedItems)
                ids.Add(item.View.Id);

            if (ids.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.ma(), Resources.UiStrings.aX(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            MethodItem methodItem = this._methodComboBox.SelectedItem as MethodItem;
            if (methodItem == null)
            {
                MessageBox.Show(this, Resources.UiStrings.mB(), Resources.UiStrings.aX(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            this.Options = new DuplicateOptions();
            this.Options.SelectedIds.AddRange(ids);
            this.Options.Method = methodItem.Method;
            // Both numeric boxes have integer bounds, so the decimal-to-int casts do not lose
            // values.
            this.Options.NumberOfCopies = (int)this._copiesNumeric.Value;
            this.Options.Prefix = this._prefixTextBox.Text;
            this.Options.Suffix = this._suffixTextBox.Text;
            this.Options.Find = this._findTextBox.Text;
            this.Options.Replace = this._replaceTextBox.Text;
            this.Options.AutoNumber = this._autoNumberCheckBox.Checked;
            this.Options.AutoNumberStart = (int)this._autoStartNumeric.Value;

            // Setting OK before Close lets the caller tell a confirmed result from the cancel
            // path.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Rows first, then methods, so the method list is built for the category the rows already
        /// show.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs e)
        {
            this.RefreshItems();
            this.RefreshMethods();
        }

        /// <summary>
        /// Rebuilds rows on each keystroke but leaves methods alone, since they ignore the search
        /// text.
        /// </summary>
        private void OnSearchChanged(object sender, EventArgs e)
        {
            this.RefreshItems();
        }

        private void OnUseSelectionClick(object sender, EventArgs e)
        {
            this.CheckSelectedElements();
        }

        private void OnCheckAllClick(object sender, EventArgs e)
        {
            this.SetAllChecked(true);
        }

        private void OnCheckNoneClick(object sender, EventArgs e)
        {
            this.SetAllChecked(false);
        }

        /// <summary>
        /// Closes without touching Options, so it stays null for the caller.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
