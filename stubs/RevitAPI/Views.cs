// Stand-in for the Revit API (not Revit itself): views, sheets, viewports, view filters and graphic overrides.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class View : Element
    {
        internal override bool NameClash(Element other) => other is View && !(other is ViewSheet) && !(this is ViewSheet);
        /// <summary>
        /// ViewType, IsTemplate, GenLevel, Origin, RightDirection and UpDirection can be set in
        /// this stub; in Revit they are read-only and follow from how the view was made.
        /// </summary>
        public ViewType ViewType { get => B.Get("ViewType", ViewType.FloorPlan); set => B.Set("ViewType", value); }
        public bool IsTemplate { get => B.Get<bool>("IsTemplate"); set => B.Set("IsTemplate", value); }
        public ElementId ViewTemplateId { get => B.Get("TemplateId", ElementId.InvalidElementId); set => B.Set("TemplateId", value); }
        public Level GenLevel { get => Document?.GetElement(B.Get("GenLevelId", ElementId.InvalidElementId)) as Level; set => B.Set("GenLevelId", value.Id); }
        public XYZ Origin { get => B.Get("Origin", XYZ.Zero); set => B.Set("Origin", value); }
        public XYZ RightDirection { get => B.Get("Right", XYZ.BasisX); set => B.Set("Right", value); }
        public XYZ UpDirection { get => B.Get("Up", XYZ.BasisY); set => B.Set("Up", value); }
        public ElementId GetPrimaryViewId() => B.Get("PrimaryId", ElementId.InvalidElementId);

        private bool Graphical => ViewType != ViewType.Schedule && ViewType != ViewType.DrawingSheet && ViewType != ViewType.Report
            && ViewType != ViewType.ProjectBrowser && ViewType != ViewType.SystemBrowser && ViewType != ViewType.Internal && ViewType != ViewType.Undefined;

        // Overrides are refused for non-graphical views and for views whose template controls them.
        public bool AreGraphicsOverridesAllowed() => Graphical && ViewTemplateId == ElementId.InvalidElementId;

        public bool CanViewBeDuplicated(ViewDuplicateOption option)
        {
            if (IsTemplate || !Graphical && ViewType != ViewType.Schedule) return false;
            switch (ViewType)
            {
                case ViewType.Schedule: return option == ViewDuplicateOption.Duplicate;
                case ViewType.Legend: case ViewType.DraftingView: case ViewType.Rendering: case ViewType.Walkthrough:
                    return option != ViewDuplicateOption.AsDependent;
                default: return option != ViewDuplicateOption.AsDependent || GetPrimaryViewId() == ElementId.InvalidElementId;
            }
        }

        // Copies the view under a free "<name> Copy n" name; with detailing, the elements drawn in it are copied too.
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            if (!CanViewBeDuplicated(option)) throw new Exceptions.InvalidOperationException("The view cannot be duplicated with this option.");
            var names = new HashSet<string>(Document.Elements.Values.OfType<View>().Select(v => v.Name));
            string baseName = option == ViewDuplicateOption.AsDependent ? Name + " - Dependent" : Name + " Copy";
            int n = 1;
            while (names.Contains(baseName + " " + n)) n++;
            var copy = CopyAs<View>(baseName + " " + n);
            if (option == ViewDuplicateOption.AsDependent) copy.B.Set("PrimaryId", Id);
            if (option == ViewDuplicateOption.WithDetailing)
                foreach (var e in Document.Elements.Values.Where(e => e.OwnerViewId == Id).ToList())
                    e.CopyAs<Element>(e.Name).OwnerViewId = copy.Id;
            return copy.Id;
        }

        private List<ElementId> Filters => B.Get("Filters", new List<ElementId>());
        private Dictionary<ElementId, OverrideGraphicSettings> FilterOverrides => B.Get("FilterOverrides", new Dictionary<ElementId, OverrideGraphicSettings>());
        private Dictionary<ElementId, OverrideGraphicSettings> ElementOverrides => B.Get("ElementOverrides", new Dictionary<ElementId, OverrideGraphicSettings>());
        private HashSet<ElementId> HiddenFilters => B.Get("HiddenFilters", new HashSet<ElementId>());

        public ICollection<ElementId> GetFilters() => Filters.ToList();
        public bool IsFilterApplied(ElementId filterId) => Filters.Contains(filterId);

        public void AddFilter(ElementId filterId)
        {
            if (!(Document.GetElement(filterId) is FilterElement)) throw new Exceptions.ArgumentException("The id is not a filter.");
            if (!AreGraphicsOverridesAllowed()) throw new Exceptions.InvalidOperationException("The view does not allow filters.");
            if (IsFilterApplied(filterId)) throw new Exceptions.ArgumentException("The filter is already applied to the view.");
            B.Set("Filters", Filters.Concat(new[] { filterId }).ToList());
        }

        public void RemoveFilter(ElementId filterId)
        {
            CheckApplied(filterId);
            B.Set("Filters", Filters.Where(f => f != filterId).ToList());
            B.Set("FilterOverrides", FilterOverrides.Where(kv => kv.Key != filterId).ToDictionary(kv => kv.Key, kv => kv.Value));
            B.Set("HiddenFilters", new HashSet<ElementId>(HiddenFilters.Where(f => f != filterId)));
        }

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId)
        {
            CheckApplied(filterId);
            return FilterOverrides.TryGetValue(filterId, out var o) ? o.Copy() : new OverrideGraphicSettings();
        }

        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings settings)
        {
            CheckApplied(filterId);
            B.Set("FilterOverrides", new Dictionary<ElementId, OverrideGraphicSettings>(FilterOverrides) { [filterId] = settings.Copy() });
        }

        public bool GetFilterVisibility(ElementId filterId) { CheckApplied(filterId); return !HiddenFilters.Contains(filterId); }

        public void SetFilterVisibility(ElementId filterId, bool visible)
        {
            CheckApplied(filterId);
            var hidden = new HashSet<ElementId>(HiddenFilters);
            if (visible) hidden.Remove(filterId); else hidden.Add(filterId);
            B.Set("HiddenFilters", hidden);
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) => ElementOverrides.TryGetValue(elementId, out var o) ? o.Copy() : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings)
        {
            if (!AreGraphicsOverridesAllowed()) throw new Exceptions.InvalidOperationException("The view does not allow graphic overrides.");
            if (Document.GetElement(elementId) == null) throw new Exceptions.ArgumentException("The element is not in the document.");
            B.Set("ElementOverrides", new Dictionary<ElementId, OverrideGraphicSettings>(ElementOverrides) { [elementId] = settings.Copy() });
        }

        // Temporary view modes are not part of the model: no transaction needed, nothing rolled back.
        private List<ElementId> _isolated = new List<ElementId>();
        /// <summary>
        /// Only the ids are remembered here and nothing is hidden; in Revit every other element in
        /// the view is hidden while the temporary mode lasts.
        /// </summary>
        public void IsolateElementsTemporary(ICollection<ElementId> ids) => _isolated = ids.ToList();

        private void CheckApplied(ElementId filterId)
        {
            if (!IsFilterApplied(filterId)) throw new Exceptions.ArgumentException("The filter is not applied to the view.");
        }
    }

    public partial class ViewDrafting : View { public ViewDrafting() { B.D["ViewType"] = ViewType.DraftingView; } }
    public partial class ViewSchedule : View { public ViewSchedule() { B.D["ViewType"] = ViewType.Schedule; } }

    public partial class ViewSheet : View
    {
        public ViewSheet() { B.D["ViewType"] = ViewType.DrawingSheet; }

        public string SheetNumber
        {
            get => B.Get("SheetNumber", "");
            set
            {
                if (Document != null && Document.Elements.Values.OfType<ViewSheet>().Any(s => s != this && s.SheetNumber == value))
                    throw new Exceptions.ArgumentException("Sheet number \"" + value + "\" is already in use.");
                B.Set("SheetNumber", value);
            }
        }

        // A new sheet gets the next free number and, when a title block type is given, a title block on it.
        public static ViewSheet Create(Document doc, ElementId titleBlockTypeId)
        {
            var numbers = new HashSet<string>(doc.Elements.Values.OfType<ViewSheet>().Select(s => s.SheetNumber));
            int n = 101;
            while (numbers.Contains("A" + n)) n++;
            var sheet = doc.Create(new ViewSheet());
            sheet.B.Set("SheetNumber", "A" + n);
            sheet.B.Set("Name", "Unnamed");
            if (titleBlockTypeId != null && titleBlockTypeId != ElementId.InvalidElementId)
            {
                if (!(doc.GetElement(titleBlockTypeId) is FamilySymbol)) throw new Exceptions.ArgumentException("titleBlockTypeId is not a title block type.");
                var tb = doc.Create(new FamilyInstance { Category = Category.GetCategory(doc, BuiltInCategory.OST_TitleBlocks), OwnerViewId = sheet.Id });
                tb.ChangeTypeId(titleBlockTypeId);
            }
            return sheet;
        }

        public ISet<ElementId> GetAllViewports() => new HashSet<ElementId>(Document.Elements.Values.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id));
    }

    public partial class Viewport : Element
    {
        public ElementId SheetId => OwnerViewId;
        public ElementId ViewId { get => B.Get("ViewId", ElementId.InvalidElementId); private set => B.Set("ViewId", value); }
        public XYZ GetBoxCenter() => B.Get("Center", XYZ.Zero);
        public void SetBoxCenter(XYZ point) => B.Set("Center", point);
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || ViewId == id;

        // A view goes on a sheet once (legends and drafting views aside); sheets, schedules and templates never.
        public static bool CanAddViewToSheet(Document doc, ElementId sheetId, ElementId viewId)
        {
            if (!(doc.GetElement(sheetId) is ViewSheet) || !(doc.GetElement(viewId) is View v) || v is ViewSheet || v.IsTemplate || v.ViewType == ViewType.Schedule) return false;
            return v.ViewType == ViewType.Legend || !doc.Elements.Values.OfType<Viewport>().Any(p => p.ViewId == viewId);
        }

        public static Viewport Create(Document doc, ElementId sheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(doc, sheetId, viewId)) throw new Exceptions.ArgumentException("The view cannot be added to the sheet.");
            var vp = doc.Create(new Viewport { OwnerViewId = sheetId });
            vp.ViewId = viewId;
            vp.SetBoxCenter(point);
            return vp;
        }
    }

    public partial class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get => B.Get("ScheduleId", ElementId.InvalidElementId); private set => B.Set("ScheduleId", value); }
        public XYZ Point { get => B.Get("Point", XYZ.Zero); set => B.Set("Point", value); }
        public ViewportRotation Rotation { get => B.Get("Rotation", ViewportRotation.None); set => B.Set("Rotation", value); }
        public bool IsTitleblockRevisionSchedule { get => B.Get<bool>("Revision"); set => B.Set("Revision", value); }
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || ScheduleId == id;

        public static ScheduleSheetInstance Create(Document doc, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            if (!(doc.GetElement(viewSheetId) is ViewSheet)) throw new Exceptions.ArgumentException("viewSheetId is not a sheet.");
            if (!(doc.GetElement(scheduleId) is ViewSchedule)) throw new Exceptions.ArgumentException("scheduleId is not a schedule.");
            var s = doc.Create(new ScheduleSheetInstance { OwnerViewId = viewSheetId });
            s.ScheduleId = scheduleId;
            s.Point = origin;
            return s;
        }
    }

    public partial class OverrideGraphicSettings
    {
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public ElementId CutForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color CutForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;
        public OverrideGraphicSettings SetProjectionLineColor(Color c) { ProjectionLineColor = c; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color c) { SurfaceForegroundPatternColor = c; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) { CutForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color c) { CutForegroundPatternColor = c; return this; }
        internal OverrideGraphicSettings Copy() => (OverrideGraphicSettings)MemberwiseClone();
    }

    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }
        private Color() { }
        public static Color InvalidColorValue => new Color();
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; }
    }
}
