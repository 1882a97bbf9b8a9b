/*
 * Drives a numbering workflow over Revit elements in stages that a caller runs in order.
 * GetCategoryItems and GetTargetParameters fill the category and parameter pickers. BuildWorkItems
 * collects elements, orders them by their position in the active view, and assigns new values.
 * ApplyNumbering then writes those values. BuildWorkItems and ApplyNumbering share one rule: a
 * type parameter is keyed by type id and parameter name, so every instance of a type gets one
 * value and the type is written once. Nothing is kept between calls; all state travels in the
 * options and work item objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UiStrings = Resources.UiStrings;

namespace CYSAREX
{
    /// <summary>
    /// Core AutoNumbering service — scans categories, parameters, computes sort order,
    /// and generates and writes numbers into elements. All Revit API write-operations
    /// are executed inside a Transaction.
    /// </summary>
    public static class AutoNumberingService
    {
        /// <summary>
        /// Returns the numbering categories available in the given Document.
        /// </summary>
        public static List<NumberingCategoryItem> GetCategoryItems(Document doc)
        {
            // A null document gives an empty list rather than an exception, so the picker simply
            // shows nothing.
            var results = new List<NumberingCategoryItem>();
            if (doc == null) return results;

            // Holds the numeric ids of categories already listed. The sampling pass below uses it
            // so it never adds a category that the fixed table already produced, nor the same
            // sampled category twice.
            var addedCategoryIds = new HashSet<long>();

            // Common lists of categories (Built-in)
            var commonCats = new List<CategoryEntry>
            {
                new CategoryEntry(BuiltInCategory.OST_StructuralColumns, UiStrings.CategoryStructuralColumns(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixColumn()),
                new CategoryEntry(BuiltInCategory.OST_Columns, UiStrings.CategoryColumns(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixColumn()),
                new CategoryEntry(BuiltInCategory.OST_StructuralFraming, UiStrings.CategoryStructuralFraming(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixFraming()),
                new CategoryEntry(BuiltInCategory.OST_Floors, UiStrings.CategoryFloors(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixFloor()),
                new CategoryEntry(BuiltInCategory.OST_StructuralFoundation, UiStrings.CategoryStructuralFoundation(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixFoundation()),
                new CategoryEntry(BuiltInCategory.OST_Stairs, UiStrings.CategoryStairs(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixStair()),
                new CategoryEntry(BuiltInCategory.OST_StairsRailing, UiStrings.CategoryRailings(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixRailing()),
                new CategoryEntry(BuiltInCategory.OST_Rebar, UiStrings.CategoryRebar(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixRebar()),
                new CategoryEntry(BuiltInCategory.OST_StructuralStiffener, UiStrings.CategoryStructuralStiffeners(), UiStrings.RevitCategoryStructural(), UiStrings.PrefixStiffener()),
                new CategoryEntry(BuiltInCategory.OST_Walls, UiStrings.CategoryWalls(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixWall()),
                new CategoryEntry(BuiltInCategory.OST_Doors, UiStrings.CategoryDoors(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixDoor()),
                new CategoryEntry(BuiltInCategory.OST_Windows, UiStrings.CategoryWindows(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixWindow()),
                new CategoryEntry(BuiltInCategory.OST_Rooms, UiStrings.CategoryRooms(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixRoom()),
                new CategoryEntry(BuiltInCategory.OST_Areas, UiStrings.CategoryAreas(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixArea()),
                new CategoryEntry(BuiltInCategory.OST_Roofs, UiStrings.CategoryRoofs(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixRoof()),
                new CategoryEntry(BuiltInCategory.OST_Ceilings, UiStrings.CategoryCeilings(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixCeiling()),
                new CategoryEntry(BuiltInCategory.OST_CurtainWallPanels, UiStrings.CategoryCurtainPanels(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixCurtainPanel()),
                new CategoryEntry(BuiltInCategory.OST_CurtainWallMullions, UiStrings.CategoryCurtainMullions(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixMullion()),
                new CategoryEntry(BuiltInCategory.OST_Parking, UiStrings.CategoryParking(), UiStrings.RevitCategoryArchitecture(), UiStrings.PrefixParking()),
                new CategoryEntry(BuiltInCategory.OST_Furniture, UiStrings.CategoryFurniture(), UiStrings.RevitCategoryInterior(), UiStrings.PrefixFurniture()),
                new CategoryEntry(BuiltInCategory.OST_FurnitureSystems, UiStrings.CategoryFurnitureSystems(), UiStrings.RevitCategoryInterior(), UiStrings.PrefixFurnitureSystem()),
                new CategoryEntry(BuiltInCategory.OST_Casework, UiStrings.CategoryCasework(), UiStrings.RevitCategoryInterior(), UiStrings.PrefixCasework()),
                new CategoryEntry(BuiltInCategory.OST_SpecialityEquipment, UiStrings.CategorySpecialtyEquipment(), UiStrings.RevitCategoryInterior(), UiStrings.PrefixSpecialtyEquipment()),
                new CategoryEntry(BuiltInCategory.OST_GenericModel, UiStrings.CategoryGenericModels(), UiStrings.RevitCategoryModel(), UiStrings.PrefixGenericModel()),
                new CategoryEntry(BuiltInCategory.OST_PlumbingFixtures, UiStrings.CategoryPlumbingFixtures(), UiStrings.RevitCategoryMep(), UiStrings.PrefixPlumbingFixture()),
                new CategoryEntry(BuiltInCategory.OST_PipeCurves, UiStrings.CategoryPipes(), UiStrings.RevitCategoryMep(), UiStrings.PrefixPipe()),
                new CategoryEntry(BuiltInCategory.OST_PipeFitting, UiStrings.CategoryPipeFittings(), UiStrings.RevitCategoryMep(), UiStrings.PrefixPipeFitting()),
                new CategoryEntry(BuiltInCategory.OST_PipeAccessory, UiStrings.CategoryPipeAccessories(), UiStrings.RevitCategoryMep(), UiStrings.PrefixPipeAccessory()),
                new CategoryEntry(BuiltInCategory.OST_Sprinklers, UiStrings.CategorySprinklers(), UiStrings.RevitCategoryMep(), UiStrings.PrefixSprinkler()),
                new CategoryEntry(BuiltInCategory.OST_MechanicalEquipment, UiStrings.CategoryMechanicalEquipment(), UiStrings.RevitCategoryMep(), UiStrings.PrefixMechanicalEquipment()),
                new CategoryEntry(BuiltInCategory.OST_DuctCurves, UiStrings.CategoryDucts(), UiStrings.RevitCategoryMep(), UiStrings.PrefixDuct()),
                new CategoryEntry(BuiltInCategory.OST_DuctFitting, UiStrings.CategoryDuctFittings(), UiStrings.RevitCategoryMep(), UiStrings.PrefixDuctFitting()),
                new CategoryEntry(BuiltInCategory.OST_DuctAccessory, UiStrings.CategoryDuctAccessories(), UiStrings.RevitCategoryMep(), UiStrings.PrefixDuctAccessory()),
                new CategoryEntry(BuiltInCategory.OST_DuctTerminal, UiStrings.CategoryAirTerminals(), UiStrings.RevitCategoryMep(), UiStrings.PrefixAirTerminal()),
                new CategoryEntry(BuiltInCategory.OST_ElectricalEquipment, UiStrings.CategoryElectricalEquipment(), UiStrings.RevitCategoryMep(), UiStrings.PrefixElectricalEquipment()),
                new CategoryEntry(BuiltInCategory.OST_ElectricalFixtures, UiStrings.CategoryElectricalFixtures(), UiStrings.RevitCategoryMep(), UiStrings.PrefixElectricalFixture()),
                new CategoryEntry(BuiltInCategory.OST_LightingFixtures, UiStrings.CategoryLightingFixtures(), UiStrings.RevitCategoryMep(), UiStrings.PrefixLightingFixture()),
                new CategoryEntry(BuiltInCategory.OST_LightingDevices, UiStrings.CategoryLightingDevices(), UiStrings.RevitCategoryMep(), UiStrings.PrefixLightingDevice()),
                new CategoryEntry(BuiltInCategory.OST_FireAlarmDevices, UiStrings.CategoryFireAlarmDevices(), UiStrings.RevitCategoryMep(), UiStrings.PrefixFireAlarmDevice()),
                new CategoryEntry(BuiltInCategory.OST_SecurityDevices, UiStrings.CategorySecurityDevices(), UiStrings.RevitCategoryMep(), UiStrings.PrefixSecurityDevice()),
                new CategoryEntry(BuiltInCategory.OST_CommunicationDevices, UiStrings.CategoryCommunicationDevices(), UiStrings.RevitCategoryMep(), UiStrings.PrefixCommunicationDevice()),
                new CategoryEntry(BuiltInCategory.OST_CableTray, UiStrings.CategoryCableTrays(), UiStrings.RevitCategoryMep(), UiStrings.PrefixCableTray()),
                new CategoryEntry(BuiltInCategory.OST_CableTrayFitting, UiStrings.CategoryCableTrayFittings(), UiStrings.RevitCategoryMep(), UiStrings.PrefixCableTrayFitting()),
                new CategoryEntry(BuiltInCategory.OST_Conduit, UiStrings.CategoryConduits(), UiStrings.RevitCategoryMep(), UiStrings.PrefixConduit()),
                new CategoryEntry(BuiltInCategory.OST_ConduitFitting, UiStrings.CategoryConduitFittings(), UiStrings.RevitCategoryMep(), UiStrings.PrefixConduitFitting())
            };

            // Each table entry becomes one list item even when the project has no elements of that
            // category. Such entries get a count of 0 and sort to the bottom at the end.
            foreach (var item in commonCats)
            {
                // A failure on one entry drops only that entry; the rest of the table is still
                // listed.
                try
                {
                    var category = RevitCategoryUtils.GetCategory(doc, item.BuiltInCategory);
                    // When the document has no category object for the built-in value, the item
                    // still gets an id built from the enum's numeric value and is named by the
                    // table's EnName. It can then still be listed and filtered by BuiltInCat.
                    var catId = category != null ? category.Id : RevitIdUtils.Create((long)item.BuiltInCategory);
                    var catName = category != null ? category.Name : item.EnName;

                    long idVal = RevitIdUtils.Value(catId);
                    // Ids 0 and -1 are not recorded; the sampling pass rejects those two values
                    // outright.
                    if (idVal != 0 && idVal != -1) addedCategoryIds.Add(idVal);

                    // Counts instances only, with element types excluded. If counting throws, the
                    // category stays listed with a count of 0.
                    int count = 0;
                    try
                    {
                        count = new FilteredElementCollector(doc)
                            .OfCategory(item.BuiltInCategory)
                            .WhereElementIsNotElementType()
                            .GetElementCount();
                    }
                    catch
                    {
                        // Ignore if category has no elements/is restricted
                    }

                    // A count of 0 gives an empty suffix instead of a zero count in the display
                    // name.
                    string countSuffix = count > 0 ? string.Format(UiStrings.DynamicElementCountSuffix(), count) : string.Empty;

                    results.Add(new NumberingCategoryItem
                    {
                        Name = catName,
                        DisplayName = string.Format(UiStrings.DynamicListItemWithCount(), catName, countSuffix),
                        GroupName = item.Group,
                        ElementCount = count,
                        DefaultPrefix = item.Prefix,
                        Id = catId,
                        BuiltInCat = item.BuiltInCategory
                    });
                }
                catch
                {
                    // Ignore parsing errors in standard collection
                }
            }

            // Query other model categories present in the project by sampling elements
            try
            {
                var collector = new FilteredElementCollector(doc);
                // Only the first 150 non-type elements in collector order are examined. A model
                // category is therefore added here only if one of its elements falls inside that
                // sample.
                var allElements = collector.WhereElementIsNotElementType().Take(150).ToList();
                foreach (var element in allElements)
                {
                    if (element == null || element.Category == null) continue;
                    var cat = element.Category;
                    try
                    {
                        // Annotation and other non-model categories are ignored, so only model
                        // categories are offered from the sample.
                        if (cat.CategoryType != CategoryType.Model) continue;

                        long idVal = RevitIdUtils.Value(cat.Id);
                        // Skips invalid ids, categories taken from the table, and categories
                        // already added by an earlier sampled element.
                        if (idVal == 0 || idVal == -1 || addedCategoryIds.Contains(idVal)) continue;

                        var catName = cat.Name;
                        if (string.IsNullOrEmpty(catName)) continue;
                        // Names are lowered with the invariant culture before the keyword checks,
                        // so a match ignores case as long as the keywords are lower-case.
                        var lower = catName.ToLowerInvariant();
                        // Skip categories whose names match an excluded keyword.
                        if (lower.Contains(UiStrings.ExcludedCategoryKeyword01()) || lower.Contains(UiStrings.ExcludedCategoryKeyword02()) || lower.Contains(UiStrings.ExcludedCategoryKeyword03()) ||
                            lower.Contains(UiStrings.ExcludedCategoryKeyword04()) || lower.Contains(UiStrings.ExcludedCategoryKeyword05()) || lower.Contains(UiStrings.ExcludedCategoryKeyword06()) ||
                            lower.Contains(UiStrings.ExcludedCategoryKeyword07()) || lower.Contains(UiStrings.ExcludedCategoryKeyword08()) || lower.Contains(UiStrings.ExcludedCategoryKeyword09()) ||
                            lower.Contains(UiStrings.ExcludedCategoryKeyword10()) || lower.Contains(UiStrings.ExcludedCategoryKeyword11()) || lower.Contains(UiStrings.ExcludedCategoryKeyword12()) ||
                            lower.Contains(UiStrings.ExcludedCategoryKeyword13()) || lower.Contains(UiStrings.ExcludedCategoryKeyword14()) || lower.Contains(UiStrings.ExcludedCategoryKeyword15()) ||
                            lower.Contains(UiStrings.ExcludedCategoryKeyword16()) || lower.Contains(UiStrings.ExcludedCategoryKeyword17()))
                        {
                            continue;
                        }

                        // Recorded before counting, so further sampled elements of the same
                        // category are skipped even if counting fails.
                        addedCategoryIds.Add(idVal);
                        int count = 0;
                        try
                        {
                            // Sampled categories have no built-in value, so they are counted
                            // through a category filter on their id.
                            count = new FilteredElementCollector(doc)
                                .WherePasses(new ElementCategoryFilter(cat.Id))
                                .WhereElementIsNotElementType()
                                .GetElementCount();
                        }
                        catch { }

                        string countSuffix = count > 0 ? string.Format(UiStrings.DynamicElementCountSuffix(), count) : string.Empty;
                        // Sampled items go into one shared group and use the generic prefix. They
                        // carry BuiltInCategory.INVALID, which the other methods test as -1 to
                        // filter by Id instead of by built-in category.
                        results.Add(new NumberingCategoryItem
                        {
                            Name = catName,
                            DisplayName = string.Format(UiStrings.DynamicListItemWithCount(), catName, countSuffix),
                            GroupName = UiStrings.RevitCategoryOtherPresent(),
                            ElementCount = count,
                            DefaultPrefix = UiStrings.PrefixGeneric(),
                            Id = cat.Id,
                            BuiltInCat = BuiltInCategory.INVALID
                        });
                    }
                    catch { }
                }
            }
            catch { }

            // Orders categories that have instances ahead of empty ones, then by name ignoring
            // case. For example, Walls (5), Doors (3) and Floors (0) sort as Doors, Walls, Floors.
            results.Sort((a, b) =>
            {
                int pa = a.ElementCount > 0 ? 0 : 1;
                int pb = b.ElementCount > 0 ? 0 : 1;
                if (pa != pb) return pa.CompareTo(pb);
                return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            });

            return results;
        }

        /// <summary>
        /// Scans parameters from the first 25 elements of a category, plus common core parameters.
        /// </summary>
        public static List<TargetParameterItem> GetTargetParameters(
            Document doc,
            NumberingCategoryItem category,
            ParameterScopeFilter filter)
        {
            var results = new List<TargetParameterItem>();
            if (doc == null || category == null) return results;

            // Keys put an instance or type prefix before the parameter name. An instance and a
            // type parameter with the same name are therefore both kept, while repeats of either
            // kind collapse to the first one seen, compared ignoring case.
            var addedNames = new Dictionary<string, TargetParameterItem>(StringComparer.OrdinalIgnoreCase);

            // 1. Collect elements from the category
            var collector = new FilteredElementCollector(doc);
            // BuiltInCategory.INVALID is -1, so a table category is filtered by its built-in value
            // and a sampled one by its category id. If neither applies, the sample comes from all
            // non-type elements.
            if (category.BuiltInCat != BuiltInCategory.INVALID)
            {
                collector.OfCategory(category.BuiltInCat);
            }
            else if (category.Id != null && category.Id != ElementId.InvalidElementId)
            {
                collector.WherePasses(new ElementCategoryFilter(category.Id));
            }
            collector.WhereElementIsNotElementType();

            // Parameters are discovered from at most 25 instances. A parameter present only on
            // later elements of the category is not offered unless it is one of the core
            // parameters added below.
            var sampleElements = collector.Take(25).ToList();

            // Scan Instance Parameters
            if (filter != ParameterScopeFilter.TypeOnly)
            {
                foreach (var element in sampleElements)
                {
                    // Elements that are no longer valid Revit objects are skipped before their
                    // parameters are read.
                    if (element == null || !element.IsValidObject) continue;

                    foreach (Parameter param in element.Parameters)
                    {
                        // Read-only parameters are never offered, so the IsReadOnly stored below
                        // is always false here. Writability is checked again per element when work
                        // items are built.
                        if (param == null || param.IsReadOnly) continue;
                        // A parameter without a value is still offered unless it also has no
                        // storage type.
                        if (!param.HasValue && param.StorageType == StorageType.None) continue;

                        // Only text, integer and number storage can take a generated value;
                        // ElementId parameters are left out.
                        if (param.StorageType == StorageType.String ||
                            param.StorageType == StorageType.Integer ||
                            param.StorageType == StorageType.Double)
                        {
                            string key = UiStrings.DynamicInstanceParameterPrefix() + param.Definition.Name;
                            if (!addedNames.ContainsKey(key))
                            {
                                var builtIn = BuiltInParameter.INVALID;
                                // Definitions that are not InternalDefinition keep INVALID and are
                                // later found by name only.
                                var internalDef = param.Definition as InternalDefinition;
                                if (internalDef != null)
                                {
                                    builtIn = internalDef.BuiltInParameter;
                                }

                                // The parameter's own name is used for both lookup and display,
                                // and IsTypeParameter false sends writes to the element.
                                addedNames[key] = new TargetParameterItem
                                {
                                    Name = param.Definition.Name,
                                    DisplayName = param.Definition.Name,
                                    IsTypeParameter = false,
                                    IsReadOnly = param.IsReadOnly,
                                    StorageType = param.StorageType,
                                    BuiltInParam = builtIn,
                                    IsSelected = false
                                };
                            }
                        }
                    }
                }
            }

            // Scan Type Parameters
            if (filter != ParameterScopeFilter.InstanceOnly)
            {
                foreach (var element in sampleElements)
                {
                    if (element == null || !element.IsValidObject) continue;

                    // Elements without a valid type id contribute no type parameters.
                    var typeId = element.GetTypeId();
                    if (typeId == null || typeId == ElementId.InvalidElementId) continue;

                    // Elements that share a type repeat the same type parameters; the key check
                    // below keeps only the first entry.
                    var elementType = doc.GetElement(typeId) as ElementType;
                    if (elementType != null)
                    {
                        foreach (Parameter param in elementType.Parameters)
                        {
                            if (param == null || param.IsReadOnly) continue;

                            if (param.StorageType == StorageType.String ||
                                param.StorageType == StorageType.Integer ||
                                param.StorageType == StorageType.Double)
                            {
                                string key = UiStrings.DynamicTypeParameterPrefix() + param.Definition.Name;
                                if (!addedNames.ContainsKey(key))
                                {
                                    var builtIn = BuiltInParameter.INVALID;
                                    var internalDef = param.Definition as InternalDefinition;
                                    if (internalDef != null)
                                    {
                                        builtIn = internalDef.BuiltInParameter;
                                    }

                                    // IsTypeParameter true makes BuildWorkItems and ApplyNumbering
                                    // read and write this parameter on the element's type rather
                                    // than on the element.
                                    addedNames[key] = new TargetParameterItem
                                    {
                                        Name = param.Definition.Name,
                                        DisplayName = param.Definition.Name,
                                        IsTypeParameter = true,
                                        IsReadOnly = param.IsReadOnly,
                                        StorageType = param.StorageType,
                                        BuiltInParam = builtIn,
                                        IsSelected = false
                                    };
                                }
                            }
                        }
                    }
                }
            }

            // 2. Add common core parameters if they are not already present
            AddCoreParameter(addedNames, UiStrings.RevitCategoryMark(), BuiltInParameter.ALL_MODEL_MARK, false, filter);
            // Core parameters are added under their localized display names as text parameters, so
            // they are offered even when the sample had none. A scanned parameter with the same
            // prefixed name takes precedence. At write time each is found by its built-in value
            // first and by its display name second.
            AddCoreParameter(addedNames, UiStrings.RevitCategoryComments(), BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, false, filter);
            AddCoreParameter(addedNames, UiStrings.RevitTypeParameterTypeMark(), (BuiltInParameter)(-1001405), true, filter);
            AddCoreParameter(addedNames, UiStrings.RevitTypeParameterTypeComments(), (BuiltInParameter)(-1010105), true, filter);
            AddCoreParameter(addedNames, UiStrings.RevitCategoryDescription(), (BuiltInParameter)(-1010103), true, filter);
            AddCoreParameter(addedNames, UiStrings.RevitTypeParameterAssemblyCode(), (BuiltInParameter)(-1140422), true, filter);
            AddCoreParameter(addedNames, UiStrings.RevitTypeParameterTypeImageName(), (BuiltInParameter)(-1010109), true, filter);

            // Instance parameters come before type parameters, because false orders before true.
            // Each group is then ordered by display name with the default string comparer.
            var list = addedNames.Values
                .OrderBy(p => p.IsTypeParameter)
                .ThenBy(p => p.DisplayName)
                .ToList();

            // Pick the default selection
            var defaultSelected = list.FirstOrDefault(p => p.DisplayName.Equals(UiStrings.RevitCategoryMark(), StringComparison.OrdinalIgnoreCase) && !p.IsTypeParameter)
                                  ?? list.FirstOrDefault(p => p.DisplayName.Equals(UiStrings.RevitTypeParameterTypeMark(), StringComparison.OrdinalIgnoreCase));

            // Preference runs instance Mark, then any entry named Type Mark, then the first item
            // of the sorted list.
            if (defaultSelected == null && list.Count > 0)
            {
                defaultSelected = list[0];
            }

            // Exactly one item ends up selected unless the list is empty.
            if (defaultSelected != null)
            {
                defaultSelected.IsSelected = true;
            }

            return list;
        }

        /// <summary>
        /// Registers a built-in parameter in the candidate list if it is not already present.
        /// </summary>
        private static void AddCoreParameter(
            Dictionary<string, TargetParameterItem> dictionary,
            string displayName,
            BuiltInParameter bip,
            bool isType,
            ParameterScopeFilter filter)
        {
            // The scope filter is applied again here, so TypeOnly never receives the instance core
            // parameters and InstanceOnly never receives the type ones. Any other filter value
            // keeps both.
            if (isType && filter == ParameterScopeFilter.InstanceOnly) return;
            if (!isType && filter == ParameterScopeFilter.TypeOnly) return;

            // Uses the same prefixed key as the scans, so a core parameter already found on a
            // sampled element keeps its scanned entry with its real storage type.
            string key = (isType ? UiStrings.DynamicTypeParameterPrefix() : UiStrings.DynamicInstanceParameterPrefix()) + displayName;
            if (!dictionary.ContainsKey(key))
            {
                // Assumed writable and text-typed; the real parameter, if any, is checked when
                // work items are built.
                dictionary[key] = new TargetParameterItem
                {
                    Name = displayName,
                    DisplayName = displayName,
                    IsTypeParameter = isType,
                    IsReadOnly = false,
                    StorageType = StorageType.String,
                    BuiltInParam = bip,
                    IsSelected = false
                };
            }
        }

        /// <summary>
        /// Builds the work items for the selected category and scope, sorts them and computes the new values.
        /// </summary>
        public static List<AutoNumberingWorkItem> BuildWorkItems(
            UIDocument uiDoc,
            AutoNumberingOptions options)
        {
            var workItems = new List<AutoNumberingWorkItem>();
            if (uiDoc == null || uiDoc.Document == null || options == null || options.Category == null)
                return workItems;

            var doc = uiDoc.Document;
            // The active view supplies both the ActiveView scope and the coordinate frame used for
            // sorting, whatever scope is chosen.
            var view = uiDoc.ActiveView;

            // 1. Collect elements based on scope & category filters
            var elements = new List<Element>();

            if (options.Scope == AutoNumberingScope.SelectedElements)
            {
                // Selection scope keeps only selected instances whose category id matches the
                // chosen one through RevitIdUtils.SameId. Element types in the selection are
                // dropped.
                var ids = uiDoc.Selection.GetElementIds();
                foreach (var id in ids)
                {
                    var el = doc.GetElement(id);
                    if (el != null && el.Category != null && RevitIdUtils.SameId(el.Category.Id, options.Category.Id) && !(el is ElementType))
                    {
                        elements.Add(el);
                    }
                }
            }
            else if (options.Scope == AutoNumberingScope.CurrentView && view != null && !view.IsTemplate)
            {
                // A collector bound to the view id returns only elements visible in that view.
                var collector = new FilteredElementCollector(doc, view.Id);
                if (options.Category.BuiltInCat != BuiltInCategory.INVALID)
                {
                    collector.OfCategory(options.Category.BuiltInCat);
                }
                else if (options.Category.Id != null && options.Category.Id != ElementId.InvalidElementId)
                {
                    collector.WherePasses(new ElementCategoryFilter(options.Category.Id));
                }
                elements = collector.WhereElementIsNotElementType().ToElements()
                    .Where(e => e != null && e.IsValidObject).ToList();
            }
            else
            {
                // Reached for the whole-project scope. It is also reached when ActiveView was
                // chosen but there is no active view or it is a template, so those cases number
                // the whole project.
                var collector = new FilteredElementCollector(doc);
                if (options.Category.BuiltInCat != BuiltInCategory.INVALID)
                {
                    collector.OfCategory(options.Category.BuiltInCat);
                }
                else if (options.Category.Id != null && options.Category.Id != ElementId.InvalidElementId)
                {
                    collector.WherePasses(new ElementCategoryFilter(options.Category.Id));
                }
                elements = collector.WhereElementIsNotElementType().ToElements()
                    .Where(e => e != null && e.IsValidObject).ToList();
            }

            // No matching elements or no selected parameter gives an empty list, and
            // ApplyNumbering then does nothing with it.
            if (elements.Count == 0) return workItems;

            var targetParams = options.TargetParameters.Where(p => p.IsSelected).ToList();
            if (targetParams.Count == 0) return workItems;

            // 2. Build work items
            var allItems = new List<AutoNumberingWorkItem>();
            // Builds one work item per element and selected parameter, so with two selected
            // parameters each element appears twice. Both copies share the element's view position
            // and keep their parameter order relative to each other through the stable sort.
            foreach (var element in elements)
            {
                // Positions are taken in the active view's frame even for the selection and
                // whole-project scopes.
                var position = GetViewCoordinates(element, view);
                double vx = 0, vy = 0;
                GetViewXY(position, view, out vx, out vy);

                ElementType elementType = null;
                var typeId = element.GetTypeId();
                if (typeId != null && typeId != ElementId.InvalidElementId)
                {
                    elementType = doc.GetElement(typeId) as ElementType;
                }

                var catName = element.Category != null ? element.Category.Name : options.Category.Name;
                // Elements with a type are shown by family and type name through
                // DisplayFormatFamilyType; others are shown by their own name.
                var elementName = elementType != null ? string.Format(UiStrings.DisplayFormatFamilyType(), elementType.FamilyName, elementType.Name) : element.Name;

                foreach (var tp in targetParams)
                {
                    // For a type parameter whose element has no type, GetParameter looks on the
                    // element itself.
                    Parameter param = GetParameter(element, elementType, tp);
                    string currentVal = string.Empty;
                    bool isReadOnly = false;

                    if (param != null)
                    {
                        isReadOnly = param.IsReadOnly;
                        currentVal = GetParameterValueString(param);
                    }
                    else
                    {
                        // A missing parameter is treated as read-only so it never receives a
                        // value. Its status below becomes not-found rather than read-only.
                        isReadOnly = true;
                    }

                    // Status is StatusParameterNotFound when no parameter was found,
                    // StatusReadOnly when it is read-only, and StatusReady otherwise.
                    allItems.Add(new AutoNumberingWorkItem
                    {
                        Element = element,
                        ElementType = elementType,
                        CategoryName = catName,
                        ElementName = elementName,
                        TargetParameterName = tp.DisplayName,
                        IsTypeParam = tp.IsTypeParameter,
                        CurrentValue = currentVal,
                        ViewX = vx,
                        ViewY = vy,
                        ParamDefinition = tp,
                        Status = (isReadOnly && param == null) ? UiStrings.StatusParameterNotFound() : (isReadOnly ? UiStrings.StatusReadOnly() : UiStrings.StatusReady())
                    });
                }
            }

            // 3. Sort elements geometrically
            var sortedItems = SortWorkItemsGeometrically(allItems, options.SortMethod);

            // 4. Calculate Newly Assigned Values
            int currentNum = options.StartNumber;
            // Increments below 1 are raised to 1, so numbers always ascend. For example,
            // StartNumber 10 with Increment 0 gives 10, 11, 12.
            int step = Math.Max(1, options.Increment);

            // Both maps are keyed by type id and parameter name. The first work item of a type
            // decides the value and status that every later item of that type copies, and only
            // that first item uses up a number.
            var typeParamValues = new Dictionary<string, string>();
            var typeParamStatusMap = new Dictionary<string, string>();

            for (int i = 0; i < sortedItems.Count; i++)
            {
                var item = sortedItems[i];
                // Index is the 1-based position among all sorted items, including items left out
                // of the returned list.
                item.Index = i + 1;

                // Items that cannot be written keep their current value and are not added to the
                // returned list, so only ready and skipped items reach the caller.
                if (item.Status == UiStrings.StatusParameterNotFound() || item.Status == UiStrings.StatusReadOnly())
                {
                    item.NewValue = item.CurrentValue;
                    continue;
                }

                if (item.IsTypeParam && item.ElementType != null)
                {
                    // Example with StartNumber 1 and Increment 1: instances A and B of type T,
                    // then C of type U, sorted in that order. A type parameter gives A and B the
                    // value built from 1 and C the value built from 2.
                    string uid = string.Format(UiStrings.DynamicTypeGroupKeyFormat(), RevitIdUtils.Value(item.ElementType.Id), item.TargetParameterName);

                    if (!typeParamValues.ContainsKey(uid))
                    {
                        // With SkipExisting, a type whose first-seen item already has a non-blank
                        // value is marked skipped for all its instances and uses no number.
                        if (options.SkipExisting && !string.IsNullOrWhiteSpace(item.CurrentValue))
                        {
                            typeParamValues[uid] = item.CurrentValue;
                            typeParamStatusMap[uid] = UiStrings.StatusSkipped();
                        }
                        else
                        {
                            string computedVal = FormatNumberingString(options.Prefix, currentNum, options.FormatString, options.Suffix);
                            typeParamValues[uid] = computedVal;
                            typeParamStatusMap[uid] = UiStrings.StatusReady();
                            currentNum += step;
                        }
                    }

                    // Later items of the same type copy the stored value and status without
                    // touching the counter.
                    item.NewValue = typeParamValues[uid];
                    item.Status = typeParamStatusMap[uid];
                }
                else
                {
                    // Check existing value logic
                    if (options.SkipExisting && !string.IsNullOrWhiteSpace(item.CurrentValue))
                    {
                        item.NewValue = item.CurrentValue; // Keep same
                        item.Status = UiStrings.StatusSkipped();
                    }
                    else
                    {
                        // Only items that get a new value advance the counter, so skipped items
                        // leave no gaps. With start 1 and the middle of three items skipped, the
                        // other two get 1 and 2.
                        item.NewValue = FormatNumberingString(options.Prefix, currentNum, options.FormatString, options.Suffix);
                        item.Status = UiStrings.StatusReady();
                        currentNum += step;
                    }
                }
                workItems.Add(item);
            }

            return workItems;
        }

        /// <summary>
        /// Executes a list of work items in a Revit Transaction.
        /// </summary>
        public static BatchRenameExecutionResult ApplyNumbering(
            Document doc,
            List<AutoNumberingWorkItem> workItems)
        {
            var result = new BatchRenameExecutionResult();
            // A null or empty list returns the fresh result without opening a transaction.
            if (doc == null || workItems == null || workItems.Count == 0) return result;

            // Total counts every work item, so instances sharing one type write are each counted.
            result.Total = workItems.Count;
            // Holds the type id plus parameter name keys already written, so a type is written
            // once however many of its instances are in the list.
            var processedTypeParamUIDs = new HashSet<string>();

            // All writes go into one transaction committed at the end. A failure on one item is
            // recorded and the loop carries on, so the successful writes are still committed.
            using (var trans = new Transaction(doc, UiStrings.TransactionSerialNumber()))
            {
                // Failures Revit raises during this transaction are handed to
                // WarningSuppressor; how they are handled is defined there.
                var failOptions = trans.GetFailureHandlingOptions();
                failOptions.SetFailuresPreprocessor(new global::App.Sorting.WarningSuppressor());
                trans.SetFailureHandlingOptions(failOptions);

                trans.Start();

                foreach (var item in workItems)
                {
                    try
                    {
                        // Any status starting with StatusSkippedPrefix, compared ignoring case,
                        // counts as skipped and its value is not written.
                        if (item.Status != null && item.Status.StartsWith(UiStrings.StatusSkippedPrefix(), StringComparison.OrdinalIgnoreCase))
                        {
                            result.Skipped++;
                            continue;
                        }

                        // Read-only and not-found items count as failures, with the element id in
                        // the message.
                        if (item.Status == UiStrings.StatusReadOnly() || item.Status == UiStrings.StatusParameterNotFound())
                        {
                            result.Failed++;
                            result.FailureDetails.Add(string.Format(UiStrings.DynamicFailedNoParam(), RevitIdUtils.ValueText(item.Element.Id)));
                            continue;
                        }

                        if (item.IsTypeParam && item.ElementType != null)
                        {
                            string uid = string.Format(UiStrings.DynamicTypeGroupKeyFormat(), RevitIdUtils.Value(item.ElementType.Id), item.TargetParameterName);
                            // Later instances of a type already handled count as updated without
                            // another write.
                            if (processedTypeParamUIDs.Contains(uid))
                            {
                                result.Updated++;
                                continue;
                            }

                            // The key is stored before writing. If the write throws, the other
                            // instances of that type are still counted as updated rather than
                            // tried again.
                            processedTypeParamUIDs.Add(uid);

                            // Passing a null element makes GetParameter search the type only.
                            var param = GetParameter(null, item.ElementType, item.ParamDefinition);
                            if (param != null && !param.IsReadOnly)
                            {
                                SetParameterValueString(param, item.NewValue);
                                result.Updated++;
                            }
                            else
                            {
                                result.Failed++;
                                result.FailureDetails.Add(string.Format(UiStrings.DynamicFailedCannotWriteType(), item.ElementType.Name, item.TargetParameterName));
                            }
                        }
                        else
                        {
                            if (item.Element != null)
                            {
                                // The parameter is looked up again at write time, so one that has
                                // become read-only since the work item was built is reported
                                // instead of written.
                                var param = GetParameter(item.Element, item.ElementType, item.ParamDefinition);
                                if (param != null && !param.IsReadOnly)
                                {
                                    SetParameterValueString(param, item.NewValue);
                                    result.Updated++;
                                }
                                else
                                {
                                    result.Failed++;
                                    result.FailureDetails.Add(string.Format(UiStrings.DynamicFailedCannotWriteInstance(), RevitIdUtils.ValueText(item.Element.Id), item.TargetParameterName));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Failed++;
                        // The exception message is recorded with the element id, and the loop
                        // moves on to the next item.
                        result.FailureDetails.Add(string.Format(UiStrings.DynamicFailedElementException(), RevitIdUtils.ValueText(item.Element.Id), ex.Message));
                    }
                }

                // Commit runs once after the loop, however many items failed.
                trans.Commit();
            }

            return result;
        }

        private static string FormatNumberingString(string prefix, int val, string numberFormat, string suffix)
        {
            // A null format falls back to DefaultNumberFormat. Standard .NET numeric formats
            // apply; for example, "000" turns 7 into "007". NumberingDisplayFormat then places
            // prefix, number and suffix, with a null prefix or suffix treated as empty.
            string numericStr = val.ToString(numberFormat ?? UiStrings.DefaultNumberFormat());
            return string.Format(UiStrings.NumberingDisplayFormat(), prefix ?? string.Empty, numericStr, suffix ?? string.Empty);
        }

        private static Parameter GetParameter(Element element, ElementType elementType, TargetParameterItem paramItem)
        {
            if (paramItem == null) return null;

            // Type parameters are read from the given type. When no type is given, the search
            // falls through to the element branch instead.
            if (paramItem.IsTypeParameter && elementType != null)
            {
                // -1 is BuiltInParameter.INVALID, so parameters recorded without a built-in id
                // skip the built-in lookup and go straight to the name.
                if (paramItem.BuiltInParam != BuiltInParameter.INVALID)
                {
                    Parameter p = elementType.get_Parameter(paramItem.BuiltInParam);
                    if (p != null) return p;
                }
                // The name lookup uses TargetParameterItem.Name, which for core parameters is the
                // localized display name.
                Parameter pLookup = elementType.LookupParameter(paramItem.Name);
                if (pLookup != null) return pLookup;
            }
            else if (element != null)
            {
                if (paramItem.BuiltInParam != BuiltInParameter.INVALID)
                {
                    Parameter p = element.get_Parameter(paramItem.BuiltInParam);
                    if (p != null) return p;
                }
                Parameter pLookup = element.LookupParameter(paramItem.Name);
                if (pLookup != null) return pLookup;
            }
            return null;
        }

        private static string GetParameterValueString(Parameter param)
        {
            // A parameter without a value reads as empty, so SkipExisting treats it as blank and
            // numbers it.
            if (param == null || !param.HasValue) return string.Empty;
            switch (param.StorageType)
            {
                case StorageType.String:
                    return param.AsString() ?? string.Empty;
                case StorageType.Integer:
                    return param.AsInteger().ToString();
                case StorageType.Double:
                    // Numbers use Revit's display string with units when one is given, otherwise
                    // the raw internal value formatted with XyzFormat.
                    var str = param.AsValueString();
                    return str ?? param.AsDouble().ToString(UiStrings.XyzFormat());
                case StorageType.ElementId:
                    // ElementId parameters read as the id's text.
                    return RevitIdUtils.ValueText(param.AsElementId());
                default:
                    return param.AsValueString() ?? string.Empty;
            }
        }

        private static void SetParameterValueString(Parameter param, string value)
        {
            // Null and read-only parameters are ignored without error.
            if (param == null || param.IsReadOnly) return;

            switch (param.StorageType)
            {
                case StorageType.String:
                    param.Set(value ?? string.Empty);
                    break;
                case StorageType.Integer:
                    int parsedInt;
                    // A plain integer string is written as is; for example, "12" writes 12.
                    if (int.TryParse(value, out parsedInt))
                    {
                        param.Set(parsedInt);
                    }
                    else
                    {
                        // Generated values with a prefix or suffix do not parse as a whole, so the
                        // first match of the RegexDigits pattern is tried. When that also fails to
                        // parse, 0 is written.
                        var match = System.Text.RegularExpressions.Regex.Match(value ?? string.Empty, UiStrings.RegexDigits());
                        if (match.Success && int.TryParse(match.Value, out parsedInt))
                        {
                            param.Set(parsedInt);
                        }
                        else
                        {
                            param.Set(0);
                        }
                    }
                    break;
                case StorageType.Double:
                    double parsedDouble;
                    // Parsing follows the current culture. Unlike the integer case, a value that
                    // does not parse leaves the parameter unchanged. Other storage types, such as
                    // ElementId, are never written.
                    if (double.TryParse(value, out parsedDouble))
                    {
                        param.Set(parsedDouble);
                    }
                    break;
            }
        }

        private static XYZ GetViewCoordinates(Element element, View view)
        {
            if (element == null) return XYZ.Zero;

            // Point-based elements use their location point, in model coordinates; GetViewXY
            // projects it afterwards.
            var locPoint = element.Location as LocationPoint;
            if (locPoint != null && locPoint.Point != null)
            {
                return locPoint.Point;
            }

            var locCurve = element.Location as LocationCurve;
            if (locCurve != null && locCurve.Curve != null)
            {
                // Curve-based elements use the curve's midpoint, at normalized parameter 0.5.
                return locCurve.Curve.Evaluate(0.5, true);
            }

            // Otherwise the centre of the element's bounding box in the view is used, or the model
            // bounding box when the view gives none. With a null view, both calls use the model
            // box.
            var bbox = element.get_BoundingBox(view) ?? element.get_BoundingBox(null);
            if (bbox != null)
            {
                return (bbox.Min + bbox.Max) * 0.5;
            }

            // Elements with none of these all sit at the origin. They tie in every sort and keep
            // their collection order, because LINQ ordering is stable.
            return XYZ.Zero;
        }

        private static void GetViewXY(XYZ pt, View view, out double x, out double y)
        {
            // Projects the offset from the view origin onto the view's right and up axes, so
            // sorting follows what the user sees. For example, origin (10, 0, 0), right (1, 0, 0),
            // up (0, 1, 0) and point (15, 4, 2) give x = 5 and y = 4.
            if (view != null && view.RightDirection != null && view.UpDirection != null)
            {
                var localVec = pt - view.Origin;
                x = localVec.DotProduct(view.RightDirection);
                y = localVec.DotProduct(view.UpDirection);
            }
            else
            {
                // Without a view, model X and Y are used and Z is ignored.
                x = pt.X;
                y = pt.Y;
            }
        }

        private static List<AutoNumberingWorkItem> SortWorkItemsGeometrically(
            List<AutoNumberingWorkItem> items, AutoNumberingSortMethod method)
        {
            // Lists of zero or one item come back as the same instance; every other path returns a
            // new list.
            if (items == null || items.Count <= 1) return items;

            switch (method)
            {
                case AutoNumberingSortMethod.LeftToRight:
                    // Left to right; items with exactly equal X go top first.
                    return items.OrderBy(i => i.ViewX).ThenByDescending(i => i.ViewY).ToList();
                case AutoNumberingSortMethod.RightToLeft:
                    return items.OrderByDescending(i => i.ViewX).ThenByDescending(i => i.ViewY).ToList();
                case AutoNumberingSortMethod.TopToBottom:
                    // Top to bottom; items with exactly equal Y go left first.
                    return items.OrderByDescending(i => i.ViewY).ThenBy(i => i.ViewX).ToList();
                case AutoNumberingSortMethod.BottomToTop:
                    return items.OrderBy(i => i.ViewY).ThenBy(i => i.ViewX).ToList();
                // Zigzag and any unlisted value share the row grouping below. Only Zigzag reverses
                // alternate rows, so any other value reads every row left to right.
                case AutoNumberingSortMethod.Zigzag:
                default:
                    double minY = items.Min(i => i.ViewY);
                    double maxY = items.Max(i => i.ViewY);
                    double totalY = maxY - minY;
                    // The default tolerance of 1.5 is kept for five or fewer items, or when all
                    // items share one Y.
                    double epsilon = 1.5; // Row threshold ~1.5 feet
                    if (items.Count > 5 && totalY > 0)
                    {
                        // Scales the row tolerance with the vertical spread per item, within 0.5
                        // to 3.0. For example, 16 items over 20 give 20 / 4 = 5, times 0.7 = 3.5,
                        // clamped to 3.0. Nine items over 3 give 3 / 3 = 1, times 0.7 = 0.7.
                        double density = totalY / Math.Max(1.0, Math.Sqrt(items.Count));
                        epsilon = Math.Max(0.5, Math.Min(3.0, density * 0.7));
                    }

                    // Scanning from the top down means rows are created in top-to-bottom order.
                    var sortedByY = items.OrderByDescending(i => i.ViewY).ToList();
                    var rows = new List<List<AutoNumberingWorkItem>>();

                    foreach (var item in sortedByY)
                    {
                        bool addedToRow = false;
                        // Each item joins the first existing row whose current mean Y lies within
                        // epsilon. A row's mean shifts as items join, and an item within range of
                        // two rows goes to the one created first.
                        foreach (var row in rows)
                        {
                            double avgRowY = row.Average(p => p.ViewY);
                            if (Math.Abs(item.ViewY - avgRowY) <= epsilon)
                            {
                                row.Add(item);
                                addedToRow = true;
                                break;
                            }
                        }
                        if (!addedToRow)
                        {
                            rows.Add(new List<AutoNumberingWorkItem> { item });
                        }
                    }

                    // Rows are reordered by their final mean Y, since the shifting means may no
                    // longer match creation order.
                    rows = rows.OrderByDescending(row => row.Average(p => p.ViewY)).ToList();

                    var finalSorted = new List<AutoNumberingWorkItem>();
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var row = rows[i];
                        // The second, fourth and later odd-indexed rows run right to left, so
                        // numbering snakes. For example, a top row A B C above a row D E F gives
                        // A, B, C, F, E, D.
                        if (method == AutoNumberingSortMethod.Zigzag && i % 2 == 1)
                        {
                            finalSorted.AddRange(row.OrderByDescending(p => p.ViewX));
                        }
                        else
                        {
                            finalSorted.AddRange(row.OrderBy(p => p.ViewX));
                        }
                    }

                    return finalSorted;
            }
        }

        /// <summary>
        /// Table entry pairing a built-in category with a fallback name, a group label and a
        /// default prefix; GetCategoryItems builds and reads these entries.
        /// </summary>
        private class CategoryEntry
        {
            public BuiltInCategory BuiltInCategory { get; set; }

            /// <summary>
            /// Name shown when the document has no category object for BuiltInCategory.
            /// </summary>
            public string EnName { get; set; }

            public string Group { get; set; }

            public string Prefix { get; set; }

            public CategoryEntry(BuiltInCategory builtInCategory, string enName, string group, string prefix)
            {
                BuiltInCategory = builtInCategory;
                EnName = enName;
                Group = group;
                Prefix = prefix;
            }
        }
    }
}
