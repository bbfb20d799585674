// Stand-in for Revit's API: the enums of views, graphics, annotation, images and schedules (Revit
// 2022 names; values where Revit's are known).
namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6,
        ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11, SystemBrowser = 12, EngineeringPlan = 115,
        AreaPlan = 116, Section = 117, Detail = 118, CostReport = 119, LoadsReport = 120, PresureLossReport = 121,
        PanelSchedule = 122, ColumnSchedule = 123, Walkthrough = 124, Rendering = 125, SystemsAnalysisReport = 126, Internal = 214,
    }

    public enum ViewFamily
    {
        Invalid, ThreeDimensional, Walkthrough, ImageView, CostReport, LoadsReport, PressureLossReport, Drafting, Legend,
        StructuralPlan, AreaPlan, Sheet, Schedule, GraphicalColumnSchedule, PanelSchedule, FloorPlan, CeilingPlan,
        Elevation, Section, Detail, SystemsAnalysisReport,
    }

    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

    public enum ViewDiscipline { Architectural = 1, Structural = 2, Mechanical = 4, Electrical = 8, Plumbing = 16, Coordination = 4095 }

    public enum DisplayStyle
    {
        Undefined = 0, Wireframe = 1, HLR = 2, Shading = 3, ShadingWithEdges = 4, Rendering = 6, Realistic = 8,
        FlatColors = 9, RealisticWithEdges = 10,
    }

    public enum TagMode { TM_ADDBY_CATEGORY = 0, TM_ADDBY_MULTICATEGORY = 1, TM_ADDBY_MATERIAL = 2 }

    public enum TagOrientation { Horizontal = 0, Vertical = 1, AnyModelDirection = 2 }

    public enum ImageTypeSource { Import = 0, Link = 1 }

    public enum FillPatternTarget { Drafting = 0, Model = 1 }

    public enum SectionType { None = -1, Header = 0, Body = 1, Summary = 2, Footer = 3 }

    public enum ScheduleFieldType
    {
        Instance, ElementType, Count, ViewBased, Formula, Percentage, Room, FromRoom, ToRoom, ProjectInfo, Material,
        MaterialQuantity, RevitLinkInstance, RevitLinkType, StructuralMaterial, Space,
    }

    public enum ScheduleFilterType
    {
        Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains,
        BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, HasParameter, HasValue, HasNoValue,
    }

    public enum ScheduleSortOrder { Ascending, Descending }

    public enum ScheduleHeadingOrientation { Horizontal, Vertical }

    public enum ScheduleHorizontalAlignment { Left, Center, Right }

    public enum ScheduleFieldDisplayType { Standard, Totals, MinMax, Max, Min }

    public enum HorizontalAlignmentStyle { Left = 1, Center = 2, Right = 4 }

    public enum VerticalAlignmentStyle { Top = 1, Middle = 2, Bottom = 4 }

    public enum ExportTextQualifier { None, Quote, DoubleQuote }

    public enum ExportColumnHeaders { None, OneRow, MultipleRows }
}
