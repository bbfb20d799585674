// Stand-in for Revit's API (Element.get_BoundingBox, BoundingBoxIntersectsFilter): model-space boxes
// computed from an element's location, and the filter that keeps elements whose box meets an outline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>Half the side of the box of an element placed at a point (feet).</summary>
        internal const double PointHalfSize = 0.5;

        /// <summary>Stand-in: when set, get_BoundingBox returns this box.</summary>
        public BoundingBoxXYZ BoundingBoxOverride { get; set; }

        /// <summary>The element's box in model space (the view is ignored); null when it has no geometry.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            var b = BoundingBoxOverride ?? GeometryBox();
            return b == null ? null : new BoundingBoxXYZ { Min = b.Min, Max = b.Max, Transform = b.Transform };
        }

        /// <summary>A point ± a small half-size; a curve's points (ends, and the middle of arcs).</summary>
        internal virtual BoundingBoxXYZ GeometryBox() => Location is LocationPoint lp
            ? Box(new[] { lp.Point }, PointHalfSize) : CurveBox(0);

        internal BoundingBoxXYZ CurveBox(double pad) => (Location as LocationCurve)?.Curve is Curve c
            ? Box(new[] { 0, 0.25, 0.5, 0.75, 1 }.Select(t => c.Evaluate(t, true)), pad) : null;

        internal static BoundingBoxXYZ Box(IEnumerable<XYZ> points, double pad)
        {
            var p = points.Where(x => x != null).ToList();
            if (p.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(p.Min(x => x.X) - pad, p.Min(x => x.Y) - pad, p.Min(x => x.Z) - pad),
                Max = new XYZ(p.Max(x => x.X) + pad, p.Max(x => x.Y) + pad, p.Max(x => x.Z) + pad),
            };
        }
    }

    /// <summary>Keeps elements whose bounding box meets the outline (widened by the tolerance, feet).</summary>
    public partial class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline) : this(outline, 0, false) { }
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted) : this(outline, 0, inverted) { }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) : this(outline, tolerance, false) { }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance, bool inverted)
        {
            this.outline = outline ?? throw new ArgumentNullException(nameof(outline));
            Tolerance = tolerance;
            Inverted = inverted;
        }

        public double Tolerance { get; }
        public bool Inverted { get; }
        public Outline GetBoundingBox() => new Outline(outline.MinimumPoint, outline.MaximumPoint);

        public override bool PassesFilter(Element element)
        {
            var b = element?.get_BoundingBox(null);
            if (b == null) return false;
            XYZ p = b.Transform.OfPoint(b.Min), q = b.Transform.OfPoint(b.Max);
            var box = new Outline(new XYZ(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Min(p.Z, q.Z)),
                new XYZ(Math.Max(p.X, q.X), Math.Max(p.Y, q.Y), Math.Max(p.Z, q.Z)));
            return outline.Intersects(box, Tolerance) != Inverted;
        }
    }
}
