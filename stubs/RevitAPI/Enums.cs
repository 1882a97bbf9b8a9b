// Stand-in for the Revit API (not Revit itself): the enums the add-in names.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only a small set of Revit's categories is declared here; Revit's enum has many more, so
    /// naming any other category does not compile against this stub.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1, OST_Areas = -2003200, OST_CableTray = -2008130, OST_CableTrayFitting = -2008126, OST_Casework = -2001000,
        OST_Ceilings = -2000038, OST_Columns = -2000100, OST_CommunicationDevices = -2008081, OST_Conduit = -2008132,
        OST_ConduitFitting = -2008128, OST_CurtainWallMullions = -2000171, OST_CurtainWallPanels = -2000170, OST_Doors = -2000023,
        OST_DuctAccessory = -2008016, OST_DuctCurves = -2008000, OST_DuctFitting = -2008010, OST_DuctTerminal = -2008013,
        OST_ElectricalEquipment = -2001040, OST_ElectricalFixtures = -2001060, OST_FireAlarmDevices = -2008085, OST_Floors = -2000032,
        OST_Furniture = -2000080, OST_FurnitureSystems = -2001100, OST_GenericModel = -2000151, OST_LightingDevices = -2008087,
        OST_LightingFixtures = -2001120, OST_MechanicalEquipment = -2001140, OST_Parking = -2001180, OST_PipeAccessory = -2008055,
        OST_PipeCurves = -2008044, OST_PipeFitting = -2008049, OST_PlumbingFixtures = -2001160, OST_Ramps = -2000180,
        OST_Rebar = -2009000, OST_Roofs = -2000035, OST_Rooms = -2000160, OST_SecurityDevices = -2008079,
        OST_SpecialityEquipment = -2001350, OST_Sprinklers = -2008099, OST_Stairs = -2000120, OST_StairsRailing = -2000126,
        OST_StructuralColumns = -2001330, OST_StructuralFoundation = -2001300, OST_StructuralFraming = -2001320,
        OST_StructuralStiffener = -2001354, OST_TitleBlocks = -2000280, OST_Walls = -2000011, OST_Windows = -2000014,
    }

    /// <summary>
    /// Only a few of Revit's built-in parameters are declared here, far fewer than Revit defines.
    /// </summary>
    public enum BuiltInParameter
    {
        INVALID = -1, ALL_MODEL_INSTANCE_COMMENTS = -1001000, ALL_MODEL_MARK = -1001001, FAMILY_BASE_LEVEL_OFFSET_PARAM = -1001002, FAMILY_BASE_LEVEL_PARAM = -1001003, FAMILY_TOP_LEVEL_OFFSET_PARAM = -1001004, FAMILY_TOP_LEVEL_PARAM = -1001005, INSTANCE_REFERENCE_LEVEL_PARAM = -1001006, ROOM_NAME = -1001007, ROOM_NUMBER = -1001008, WALL_BASE_CONSTRAINT = -1001009, WALL_BASE_OFFSET = -1001010, WALL_HEIGHT_TYPE = -1001011, WALL_KEY_REF_PARAM = -1001012, WALL_TOP_OFFSET = -1001013, WALL_USER_HEIGHT_PARAM = -1001014,
    }

    /// <summary>
    /// Revit has many parameter groups, but this stub declares only PG_DATA besides INVALID.
    /// </summary>
    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100 }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }
    public enum ViewType
    {
        Undefined, FloorPlan, EngineeringPlan, AreaPlan, CeilingPlan, Elevation, Section, Detail, ThreeD, Schedule,
        DraftingView, DrawingSheet, Legend, Report, ProjectBrowser, SystemBrowser, CostReport, LoadsReport, PresureLossReport,
        ColumnSchedule, PanelSchedule, Walkthrough, Rendering, Internal
    }
    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
    public enum ViewportRotation { None, Clockwise, Counterclockwise }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum WallLocationLine { WallCenterline, CoreCenterline, FinishFaceExterior, FinishFaceInterior, CoreExterior, CoreInterior }
    public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }
}
