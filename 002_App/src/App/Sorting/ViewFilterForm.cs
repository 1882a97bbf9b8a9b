/*
 * Builds a two-tab window over one Revit document. The copy tab copies checked filters from a
 * source view to many checked target views. The remove tab detaches checked filters from one view
 * or deletes them from the project. LoadViews gathers every non-template view whose filters can be
 * read, and RefreshViewTypeItems fills the three type drop-downs from that list. Picking a type
 * refills the matching view drop-down, and picking a view reloads its filter list. Target checks
 * live in _checkedTargetViewIds so they survive re-filtering, and _isUpdatingTargetList keeps
 * ItemCheck from editing that set while the code rebuilds or bulk-changes the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace App.Sorting
{
    /// <summary>
    /// 视图筛选器工具窗口：在视图之间复制筛选器，或从视图中移除、从项目中删除筛选器。
    /// </summary>
    internal class ViewFilterForm : Form
    {
        // ------------------------------------------------------------------
        //  成员字段
        // ------------------------------------------------------------------

        private readonly Document _doc;
        /// <summary>
        /// May be null; GetSelectedViews then returns an empty list, so both current-selection
        /// buttons only show the exclamation message box.
        /// </summary>
        private readonly UIDocument _uidoc;

        private ComboBox _sourceTypeComboBox;
        private ComboBox _sourceViewComboBox;
        private CheckedListBox _copyFiltersListBox;
        private ComboBox _targetTypeComboBox;
        private TextBox _targetSearchTextBox;
        private CheckedListBox _targetViewsListBox;
        private ComboBox _removeTypeComboBox;
        private ComboBox _removeViewComboBox;
        private CheckedListBox _removeFiltersListBox;
        /// <summary>
        /// Shared source for every drop-down and for the target list: non-template views that pass
        /// SupportsFilters, sorted by type label and then name. Rebuilt by LoadViews, which also
        /// runs after filters are deleted.
        /// </summary>
        private List<ViewEntry> _views;

        /// <summary>
        /// 用于在目标视图类型切换时，记忆每个视图是否被勾选，
        /// 避免因为 CheckedListBox.Items.Clear() 而丢失用户已勾选的选择。
        /// </summary>
        private readonly HashSet<long> _checkedTargetViewIds = new HashSet<long>();

        /// <summary>
        /// True while the code itself clears, refills or bulk-checks the target list.
        /// TargetViewsListBox_ItemCheck and SyncCheckedStateFromUI return early then, so
        /// programmatic changes neither double-update nor overwrite _checkedTargetViewIds. Every
        /// setter resets it in a finally block.
        /// </summary>
        private bool _isUpdatingTargetList;

        public ViewFilterForm(Document doc, UIDocument uidoc)
        {
            _doc = doc;
            _uidoc = uidoc;

            Text = Resources.UiStrings.kH();

            Width = 870;
            Height = 670;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;

            // Both tabs must be built before LoadViews, because LoadViews fills combo boxes that
            // these builders create; calling it first would hit null fields.
            var tab = new TabControl { Dock = DockStyle.Fill };
            tab.TabPages.Add(BuildCopyTab());
            tab.TabPages.Add(BuildRemoveTab());
            Controls.Add(tab);

            // Filling the type combos here sets each to index 0, and that cascades into the source
            // view, filter and target lists, so the window opens already populated.
            LoadViews();
        }

        // ==================================================================
        //  公共：视图类型本地化名称
        // ==================================================================

        public static string GetViewTypeLabel(ViewType viewType)
        {
            // These labels are also the sort keys in LoadViews and RefreshViewTypeItems, so view
            // types are ordered by these localized strings rather than by enum order.
            switch (viewType)
            {
                case ViewType.FloorPlan:        return Resources.UiStrings.eU();
                case ViewType.CeilingPlan:      return Resources.UiStrings.eu();
                case ViewType.Elevation:        return Resources.UiStrings.eW();
                case ViewType.Section:          return Resources.UiStrings.ev();
                case ViewType.ThreeD:           return Resources.UiStrings.eV();
                case ViewType.DraftingView:     return Resources.UiStrings.ew();
                case ViewType.Detail:           return Resources.UiStrings.mV();
                case ViewType.Legend:           return Resources.UiStrings.ex();
                case ViewType.AreaPlan:         return Resources.UiStrings.mv();
                case ViewType.EngineeringPlan:  return Resources.UiStrings.mW();
                case ViewType.Walkthrough:      return Resources.UiStrings.mw();
                case ViewType.Rendering:        return Resources.UiStrings.mX();
                // Any view type not listed shows its enum name, so new or rare types still get a
                // readable label.
                default:                        return viewType.ToString();
            }
        }

        // ==================================================================
        //  复制筛选器 Tab
        // ==================================================================

        private TabPage BuildCopyTab()
        {
            var tab = new TabPage(Resources.UiStrings.mx());

            var lblSrcType = new Label
            {
                Left = 16, Top = 16, Width = 125,
                Text = Resources.UiStrings.mY(), AutoSize = false
            };

            _sourceTypeComboBox = new ComboBox
            {
                Left = 145, Top = 12, Width = 250,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Changing the type refills the source view combo, and selecting that combo's first
            // entry reloads the filter checklist.
            _sourceTypeComboBox.SelectedIndexChanged += OnSourceTypeSelectionChanged;

            var lblSrcView = new Label
            {
                Left = 410, Top = 16, Width = 90,
                Text = Resources.UiStrings.LD(), AutoSize = false
            };

            _sourceViewComboBox = new ComboBox
            {
                Left = 505, Top = 12, Width = 320,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _sourceViewComboBox.SelectedIndexChanged += OnSourceViewSelectionChanged;

            var lblFilter = new Label
            {
                Left = 16, Top = 48, Width = 125,
                Text = Resources.UiStrings.my(), AutoSize = false
            };

            _copyFiltersListBox = new CheckedListBox
            {
                Left = 145, Top = 46, Width = 680, Height = 115,
                CheckOnClick = true
            };
            ShiftClickSelection.EnableShiftClick(_copyFiltersListBox);

            var btnAllFilters = new Button { Left = 145, Top = 167, Width = 110, Text = Resources.UiStrings.iF() };
            btnAllFilters.Click += BtnAllFilters_Click;

            var btnNoneFilters = new Button { Left = 265, Top = 167, Width = 110, Text = Resources.UiStrings.@if() };
            btnNoneFilters.Click += BtnNoneFilters_Click;

            var lblTargetType = new Label
            {
                Left = 16, Top = 206, Width = 125,
                Text = Resources.UiStrings.mZ(), AutoSize = false
            };

            _targetTypeComboBox = new ComboBox
            {
                Left = 145, Top = 202, Width = 250,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Type changes and keyword edits both go through RefreshTargetViewList, which saves
            // the visible checks before it clears the list.
            _targetTypeComboBox.SelectedIndexChanged += (sender, e) => RefreshTargetViewList();

            var lblKeyword = new Label
            {
                Left = 410, Top = 206, Width = 90,
                Text = Resources.UiStrings.mz(), AutoSize = false
            };

            // RefreshTargetViewList reads this box with null-conditional access, so a refresh that
            // runs before this line treats the keyword as empty.
            _targetSearchTextBox = new TextBox { Left = 505, Top = 202, Width = 320 };
            _targetSearchTextBox.TextChanged += (sender, e) => RefreshTargetViewList();

            var lblTargets = new Label
            {
                Left = 16, Top = 238, Width = 125,
                Text = Resources.UiStrings.Ld(), AutoSize = false
            };

            _targetViewsListBox = new CheckedListBox
            {
                Left = 145, Top = 236, Width = 680, Height = 235,
                CheckOnClick = true,
                HorizontalScrollbar = true
            };
            // ItemCheck fires before the check state changes, which is why the handler reads
            // e.NewValue rather than the list's current state.
            _targetViewsListBox.ItemCheck += TargetViewsListBox_ItemCheck;
            ShiftClickSelection.EnableShiftClick(_targetViewsListBox);

            var btnAllTargets   = new Button { Left = 145, Top = 478, Width = 100, Text = Resources.UiStrings.iF() };
            btnAllTargets.Click   += BtnAllTargets_Click;

            var btnNoneTargets  = new Button { Left = 253, Top = 478, Width = 100, Text = Resources.UiStrings.@if() };
            btnNoneTargets.Click  += BtnNoneTargets_Click;

            var btnInvertTargets = new Button { Left = 361, Top = 478, Width = 120, Text = Resources.UiStrings.iG() };
            btnInvertTargets.Click += (sender, e) => InvertCheckedState();

            var btnSelTargets = new Button { Left = 489, Top = 478, Width = 140, Text = Resources.UiStrings.kZ() };
            // Only the target list has this button, and it always passes true, so it adds the
            // selected views to the checked set and never removes any.
            btnSelTargets.Click += (sender, e) => SelectCurrentSelection(_targetViewsListBox, true);

            var btnCopy = new Button
            {
                Left = 595, Top = 535, Width = 110, Height = 32,
                Text = Resources.UiStrings.mx(),
                Font = new Font(tab.Font, FontStyle.Bold)
            };
            // The copy reads the source view, the checked filters and the remembered target set at
            // click time. Nothing is cached between clicks.
            btnCopy.Click += BtnCopy_Click;

            var btnClose = new Button { Left = 715, Top = 535, Width = 110, Height = 32, Text = Resources.UiStrings.r() };
            btnClose.Click += (sender, e) => Close();

            tab.Controls.Add(lblSrcType);
            tab.Controls.Add(_sourceTypeComboBox);
            tab.Controls.Add(lblSrcView);
            tab.Controls.Add(_sourceViewComboBox);
            tab.Controls.Add(lblFilter);
            tab.Controls.Add(_copyFiltersListBox);
            tab.Controls.Add(btnAllFilters);
            tab.Controls.Add(btnNoneFilters);
            tab.Controls.Add(lblTargetType);
            tab.Controls.Add(_targetTypeComboBox);
            tab.Controls.Add(lblKeyword);
            tab.Controls.Add(_targetSearchTextBox);
            tab.Controls.Add(lblTargets);
            tab.Controls.Add(_targetViewsListBox);
            tab.Controls.Add(btnAllTargets);
            tab.Controls.Add(btnNoneTargets);
            tab.Controls.Add(btnInvertTargets);
            tab.Controls.Add(btnSelTargets);
            tab.Controls.Add(btnCopy);
            tab.Controls.Add(btnClose);

            return tab;
        }

        // ==================================================================
        //  删除筛选器 Tab
        // ==================================================================

        private TabPage BuildRemoveTab()
        {
            var tab = new TabPage(Resources.UiStrings.NA());

            var lblRmType = new Label
            {
                Left = 16, Top = 16, Width = 125,
                Text = Resources.UiStrings.Na(), AutoSize = false
            };

            _removeTypeComboBox = new ComboBox
            {
                Left = 145, Top = 12, Width = 250,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // Same cascade as the copy tab: type, then view, then that view's filters, with no
            // filter checked.
            _removeTypeComboBox.SelectedIndexChanged += OnRemoveTypeSelectionChanged;

            var lblRmView = new Label
            {
                Left = 410, Top = 16, Width = 50,
                Text = Resources.UiStrings.Le(), AutoSize = false
            };

            _removeViewComboBox = new ComboBox
            {
                Left = 465, Top = 12, Width = 245,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _removeViewComboBox.SelectedIndexChanged += OnRemoveViewSelectionChanged;

            var btnSelCurrent = new Button { Left = 720, Top = 10, Width = 105, Text = Resources.UiStrings.kZ() };
            // Jumps the remove tab to the first selected Revit view instead of checking anything.
            btnSelCurrent.Click += BtnSelCurrent_Click;

            var lblFilters = new Label
            {
                Left = 16, Top = 52, Width = 125,
                Text = Resources.UiStrings.NB(), AutoSize = false
            };

            _removeFiltersListBox = new CheckedListBox
            {
                Left = 145, Top = 50, Width = 680, Height = 410,
                CheckOnClick = true
            };
            ShiftClickSelection.EnableShiftClick(_removeFiltersListBox);

            var btnRmAllFilters = new Button { Left = 145, Top = 470, Width = 110, Text = Resources.UiStrings.iF() };
            btnRmAllFilters.Click += BtnRmAllFilters_Click;

            var btnRmNoneFilters = new Button { Left = 265, Top = 470, Width = 110, Text = Resources.UiStrings.@if() };
            btnRmNoneFilters.Click += BtnRmNoneFilters_Click;

            var btnRemove = new Button
            {
                Left = 440, Top = 530, Width = 125, Height = 32,
                Text = Resources.UiStrings.NA(),
                Font = new Font(tab.Font, FontStyle.Bold)
            };
            btnRemove.Click += BtnRemove_Click;

            var btnDeleteFilters = new Button { Left = 575, Top = 530, Width = 135, Height = 32, Text = Resources.UiStrings.Nb() };
            btnDeleteFilters.Click += BtnDeleteFilters_Click;

            var btnClose = new Button { Left = 720, Top = 530, Width = 105, Height = 32, Text = Resources.UiStrings.r() };
            btnClose.Click += (sender, e) => Close();

            tab.Controls.Add(lblRmType);
            tab.Controls.Add(_removeTypeComboBox);
            tab.Controls.Add(lblRmView);
            tab.Controls.Add(_removeViewComboBox);
            tab.Controls.Add(btnSelCurrent);
            tab.Controls.Add(lblFilters);
            tab.Controls.Add(_removeFiltersListBox);
            tab.Controls.Add(btnRmAllFilters);
            tab.Controls.Add(btnRmNoneFilters);
            tab.Controls.Add(btnRemove);
            tab.Controls.Add(btnDeleteFilters);
            tab.Controls.Add(btnClose);

            return tab;
        }

        // ==================================================================
        //  数据加载
        // ==================================================================

        private void LoadViews()
        {
            // Views whose GetFilters call throws are dropped here, so every later GetFilters call
            // in this form works on views that passed this probe when the list was built.
            _views = new FilteredElementCollector(_doc)
                .OfClass(typeof(View)).Cast<View>()
                .Where(v => !v.IsTemplate && SupportsFilters(v))
                .OrderBy(v => GetViewTypeLabel(v.ViewType))
                .ThenBy(v => v.Name)
                .Select(v => new ViewEntry(v))
                .ToList();

            RefreshViewTypeItems();
        }

        /// <summary>
        /// 根据已加载的视图重建 "全部视图/各视图类型" 下拉列表。
        /// </summary>
        private void RefreshViewTypeItems()
        {
            var groups = _views.GroupBy(v => v.View.ViewType)
                .OrderBy(g => GetViewTypeLabel(g.Key))
                .ToList();

            var items = new List<ViewSummary>();
            // The first entry has a null ViewType, meaning no type filter, and carries the total
            // view count. For example, 10 floor plans and 4 sections give this entry 14, followed
            // by one entry of 10 and one of 4, ordered by label.
            items.Add(new ViewSummary(Resources.UiStrings.NC(), null, _views.Count));
            foreach (var g in groups)
                items.Add(new ViewSummary(GetViewTypeLabel(g.Key), g.Key, g.Count()));

            // All three combos share the same ViewSummary objects. Clearing resets each selection,
            // so setting index 0 below fires SelectedIndexChanged and rebuilds the dependent
            // lists.
            _sourceTypeComboBox.Items.Clear();
            _targetTypeComboBox.Items.Clear();
            _removeTypeComboBox.Items.Clear();
            foreach (var it in items)
            {
                _sourceTypeComboBox.Items.Add(it);
                _targetTypeComboBox.Items.Add(it);
                _removeTypeComboBox.Items.Add(it);
            }

            // The all-views entry is always present, so index 0 is set even when no view
            // qualifies. Its count is then 0 and the dependent lists end up empty.
            if (_sourceTypeComboBox.Items.Count > 0) _sourceTypeComboBox.SelectedIndex = 0;
            if (_targetTypeComboBox.Items.Count > 0) _targetTypeComboBox.SelectedIndex = 0;
            if (_removeTypeComboBox.Items.Count > 0) _removeTypeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 视图类型可能不支持 GetFilters。
        /// 调用一次 GetFilters 做探针，抛出异常即视为不支持。
        /// </summary>
        private static bool SupportsFilters(View v)
        {
            // Any exception counts as "not supported". The probe's result is discarded; only
            // whether it throws matters.
            try { v.GetFilters(); return true; }
            catch { return false; }
        }

        // ==================================================================
        //  事件处理
        // ==================================================================

        private void OnSourceTypeSelectionChanged(object sender, EventArgs e)
        {
            var sel = _sourceTypeComboBox.SelectedItem as ViewSummary;
            _sourceViewComboBox.Items.Clear();
            var candidates = _views.AsEnumerable();
            // A null ViewType (the all-views entry) or no selection leaves every loaded view as a
            // candidate.
            if (sel != null && sel.ViewType.HasValue)
                candidates = candidates.Where(v => v.View.ViewType == sel.ViewType.Value);
            foreach (var v in candidates) _sourceViewComboBox.Items.Add(v);
            // With no candidates no view selection will fire to clear the filter list, so it is
            // cleared here to avoid showing stale filters.
            if (_sourceViewComboBox.Items.Count > 0) _sourceViewComboBox.SelectedIndex = 0;
            else _copyFiltersListBox.Items.Clear();
        }

        private void OnSourceViewSelectionChanged(object sender, EventArgs e)
        {
            _copyFiltersListBox.Items.Clear();
            var sv = _sourceViewComboBox.SelectedItem as ViewEntry;
            if (sv == null) return;
            // Copy-tab filters start checked, so by default every filter of the source view is
            // copied.
            foreach (var info in GetFilterInfos(sv.View))
                _copyFiltersListBox.Items.Add(info, true);
        }

        private void TargetViewsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // 基于 ItemCheck 事件本身维护已勾选状态；
            // 程序内部批量更新列表时忽略。
            if (_isUpdatingTargetList) return;
            // Guards against an index outside the current items, for example one raised while the
            // list is being cleared.
            if (e.Index < 0 || e.Index >= _targetViewsListBox.Items.Count) return;

            var item = _targetViewsListBox.Items[e.Index] as ViewEntry;
            if (item == null) return;

            // Checks are keyed by the long value of the view id, the same key that
            // RefreshTargetViewList and BtnCopy_Click look up.
            long viewId = CYSAREX.RevitIdUtils.Value(item.View.Id);
            if (e.NewValue == CheckState.Checked)
                _checkedTargetViewIds.Add(viewId);
            else
                _checkedTargetViewIds.Remove(viewId);
        }

        /// <summary>
        /// 把当前可见目标视图项的勾选状态同步回存储。必须在刷新列表之前调用。
        /// </summary>
        private void SyncCheckedStateFromUI()
        {
            // Skipped during programmatic updates, when the list is half-built and would wrongly
            // remove ids of items not yet re-added.
            if (_isUpdatingTargetList) return;
            for (int i = 0; i < _targetViewsListBox.Items.Count; i++)
            {
                var item = _targetViewsListBox.Items[i] as ViewEntry;
                if (item == null) continue;

                long viewId = CYSAREX.RevitIdUtils.Value(item.View.Id);
                if (_targetViewsListBox.GetItemChecked(i))
                    _checkedTargetViewIds.Add(viewId);
                else
                    _checkedTargetViewIds.Remove(viewId);
            }
        }

        /// <summary>
        /// 根据目标类型 + 搜索词重建目标视图列表，并恢复之前记住的勾选状态。
        /// 记忆机制保证用户在切换类型时不会丢失已有选择。
        /// </summary>
        private void RefreshTargetViewList()
        {
            // Must run before Items.Clear below, or the visible checks would be lost. Ids of views
            // that the new type or keyword hides stay in the set, so they come back checked when
            // they reappear.
            SyncCheckedStateFromUI();

            _isUpdatingTargetList = true;
            try
            {
                _targetViewsListBox.Items.Clear();
                var selType = _targetTypeComboBox.SelectedItem as ViewSummary;
                // Trimmed, so a keyword of only spaces behaves like no keyword.
                string keyword = _targetSearchTextBox?.Text?.Trim() ?? string.Empty;

                var candidates = _views.AsEnumerable();
                if (selType != null && selType.ViewType.HasValue)
                    candidates = candidates.Where(v => v.View.ViewType == selType.ViewType.Value);

                // Case-insensitive substring match on the view name or on TypeName. For example,
                // "lev" matches a view named "Level 1".
                if (!string.IsNullOrEmpty(keyword))
                    candidates = candidates.Where(v =>
                        v.View.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0
                        || v.TypeName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);

                foreach (var v in candidates)
                {
                    long viewId = CYSAREX.RevitIdUtils.Value(v.View.Id);
                    // Check state is restored only from the remembered set, not from whatever the
                    // list showed before.
                    bool isChecked = _checkedTargetViewIds.Contains(viewId);
                    _targetViewsListBox.Items.Add(v, isChecked);
                }
            }
            finally
            {
                _isUpdatingTargetList = false;
            }
        }

        private void BtnAllTargets_Click(object sender, EventArgs e) => SetAllCheckedForList(true);

        private void BtnNoneTargets_Click(object sender, EventArgs e) => SetAllCheckedForList(false);

        private void SetAllCheckedForList(bool value)
        {
            // The set is updated directly in the loop below, so ItemCheck is suppressed to avoid
            // handling each change twice.
            _isUpdatingTargetList = true;
            try
            {
                for (int i = 0; i < _targetViewsListBox.Items.Count; i++)
                {
                    // Affects only the items currently shown; remembered checks on views hidden by
                    // type or keyword stay as they were.
                    _targetViewsListBox.SetItemChecked(i, value);
                    if (_targetViewsListBox.Items[i] is ViewEntry v)
                    {
                        long viewId = CYSAREX.RevitIdUtils.Value(v.View.Id);
                        if (value) _checkedTargetViewIds.Add(viewId);
                        else _checkedTargetViewIds.Remove(viewId);
                    }
                }
            }
            finally { _isUpdatingTargetList = false; }
        }

        /// <summary>
        /// Flips only the visible items. Hidden remembered checks are untouched, so a later copy
        /// still includes them.
        /// </summary>
        private void InvertCheckedState()
        {
            _isUpdatingTargetList = true;
            try
            {
                for (int i = 0; i < _targetViewsListBox.Items.Count; i++)
                {
                    bool currentChecked = _targetViewsListBox.GetItemChecked(i);
                    bool newChecked = !currentChecked;
                    _targetViewsListBox.SetItemChecked(i, newChecked);
                    if (_targetViewsListBox.Items[i] is ViewEntry v)
                    {
                        long viewId = CYSAREX.RevitIdUtils.Value(v.View.Id);
                        if (newChecked) _checkedTargetViewIds.Add(viewId);
                        else _checkedTargetViewIds.Remove(viewId);
                    }
                }
            }
            finally { _isUpdatingTargetList = false; }
        }

        private void OnRemoveTypeSelectionChanged(object sender, EventArgs e)
        {
            var sel = _removeTypeComboBox.SelectedItem as ViewSummary;
            _removeViewComboBox.Items.Clear();
            var candidates = _views.AsEnumerable();
            if (sel != null && sel.ViewType.HasValue)
                candidates = candidates.Where(v => v.View.ViewType == sel.ViewType.Value);
            foreach (var v in candidates) _removeViewComboBox.Items.Add(v);
            // As with the source tab, an empty candidate list clears the filter list directly.
            if (_removeViewComboBox.Items.Count > 0) _removeViewComboBox.SelectedIndex = 0;
            else _removeFiltersListBox.Items.Clear();
        }

        private void OnRemoveViewSelectionChanged(object sender, EventArgs e)
        {
            _removeFiltersListBox.Items.Clear();
            var sv = _removeViewComboBox.SelectedItem as ViewEntry;
            if (sv == null) return;
            // Remove-tab filters start unchecked, so removing or deleting always needs an explicit
            // pick.
            foreach (var info in GetFilterInfos(sv.View))
                _removeFiltersListBox.Items.Add(info, false);
        }

        private List<ElementIdName> GetFilterInfos(View v)
        {
            var result = new List<ElementIdName>();
            // Ids whose element no longer resolves are skipped. The result is sorted by name, so
            // both checklists show filters alphabetically.
            foreach (var id in v.GetFilters())
            {
                var e = _doc.GetElement(id);
                if (e != null) result.Add(new ElementIdName(id, e.Name));
            }
            return result.OrderBy(fi => fi.Name).ToList();
        }

        // ------------------------------------------------------------------
        //  复制操作
        // ------------------------------------------------------------------

        private void BtnCopy_Click(object sender, EventArgs e)
        {
            // Brings the set up to date with the visible list before reading it, so every check
            // shown on screen counts.
            SyncCheckedStateFromUI();

            var sv = _sourceViewComboBox.SelectedItem as ViewEntry;
            var sourceFilters = GetChecked(_copyFiltersListBox);
            // Targets come from the remembered set across all loaded views, not from the visible
            // list. For example, check 3 floor plans, switch the type to sections, then check 2
            // more: the copy goes to all 5.
            var targets = _views.Where(v => _checkedTargetViewIds.Contains(CYSAREX.RevitIdUtils.Value(v.View.Id))).ToList();

            // Every precondition gets the same warning; nothing is changed unless a source view,
            // at least one filter and at least one target exist.
            if (sv == null || sourceFilters.Count == 0 || targets.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.LH(), Resources.UiStrings.aX(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            int count = 0;
            // All pairs run in one transaction that is committed even when some pairs fail, so the
            // pairs that worked are kept.
            using (var tx = new Transaction(_doc, Resources.UiStrings.Nc()))
            {
                tx.Start();
                foreach (var target in targets)
                {
                    // The source view is skipped if it is also checked as a target, since copying
                    // its filters onto itself would change nothing.
                    if (CYSAREX.RevitIdUtils.SameId(target.View.Id, sv.View.Id)) continue;
                    foreach (var filter in sourceFilters)
                    {
                        try
                        {
                            // A filter already on the target is not added again, but its
                            // overrides, visibility and enabled state are still overwritten from
                            // the source.
                            if (!target.View.GetFilters().Contains(filter.Id))
                                target.View.AddFilter(filter.Id);

                            // Overrides and visibility are read from the source view on every pair
                            // rather than cached, so each target gets the source's current values.
                            target.View.SetFilterOverrides(filter.Id, sv.View.GetFilterOverrides(filter.Id));
                            target.View.SetFilterVisibility(filter.Id, sv.View.GetFilterVisibility(filter.Id));
                            SetIsFilterEnabled(sv.View, target.View, filter.Id);
                            // Counts filter-target pairs that finished. For example, 2 filters and
                            // 3 checked targets, one of them the source, give 4. A pair that
                            // throws is skipped without counting, and the loop goes on.
                            count++;
                        }
                        catch
                        {
                        }
                    }
                }
                tx.Commit();
            }
            MessageBox.Show(this, Resources.UiStrings.ND() + count, Resources.UiStrings.aX(),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 通过反射复制筛选器的启用状态；当前 Revit 版本没有对应方法时跳过。
        /// </summary>
        private static void SetIsFilterEnabled(View source, View target, ElementId filterId)
        {
            // Methods are looked up by names from resource strings: a getter taking an ElementId
            // and a setter taking an ElementId and a bool. The lookup repeats for every
            // filter-target pair.
            var getter = typeof(View).GetMethod(Resources.UiStrings.Nd(), new[] { typeof(ElementId) });
            var setter = typeof(View).GetMethod(Resources.UiStrings.NE(), new[] { typeof(ElementId), typeof(bool) });
            // If either method is missing, only the enabled state is left uncopied; overrides and
            // visibility are already set by the caller.
            if (getter == null || setter == null) return;
            // An exception thrown through Invoke reaches the caller's catch, so that pair is not
            // counted even though its overrides and visibility were set.
            bool isEnabled = (bool)getter.Invoke(source, new object[] { filterId });
            setter.Invoke(target, new object[] { filterId, isEnabled });
        }

        /// <summary>
        /// Works only on the view chosen in the remove tab, and only on its checked filters.
        /// </summary>
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            var sv = _removeViewComboBox.SelectedItem as ViewEntry;
            var selected = GetChecked(_removeFiltersListBox);
            if (sv == null || selected.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.LH(), Resources.UiStrings.aX(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            int count = 0;
            using (var tx = new Transaction(_doc, Resources.UiStrings.Ne()))
            {
                tx.Start();
                foreach (var filter in selected)
                {
                    try
                    {
                        // Counts only filters still on the view, so filters that are already gone
                        // add nothing.
                        if (sv.View.GetFilters().Contains(filter.Id))
                        {
                            sv.View.RemoveFilter(filter.Id);
                            count++;
                        }
                    }
                    catch
                    {
                    }
                }
                tx.Commit();
            }
            // Reloads the filter list for the same view; the handler ignores its arguments, so
            // null is passed.
            OnRemoveViewSelectionChanged(null, null);
            MessageBox.Show(this, Resources.UiStrings.NF() + count, Resources.UiStrings.aX(),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Needs no selected view; the checked filters are taken from the list of whichever view is
        /// shown and deleted from the whole project.
        /// </summary>
        private void BtnDeleteFilters_Click(object sender, EventArgs e)
        {
            var sel = GetChecked(_removeFiltersListBox);
            if (sel.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.LH(), Resources.UiStrings.aX(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Anything other than Yes cancels before any transaction starts.
            var confirm = MessageBox.Show(this,
                Resources.UiStrings.Lg(),
                Resources.UiStrings.Nf(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes) return;

            int count = 0;
            using (var tx = new Transaction(_doc, Resources.UiStrings.NG()))
            {
                tx.Start();
                foreach (var filter in sel)
                {
                    try
                    {
                        // Each filter is first detached from every loaded view, each inside its
                        // own try, so one failing view does not stop the others or the delete.
                        foreach (var v in _views)
                        {
                            try
                            {
                                if (v.View.GetFilters().Contains(filter.Id))
                                    v.View.RemoveFilter(filter.Id);
                            }
                            catch { }
                        }
                        // Deletes only if the element still exists, and the count covers only
                        // actual deletions.
                        if (_doc.GetElement(filter.Id) != null)
                        {
                            _doc.Delete(filter.Id);
                            count++;
                        }
                    }
                    catch
                    {
                    }
                }
                tx.Commit();
            }
            // Rebuilds _views and all combos, resetting them to their first entries. Remembered
            // target checks are kept and restored when the target list refills.
            LoadViews();
            MessageBox.Show(this, Resources.UiStrings.Ng() + count, Resources.UiStrings.aX(),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 根据当前选中视图所在的类型定位"视图类型"下拉、"视图名称"下拉，
        /// 并加载该视图上的筛选器列表，便于直接删除其中某些筛选器。
        /// </summary>
        private void BtnSelCurrent_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedViews();
            if (selected.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.LH(), Resources.UiStrings.aX(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Only the first selected view is used; any others are ignored.
            var first = selected[0];

            // The type must be selected first, because that fires OnRemoveTypeSelectionChanged and
            // refills the view combo searched next. If no type entry matches, the combo keeps its
            // old contents and the view may not be found.
            for (int i = 0; i < _removeTypeComboBox.Items.Count; i++)
            {
                if (_removeTypeComboBox.Items[i] is ViewSummary typeItem
                    && typeItem.ViewType.HasValue
                    && typeItem.ViewType.Value == first.View.ViewType)
                {
                    _removeTypeComboBox.SelectedIndex = i;
                    break;
                }
            }

            for (int i = 0; i < _removeViewComboBox.Items.Count; i++)
            {
                // Selecting the view fires OnRemoveViewSelectionChanged, which loads its filters
                // unchecked.
                if (_removeViewComboBox.Items[i] is ViewEntry v && SameId(v.View.Id, first.View.Id))
                {
                    _removeViewComboBox.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// 把 Revit 中当前选中的视图在列表里统一勾上/取消。
        /// 用 HashSet 做 ID 匹配。
        /// </summary>
        private void SelectCurrentSelection(CheckedListBox box, bool check)
        {
            var selected = GetSelectedViews();
            if (selected.Count == 0)
            {
                MessageBox.Show(this, Resources.UiStrings.LH(), Resources.UiStrings.aX(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            _isUpdatingTargetList = true;
            try
            {
                // Only items currently in the box can match, so selected views hidden by the type
                // or keyword are neither checked nor remembered.
                var ids = new HashSet<long>(selected.Select(v => CYSAREX.RevitIdUtils.Value(v.View.Id)));
                for (int i = 0; i < box.Items.Count; i++)
                {
                    if (box.Items[i] is ViewEntry v && ids.Contains(CYSAREX.RevitIdUtils.Value(v.View.Id)))
                    {
                        // The set is updated alongside, since the flag above keeps ItemCheck from
                        // doing it.
                        box.SetItemChecked(i, check);
                        long viewId = CYSAREX.RevitIdUtils.Value(v.View.Id);
                        if (check) _checkedTargetViewIds.Add(viewId);
                        else _checkedTargetViewIds.Remove(viewId);
                    }
                }
            }
            finally { _isUpdatingTargetList = false; }
        }

        private List<ViewEntry> GetSelectedViews()
        {
            var result = new List<ViewEntry>();
            if (_uidoc == null) return result;

            // GetSelectedViews applies the same template and SupportsFilters rules as LoadViews,
            // so non-view elements and unsupported views in the selection are ignored.
            var ids = _uidoc.Selection.GetElementIds();
            foreach (var id in ids)
            {
                var v = _doc.GetElement(id) as View;
                if (v != null && !v.IsTemplate && SupportsFilters(v))
                    result.Add(new ViewEntry(v));
            }
            return result;
        }

        /// <summary>
        /// Leaves the flag and the remembered set alone, so it is used only on the two filter
        /// checklists, which have no ItemCheck handler.
        /// </summary>
        private static void SetAllChecked(CheckedListBox box, bool value)
        {
            for (int i = 0; i < box.Items.Count; i++)
                box.SetItemChecked(i, value);
        }

        /// <summary>
        /// 元素 Id 比较，保证不同 Revit 版本下比较一致。
        /// </summary>
        private static bool SameId(ElementId a, ElementId b) => CYSAREX.RevitIdUtils.SameId(a, b);

        /// <summary>
        /// Returns checked filters in list order, which is alphabetical because GetFilterInfos
        /// sorts by name.
        /// </summary>
        private static List<ElementIdName> GetChecked(CheckedListBox box)
        {
            var result = new List<ElementIdName>();
            foreach (var obj in box.CheckedItems)
                if (obj is ElementIdName fi) result.Add(fi);
            return result;
        }

        // ------------------------------------------------------------------
        //  一键全选/全不选按钮
        // ------------------------------------------------------------------

        private void BtnAllFilters_Click(object sender, EventArgs e) => SetAllChecked(_copyFiltersListBox, true);
        private void BtnNoneFilters_Click(object sender, EventArgs e) => SetAllChecked(_copyFiltersListBox, false);
        private void BtnRmAllFilters_Click(object sender, EventArgs e) => SetAllChecked(_removeFiltersListBox, true);
        private void BtnRmNoneFilters_Click(object sender, EventArgs e) => SetAllChecked(_removeFiltersListBox, false);
    }
}
