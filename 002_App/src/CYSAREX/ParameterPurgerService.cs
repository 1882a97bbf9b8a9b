/*
 * Gathers the user-defined parameters of a Revit document into ParameterPurgeItem rows, then
 * removes a chosen subset of them. CollectPurgeItems branches on the kind of document. A family
 * reads FamilyManager.Parameters, while a project reads the binding map first and then adds
 * ParameterElements whose names the map did not already supply. The label helpers call API methods
 * through reflection, fall back to older properties, and return a fixed placeholder when both
 * fail. PurgeParameters takes items built by the collectors, must run while no other transaction
 * is open, and records each outcome in a ParameterPurgeResult rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    public static class ParameterPurgerService
    {
        /// <summary>
        /// Tries GetGroupTypeId and LabelUtils.GetLabelForGroup first, then the ParameterGroup
        /// enum. Every step sits in a try block, so the only results are a label or the
        /// unknown-group placeholder, never an exception.
        /// </summary>
        public static string GetGroupLabel(Definition definition)
        {
            if (definition == null) return "未知分組";

            try
            {
                // 使用動態查找方法，支持新舊版本 Revit API
                // 首先嘗試獲取 ForgeTypeId (Revit 2022+)
                var groupTypeIdMethod = definition.GetType().GetMethod("GetGroupTypeId");
                // GetMethod returns null when the loaded API has no such method, so this path is
                // skipped without binding to the method at compile time.
                if (groupTypeIdMethod != null)
                {
                    var forgeId = groupTypeIdMethod.Invoke(definition, null);
                    if (forgeId != null)
                    {
                        // 使用反射調用新版本 API
                        var labelUtilsMethod = typeof(LabelUtils).GetMethod("GetLabelForGroup", new[] { forgeId.GetType() });
                        if (labelUtilsMethod != null)
                        {
                            var result = labelUtilsMethod.Invoke(null, new[] { forgeId }) as string;
                            // A null or empty label falls through to the enum path instead of
                            // being shown.
                            if (!string.IsNullOrEmpty(result)) return result;
                        }
                    }
                }
            }
            catch { }

            // Any exception on this path, including one from reading ParameterGroup itself, ends
            // at the placeholder below.
            try
            {
                // 備用方案：使用舊版本 API (Revit 2021及之前)
                var groupEnum = definition.ParameterGroup;
                // An INVALID group skips both label methods and yields the placeholder.
                if (groupEnum != BuiltInParameterGroup.INVALID)
                {
                    // 方法1：嘗試直接獲取標籤
                    try
                    {
                        return LabelUtils.GetLabelFor(groupEnum);
                    }
                    catch
                    {
                        // 方法2：清理字符串並格式化
                        var raw = groupEnum.ToString();
                        // Example: if GetLabelFor throws for an enum named PG_IDENTITY_DATA, the
                        // prefix is stripped and the underscores are replaced, giving "IDENTITY
                        // DATA".
                        if (raw.StartsWith("PG_")) raw = raw.Substring(3);
                        return raw.Replace("_", " ");
                    }
                }
            }
            catch { }

            return "未知分組";
        }

        /// <summary>
        /// Uses the same two stages as GetGroupLabel: GetDataType with LabelUtils.GetLabelForSpec,
        /// then the ParameterType property, and finally a fixed placeholder.
        /// </summary>
        public static string GetDataTypeLabel(Definition definition)
        {
            if (definition == null) return "未知類型";

            try
            {
                // 新版本 Revit 使用 GetDataType() 返回 ForgeTypeId
                var dataTypeMethod = definition.GetType().GetMethod("GetDataType");
                if (dataTypeMethod != null)
                {
                    var forgeTypeId = dataTypeMethod.Invoke(definition, null);
                    if (forgeTypeId != null)
                    {
                        // 使用反射調用 LabelUtils.GetLabelForSpec
                        var labelMethod = typeof(LabelUtils).GetMethod("GetLabelForSpec", new[] { forgeTypeId.GetType() });
                        if (labelMethod != null)
                        {
                            var result = labelMethod.Invoke(null, new[] { forgeTypeId }) as string;
                            if (!string.IsNullOrEmpty(result)) return result;
                        }
                    }
                }
            }
            catch { }

            try
            {
                // 備用方案：使用舊版本的 ParameterType 屬性
                var paramTypeProperty = definition.GetType().GetProperty("ParameterType");
                if (paramTypeProperty != null)
                {
                    var paramType = paramTypeProperty.GetValue(definition, null);
                    if (paramType != null)
                    {
                        // Enum ToString gives the identifier name, not a localized label.
                        return paramType.ToString();
                    }
                }
            }
            catch { }

            return "未知類型";
        }

        /// <summary>
        /// A parameter counts as built-in when its InternalDefinition carries a BuiltInParameter
        /// other than INVALID, or when its id is negative. Null input returns false.
        /// </summary>
        public static bool IsBuiltIn(FamilyParameter fParam)
        {
            if (fParam == null || fParam.Definition == null) return false;

            try
            {
                var internalDef = fParam.Definition as InternalDefinition;
                if (internalDef != null && internalDef.BuiltInParameter != BuiltInParameter.INVALID) 
                    return true;
            }
            catch { }

            try
            {
                if (fParam.Id != null) 
                {
                    // Revit gives built-in parameters negative ElementIds, so a value below zero
                    // is treated as built-in here.
                    if (fParam.Id.IntegerValue < 0) return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// A null document returns an empty list. In a project, bindings are collected before
        /// orphans because the orphan pass skips every name already listed.
        /// </summary>
        public static List<ParameterPurgeItem> CollectPurgeItems(Document doc)
        {
            var results = new List<ParameterPurgeItem>();
            if (doc == null) return results;

            if (doc.IsFamilyDocument)
                CollectFamilyParameters(doc, results);
            else
            {
                CollectProjectBindings(doc, results);
                CollectOrphanParameterElements(doc, results);
            }

            // The sort uses the default string comparer, so ordering by group label and then by
            // name follows the current culture.
            return results.OrderBy(p => p.GroupName).ThenBy(p => p.Name).ToList();
        }

        /// <summary>
        /// Every family parameter becomes an item, including built-in ones. Built-ins are kept but
        /// marked non-deletable, so PurgeParameters skips them.
        /// </summary>
        private static void CollectFamilyParameters(Document doc, List<ParameterPurgeItem> results)
        {
            var familyManager = doc.FamilyManager;
            if (familyManager == null) return;

            foreach (FamilyParameter fParam in familyManager.Parameters)
            {
                if (fParam == null || fParam.Definition == null) continue;

                bool isBuiltIn = IsBuiltIn(fParam);
                bool isShared = fParam.IsShared;
                bool isInstance = fParam.IsInstance;

                string groupName = "未知分組";
                try { groupName = GetGroupLabel(fParam.Definition); } catch { }

                var item = new ParameterPurgeItem
                {
                    Name = fParam.Definition.Name,
                    GroupName = groupName,
                    BindingScope = isInstance
                        ? ParameterBindingScope.Instance
                        : ParameterBindingScope.Type,
                    TypeKind = isShared ? ParameterTypeKind.Shared : ParameterTypeKind.Family,
                    DataTypeLabel = GetDataTypeLabel(fParam.Definition),
                    BoundCategoriesDisplay = "Family Parameter ("
                        + (isInstance ? "Instance" : "Type")
                        + ")",
                    FamilyParam = fParam,
                    Definition = fParam.Definition,
                    IsBuiltIn = isBuiltIn,
                    IsDeletable = !isBuiltIn
                };

                results.Add(item);
            }
        }

        /// <summary>
        /// First builds a case-insensitive map from name to ParameterElement id. It then emits one
        /// item per definition in the binding map, attaching the id so that a purge can delete the
        /// element as well as unbind it.
        /// </summary>
        private static void CollectProjectBindings(Document doc, List<ParameterPurgeItem> results)
        {
            var elementIdsByName = new Dictionary<string, ElementId>(StringComparer.OrdinalIgnoreCase);
            // If collection throws partway, the map keeps what it has, and later items simply lack
            // an element id.
            try
            {
                FilteredElementCollector elementCollector = new FilteredElementCollector(doc)
                    .OfClass(typeof(ParameterElement));

                foreach (ParameterElement pe in elementCollector)
                {
                    if (pe == null) continue;
                    Definition peDefinition = pe.GetDefinition();
                    if (peDefinition == null || string.IsNullOrEmpty(peDefinition.Name)) continue;
                    // The first element wins, so "Width" and "width" both map to whichever element
                    // the collector returned first.
                    if (elementIdsByName.ContainsKey(peDefinition.Name)) continue;
                    elementIdsByName[peDefinition.Name] = pe.Id;
                }
            }
            catch { }

            BindingMap bindings = doc.ParameterBindings;
            if (bindings == null) return;

            DefinitionBindingMapIterator iterator = bindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;
                // A non-ElementBinding value becomes null here. It is then reported with Type
                // scope and no categories.
                ElementBinding binding = iterator.Current as ElementBinding;
                if (definition == null) continue;

                string paramName = definition.Name;
                if (string.IsNullOrEmpty(paramName)) continue;

                bool isInstanceBinding = binding is InstanceBinding;
                // Only ExternalDefinition counts as shared; every other definition is reported as
                // Project.
                bool isShared = definition is ExternalDefinition;

                List<string> catNames = new List<string>();
                if (binding != null && binding.Categories != null)
                {
                    foreach (Category cat in binding.Categories)
                    {
                        if (cat == null || string.IsNullOrEmpty(cat.Name)) continue;
                        catNames.Add(cat.Name);
                    }
                }

                string categoriesDisplay;
                // Example: two categories A and B show as "A, B", while five categories show the
                // first three names followed by the count 5.
                if (catNames.Count == 0)
                    categoriesDisplay = "(無對應類別)";
                else if (catNames.Count <= 3)
                    categoriesDisplay = string.Join(", ", catNames);
                else
                    categoriesDisplay = string.Format("{0}、{1}、{2} 等 {3} 個類別",
                        catNames[0], catNames[1], catNames[2], catNames.Count);

                // The bound definition's own element id comes first, since two parameter elements
                // can share a name. Otherwise the name is looked up; when no element matched,
                // TryGetValue leaves the id null, and PurgeParameters then skips the element
                // deletion for this item.
                ElementId parameterElementId = (definition as InternalDefinition)?.Id;
                if (parameterElementId == null || parameterElementId == ElementId.InvalidElementId)
                    elementIdsByName.TryGetValue(paramName, out parameterElementId);

                var item = new ParameterPurgeItem
                {
                    Name = paramName,
                    GroupName = GetGroupLabel(definition),
                    BindingScope = isInstanceBinding
                        ? ParameterBindingScope.Instance
                        : ParameterBindingScope.Type,
                    TypeKind = isShared ? ParameterTypeKind.Shared : ParameterTypeKind.Project,
                    DataTypeLabel = GetDataTypeLabel(definition),
                    BoundCategories = catNames,
                    BoundCategoriesDisplay = categoriesDisplay,
                    Definition = definition,
                    ParameterElementId = parameterElementId,
                    IsBuiltIn = false,
                    IsDeletable = true
                };

                results.Add(item);
            }
        }

        /// <summary>
        /// Adds ParameterElements that the binding pass did not list, such as unbound or global
        /// parameters, and marks each one deletable.
        /// </summary>
        private static void CollectOrphanParameterElements(Document doc, List<ParameterPurgeItem> results)
        {
            // Seeded with names already collected and compared case-insensitively, so a bound
            // parameter is never listed twice.
            var seenNames = new HashSet<string>(
                results.Select(r => r.Name), StringComparer.OrdinalIgnoreCase);

            // An exception stops the scan but keeps the items added so far.
            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc)
                    .OfClass(typeof(ParameterElement));

                foreach (ParameterElement pe in collector)
                {
                    if (pe == null) continue;

                    Definition definition = pe.GetDefinition();
                    if (definition == null) continue;
                    if (string.IsNullOrEmpty(definition.Name)) continue;
                    if (seenNames.Contains(definition.Name)) continue;
                    // Recording each name also removes duplicates among the elements themselves.
                    seenNames.Add(definition.Name);

                    bool isShared = pe is SharedParameterElement || definition is ExternalDefinition;
                    // Global parameters are detected by a substring of the runtime type name, not
                    // by a type check.
                    bool isGlobal = pe.GetType().Name.Contains("GlobalParameter");

                    string scopeDescription;
                    // Precedence is global, then shared, then plain, and the same order decides
                    // TypeKind below.
                    if (isGlobal) scopeDescription = "(全域參數，無類別屬性)";
                    else if (isShared) scopeDescription = "(孤兒共用參數，尚未綁定任何類別)";
                    else scopeDescription = "(孤兒參數，尚未綁定任何類別)";

                    var item = new ParameterPurgeItem
                    {
                        Name = definition.Name,
                        GroupName = GetGroupLabel(definition),
                        BindingScope = isGlobal
                            ? ParameterBindingScope.Global
                            : ParameterBindingScope.Type,
                        TypeKind = isGlobal
                            ? ParameterTypeKind.Global
                            : isShared ? ParameterTypeKind.Shared : ParameterTypeKind.Project,
                        DataTypeLabel = GetDataTypeLabel(definition),
                        BoundCategoriesDisplay = scopeDescription,
                        Definition = definition,
                        ParameterElementId = pe.Id,
                        IsBuiltIn = false,
                        IsDeletable = true
                    };

                    results.Add(item);
                }
            }
            catch { }
        }

        /// <summary>
        /// For each item, exactly one of DeletedCount or FailedCount is incremented. A family is
        /// changed in one transaction. A project uses a transaction inside a group that is
        /// assimilated, so either way the user sees a single undo step.
        /// </summary>
        public static ParameterPurgeResult PurgeParameters(Document doc, List<ParameterPurgeItem> toDelete)
        {
            ParameterPurgeResult result = new ParameterPurgeResult();
            if (doc == null || toDelete == null || toDelete.Count == 0) return result;

            result.TotalSelected = toDelete.Count;

            if (doc.IsFamilyDocument)
            {
                using (Transaction tx = new Transaction(doc, "CYSAREX - 清理族群參數"))
                {
                    tx.Start();

                    FamilyManager familyManager = doc.FamilyManager;

                    foreach (ParameterPurgeItem item in toDelete)
                    {
                        // These flags come from the collectors, and a skipped built-in is counted
                        // as a failure with a message.
                        if (!item.IsDeletable || item.IsBuiltIn)
                        {
                            result.FailedCount++;
                            result.ErrorMessages.Add("跳過系統內建參數：" + item.Name);
                            continue;
                        }

                        try
                        {
                            FamilyParameter targetParam = null;
                            // Finds the parameter again in the live FamilyManager by
                            // case-insensitive name instead of using the stored FamilyParam, and
                            // removes the first match.
                            foreach (FamilyParameter fp in familyManager.Parameters)
                            {
                                if (fp != null && fp.Definition != null &&
                                    string.Equals(fp.Definition.Name, item.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    targetParam = fp;
                                    break;
                                }
                            }

                            if (targetParam != null)
                            {
                                familyManager.RemoveParameter(targetParam);
                                result.DeletedCount++;
                                result.DeletedNames.Add(item.Name);
                            }
                            else
                            {
                                result.FailedCount++;
                                result.ErrorMessages.Add("找不到對應的 FamilyParameter：" + item.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            result.FailedCount++;
                            result.ErrorMessages.Add(string.Format("刪除 {0} 失敗：{1}", item.Name, ex.Message));
                        }
                    }

                    // Commits even when some removals failed, so the successful ones are kept.
                    tx.Commit();
                }
            }
            else
            {
                using (TransactionGroup tg = new TransactionGroup(doc, "CYSAREX - 清理專案參數"))
                {
                    tg.Start();

                    using (Transaction tx = new Transaction(doc, "批次解除綁定與刪除孤兒參數"))
                    {
                        // The preprocessor must be attached before Start for it to apply to this
                        // transaction's commit.
                        FailureHandlingOptions options = tx.GetFailureHandlingOptions();
                        options.SetFailuresPreprocessor(new WarningSuppressor());
                        tx.SetFailureHandlingOptions(options);

                        tx.Start();

                        BindingMap bindings = doc.ParameterBindings;

                        foreach (ParameterPurgeItem item in toDelete)
                        {
                            if (!item.IsDeletable || item.IsBuiltIn)
                            {
                                result.FailedCount++;
                                result.ErrorMessages.Add("跳過系統內建參數：" + item.Name);
                                continue;
                            }

                            // Unbinding and element deletion are both attempted, and the item
                            // counts as removed if either succeeds.
                            bool unbindSucceeded = false;
                            bool elementDeleted = false;

                            try
                            {
                                // Contains guards Remove for items with no binding, such as
                                // orphans, whose only step is the element deletion below.
                                if (bindings != null && item.Definition != null && bindings.Contains(item.Definition))
                                {
                                    bindings.Remove(item.Definition);
                                    unbindSucceeded = true;
                                }
                            }
                            catch { }

                            try
                            {
                                if (item.ParameterElementId != null &&
                                    item.ParameterElementId != ElementId.InvalidElementId)
                                {
                                    doc.Delete(item.ParameterElementId);
                                    elementDeleted = true;
                                }
                            }
                            catch { }

                            // Runs only when both steps failed. It scans the current map for a key
                            // with the same name, ignoring case, and unbinds the first match.
                            if (!unbindSucceeded && !elementDeleted && bindings != null)
                            {
                                try
                                {
                                    DefinitionBindingMapIterator it = bindings.ForwardIterator();
                                    Definition foundDef = null;
                                    while (it.MoveNext())
                                    {
                                        if (it.Key != null && string.Equals(it.Key.Name, item.Name, StringComparison.OrdinalIgnoreCase))
                                        {
                                            foundDef = it.Key;
                                            // The loop breaks before Remove is called, so the map
                                            // is never changed while the iterator is walking it.
                                            break;
                                        }
                                    }
                                    if (foundDef != null)
                                    {
                                        bindings.Remove(foundDef);
                                        unbindSucceeded = true;
                                    }
                                }
                                catch { }
                            }

                            if (unbindSucceeded || elementDeleted)
                            {
                                result.DeletedCount++;
                                result.DeletedNames.Add(item.Name);
                            }
                            else
                            {
                                result.FailedCount++;
                                result.ErrorMessages.Add("無法定位或解除綁定該參數：" + item.Name);
                            }
                        }

                        tx.Commit();
                    }

                    // Assimilate merges the inner transaction into one undo entry that carries the
                    // group's name.
                    tg.Assimilate();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes every warning-severity failure so the commit goes ahead without warning prompts.
        /// Errors are left untouched, and Continue is always returned.
        /// </summary>
        private class WarningSuppressor : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                var failures = failuresAccessor.GetFailureMessages();
                if (failures == null || failures.Count == 0) return FailureProcessingResult.Continue;

                foreach (var failure in failures)
                {
                    if (failure.GetSeverity() == FailureSeverity.Warning)
                    {
                        failuresAccessor.DeleteWarning(failure);
                    }
                }
                return FailureProcessingResult.Continue;
            }
        }
    }
}
