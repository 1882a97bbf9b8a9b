/*
 * Gathers translation candidates from a Revit document into a flat list of TranslationItem rows
 * for review and later writing back. CollectEntries first walks the elements in the chosen scope
 * (whole model, active view or selection) and lets AddElementGeneratedUiInfos turn each one into
 * rows by category. For the whole model or the active view it then adds views, sheets, family
 * types and families that the element walk may not reach. Every row goes through
 * AddUiInfoIfNeeded, which uses a shared case-insensitive key set so one text on one element and
 * operation is listed once. Rows for read-only or unsupported items are still added, with Apply
 * false and a status, so the report can show them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Sorting;
using CYSAREX;
using UiStrings = Resources.UiStrings;

namespace App.Translation
{
    internal static class TranslationCollector
    {
        /// <summary>
        /// Builds the list in scope order: the element walk runs first, so when a later pass
        /// produces the same key (element, operation, parameter, text) the earlier row and its
        /// category label are kept. For example, a view template found in the walk is labelled
        /// ViewTemplates, and the later whole-model view pass adds nothing for it.
        /// </summary>
        public static List<TranslationItem> CollectEntries(Autodesk.Revit.DB.Document doc, Autodesk.Revit.UI.UIDocument uidoc, TranslationSettings request, Action<string, int, int> progress)
        {
            List<TranslationItem> uiInfos = new List<TranslationItem>();
            // Shared by every Add helper for the whole call; it is case-insensitive, so two rows
            // that differ only in letter case count as duplicates.
            HashSet<string> addedUiInfoKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            IList<Autodesk.Revit.DB.Element> elements = GetScopeElements(doc, uidoc, request);
            int totalElements = elements.Count;
            int currentElement = 0;
            foreach (Autodesk.Revit.DB.Element element in elements)
            {
                currentElement++;
                // Reports every 25th element; with 60 elements the callback gets 25/60 and 50/60
                // here, then 60/60 after the loop.
                if (currentElement % 25 == 0 && progress != null)
                {
                    progress(UiStrings.AnalyzingElements(), currentElement, totalElements);
                }
                AddElementGeneratedUiInfos(doc, element, request, uiInfos, addedUiInfoKeys);
            }

            if (request.Scope == ProcessScope.EntireProject)
            {
                if (request.IsCategorySelected(ReportCategory.Views))
                {
                    // Views are not element types, so the walk above has usually listed them
                    // already; the dedup key keeps this pass from adding them twice.
                    foreach (Autodesk.Revit.DB.View view in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>())
                    {
                        if (!view.IsTemplate || request.Scope == ProcessScope.EntireProject)
                        {
                            AddNameUiInfo(view, UiStrings.Views(), UiStrings.NameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
                        }
                    }
                }

                if (request.IsCategorySelected(ReportCategory.Sheets))
                {
                    foreach (Autodesk.Revit.DB.ViewSheet sheet in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ViewSheet)).Cast<Autodesk.Revit.DB.ViewSheet>())
                    {
                        AddNameUiInfo(sheet, UiStrings.Sheets(), UiStrings.SheetNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
                    }
                }

                if (request.IsCategorySelected(ReportCategory.FamilyTypes))
                {
                    // Goes through all element types but keeps only FamilySymbol, so system types
                    // such as wall or view types are never offered for renaming.
                    foreach (Autodesk.Revit.DB.ElementType symbol in new Autodesk.Revit.DB.FilteredElementCollector(doc).WhereElementIsElementType().Cast<Autodesk.Revit.DB.ElementType>())
                    {
                        if (symbol is Autodesk.Revit.DB.FamilySymbol)
                            AddNameUiInfo(symbol, UiStrings.FamilyTypes(), UiStrings.TypeNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
                    }
                }

                if (request.IsCategorySelected(ReportCategory.FamilyNames))
                {
                    foreach (Autodesk.Revit.DB.Family family in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Family)).Cast<Autodesk.Revit.DB.Family>())
                    {
                        // Families are listed for the report only: CreateUiInfo marks them
                        // NotSupported with Apply false, so they are never written back.
                        TranslationItem info = CreateUiInfo(family, UiStrings.FamilyNames(), family.Name, UiStrings.SkippedStatus(), UiStrings.FamilyNameNotSupported());
                        AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
                    }
                }

                if (request.IsCategorySelected(ReportCategory.FamilyParametersAdvanced))
                {
                    AddAdvancedFamilyParameterUiInfos(doc, uiInfos, addedUiInfoKeys);
                }
            }
            else if (request.Scope == ProcessScope.CurrentView && uidoc.ActiveView != null)
            {
                if (request.IsCategorySelected(ReportCategory.Views))
                    AddNameUiInfo(uidoc.ActiveView, uidoc.ActiveView.IsTemplate ? UiStrings.ViewTemplates() : UiStrings.Views(), UiStrings.NameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
                if (request.IsCategorySelected(ReportCategory.Sheets) && uidoc.ActiveView is Autodesk.Revit.DB.ViewSheet)
                    AddNameUiInfo(uidoc.ActiveView, UiStrings.Sheets(), UiStrings.SheetNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
                if (request.IsCategorySelected(ReportCategory.FamilyTypes))
                    AddFamilyTypeUiInfos(doc, elements, uiInfos, addedUiInfoKeys);
            }

            if (progress != null)
            {
                // Always sends a final total/total update, even when the count is not a multiple
                // of 25 or is zero.
                progress(UiStrings.AnalyzingElements(), totalElements, totalElements);
            }

            return uiInfos;
        }

        /// <summary>
        /// Returns the non-type elements the category checks will run on. When the scope is
        /// CurrentView but no view is active, neither branch applies and every non-type element in
        /// the document is returned.
        /// </summary>
        private static IList<Autodesk.Revit.DB.Element> GetScopeElements(Autodesk.Revit.DB.Document doc, Autodesk.Revit.UI.UIDocument uidoc, TranslationSettings request)
        {
            if (request.Scope == ProcessScope.CurrentView && uidoc.ActiveView != null)
            {
                // The collector built with a view id limits results to elements visible in that
                // view.
                return new Autodesk.Revit.DB.FilteredElementCollector(doc, uidoc.ActiveView.Id).WhereElementIsNotElementType().ToElements();
            }
            if (request.Scope == ProcessScope.SelectedElements)
            {
                List<Autodesk.Revit.DB.Element> selected = new List<Autodesk.Revit.DB.Element>();
                foreach (Autodesk.Revit.DB.ElementId id in uidoc.Selection.GetElementIds())
                {
                    Autodesk.Revit.DB.Element element = doc.GetElement(id);
                    // Selected ids whose element can no longer be resolved are dropped, so the
                    // list can be shorter than the selection.
                    if (element != null)
                        selected.Add(element);
                }
                return selected;
            }

            return new Autodesk.Revit.DB.FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements();
        }

        /// <summary>
        /// Checks one element against each selected category in turn and does not stop after the
        /// first match, so one element can produce several rows. For example, a text note with
        /// ParameterValues selected gives its text row plus one row per string parameter. A
        /// ViewSheet is also a View, so both the view check and the sheet check run for it.
        /// </summary>
        private static void AddElementGeneratedUiInfos(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element element, TranslationSettings request, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            if (element == null)
                return;

            Autodesk.Revit.DB.TextNote textNote = element as Autodesk.Revit.DB.TextNote;
            if (textNote != null && request.IsCategorySelected(ReportCategory.TextNotes))
            {
                AddTextNoteUiInfo(textNote, uiInfos, addedUiInfoKeys);
            }

            Autodesk.Revit.DB.View view = element as Autodesk.Revit.DB.View;
            if (view != null && request.IsCategorySelected(ReportCategory.Views))
            {
                AddNameUiInfo(view, view.IsTemplate ? UiStrings.ViewTemplates() : UiStrings.Views(), UiStrings.NameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
            }

            Autodesk.Revit.DB.ViewSheet sheet = element as Autodesk.Revit.DB.ViewSheet;
            if (sheet != null && request.IsCategorySelected(ReportCategory.Sheets))
            {
                AddNameUiInfo(sheet, UiStrings.Sheets(), UiStrings.SheetNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
            }

            if (IsRoomOrSpace(element) && request.IsCategorySelected(ReportCategory.RoomsSpaces))
            {
                AddNonReadOnlyBuiltInParameterUiInfo(element, UiStrings.RoomsSpaces(), UiStrings.NameField(), UiStrings.RoomNameOperation(), Autodesk.Revit.DB.BuiltInParameter.ROOM_NAME, uiInfos, addedUiInfoKeys);
                AddNonReadOnlyBuiltInParameterUiInfo(element, UiStrings.RoomsSpaces(), UiStrings.NumberField(), UiStrings.RoomNumberOperation(), Autodesk.Revit.DB.BuiltInParameter.ROOM_NUMBER, uiInfos, addedUiInfoKeys);
            }

            if (request.IsCategorySelected(ReportCategory.Tags) && element is Autodesk.Revit.DB.IndependentTag)
            {
                AddTagUiInfos(doc, element as Autodesk.Revit.DB.IndependentTag, uiInfos, addedUiInfoKeys);
            }

            // Text notes and tags are excluded here because they have their own handling above;
            // without this, their parameters would also be listed under the Annotation label.
            if (request.IsCategorySelected(ReportCategory.Annotation) && IsAnnotation(element) && !(element is Autodesk.Revit.DB.TextNote) && !(element is Autodesk.Revit.DB.IndependentTag))
            {
                AddWritableParameterUiInfos(element, UiStrings.Annotation(), uiInfos, addedUiInfoKeys);
            }

            if (request.IsCategorySelected(ReportCategory.ParameterValues))
            {
                AddWritableParameterUiInfos(element, UiStrings.ParameterValues(), uiInfos, addedUiInfoKeys);
            }

            if (request.IsCategorySelected(ReportCategory.FamilyTypes))
            {
                Autodesk.Revit.DB.ElementId elementTypeId = element.GetTypeId();
                // Instances with no type, or whose type is not a FamilySymbol, add nothing; the
                // type is renamed rather than the instance.
                Autodesk.Revit.DB.ElementType elementType = elementTypeId != null && elementTypeId != Autodesk.Revit.DB.ElementId.InvalidElementId ? doc.GetElement(elementTypeId) as Autodesk.Revit.DB.ElementType : null;
                if (elementType is Autodesk.Revit.DB.FamilySymbol)
                    AddNameUiInfo(elementType, UiStrings.FamilyTypes(), UiStrings.TypeNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
            }

            if (request.IsCategorySelected(ReportCategory.FamilyNames))
            {
                Autodesk.Revit.DB.ElementId elementTypeId = element.GetTypeId();
                // Reaches the family through the instance's symbol; the row is a NotSupported
                // placeholder, and the dedup key collapses repeats from many instances of the same
                // family.
                Autodesk.Revit.DB.FamilySymbol symbol = elementTypeId == null || elementTypeId == Autodesk.Revit.DB.ElementId.InvalidElementId ? null : doc.GetElement(elementTypeId) as Autodesk.Revit.DB.FamilySymbol;
                if (symbol != null && symbol.Family != null)
                {
                    TranslationItem info = CreateUiInfo(symbol.Family, UiStrings.FamilyNames(), symbol.Family.Name, UiStrings.SkippedStatus(), UiStrings.FamilyNameNotSupported());
                    AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
                }
            }
        }

        /// <summary>
        /// Collects the distinct family types used by the given elements. processedTypeIds holds
        /// the numeric value of each type id already seen, so 200 instances sharing 3 types cause
        /// only 3 GetElement lookups.
        /// </summary>
        private static void AddFamilyTypeUiInfos(Autodesk.Revit.DB.Document doc, IList<Autodesk.Revit.DB.Element> elements, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            HashSet<long> processedTypeIds = new HashSet<long>();
            foreach (Autodesk.Revit.DB.Element element in elements)
            {
                if (element == null)
                    continue;

                Autodesk.Revit.DB.ElementId typeId = element.GetTypeId();
                if (typeId == null || typeId == Autodesk.Revit.DB.ElementId.InvalidElementId || processedTypeIds.Contains(RevitIdUtils.Value(typeId)))
                    continue;

                processedTypeIds.Add(RevitIdUtils.Value(typeId));
                Autodesk.Revit.DB.ElementType symbol = doc.GetElement(typeId) as Autodesk.Revit.DB.ElementType;
                if (symbol is Autodesk.Revit.DB.FamilySymbol)
                    AddNameUiInfo(symbol, UiStrings.FamilyTypes(), UiStrings.TypeNameField(), UiStrings.RenameOperation(), true, uiInfos, addedUiInfoKeys);
            }
        }

        /// <summary>
        /// Text notes have no parameter name, so their dedup key uses an empty parameter part. Text
        /// that IsTranslatableText rejects is never listed.
        /// </summary>
        private static void AddTextNoteUiInfo(Autodesk.Revit.DB.TextNote textNote, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            string original = textNote.Text;
            if (!TranslationService.IsTranslatableText(original))
                return;

            TranslationItem info = new TranslationItem
            {
                ElementId = textNote.Id,
                Category = UiStrings.TextNotes(),
                Original = original,
                Operation = UiStrings.TextNoteOperation()
            };
            AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
        }

        /// <summary>
        /// Rows for renames carry no built-in parameter; the applier recognises them by the rename
        /// operation string and sets Element.Name. When canUpdate is false the row is kept but
        /// marked ReadOnly with Apply false.
        /// </summary>
        private static void AddNameUiInfo(Autodesk.Revit.DB.Element element, string category, string parameterName, string operation, bool canUpdate, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            if (element == null || !TranslationService.IsTranslatableText(element.Name))
                return;

            TranslationItem info = new TranslationItem();
            info.ElementId = element.Id;
            info.Category = category;
            info.Original = element.Name;
            info.Operation = operation;
            info.ParameterName = parameterName;
            if (!canUpdate)
            {
                info.Status = UiStrings.ErrorStatus();
                info.StatusCode = ItemStatus.ReadOnly;
                info.Apply = false;
            }
            AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
        }

        /// <summary>
        /// Handles a single named built-in parameter (room name or number). The built-in id is
        /// stored on the row so the applier can fetch the same parameter with get_Parameter instead
        /// of matching by name. Read-only filtering is left to AddParameterUiInfo.
        /// </summary>
        private static void AddNonReadOnlyBuiltInParameterUiInfo(Autodesk.Revit.DB.Element element, string category, string parameterName, string operation, Autodesk.Revit.DB.BuiltInParameter builtInParameter, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            Autodesk.Revit.DB.Parameter parameter = element.get_Parameter(builtInParameter);
            if (parameter == null || parameter.StorageType != Autodesk.Revit.DB.StorageType.String)
                return;

            AddParameterUiInfo(element, parameter, category, parameterName, operation, builtInParameter, uiInfos, addedUiInfoKeys);
        }

        /// <summary>
        /// Offers every string parameter of the element. Non-string and untranslatable values are
        /// dropped in AddParameterUiInfo, and read-only ones are listed but flagged. Because no
        /// built-in id is passed, the applier must later find the parameter by name and current
        /// value.
        /// </summary>
        private static void AddWritableParameterUiInfos(Autodesk.Revit.DB.Element element, string category, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            foreach (Autodesk.Revit.DB.Parameter parameter in element.Parameters)
            {
                // A parameter already listed by its built-in id (a room's name or number) is left
                // out: its second row would find the value changed by the first and fail.
                Autodesk.Revit.DB.InternalDefinition definition = parameter.Definition as Autodesk.Revit.DB.InternalDefinition;
                if (definition != null && addedUiInfoKeys.Contains(CYSAREX.RevitIdUtils.ValueText(element.Id) + UiStrings.KeySeparator() + definition.BuiltInParameter))
                    continue;
                AddParameterUiInfo(element, parameter, category, GetParameterName(parameter), UiStrings.ParameterValues(), null, uiInfos, addedUiInfoKeys);
            }
        }

        /// <summary>
        /// Only String storage is considered, so numeric, id and integer parameters never produce
        /// rows.
        /// </summary>
        private static void AddParameterUiInfo(Autodesk.Revit.DB.Element element, Autodesk.Revit.DB.Parameter parameter, string category, string parameterName, string operation, Autodesk.Revit.DB.BuiltInParameter? builtInParameter, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            if (parameter == null || parameter.StorageType != Autodesk.Revit.DB.StorageType.String)
                return;

            string original = parameter.AsString();
            if (!TranslationService.IsTranslatableText(original))
                return;

            TranslationItem info = new TranslationItem();
            info.ElementId = element.Id;
            info.Category = category;
            info.Original = original;
            info.Operation = operation;
            info.ParameterName = parameterName;
            info.BuiltInParameter = builtInParameter;
            // Read-only parameters stay in the list so the report can show them, but with Apply
            // false and ReadOnly status TranslateEntries skips them and the applier counts them as
            // skipped.
            if (parameter.IsReadOnly)
            {
                info.Status = UiStrings.SkippedStatus();
                info.StatusCode = ItemStatus.ReadOnly;
                info.Apply = false;
                info.Detail = UiStrings.ReadOnlyParameterDetail();
            }
            AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
        }

        /// <summary>
        /// Tag text is not edited directly; instead the string parameters of each element the tag
        /// points at are listed under TagValues. When no tagged ids are found, one NotSupported
        /// placeholder row with empty text is added. It bypasses IsTranslatableText because it is
        /// built with CreateUiInfo.
        /// </summary>
        private static void AddTagUiInfos(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.IndependentTag tag, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            List<Autodesk.Revit.DB.ElementId> taggedIds = GetTaggedLocalElementIds(tag);
            if (taggedIds.Count == 0)
            {
                TranslationItem info = CreateUiInfo(tag, UiStrings.Tags(), string.Empty, UiStrings.SkippedStatus(), UiStrings.TagNotSupportedDetail());
                AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
                return;
            }

            foreach (Autodesk.Revit.DB.ElementId elementId in taggedIds)
            {
                Autodesk.Revit.DB.Element taggedElement = doc.GetElement(elementId);
                if (taggedElement != null)
                    AddWritableParameterUiInfos(taggedElement, UiStrings.TagValues(), uiInfos, addedUiInfoKeys);
            }
        }

        /// <summary>
        /// Looks up a parameterless method on the tag's runtime type by name through reflection,
        /// using the name stored in UiStrings. If the method is missing, returns something other
        /// than an ElementId sequence, or throws, the result is an empty list, which the caller
        /// turns into the NotSupported row.
        /// </summary>
        private static List<Autodesk.Revit.DB.ElementId> GetTaggedLocalElementIds(Autodesk.Revit.DB.IndependentTag tag)
        {
            List<Autodesk.Revit.DB.ElementId> ids = new List<Autodesk.Revit.DB.ElementId>();
            try
            {
                System.Reflection.MethodInfo method = tag.GetType().GetMethod(UiStrings.TaggedElementIdsMethodName(), System.Type.EmptyTypes);
                if (method != null)
                {
                    object result = method.Invoke(tag, null);
                    IEnumerable<Autodesk.Revit.DB.ElementId> enumerable = result as IEnumerable<Autodesk.Revit.DB.ElementId>;
                    if (enumerable != null)
                        ids.AddRange(enumerable);
                }
            }
            catch
            {
            }
            // Removes repeated ids using ElementIdComparer, so an element tagged several times by
            // the same tag is processed once.
            return ids.Distinct(new ElementIdComparer()).ToList();
        }

        /// <summary>
        /// Adds one NotSupported report row per family in the document; no family parameter values
        /// are read.
        /// </summary>
        private static void AddAdvancedFamilyParameterUiInfos(Autodesk.Revit.DB.Document doc, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            foreach (Autodesk.Revit.DB.Family family in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Family)).Cast<Autodesk.Revit.DB.Family>())
            {
                TranslationItem info = CreateUiInfo(family, UiStrings.FamilyParameters(), family.Name, UiStrings.SkippedStatus(), UiStrings.FamilyParameterNotSupportedDetail());
                // Its own operation keeps its key apart from the family-name row of the same family.
                info.Operation = UiStrings.FamilyParameters();
                AddUiInfoIfNeeded(info, uiInfos, addedUiInfoKeys);
            }
        }

        /// <summary>
        /// Builds a row that is never applied: Translation equals Original, so the report shows the
        /// text unchanged. StatusCode becomes Failed only when the status text equals ErrorStatus;
        /// the shown callers pass SkippedStatus, which gives NotSupported. A null element gives
        /// InvalidElementId.
        /// </summary>
        private static TranslationItem CreateUiInfo(Autodesk.Revit.DB.Element element, string category, string original, string status, string detail)
        {
            return new TranslationItem
            {
                ElementId = element == null ? Autodesk.Revit.DB.ElementId.InvalidElementId : element.Id,
                Category = category,
                Original = original,
                Translation = original,
                Status = status,
                StatusCode = status == UiStrings.ErrorStatus() ? ItemStatus.Failed : ItemStatus.NotSupported,
                Apply = false,
                Detail = detail
            };
        }

        private static void AddUiInfoIfNeeded(TranslationItem info, List<TranslationItem> uiInfos, HashSet<string> addedUiInfoKeys)
        {
            if (info == null)
                return;

            // Null parts concatenate as empty strings. Category is not part of the key, so the
            // same text found by two passes under different labels is kept once, under the label
            // of whichever pass ran first.
            string key = info.ElementIdText + UiStrings.KeySeparator() + info.Operation + UiStrings.KeySeparator() + info.ParameterName + UiStrings.KeySeparator() + info.Original;
            if (addedUiInfoKeys.Contains(key))
                return;

            addedUiInfoKeys.Add(key);
            uiInfos.Add(info);
            // A row listed by its built-in id also marks that parameter as listed for its element.
            if (info.BuiltInParameter != null)
                addedUiInfoKeys.Add(info.ElementIdText + UiStrings.KeySeparator() + info.BuiltInParameter);
        }

        /// <summary>
        /// Reading Definition can fail on some parameters; any exception, or a missing definition,
        /// falls back to the generic ParameterValues label.
        /// </summary>
        private static string GetParameterName(Autodesk.Revit.DB.Parameter parameter)
        {
            try
            {
                return parameter.Definition == null ? UiStrings.ParameterValues() : parameter.Definition.Name;
            }
            catch
            {
                return UiStrings.ParameterValues();
            }
        }

        /// <summary>
        /// Matches on the exact runtime type full name against three stored names, so derived types
        /// with other names are not treated as rooms or spaces.
        /// </summary>
        private static bool IsRoomOrSpace(Autodesk.Revit.DB.Element element)
        {
            string typeName = element.GetType().FullName;
            return typeName == UiStrings.RoomTypeName() || typeName == UiStrings.SpaceTypeName() || typeName == UiStrings.MepSpaceTypeName();
        }

        private static bool IsAnnotation(Autodesk.Revit.DB.Element element)
        {
            // Elements without a category are never treated as annotation.
            return element.Category != null && element.Category.CategoryType == Autodesk.Revit.DB.CategoryType.Annotation;
        }

    }
}
