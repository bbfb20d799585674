// Stand-in for Revit's API (SpatialElement, Room, BoundarySegment, SpatialElementBoundaryOptions,
// Level, Document.GetRoomAtPoint; Phase itself is in DB/Views): rooms as a polygon on a level with a height.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }

    public partial class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryOptions() { }
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public partial class BoundarySegment
    {
        private readonly Curve curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { this.curve = curve; ElementId = elementId; }
        public Curve GetCurve() => curve;
        /// <summary>The element that bounds the room along the segment (invalid: a room separation).</summary>
        public ElementId ElementId { get; }
        public ElementId LinkElementId => ElementId.InvalidElementId;
    }

    /// <summary>A room or space: a closed polygon (corners in order) from a base elevation up a height.</summary>
    public abstract partial class SpatialElement : Element
    {
        internal readonly List<XYZ> corners = new List<XYZ>();
        internal double baseElevation;

        protected SpatialElement(Document document) : base(document) { }

        /// <summary>Revit gives a room's name followed by its number ("Cozinha 101"); setting sets the name.</summary>
        public override string Name
        {
            get => $"{get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString()} {Number}".Trim();
            set => SetText(BuiltInParameter.ROOM_NAME, value);
        }
        public string Number { get => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? ""; set => SetText(BuiltInParameter.ROOM_NUMBER, value); }
        public Level Level => Document?.GetElement(LevelId) as Level;
        /// <summary>Square feet.</summary>
        public double Area => Math.Abs(Enumerable.Range(0, corners.Count)
            .Sum(i => corners[i].X * corners[(i + 1) % corners.Count].Y - corners[(i + 1) % corners.Count].X * corners[i].Y)) / 2;

        private void SetText(BuiltInParameter id, string value)
        {
            var p = parameterList.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == id);
            if (p == null) AddParameter(id, value ?? ""); else p.SetQuietly(value ?? "");
        }

        /// <summary>One loop (the outer one) of straight segments; empty for an unplaced room.</summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            var loops = new List<IList<BoundarySegment>>();
            if (corners.Count < 3) return loops;
            XYZ At(int i) => new XYZ(corners[i % corners.Count].X, corners[i % corners.Count].Y, baseElevation);
            loops.Add(Enumerable.Range(0, corners.Count).Where(i => !At(i).IsAlmostEqualTo(At(i + 1)))
                .Select(i => new BoundarySegment(Line.CreateBound(At(i), At(i + 1)), ElementId.InvalidElementId)).ToList<BoundarySegment>());
            return loops;
        }

        /// <summary>Whether the point's plan position lies in the polygon (edges included).</summary>
        internal bool PolygonContains(XYZ p)
        {
            bool inside = false;
            for (int i = 0, j = corners.Count - 1; i < corners.Count; j = i++)
            {
                XYZ a = corners[i], b = corners[j];
                double cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
                if (Math.Abs(cross) < 1e-9 && Math.Min(a.X, b.X) - 1e-9 <= p.X && p.X <= Math.Max(a.X, b.X) + 1e-9
                    && Math.Min(a.Y, b.Y) - 1e-9 <= p.Y && p.Y <= Math.Max(a.Y, b.Y) + 1e-9) return true;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }

        protected override Parameter DerivedParameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.ROOM_LEVEL_NAME && Level != null ? ReadOnly(parameterId, Level.Name) : base.DerivedParameter(parameterId);
    }

    public partial class Level : Element
    {
        public Level(Document document, string name, double elevation) : base(document)
        {
            Name = name;
            Elevation = elevation;
            Category = document?.GetCategory(BuiltInCategory.OST_Levels);
        }
        public static Level Create(Document document, double elevation) =>
            new Level(document, "Level " + (document.Elements.OfType<Level>().Count() + 1), elevation);
        /// <summary>Feet.</summary>
        public double Elevation { get; set; }
        public double ProjectElevation => Elevation;
    }

    public partial class Document
    {
        /// <summary>The room whose polygon and height hold the point, or null.</summary>
        public Room GetRoomAtPoint(XYZ point) => GetRoomAtPoint(point, null);

        /// <summary>As above, among the rooms of the phase (a room's phase is its CreatedPhaseId; unset matches any).</summary>
        public Room GetRoomAtPoint(XYZ point, Phase phase) => point == null ? null : Elements.OfType<Room>().FirstOrDefault(r =>
            (phase == null || r.CreatedPhaseId == ElementId.InvalidElementId || r.CreatedPhaseId == phase.Id) && r.IsPointInRoom(point));
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement
    {
        /// <summary>
        /// Stand-in: a room bounded by the polygon through the corners (in order; only X and Y are used),
        /// from the level's elevation (else the corners' lowest Z) up the height (feet). Named "Room" and
        /// numbered 1, 2, … in creation order. No corners make an unplaced room.
        /// </summary>
        public Room(Document document, IList<XYZ> corners, Level level = null, double height = 10) : base(document)
        {
            Category = document?.GetCategory(BuiltInCategory.OST_Rooms);
            if (corners != null) this.corners.AddRange(corners);
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            baseElevation = level?.Elevation ?? (this.corners.Count > 0 ? this.corners.Min(c => c.Z) : 0);
            UnboundedHeight = height;
            Name = "Room";
            Number = ((document?.Elements.OfType<Room>().Count() ?? 0)).ToString();
            if (this.corners.Count >= 3)
                Location = new LocationPoint(new XYZ(this.corners.Average(c => c.X), this.corners.Average(c => c.Y), baseElevation));
        }

        /// <summary>Feet, from the room's base.</summary>
        public double UnboundedHeight { get; set; }

        public bool IsPointInRoom(XYZ point) => point != null && corners.Count >= 3 &&
            point.Z >= baseElevation - 1e-9 && point.Z <= baseElevation + UnboundedHeight + 1e-9 && PolygonContains(point);

        internal override BoundingBoxXYZ GeometryBox() => corners.Count < 3 ? null : new BoundingBoxXYZ
        {
            Min = new XYZ(corners.Min(c => c.X), corners.Min(c => c.Y), baseElevation),
            Max = new XYZ(corners.Max(c => c.X), corners.Max(c => c.Y), baseElevation + UnboundedHeight),
        };
    }
}
