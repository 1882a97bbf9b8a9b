/*
 * Holds the heights ElevationCheckService measures: one element's height in feet and in metres
 * rounded to three decimals, and a cluster of elements that share a height, with the text written
 * into the elevation parameter and the Revit colour its filter and overrides use.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    public class ElementElevationData
    {
        public ElementId ElementId { get; set; }
        public double ElevationFeet { get; set; }
        public double ElevationMeters { get; set; }
    }

    public class ElevationCluster
    {
        public double ElevationMeters { get; set; }
        public string ElevationString { get; set; }
        public List<ElementId> ElementIds { get; } = new List<ElementId>();
        public Color Color { get; set; }
    }
}
