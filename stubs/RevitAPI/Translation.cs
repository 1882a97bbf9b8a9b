// Stand-in for the Revit API (not Revit itself): the parameters a room carries besides those of every model instance.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room
    {
        internal override IEnumerable<BuiltInParameter> BuiltIns() => base.BuiltIns().Concat(new[] { BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER });
    }
}
