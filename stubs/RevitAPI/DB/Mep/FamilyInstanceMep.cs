// Stand-in for Revit's API (FamilyInstance: MEPModel, Room, GetTransform): the MEP side of a family
// instance. Tests give an instance its connectors with AddConnector.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance
    {
        internal readonly System.Collections.Generic.List<Connector> connectorList = new System.Collections.Generic.List<Connector>();
        private MEPModel mepModel;
        private Architecture.Room room;
        private bool roomSet;
        private Transform transform;

        public MEPModel MEPModel => mepModel ??= new MEPModel(this);

        /// <summary>
        /// Stand-in: adds a connector at a point (model coordinates, feet) facing outDirection (out of
        /// the instance), with its flow direction, domain and radius (feet).
        /// </summary>
        public Connector AddConnector(XYZ origin, XYZ outDirection, FlowDirectionType flow = FlowDirectionType.Bidirectional,
            Domain domain = Domain.DomainPiping, double radius = 0)
        {
            var c = new Connector(this, connectorList.Count, origin, outDirection, flow, domain, radius);
            connectorList.Add(c);
            return c;
        }

        /// <summary>The room at the instance's location point, unless a test set one.</summary>
        public Architecture.Room Room
        {
            get
            {
                if (roomSet) return room;
                XYZ p = (Location as LocationPoint)?.Point ?? ((Location as LocationCurve)?.Curve.Evaluate(0.5, true));
                return p == null ? null : Document?.GetRoomAtPoint(p);
            }
            set { room = value; roomSet = true; }
        }

        /// <summary>The instance's frame: its location point, turned about Z by the location's rotation.</summary>
        public Transform GetTransform()
        {
            if (transform != null) return new Transform(transform);
            if (Location is LocationCurve lc)
            {
                XYZ x = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                XYZ y = (Math.Abs(x.Z) > 0.999 ? XYZ.BasisY : XYZ.BasisZ).CrossProduct(x).Normalize();
                return new Transform { Origin = lc.Curve.GetEndPoint(0), BasisX = x, BasisY = y, BasisZ = x.CrossProduct(y) };
            }
            var lp = Location as LocationPoint;
            var t = Transform.CreateRotation(XYZ.BasisZ, lp?.Rotation ?? 0);
            t.Origin = lp?.Point ?? XYZ.Zero;
            return t;
        }

        /// <summary>Stand-in: fixes the frame GetTransform returns (e.g. a fitting on a vertical pipe).</summary>
        public void SetTransform(Transform value) { transform = value == null ? null : new Transform(value); }

        protected override Parameter DerivedParameter(BuiltInParameter parameterId)
        {
            var systems = connectorList.Select(c => c.system).Where(s => s != null).Distinct().ToList();
            switch (parameterId)
            {
                case BuiltInParameter.FAMILY_LEVEL_PARAM:
                    return LevelId == ElementId.InvalidElementId ? null : ReadOnly(parameterId, LevelId);
                case BuiltInParameter.RBS_SYSTEM_NAME_PARAM when systems.Count > 0:
                    return ReadOnly(parameterId, string.Join(",", systems.Select(s => s.Name)));
                case BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM when systems.Count > 0:
                    return ReadOnly(parameterId, systems[0].GetTypeId());
                case BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM when systems.Count > 0:
                    return ReadOnly(parameterId, string.Join(",", systems.Select(s => (Document.GetElement(s.GetTypeId()) as MEPSystemType)?.Abbreviation).Distinct()));
                default:
                    return base.DerivedParameter(parameterId);
            }
        }

        internal override void OnDeleting()
        {
            var systems = connectorList.Select(c => c.system).Where(s => s != null).Distinct().ToList();
            foreach (var c in connectorList) { c.DisconnectAll(); c.system = null; }
            foreach (var s in systems) MepNetwork.RemoveIfEmpty(s);
        }

        /// <summary>The location point's box, widened to hold the connectors.</summary>
        internal override BoundingBoxXYZ GeometryBox()
        {
            var box = base.GeometryBox();
            if (box == null || connectorList.Count == 0) return box;
            return Box(connectorList.Select(c => c.Origin).Concat(new[] { box.Min, box.Max }), 0);
        }
    }
}
