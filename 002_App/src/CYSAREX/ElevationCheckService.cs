/*
 * Colours model elements in the active view by a chosen base or top height, and removes that
 * colouring again. ApplyElevationOverrides first makes sure a project parameter exists. It then
 * asks TryGetFaceType which face of each element to measure and gets a height from
 * GetElementElevation. GroupIntoClusters merges heights that lie within 2 cm, and each cluster's
 * text is written into the parameter and gets one view filter plus direct element overrides.
 * ClearElevationOverrides detaches the prefixed filters and resets element overrides. The
 * parameter must be bound before it is written, and filters reach elements only through that
 * stored text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    public static class ElevationCheckService
    {
        /// <summary>
        /// Name of the project parameter that holds each element's cluster height text. The view
        /// filter rules compare against it, and EnsureElevationParameter and FindParameterIdByName
        /// look it up ignoring case.
        /// </summary>
        public const string ElevationParameterName = "SMOB_Elevation_Value";
        /// <summary>
        /// Solids at or below this volume are skipped, so empty solids in the geometry add no
        /// heights.
        /// </summary>
        private const double VolumeTolerance = 1e-6;
        /// <summary>
        /// A height joins a cluster when it is within this many metres of that cluster's first
        /// height; see GroupIntoClusters.
        /// </summary>
        private const double ClusterToleranceMeters = 0.02;

        /// <summary>
        /// Cast to BuiltInCategory in GetElevationCategories and compared as a long in the category
        /// tests, so both places depend on this one value.
        /// </summary>
        private const long SlabLikeCategoryId = -2001392L;
        /// <summary>
        /// These raw parameter ids are read through get_Parameter in GetElementElevation and
        /// NeedsElevationOffset. A missing parameter yields null there, and that source is skipped.
        /// </summary>
        private const BuiltInParameter SlabLevelParameter = (BuiltInParameter)(-1001952);
        private const BuiltInParameter SlabLevelOffsetParameter = (BuiltInParameter)(-1001951);
        private const BuiltInParameter StartLevelOffsetParameter = (BuiltInParameter)(-1001571);
        private const BuiltInParameter EndLevelOffsetParameter = (BuiltInParameter)(-1001572);
        private const BuiltInParameter VerticalOffsetParameter = (BuiltInParameter)(-1152365);

        /// <summary>
        /// Runs the whole colouring pass on the active view. Returns Cancelled when there is no
        /// document or view or the view disallows overrides, Failed with the exception text in
        /// message, and otherwise Succeeded. Elements are collected from the whole document, not
        /// just the view. Per-element and per-filter failures are swallowed, so one bad element
        /// does not stop the pass.
        /// </summary>
        public static Result ApplyElevationOverrides(UIDocument uidoc, ElevationCheckMode mode, ref string message)
        {
            // Checked first, so no transaction is ever started without a document and an active
            // view.
            if (uidoc == null || uidoc.Document == null || uidoc.ActiveView == null)
            {
                message = Resources.UiStrings.MsgNoActiveDocumentView;
                return Result.Cancelled;
            }

            Document doc = uidoc.Document;
            View view = uidoc.ActiveView;
            // Views that disallow graphics overrides are stopped with a dialog before any change
            // is made to the document.
            if (!view.AreGraphicsOverridesAllowed())
            {
                TaskDialog.Show(Resources.UiStrings.TitleCYSAREX, Resources.UiStrings.MsgElevationTemplateBlocked);
                return Result.Cancelled;
            }

            string prefix = ElevationModeLabel(mode);
            // Filter names are this prefix, the mode label, a separator and the cluster text.
            // Removal matches only the leading ElevationFilterWhyPrefix, so filters from every
            // mode are cleared on the next run.
            string baseFilterName = Resources.UiStrings.ElevationFilterWhyPrefix + prefix + Resources.UiStrings.ElevationFilterWhySeparator;

            try
            {
                List<BuiltInCategory> elevationCategories = GetElevationCategories();
                
                // Cache das categorias
                CategorySet catSet = new CategorySet();
                List<ElementId> categoryIds = new List<ElementId>();
                // Categories the document cannot resolve are skipped, so catSet and categoryIds
                // may be shorter than the category list. An empty categoryIds later prevents any
                // filter from being created.
                foreach (var catBic in elevationCategories)
                {
                    try
                    {
                        Category cat = RevitCategoryUtils.GetCategory(doc, catBic);
                        if (cat != null)
                        {
                            catSet.Insert(cat);
                            categoryIds.Add(cat.Id);
                        }
                    }
                    catch { }
                }

                // The binding is committed in its own transaction before anything is read or
                // written, so that LookupParameter and FindParameterIdByName can find the
                // parameter afterwards.
                using (Transaction transInit = new Transaction(doc, Resources.UiStrings.TxnElevationEnsureParameter))
                {
                    transInit.Start();
                    EnsureElevationParameter(doc.Application, doc, catSet);
                    transInit.Commit();
                }

                // Coleta de dados em lote (Filtro de Multicategoria)
                ElementMulticategoryFilter multicatFilter = new ElementMulticategoryFilter(elevationCategories);
                // Collects instances (not types) of the listed categories across the whole
                // document; ClearElevationOverrides limits its own collector to the view instead.
                var collection = new FilteredElementCollector(doc)
                    .WherePasses(multicatFilter)
                    .WhereElementIsNotElementType()
                    .ToElements();

                // Obter o preenchimento Sólido como alvo de projeção (se houver)
                ElementId solidFillPatternId = FindSolidFillPatternId(doc);

                // 1. Coletar Dados em Memória Buffer (Diferido)
                List<ElementElevationData> elementsData = new List<ElementElevationData>();

                // Elements whose category takes no part in this mode are left out entirely and get
                // neither a parameter value nor an override.
                foreach (var element in collection)
                {
                    // Verificar se o elemento tem elevação aplicável de acordo com o modo
                    if (!TryGetFaceType(element, mode, out FaceElevationType elevationType))
                    {
                        continue;
                    }

                    // The height is in internal feet. An element with no usable geometry,
                    // parameters or bounding box gets 0.0 and so lands in the cluster at 0 m.
                    double extremeFt = GetElementElevation(element, view, elevationType);
                    // Converted to metres and rounded to three decimals, e.g. 10 ft gives 3.048 m.
                    // Clustering and the stored text both use this rounded value.
                    double extremeMeters = System.Math.Round(extremeFt * 0.3048, 3);

                    elementsData.Add(new ElementElevationData
                    {
                        ElementId = element.Id,
                        ElevationFeet = extremeFt,
                        ElevationMeters = extremeMeters
                    });
                }

                // 2. Agrupar em Clusters
                List<ElevationCluster> clusters = GroupIntoClusters(elementsData, mode);

                // The group wraps the parameter and filter transactions so that they can be merged
                // at the end.
                using (TransactionGroup tg = new TransactionGroup(doc, Resources.UiStrings.TxnElevationStepPrefix + prefix + Resources.UiStrings.TxnElevationStepApply))
                {
                    tg.Start();

                    // 3. Atualizar parâmetros SMOB_Elevation_Value
                    using (Transaction tParam = new Transaction(doc, Resources.UiStrings.TxnElevationSaveParameter))
                    {
                        tParam.Start();

                        // Every member receives its cluster's text, not its own height, so
                        // elements up to 2 cm apart share one value and one filter.
                        foreach (var cluster in clusters)
                        {
                            foreach (var elId in cluster.ElementIds)
                            {
                                Element el = doc.GetElement(elId);
                                if (el != null)
                                {
                                    Parameter param = el.LookupParameter(ElevationParameterName);
                                    // Elements without the parameter, or with it read-only, are
                                    // skipped silently; they still get direct overrides below.
                                    if (param != null && !param.IsReadOnly)
                                    {
                                        param.Set(cluster.ElevationString);
                                    }
                                }
                            }
                        }

                        tParam.Commit();
                    }

                    // 4. Limpar filtros SMOB antigos da vista ativa
                    using (Transaction tFilters = new Transaction(doc, Resources.UiStrings.TxnElevationClearOldFilters))
                    {
                        tFilters.Start();

                        // Remover filtros anteriores criados pelo CYSAREX, para não acumular milhares de filtros inúteis
                        var viewFilters = view.GetFilters();
                        // Only the link between filter and view is removed. The
                        // ParameterFilterElement stays in the document and is found again by name
                        // when a cluster with the same text recurs.
                        foreach (var fid in viewFilters)
                        {
                            Element filterEl = doc.GetElement(fid);
                            if (filterEl != null && filterEl.Name.StartsWith(Resources.UiStrings.ElevationFilterWhyPrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                view.RemoveFilter(fid);
                            }
                        }

                        // Looked up after the binding commit. When it is InvalidElementId no new
                        // filters are created, but existing filters with a matching name are still
                        // applied.
                        ElementId paramId = FindParameterIdByName(doc, ElevationParameterName);

                        // 5. Criar e aplicar os filtros por cluster
                        foreach (var cluster in clusters)
                        {
                            // The name depends only on the mode label and the cluster text, so two
                            // runs in the same mode with the same heights resolve to the same
                            // filters.
                            string filterName = baseFilterName + cluster.ElevationString;
                            Color c = cluster.Color;

                            // Reuses any filter already in the document with this name, ignoring
                            // case. A reused filter keeps whatever rule and categories it was
                            // created with.
                            ParameterFilterElement filter = new FilteredElementCollector(doc)
                                .OfClass(typeof(ParameterFilterElement))
                                .Cast<ParameterFilterElement>()
                                .FirstOrDefault(f => string.Equals(f.Name, filterName, StringComparison.OrdinalIgnoreCase));

                            // Creation needs the parameter id and at least one category. If Create
                            // or the rule setup throws, a filter already created is deleted, so no
                            // rule-less filter stays to be reused by name, filter is reset to null
                            // and the cluster is coloured only through element overrides.
                            if (filter == null && paramId != ElementId.InvalidElementId && categoryIds.Count > 0)
                            {
                                try
                                {
                                    filter = ParameterFilterElement.Create(doc, filterName, categoryIds);
                                    // Equality rule on the stored text; the last argument makes
                                    // the comparison case-sensitive, so only parameters written
                                    // with exactly this cluster string match.
                                    FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(paramId, cluster.ElevationString, true);
                                    ElementParameterFilter epf = new ElementParameterFilter(rule);
                                    filter.SetElementFilter(epf);
                                }
                                catch
                                {
                                    if (filter != null) doc.Delete(filter.Id);
                                    filter = null;
                                }
                            }

                            ElementId filterId = filter != null ? filter.Id : ElementId.InvalidElementId;

                            OverrideGraphicSettings ogs = new OverrideGraphicSettings();
                            // Surface and cut foregrounds get the same colour. Without a solid
                            // fill pattern ogs stays empty, and the overrides below then carry no
                            // colour.
                            if (solidFillPatternId != ElementId.InvalidElementId)
                            {
                                ogs.SetSurfaceForegroundPatternId(solidFillPatternId);
                                ogs.SetSurfaceForegroundPatternColor(c);
                                ogs.SetCutForegroundPatternId(solidFillPatternId);
                                ogs.SetCutForegroundPatternColor(c);
                            }

                            // Aplica o filtro na vista ativa do Revit
                            if (filterId != ElementId.InvalidElementId)
                            {
                                // AddFilter runs only when the filter is not yet on the view, so
                                // it is never added twice. Overrides and visibility are set in
                                // either case.
                                try
                                {
                                    if (!view.IsFilterApplied(filterId))
                                        view.AddFilter(filterId);

                                    view.SetFilterOverrides(filterId, ogs);
                                    view.SetFilterVisibility(filterId, true);
                                }
                                catch { }
                            }

                            // Aplica como override direto de elemento para cada membro do cluster na view
                            foreach (ElementId elId in cluster.ElementIds)
                            {
                                // Each member also gets a direct override, so members are coloured
                                // even when no filter could be made. Elements the view cannot
                                // override are skipped by the empty catch.
                                try
                                {
                                    view.SetElementOverrides(elId, ogs);
                                }
                                catch { }
                            }
                        }

                        tFilters.Commit();
                    }
                    // Assimilate merges the committed parameter and filter transactions into a
                    // single undo step.
                    tg.Assimilate();
                }

                uidoc.RefreshActiveView();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Undoes the colouring on the active view in one transaction. Prefixed filters are
        /// detached, and every element of the supported categories visible in the view gets empty
        /// overrides. This resets any element override on those elements, not just ones set here.
        /// Parameter values and filter elements stay in the document.
        /// </summary>
        public static Result ClearElevationOverrides(UIDocument uidoc, ref string message)
        {
            if (uidoc == null || uidoc.Document == null || uidoc.ActiveView == null)
            {
                message = Resources.UiStrings.MsgNoActiveDocumentView;
                return Result.Cancelled;
            }

            Document doc = uidoc.Document;
            View view = uidoc.ActiveView;

            try
            {
                using (Transaction trans = new Transaction(doc, Resources.UiStrings.TxnElevationClearCheck))
                {
                    trans.Start();

                    var viewFilters = view.GetFilters();
                    List<ElementId> removeList = new List<ElementId>();
                    // Ids are gathered first and removed afterwards. Each removal is guarded on
                    // its own, so one failure does not stop the rest.
                    foreach (var fid in viewFilters)
                    {
                        Element filterEl = doc.GetElement(fid);
                        if (filterEl != null && filterEl.Name.StartsWith(Resources.UiStrings.ElevationFilterWhyPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            removeList.Add(fid);
                        }
                    }

                    foreach (var fid in removeList)
                    {
                        try { view.RemoveFilter(fid); } catch { }
                    }

                    // Limpar overrides diretos SMOB das categorias suportadas na vista
                    var elevationCategories = GetElevationCategories();
                    ElementMulticategoryFilter multicatFilter = new ElementMulticategoryFilter(elevationCategories);
                    // Passing view.Id limits the collector to elements visible in the active view.
                    var categoryElements = new FilteredElementCollector(doc, view.Id)
                        .WherePasses(multicatFilter)
                        .WhereElementIsNotElementType()
                        .ToElements();

                    OverrideGraphicSettings emptyOGS = new OverrideGraphicSettings();
                    foreach (var el in categoryElements)
                    {
                        try { view.SetElementOverrides(el.Id, emptyOGS); } catch { }
                    }

                    trans.Commit();
                }
                uidoc.RefreshActiveView();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Greedy grouping: elements are taken in ascending metre order, and each joins the first
        /// cluster whose anchor is within ClusterToleranceMeters; otherwise it starts a new cluster
        /// anchored at its own height. Anchors are the lowest member, so a cluster never reaches
        /// more than the tolerance above its anchor. Example: 3.000, 3.010 and 3.030 give a cluster
        /// at 3.000 holding the first two and another at 3.030. Cluster text is formatted from the
        /// anchor with the invariant culture.
        /// </summary>
        private static List<ElevationCluster> GroupIntoClusters(List<ElementElevationData> elementsData, ElevationCheckMode mode)
        {
            List<ElevationCluster> clusters = new List<ElevationCluster>();

            // Ordenar elementos pela elevação para otimizar clusterização
            var sortedElements = elementsData.OrderBy(e => e.ElevationMeters).ToList();

            foreach (var item in sortedElements)
            {
                var cluster = clusters.FirstOrDefault(c => System.Math.Abs(c.ElevationMeters - item.ElevationMeters) <= ClusterToleranceMeters);

                // The new cluster is anchored at the current height, which is the lowest it will
                // ever hold because the input is sorted.
                if (cluster == null)
                {
                    cluster = new ElevationCluster
                    {
                        ElevationMeters = item.ElevationMeters,
                        ElevationString = string.Format(CultureInfo.InvariantCulture, Resources.UiStrings.ElevationMetersStringFormat, item.ElevationMeters)
                    };
                    clusters.Add(cluster);
                }

                cluster.ElementIds.Add(item.ElementId);
            }

            // Ordenar clusters pela altura real
            clusters = clusters.OrderBy(c => c.ElevationMeters).ToList();

            // Distribuir cores em escala progressiva de cores exatas (máxima distinção)
            int numClusters = clusters.Count;
            for (int i = 0; i < numClusters; i++)
            {
                // Colours follow height order, so the lowest cluster always takes the first
                // palette entry.
                clusters[i].Color = GetDistinctColorGradient(i, numClusters, mode);
            }

            return clusters;
        }

        /// <summary>
        /// The first 20 indices use fixed hex colours from the resource palette. Later indices step
        /// the hue by 137.5 degrees, with fixed saturation and three alternating lightness levels.
        /// Example: index 20 gives hue 2750 mod 360 = 230 and lightness 0.48 + 2 × 0.08 = 0.64;
        /// index 21 gives hue 7.5 and lightness 0.48.
        /// </summary>
        private static Color GetDistinctColorGradient(int index, int total, ElevationCheckMode mode)
        {
            string[] softPalette = new string[]
            {
                Resources.UiStrings.ElevationPaletteSoft00, Resources.UiStrings.ElevationPaletteSoft01,
                Resources.UiStrings.ElevationPaletteSoft02, Resources.UiStrings.ElevationPaletteSoft03,
                Resources.UiStrings.ElevationPaletteSoft04, Resources.UiStrings.ElevationPaletteSoft05,
                Resources.UiStrings.ElevationPaletteSoft06, Resources.UiStrings.ElevationPaletteSoft07,
                Resources.UiStrings.ElevationPaletteSoft08, Resources.UiStrings.ElevationPaletteSoft09,
                Resources.UiStrings.ElevationPaletteSoft10, Resources.UiStrings.ElevationPaletteSoft11,
                Resources.UiStrings.ElevationPaletteSoft12, Resources.UiStrings.ElevationPaletteSoft13,
                Resources.UiStrings.ElevationPaletteSoft14, Resources.UiStrings.ElevationPaletteSoft15,
                Resources.UiStrings.ElevationPaletteSoft16, Resources.UiStrings.ElevationPaletteSoft17,
                Resources.UiStrings.ElevationPaletteSoft18, Resources.UiStrings.ElevationPaletteSoft19
            };

            // The palette length sets the cut-over point, so adding or removing resource entries
            // changes which index switches to computed colours.
            if (index < softPalette.Length)
            {
                return ParseHexColor(softPalette[index]);
            }
            else
            {
                double hue = (index * 137.5) % 360;
                double saturation = 0.85;
                double lightness = 0.48 + (index % 3) * 0.08;
                return HslToRgb(hue, saturation, lightness);
            }
        }

        /// <summary>
        /// Strips leading '#' characters and reads three two-digit hex pairs as red, green and
        /// blue; anything after the sixth character is ignored. A short or non-hex string throws
        /// inside and yields the fixed fallback (255, 100, 0).
        /// </summary>
        private static Color ParseHexColor(string hex)
        {
            try
            {
                hex = hex.TrimStart(new char[] { '#' });
                byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                return new Color(r, g, b);
            }
            catch
            {
                return new Color(255, 100, 0);
            }
        }

        /// <summary>
        /// HSL to RGB conversion, with h in degrees [0, 360) and s and l in [0, 1]. c is the
        /// chroma, x the middle component and m the shift added to all three channels. Example: h =
        /// 0, s = 1, l = 0.5 gives c = 1, x = 0, m = 0 and so (255, 0, 0).
        /// </summary>
        private static Color HslToRgb(double h, double s, double l)
        {
            double c = (1.0 - System.Math.Abs(2.0 * l - 1.0)) * s;
            double x = c * (1.0 - System.Math.Abs((h / 60.0 % 2.0) - 1.0));
            double m = l - c / 2.0;
            double r1 = 0, g1 = 0, b1 = 0;

            // Each 60-degree sector decides which channel gets c and which gets x; any h not
            // caught earlier falls to the last branch.
            if (h >= 0 && h < 60) { r1 = c; g1 = x; b1 = 0; }
            else if (h >= 60 && h < 120) { r1 = x; g1 = c; b1 = 0; }
            else if (h >= 120 && h < 180) { r1 = 0; g1 = c; b1 = x; }
            else if (h >= 180 && h < 240) { r1 = 0; g1 = x; b1 = c; }
            else if (h >= 240 && h < 300) { r1 = x; g1 = 0; b1 = c; }
            else { r1 = c; g1 = 0; b1 = x; }

            // Each channel is scaled to 0–255, rounded and clamped before the byte cast.
            byte r = (byte)System.Math.Max(0, System.Math.Min(255, (int)System.Math.Round((r1 + m) * 255.0)));
            byte g = (byte)System.Math.Max(0, System.Math.Min(255, (int)System.Math.Round((g1 + m) * 255.0)));
            byte b = (byte)System.Math.Max(0, System.Math.Min(255, (int)System.Math.Round((b1 + m) * 255.0)));

            return new Color(r, g, b);
        }

        /// <summary>
        /// The label goes into filter and transaction names; any mode outside the three cases gets
        /// the Base label.
        /// </summary>
        public static string ElevationModeLabel(ElevationCheckMode mode)
        {
            switch (mode)
            {
                case ElevationCheckMode.Base: return Resources.UiStrings.ElevationFilterPrefixBase;
                case ElevationCheckMode.WallTop: return Resources.UiStrings.ElevationFilterPrefixWallTop;
                case ElevationCheckMode.Top: return Resources.UiStrings.ElevationFilterPrefixTop;
                default: return Resources.UiStrings.ElevationFilterPrefixBase;
            }
        }

        /// <summary>
        /// Obtém a lista estática das categorias de construção suportadas na verificação de elevação.
        /// </summary>
        public static List<BuiltInCategory> GetElevationCategories()
        {
            // A new list is built on every call, so callers may change it freely.
            return new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_StructuralFraming,
                BuiltInCategory.OST_StructuralFoundation,
                BuiltInCategory.OST_Walls,
                BuiltInCategory.OST_StructuralColumns,
                BuiltInCategory.OST_Columns,
                (BuiltInCategory)SlabLikeCategoryId,
                BuiltInCategory.OST_Ramps,
                BuiltInCategory.OST_Roofs,
                BuiltInCategory.OST_Stairs,
                BuiltInCategory.OST_GenericModel
            };
        }

        /// <summary>
        /// TryGetFaceType uses this in WallTop mode to send a framing element to its Top face.
        /// Returns true when the element's lower-case instance, type and family name contains any
        /// resource keyword. It also returns true when a start, end or vertical offset is below
        /// -0.49 internal units, or when its bounding box top lies more than 0.65 below its
        /// reference level. Any exception ends the checks with false.
        /// </summary>
        public static bool NeedsElevationOffset(Element el)
        {
            if (el == null) return false;

            try
            {
                string name = el.Name ?? string.Empty;
                Document doc = el.Document;
                ElementType type = doc.GetElement(el.GetTypeId()) as ElementType;
                string typeName = type != null ? (type.Name ?? string.Empty) : string.Empty;
                FamilySymbol sym = type as FamilySymbol;
                string famName = (sym != null && sym.Family != null) ? (sym.Family.Name ?? string.Empty) : string.Empty;

                // The names are joined with a separator and lowered with the invariant culture, so
                // matching ignores case only for resource keywords that are themselves lower case.
                string combinedName = (name + Resources.UiStrings.ElevationSkipKeywordSeparator + typeName + Resources.UiStrings.ElevationSkipKeywordSeparator + famName).ToLowerInvariant();

                if (combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordRef) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordCote) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordLevelHead) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordNivel) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordBubble) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordBolha) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordPerfil) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordProfile) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordAxis) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordEixo) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordMarch) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordMarca) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordNum) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordNumber) || 
                    combinedName.Contains(Resources.UiStrings.ElevationSkipKeywordTag))
                {
                    return true;
                }

                // Each offset is checked only when the parameter exists and has a value, and the
                // first one below -0.49 ends the method.
                Parameter pStartOffset = el.get_Parameter(StartLevelOffsetParameter);
                if (pStartOffset != null && pStartOffset.HasValue)
                {
                    double val = pStartOffset.AsDouble();
                    if (val < -0.49) return true;
                }

                Parameter pEndOffset = el.get_Parameter(EndLevelOffsetParameter);
                if (pEndOffset != null && pEndOffset.HasValue)
                {
                    double val = pEndOffset.AsDouble();
                    if (val < -0.49) return true;
                }

                Parameter pVerticalOffset = el.get_Parameter(VerticalOffsetParameter);
                if (pVerticalOffset != null && pVerticalOffset.HasValue)
                {
                    double val = pVerticalOffset.AsDouble();
                    if (val < -0.49) return true;
                }

                // Compares the model bounding box (null view) with the reference level. Example:
                // level at 10.0 and box top at 9.2 gives 9.2 < 9.35, so true.
                Parameter pHostLevel = el.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                if (pHostLevel != null && pHostLevel.AsElementId() != ElementId.InvalidElementId)
                {
                    Level lvl = doc.GetElement(pHostLevel.AsElementId()) as Level;
                    if (lvl != null)
                    {
                        BoundingBoxXYZ bb = el.get_BoundingBox(null);
                        if (bb != null && bb.Max.Z < lvl.Elevation - 0.65) return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Chooses which face to measure for an element under the given mode. Returns false when
        /// the element's category takes no part in that mode. elevationType is preset to Top, so
        /// its value means something only when the method returns true.
        /// </summary>
        public static bool TryGetFaceType(Element el, ElevationCheckMode mode, out FaceElevationType elevationType)
        {
            elevationType = FaceElevationType.Top;

            if (el == null || el.Category == null) return false;

            long catId = RevitIdUtils.Value(el.Category.Id);
            // Stairs and ramps count as slabs here but not in GetElementElevation, so their height
            // comes only from geometry and the bounding box.
            bool isSlab = catId == (long)BuiltInCategory.OST_Floors ||
                          catId == SlabLikeCategoryId ||
                          catId == (long)BuiltInCategory.OST_Roofs ||
                          catId == (long)BuiltInCategory.OST_Ramps ||
                          catId == (long)BuiltInCategory.OST_Stairs;
            bool isFraming = catId == (long)BuiltInCategory.OST_StructuralFraming;
            bool isFoundation = catId == (long)BuiltInCategory.OST_StructuralFoundation;
            bool isWall = catId == (long)BuiltInCategory.OST_Walls;
            bool isColumn = catId == (long)BuiltInCategory.OST_Columns ||
                            catId == (long)BuiltInCategory.OST_StructuralColumns;
            bool isGenericModel = catId == (long)BuiltInCategory.OST_GenericModel;

            // Filtro unificado estrito
            switch (mode)
            {
                // Base mode measures horizontal members on their top surface and vertical ones on
                // their bottom.
                case ElevationCheckMode.Base:
                    if (isSlab || isFraming || isFoundation)
                    {
                        elevationType = FaceElevationType.Top;
                        return true;
                    }
                    else if (isWall || isColumn || isGenericModel)
                    {
                        elevationType = FaceElevationType.Bottom;
                        return true;
                    }
                    return false;

                // WallTop mode measures walls by their top and framing by top or bottom as
                // NeedsElevationOffset decides. Every other supported category, stairs and ramps
                // included through isSlab, is measured by its bottom.
                case ElevationCheckMode.WallTop:
                    if (isWall)
                    {
                        elevationType = FaceElevationType.Top;
                        return true;
                    }
                    else if (isFraming)
                    {
                        if (NeedsElevationOffset(el)) elevationType = FaceElevationType.Top;
                        else elevationType = FaceElevationType.Bottom;
                        return true;
                    }
                    else if (isSlab || isFoundation || isColumn || isGenericModel)
                    {
                        elevationType = FaceElevationType.Bottom;
                        return true;
                    }
                    return false;

                // Top mode measures every supported category at its top.
                case ElevationCheckMode.Top:
                    if (isSlab || isFraming || isFoundation || isWall || isColumn || isGenericModel)
                    {
                        elevationType = FaceElevationType.Top;
                        return true;
                    }
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Collects candidate Z values in feet and returns the largest for Top or the smallest for
        /// Bottom, or 0.0 when nothing could be read. Candidates come from element geometry, nested
        /// family geometry, host faces of floors and roofs, level-plus-offset parameters and the
        /// model bounding box. Each source is guarded separately, so one failure leaves the others
        /// intact. The box is added whenever it exists, so a Top result is never below bb.Max.Z and
        /// a Bottom result never above bb.Min.Z.
        /// </summary>
        public static double GetElementElevation(Element el, View view, FaceElevationType faceType)
        {
            if (el == null) return 0.0;

            long catId = el.Category != null ? RevitIdUtils.Value(el.Category.Id) : 0L;
            bool isSlab = catId == (long)BuiltInCategory.OST_Floors ||
                          catId == SlabLikeCategoryId ||
                          catId == (long)BuiltInCategory.OST_Roofs;
            bool isFraming = catId == (long)BuiltInCategory.OST_StructuralFraming;
            bool isColumn = catId == (long)BuiltInCategory.OST_Columns ||
                            catId == (long)BuiltInCategory.OST_StructuralColumns;
            bool isWall = catId == (long)BuiltInCategory.OST_Walls;

            List<double> zValues = new List<double>();
            Document doc = el.Document;

            // 1. Extrair elevações efetivas do contexto geométrico usando Geometria de Face e Levels
            try
            {
                // Fine detail level asks for the most detailed geometry. References are not
                // computed because only coordinates are read.
                Options opt = new Options { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine };
                GeometryElement geom = el.get_Geometry(opt);
                if (geom != null)
                {
                    ProcessGeometry(geom, Transform.Identity, faceType, zValues);
                }
            }
            catch { }

            // Analisar instâncias geométricas de famílias dinâmicas
            if (el is FamilyInstance fi)
            {
                // Family instances are read again: symbol geometry is placed through
                // gInst.Transform and instance geometry is used as it is. Repeated Z values do no
                // harm, since only the max or min is kept.
                try
                {
                    Options opt = new Options { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine };
                    GeometryElement geom = fi.get_Geometry(opt);
                    if (geom != null)
                    {
                        foreach (GeometryObject gObj in geom)
                        {
                            if (gObj is GeometryInstance gInst)
                            {
                                GeometryElement symbolGeom = gInst.GetSymbolGeometry();
                                if (symbolGeom != null)
                                {
                                    ProcessGeometry(symbolGeom, gInst.Transform, faceType, zValues);
                                }
                                GeometryElement instanceGeom = gInst.GetInstanceGeometry();
                                if (instanceGeom != null)
                                {
                                    ProcessGeometry(instanceGeom, Transform.Identity, faceType, zValues);
                                }
                            }
                            else if (gObj is Solid s && s.Volume > VolumeTolerance)
                            {
                                ProcessSolid(s, Transform.Identity, faceType, zValues);
                            }
                        }
                    }
                }
                catch { }
            }

            // Processamento geométrico preciso de laje e cobertura independentes de prisma BoundingBox
            if (el is Floor || el is RoofBase)
            {
                // For host faces, a near-horizontal planar face adds its origin Z, and any other
                // face adds every triangulated vertex.
                HostObject host = el as HostObject;
                if (host != null)
                {
                    try
                    {
                        IList<Reference> faceRefs = (faceType == FaceElevationType.Top) ? HostObjectUtils.GetTopFaces(host) : HostObjectUtils.GetBottomFaces(host);
                        foreach (Reference faceRef in faceRefs)
                        {
                            Face f = host.GetGeometryObjectFromReference(faceRef) as Face;
                            if (f != null)
                            {
                                // An absolute normal Z above 0.85 counts as horizontal for both
                                // top and bottom faces, since bottom faces point down.
                                if (f is PlanarFace pf && System.Math.Abs(pf.FaceNormal.Z) > 0.85)
                                {
                                    zValues.Add(pf.Origin.Z);
                                }
                                else
                                {
                                    Mesh m = f.Triangulate();
                                    if (m != null)
                                    {
                                        for (int i = 0; i < m.Vertices.Count; i++)
                                        {
                                            zValues.Add(m.Vertices[i].Z);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // 2. Complementar com os parâmetros de nível do Revit
            try
            {
                // For walls, the base level plus base offset is a Bottom candidate and is also the
                // starting point for an unconnected height.
                if (isWall)
                {
                    Parameter pBaseLev = el.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                    Parameter pBaseOff = el.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                    double wallBaseElevation = 0.0;
                    bool hasBaseLevel = false;
                    if (pBaseLev != null && pBaseLev.AsElementId() != ElementId.InvalidElementId)
                    {
                        Level baseLevel = doc.GetElement(pBaseLev.AsElementId()) as Level;
                        if (baseLevel != null)
                        {
                            double offset = pBaseOff != null && pBaseOff.HasValue ? pBaseOff.AsDouble() : 0.0;
                            wallBaseElevation = baseLevel.Elevation + offset;
                            hasBaseLevel = true;
                            if (faceType == FaceElevationType.Bottom) zValues.Add(wallBaseElevation);
                        }
                    }

                    // A top constraint level takes precedence. Only when there is none is the base
                    // plus the unconnected height used, e.g. base 0.0 with height 10.0 gives 10.0.
                    if (faceType == FaceElevationType.Top)
                    {
                        Parameter pTopLev = el.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                        Parameter pTopOff = el.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET);
                        if (pTopLev != null && pTopLev.AsElementId() != ElementId.InvalidElementId)
                        {
                            Level topLevel = doc.GetElement(pTopLev.AsElementId()) as Level;
                            if (topLevel != null)
                            {
                                double topOffset = pTopOff != null && pTopOff.HasValue ? pTopOff.AsDouble() : 0.0;
                                zValues.Add(topLevel.Elevation + topOffset);
                            }
                        }
                        else if (hasBaseLevel)
                        {
                            Parameter prUnconn = el.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
                            if (prUnconn != null && prUnconn.HasValue)
                            {
                                zValues.Add(wallBaseElevation + prUnconn.AsDouble());
                            }
                        }
                    }
                }
                else if (isSlab)
                {
                    // Slabs add level plus offset only for Top; for Bottom they rely on geometry
                    // and the bounding box.
                    Parameter pLev = el.get_Parameter(SlabLevelParameter);
                    Parameter pOff = el.get_Parameter(SlabLevelOffsetParameter);
                    if (pLev != null && pLev.AsElementId() != ElementId.InvalidElementId)
                    {
                        Level lev = doc.GetElement(pLev.AsElementId()) as Level;
                        if (lev != null)
                        {
                            double offset = pOff != null && pOff.HasValue ? pOff.AsDouble() : 0.0;
                            double z = lev.Elevation + offset;
                            if (faceType == FaceElevationType.Top) zValues.Add(z);
                        }
                    }
                }
                else if (isFraming)
                {
                    // Framing adds its reference level plus StartLevelOffsetParameter, again only
                    // as a Top candidate.
                    Parameter pLev = el.get_Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
                    Parameter pOff = el.get_Parameter(StartLevelOffsetParameter);
                    if (pLev != null && pLev.AsElementId() != ElementId.InvalidElementId)
                    {
                        Level lev = doc.GetElement(pLev.AsElementId()) as Level;
                        if (lev != null)
                        {
                            double offset = pOff != null && pOff.HasValue ? pOff.AsDouble() : 0.0;
                            double z = lev.Elevation + offset;
                            if (faceType == FaceElevationType.Top) zValues.Add(z);
                        }
                    }
                }
                else if (isColumn)
                {
                    // Columns read the top level and offset for Top, and the base level and offset
                    // for Bottom.
                    if (faceType == FaceElevationType.Top)
                    {
                        Parameter pLev = el.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                        Parameter pOff = el.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                        if (pLev != null && pLev.AsElementId() != ElementId.InvalidElementId)
                        {
                            Level lev = doc.GetElement(pLev.AsElementId()) as Level;
                            if (lev != null)
                            {
                                double offset = pOff != null && pOff.HasValue ? pOff.AsDouble() : 0.0;
                                zValues.Add(lev.Elevation + offset);
                            }
                        }
                    }
                    else
                    {
                        Parameter pLev = el.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                        Parameter pOff = el.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                        if (pLev != null && pLev.AsElementId() != ElementId.InvalidElementId)
                        {
                            Level lev = doc.GetElement(pLev.AsElementId()) as Level;
                            if (lev != null)
                            {
                                double offset = pOff != null && pOff.HasValue ? pOff.AsDouble() : 0.0;
                                zValues.Add(lev.Elevation + offset);
                            }
                        }
                    }
                }
            }
            catch { }

            // Redundância Extrema de Segurança BoundingBox
            try
            {
                // A null view asks for the model bounding box, which adds one candidate whenever
                // the element has one.
                BoundingBoxXYZ bb = el.get_BoundingBox(null);
                if (bb != null)
                {
                    zValues.Add(faceType == FaceElevationType.Top ? bb.Max.Z : bb.Min.Z);
                }
            }
            catch { }

            // Because only the max or min is kept, the sources need not agree with each other;
            // extra and duplicate points are harmless.
            if (zValues.Count > 0)
            {
                if (faceType == FaceElevationType.Top) return zValues.Max();
                else return zValues.Min();
            }

            // With no candidates the result is 0.0, the same value a real zero height would give.
            return 0.0;
        }

        /// <summary>
        /// Walks a geometry tree. Solids above VolumeTolerance go to ProcessSolid, nested instances
        /// are walked recursively through GetInstanceGeometry with the same transform t, and other
        /// objects such as curves are ignored.
        /// </summary>
        private static void ProcessGeometry(GeometryElement geom, Transform t, FaceElevationType faceType, List<double> zValues)
        {
            foreach (GeometryObject gObj in geom)
            {
                if (gObj is Solid s && s.Volume > VolumeTolerance)
                {
                    ProcessSolid(s, t, faceType, zValues);
                }
                else if (gObj is GeometryInstance gInst)
                {
                    GeometryElement instGeom = gInst.GetInstanceGeometry();
                    if (instGeom != null)
                    {
                        ProcessGeometry(instGeom, t, faceType, zValues);
                    }
                }
            }
        }

        /// <summary>
        /// Adds Z values from one solid. A planar face adds its transformed origin when its
        /// transformed normal points up (Top) or down (Bottom) with a Z component beyond 0.85.
        /// Curved faces add all their triangulated vertices, whatever their direction.
        /// </summary>
        private static void ProcessSolid(Solid s, Transform t, FaceElevationType faceType, List<double> zValues)
        {
            foreach (Face face in s.Faces)
            {
                PlanarFace pFace = face as PlanarFace;
                if (pFace != null)
                {
                    // Normalising after the transform keeps the dot product a true cosine, so 0.85
                    // means within about 32 degrees of vertical.
                    XYZ faceNormal = t.OfVector(pFace.FaceNormal).Normalize();
                    double dot = faceNormal.DotProduct(XYZ.BasisZ);

                    if (faceType == FaceElevationType.Top)
                    {
                        if (dot > 0.85)
                        {
                            XYZ transOrigin = t.OfPoint(pFace.Origin);
                            zValues.Add(transOrigin.Z);
                        }
                    }
                    else
                    {
                        // FaceElevationType.Bottom - Códigos geométricos para cobrir face inferior de vigas e lajes planas
                        if (dot < -0.85)
                        {
                            XYZ transOrigin = t.OfPoint(pFace.Origin);
                            zValues.Add(transOrigin.Z);
                        }
                    }
                }
                else
                {
                    // Faces curvas por triangulação de vértices
                    Mesh mesh = face.Triangulate();
                    // Curved-face vertices are not filtered by direction, so for Bottom the upper
                    // vertices are added as well; Min still picks the lowest one.
                    if (mesh != null)
                    {
                        for (int i = 0; i < mesh.Vertices.Count; i++)
                        {
                            XYZ transP = t.OfPoint(mesh.Vertices[i]);
                            zValues.Add(transP.Z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first fill pattern element that reports a solid fill, or InvalidElementId
        /// when there is none; patterns that throw are skipped.
        /// </summary>
        public static ElementId FindSolidFillPatternId(Document doc)
        {
            var collector = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement));
            foreach (FillPatternElement pfe in collector)
            {
                try
                {
                    FillPattern fp = pfe.GetFillPattern();
                    if (fp != null && fp.IsSolidFill) return pfe.Id;
                }
                catch { }
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Matches on definition name ignoring case and returns the first ParameterElement found,
        /// or InvalidElementId when none matches.
        /// </summary>
        public static ElementId FindParameterIdByName(Document doc, string paramName)
        {
            var collector = new FilteredElementCollector(doc).OfClass(typeof(ParameterElement));
            foreach (ParameterElement pe in collector)
            {
                if (pe != null && pe.GetDefinition() != null && string.Equals(pe.GetDefinition().Name, paramName, StringComparison.OrdinalIgnoreCase))
                {
                    return pe.Id;
                }
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Binds the elevation parameter to catSet as an instance parameter. Returns true when a
        /// binding with that name already exists or a new one is inserted. It needs an open
        /// transaction, which ApplyElevationOverrides supplies. It temporarily points the
        /// application at a shared parameter file in the temp folder and creates the group and
        /// definition there when they are absent. Any exception gives false.
        /// </summary>
        public static bool EnsureElevationParameter(Autodesk.Revit.ApplicationServices.Application app, Document doc, CategorySet catSet)
        {
            string originalSharedParamPath = string.Empty;
            try
            {
                // Verificar se o binding já existe
                BindingMap map = doc.ParameterBindings;
                // An existing binding with the same name, ignoring case, ends the method early, so
                // the categories of an existing binding are never changed.
                DefinitionBindingMapIterator iterator = map.ForwardIterator();
                while (iterator.MoveNext())
                {
                    Definition def = iterator.Key;
                    if (def != null && string.Equals(def.Name, ElevationParameterName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                // Tentar criar o parâmetro de projeto via arquivo de parâmetros compartilhados temporário
                try { originalSharedParamPath = app.SharedParametersFilename; } catch { }

                // The temp file is reused across runs and is written from the resource body only
                // when it does not exist yet.
                string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Resources.UiStrings.CysarexTempSharedParamFileName);
                if (!System.IO.File.Exists(tempPath))
                {
                    System.IO.File.WriteAllText(tempPath, Resources.UiStrings.CysarexMinimalSharedParamFileBody);
                }

                // This is an application-wide setting, which is why the finally block tries to
                // restore the previous path.
                app.SharedParametersFilename = tempPath;
                DefinitionFile sharedParamFile = app.OpenSharedParameterFile();
                // A null result ends the method with false; the finally block still runs.
                if (sharedParamFile == null) return false;

                DefinitionGroup group = sharedParamFile.Groups[Resources.UiStrings.CysarexSharedGroupName];
                if (group == null)
                {
                    group = sharedParamFile.Groups.Create(Resources.UiStrings.CysarexSharedGroupName);
                }

                // An existing definition with this name in the group is reused, so repeated runs
                // add no duplicates to the temp file.
                Definition existingDef = group.Definitions[ElevationParameterName];
                ExternalDefinition extDef = existingDef as ExternalDefinition;

                if (extDef == null)
                {
                    ExternalDefinitionCreationOptions options = CreateExternalDefinitionOptions(ElevationParameterName);
                    if (options != null)
                    {
                        extDef = group.Definitions.Create(options) as ExternalDefinition;
                    }
                }

                if (extDef != null)
                {
                    // The binding covers only the categories the document resolved earlier.
                    InstanceBinding binding = app.Create.NewInstanceBinding(catSet);
                    return InsertParameterBinding(doc, extDef, binding);
                }
            }
            catch { }
            finally
            {
                try
                {
                    // The previous path is restored only when it was non-empty and its file still
                    // exists; otherwise the application keeps pointing at the temp file.
                    if (!string.IsNullOrEmpty(originalSharedParamPath) && System.IO.File.Exists(originalSharedParamPath))
                    {
                        app.SharedParametersFilename = originalSharedParamPath;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Builds creation options for a text-typed definition entirely through reflection, so
        /// neither option type is referenced at compile time. The first route reads a static
        /// property of a nested type named in resources and passes its value to a matching
        /// constructor. The second parses a legacy enum by name. Returns null when neither route
        /// finds a constructor, and then no definition is created.
        /// </summary>
        private static ExternalDefinitionCreationOptions CreateExternalDefinitionOptions(string name)
        {
            // 1. Tentar propriedades estáticas do SpecTypeId (versões mais novas do Revit)
            try
            {
                Type specType = typeof(Element).Assembly.GetType(Resources.UiStrings.ReflectionTypeSpecTypeId);
                if (specType != null)
                {
                    Type dataTypeType = specType.GetNestedType(Resources.UiStrings.ReflectionTypeString);
                    if (dataTypeType != null)
                    {
                        PropertyInfo prop = dataTypeType.GetProperty(Resources.UiStrings.ReflectionPropText);
                        if (prop != null)
                        {
                            object textDataType = prop.GetValue(null, null);
                            if (textDataType != null)
                            {
                                ConstructorInfo ctor = typeof(ExternalDefinitionCreationOptions).GetConstructor(new Type[] { typeof(string), textDataType.GetType() });
                                if (ctor != null) return (ExternalDefinitionCreationOptions)ctor.Invoke(new object[] { name, textDataType });
                            }
                        }
                    }
                }
            }
            catch { }

            // 2. Tentar enum ParameterType legado
            try
            {
                Type paramTypeEnum = typeof(Element).Assembly.GetType(Resources.UiStrings.ReflectionTypeParameterType);
                if (paramTypeEnum != null)
                {
                    // Enum.Parse throws when the name is not a member of the enum; the catch then
                    // leads to the null result.
                    object textEnumValue = Enum.Parse(paramTypeEnum, Resources.UiStrings.ReflectionPropText);
                    ConstructorInfo ctor = typeof(ExternalDefinitionCreationOptions).GetConstructor(new Type[] { typeof(string), paramTypeEnum });
                    if (ctor != null) return (ExternalDefinitionCreationOptions)ctor.Invoke(new object[] { name, textEnumValue });
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Tries three ways to insert the binding and returns true at the first that reports
        /// success. They are the direct call with PG_DATA, a reflected Insert taking a group value
        /// read from the type named in resources, and the two-argument Insert. Each attempt is
        /// guarded, so an exception or a false result moves on to the next.
        /// </summary>
        private static bool InsertParameterBinding(Document doc, ExternalDefinition extDef, InstanceBinding binding)
        {
            try
            {
                if (doc.ParameterBindings.Insert(extDef, binding, BuiltInParameterGroup.PG_DATA))
                {
                    return true;
                }
            }
            catch { }

            try
            {
                Type groupEnumType = typeof(Element).Assembly.GetType(Resources.UiStrings.ReflectionTypeGroupTypeId);
                if (groupEnumType != null)
                {
                    PropertyInfo prop = groupEnumType.GetProperty(Resources.UiStrings.ReflectionPropData);
                    if (prop != null)
                    {
                        object dataGroup = prop.GetValue(null, null);
                        // A null group value makes GetType throw, and the catch then moves on to
                        // the last attempt.
                        MethodInfo method = typeof(BindingMap).GetMethod(Resources.UiStrings.ReflectionMethodInsert, new Type[] { typeof(Definition), typeof(Binding), dataGroup.GetType() });
                        if (method != null)
                        {
                            object res = method.Invoke(doc.ParameterBindings, new object[] { extDef, binding, dataGroup });
                            if (res is bool && (bool)res) return true;
                        }
                    }
                }
            }
            catch { }

            try
            {
                // The last attempt uses the Insert overload that takes no group argument.
                MethodInfo method = typeof(BindingMap).GetMethod(Resources.UiStrings.ReflectionMethodInsert, new Type[] { typeof(Definition), typeof(Binding) });
                if (method != null)
                {
                    object res = method.Invoke(doc.ParameterBindings, new object[] { extDef, binding });
                    if (res is bool && (bool)res) return true;
                }
            }
            catch { }

            // Reached only after all three attempts threw or returned false.
            return false;
        }
    }
}
