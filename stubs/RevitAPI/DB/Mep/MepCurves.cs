// Stand-in for Revit's API (MEPCurve, MEPCurveType, Pipe, PipeType, PlumbingUtils, Conduit, CableTray):
// straight runs with a connector at each end of their location curve, and the built-in parameters
// Revit computes for them (length, diameter, system name, system type, abbreviation, level).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public partial class MEPCurveType : ElementType
    {
        protected MEPCurveType(Document document, string name, BuiltInCategory category, string familyName) : base(document)
        {
            Name = name;
            Category = document?.GetCategory(category);
            FamilyName = familyName;
        }
    }

    public abstract partial class MEPCurve : Element
    {
        private readonly Connector[] ends;
        private double diameter;

        internal MEPCurve(Document document, BuiltInCategory category, Domain domain, ElementId typeId, ElementId levelId, XYZ start, XYZ end)
            : base(document)
        {
            Category = document?.GetCategory(category);
            TypeId = typeId ?? ElementId.InvalidElementId;
            LevelId = levelId ?? ElementId.InvalidElementId;
            Location = new LocationCurve(Line.CreateBound(start, end));
            ends = new[] { new Connector(this, 0, domain), new Connector(this, 1, domain) };
            Diameter = 20 / 304.8;
        }

        internal IReadOnlyList<Connector> EndConnectors => ends;
        /// <summary>The built-in parameter that holds the diameter (it stays in step with Diameter).</summary>
        protected virtual BuiltInParameter DiameterParameterId => BuiltInParameter.INVALID;

        /// <summary>In feet. Set it directly or through the diameter parameter.</summary>
        public double Diameter
        {
            get => DiameterParameterId == BuiltInParameter.INVALID ? diameter : get_Parameter(DiameterParameterId)?.AsDouble() ?? diameter;
            set
            {
                diameter = value;
                if (DiameterParameterId == BuiltInParameter.INVALID) return;
                var p = parameterList.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == DiameterParameterId);
                if (p == null) AddParameter(DiameterParameterId, value); else p.SetQuietly(value);
            }
        }
        public double Width { get; set; }
        public double Height { get; set; }

        public ConnectorManager ConnectorManager => new ConnectorManager(this, ends);
        public MEPSystem MEPSystem => ends[0].system ?? ends[1].system;
        public Level ReferenceLevel => Document?.GetElement(LevelId) as Level;
        /// <summary>Revit names a pipe after its type.</summary>
        public override string Name { get => TypeElement?.Name ?? base.Name; set => base.Name = value; }

        /// <summary>Gives the curve's whole system this system type (Revit changes the system, not one pipe).</summary>
        public void SetSystemType(ElementId systemTypeId)
        {
            Document.CheckModifiable();
            if (!(Document.GetElement(systemTypeId) is MEPSystemType))
                throw new ArgumentException("The id is not a system type.", nameof(systemTypeId));
            if (MEPSystem != null) { MEPSystem.TypeId = systemTypeId; return; }
            if (!(Document.GetElement(systemTypeId) is PipingSystemType)) throw new ArgumentException("Not a piping system type.", nameof(systemTypeId));
            var s = PipingSystem.Create(Document, systemTypeId);
            foreach (var c in MepNetwork.Component(ends[0], c => c.Domain == ends[0].Domain && c.system == null)) c.system = s;
        }

        protected override Parameter DerivedParameter(BuiltInParameter parameterId)
        {
            switch (parameterId)
            {
                case BuiltInParameter.CURVE_ELEM_LENGTH:
                    return (Location as LocationCurve)?.Curve is Curve c ? ReadOnly(parameterId, c.Length) : null;
                case BuiltInParameter.RBS_START_LEVEL_PARAM:
                    return ReadOnly(parameterId, LevelId);
                default:
                    return base.DerivedParameter(parameterId);
            }
        }

        internal override void OnDeleting()
        {
            var systems = ends.Select(c => c.system).Where(s => s != null).Distinct().ToList();
            foreach (var c in ends) { c.DisconnectAll(); c.system = null; }
            foreach (var s in systems) MepNetwork.RemoveIfEmpty(s);
        }

        internal override BoundingBoxXYZ GeometryBox() => CurveBox(Math.Max(Diameter, Math.Max(Width, Height)) / 2);
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public partial class PipeType : MEPCurveType
    {
        public PipeType(Document document, string name) : base(document, name, BuiltInCategory.OST_PipeCurves, "Pipe Types") { }
        /// <summary>
        /// Stand-in for the union of the type's routing preferences: the FamilySymbol NewUnionFitting
        /// places. When unset, the first pipe-fitting type whose name or family mentions "Luva" or
        /// "Union" is used.
        /// </summary>
        public ElementId UnionFittingId { get; set; } = ElementId.InvalidElementId;
    }

    public partial class Pipe : MEPCurve
    {
        private Pipe(Document document, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_PipeCurves, Domain.DomainPiping, pipeTypeId, levelId, start, end) { }

        /// <summary>A straight pipe from start to end in a new system of the given PipingSystemType (level may be invalid).</summary>
        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (!(document.GetElement(pipeTypeId) is PipeType)) throw new ArgumentException("The id is not a pipe type.", nameof(pipeTypeId));
            var system = PipingSystem.Create(document, systemTypeId);
            var pipe = new Pipe(document, pipeTypeId, levelId, startPoint, endPoint);
            foreach (var c in pipe.EndConnectors) c.system = system;
            return pipe;
        }

        public PipeType PipeType { get => TypeElement as PipeType; set => TypeId = value.Id; }
        protected override BuiltInParameter DiameterParameterId => BuiltInParameter.RBS_PIPE_DIAMETER_PARAM;

        protected override Parameter DerivedParameter(BuiltInParameter parameterId)
        {
            switch (parameterId)
            {
                case BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM:
                    return ReadOnly(parameterId, Diameter);
                case BuiltInParameter.RBS_SYSTEM_NAME_PARAM:
                    return ReadOnly(parameterId, MEPSystem?.Name ?? "");
                case BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM:
                    return ReadOnly(parameterId, MEPSystem?.GetTypeId() ?? ElementId.InvalidElementId);
                case BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM:
                    return ReadOnly(parameterId, (Document.GetElement(MEPSystem?.GetTypeId()) as MEPSystemType)?.Abbreviation ?? "");
                default:
                    return base.DerivedParameter(parameterId);
            }
        }

        /// <summary>The piece start..point of a broken pipe: same type, level, system and parameters.</summary>
        internal Pipe CopyPiece(XYZ start, XYZ end)
        {
            var piece = new Pipe(Document, TypeId, LevelId, start, end) { CreatedPhaseId = CreatedPhaseId };
            piece.parameterList.Clear();
            piece.parameterList.AddRange(parameterList.Select(p => p.CloneFor(piece)));
            for (int i = 0; i < 2; i++) { piece.EndConnectors[i].system = EndConnectors[i].system; piece.EndConnectors[i].flow = EndConnectors[i].flow; }
            return piece;
        }
    }

    public static class PlumbingUtils
    {
        /// <summary>
        /// Breaks a straight pipe at a point on it, as Revit does: a new pipe (returned) goes start..point
        /// with the pipe's type, system, diameter and parameters, and takes what was joined at the start;
        /// the pipe keeps point..end and what is joined at its far end. The two pieces are left unjoined.
        /// </summary>
        public static ElementId BreakCurve(Document document, ElementId pipeId, XYZ ptBreak)
        {
            document.CheckModifiable();
            if (!(document.GetElement(pipeId) is Pipe pipe)) throw new ArgumentException("The element is not a pipe.", nameof(pipeId));
            if (!((pipe.Location as LocationCurve)?.Curve is Line line)) throw new ArgumentException("Only a straight pipe can be broken.", nameof(pipeId));
            XYZ start = line.GetEndPoint(0), end = line.GetEndPoint(1);
            double t = (ptBreak - start).DotProduct(line.Direction);
            if ((start + line.Direction * t).DistanceTo(ptBreak) > 1e-4 || t < 1 / 256.0 || t > line.Length - 1 / 256.0)
                throw new ArgumentException("The point is not on the pipe or is too close to its ends.", nameof(ptBreak));
            var piece = pipe.CopyPiece(start, ptBreak);
            var near = pipe.EndConnectors[0];
            var joined = near.links.ToList();
            foreach (var c in joined) near.DisconnectFrom(c);
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(ptBreak, end);
            foreach (var c in joined) piece.EndConnectors[0].ConnectTo(c);
            return piece.Id;
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class Conduit : MEPCurve
    {
        private Conduit(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_Conduit, Domain.DomainCableTrayConduit, typeId, levelId, start, end) { }

        public static Conduit Create(Document document, ElementId conduitType, XYZ startPoint, XYZ endPoint, ElementId levelId) =>
            new Conduit(document, conduitType, levelId, startPoint, endPoint);

        protected override BuiltInParameter DiameterParameterId => BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM;
    }

    public partial class CableTray : MEPCurve
    {
        private CableTray(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_CableTray, Domain.DomainCableTrayConduit, typeId, levelId, start, end)
        {
            Diameter = 0;
            Width = 0.5;
            Height = 0.25;
        }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId) =>
            new CableTray(document, cableTrayType, levelId, startPoint, endPoint);
    }
}
