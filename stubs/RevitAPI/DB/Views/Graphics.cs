// Stand-in for Revit's API (Color, OverrideGraphicSettings, FillPattern, FillPatternElement): the
// graphic settings a view applies to an element, and fill patterns.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Color : IEquatable<Color>
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }
        private Color() { }

        /// <summary>"No colour" (IsValid false), as overrides report colours that were not set.</summary>
        public static Color InvalidColorValue => new Color();

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public bool IsValid { get; }

        public bool Equals(Color other) => other is not null && other.IsValid == IsValid && other.Red == Red && other.Green == Green && other.Blue == Blue;
        public override bool Equals(object obj) => Equals(obj as Color);
        public override int GetHashCode() => IsValid ? (Red << 16) | (Green << 8) | Blue : -1;
        public override string ToString() => IsValid ? $"({Red}, {Green}, {Blue})" : "(invalid)";
    }

    /// <summary>Graphic overrides of an element in a view; the setters return the object, as in Revit.</summary>
    public partial class OverrideGraphicSettings
    {
        public OverrideGraphicSettings() { }

        public OverrideGraphicSettings(OverrideGraphicSettings other)
        {
            ProjectionLineColor = other.ProjectionLineColor; CutLineColor = other.CutLineColor;
            SurfaceForegroundPatternId = other.SurfaceForegroundPatternId; SurfaceBackgroundPatternId = other.SurfaceBackgroundPatternId;
            SurfaceForegroundPatternColor = other.SurfaceForegroundPatternColor; SurfaceBackgroundPatternColor = other.SurfaceBackgroundPatternColor;
            CutForegroundPatternId = other.CutForegroundPatternId; CutBackgroundPatternId = other.CutBackgroundPatternId;
            CutForegroundPatternColor = other.CutForegroundPatternColor; CutBackgroundPatternColor = other.CutBackgroundPatternColor;
            Halftone = other.Halftone; Transparency = other.Transparency;
            ProjectionLineWeight = other.ProjectionLineWeight; CutLineWeight = other.CutLineWeight; DetailLevel = other.DetailLevel;
            ProjectionLinePatternId = other.ProjectionLinePatternId;
        }

        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;
        public Color CutLineColor { get; private set; } = Color.InvalidColorValue;
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public ElementId SurfaceBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public Color SurfaceBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public ElementId CutForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public ElementId CutBackgroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public Color CutForegroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public Color CutBackgroundPatternColor { get; private set; } = Color.InvalidColorValue;
        public bool Halftone { get; private set; }
        /// <summary>Surface transparency, 0 to 100.</summary>
        public int Transparency { get; private set; }
        public int ProjectionLineWeight { get; private set; } = -1;
        public int CutLineWeight { get; private set; } = -1;
        public ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;

        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = Valid(color); return this; }
        public OverrideGraphicSettings SetCutLineColor(Color color) { CutLineColor = Valid(color); return this; }
        /// <summary>
        /// A null pattern id is stored as InvalidElementId here, where Revit throws
        /// ArgumentNullException. The same holds for the other three pattern id setters.
        /// </summary>
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId) { SurfaceForegroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId fillPatternId) { SurfaceBackgroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = Valid(color); return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color) { SurfaceBackgroundPatternColor = Valid(color); return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId fillPatternId) { CutForegroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetCutBackgroundPatternId(ElementId fillPatternId) { CutBackgroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) { CutForegroundPatternColor = Valid(color); return this; }
        public OverrideGraphicSettings SetCutBackgroundPatternColor(Color color) { CutBackgroundPatternColor = Valid(color); return this; }
        public OverrideGraphicSettings SetHalftone(bool halftone) { Halftone = halftone; return this; }
        /// <summary>
        /// Any int is kept as the weight. Revit accepts only its pen numbers (1 to 16) or
        /// InvalidPenNumber and throws otherwise.
        /// </summary>
        public OverrideGraphicSettings SetProjectionLineWeight(int lineWeight) { ProjectionLineWeight = lineWeight; return this; }
        public OverrideGraphicSettings SetCutLineWeight(int lineWeight) { CutLineWeight = lineWeight; return this; }
        public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) { DetailLevel = detailLevel; return this; }

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException(nameof(transparency), "The transparency must be between 0 and 100.");
            Transparency = transparency;
            return this;
        }

        private static Color Valid(Color color) => color ?? throw new ArgumentNullException(nameof(color));
    }

    public partial class FillPattern
    {
        /// <summary>A pattern; a solid fill when isSolidFill (a stand-in constructor).</summary>
        public FillPattern(string name, FillPatternTarget target, bool isSolidFill)
        {
            Name = name;
            Target = target;
            IsSolidFill = isSolidFill;
        }

        public string Name { get; set; }
        public FillPatternTarget Target { get; }
        public bool IsSolidFill { get; }
    }

    /// <summary>A fill pattern element of the document.</summary>
    public partial class FillPatternElement : Element
    {
        private readonly FillPattern pattern;

        /// <summary>A fill pattern element; tests add a solid one with isSolidFill true ("&lt;Solid fill&gt;").</summary>
        public FillPatternElement(Document document, string name, bool isSolidFill = false, FillPatternTarget target = FillPatternTarget.Drafting) : base(document)
        {
            pattern = new FillPattern(name, target, isSolidFill);
            Name = name;
        }

        public static FillPatternElement Create(Document document, FillPattern fillPattern)
        {
            if (fillPattern == null) throw new ArgumentNullException(nameof(fillPattern));
            document.CheckModifiable();
            return new FillPatternElement(document, fillPattern.Name, fillPattern.IsSolidFill, fillPattern.Target);
        }

        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
            document.Elements.OfType<FillPatternElement>().FirstOrDefault(e => e.pattern.Target == target && e.Name == name);

        public FillPattern GetFillPattern() => new FillPattern(Name, pattern.Target, pattern.IsSolidFill);
    }
}
