/*
 * Picks a wall type for a measured thickness. The thickness is snapped to a 5 mm step, then an
 * existing basic type of that width is reused, then a type carrying the derived name. Only
 * otherwise is baseType duplicated with its core layer resized, and baseType itself comes back
 * when that fails.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;


namespace App.Sorting
{
    public static class WallTypeResolver
    {
        public static WallType GetOrCreateWallType(Document doc, WallType baseType, double rawMm)
        {
            // Math.Round rounds halves to even: 187 gives 185, 187.5 gives 190, 182.5 gives 180.
            int standardWidthMm = (int)Math.Round(rawMm / 5.0) * 5;
            // Inputs below 2.5 mm, zero or negative fall back to 100.
            if (standardWidthMm <= 0) standardWidthMm = 100;

            var collector = new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .WhereElementIsElementType()
                .ToElements();

            // 1단계: 기본 벽 타입 중 너비가 2.5mm 이내로 일치하는 것을 우선 사용
            foreach (WallType wt in collector)
            {
                if (wt.Kind == WallKind.Basic)
                {
                    // Revit widths are in feet; 304.8 converts to millimetres, and the 2.5
                    // tolerance is half the 5 mm step.
                    double wtWidthMm = wt.Width * 304.8;
                    if (Math.Abs(wtWidthMm - standardWidthMm) < 2.5)
                    {
                        return wt;
                    }
                }
            }

            // 2단계: 일치하는 타입이 없으면 기준 타입을 복제하고 코어 레이어 너비를 설정
            string newTypeName = FormatWallName(baseType.Name, standardWidthMm);

            // Catches a type with the derived name of any kind or width, since Duplicate needs a
            // name that is not already used.
            WallType existedType = collector.OfType<WallType>().FirstOrDefault(w => w.Name.Equals(newTypeName, StringComparison.OrdinalIgnoreCase));
            if (existedType != null)
                return existedType;

            try
            {
                WallType newType = baseType.Duplicate(newTypeName) as WallType;
                CompoundStructure cs = newType.GetCompoundStructure();
                if (cs != null)
                {
                    int coreIndex = cs.GetFirstCoreLayerIndex();
                    if (coreIndex < 0 || coreIndex >= cs.LayerCount)
                        coreIndex = 0;

                    double targetWidthFt = standardWidthMm / 304.8;
                    // The core takes what the other layers leave, so the whole type is the target width.
                    cs.SetLayerWidth(coreIndex, targetWidthFt - (cs.GetWidth() - cs.GetLayerWidth(coreIndex)));
                    newType.SetCompoundStructure(cs);
                }
                return newType;
            }
            catch
            {
                return baseType;
            }
        }

        private static string FormatWallName(string baseName, int targetMm)
        {
            var match = System.Text.RegularExpressions.Regex.Match(baseName, @"\d+");
            if (match.Success)
            {
                // Only the first digit run is replaced: "Generic - 200mm" with 150 becomes
                // "Generic - 150mm"; a name without digits gets "_150mm" appended.
                return baseName.Substring(0, match.Index) + targetMm + baseName.Substring(match.Index + match.Length);
            }
            return $"{baseName}_{targetMm}mm";
        }
    }
}
